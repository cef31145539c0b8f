/*
 * A small tethered form that shows a fillet radius as a label and swaps the label for a numeric
 * editor when clicked. It switches back to the label when the form loses focus. Radius binds to an
 * EdgeRadiusTether in the data context, while colors and visibility bind to base Tether
 * properties. The constructor sizes the form and writes that size into the passed tether before
 * building a bordered vertical stack of label panel and editor.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Tether;

namespace Commands.Commands.FilletEdge
{
  class FilletEdgeTetheredForm : TetheredForm
  {
    /// <summary>
    /// The constructor's parameter shadows this field, so the sizing writes go to the passed
    /// tether, not to this instance.
    /// </summary>
    public EdgeRadiusTether viewModel = new EdgeRadiusTether(null); // dummy
    /// <summary>
    /// Parses an optional unit name with the number, shows three decimals, steps by 0.05 and limits
    /// values to 0.005 through 100.
    /// </summary>
    NumericUpDownWithUnitParsing radiusControl = new NumericUpDownWithUnitParsing(parseUnitName: true) { DecimalPlaces = 3, Increment = .05, MinValue = .005, MaxValue = 100 };
    Label textLabel = new Label();
    Panel labelPanel = new Panel();

    public FilletEdgeTetheredForm(Tether viewModel) : base(viewModel)
    {
      Width = 50;
      Height = 20;
      viewModel.FormWidth = Width;
      viewModel.FormHeight = Height;

      textLabel.BackgroundColor = Colors.Transparent;
      textLabel.MouseWheel += TextLabel_MouseWheel;

      radiusControl.LostFocus += RadiusControl_LostFocus;

      LostFocus += TetheredForm_LostFocus;

      var panelBorder = new PanelWithBorder
      {
        BorderColor = Rhino.ApplicationSettings.AppearanceSettings.TrackingColor.ToEto(),
        BorderThickness = 1,
        BackgroundColor = Rhino.ApplicationSettings.AppearanceSettings.ViewportBackgroundColor.ToEto()
      };


      radiusControl.BackgroundColor = Colors.Transparent;
      // Radius is bound twice, first by property name with 1.0 fallback values and then by a typed
      // expression.
      radiusControl.BindDataContext("Value", "Radius", DualBindingMode.TwoWay, 1.0, 1.0);
      radiusControl.BindDataContext(c => c.Value, (EdgeRadiusTether m) => m.Radius);

      panelBorder.BindDataContext(c => c.BackgroundColor, (Tether m) => m.BackgroundColor);
      panelBorder.BindDataContext(c => c.BorderColor, (Tether m) => m.ForegroundColor);
      radiusControl.BindDataContext(c => c.TextColor, (Tether m) => m.ForegroundColor);
      textLabel.BindDataContext(c => c.TextColor, (Tether m) => m.ForegroundColor);
      // One-way and formatted with three decimals, so a radius of 1 shows as "1.000".
      textLabel.BindDataContext(c => c.Text, Binding.Property((EdgeRadiusTether m) => m.Radius).Convert(r => r.ToString("#0.000")), DualBindingMode.OneWay);

      BindDataContext(c => c.Visible, (Tether m) => m.Visible);

      labelPanel.Padding = new Padding(3, 2);
      labelPanel.Content = textLabel;
      labelPanel.MouseWheel += TextLabel_MouseWheel;

      MouseWheel += TextLabel_MouseWheel;

      var stLayout = new StackLayout(labelPanel, radiusControl) { Orientation = Orientation.Vertical, BackgroundColor = Colors.Transparent };
      stLayout.MouseWheel += TextLabel_MouseWheel;



      // The form starts in display mode with the label shown and the editor hidden until a click.
      textLabel.Visible = true;
      textLabel.MouseDown += TextLabel_MouseDown;
      radiusControl.Visible = false;
      panelBorder.Content = stLayout;

      Content = panelBorder;
    }

    private void TextLabel_MouseWheel(object sender, MouseEventArgs e)
    {
      // Marks the wheel event as not handled, so it is not consumed here.
      e.Handled = false;
    }

    private void TetheredForm_LostFocus(object sender, EventArgs e)
    {
      // Uses the same format as the label binding, then restores display mode.
      textLabel.Text = radiusControl.Value.ToString("#0.000");
      labelPanel.Visible = true;
      radiusControl.Visible = false;
    }
    void RadiusControl_LostFocus(object sender, EventArgs e)
    {
    }

    private void TextLabel_MouseDown(object sender, MouseEventArgs e)
    {
      // The whole label panel is hidden so the editor takes its place in the stack. Focusing the
      // editor lets typing start at once.
      labelPanel.Visible = false;
      radiusControl.Visible = true;
      radiusControl.Focus();
    }
  }

}

/*
 * Shows the box edit controls for one document, bound through DataContext to a BoxEditViewModel,
 * which a BoxEditViewDraw conduit also reads to draw the preview. The local helpers Number and
 * Check build each number box and check box and bind it to a view model property, so a typed value
 * updates the model, and the model updates the preview. PanelShown hooks the document selection
 * events, enables the conduit and loads the current selection. PanelHidden undoes each of these
 * steps and redraws so the preview goes away. Closing runs the same cleanup as hiding.
 */
using System;
using System.Runtime.InteropServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;

namespace Commands.Commands.BoxEdit
{
  /// <summary>
  /// The per-document box edit panel: size, position and rotation of the selected objects' box.
  /// While shown it follows the selection and previews the edit; Apply runs ApplyBoxEdit.
  /// </summary>
  [Guid("9A2F7C1E-3B64-4E8F-A0D5-6C1B2E7F4A93")]
  internal class BoxEditPanel : Panel, IPanel
  {
    /// <summary>
    /// The id comes from the Guid attribute on the class.
    /// </summary>
    public static Guid PanelId => typeof(BoxEditPanel).GUID;

    readonly BoxEditViewModel _viewModel;
    readonly BoxEditViewDraw _conduit;

    public BoxEditPanel(uint documentSerialNumber)
    {
      _viewModel = new BoxEditViewModel(documentSerialNumber);
      // The conduit shares this view model, so every edit typed in the panel shows at once in the
      // views.
      _conduit = new BoxEditViewDraw(_viewModel);
      DataContext = _viewModel;
      var numbers = new BoxEditNumericUpDownViewModel(_viewModel);

      // Size and position boxes pass true to show the model unit suffix. Rotation boxes pass false
      // and show plain numbers.
      Control Number(System.Linq.Expressions.Expression<Func<BoxEditViewModel, double>> property, bool distance)
      {
        var box = new BoxEditNumericUpDown(numbers) { UseDistanceDisplayMode = distance };
        box.ValueBinding.BindDataContext(property);
        return box;
      }
      Control Check(string text, System.Linq.Expressions.Expression<Func<BoxEditViewModel, bool>> property)
      {
        var check = new CheckBox { Text = text };
        // CheckedBinding is bool?, so the model's bool is converted both ways, with null read as
        // false.
        check.CheckedBinding.BindDataContext(Binding.Property(property).Convert(b => (bool?)b, b => b ?? false));
        return check;
      }
      TableRow Row(string label, Control x, Control y, Control z) => new TableRow(new Label { Text = label }, x, y, z);

      var selection = new Label();
      selection.TextBinding.BindDataContext((BoxEditViewModel m) => m.SelectionText);
      var apply = new Button { Text = Localization.LocalizeString("Apply", 874) };
      // Apply runs the command and then reloads from the edited objects.
      apply.Click += (s, e) => _viewModel.Apply();
      var reset = new Button { Text = Localization.LocalizeString("Reset", 875) };
      reset.Click += (s, e) => _viewModel.Reset();

      Content = new StackLayout
      {
        Padding = new Padding(6),
        Spacing = 6,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items =
        {
          selection,
          new TableLayout
          {
            Spacing = new Size(4, 4),
            Rows =
            {
              new TableRow(null, new Label { Text = "X" }, new Label { Text = "Y" }, new Label { Text = "Z" }),
              Row(Localization.LocalizeString("Size", 876), Number(m => m.SizeX, true), Number(m => m.SizeY, true), Number(m => m.SizeZ, true)),
              Row(Localization.LocalizeString("Position", 877), Number(m => m.PositionX, true), Number(m => m.PositionY, true), Number(m => m.PositionZ, true)),
              Row(Localization.LocalizeString("Rotation", 878), Number(m => m.RotationX, false), Number(m => m.RotationY, false), Number(m => m.RotationZ, false)),
            }
          },
          Check(Localization.LocalizeString("Scale uniformly", 879), m => m.Uniform),
          Check(Localization.LocalizeString("Transform individually", 880), m => m.LocalMode),
          Check(Localization.LocalizeString("Copy", 881), m => m.Copy),
          Check(Localization.LocalizeString("Select copies", 882), m => m.SelectCopy),
          Check(Localization.LocalizeString("Show box", 883), m => m.ShowBbox),
          new StackLayout { Orientation = Orientation.Horizontal, Spacing = 6, Items = { apply, reset } },
        }
      };
    }

    /// <summary>
    /// Any selection change restarts the edit from the new selection, dropping values typed for the
    /// old one.
    /// </summary>
    void OnSelectionChanged(object sender, EventArgs e) => _viewModel.Load();

    public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
    {
      // These events are static, so each subscription must be removed in PanelHidden. Otherwise a
      // hidden panel would go on reloading on every selection change.
      RhinoDoc.SelectObjects += OnSelectionChanged;
      RhinoDoc.DeselectObjects += OnSelectionChanged;
      RhinoDoc.DeselectAllObjects += OnSelectionChanged;
      _conduit.Enabled = true;
      // The conduit is enabled before Load, so the redraw that Load triggers already shows the
      // preview.
      _viewModel.Load();
    }

    public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
    {
      RhinoDoc.SelectObjects -= OnSelectionChanged;
      RhinoDoc.DeselectObjects -= OnSelectionChanged;
      RhinoDoc.DeselectAllObjects -= OnSelectionChanged;
      _conduit.Enabled = false;
      // Redraws after disabling the conduit so the preview is removed from the views.
      _viewModel.Document?.Views.Redraw();
    }

    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument) => PanelHidden(documentSerialNumber, ShowPanelReason.Hide);
  }
}

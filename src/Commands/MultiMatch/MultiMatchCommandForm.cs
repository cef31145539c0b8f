/*
 * Builds the small panel that stays tethered to the viewport while the multi-match command runs.
 * It has a single-selection segmented control with None, Smooth and Rigid items above OK and
 * Cancel buttons. The buttons do not close the form. Instead they post a custom GetResult through
 * GetBaseClass: OK posts Nothing and Cancel posts Cancel, and the command's edge-picking loop
 * treats these as finish and abandon.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Tether;
using Rhino.UI.Controls;
using Rhino.Input;
using Rhino.Geometry;

namespace Commands.Commands.MultiMatch
{
  class MultiMatchCommandForm : TetheredForm
  {
    SegmentedButton interiorPoints = new SegmentedButton(); 
    public MultiMatchCommandForm(Tether viewModel)
        : base(viewModel)
    {
      System.Version rc;
      HostUtils.GetCurrentProcessInfo(out _, out rc);

      Button okButton = new Button { Text = "OK" };
      Button cancelButton = new Button { Text = "Cancel" };
      okButton.Click += OkButton_Click;
      cancelButton.Click += CancelButton_Click;
      ButtonSegmentedItem noneButton = new ButtonSegmentedItem { Text = "None" };
      ButtonSegmentedItem smoothButton = new ButtonSegmentedItem { Text = "Smooth" };
      ButtonSegmentedItem rigidButton = new ButtonSegmentedItem { Text = "Rigid" };
      interiorPoints.Items.Add(noneButton);
      interiorPoints.Items.Add(smoothButton);
      interiorPoints.Items.Add(rigidButton);
      interiorPoints.SelectionMode = SegmentedSelectionMode.Single;

      StackLayout btnLayout = new StackLayout(okButton, cancelButton)
      {
        Padding = new Eto.Drawing.Padding(3, 3),
        Orientation = Orientation.Horizontal
      };
      Content = new StackLayout(interiorPoints, btnLayout)
      {
        Padding = new Eto.Drawing.Padding(3, 3),
        Orientation = Orientation.Vertical
      };
    }

    /// <summary>
    /// Cancel differs from OK only in the result it posts. When the command sees Cancel, it skips
    /// writing the preview into the document.
    /// </summary>
    private void CancelButton_Click(object sender, System.EventArgs e)
    {
      GetBaseClass.PostCustomMessage(GetResult.Cancel);
    }

    private void OkButton_Click(object sender, System.EventArgs e)
    {
      GetBaseClass.PostCustomMessage(GetResult.Nothing);
    }
  }
}

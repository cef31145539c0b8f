using Eto.Forms;
using Commands.ViewModels;

namespace Commands.UI.MeshRepair
{
  /// <summary>
  /// The Back and Next buttons under a wizard page; the first page has no Back button and the last
  /// page no Next button.
  /// </summary>
  class NextBackButtons : Panel
  {
    public NextBackButtons(MeshRepairWizardViewModel viewModel, bool firstPage, bool showNext)
    {
      DataContext = viewModel;
      var back = new Button { Text = Rhino.UI.Localization.LocalizeString("Back", 1235), Command = viewModel.BackCommand, Visible = !firstPage };
      back.BindDataContext(c => c.Enabled, (MeshRepairWizardViewModel m) => m.BackButtonEnabled, DualBindingMode.OneWay);
      var next = new Button { Text = Rhino.UI.Localization.LocalizeString("Next", 1218), Command = viewModel.NextCommand, Visible = showNext };
      next.BindDataContext(c => c.Enabled, (MeshRepairWizardViewModel m) => m.NextButtonEnabled, DualBindingMode.OneWay);
      Content = new TableLayout { Spacing = new Eto.Drawing.Size(8, 8), Rows = { new TableRow(back, null, next) } };
    }
  }
}

using Eto.Forms;
using Commands.ViewModels;

namespace Commands.UI.MeshRepair
{
  /// <summary>
  /// Last page of the mesh repair wizard: the result of the last check, with a button to check the
  /// mesh again or start with another one.
  /// </summary>
  class MeshRepairPanel2 : MeshRepairWizardPanel
  {
    public MeshRepairPanel2(MeshRepairWizardViewModel dataContext) : base(dataContext)
    {
      var label = new TextArea { ReadOnly = true };
      label.TextBinding.BindDataContext((MeshRepairWizardViewModel m) => m.TextAreaText, DualBindingMode.OneWay);
      var checkMeshBtn = new Button { Text = Rhino.UI.Localization.LocalizeString("Check Mesh", 1216), Command = ViewModel.CheckMeshCommand };
      Content = new TableLayout
      {
        Spacing = SpacingSize,
        Rows = { new TableRow(label) { ScaleHeight = true }, checkMeshBtn, new TableRow(new NextBackButtons(ViewModel, false, false)) }
      };
    }
  }
}

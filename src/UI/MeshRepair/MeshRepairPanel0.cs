/*
 * First wizard step: shows view-model text with Check, Repair and Next buttons, laid out side by
 * side on macOS and stacked on Windows.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.ApplicationSettings;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;

namespace Commands.UI.MeshRepair
{
  class MeshRepairPanel0 : MeshRepairWizardPanel
  {
    public MeshRepairPanel0(ViewModels.MeshRepairWizardViewModel dataContext) : base(dataContext)
    {
      InitializeComponent();
    }

    private void InitializeComponent() 
    {
      var label = new TextArea
      {
        ReadOnly = true
      };
      label.TextBinding.BindDataContext((ViewModels.MeshRepairWizardViewModel m) => m.TextAreaText, DualBindingMode.OneWay);

      var checkMeshBtn = new Button
      {
        Text = Localization.LocalizeString("Check Mesh", 1216)
      };
      checkMeshBtn.BindDataContext(c => c.Enabled, (ViewModels.MeshRepairWizardViewModel m) => m.CheckButtonEnabled, DualBindingMode.OneWay);
      checkMeshBtn.Command = ViewModel.CheckMeshCommand;

      var repairMesh = new Button
      {
        Text = Localization.LocalizeString("Repair Mesh", 1217)
      };
      repairMesh.BindDataContext(c => c.Enabled, (ViewModels.MeshRepairWizardViewModel m) => m.RepairMeshBtnEnabled, DualBindingMode.OneWay);
      repairMesh.Command = ViewModel.RepairMeshCommand;

      var nextBtn = new Button
      {
        Text = Localization.LocalizeString("Next", 1218)
      };
      nextBtn.BindDataContext(c => c.Enabled, (ViewModels.MeshRepairWizardViewModel m) => m.NextButtonEnabled, DualBindingMode.OneWay);
      nextBtn.Command = ViewModel.NextCommand;

      var layout = new StackLayout
      {
        Padding = new Padding(0),
        Spacing = Spacing
      };

      TableLayout tableLayoutContents;
      if (HostUtils.RunningOnOSX)
      {
        layout.HorizontalContentAlignment = HorizontalAlignment.Center;
        layout.Items.Add(new TableLayout
        {
          Padding = new Padding(0),
          Rows =
          {
            new TableRow(
              new TableCell(checkMeshBtn),
              new TableCell(repairMesh)
            )
          }
        });
        layout.Items.Add(new StackLayoutItem(nextBtn, HorizontalAlignment.Right));
      }
      else if (HostUtils.RunningOnWindows)
      {
        label.BackgroundColor = AppearanceSettings.GetPaintColor(PaintColor.TextFieldBackground).ToEto();
        label.TextColor = AppearanceSettings.GetPaintColor(PaintColor.TextEnabled).ToEto();
        layout.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        layout.Items.Add(checkMeshBtn);
        layout.Items.Add(repairMesh);
        layout.Items.Add(nextBtn);
      }

      tableLayoutContents = new TableLayout
      {
        Spacing = SpacingSize,
        Rows = {new TableRow(label) {ScaleHeight = true}, layout}
      };

      Content = tableLayoutContents;
    }
  }
}

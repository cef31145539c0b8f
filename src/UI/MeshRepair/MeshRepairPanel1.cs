/*
 * Second wizard step: defect checkboxes whose text and checked state come from the view model,
 * plus Repair, Undo and navigation buttons, with separate macOS and Windows layouts.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.ApplicationSettings;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;

namespace Commands.UI.MeshRepair
{
  class MeshRepairPanel1 : MeshRepairWizardPanel
  {
    public MeshRepairPanel1(ViewModels.MeshRepairWizardViewModel dataContext) : base(dataContext)
    {
      DataContext = dataContext;
      InitializeComponent();
    }

    private void InitializeComponent()
    {
      var label = new TextArea
      {
        ReadOnly = true
      };
      label.TextBinding.BindDataContext(
        (ViewModels.MeshRepairWizardViewModel m) => m.TextAreaText, DualBindingMode.OneWay);
      //now for the checkboxes

      CheckBox degenerateFaces = new CheckBox();
      degenerateFaces.TextBinding.BindDataContext((ViewModels.MeshRepairWizardViewModel m) => m.DegenerateFacesText, DualBindingMode.TwoWay);
      degenerateFaces.BindDataContext(c => c.Checked, (ViewModels.MeshRepairWizardViewModel m) => m.DegererateFacesChecked, DualBindingMode.OneWay);

      CheckBox zeroLengthEdges = new CheckBox();
      zeroLengthEdges.TextBinding.BindDataContext((ViewModels.MeshRepairWizardViewModel m) => m.ZeroLengthEdgesText, DualBindingMode.TwoWay);
      zeroLengthEdges.BindDataContext(c => c.Checked, (ViewModels.MeshRepairWizardViewModel m) => m.ZeroLengthEdgesChecked, DualBindingMode.OneWay);

      CheckBox duplicateFaces = new CheckBox();
      duplicateFaces.TextBinding.BindDataContext((ViewModels.MeshRepairWizardViewModel m) => m.DuplicateFacesText, DualBindingMode.TwoWay);
      duplicateFaces.BindDataContext(c => c.Checked, (ViewModels.MeshRepairWizardViewModel m) => m.DuplicateFacesChecked, DualBindingMode.OneWay);

      CheckBox nonManifoldEdges = new CheckBox();
      nonManifoldEdges.TextBinding.BindDataContext((ViewModels.MeshRepairWizardViewModel m) => m.NonManifoldEdgesText, DualBindingMode.TwoWay);
      nonManifoldEdges.BindDataContext(c => c.Checked, (ViewModels.MeshRepairWizardViewModel m) => m.NonManifoldEdgesChecked, DualBindingMode.OneWay);

      CheckBox inconsistentNormals = new CheckBox();
      inconsistentNormals.TextBinding.BindDataContext((ViewModels.MeshRepairWizardViewModel m) => m.InconsistentNormalsText, DualBindingMode.TwoWay);
      inconsistentNormals.BindDataContext(c => c.Checked, (ViewModels.MeshRepairWizardViewModel m) => m.InconsistentNormalsChecked, DualBindingMode.OneWay);

      CheckBox disjointPieces = new CheckBox();
      disjointPieces.TextBinding.BindDataContext((ViewModels.MeshRepairWizardViewModel m) => m.DisjointPiecesText, DualBindingMode.TwoWay);
      disjointPieces.BindDataContext(c => c.Checked, (ViewModels.MeshRepairWizardViewModel m) => m.DisjointChecked, DualBindingMode.OneWay);

      var repairButton = new Button
      {
        Text = Localization.LocalizeString("Repair", 1219),
        Command = ViewModel.RepairMeshCommand
      };
      repairButton.BindDataContext(c => c.Enabled, (ViewModels.MeshRepairWizardViewModel m) => m.RepairMeshBtnEnabled, DualBindingMode.OneWay);

      var undoBtn = new Button
      {
        Text = Localization.LocalizeString("Undo", 1220),
        Command = ViewModel.UndoCommand
      };
      undoBtn.BindDataContext(c => c.Enabled, (ViewModels.MeshRepairWizardViewModel m) => m.UndoButtonEnabled, DualBindingMode.OneWay);

      TableLayout tableLayoutContents;

      if (HostUtils.RunningOnOSX)
      {
        tableLayoutContents = new TableLayout
        {
          Spacing = SpacingSize,
          Rows =
          {
            new TableRow(label) {ScaleHeight = true},
            new StackLayout
            {
              Padding = new Padding(0),
              HorizontalContentAlignment = HorizontalAlignment.Stretch,
              Spacing = 8,
              Items =
              {
                degenerateFaces,
                zeroLengthEdges,
                duplicateFaces,
                nonManifoldEdges,
                inconsistentNormals,
                disjointPieces,
                new TableLayout(new TableRow(new TableCell(repairButton, true), new TableCell(undoBtn, true))),
              }
            },
            new TableRow(new NextBackButtons(this.ViewModel,false,true))          
          }
        };

        Content = tableLayoutContents;
      }
      else if (HostUtils.RunningOnWindows)
      {
        label.BackgroundColor = AppearanceSettings.GetPaintColor(PaintColor.TextFieldBackground).ToEto();
        label.TextColor = AppearanceSettings.GetPaintColor(PaintColor.TextEnabled).ToEto();

        degenerateFaces.TextColor = GetLabelColor(degenerateFaces);
        disjointPieces.TextColor = GetLabelColor(disjointPieces);
        duplicateFaces.TextColor = GetLabelColor(duplicateFaces);
        inconsistentNormals.TextColor = GetLabelColor(inconsistentNormals);
        nonManifoldEdges.TextColor = GetLabelColor(nonManifoldEdges);
        zeroLengthEdges.TextColor = GetLabelColor(zeroLengthEdges);

        tableLayoutContents = new TableLayout
        {
          Spacing = SpacingSize,
          Rows =
          {
            new TableRow(label){ScaleHeight = true},
            new StackLayout
            {
              Padding = new Padding(0),
              HorizontalContentAlignment = HorizontalAlignment.Stretch,
              Spacing = 8,
              Items =
              {
                degenerateFaces,
                zeroLengthEdges,
                duplicateFaces,
                nonManifoldEdges,
                inconsistentNormals,
                disjointPieces,
                repairButton,
                undoBtn,
                new Label()
              }
            },
            new TableRow(new NextBackButtons(this.ViewModel,false,true))
          }
        };
        Content = tableLayoutContents;
      }
    }

    /// <summary>
    /// The colour is read once when the layout is built, so a later change to Enabled does not
    /// recolour the text.
    /// </summary>
    Color GetLabelColor(Control ctrl)
    {
      if (!ctrl.Enabled)
        return AppearanceSettings.GetPaintColor(PaintColor.TextDisabled).ToEto();
      return AppearanceSettings.GetPaintColor(PaintColor.TextEnabled).ToEto();
    }
  }
}

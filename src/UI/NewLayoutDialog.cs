/*
 * Shows a modal dialog for creating or editing a page layout, driven by a named-parameter event.
 * ShowLayoutDialog reads a document serial number and optional starting values from args into a
 * NewLayoutViewModel. It shows the dialog over the main window, then writes the result code back
 * to the same args and, on success, the edited values. Page sizes cross args in millimetres and
 * are converted to and from the view model's unit system. The constructor only builds controls
 * bound through DataContext, so the view model must be assigned before the dialog is shown, as
 * ShowLayoutDialog does.
 */
using Commands.ViewModels;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;

namespace Commands.UI
{

  class NewLayoutDialog : CommandDialog
  {
    /// <summary>
    /// Expects "doc" as a runtime serial number and optionally detailLayoutIndex, pageWidthMM,
    /// pageHeightMM, editMode, printerName and name; the same args object carries the outputs back.
    /// </summary>
    public static void ShowLayoutDialog(object sender, NamedParametersEventArgs args)
    {
      // Failure is stored first so each early return below, for a missing doc parameter or an
      // unknown document, leaves a failure result in args.
      args.Set("result", (int)Result.Failure);
      if (!args.TryGetInt("doc", out var docSerialNumber))
        return;
      var doc = RhinoDoc.FromRuntimeSerialNumber((uint)docSerialNumber);
      if (doc == null)
        return;
      // The view model is seeded with the document's current number of page views.
      var vm = new NewLayoutViewModel(doc.Views.GetPageViews().Length);
      if (args.TryGetInt("detailLayoutIndex", out var detailLayoutIndex))
        vm.SelectedDetailIndex = detailLayoutIndex;
      // Size is applied only when both dimensions are present; a width or height alone is ignored.
      if (args.TryGetDouble("pageWidthMM", out var pageWidthMM) && args.TryGetDouble("pageHeightMM", out var pageHeightMM))
      {
        // The conversion uses the unit system the view model has at this point, before
        // SetUnitSystem below is called with the document's page units.
        var scale = RhinoMath.UnitScale(UnitSystem.Millimeters, vm.UnitSystem);
        vm.Height = pageHeightMM * scale;
        vm.Width = pageWidthMM * scale;
        // Only a strictly taller page counts as portrait: 210 x 297 mm gives portrait, while a
        // square page gives landscape.
        vm.Portrait = pageHeightMM > pageWidthMM;
      }
      vm.SetUnitSystem(doc.PageUnitSystem);
      // A missing editMode means a new layout.
      if (!args.TryGetBool("editMode", out var editMode))
        editMode = false;
      if (args.TryGetString("printerName", out var printerName))
        vm.SelectedPrinterName = printerName;
      if (args.TryGetString("name", out var name))
        vm.Name = name;
      var dlg = new NewLayoutDialog(editMode)
      {
        DataContext = vm
      };
      // Blocks until the dialog closes; whatever result it returns is stored as an int.
      var result = dlg.ShowModal(RhinoEtoApp.MainWindow);
      args.Set("result", (int)result);
      // Values are written back only on success; on any other result the input values stay in args
      // unchanged.
      if (result == Result.Success)
      {
        args.Set("name", vm.Name);
        args.Set("detailLayoutIndex", vm.SelectedDetailIndex);
        // Converts back to millimetres; with the view model in inches, a width of 8.5 becomes 8.5
        // x 25.4 = 215.9 mm.
        var pageScale = RhinoMath.UnitScale(vm.UnitSystem, UnitSystem.Millimeters);
        args.Set("pageWidthMM", pageScale * vm.Width);
        args.Set("pageHeightMM", pageScale * vm.Height);
        args.Set("printerName", vm.SelectedPrinterName);
      }
    }

    public NewLayoutDialog(bool editMode)
    {
      // Edit mode changes the title and, further down, leaves out the detail count row.
      Title = editMode ? Localization.LocalizeString("Edit Layout", 1891) : Localization.LocalizeString("New Layout", 1589);
      Resizable = false;
      ShowHelpButton = false;

      var nameLabel = new Label { Text = Localization.LocalizeString("Name:", 1590), TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
      var detailLabel = new Label { Text = Localization.LocalizeString("Initial Detail Count:", 1591), TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
      var printerLabel = new Label { Text = Localization.LocalizeString("Printers:", 2486), TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
      var sizeLabel = new Label { Text = Localization.LocalizeString("Size:", 1592), TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
      var widthLabel = new Label { Text = Localization.LocalizeString("Width:", 1593), TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
      var heightLabel = new Label { Text = Localization.LocalizeString("Height:", 1594), TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
      // Read-only text bound to SizeLabel, placed beside the height entry.
      var sizeText = new Label { TextAlignment = TextAlignment.Left, VerticalAlignment = VerticalAlignment.Center }; sizeText.BindDataContext(m => m.Text, (NewLayoutViewModel m) => m.SizeLabel);

      var nameEntry = new TextBox(); nameEntry.BindDataContext(m => m.Text, (NewLayoutViewModel m) => m.Name);
      var detailDropDown = new DropDown(); detailDropDown.BindDataContext(c => c.DataStore, (NewLayoutViewModel m) => m.DetailLayout);
      detailDropDown.BindDataContext(c => c.SelectedIndex, (NewLayoutViewModel m) => m.SelectedDetailIndex);
      var printerDropDown = new DropDown(); printerDropDown.BindDataContext(c => c.DataStore, (NewLayoutViewModel m) => m.Printers);
      printerDropDown.BindDataContext(c => c.SelectedIndex, (NewLayoutViewModel m) => m.SelectedPrinterIndex);

      var pageSizeDropDown = new DropDown(); pageSizeDropDown.BindDataContext(c => c.DataStore, (NewLayoutViewModel m) => m.PageSizeNames);
      pageSizeDropDown.BindDataContext(c => c.SelectedIndex, (NewLayoutViewModel m) => m.SelectedSizeIndex);

      // Passing portraitCheckBox to the landscape constructor puts both buttons in one radio
      // group, and binding landscape to the negated Portrait keeps the pair mirroring a single
      // flag.
      var portraitCheckBox = new RadioButton { Checked = true, Text = Localization.LocalizeString("Portrait", 1595) };
      portraitCheckBox.BindDataContext(c => c.Checked, (NewLayoutViewModel m) => m.Portrait);
      var landscapeCheckBox = new RadioButton(portraitCheckBox) { Text = Localization.LocalizeString("Landscape", 1596) };
      landscapeCheckBox.BindDataContext(c => c.Checked, (NewLayoutViewModel m) => !m.Portrait);


      var horzPad = new Size(8, 8);
      // Both size entries reject negative values and show three decimal places.
      var widthEntry = new NumericUpDownWithUnitParsing(allowDecimals: true) { MinValue = 0, DecimalPlaces = 3 };
      widthEntry.BindDataContext(c => c.Value, (NewLayoutViewModel m) => m.Width);
      var heightEntry = new NumericUpDownWithUnitParsing(allowDecimals: true) { MinValue = 0, DecimalPlaces = 3 };
      heightEntry.BindDataContext(c => c.Value, (NewLayoutViewModel m) => m.Height);
      var unitsDropDown = new DropDown(); unitsDropDown.BindDataContext(c => c.DataStore, (NewLayoutViewModel m) => m.UnitSelectionList);
      unitsDropDown.BindDataContext(c => c.SelectedIndex, (NewLayoutViewModel m) => m.SelectedUnitIndex);

      var layout = new TableLayout { Spacing = horzPad };
      layout.Rows.Add(new TableRow(nameLabel, new TableCell(nameEntry, true)));
      // The detail count is offered only when creating a new layout.
      if(!editMode)
        layout.Rows.Add(new TableRow(detailLabel, new TableCell(new TableLayout(new TableRow(new TableCell(detailDropDown, true), new TableCell("", true))), false)));
      layout.Rows.Add(new TableRow(printerLabel, new TableCell(new TableLayout(new TableRow(new TableCell(printerDropDown, true), new TableCell("", true))), false)));
      layout.Rows.Add(new TableRow(sizeLabel, new TableCell(new TableLayout(new TableRow(new TableCell(pageSizeDropDown, true), new TableCell("", true))), false)));
      layout.Rows.Add(new TableRow("", new TableCell(portraitCheckBox, true)));
      layout.Rows.Add(new TableRow("", new TableCell(landscapeCheckBox, true)));
      layout.Rows.Add(new TableRow(widthLabel, new TableCell(new TableLayout(new TableRow(new TableCell(widthEntry, true), new TableCell(unitsDropDown, true))) { Spacing = horzPad }, false)));
      layout.Rows.Add(new TableRow(heightLabel, new TableCell(new TableLayout(new TableRow(new TableCell(heightEntry, true), new TableCell(sizeText))) { Spacing = horzPad }, false)));

      // This empty row with ScaleHeight absorbs extra vertical space so the rows above keep their
      // natural height.
      layout.Rows.Add(new TableRow { ScaleHeight = true });
      Content = layout;
    }
  }
}

/*
 * Opens a modal dialog whose name, description and URL boxes are bound to a small view model. The
 * model is seeded from a block definition found by document serial number and definition index. On
 * OK it writes the name and description back, then the URL, and prints a line. It returns false
 * when the document or definition is missing or deleted, the dialog is cancelled, or the rename is
 * refused.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Rhino.UI.Forms;

namespace Commands.Commands
{
  /// <summary>
  /// The block properties window: name, description and URL of a block definition, applied to the
  /// definition when the window is closed with OK.
  /// </summary>
  static class ShowBlockProperties
  {
    /// <summary>
    /// Each setter goes through SetProperty, which sends the change notification the text bindings
    /// rely on.
    /// </summary>
    class BlockPropertiesViewModel : ViewModel
    {
      string m_name, m_description, m_url;
      public string Name { get => m_name; set => SetProperty(value, ref m_name); }
      public string Description { get => m_description; set => SetProperty(value, ref m_description); }
      public string Url { get => m_url; set => SetProperty(value, ref m_url); }
    }

    public static bool ShowBlockPropertiesWindow(uint docSerialNumber, int instanceDefinitionIndex)
    {
      var doc = RhinoDoc.FromRuntimeSerialNumber(docSerialNumber);
      var idef = doc?.InstanceDefinitions[instanceDefinitionIndex];
      if (idef == null || idef.IsDeleted)
        return false;

      // The dialog edits these copies, so cancelling leaves the block definition as it was.
      var vm = new BlockPropertiesViewModel { Name = idef.Name, Description = idef.Description, Url = idef.Url };
      var name = new TextBox();
      name.TextBinding.BindDataContext((BlockPropertiesViewModel m) => m.Name);
      var description = new TextArea { Size = new Size(240, 60) };
      description.TextBinding.BindDataContext((BlockPropertiesViewModel m) => m.Description);
      var url = new TextBox();
      url.TextBinding.BindDataContext((BlockPropertiesViewModel m) => m.Url);
      // The three bindings resolve through the layout's DataContext, which is vm.
      var dialog = new CommandDialog
      {
        Title = Localization.LocalizeString("Block Definition Properties", 1553),
        Content = new TableLayout
        {
          DataContext = vm,
          Spacing = new Size(4, 4),
          Rows =
          {
            new TableRow(new Label { Text = Localization.LocalizeString("Name", 1554) }, name),
            new TableRow(new Label { Text = Localization.LocalizeString("Description", 1555) }, description),
            new TableRow(new Label { Text = Localization.LocalizeString("URL", 1556) }, url)
          }
        }
      };
      // Anything but OK, including closing the window, returns false before any change is made.
      if (dialog.ShowModal(RhinoEtoApp.MainWindow) != Result.Success)
        return false;

      // A name that another block already has leaves the definition unchanged.
      if (!doc.InstanceDefinitions.Modify(idef, vm.Name?.Trim(), vm.Description ?? string.Empty, false))
      {
        RhinoApp.WriteLine(Localization.LocalizeString("Unable to rename block \"{0}\" to \"{1}\".", 1557), idef.Name, vm.Name);
        return false;
      }
      // Reached only after Modify succeeded, so a refused rename leaves the URL unchanged too; the
      // URL description is passed as empty.
      doc.InstanceDefinitions.ModifyUrl(idef.Index, vm.Url ?? string.Empty, string.Empty);
      RhinoApp.WriteLine(Localization.LocalizeString("Block \"{0}\": {1}", 1558), idef.Name, idef.Description);
      return true;
    }
  }
}

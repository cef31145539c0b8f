/*
 * Shows the installed plug-ins as rows of a four-column grid on an options page, with a check box
 * column bound to each row's Enabled value. The grid is built once, on the first request for the
 * page control. Its data store is the Plugins collection, so the grid follows that collection's
 * changes. Each time the page becomes active, Reload empties the collection and refills it from
 * the installed plug-ins.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.PlugIns;
using Rhino.UI;

namespace Commands.UI
{
  /// <summary>
  /// Options page listing the installed plug-ins; the check box column sets whether each one
  /// loads.
  /// </summary>
  class PluginManagerPage : OptionsDialogPage
  {
    GridView m_grid;

    public PluginManagerPage() : base(Localization.LocalizeString("Plug-ins", 1351))
    {
    }

    public ObservableCollection<PluginInformation> Plugins { get; } = new ObservableCollection<PluginInformation>();

    public override object PageControl => m_grid ?? (m_grid = CreateGrid());

    GridView CreateGrid()
    {
      var grid = new GridView { DataStore = Plugins, Size = new Size(400, 300) };
      // Only this column sets Editable, so the check box is the one cell a user can change; the
      // other three columns show text.
      grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Enabled", 1352), DataCell = new CheckBoxCell(nameof(PluginInformation.Enabled)), Editable = true });
      grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Name", 1353), DataCell = new TextBoxCell(nameof(PluginInformation.Name)) });
      grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Loaded", 1354), DataCell = new TextBoxCell(nameof(PluginInformation.LoadedString)) });
      grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Organization", 1355), DataCell = new TextBoxCell(nameof(PluginInformation.Organization)) });
      return grid;
    }

    public override bool OnActivate(bool active)
    {
      if (active)
        Reload();
      return true;
    }

    /// <summary>
    /// Rebuilds the rows from the host's plug-in list, sorted by name.
    /// </summary>
    void Reload()
    {
      Plugins.Clear();
      foreach (var plugin in PlugIn.GetInstalledPlugIns().OrderBy(p => p.Value))
      {
        var info = PlugIn.GetPlugInInfo(plugin.Key);
        // A plug-in whose info lookup returns null gets no row.
        if (info == null)
          continue;
        var row = new PluginInformation { Id = plugin.Key };
        row.Update(new PluginInformation { Id = plugin.Key, Name = plugin.Value, Info = info, Commands = info.CommandNames.ToList() });
        Plugins.Add(row);
      }
    }
  }
}

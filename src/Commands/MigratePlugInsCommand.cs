/*
 * Offers to load plug-ins registered with a previous Rhino version. A native call fills three
 * parallel arrays: ids, display names and file paths. When it reports none, the user is told and
 * the command still succeeds. Otherwise the names appear in a checklist with every entry
 * preselected. Each entry left checked is then loaded from the path at the same index.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI;

namespace Commands.Commands
{
  public class MigratePlugInsCommand : Command
  {
    public override string EnglishName => LOC.COMMANDNAME("MigratePlugIns");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The wrappers own native memory, and the using blocks release it after loading finishes.
      // Names and paths are read by a shared index, so their order must match.
      using (SimpleArrayGuid plugin_ids = new SimpleArrayGuid())
      using (ClassArrayString plugin_names = new ClassArrayString())
      using (ClassArrayString plugin_paths = new ClassArrayString())
      {
        IntPtr ptrPluginIds = plugin_ids.NonConstPointer();
        IntPtr ptrPluginNames = plugin_names.NonConstPointer();
        // This pointer targets plugin_paths, which later supplies the load paths.
        IntPtr ptrPluginCrosses = plugin_paths.NonConstPointer();

        // A zero return means no migratable plug-ins were found. The code then only reports this,
        // either in a dialog or on the command line depending on mode.
        if (0 == UnsafeNativeMethods.RHC_GetMigrationPlugins(ptrPluginIds, ptrPluginNames, ptrPluginCrosses))
        {
          if (mode == RunMode.Interactive)
          {
            Dialogs.ShowMessage(Localization.LocalizeString("No plug-ins found to migrate from previous Rhino version", 1268),
              Localization.LocalizeString("Migrate Plug-ins", 1269),
              ShowMessageButton.OK, ShowMessageIcon.None);
          }
          else
          {
            RhinoApp.WriteLine(Localization.LocalizeString("No plug-ins found to migrate from previous Rhino version", 1270));
          }
          return Result.Success;
        }

        var plugin_names_array = plugin_names.ToArray();

        // All entries start checked, so accepting the dialog unchanged migrates everything listed.
        var values = new bool[plugin_names_array.Length];
        for (var i = 0; i < values.Length; i++)
        {
          values[i] = true;
        }

        var check_vales = Dialogs.ShowCheckListBox(Localization.LocalizeString("Migrate Plug-ins", 1271), Localization.LocalizeString("Select plug-ins to migrate", 1272), plugin_names_array, values);
        // A null result means the dialog was dismissed, so nothing is loaded.
        if (null == check_vales)
          return Result.Cancel;

        var plugin_paths_array = plugin_paths.ToArray();
        // The result array is indexed in the same order as the names shown. Entry i therefore
        // loads plugin_paths_array[i].
        for (int i = 0; i < check_vales.Length; i++)
        {
          if (check_vales[i])
          {
            Guid id;
            // The id returned by the load is not used afterwards. The command returns Success
            // whatever each load does.
            Rhino.PlugIns.PlugIn.LoadPlugIn(plugin_paths_array[i], out id);
          }
        }
      }

      return Result.Success;
    }
  }
}

/*
 * Hidden command that flips the UseDebugFolder flag under Options, then PackageManager, in the
 * application settings and prints the package install folder. A missing flag reads as false, so
 * the first run sets it to true.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.PlugIns;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestPackageManagerDebugFolderCommand : Command
  {
    public override string EnglishName
    {
      get { return "TestPackageManagerDebugFolder"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var settings = PlugIn.GetPluginSettings(RhinoApp.CurrentRhinoId, false);
      var options = settings.GetChild("Options");
      var packageSettings = options.GetChild("PackageManager");
      var key = "UseDebugFolder";
      var useDebug = !packageSettings.GetBool(key, false);
      packageSettings.SetBool(key, useDebug);

      // The folder is queried after the flag is written, so the printed path is computed with the
      // new setting already stored.
      RhinoApp.WriteLine($"Package Manager install directory: {HostUtils.AutoInstallPlugInFolder(true)}");
      
      return Result.Success;
    }
  }
}

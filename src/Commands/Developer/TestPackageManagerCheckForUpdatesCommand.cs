/*
 * Hidden command that starts an asynchronous package update check with argument 0 and returns
 * Success without awaiting the call.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.PlugIns;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestPackageManagerCheckForUpdatesCommand : Command
  {
    public override string EnglishName
    {
      get { return "TestPackageManagerCheckForUpdates"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      PackageManager.UpdatePackagesAsync(0);
      return Result.Success;
    }
  }
}

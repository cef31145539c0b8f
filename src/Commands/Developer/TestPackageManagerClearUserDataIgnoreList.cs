/*
 * Hidden command that writes an empty array over the "UnknownUserDataBlockList" string list in the
 * package manager command settings, which clears any stored entries, and then returns Success.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.PlugIns;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestPackageManagerClearUserDataIgnoreList : Command
  {
    public override string EnglishName
    {
      get { return "TestPackageManagerClearUserDataIgnoreList"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var settings = CommandsPlugIn.Instance.CommandSettings("PackageManager");
      var key = "UnknownUserDataBlockList";
      settings.SetStringList(key, new string[] { });
      return Result.Success;
    }
  }
}

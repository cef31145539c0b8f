/*
 * Hidden command that merges a fixed queue of package folders into a fixed list of two search
 * paths by calling HostUtils.AddSearchPathsWithoutDuplicatePackages. It then prints every entry of
 * the resulting list, one per line.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using Rhino.PlugIns;
using System.IO;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestMergeSearchPaths : Command
  {
    public override string EnglishName
    {
      get { return "TestMergeSearchPaths"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var searchPaths = new List<string>
      {
        @"/Users/testuser/Library/Application Support/TelteRa/Rhinoceros/packages/8.0/abc/1.0.0",
        @"/Users/testuser/Library/Application Support/TelteRa/Rhinoceros/packages/8.0/def/1.0.0/net8.0",
      };
      var uninstallQueue = new List<string>()
      {
        @"/Users/testuser/Library/Application Support/TelteRa/Rhinoceros/packages/8.0/ghi/1.0.0",
        @"/Users/testuser/Library/Application Support/TelteRa/Rhinoceros/packages/8.0/abc/1.1.0",
        @"/Users/testuser/Library/Application Support/TelteRa/Rhinoceros/packages/8.0/def/1.0.0/net48",
        @"/Users/testuser/Library/Application Support/TelteRa/Rhinoceros/packages/8.0/abc/1.1.0/net8.0"
      };
      // Each queued path becomes a DirectoryInfo. Select is lazy, so those objects are created
      // only when the merge enumerates them.
      var list = uninstallQueue.Select(x => new DirectoryInfo(x));
      // searchPaths is passed by ref, so the call may change or replace the list, and the loop
      // prints whatever it holds afterwards.
      HostUtils.AddSearchPathsWithoutDuplicatePackages(ref searchPaths, list);

      foreach(var f in searchPaths)
      {
        RhinoApp.WriteLine(f);
      }

      return Result.Success;
    }
  }
}

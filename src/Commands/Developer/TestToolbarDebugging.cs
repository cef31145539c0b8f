/*
 * Checks every toolbar file controller for icons whose own Id differs from the key they are stored
 * under. When any are found, it writes the counts to the debug output.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using Rhino.UI.Internal.TabPanels;
using System;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestToolbarDebugging : Command
  {
    public override string EnglishName => "TestToolbarDebugging";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      foreach (var controller in ToolBarFileController.GetControllerList())
      {
        int mismatchCount = 0;
        int realGuidDifferenceCount = 0;
        controller.Icons.Iterate((Guid id, VectorImageController icon) =>
        {
          // mismatchCount counts every icon whose Id differs from its key. realGuidDifferenceCount
          // counts only those whose Id is not Guid.Empty. Three mismatches, one with an empty Id,
          // print "mismatch count = 3; real guid diff = 2".
          if (icon.Id != id)
          {
            mismatchCount++;
            if (icon.Id != Guid.Empty)
              realGuidDifferenceCount++;
          }
        });
        // Controllers with no mismatches write nothing.
        if (mismatchCount > 0)
          HostUtils.DebugString($"mismatch count = {mismatchCount}; real guid diff = {realGuidDifferenceCount}");
      }
      return Result.Success;
    }
  }
}

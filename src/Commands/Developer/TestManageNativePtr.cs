/*
 * Hidden command that forces a full garbage collection, waits for pending finalizers, then prints
 * a placeholder message and returns success.
 */
using Rhino;
using Rhino.Commands;
using System;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestManageNativePtr : Command
  {
    public override string EnglishName { get { return "TestManageNativePtr"; } }
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Result rc = Result.Success;

      GC.Collect();
      GC.WaitForPendingFinalizers();

      RhinoApp.WriteLine("Under construction.");
      return rc;
    }
  }
}

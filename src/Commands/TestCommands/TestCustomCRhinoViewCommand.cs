/*
 * Hidden command that opens the floating custom-view form for the document, or reuses the one
 * already open, and reports success.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;

namespace Commands.Commands.TestCommands
{
  [CommandStyle(Style.Hidden)]
  public class TestCustomCRhinoViewCommand : Command
  {
    public override string EnglishName => "TestCustomCRhinoView";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      TestCustomCRhinoViewForm.Show(doc);
      return Result.Success;
    }
  }
}

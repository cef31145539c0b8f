/*
 * Hidden command that turns on the application-wide EtoInspector setting and tells the user that a
 * restart is required. It never turns the setting off.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;

namespace Commands.Commands.TestCommands
{
  [CommandStyle(Style.Hidden)]
  public class TestEtoInspectorCommand : Command
  {
    public override string EnglishName => "TestEtoInspector";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Rhino.PersistentSettings.RhinoAppSettings.SetBool("EtoInspector", true);
      RhinoApp.WriteLine("Rhino must be restarted for changes to take effect");
      return Result.Success;
    }
  }
}

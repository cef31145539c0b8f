/*
 * Hidden command that reads boolean values from a "Test" child of the application's plug-in
 * settings and prints the Toggle value, which is false when no value is stored.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Commands.Commands.Developer
{
  [CommandStyle(Rhino.Commands.Style.Hidden)]
  public class TestDelayedAdvancedSetting : Command
  {
    private bool Toggle
    {
      get
      {
        // Each read of Toggle fetches the settings again and calls AddChild("Test"), so the
        // printed value is whatever is stored when the property is read.
        var settings = PlugIn.GetPluginSettings(RhinoApp.CurrentRhinoId, false);
        var child = settings.AddChild("Test");
        return child.GetBool("Toggle", false);
      }
    }

    public override string EnglishName => "TestDelayedAdvancedSetting";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var settings = PlugIn.GetPluginSettings(RhinoApp.CurrentRhinoId, false);
      var child = settings.AddChild("Test");
      var setting = child.GetBool("TestSettings",true );
      RhinoApp.WriteLine($"{EnglishName}: The test toggle has been twiddled to {Toggle}");
      return Result.Success;
    }
  }
}

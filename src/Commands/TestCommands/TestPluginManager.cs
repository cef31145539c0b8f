/*
 * A hidden command that reads and toggles the EnableETOPluginManger flag in this command's
 * settings. The prompt says the change takes effect only after a restart.
 */
using System.Runtime.InteropServices.ComTypes;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Commands.Commands.TestCommands
{
  [CommandStyle(Style.Hidden)]
  public class TestPluginManager : Command
  {
    private static TestPluginManager _instance;
    public static bool ShowPluginManager;

    public bool GetPluginManagerVisibleState()
    {
      return Settings.GetBool("EnableETOPluginManger", false);
    }
    public TestPluginManager()
    {
      _instance = this;
      // The static copy is taken once at construction, so later toggles change the stored setting
      // but not ShowPluginManager.
      ShowPluginManager = GetPluginManagerVisibleState();
    }

    public static TestPluginManager Instance => _instance;

    public override string EnglishName => "TestPluginManager";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      bool state = Settings.GetBool("EnableETOPluginManger", false);
      OptionToggle optionToggle = new OptionToggle(state, "No", "Yes");
      GetOption go = new GetOption();
      go.SetCommandPrompt("Enable ETO Plugin Manger? (Requires Restart)");
      go.AddOptionToggle("Enable", ref optionToggle);
      go.Get();

      // Only picking the Enable option saves; Enter, Escape or any other result cancels and leaves
      // the setting unchanged.
      if (go.Result() != GetResult.Option)
        return Result.Cancel;

      Settings.SetBool("EnableETOPluginManger", optionToggle.CurrentValue);

      return Result.Success;
    }

  }

}

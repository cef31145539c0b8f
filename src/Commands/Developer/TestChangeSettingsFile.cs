/*
 * A hidden test command that registers and opens the settings test panel and runs the persistent
 * settings test harness. It then bumps the shared counter once, prints the save message and the
 * counter, and waits for Enter.
 */
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestChangeSettingsFile : Rhino.Commands.Command
  {
    public TestChangeSettingsFile()
    {
      // The panel's view model reads this instance for its counter key and for the
      // multiple-counters setting.
      Instance = this;
    }

    static bool g_panel_registered;
    static void RegisterPanel()
    {
      // Keeps panel registration to once per session, however often the command runs.
      if (g_panel_registered)
        return;
      g_panel_registered = true;
      Panels.RegisterPanel(CommandsPlugIn.Instance, typeof(SettingsPanel), "Test Settings System", CommandsPlugIn.GetIcon("ico_gear_hot.ico"), PanelType.System);
    }

    public static TestChangeSettingsFile Instance { get; private set; }

    public override string EnglishName => "TestChangeSettingsFile";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      RegisterPanel();
      Rhino.PersistentSettings.Service.TestHarness();
      Panels.OpenPanel(typeof(SettingsPanel).GUID);

      SettingsPanel.PanelViewModel.IncrementCounter();
      RhinoApp.WriteLine($"{SettingsPanel.PanelViewModel.SettingsChangedMessage}");
      RhinoApp.WriteLine($"Settings counter: {SettingsPanel.PanelViewModel.Counter}");

      string str = string.Empty;
      // Waits for Enter; the prompt states that the settings file is written once the command
      // ends.
      Rhino.Input.RhinoGet.GetString("Settings file will write when command ends, press enter to continue", true, ref str);

      return Result.Success;
    }

  }
}

/*
 * Hidden command that stores whether the Eto linetype options panel is enabled. When the command
 * object is constructed, it copies the stored flag into the static ShowEtoLinetypes field. Running
 * the command only rewrites the setting, and the field picks up the new value at the next restart.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Commands.Commands.TestCommands
{
  [CommandStyle(Style.Hidden)]
  public class TestEnableETOLinetypesOptions : Command
  {
    public static bool ShowEtoLinetypes;
    static TestEnableETOLinetypesOptions _instance;
    public TestEnableETOLinetypesOptions()
    {
      _instance = this;
      ShowEtoLinetypes = GetEtoLinetypesVisibleState();
    }

    public static TestEnableETOLinetypesOptions Instance => _instance;

    public bool GetEtoLinetypesVisibleState()
    {
      return Settings.GetBool("EnableETOLinetypes", false);
    }
    
    public override string EnglishName => "TestEnableETOLinetypesOptions";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var enable = new OptionToggle(Settings.GetBool("EnableETOLinetypes", false), "No", "Yes");
      var option = new GetOption();
      option.SetCommandPrompt("Enable ETO Linetypes Options panel? (Requires Restart)");
      option.AddOptionToggle("Enable", ref enable);
      option.Get();
      // Any result other than a toggle click, such as Enter or Escape, leaves the setting
      // unchanged.
      if(option.Result() != GetResult.Option)
        return Result.Cancel;
      Settings.SetBool("EnableETOLinetypes", enable.CurrentValue);
      return Result.Success;
    }
  }
}

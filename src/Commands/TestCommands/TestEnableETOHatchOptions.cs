/*
 * Hidden command that stores whether the Eto hatch options panel is enabled. The static
 * ShowEtoHatches value is read from settings only when the command object is constructed. Running
 * the command changes only the stored setting, so the new value applies after a restart.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Commands.Commands.TestCommands
{
  [CommandStyle(Style.Hidden)]
  public class TestEnableETOHatchOptions : Command
  {
    public static bool ShowEtoHatches;
    static TestEnableETOHatchOptions _instance;
    public TestEnableETOHatchOptions()
    {
      _instance = this;
      ShowEtoHatches = GetEtoHatchesVisibleState();
    }

    public static TestEnableETOHatchOptions Instance => _instance;

    public override string EnglishName => "TestEnableETOHatchOptions";

    public bool GetEtoHatchesVisibleState()
    {
      return Settings.GetBool("EnableETOHatches", false);
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var enable = new OptionToggle(Settings.GetBool("EnableETOHatches", false), "No", "Yes");
      var option = new GetOption();
      option.SetCommandPrompt("Enable ETO Hatches Options panel? (Requires Restart)");
      option.AddOptionToggle("Enable", ref enable);
      option.Get();
      // Only clicking the toggle returns Option. Pressing Enter or Escape cancels, and the stored
      // value stays unchanged.
      if (option.Result() != GetResult.Option)
        return Result.Cancel;
      // The flipped toggle value is saved, but ShowEtoHatches is not updated here.
      Settings.SetBool("EnableETOHatches", enable.CurrentValue);
      return Result.Success;
    }
  }
}

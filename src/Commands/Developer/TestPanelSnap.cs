/*
 * Lets the user choose a panel snapping mode and stores it as an integer app setting. The setting
 * uses 0 for None, 1 for Hard and 2 for Soft.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using static Rhino.PersistentSettings;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestPanelSnap : Command
  {
    public override string EnglishName => "TestPanelSnap";

    protected override Result RunCommand(RhinoDoc doc, RunMode runMode)
    {
      int existingMode = RhinoAppSettings.GetInteger("PanelSnappingMode", 0);
      using (var go = new GetOption())
      {
        go.AddOption("None");
        int hardIndex = go.AddOption("HardOption");
        int softIndex = go.AddOption("SoftSnap");
        go.SetCommandPrompt("Panel snap mode");
        string[] keys = new string[] { "None", "Hard", "Soft" };
        // The stored value indexes the keys array directly, so the prompt default is correct only
        // for values 0 to 2.
        go.SetCommandPromptDefault(keys[existingMode]);
        go.Get();

        // Pressing Enter or cancelling leaves the stored setting unchanged.
        if (go.CommandResult() == Result.Success)
        {
          int index = go.OptionIndex();
          int newValue = 0;
          // Any index other than the Hard or Soft options, including None, stores 0.
          if (index == hardIndex)
            newValue = 1;
          if (index == softIndex)
            newValue = 2;
          RhinoAppSettings.SetInteger("PanelSnappingMode", newValue);
        }
      }
      return Result.Success;
    }
  }
}

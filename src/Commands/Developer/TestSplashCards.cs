/*
 * Lets the user toggle whether splash cards are shown and stores the choice as a boolean in
 * persistent settings. It uses the same plug-in id that TestOverrideSplashSettings uses.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Render;

namespace Commands.Commands.Developer
{
  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.ScriptRunner)]
  public class TestSplashCards : Rhino.Commands.Command
  {
    protected static Guid s_id = new Guid("22b59a32-7fa8-45a9-940c-8e04d58cb3a9");

    protected const string SPLASH_CARD_VISIBILITY_OVERRIDE_KEY = "Rhino.Splash.ShowCards";

    public override string EnglishName => "SplashCards";

#pragma warning disable 0693

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      PersistentSettings plugin_settings = PersistentSettings.FromPlugInId(s_id);
      if (null != plugin_settings)
      {
        // The toggle starts from the stored value, or from true when the key has never been saved.
        var toggle = new OptionToggle(plugin_settings.GetBool(SPLASH_CARD_VISIBILITY_OVERRIDE_KEY, true), Rhino.UI.Localization.LocalizeCommandOptionName("No", 2647), Rhino.UI.Localization.LocalizeCommandOptionName("Yes", 2648));

        // set up the options
        GetOption go = new GetOption();
        go.SetCommandPrompt(Rhino.UI.Localization.LocalizeString("Select Option", 2363));
        int idx_toggle = go.AddOptionToggle(Rhino.UI.Localization.LocalizeCommandOptionName("ShowCards", 2649), ref toggle);

        // Each click on ShowCards saves the new value immediately. Pressing Enter or cancelling
        // ends the loop, and the command returns Success either way.
        while(go.Get() == GetResult.Option)
        {
          int i = go.Option().Index;

          if (idx_toggle == i)
          {
            plugin_settings.SetBool(SPLASH_CARD_VISIBILITY_OVERRIDE_KEY, toggle.CurrentValue);
          }
        }
      }

      return Result.Success;
    }

#pragma warning restore 0693
  }
}

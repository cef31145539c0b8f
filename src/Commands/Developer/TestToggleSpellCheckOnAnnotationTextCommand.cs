/*
 * Flips a SpellCheck flag stored in this command's own settings, treating an unset flag as false.
 * It then reports whether spell checking will be on or off after restart.
 */
using Rhino;
using Rhino.Commands;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class TestToggleSpellCheckOnAnnotationTextCommand : Command
  {
    public override string EnglishName => "TestToggleSpellCheckOnAnnotationText";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Settings are looked up under the command's English name, so each run reads back the value
      // the previous run stored.
      var perSettings = PlugIn.CommandSettings(EnglishName);
      var spellCheck = perSettings.GetBool("SpellCheck", false);
      spellCheck = !spellCheck;
      perSettings.SetBool("SpellCheck", spellCheck);
      var enOrDis = spellCheck ? "on" : "off";

      RhinoApp.WriteLine($"Annotation text spell checking will turned {enOrDis} the next time Rhino is restarted.");

      return Result.Success;
    }
  }
}

/*
 * Hidden test command that assigns a macro to a key-and-modifier combination through the
 * application's shortcut settings, then returns success without checking the result or using the
 * document.
 */
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Commands;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestAddKeyboardShortcut : Command
  {
    public override string EnglishName => "TestAddKeyboardShortcut";

    protected override Result RunCommand(RhinoDoc doc, RunMode runMode)
    {
      // add keyboard shortcut Ctrl+Shift+Alt+D to run command "Sphere"
      var key = KeyboardKey.D;
      var modifierKeys = ModifierKey.Control | ModifierKey.Shift | ModifierKey.Alt;

      ShortcutKeySettings.SetMacro(key, modifierKeys, "Sphere");

      return Result.Success;
    }
  }
}

/*
 * A hidden command that registers the properties editor panel and then opens it, always reporting
 * success.
 */
using Eto.Forms;
using Rhino.Commands;
using Rhino.UI;
using Rhino.UI.ObjectProperties;
using Rhino.UI.Controls;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.Developer
{
  [CommandStyle(Rhino.Commands.Style.Hidden)]
  public class TestUseDotNetObjectProperties : Command
  {
    public override string EnglishName => nameof(TestUseDotNetObjectProperties);

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // Registration comes first so the panel type is known when it is opened.
      PropertiesEditorPanel.Register();

      Panels.OpenPanel(typeof(PropertiesEditorPanel).GUID);

      return Result.Success;
    }
  }
}

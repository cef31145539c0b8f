/*
 * Hidden command that opens the display properties panel by its panel id and returns Success
 * whatever the open call does.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.Render;
using Rhino.UI;
using Rhino.UI.DialogPanels;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestETODisplayPropertiesPanel : Command
  {
    public override string EnglishName
    {
      get { return "TestETODisplayPropertiesPanel"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Panels.OpenPanel(DisplayPropertiesPanel.PanelId);

      return Result.Success;
    }
  }
}

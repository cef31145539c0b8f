/*
 * Hidden command that floats two dialog panels, found by the GUIDs of the PlotWidth and Linetype
 * types, in Show mode.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Rhino.UI.DialogPanels;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestShowRhinoUiDialogPanels : Command
  {
    public override string EnglishName => nameof(TestShowRhinoUiDialogPanels);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Panels.FloatPanel(typeof(PlotWidth).GUID, FloatPanelMode.Show);
      Panels.FloatPanel(typeof(Linetype).GUID, FloatPanelMode.Show);
      return Result.Success;
    }
  }
}

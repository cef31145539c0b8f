/*
 * Hidden command that calls TabPanelDockBarsBrowser.Browse with a null argument and always reports
 * success, whatever the browser does.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI.Internal.TabPanels;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TabPanelDockBarsCommand : Command
  {
    public override string EnglishName => "TabPanelDockBars";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      TabPanelDockBarsBrowser.Browse(null);
      return Result.Success;
    }
  }
}

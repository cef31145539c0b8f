/*
 * Hidden command that calls TabPanelBrowser.Browse with a null argument and then always reports
 * success to Rhino, with no document state read or changed.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Rhino.UI.Internal.TabPanels;
using Rhino.UI.Internal.TabPanels.Controls;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TabPanelsCommand : Command
  {
    public override string EnglishName => "TabPanels";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      TabPanelBrowser.Browse(null);
      return Result.Success;
    }
  }
}

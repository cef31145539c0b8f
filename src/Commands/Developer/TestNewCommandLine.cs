/*
 * Registers the dockable command line and shows its dock bar, then recalculates the Rhino window
 * layout. Registration comes first so that the dock bar id refers to a known panel.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI.Internal.DockBars;
using Rhino.UI.Internal.TabPanels;
using Rhino.Runtime;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestNewCommandLine : Command
  {
    public override string EnglishName => "TestCL2";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      CommandLine.Register();

      TabPanelDockBars.Show(doc, CommandLine.DockBarId, true);
      // The layout is recalculated after showing the dock bar so the window makes room for it.
      TabPanelDockBars.RecalculateRhinoLayout(doc);

      return Result.Success;
    }
  }
}

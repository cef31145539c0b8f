/*
 * Four commands toggle auto-hide on the sidebar dock site at the right, left, top or bottom of the
 * document's window. Each one delegates to ToggleSidebar.RunCommand with its location. All four
 * are DoNotRepeat, and the top and bottom variants are also hidden and use unlocalized names.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.UI.Internal.TabPanels;

namespace Commands.Commands.TabPanels
{
  internal static class ToggleSidebar
  {
    /// <summary>
    /// Fails without changing anything when the document is null, the location is Hidden, the
    /// document has no dock sites, or there is no site at that location.
    /// </summary>
    public static Result RunCommand(RhinoDoc doc, ControlBarDockLocation location)
    {
      if (doc == null || location == ControlBarDockLocation.Hidden)
        return Result.Failure;
      var sites = TabPanelDockSites.FromDocument(doc);
      if (sites == null)
        return Result.Failure;
      var dockSite = sites.FromControlBarDockLocation(location);
      if (dockSite == null)
        return Result.Failure;
      // Flips the current state, so running the command twice leaves the site as it was.
      dockSite.AutoHide = !dockSite.AutoHide;
      return Result.Success;
    }
  }


  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.DoNotRepeat)]
  public class TestToggleRightSidebarCommand : Command
  {
    public override string EnglishName => LOC.COMMANDNAME("ToggleRightSidebar");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return ToggleSidebar.RunCommand(doc, ControlBarDockLocation.Right);
    }
  }

  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.DoNotRepeat)]
  public class TestToggleLeftSidebarCommand : Command
  {
    public override string EnglishName => LOC.COMMANDNAME("ToggleLeftSidebar");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return ToggleSidebar.RunCommand(doc, ControlBarDockLocation.Left);
    }
  }

  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden | Rhino.Commands.Style.DoNotRepeat)]
  public class TestToggleTopSidebarCommand : Command
  {
    public override string EnglishName => "TestToggleTopSidebar";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return ToggleSidebar.RunCommand(doc, ControlBarDockLocation.Top);
    }
  }

  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden | Rhino.Commands.Style.DoNotRepeat)]
  public class TestToggleBottomSidebarCommand : Command
  {
    public override string EnglishName => "TestToggleBottomSidebar";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return ToggleSidebar.RunCommand(doc, ControlBarDockLocation.Bottom);
    }
  }
}

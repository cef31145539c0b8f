/*
 * Hidden command that flips the auto-hide state of the Left dock site and gives Right and Bottom
 * the same new value. If Left was false and Right true, all three become true.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI.Internal.TabPanels;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestToggleDockSites : Command
  {
    public override string EnglishName => "TestToggleDockSites";
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var mini_docksites = TabPanelDockSites.FindOrCreate(doc);
      var bottom = mini_docksites.Bottom;
      bool isHidden;
      mini_docksites.Right.AutoHide = isHidden = mini_docksites.Left.AutoHide = !mini_docksites.Left.AutoHide;
      bottom.AutoHide = isHidden;
      return Result.Success;
    }
  }
}

/*
 * Opens the menu editor panel on the default RUI file, owned by the main Eto window, and returns
 * the panel's result as the command's own.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.UI.Internal.RuiIo;
using Rhino.UI.Internal.TabPanels.MenuEditor;

namespace Commands.Commands.TabPanels
{
  #region rhinocommon
  public class MenusCommand : Rhino.Commands.Command
  {
    public override string EnglishName => LOC.COMMANDNAME("Menus");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return RhinoMenuEditorPanel.Show(RuiDefaultRui.Id, Rhino.UI.RhinoEtoApp.MainWindow);
    }
  }
  #endregion
}

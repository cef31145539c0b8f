/*
 * Lets the user pick a toolbar, from a browser dialog when interactive or from a script prompt
 * otherwise, and shows it through ToolBarFileController. The result is written to the command
 * line, naming the toolbar and, on success, the container it appeared in.
 */
using System;
using Rhino.Commands;
using Rhino.UI;
using Rhino.UI.Internal.TabPanels;
using Rhino.UI.Internal.TabPanels.Controls;

namespace Commands.Commands.TabPanels
{
  public class ShowToolbarCommand : Command
  {
    public override string EnglishName { get { return LOC.COMMANDNAME("ShowToolBar"); } }

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      ToolBarController toolbar;
      Result rc = mode == RunMode.Interactive
        ? ToolBarBrowser.Show(RhinoEtoApp.MainWindow, Rhino.UI.Localization.LocalizeString("Select ToolBar To Show", this, 2404), Guid.Empty, Guid.Empty, out toolbar)
        : ToolBarBrowser.RunScript(doc, out toolbar);
      if (rc == Result.Success && null != toolbar)
      {
        var container = ToolBarFileController.ShowToolBar(doc, toolbar.FileId, toolbar.Id);
        if (null == container)
          Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("Error showing toolbar '{0}'", this, 2405), toolbar.NameWithAlias ?? string.Empty);
        else
          Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("Toolbar '{0}' shown in container '{1}'", this, 2406), toolbar.NameWithAlias ?? string.Empty, container.Name ?? string.Empty);
      }
      // Success is returned even when no toolbar was chosen or showing it failed. A failure to
      // show is only reported as a message.
      return Result.Success;
    }
  }
}

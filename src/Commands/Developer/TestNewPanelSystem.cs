/*
 * Hidden command that steps the Layers and Notes panels through different states each time it
 * runs, using the remembered dock bar id to tell the first run from later ones.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestNewPanelSystem : Command
  {
    public override string EnglishName => "TestNewPanelSystem";
    /// <summary>
    /// Set on the first run and never cleared, so the first branch below runs only once per
    /// instance of this command.
    /// </summary>
    Guid _panelId = Guid.Empty;
    
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (_panelId == Guid.Empty)
      {
        Panels.OpenPanel(Guid.Empty, PanelIds.Layers, true);
        // The dock bar that now holds Layers; Object Properties is opened into it next.
        _panelId = Panels.PanelDockBar(PanelIds.Layers);
        Panels.OpenPanel(_panelId, PanelIds.ObjectProperties, false);
        Panels.OpenPanel(Guid.Empty, PanelIds.Notes, true);
        Panels.OpenPanel(PanelIds.ContextHelp, true);
      }
      else if (Panels.IsPanelVisible(PanelIds.Layers) && Panels.IsPanelVisible(PanelIds.Notes))
      {
        var dock_bar_id_1 = Panels.PanelDockBar(PanelIds.Layers);
        var dock_bar_id_2 = Panels.PanelDockBar(PanelIds.Notes);
        if (dock_bar_id_1 != dock_bar_id_2)
          Panels.OpenPanel(dock_bar_id_1, PanelIds.Notes, true);
        else
          Panels.ClosePanel(PanelIds.Notes);
      }
      else
      {
        // Reached when either panel is hidden: reopens Layers and places Notes in whatever dock
        // bar Layers ended up in.
        Panels.OpenPanel(PanelIds.Layers, true);
        Panels.OpenPanel(Panels.PanelDockBar(PanelIds.Layers), PanelIds.Notes, true);
      }
      
      return Result.Success;
    }
  }
}

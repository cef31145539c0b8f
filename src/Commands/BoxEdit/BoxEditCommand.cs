/*
 * Registers the per-document BoxEdit panel when the command object is constructed, and opens or
 * toggles that panel when run. Interactive runs open the panel. Other run modes prompt for a
 * Visible option of Yes, No or Toggle, and open or close the panel depending on that choice and on
 * whether it is already visible.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.Collections;
using Rhino.Display;
using Rhino.UI.Controls;
using Rhino.UI.Forms;
using Command = Rhino.Commands.Command;
using Eto.Drawing;

namespace Commands.Commands.BoxEdit
{
  public class BoxEditCommand : Command
  {
    public BoxEditCommand()
    {
      Instance = this;
      Panels.RegisterPanel(this.PlugIn, typeof(BoxEditPanel), Localization.LocalizeString("BoxEdit", 403), null, Rhino.Resources.ResourceIds.Tabs_TabBoxEditSvg, PanelType.PerDoc);
    }
    public static BoxEditCommand Instance { get; private set; }
    public override string EnglishName => LOC.COMMANDNAME("BoxEdit");

    Result RunCommandLine(bool bVisible)
    {
      var visible_off = new List<LocalizeStringPair>()
      {
        Localization.LocalizeCommandOptionValue("Yes", 209),
        Localization.LocalizeCommandOptionValue("No", 210),
        Localization.LocalizeCommandOptionValue("Toggle", 211)
      };

      // The option list starts on Yes when the panel is already visible and on No otherwise.
      int idx = bVisible ? 0 : 1;

      var go = new GetOption();
      go.SetCommandPrompt(Localization.LocalizeString("Choose BoxEdit option", 873));
      go.AddOptionList(Localization.LocalizeCommandOptionName("Visible", 181), visible_off, idx);
      // Any result from Get other than choosing the option returns Cancel and leaves the panel
      // unchanged.
      if (GetResult.Option == go.Get())
      {
        var opt = go.Option();
        if (opt == null) return Result.Failure;
        idx = opt.CurrentListOptionIndex;
        // Opening or closing only happens when it would change the current visibility.
        if (0 == idx)
        {
          if (!bVisible)
            Panels.OpenPanel(BoxEditPanel.PanelId);
        }
        else if (1 == idx)
        {
          if (bVisible)
            Panels.ClosePanel(BoxEditPanel.PanelId);
        }
        else
        {
          // Index 2 is Toggle, which flips the current visibility.
          if (bVisible)
            Panels.ClosePanel(BoxEditPanel.PanelId);
          else
            Panels.OpenPanel(BoxEditPanel.PanelId);
        }
      }
      else
      {
        return Result.Cancel;
      }

      return Result.Success;
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      bool bVisible = Panels.IsPanelVisible(BoxEditPanel.PanelId, true);
      // Only non-interactive runs, such as scripted ones, reach the option prompt.
      if (RunMode.Interactive != mode)
      {
        return RunCommandLine(bVisible);
      }
      else
      {
        // Open the Panel
        Panels.OpenPanel(BoxEditPanel.PanelId);
      }

      return Result.Success;
    }
  }
}

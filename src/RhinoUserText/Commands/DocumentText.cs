/*
 * Defines a command that opens, closes or toggles the per-document user text panel. The
 * constructor registers that panel and keeps the instance. When run interactively the command
 * always opens the panel; when scripted it asks for Hide, Show or Toggle and acts on the
 * visibility read before the prompt.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.UI;
using static Rhino.UI.Localization;
using Rhino.UI.ObjectProperties;

namespace RhinoUserText.Commands
{
  public class DocumentText : Rhino.Commands.Command
  {
    private static DocumentText _instance;
    public DocumentText()
    {
      // The panel is registered once per command object, as part of its construction, and is
      // created per document.
      Panels.RegisterPanel(PlugIn, typeof(UserStringsPanelControl), LocalizeString("Document User Text", 1264), null, Rhino.Resources.ResourceIds.Tabs_TabDocumentUsertextSvg, PanelType.PerDoc);
      _instance = this;
    }

    ///<summary>The only instance of the DocumentText command.</summary>
    public static DocumentText Instance => _instance;

    public override string EnglishName => LOC.COMMANDNAME(nameof(DocumentText));

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var helpid = UserStringsPanelControl.PanelId;
      // Read once before any prompt; every later choice depends on this value.
      var isvisible = Panels.IsPanelVisible(helpid, true);
      if (mode == RunMode.Scripted)
      {
        var go = new Rhino.Input.Custom.GetOption();
        go.SetCommandPrompt(LocalizeString("Choose document text option", 1265));
        var idxHide = go.AddOption(LocalizeCommandOptionName("Hide", 1448));
        var idxShow = go.AddOption(LocalizeCommandOptionName("Show", 1449));
        var idxToggle = go.AddOption(LocalizeCommandOptionName("Toggle", 1450));
        go.Get();

        // Cancellation or any other non-success result of the prompt is returned as is.
        if (go.CommandResult() != Result.Success)
          return go.CommandResult();

        var option = go.Option();
        // Getting no option after a successful prompt counts as a failure.
        if (null == option)
          return Result.Failure;

        var idx = option.Index;
        if (idx == idxHide)
        {
          if (isvisible)
            Panels.ClosePanel(helpid);
        }
        else if (idx == idxShow)
        {
          if (!isvisible)
            Panels.OpenPanel(helpid);
        }
        else if (idx == idxToggle)
        {
          if (isvisible)
            Panels.ClosePanel(helpid);
          else
            Panels.OpenPanel(helpid);
        }
      }
      else
      {
        // Outside scripted mode the panel is always opened, with no prompt.
        Panels.OpenPanel(helpid);
      }
      return Result.Success;
    }
  }
}

/*
 * Shows the Linetypes panel. An interactive run opens it directly, while a scripted run asks on
 * the command line whether the panel tab should be visible and then opens, closes or toggles it.
 * The constructor registers the panel per document and stores the instance in the static Instance
 * property.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.UI.DialogPanels;
namespace Commands.Commands
{
  public class LinetypesCommand : Command
  {
    public override string EnglishName => LOC.COMMANDNAME("Linetypes");
    public static LinetypesCommand Instance { get; private set; }

    public LinetypesCommand()
    {
      Instance = this;

      // Register the panel at plugin load time otherwise it won't have focus
      Rhino.UI.Panels.RegisterPanel(PlugIn, typeof(LinetypesCommandPanel), Localization.LocalizeString("Linetypes", 2493), null, Rhino.Resources.ResourceIds.Svg_PanelLinetypesSvg, PanelType.PerDoc);
    } 

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Only scripted runs prompt for an option; every other run opens the panel directly.
      if (mode == RunMode.Scripted)
      {
        PanelVisibilitySetter();
      }
      else
        Rhino.UI.Panels.OpenPanel(LinetypesCommandPanel.PanelId);

      return Result.Success;
    }

    void PanelVisibilitySetter()
    {
      Rhino.UI.Panels.RegisterPanel(PlugIn, typeof(LinetypesCommandPanel), Localization.LocalizeString("Linetypes", 2494), null, Rhino.Resources.ResourceIds.Svg_PanelLinetypesSvg, PanelType.PerDoc);
      // Visibility is read before prompting and used both for the list default and for each choice
      // below.
      bool is_visible = Rhino.UI.Panels.IsPanelVisible(LinetypesCommandPanel.PanelId, true);

      List<LocalizeStringPair> listValues = new List<LocalizeStringPair> { Localization.LocalizeCommandOptionValue("Yes", 1213),
                                                                           Localization.LocalizeCommandOptionValue("No", 1214),
                                                                           Localization.LocalizeCommandOptionValue("Toggle", 1215)
                                                                          };
      int listOption = (is_visible) ? 0 : 1; // Default value depending on panel visibility

      var gopt = new GetOption();
      gopt.SetCommandPrompt(Localization.LocalizeString("Select options", 2495));
      gopt.AddOptionList(Localization.LocalizeCommandOptionName("TabVisible", 1212), listValues, listOption);
      // Any result other than an option click, such as Escape, leaves the panel as it is.
      GetResult result = gopt.Get();

      if (result == GetResult.Option)
      {
        CommandLineOption optionSelected = gopt.Option();

        if (optionSelected == null)
          return;

        listOption = optionSelected.CurrentListOptionIndex;
        // Index 0 shows the panel, 1 hides it and 2 flips its current visibility. The first two
        // branches skip the panel call when the panel is already in the requested state.
        if (listOption == 0)
        {
          if (!is_visible)
            Rhino.UI.Panels.OpenPanel(LinetypesCommandPanel.PanelId);
        }
        else if (1 == listOption)
        {
          if (is_visible)
            Rhino.UI.Panels.ClosePanel(LinetypesCommandPanel.PanelId);
        }
        else
        { 
          if (is_visible)
            Rhino.UI.Panels.ClosePanel(LinetypesCommandPanel.PanelId);
          else
            Rhino.UI.Panels.OpenPanel(LinetypesCommandPanel.PanelId);
        }

      }
    }
  }


}

/*
 * Implements the NamedSelections command and registers its per-document panel. Run interactively,
 * the command opens that panel. Run from a script, it drives the same per-document view model
 * through command-line prompts: list, save, select, delete, rename, or set panel visibility. The
 * view model is looked up in the document's runtime data so the panel and the command share one
 * instance, and it is reloaded from saved data before each scripted run.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Commands.UI.Controls.NamedSelections;
using Commands.ViewModels;
using Commands.UI.Views;
using Rhino.DocObjects;
using Eto.Forms;
using System.Collections.Generic;

namespace Commands.Commands
{
  [CommandStyle(Style.ScriptRunner | Style.Transparent)]
  public class NamedSelections : Rhino.Commands.Command
  {
    /// <summary>
    /// Overwritten by every construction, so Instance returns the most recently created command
    /// object.
    /// </summary>
    static NamedSelections g_instance;

    /// <summary>
    /// Registers the panel during construction, so it exists before the command is ever run.
    /// </summary>
    public NamedSelections()
    {
      g_instance = this;
      // Register panel during RhinoCommon initialization
      Panels.RegisterPanel(base.PlugIn, typeof(UI.NamedSelectionsPanel), Localization.LocalizeString("Named Selections", 1943), null, Rhino.Resources.ResourceIds.Tabs_TabNamedSelectionsSvg, PanelType.PerDoc);
    }

    ///<summary>The only instance of this command.</summary>
    public static NamedSelections Instance => g_instance;

    public override string EnglishName => LOC.COMMANDNAME(nameof(NamedSelections));

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (mode == RunMode.Interactive)
      {
       Panels.OpenPanel(UI.NamedSelectionsPanel.PanelId);
      }
      else
      {
        // Scripted runs cannot use the panel UI, so they get the option prompt instead.
        CreateNamedSelectionCommandLineOptions(doc);
      }
      return Result.Success;
    }

    private void CreateNamedSelectionCommandLineOptions(RhinoDoc doc)
    {
      // Reuses the view model stored in the document's runtime data, creating it through the
      // factory if it is absent. If the document lookup yields null, a fresh view model is built
      // and is not stored anywhere.
      var viewModel = RhinoDoc.FromRuntimeSerialNumber(doc.RuntimeSerialNumber)?.RuntimeData.GetValue(typeof(NamedSelectionsViewModel), rhinoDoc => new NamedSelectionsViewModel(doc.RuntimeSerialNumber))
        ?? new NamedSelectionsViewModel(doc.RuntimeSerialNumber);

      // refresh the NamedSelection collection in the event we saved them to the 3dm document
      viewModel.ReadSavedNamedSelectionArray();

      // Starts On. Its value is passed to the save path to decide whether an existing selection of
      // the same name is replaced.
      var _replaceNamedSelection = new Rhino.Input.Custom.OptionToggle(true, Localization.LocalizeCommandOptionValue("Off", 1768), Localization.LocalizeCommandOptionValue("On", 1769));
      GetOption get_opt = new GetOption();
      get_opt.SetCommandPrompt(Localization.LocalizeString("Choose named selection option", 2143));
      var _listOption = get_opt.AddOption(Localization.LocalizeCommandOptionName("List", 1577));
      var _saveOption = get_opt.AddOption(Localization.LocalizeCommandOptionName("Save", 1578));
      var _selectedOption = get_opt.AddOption(Localization.LocalizeCommandOptionName("Select", 1762));
      var _deleteOption = get_opt.AddOption(Localization.LocalizeCommandOptionName("Delete", 1763));
      var _renameOption = get_opt.AddOption(Localization.LocalizeCommandOptionName("Rename", 1764));
      var _visibilityOption = get_opt.AddOption(Localization.LocalizeCommandOptionName("TabVisibility", 1765));
      var _replaceOption = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("Replace", 1767), ref _replaceNamedSelection);


      // Picking the Replace toggle flips its value and returns as an option. The loop therefore
      // prompts again until a different option is chosen or the prompt ends without one.
      do
      {
        get_opt.Get();
      } while (get_opt.OptionIndex() == _replaceOption);

      // Escape, Enter or any non-option result ends the command quietly.
      if (get_opt.Result() != GetResult.Option)
      {
        return;
      }

      // At most one of the following branches runs, because they all compare the same option
      // index.
      if (get_opt.OptionIndex() == _listOption)
      {
        // Only items of type NsGridItem are printed, one name per line.
        var selections = viewModel.TreeGridCollection.OfType<NsGridItem>().Select(i => i.NamedSelection.Name).ToList();
        foreach (var str in selections)
          RhinoApp.WriteLine(str);
      }

      if (get_opt.OptionIndex() == _saveOption)
      {
        // Grips, reference objects and lights are included alongside normal objects, so any of
        // them can be part of a saved selection.
        var objects = doc.Objects.GetObjectList(new ObjectEnumeratorSettings
        {
          NormalObjects = true,
          IncludeGrips = true,
          ReferenceObjects = true,
          IncludeLights = true
        });

        // IsSelected(true) also counts sub-object selection, so a partly selected object still
        // qualifies.
        var selectedObjects = objects.Where(i => i.IsSelected(true) > 0).ToList();

        if (!selectedObjects.Any())
        {
          RhinoApp.WriteLine(Localization.LocalizeString("No selected objects found", 2150));
          return;
        }

        var getNamedSelectionName = new GetString();
        getNamedSelectionName.SetCommandPrompt(Localization.LocalizeString("Name of saved selection", 2151));
        getNamedSelectionName.Get();

        if (getNamedSelectionName.Result() != GetResult.String)
        {
          return;
        }

        // Uses Script mode together with the current Replace value; the name is passed exactly as
        // typed.
        viewModel.CreateNamedSectionButtonClick(getNamedSelectionName.StringResult(), RunMode.Script, _replaceNamedSelection.CurrentValue);
      }

      if (get_opt.OptionIndex() == _selectedOption)
      {
        var getNamedSelectionSelectName = new GetString();
        getNamedSelectionSelectName.SetCommandPrompt(Localization.LocalizeString("Name of selection to select", 2152));
        getNamedSelectionSelectName.Get();

        if (getNamedSelectionSelectName.Result() != GetResult.String)
        {
          return;
        }

        // With no saved selections there is nothing to match, so the command returns without a
        // message. Delete and rename below follow the same rule.
        if (! viewModel.TreeGridCollection.Any())
          return;

        viewModel.SelectNamedSelections(getNamedSelectionSelectName.StringResult());
      }

      if (get_opt.OptionIndex() == _deleteOption)
      {
        var getNamedSelectionDeleteName = new GetString();
        getNamedSelectionDeleteName.SetCommandPrompt(Localization.LocalizeString("Name of selection to delete", 2153));
        getNamedSelectionDeleteName.Get();

        if (getNamedSelectionDeleteName.Result() != GetResult.String)
        {
          return;
        }

        if (!viewModel.TreeGridCollection.Any())
          return;

        viewModel.DeleteNamedSelection(getNamedSelectionDeleteName.StringResult());
      }

      if (get_opt.OptionIndex() == _renameOption)
      {
        var getNamedSelectionOriginalName = new GetString();
        getNamedSelectionOriginalName.SetCommandPrompt(Localization.LocalizeString("Name of selection to rename" ,2154));
        getNamedSelectionOriginalName.Get();

        if (getNamedSelectionOriginalName.Result() != GetResult.String)
        {
          return;
        }

        var getNamedSelectionNewName = new GetString();
        getNamedSelectionNewName.SetCommandPrompt(Localization.LocalizeString("New selection name", 2155));
        getNamedSelectionNewName.Get();

        if (getNamedSelectionNewName.Result() != GetResult.String)
        {
          return;
        }

        // Both names are gathered before this check, so an empty collection only ends the command
        // after both prompts.
        if (!viewModel.TreeGridCollection.Any())
          return;

        viewModel.RenamedNamedSelection(getNamedSelectionOriginalName.StringResult(), getNamedSelectionNewName.StringResult());
      }

      if (get_opt.OptionIndex() == _visibilityOption)
      {
        PanelVisibilitySetter();
      }
    }

    /// <summary>
    /// Offers Yes, No or Toggle for the panel, with the list preset to the panel's current state.
    /// It acts only when the requested state differs from that state.
    /// </summary>
    private void PanelVisibilitySetter()
    {
      var isOpen = Panels.IsPanelVisible(UI.NamedSelectionsPanel.PanelId, true);

      var list_values = new List<LocalizeStringPair>(3) { Localization.LocalizeCommandOptionValue("Yes", 1213), Localization.LocalizeCommandOptionValue("No", 1214), Localization.LocalizeCommandOptionValue("Toggle", 1215) };
      // Preselects Yes when the panel is visible and No when it is not, so pressing through leaves
      // it unchanged.
      int list_index = isOpen ? 0 : 1;
      GetOption go = new GetOption();
      go.SetCommandPrompt(Localization.LocalizeString("Choose named selections option", 1944));
      go.AddOptionList(Localization.LocalizeCommandOptionName("TabVisible", 1212), list_values, list_index);

      if (go.Get() != GetResult.Option)
        return;
      var option = go.Option();
      if (null == option)
        return;

      list_index = option.CurrentListOptionIndex;
      // Index 0 is Yes, 1 is No and 2 is Toggle, following the order of list_values.
      if (0 == list_index)
      {
        if (true != isOpen)
          Panels.OpenPanel(UI.NamedSelectionsPanel.PanelId);
      }
      else if (1 == list_index)
      {
        if (true == isOpen)
          Panels.ClosePanel(UI.NamedSelectionsPanel.PanelId);
      }
      else
      {
        // Toggle inverts the state read before prompting.
        if (true == isOpen)
          Panels.ClosePanel(UI.NamedSelectionsPanel.PanelId);
        else
          Panels.OpenPanel(UI.NamedSelectionsPanel.PanelId);
      }
    }
  }
}

/*
 * Lets the user edit the properties of one or more selected clipping planes from the command line.
 * RunCommand picks the planes and wraps them in a view model held in m_view_model. It then loops:
 * each pass rebuilds the option list from the view model's current values, waits for one option
 * click, and sends it either to a view-model setter or action, or to a helper that prompts for
 * more input. GetName, GetDepth, ListViews, ClipView and GetSectionStyle all read and write that
 * same view model, so RunCommand must create it before any of them is called. Enter or Escape ends
 * the loop, and the command returns success.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.UI.ObjectProperties;
using Rhino.UI.ViewModels;

namespace Commands.Commands
{
  [CommandStyle(Style.ScriptRunner | Style.Transparent)]
  public class ClippingPlaneProperties : Command
  {
    /// <summary>
    /// Shared by RunCommand and every helper below. It is replaced on each run with a view model
    /// over that run's selected planes.
    /// </summary>
    ClippingPlaneObjectPropertiesViewModel m_view_model;
    public override string EnglishName { get { return LOC.COMMANDNAME("ClippingPlaneProperties"); } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var go = new Rhino.Input.Custom.GetObject();
      go.SetCommandPrompt(Rhino.UI.Localization.LocalizeString("Select clipping planes", 2529));
      go.GeometryFilter = ObjectType.ClippingPlane;
      // Requires at least one pick, and a maximum of 0 puts no upper limit on how many planes can
      // be picked.
      go.GetMultiple(1, 0);
      if (go.Result() != Rhino.Input.GetResult.Object)
        return Result.Cancel;

      // The as cast gives null for any object that is not a ClippingPlaneObject; the geometry
      // filter above limits picks to clipping planes.
      var selected_planes = go.Objects()
        .Select(o => o.Object() as ClippingPlaneObject)
        .ToList();

      // Any also counts null entries, so this only stops the command when nothing was picked at
      // all.
      if (!selected_planes.Any())
        return Result.Cancel;

      var text_off = Rhino.UI.Localization.LocalizeString("Off", 2530);
      var text_on = Rhino.UI.Localization.LocalizeString("On", 2531);

      m_view_model = new ClippingPlaneObjectPropertiesViewModel(doc, selected_planes);

      var label_style_list = m_view_model.NameLabelStyleList.ToList();
      // Spaces are removed so each entry can be used as a single command-line option value; a
      // label "Clip all" would become "Clipall".
      var visibility_list = m_view_model.ClipParticipationList.Select(c => c.Text.Replace(" ", "")).ToList();

      // Depth toggle
      var depth_enabled_toggle = new OptionToggle(Convert.ToBoolean(m_view_model.DepthEnabled), text_off, text_on);

      // The deifinitions
      int layer_option_index = int.MinValue + 1;
      // These indexes start at a value that AddOption is not expected to return, so an unset index
      // does not match a click. DepthEnabled is a nullable bool, and Convert.ToBoolean seeds the
      // toggle above with false when it is null.
      int object_option_index = int.MinValue + 1;
      int depth_option_index = int.MinValue + 1;

      var go_options = new Rhino.Input.Custom.GetOption();
      go_options.SetCommandPrompt(Rhino.UI.Localization.LocalizeString("Edit clipping plane", 2532));
      // With this set, pressing Enter returns a result other than Option, which ends the loop
      // below.
      go_options.AcceptNothing(true);
      while (true)
      {
        // Options are cleared and re-added on every pass so each displayed value shows the view
        // model's state after the last click. The option indexes are also reassigned on every
        // pass.
        go_options.ClearCommandOptions();

        // Rebuilt on every pass from the view model's current items, with spaces, ellipses and
        // parentheses stripped so each item fits as an option value. For example, "Custom
        // (Plane)..." becomes "CustomPlane".
        var clip_styles = m_view_model.SectionSourceItems.Select(c =>
          c.Text.Replace(" ", "").Replace("...", "").Replace("(", "").Replace(")", ""))
          .ToList();

        int name_option_index = go_options.AddOption(Rhino.UI.Localization.LocalizeString("Name", 2533), m_view_model.NameAttribute);
        int label_list_index = go_options.AddOptionList(Rhino.UI.Localization.LocalizeString("LabelStyle", 2534), label_style_list, m_view_model.NameLabelStyleSelectedIndex);

        var depth_toggle_option_index = go_options.AddOptionToggle(Rhino.UI.Localization.LocalizeString("ClipDepthEnabled", 2535), ref depth_enabled_toggle);
        // Reset on every pass, so ClipDepth only matches a click while the toggle is on.
        depth_option_index = int.MinValue + 1;
        if (depth_enabled_toggle.CurrentValue)
          depth_option_index = go_options.AddOption(Rhino.UI.Localization.LocalizeString("ClipDepth", 2536), m_view_model.Depth.ToString(CultureInfo.InvariantCulture));

        int section_style_index = go_options.AddOptionList(Rhino.UI.Localization.LocalizeString("SectionStyle", 2537), clip_styles, m_view_model.SectionSourceSelectedIndex);

        int visibility_list_index = go_options.AddOptionList(Rhino.UI.Localization.LocalizeString("ClipParticipation", 2538), visibility_list, m_view_model.ClippingParticipationSelectedIndex);

        // Objects and Layers are offered only when the participation choice is not the first list
        // entry.
        if (m_view_model.ClippingParticipationSelectedIndex != 0)
        {
          object_option_index = go_options.AddOption(Rhino.UI.Localization.LocalizeString("Objects", 2539), m_view_model.ObjectCount.ToString(CultureInfo.InvariantCulture));
          layer_option_index = go_options.AddOption(Rhino.UI.Localization.LocalizeString("Layers", 2540), m_view_model.LayerCount.ToString(CultureInfo.InvariantCulture));
        }

        int list_views_option_index = go_options.AddOption(Rhino.UI.Localization.LocalizeString("ListViews", 2541));
        int add_view_option_index = go_options.AddOption(Rhino.UI.Localization.LocalizeString("AddView", 2542));
        int remove_view_option_index = go_options.AddOption(Rhino.UI.Localization.LocalizeString("RemoveView", 2543));
        int flip_direction_option_index = go_options.AddOption(Rhino.UI.Localization.LocalizeString("Flip", 2544));
        int reset_views_option_index = go_options.AddOption(Rhino.UI.Localization.LocalizeString("ResetViews", 2545));
        int match_option_index = go_options.AddOption(Rhino.UI.Localization.LocalizeString("Match", 2546));

        go_options.SetOptionVaries(depth_option_index, m_view_model.DepthVaries);
        // A null DepthEnabled means the selected planes disagree, so the toggle is shown as
        // varying.
        go_options.SetOptionVaries(depth_toggle_option_index, !m_view_model.DepthEnabled.HasValue);
        go_options.SetOptionVaries(visibility_list_index, m_view_model.ClippingParticipationVaries);

        // Only an option click continues the loop; any other result, such as Escape or Enter,
        // falls through to the break.
        var rc = go_options.Get();
        if (rc != Rhino.Input.GetResult.Option)
          break;

        // Each branch compares against this pass's indexes and then continues, so the next pass
        // redraws the options with the updated values.
        if (go_options.OptionIndex() == name_option_index)
        {
          GetName();
          continue;
        }

        if (go_options.OptionIndex() == label_list_index)
        {
          // CurrentListOptionIndex holds the list entry the user just picked.
          m_view_model.NameLabelStyleSelectedIndex = go_options.Option().CurrentListOptionIndex;
          continue;
        }

        if (go_options.OptionIndex() == flip_direction_option_index)
        {
          m_view_model.FlipDirectionClick();
          continue;
        }

        if (go_options.OptionIndex() == depth_option_index)
        {
          GetDepth();
          continue;
        }

        if (go_options.OptionIndex() == depth_toggle_option_index)
        {
          // The toggle was passed by ref to AddOptionToggle, so after the click it already holds
          // the new value.
          m_view_model.DepthEnabled = depth_enabled_toggle.CurrentValue;
          continue;
        }

        if (go_options.OptionIndex() == list_views_option_index)
        {
          ListViews();
          continue;
        }

        if (go_options.OptionIndex() == add_view_option_index)
        {
          ClipView(doc, true);
          continue;
        }

        if (go_options.OptionIndex() == remove_view_option_index)
        {
          ClipView(doc, false);
          continue;
        }

        if (go_options.OptionIndex() == section_style_index)
        {
          GetSectionStyle(go_options.Option().CurrentListOptionIndex);
          continue;
        }

        if (go_options.OptionIndex() == visibility_list_index)
        {
          m_view_model.ClippingParticipationSelectedIndex = go_options.Option().CurrentListOptionIndex;
          continue;
        }

        if (go_options.OptionIndex() == object_option_index)
        {
          m_view_model.AddObjects();
          continue;
        }

        if (go_options.OptionIndex() == layer_option_index)
        {
          m_view_model.AddLayers();
          continue;
        }

        if (go_options.OptionIndex() == reset_views_option_index)
        {
          m_view_model.ResetViews();
          continue;
        }

        if (go_options.OptionIndex() == match_option_index)
        {
          m_view_model.Match();
          continue;
        }

      }

      return Result.Success;
    }

    /// <summary>
    /// GetLiteralString takes the whole typed line, spaces included, as the name. Cancelling leaves
    /// the name unchanged.
    /// </summary>
    void GetName()
    {
      var gs = new Rhino.Input.Custom.GetString();
      gs.SetCommandPrompt(Rhino.UI.Localization.LocalizeString("Enter name for clipping plane", 2547));
      gs.GetLiteralString();
      if (gs.Result() != Rhino.Input.GetResult.String)
        return;

      m_view_model.NameAttribute = gs.StringResult();
    }

    /// <summary>
    /// Uses the current depth as the default, so Enter keeps it.
    /// </summary>
    void GetDepth()
    {
      var gn = new Rhino.Input.Custom.GetNumber();
      gn.SetCommandPrompt(Rhino.UI.Localization.LocalizeString("Enter depth for clipping plane", 2548));
      gn.SetDefaultNumber(m_view_model.Depth);
      gn.Get();
      if (gn.Result() != Rhino.Input.GetResult.Number)
        return;

      // DepthVaries is cleared before Depth is set, so the typed value is treated as shared by all
      // selected planes.
      m_view_model.DepthVaries = false;
      m_view_model.Depth = gn.Number();
    }

    /// <summary>
    /// Writes to the command line which views the selected planes clip, using the view model's
    /// filtered tree. The first root holds model-space views, and the last root holds layout pages
    /// whose children are their details. Each line shows Yes or No, or the view model's varies text
    /// when IsSelected is null.
    /// </summary>
    void ListViews()
    {
      //Write the string to current command output
      var model_clip = Rhino.UI.Localization.LocalizeString("Model Space Clipped", 2549);
      var layout_clip = Rhino.UI.Localization.LocalizeString("Layout Space Clipped", 2550);

      var yes = Rhino.UI.Localization.LocalizeString("Yes", 2551);
      var no = Rhino.UI.Localization.LocalizeString("No", 2552);

      // Get filtered viewport tree grid
      var filtered_parent = m_view_model.FilteredTreeGridSelections.FirstOrDefault();
      if (filtered_parent != null && filtered_parent.Children.Any())
      {
        RhinoApp.WriteLine(model_clip);
        var filter_children = filtered_parent.Children.OfType<ClippingPlaneTreeGridItem>();
        foreach (var child in filter_children)
        {
          var selection = m_view_model.m_varies;
          if (child.IsSelected == false)
            selection = no;
          else if (child.IsSelected == true)
            selection = yes;

          RhinoApp.WriteLine($"  {child.ViewName} : {selection}");
        }
      }

      // Get pageview tree grid
      var page_parent = m_view_model.FilteredTreeGridSelections.LastOrDefault();
      if (page_parent != null && page_parent.Children.Any())
      {
        RhinoApp.WriteLine(layout_clip);
        var layout_children = page_parent.Children.OfType<ClippingPlaneTreeGridItem>();
        foreach (var page in layout_children)
        {
          RhinoApp.WriteLine($"  {page.ViewName}");
          var detail_children = page.Children.OfType<ClippingPlaneTreeGridItem>();
          foreach (var detail in detail_children)
          {
            var selection = m_view_model.m_varies;
            if (detail.IsSelected == false)
              selection = no;
            else if (detail.IsSelected == true)
              selection = yes;

            RhinoApp.WriteLine($"   {detail.ViewName} : {selection}");
          }
        }
      }
    }

    /// <summary>
    /// Adds the clipping of one named view to every selected plane when clipState is true, and
    /// removes it when false. The view is matched by its main viewport name, ignoring case. Escape
    /// or an unmatched name returns without changes.
    /// </summary>
    void ClipView(RhinoDoc doc, bool clipState)
    {
      // Get the view name
      var gs = new Rhino.Input.Custom.GetString();
      gs.SetCommandPrompt(Rhino.UI.Localization.LocalizeString("Enter name of view to clip", 2553));
      gs.GetLiteralString();
      if (gs.Result() != Rhino.Input.GetResult.String)
        return;

      var view = doc.Views.GetViewList(ViewTypeFilter.All)
        .FirstOrDefault(v => v.MainViewport.Name.ToLowerInvariant() == gs.StringResult().ToLowerInvariant());

      if (view == null)
        return;

      var viewport_id = view.ActiveViewportID;

      // For a layout page, a second prompt picks the first detail whose title contains the typed
      // text, ignoring case. That detail's id then replaces the page's active viewport id.
      if (view is RhinoPageView page_view)
      {
        // Get the detail name
        gs.SetCommandPrompt(Rhino.UI.Localization.LocalizeString("Detail name for clipping", 2554));
        gs.GetLiteralString();
        if (gs.Result() != Rhino.Input.GetResult.String)
          return;

        var view_object = page_view.GetDetailViews().FirstOrDefault(v => v.DescriptiveTitle.ToLowerInvariant().Contains(gs.StringResult().ToLowerInvariant()));
        if (view_object == null)
          return;

        viewport_id = view_object.Id;
      }

      foreach (var cpo in m_view_model.ClippingPlaneObjects)
      {
        if (clipState)
        {
          // Skips planes that already list this viewport, so the id is never added twice.
          if (cpo.ClippingPlaneGeometry.ViewportIds().Contains(viewport_id))
            continue;

          cpo.ClippingPlaneGeometry.AddClipViewportId(viewport_id);
        }
        else
        {
          cpo.ClippingPlaneGeometry.RemoveClipViewportId(viewport_id);
        }
        // Writes the edited clipping geometry back to the document object.
        cpo.CommitChanges();
      }

      // Update the tree to show the clipping changes
      m_view_model.UpdateHostData();
    }

    /// <summary>
    /// Applies the picked section source and refreshes the host data. SectionStyleVaries becomes
    /// true only when the chosen item's text equals the view model's varies text.
    /// </summary>
    void GetSectionStyle(int selectedIndex)
    {
      // Section style has been updated
      m_view_model.SectionSourceSelectedIndex = selectedIndex;
      m_view_model.ClosedSectionDropDown();
      m_view_model.SectionStyleVaries = m_view_model.SectionSourceItem.Text == m_view_model.m_varies;
      // Perform the update
      m_view_model.UpdateHostData();
    }

  }
}

/*
 * Resets attributes on the selected clipping planes. The user picks one or more objects, then
 * toggles whether to remove custom section styles and viewport links, and presses Enter to apply.
 * The work runs inside one undo record, so the whole reset undoes as a single step. The two toggle
 * choices are saved only after a successful run, and they become the defaults next time.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Linq;

namespace Commands.Commands.TestCommands
{
  [CommandStyle(Style.Hidden)]
  public class TestClippingPlaneResetAttributes : Command
  {
    public TestClippingPlaneResetAttributes() { Instance = this; }

    public static TestClippingPlaneResetAttributes Instance { get; private set; }

    public override string EnglishName => "TestClippingPlaneResetAttributes";

    #region runscript
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var get_objects = new GetObject();
      get_objects.SetCommandPrompt(Localization.LocalizeString("Select clipping planes", 2385));
      // At least one object is required, with no upper limit. No type filter is set, but only
      // clipping plane objects are written back below.
      get_objects.GetMultiple(1, 0);
      if (get_objects.Result() != GetResult.Object)
        return Result.Cancel;

      var objref = get_objects.Objects();
      var _off = Localization.LocalizeString("Off", 2386);
      var _reset = Localization.LocalizeString("Reset", 2387);
      // A toggle shows "Off" when false and "Reset" when true. Both default to true when nothing
      // is stored yet.
      var style_option = new OptionToggle(Settings.GetBool("Sections", true), _off, _reset);
      var view_option = new OptionToggle(Settings.GetBool("Views", true), _off, _reset);

      var clear_attrs = new GetOption();
      clear_attrs.AcceptNothing(true);
      clear_attrs.SetCommandPrompt(Localization.LocalizeString("Select attributes to purge", 2388));
      clear_attrs.AddOptionToggle("SectionStyles", ref style_option);
      clear_attrs.AddOptionToggle("Views", ref view_option);

      using (new RhinoDocUndoRecord(doc, Localization.LocalizeString("Clipping Plane Reset", 2616)))
      {
        GetResult get_result;
        while ((get_result = clear_attrs.Get()) == GetResult.Option) ;
        if (get_result == GetResult.Cancel)
          return Result.Cancel;

        foreach (var obj_ref in objref)
        {
          var clipping_plane = obj_ref.Object() as ClippingPlaneObject;
          // The attributes are duplicated so that the change is assigned as a whole below rather
          // than edited in place.
          var attributes = obj_ref.Object().Attributes.Duplicate();

          if (style_option.CurrentValue)
            attributes.RemoveCustomSectionStyle();

          if (clipping_plane != null)
          {
            var ids = clipping_plane.ClippingPlaneGeometry.ViewportIds();
            // Every viewport id returned by ViewportIds is detached, so the plane no longer clips
            // any view.
            if (ids.Any() && view_option.CurrentValue)
            {
              foreach (var id in ids)
              {
                clipping_plane.ClippingPlaneGeometry.RemoveClipViewportId(id);
              }
            }
            clipping_plane.Attributes = attributes;
            clipping_plane.CommitChanges();
            // The edited object is committed and then replaces the original through its reference,
            // so the change lands in the document's undo record.
            doc.Objects.Replace(obj_ref, clipping_plane);
          }
        }
      }

      // This point is reached only after the user accepted, so a cancelled run keeps the
      // previously stored choices.
      Settings.SetBool("Sections", style_option.CurrentValue);
      Settings.SetBool("Views", view_option.CurrentValue);
      return Result.Success;
    }
    #endregion
  }
}

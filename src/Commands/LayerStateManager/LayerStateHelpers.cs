/*
 * Stores layer-state options per document in the document's string table under a section named by
 * the plug-in id, and falls back to the plug-in's "LayerStates" settings when the document has no
 * value. The setters write to the document every time, and copy the value into the plug-in
 * settings only when it differs from what was read before, so new documents pick up the last
 * changed choice. The file also builds an unused numbered layer-state name and finds the active
 * page viewport id.
 */
using Rhino;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino.PlugIns;
using Rhino.UI;
using System;

namespace Commands.Commands.LayerStateManager {
  internal static class LayerStateHelpers {
    private static PlugIn PlugIn => CommandsPlugIn.Instance;
    private static string Section => $"{PlugIn.Id}";
    private static string Key => "LayerStates";

    public static bool GetBoolProperty(RhinoDoc doc, string property) => GetSetting(doc, property, true);
    /// <summary>
    /// The default of uint.MaxValue sets every bit, so the cast enum has all flags set when nothing
    /// is stored.
    /// </summary>
    public static RestoreLayerProperties GetLayerProperties(RhinoDoc doc, string property) => (RestoreLayerProperties)GetSetting(doc, property, uint.MaxValue);
    public static bool SetBoolProperty(RhinoDoc doc, string property, bool value) {
      bool changed = false;
      // The old value is read before saving, so the comparison sees the document value or the
      // plug-in fallback, not the value just written.
      var old_val = GetSetting(doc, property, true);
      SaveSetting(doc, property, value);
      if (old_val != value) {
        var sub_sec = PlugIn.Settings.AddChild(Key);
        sub_sec.SetBool(property ?? "", value);
        changed=true;
      }
      return changed;
    }
    public static bool SetLayerProperties(RhinoDoc doc, string property, RestoreLayerProperties value) {
      bool changed = false;
      var ec_val = (uint)value;
      // The old value is read the same way as in SetBoolProperty; changed is true only when the
      // stored number differs.
      uint old_val = GetSetting(doc, property, uint.MaxValue);
      SaveSetting(doc, property, ec_val);
      if (old_val != ec_val) {
        var sub_sec = PlugIn.Settings.AddChild("LayerStates");
        sub_sec.SetUnsignedInteger(property ?? "", ec_val);
        changed = true;
      }
      return changed;
    }

    private static bool GetSetting(RhinoDoc doc, string key, bool defaultValue) {
      // A null doc gives a null string here, so the plug-in setting is used.
      var str_value = doc?.Strings.GetValue(Section, key);
      if (string.IsNullOrWhiteSpace(str_value)) {
        var subsec = PlugIn.Settings.AddChild(Key);
        return subsec.GetBool(key ?? "", defaultValue);
      }
      bool rc;
      // SaveSetting writes bools as "True" or "False", which bool.TryParse accepts; any other text
      // yields the default.
      if (!bool.TryParse(str_value, out rc) )
        rc = defaultValue;
      return rc;
    }
    private static uint GetSetting(RhinoDoc doc, string key, uint defaultValue) {
      var str_value = doc?.Strings.GetValue(Section, key);
      if (string.IsNullOrWhiteSpace(str_value)) {
        var sub_sec = PlugIn.Settings.AddChild(Key);
        return sub_sec.GetUnsignedInteger(key ?? "", defaultValue);
      }
      uint rc;
      if (!uint.TryParse(str_value, out rc))
        rc = defaultValue;
      return rc;
    }

    /// <summary>
    /// The value is saved as its default string form, and the GetSetting overloads parse it back.
    /// </summary>
    private static void SaveSetting<T>(RhinoDoc doc, string key,  T value) => doc?.Strings.SetString(Section, key, $"{value}");

    /// <summary>
    /// Return a unique Layer State name for the RhinoDoc.
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    public static string GetUnusedLayerStateName(RhinoDoc doc) {
      // With a null doc this unnumbered name is returned as it is.
      var unused_name = Localization.LocalizeString("Layer State", 1614);
      if (doc != null) {
        var index = 1;
        var count = doc.NamedLayerStates.Count;
        // The loop has no upper bound and stops at the first free number; for example, if "Layer
        // State 01" exists and "Layer State 02" does not, it returns the second, as D2 pads index
        // 2 to "02".
        for (; ; index++) {
          unused_name = string.Format(Localization.LocalizeString("Layer State {0}", 1615), index.ToString("D2"));
          var same_id = doc.NamedLayerStates.FindName(unused_name);
          // An index outside 0..count-1 means the name is not in use.
          if (same_id < 0 || same_id >= count)
            break;
        }
      }

      return unused_name;
    }

    public static Guid ActiveViewportId(RhinoDoc doc) {
      // Guid.Empty is returned when there is no doc or active view, or when the active view is not
      // a page view.
      var rc = Guid.Empty;
      var view = doc?.Views.ActiveView;
      if (view != null) {
        var pageView = (view as RhinoPageView);
        if (pageView != null) {
          rc = pageView.ActiveViewportID;
        }
      }
      return rc;
    }
  }
}

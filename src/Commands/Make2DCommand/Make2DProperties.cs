/*
 * Holds the Make2D options as a view model whose values live in one dictionary keyed by name, and
 * copies them to and from persistent settings by reflection. FromSettings and SaveToSettings walk
 * the same set of properties and choose the settings call by property type. A new option with a
 * public setter is therefore persisted with no further code.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

namespace Commands.Commands.Make2DCommand
{
  /// <summary>Order matches the Layout option list of the scripted command.</summary>
  public enum LayoutStyle { ThreeView = 0, CPlane = 1, Us4View = 2, Eu4View = 3 }

  /// <summary>Order matches the Properties option list of the scripted command.</summary>
  public enum OutputProperties { FromInputObjects = 0, ByOutputLayers = 1, MaintainSourceLayers = 2 }

  /// <summary>
  /// Make2DHelper.Place uses this: Centered anchors the centre of the drawing's box at the offset,
  /// and LeftJustified anchors its minimum corner.
  /// </summary>
  public enum JustificationStyle { LeftJustified = 0, Centered = 1 }

  /// <summary>
  /// The Make2D options and the view rectangles of earlier drawings (kept so later drawings of the
  /// same direction register with them), read from and saved to the command's settings.
  /// </summary>
  public class Make2DProperties : ViewModel
  {
    /// <summary>
    /// An option that has never been set has no entry here and reads as its getter's default.
    /// </summary>
    readonly Dictionary<string, object> _values = new Dictionary<string, object>();
    /// <summary>
    /// CallerMemberName fills in the calling property's name, so the ViewIndex getter looks up
    /// "ViewIndex". The cast holds because only Set, called with the property's own type, writes
    /// that key.
    /// </summary>
    T Get<T>(T defaultValue = default, [CallerMemberName] string name = null) => _values.TryGetValue(name, out var v) ? (T)v : defaultValue;
    void Set<T>(T value, [CallerMemberName] string name = null)
    {
      // Assigning an equal value raises no PropertyChanged. The first assignment always stores the
      // value and notifies, even when it equals the default.
      if (_values.TryGetValue(name, out var v) && Equals(v, value)) return;
      _values[name] = value;
      RaisePropertyChanged(name);
    }

    /// <summary>Names of the views the drawing can be made from; ViewIndex picks one.</summary>
    public string[] ViewNames { get; private set; } = new string[0];
    public int ViewIndex { get => Get(0); set => Set(value); }
    public LayoutStyle LayoutStyle { get => Get(LayoutStyle.ThreeView); set => Set(value); }
    public OutputProperties OutputProperties { get => Get(OutputProperties.ByOutputLayers); set => Set(value); }
    public bool CreateHidden { get => Get(false); set => Set(value); }
    public bool ShowTangents { get => Get(true); set => Set(value); }
    public bool CreateSceneSilhouette { get => Get(false); set => Set(value); }
    public bool CreateClippingPlaneIntersections { get => Get(false); set => Set(value); }
    public bool ShowViewRectangle { get => Get(false); set => Set(value); }
    public bool CreateGroup { get => Get(false); set => Set(value); }
    public bool RegisterWithPrevious { get => Get(false); set => Set(value); }
    /// <summary>
    /// A null name is stored as an empty string, so a layer name that has been set never reads back
    /// as null.
    /// </summary>
    public string LayerName { get => Get("Make2D"); set => Set(value ?? ""); }
    public int PersIndex { get => Get(0); set => Set(value); }

    /// <summary>
    /// These four-point groups are stored and saved like any other option; an unset point reads as
    /// the default Point3d, the origin.
    /// </summary>
    public Point3d TopRect00 { get => Get<Point3d>(); set => Set(value); }
    public Point3d TopRect10 { get => Get<Point3d>(); set => Set(value); }
    public Point3d TopRect11 { get => Get<Point3d>(); set => Set(value); }
    public Point3d TopRect01 { get => Get<Point3d>(); set => Set(value); }
    public Point3d FrontRect00 { get => Get<Point3d>(); set => Set(value); }
    public Point3d FrontRect10 { get => Get<Point3d>(); set => Set(value); }
    public Point3d FrontRect11 { get => Get<Point3d>(); set => Set(value); }
    public Point3d FrontRect01 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SideRect00 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SideRect10 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SideRect11 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SideRect01 { get => Get<Point3d>(); set => Set(value); }
    public Point3d PersRect00 { get => Get<Point3d>(); set => Set(value); }
    public Point3d PersRect10 { get => Get<Point3d>(); set => Set(value); }
    public Point3d PersRect11 { get => Get<Point3d>(); set => Set(value); }
    public Point3d PersRect01 { get => Get<Point3d>(); set => Set(value); }
    public Point3d Pers2Rect00 { get => Get<Point3d>(); set => Set(value); }
    public Point3d Pers2Rect10 { get => Get<Point3d>(); set => Set(value); }
    public Point3d Pers2Rect11 { get => Get<Point3d>(); set => Set(value); }
    public Point3d Pers2Rect01 { get => Get<Point3d>(); set => Set(value); }
    public Point3d NE00 { get => Get<Point3d>(); set => Set(value); }
    public Point3d NE10 { get => Get<Point3d>(); set => Set(value); }
    public Point3d NE11 { get => Get<Point3d>(); set => Set(value); }
    public Point3d NE01 { get => Get<Point3d>(); set => Set(value); }
    public Point3d NW00 { get => Get<Point3d>(); set => Set(value); }
    public Point3d NW10 { get => Get<Point3d>(); set => Set(value); }
    public Point3d NW11 { get => Get<Point3d>(); set => Set(value); }
    public Point3d NW01 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SE00 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SE10 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SE11 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SE01 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SW00 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SW10 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SW11 { get => Get<Point3d>(); set => Set(value); }
    public Point3d SW01 { get => Get<Point3d>(); set => Set(value); }
    public Point3d OddRect00 { get => Get<Point3d>(); set => Set(value); }
    public Point3d OddRect10 { get => Get<Point3d>(); set => Set(value); }
    public Point3d OddRect11 { get => Get<Point3d>(); set => Set(value); }
    public Point3d OddRect01 { get => Get<Point3d>(); set => Set(value); }

    /// <summary>
    /// Only properties with a public setter are included. ViewNames has a private setter, so
    /// GetSetMethod() returns null for it and the view list is never saved or loaded.
    /// </summary>
    static IEnumerable<PropertyInfo> Saved => typeof(Make2DProperties).GetProperties().Where(p => p.CanWrite && p.GetSetMethod() != null);

    /// <summary>The saved options; a saved view index past the end of the view list falls back to the first view.</summary>
    public static Make2DProperties FromSettings(PersistentSettings settings, RhinoView[] views)
    {
      // A view with no active viewport gets an empty name, so names stay aligned with views by
      // index.
      var model = new Make2DProperties { ViewNames = views.Select(v => v.ActiveViewport?.Name ?? "").ToArray() };
      foreach (var p in Saved)
      {
        // Each read defaults to the property's current value, which is its getter default, so a
        // missing key leaves the option as it is.
        if (p.PropertyType == typeof(Point3d)) p.SetValue(model, settings.GetPoint3d(p.Name, Point3d.Origin));
        else if (p.PropertyType == typeof(bool)) p.SetValue(model, settings.GetBool(p.Name, (bool)p.GetValue(model)));
        else if (p.PropertyType == typeof(string)) p.SetValue(model, settings.GetString(p.Name, (string)p.GetValue(model)));
        else
        {
          // Int and enum options are stored as integers. For example, a saved OutputProperties of
          // 7 is not a defined member, so the property keeps ByOutputLayers; a saved 2 becomes
          // MaintainSourceLayers.
          var i = settings.GetInteger(p.Name, Convert.ToInt32(p.GetValue(model)));
          p.SetValue(model, !p.PropertyType.IsEnum ? i : Enum.IsDefined(p.PropertyType, i) ? Enum.ToObject(p.PropertyType, i) : p.GetValue(model));
        }
      }
      // The drawing is made from the view the command started in unless another one is chosen.
      model.ViewIndex = 0;
      return model;
    }

    /// <summary>
    /// Mirrors FromSettings. Enums are written as their numeric values, so reordering an enum's
    /// members would change what existing saved settings mean.
    /// </summary>
    public void SaveToSettings(PersistentSettings settings)
    {
      foreach (var p in Saved)
      {
        var v = p.GetValue(this);
        if (v is Point3d pt) settings.SetPoint3d(p.Name, pt);
        else if (v is bool b) settings.SetBool(p.Name, b);
        else if (v is string s) settings.SetString(p.Name, s);
        else settings.SetInteger(p.Name, Convert.ToInt32(v));
      }
    }
  }
}

// Stand-in for the host application's SDK: math helpers, intersections, texture
// mappings, gumball frames and the application settings used by the modelling commands.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino
{
  public static partial class RhinoMath
  {
    public static bool IsValidDouble(double x) => x != GeometryMath.Unset && !double.IsInfinity(x) && !double.IsNaN(x);
    public static uint CRC32(uint currentRemainder, int value) => CRC32(currentRemainder, BitConverter.GetBytes(value));
    public static uint CRC32(uint currentRemainder, byte[] buffer)
    {
      var crc = ~currentRemainder;
      foreach (var b in buffer)
      {
        crc ^= b;
        for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
      }
      return ~crc;
    }
  }

  public static partial class RhinoApp
  {
    internal static void RaiseAppSettingsChanged() => AppSettingsChanged?.Invoke(null, EventArgs.Empty);
  }
}

namespace Rhino.Geometry.Intersect
{
  public partial class IntersectionEvent
  {
    /// <summary>
    /// This stub always returns true, even for an overlap. The host returns false for an overlap
    /// event.
    /// </summary>
    public bool IsPoint => true;
    public Point3d PointB { get; internal set; }
    public Interval OverlapB { get; internal set; }
  }

  public partial class CurveIntersections : List<IntersectionEvent> { }

  public static partial class Intersection
  {
    /// <summary>Kernel operation, computed plainly: the curve's sampled points that lie within
    /// tolerance of the surface.</summary>
    public static CurveIntersections CurveSurface(Curve curve, Surface surface, double tolerance, double overlapTolerance)
    {
      var result = new CurveIntersections();
      var d = curve.Domain;
      const int n = 200;
      for (var i = 0; i <= n; i++)
      {
        var p = curve.PointAt(d.ParameterAt((double)i / n));
        if (!surface.ClosestPoint(p, out var u, out var v)) continue;
        var q = surface.PointAt(u, v);
        if (q.DistanceTo(p) > Math.Max(tolerance, d.Length / n)) continue;
        result.Add(new IntersectionEvent { PointB = q, OverlapB = new Interval(u, v) });
        // Stopping at the first sampled hit means this stub returns at most one event, with the
        // surface's u and v stored in OverlapB. The host's intersector returns every intersection
        // point and overlap.
        break;
      }
      return result;
    }
  }
}

namespace Rhino.Render
{
  /// <summary>A texture mapping: planar onto the XY plane of its frame.</summary>
  public partial class TextureMapping
  {
    public Plane Plane { get; set; } = Plane.WorldXY;
  }
}

namespace Rhino.UI.Gumball
{
  public partial struct GumballFrame
  {
    public Plane Plane { get; set; }
  }
}

namespace Rhino.ApplicationSettings
{
  /// <summary>Settings keep their values for the run; a change raises the settings-changed event.</summary>
  static class SettingValues
  {
    internal static void Set<T>(ref T field, T value)
    {
      if (EqualityComparer<T>.Default.Equals(field, value)) return;
      field = value;
      RhinoApp.RaiseAppSettingsChanged();
    }
  }

  public static partial class ModelAidSettings
  {
    static bool s_auto_align, s_sticky, s_universal, s_orient = true;
    static int s_alignment;
    public static bool AutoAlignCPlane { get => s_auto_align; set => SettingValues.Set(ref s_auto_align, value); }
    public static int AutoCPlaneAlignment { get => s_alignment; set => SettingValues.Set(ref s_alignment, value); }
    public static bool StickyAutoCPlane { get => s_sticky; set => SettingValues.Set(ref s_sticky, value); }
    public static bool UniversalConstructionPlaneMode { get => s_universal; set => SettingValues.Set(ref s_universal, value); }
    public static bool OrientAutoCPlaneToView { get => s_orient; set => SettingValues.Set(ref s_orient, value); }
  }

  public static partial class ViewSettings
  {
    static bool s_pan;
    public static bool AlwaysPanParallelViews { get => s_pan; set => SettingValues.Set(ref s_pan, value); }
  }
}

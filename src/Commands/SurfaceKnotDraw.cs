/*
 * Display conduit for knot editing. The constructor computes the surface's own knot iso curves
 * once, and each overlay draw shows them in gray. It draws the given curves, with the one at the
 * index the callback returns in red and wider, and the points last passed to SetPoints. The
 * callbacks run on every draw, so the highlight and point style follow the command's current
 * state.
 */
using Rhino.Display;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace Commands.Commands
{
  /// <summary>
  /// Conduit for knot editing: the surface's own knot iso curves, the picked knot iso curves (the
  /// one under the cursor highlighted) and the construction points.
  /// </summary>
  class SurfaceKnotDraw : DisplayConduit
  {
    readonly SurfaceRefittingCommandHelpers.GetInt m_closest_curve;
    readonly List<Curve> m_curves;
    readonly List<Curve> m_surface_knot_curves = new List<Curve>();
    readonly Color m_color;
    readonly SurfaceRefittingCommandHelpers.GetBool m_midpoints;
    readonly NurbsSurface m_ns;
    Point3d[] m_points = new Point3d[0];

    public SurfaceKnotDraw(SurfaceRefittingCommandHelpers.GetInt closestCurve, List<Curve> curves, int dir, Color color, SurfaceRefittingCommandHelpers.GetBool midpoints, NurbsSurface ns)
    {
      m_closest_curve = closestCurve;
      m_curves = curves;
      m_color = color;
      m_midpoints = midpoints;
      m_ns = ns;
      // Filled once here; later changes to the surface are not reflected in these gray curves.
      SurfaceRefittingCommandHelpers.GetKnotIsoCurves(dir, ns, m_surface_knot_curves);
    }

    public void SetPoints(Point3d[] points)
    {
      // Null becomes an empty array so the draw loop needs no check.
      m_points = points ?? new Point3d[0];
    }

    protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
    {
      // Adds the whole surface's box to the extents the view uses for this conduit.
      e.IncludeBoundingBox(m_ns.GetBoundingBox(false));
      base.CalculateBoundingBox(e);
    }

    protected override void DrawOverlay(DrawEventArgs e)
    {
      foreach (var crv in m_surface_knot_curves)
      {
        if (crv != null)
          e.Display.DrawCurve(crv, Color.Gray, 1);
      }
      // An index outside the list, such as -1, highlights no curve.
      int closest = m_closest_curve();
      for (int i = 0; i < m_curves.Count; i++)
      {
        if (m_curves[i] != null)
          e.Display.DrawCurve(m_curves[i], i == closest ? Color.Red : m_color, i == closest ? 3 : 1);
      }
      // Round control-point markers when the callback reports midpoints, plain control-point
      // markers otherwise.
      var style = m_midpoints() ? PointStyle.RoundControlPoint : PointStyle.ControlPoint;
      foreach (var pt in m_points)
        e.Display.DrawPoint(pt, style, 3, m_color);
    }
  }
}

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.Drawing;

namespace Commands.Commands
{
  /// <summary>
  /// Point getter for knot editing on a surface. The picked knots are the constant parameters of
  /// the iso curves in curves (index-parallel to knots); ClosestCurve is the index of the iso curve
  /// under the cursor, or -1 when the cursor is on none of them.
  /// </summary>
  class GetInsertKnotSurfacePoint : GetPoint
  {
    readonly NurbsSurface m_ns;
    readonly List<Curve> m_curves;
    readonly SurfaceRefittingCommandHelpers.GetBool m_removing;
    readonly SurfaceRefittingCommandHelpers.GetBool m_midpoints;
    readonly int m_dir;
    readonly Color m_color;
    readonly List<Point3d> m_construction_points = new List<Point3d>();

    /// <summary>
    /// dir is the iso curve direction: the knots are parameters of the other surface direction.
    /// </summary>
    public GetInsertKnotSurfacePoint(NurbsSurface ns, List<Curve> curves, List<double> knots, SurfaceRefittingCommandHelpers.GetBool removing, SurfaceRefittingCommandHelpers.GetBool midpoints, int dir, Color color)
    {
      m_ns = ns;
      m_curves = curves;
      m_removing = removing;
      m_midpoints = midpoints;
      m_dir = dir;
      m_color = color;
      UpdateConstructionPoints(knots);
    }

    public int ClosestCurve { get; private set; } = -1;

    /// <summary>
    /// One point per knot at the middle of its iso curve: the surface's own knots and the picked
    /// ones, and with Midpoints on also the points halfway between neighbouring knots.
    /// </summary>
    public void UpdateConstructionPoints(List<double> knots)
    {
      m_construction_points.Clear();
      var all = new List<double>(m_dir == 0 ? m_ns.KnotsV : m_ns.KnotsU);
      all.AddRange(knots);
      all.Sort();
      var domain = m_ns.Domain(1 - m_dir);
      var values = new List<double>();
      for (int i = 0; i < all.Count; i++)
      {
        if (all[i] < domain.Min || all[i] > domain.Max) continue;
        if (values.Count > 0 && all[i] - values[values.Count - 1] <= RhinoMath.SqrtEpsilon) continue;
        if (m_midpoints() && values.Count > 0)
          values.Add((values[values.Count - 1] + all[i]) / 2);
        values.Add(all[i]);
      }
      values.Sort();
      foreach (var t in values)
      {
        var crv = m_ns.IsoCurve(m_dir, t);
        if (crv != null)
          m_construction_points.Add(crv.PointAt(crv.Domain.Mid));
      }
    }

    public Point3d[] GetConstructionPoints() => m_construction_points.ToArray();

    protected override void OnMouseMove(GetPointMouseEventArgs e)
    {
      ClosestCurve = -1;
      // A pick counts as on a curve within 1% of the surface size.
      var tol = m_ns.GetBoundingBox(true).Diagonal.Length * 0.01;
      var best = double.MaxValue;
      for (int i = 0; i < m_curves.Count; i++)
      {
        if (m_curves[i] == null || !m_curves[i].ClosestPoint(e.Point, out var t))
          continue;
        var d = m_curves[i].PointAt(t).DistanceTo(e.Point);
        if (d <= tol && d < best)
        {
          best = d;
          ClosestCurve = i;
        }
      }
      base.OnMouseMove(e);
    }

    protected override void OnDynamicDraw(GetPointDrawEventArgs e)
    {
      // The iso curve through the cursor shows where a knot would go.
      if (ClosestCurve < 0 && m_ns.ClosestPoint(e.CurrentPoint, out var u, out var v))
      {
        var crv = m_ns.IsoCurve(m_dir, m_dir == 0 ? v : u);
        if (crv != null)
          e.Display.DrawCurve(crv, m_removing() ? Color.Red : m_color, 1);
      }
      base.OnDynamicDraw(e);
    }
  }
}

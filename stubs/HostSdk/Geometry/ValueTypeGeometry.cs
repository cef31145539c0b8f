// Stand-in for the host application's SDK: the members of the value types that make curves and
// breps (exact NURBS forms of lines, circles and tori; box breps), computed for real.
using System;
using System.Linq;

namespace Rhino.Geometry
{
  public partial struct Line
  {
    /// <summary>Degree 1 curve from From to To, domain [0, 1].</summary>
    public NurbsCurve ToNurbsCurve()
    {
      var nc = new NurbsCurve(1, 2);
      nc.Points.SetPoint(0, From);
      nc.Points.SetPoint(1, To);
      nc.m_knots[0] = 0;
      nc.m_knots[1] = 1;
      return nc;
    }
  }

  public partial class Polyline
  {
    public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
  }

  public partial struct Circle
  {
    /// <summary>The exact rational form: degree 2, nine control points, domain [0, 2π].</summary>
    public NurbsCurve ToNurbsCurve()
    {
      var nc = new NurbsCurve(3, true, 3, 9);
      var unit = RationalCircle.UnitPoints;
      for (int i = 0; i < 9; i++)
      {
        var p = Plane.Origin + Plane.XAxis * (unit[i].Item1 * Radius) + Plane.YAxis * (unit[i].Item2 * Radius);
        nc.Points.SetPoint(i, p, unit[i].Item3);
      }
      RationalCircle.Knots.CopyTo(nc.m_knots, 0);
      return nc;
    }
  }

  public partial struct Box
  {
    /// <summary>A six-face brep of the box.</summary>
    public Brep ToBrep() => Brep.CreateFromBox(this);

    /// <summary>The point of the solid box nearest to a point: its plane coordinates held within the extents.</summary>
    public Point3d ClosestPoint(Point3d point)
    {
      m_plane.ClosestParameter(point, out double s, out double t);
      double h = m_plane.DistanceTo(point);
      return m_plane.PointAt(Math.Max(m_dx.Min, Math.Min(m_dx.Max, s)), Math.Max(m_dy.Min, Math.Min(m_dy.Max, t)), Math.Max(m_dz.Min, Math.Min(m_dz.Max, h)));
    }
  }

  public partial struct Torus
  {
    /// <summary>A one-face brep on the exact rational torus surface (the minor circle revolved
    /// about the plane's z axis).</summary>
    public Brep ToBrep()
    {
      var ns = new NurbsSurface(3, 3, 9, 9, true);
      var unit = RationalCircle.UnitPoints;
      var pl = Plane;
      for (int i = 0; i < 9; i++)
        for (int j = 0; j < 9; j++)
        {
          double radial = MajorRadius + MinorRadius * unit[j].Item1;
          double height = MinorRadius * unit[j].Item2;
          var p = pl.Origin + pl.XAxis * (radial * unit[i].Item1) + pl.YAxis * (radial * unit[i].Item2) + pl.ZAxis * height;
          ns.m_cvs[i, j] = new ControlPoint(p, unit[i].Item3 * unit[j].Item3);
        }
      ns.m_knotsU = (double[])RationalCircle.Knots.Clone();
      ns.m_knotsV = (double[])RationalCircle.Knots.Clone();
      return Brep.CreateFromSurface(ns);
    }
  }

  /// <summary>Control points (x, y, weight) and knots of the unit circle as a rational degree 2
  /// curve.</summary>
  internal static partial class RationalCircle
  {
    static readonly double s_w = Math.Sqrt(0.5);

    public static readonly (double, double, double)[] UnitPoints =
    {
      (1, 0, 1), (1, 1, s_w), (0, 1, 1), (-1, 1, s_w), (-1, 0, 1), (-1, -1, s_w), (0, -1, 1), (1, -1, s_w), (1, 0, 1),
    };

    public static readonly double[] Knots =
    {
      0, 0, 0.5 * Math.PI, 0.5 * Math.PI, Math.PI, Math.PI, 1.5 * Math.PI, 1.5 * Math.PI, 2 * Math.PI, 2 * Math.PI,
    };
  }
}

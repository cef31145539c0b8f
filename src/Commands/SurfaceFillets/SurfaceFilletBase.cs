using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Commands.Commands.SurfaceFillets
{
  /// <summary>
  /// A constant-section fillet: a ball rolls along a straight rail direction touching both inputs,
  /// which are taken by their tangent planes at the picked points (exact for planar inputs). Each
  /// cross section runs from the point on input 0 to the point on input 1 around the ball center;
  /// the blend styles differ only in the control points of that section.
  /// </summary>
  public abstract class SurfaceFilletBase : IDisposable
  {
    protected readonly double _tol;
    protected readonly BrepFace _face0;
    protected readonly BrepFace _face1;
    protected readonly Point2d _pick0;
    protected readonly Point2d _pick1;
    protected readonly bool _extend;

    Point3d _center, _rail0, _rail1;
    Vector3d _direction;
    Interval _extent;
    bool _initialized;

    protected SurfaceFilletBase(BrepFace face0, Point2d pick0, BrepFace face1, Point2d pick1, bool extend, double tolerance)
    {
      _face0 = face0;
      _face1 = face1;
      _pick0 = pick0;
      _pick1 = pick1;
      _extend = extend;
      _tol = tolerance > 0 ? tolerance : 0.001;
    }

    public bool IsInitialized() => _initialized;

    /// <summary>Sets the section (ball center and the two touch points) and the rail direction.</summary>
    protected void Initialize(Point3d center, Point3d rail0, Point3d rail1, Vector3d direction, IEnumerable<GeometryBase> extentOf)
    {
      _initialized = false;
      if (!direction.Unitize() || rail0.DistanceTo(rail1) <= _tol || !center.IsValid)
        return;
      _center = center;
      _rail0 = rail0;
      _rail1 = rail1;
      _direction = direction;
      // The rail runs over the part of the inputs that both cover, or over all of both when extended.
      Interval? extent = null;
      foreach (var g in extentOf.Where(g => g != null))
      {
        var along = g.GetBoundingBox(true).GetCorners().Select(p => (p - center) * direction).ToArray();
        var i = new Interval(along.Min(), along.Max());
        extent = extent == null ? i : _extend ? new Interval(Math.Min(extent.Value.T0, i.T0), Math.Max(extent.Value.T1, i.T1)) : new Interval(Math.Max(extent.Value.T0, i.T0), Math.Min(extent.Value.T1, i.T1));
      }
      if (extent == null || extent.Value.T1 - extent.Value.T0 <= _tol)
        return;
      _extent = extent.Value;
      _initialized = true;
    }

    /// <summary>The tangent plane of a face at a surface parameter, its normal turned to face the other input.</summary>
    protected static Plane TangentPlane(BrepFace face, Point2d uv, Point3d toward)
    {
      var origin = face.PointAt(uv.X, uv.Y);
      var normal = face.NormalAt(uv.X, uv.Y);
      if ((toward - origin) * normal < 0)
        normal = -normal;
      return new Plane(origin, normal);
    }

    /// <summary>The point common to three planes given as normal and offset (n·p = h).</summary>
    protected static Point3d ThreePlanes(Vector3d n0, double h0, Vector3d n1, double h1, Vector3d n2, double h2)
    {
      var det = n0 * Vector3d.CrossProduct(n1, n2);
      if (Math.Abs(det) < 1e-12)
        return Point3d.Unset;
      var v = (h0 * Vector3d.CrossProduct(n1, n2) + h1 * Vector3d.CrossProduct(n2, n0) + h2 * Vector3d.CrossProduct(n0, n1)) / det;
      return new Point3d(v.X, v.Y, v.Z);
    }

    // The section's arc: angle, corner where its end tangents meet, and unit end tangents.
    double Angle => Vector3d.VectorAngle(_rail0 - _center, _rail1 - _center);
    double Radius => _center.DistanceTo(_rail0);
    Point3d Corner
    {
      get
      {
        var b = (_rail0 - _center) / Radius + (_rail1 - _center) / _center.DistanceTo(_rail1);
        b.Unitize();
        return _center + b * (Radius / Math.Cos(Angle / 2));
      }
    }
    Vector3d Tangent(Point3d from) { var t = Corner - from; t.Unitize(); return t; }
    double CubicHandle => 4.0 / 3.0 * Math.Tan(Angle / 4) * Radius;

    static List<Point3d> Elevate(List<Point3d> p)
    {
      var n = p.Count;
      var q = new List<Point3d> { p[0] };
      for (var i = 1; i < n; i++)
      {
        var a = (double)i / n;
        q.Add(new Point3d(a * p[i - 1].X + (1 - a) * p[i].X, a * p[i - 1].Y + (1 - a) * p[i].Y, a * p[i - 1].Z + (1 - a) * p[i].Z));
      }
      q.Add(p[n - 1]);
      return q;
    }

    List<Point3d> Cubic(double tanSlider)
    {
      var h = CubicHandle * (1 + 0.5 * tanSlider);
      return new List<Point3d> { _rail0, _rail0 + h * Tangent(_rail0), _rail1 + h * Tangent(_rail1), _rail1 };
    }

    /// <summary>Moves the inner control points toward the corner (bulge above 0) or the chord (below 0).</summary>
    List<Point3d> Bulge(List<Point3d> p, double inner)
    {
      var toward = inner >= 0 ? Corner : _rail0 + 0.5 * (_rail1 - _rail0);
      for (var i = 2; i < p.Count - 2; i++)
        p[i] = p[i] + Math.Abs(inner) * 0.5 * (toward - p[i]);
      return p;
    }

    /// <summary>Sweeps the section along the rail direction; weights apply to every section point.</summary>
    void AddFillet(List<Point3d> section, double[] weights, List<Brep> fillets)
    {
      if (!_initialized || fillets == null)
        return;
      var srf = NurbsSurface.Create(3, weights != null, section.Count, 2, section.Count, 2);
      for (var i = 0; i < section.Count; i++)
        for (var j = 0; j < 2; j++)
          srf.Points.SetPoint(i, j, section[i] + (j == 0 ? _extent.T0 : _extent.T1) * _direction, weights?[i] ?? 1.0);
      var brep = Brep.CreateFromSurface(srf);
      if (brep != null)
        fillets.Add(brep);
    }

    public void RationalArcs(int railDegree, bool extend, List<Brep> fillets) => AddFillet(new List<Point3d> { _rail0, Corner, _rail1 }, new[] { 1.0, Math.Cos(Angle / 2), 1.0 }, fillets);
    public void NonRationalCubicArcs(int railDegree, bool extend, List<Brep> fillets) => AddFillet(Cubic(0), null, fillets);
    public void NonRationalCubic(int railDegree, double tanSlider, bool extend, List<Brep> fillets) => AddFillet(Cubic(tanSlider), null, fillets);
    public void NonRationalQuarticArcs(int railDegree, bool extend, List<Brep> fillets) => AddFillet(Elevate(Cubic(0)), null, fillets);
    public void NonRationalQuartic(int railDegree, double tanSlider, double innerSlider, bool extend, List<Brep> fillets) => AddFillet(Bulge(Elevate(Cubic(tanSlider)), innerSlider), null, fillets);
    public void NonRationalQuinticArcs(int railDegree, bool extend, List<Brep> fillets) => AddFillet(Elevate(Elevate(Cubic(0))), null, fillets);
    public void NonRationalQuintic(int railDegree, double tanSlider, double innerSlider, bool extend, List<Brep> fillets) => AddFillet(Bulge(Elevate(Elevate(Cubic(tanSlider))), innerSlider), null, fillets);

    /// <summary>Curvature-continuous to flat inputs: the first two handles at each end lie on the end tangent.</summary>
    public void G2ChordalQuintic(int railDegree, bool extend, List<Brep> fillets)
    {
      var a = 0.4 * _rail0.DistanceTo(Corner);
      AddFillet(new List<Point3d> { _rail0, _rail0 + a * Tangent(_rail0), _rail0 + 2 * a * Tangent(_rail0), _rail1 + 2 * a * Tangent(_rail1), _rail1 + a * Tangent(_rail1), _rail1 }, null, fillets);
    }

    /// <summary>
    /// Cuts each input face at its rail, keeping the picked side. A four-corner face whose rail
    /// runs along one of its parameter directions is cut exactly; any other face is kept whole.
    /// </summary>
    public virtual void TrimBreps(bool extend, List<Brep> resBreps0, List<Brep> resBreps1)
    {
      if (!_initialized)
        return;
      Trim(_face0, _pick0, _rail0, resBreps0);
      if (_face1 != null)
        Trim(_face1, _pick1, _rail1, resBreps1);
    }

    void Trim(BrepFace face, Point2d pick, Point3d rail, List<Brep> result)
    {
      if (result == null)
        return;
      var srf = face.ToNurbsSurface();
      if (srf == null || srf.Points.CountU != 2 || srf.Points.CountV != 2 || srf.Degree(0) != 1 || srf.Degree(1) != 1
        || !face.ClosestPoint(rail + _extent.T0 * _direction, out var u0, out var v0) || !face.ClosestPoint(rail + _extent.T1 * _direction, out var u1, out var v1))
      {
        result.Add(face.Brep?.DuplicateBrep() ?? Brep.CreateFromSurface(face));
        return;
      }
      Interval du = face.Domain(0), dv = face.Domain(1);
      if (Math.Abs(u0 - u1) <= 1e-6 * du.Length && u0 > du.T0 && u0 < du.T1)
        du = pick.X < u0 ? new Interval(du.T0, u0) : new Interval(u0, du.T1);
      else if (Math.Abs(v0 - v1) <= 1e-6 * dv.Length && v0 > dv.T0 && v0 < dv.T1)
        dv = pick.Y < v0 ? new Interval(dv.T0, v0) : new Interval(v0, dv.T1);
      var cut = NurbsSurface.CreateFromCorners(face.PointAt(du.T0, dv.T0), face.PointAt(du.T1, dv.T0), face.PointAt(du.T1, dv.T1), face.PointAt(du.T0, dv.T1));
      result.Add(Brep.CreateFromSurface(cut));
    }

    public void Dispose() { }
  }

  /// <summary>A fillet of a given radius between two surfaces.</summary>
  public class SurfaceFillet : SurfaceFilletBase
  {
    public SurfaceFillet(BrepFace face0, Point2d pick0, BrepFace face1, Point2d pick1, double radius, bool extend, double tolerance)
      : base(face0, pick0, face1, pick1, extend, tolerance)
    {
      if (face0 == null || face1 == null || radius <= 0)
        return;
      var p1 = face1.PointAt(pick1.X, pick1.Y);
      var plane0 = TangentPlane(face0, pick0, p1);
      var plane1 = TangentPlane(face1, pick1, plane0.Origin);
      var direction = Vector3d.CrossProduct(plane0.Normal, plane1.Normal);
      if (!direction.Unitize())
        return;
      var mid = plane0.Origin + 0.5 * (p1 - plane0.Origin);
      // The ball center is the radius away from both tangent planes, on the side of the other pick.
      var center = ThreePlanes(plane0.Normal, plane0.Normal * (plane0.Origin + radius * plane0.Normal - Point3d.Origin),
                               plane1.Normal, plane1.Normal * (plane1.Origin + radius * plane1.Normal - Point3d.Origin),
                               direction, direction * (mid - Point3d.Origin));
      if (!center.IsValid)
        return;
      Initialize(center, center - radius * plane0.Normal, center - radius * plane1.Normal, direction, new GeometryBase[] { face0, face1 });
    }
  }

  /// <summary>A fillet of a given radius from a surface to a curve; the section ends on the curve.</summary>
  public class SurfaceToCurveFillet : SurfaceFilletBase
  {
    public SurfaceToCurveFillet(BrepFace face0, Point2d pick0, Curve curve, double curvePick, double radius, double tolerance)
      : base(face0, pick0, null, Point2d.Unset, false, tolerance)
    {
      if (face0 == null || curve == null || radius <= 0)
        return;
      var onCurve = curve.PointAt(curvePick);
      var plane0 = TangentPlane(face0, pick0, onCurve);
      var direction = curve.TangentAt(curvePick);
      direction = direction - (direction * plane0.Normal) * plane0.Normal;
      if (!direction.Unitize())
        return;
      // The ball touches the plane and passes through the curve point: its center is the radius
      // above the plane, the radius away from the curve point, on the side of the surface pick.
      var height = (onCurve - plane0.Origin) * plane0.Normal;
      var reach = radius * radius - (height - radius) * (height - radius);
      if (reach < 0)
        return;
      var across = Vector3d.CrossProduct(direction, plane0.Normal);
      var foot = onCurve - height * plane0.Normal;
      if ((plane0.Origin - foot) * across < 0)
        across = -across;
      var center = foot + radius * plane0.Normal + Math.Sqrt(reach) * across;
      Initialize(center, center - radius * plane0.Normal, onCurve, direction, new GeometryBase[] { face0, curve });
    }
  }

  /// <summary>A fillet that starts on a rail curve lying on one surface and meets the second surface tangentially.</summary>
  public class SurfaceToRailFillet : SurfaceFilletBase
  {
    public SurfaceToRailFillet(BrepFace face0, Curve rail, BrepFace face1, Point2d pick1, double tolerance)
      : base(face0, Point2d.Unset, face1, pick1, false, tolerance)
    {
      if (face0 == null || rail == null || face1 == null)
        return;
      var onRail = rail.PointAt(rail.Domain.Mid);
      if (!face0.ClosestPoint(onRail, out var u, out var v))
        return;
      var p1 = face1.PointAt(pick1.X, pick1.Y);
      var plane0 = TangentPlane(face0, new Point2d(u, v), p1);
      var plane1 = TangentPlane(face1, pick1, onRail);
      var direction = rail.TangentAt(rail.Domain.Mid);
      // The ball touches the first surface at the rail and the second one: its radius follows.
      var radius = (onRail - plane1.Origin) * plane1.Normal / (1 - plane1.Normal * plane0.Normal);
      if (!(radius > tolerance))
        return;
      var center = onRail + radius * plane0.Normal;
      Initialize(center, onRail, center - radius * plane1.Normal, direction, new GeometryBase[] { rail, face1 });
    }
  }
}

// Stand-in for the host application's SDK: curves hold their data (control points, knots,
// points, segments) and evaluate it for real; kernel operations (extend, offsets, refits)
// return plain results built from their input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  /// <summary>
  /// Concrete curve types store their own control points, knots, points or segments and give Domain
  /// and PointAt, while most Curve methods (length, closest point, division, linearity, planarity,
  /// orientation) work from evenly spaced samples of that evaluation.
  /// </summary>
  public enum CurveEnd { None = 0, Start = 1, End = 2, Both = 3 }
  public enum CurveExtensionStyle { Line = 0, Arc = 1, Smooth = 2 }
  public enum CurveOrientation { Undefined = 0, Clockwise = -1, CounterClockwise = 1 }

  /// <summary>Base of all curves. Evaluation that a subclass does not give itself goes through
  /// its NURBS form.</summary>
  public abstract partial class Curve : GeometryBase
  {
    public override ObjectType ObjectType => ObjectType.Curve;

    public virtual Interval Domain => ToNurbsCurve()?.Domain ?? new Interval(0, 1);

    public virtual int Dimension => 3;

    public virtual Point3d PointAt(double t) => ToNurbsCurve()?.PointAt(t) ?? Point3d.Unset;

    public Point3d PointAtStart => PointAt(Domain.T0);
    public Point3d PointAtEnd => PointAt(Domain.T1);

    /// <summary>Unit tangent, from a central difference of the evaluation.</summary>
    public virtual Vector3d TangentAt(double t)
    {
      var d = Domain;
      var h = Math.Max(Math.Abs(d.Length) * 1e-6, 1e-12);
      var t0 = Math.Max(d.Min, t - h);
      var t1 = Math.Min(d.Max, t + h);
      if (t1 <= t0) return Vector3d.Zero;
      return GeometryMath.Unit(PointAt(t1) - PointAt(t0));
    }

    public Vector3d TangentAtStart => TangentAt(Domain.T0);
    public Vector3d TangentAtEnd => TangentAt(Domain.T1);

    public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) <= 1e-10 && GetLength() > 1e-10;

    public virtual NurbsCurve ToNurbsCurve() => null;

    /// <summary>0: no NURBS form, 1: exact NURBS form.</summary>
    public virtual int HasNurbsForm() => 1;

    public virtual Curve DuplicateCurve() => (Curve)Duplicate();

    /// <summary>Sample points along the curve: the control polygon resolution is enough for the
    /// stand-in's lengths, closest points and divisions.</summary>
    internal virtual int SampleCount => 64;

    internal Point3d[] Samples(Interval range, int count)
    {
      var pts = new Point3d[count + 1];
      for (int i = 0; i <= count; i++) pts[i] = PointAt(range.ParameterAt((double)i / count));
      return pts;
    }

    public double GetLength() => GetLength(1e-8, Domain);
    public double GetLength(double fractionalTolerance) => GetLength(fractionalTolerance, Domain);

    public double GetLength(double fractionalTolerance, Interval subdomain)
    {
      // The fractional tolerance is ignored in this stub: the length is that of a polyline through
      // evenly spaced samples, so a curved piece comes out slightly short, whereas RhinoCommon
      // computes the length to the given tolerance.
      var pts = Samples(subdomain, Math.Max(SampleCount, 8) * 8);
      double l = 0;
      for (int i = 1; i < pts.Length; i++) l += pts[i - 1].DistanceTo(pts[i]);
      return l;
    }

    /// <summary>Closest point by sampling and local refinement.</summary>
    public bool ClosestPoint(Point3d testPoint, out double t) => ClosestPoint(testPoint, out t, 0.0);

    public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
    {
      var d = Domain;
      // The stub finds the nearest of evenly spaced samples and then steps around it, so it can
      // settle on a local minimum when a nearer point lies between samples; RhinoCommon returns
      // the true closest point.
      int n = Math.Max(SampleCount, 8) * 4;
      double best = double.MaxValue;
      t = d.T0;
      for (int i = 0; i <= n; i++)
      {
        var ti = d.ParameterAt((double)i / n);
        var di = PointAt(ti).DistanceTo(testPoint);
        if (di < best) { best = di; t = ti; }
      }
      double step = d.Length / n;
      for (int k = 0; k < 60 && Math.Abs(step) > 1e-14; k++)
      {
        double a = Math.Max(d.Min, t - step), b = Math.Min(d.Max, t + step);
        double da = PointAt(a).DistanceTo(testPoint), db = PointAt(b).DistanceTo(testPoint);
        if (da < best) { best = da; t = a; }
        else if (db < best) { best = db; t = b; }
        else step *= 0.5;
      }
      return maximumDistance <= 0.0 || best <= maximumDistance;
    }

    /// <summary>Parameters that divide the curve into segmentCount pieces of equal length.</summary>
    public double[] DivideByCount(int segmentCount, bool includeEnds)
    {
      if (segmentCount < 1) return null;
      var d = Domain;
      int n = Math.Max(SampleCount, 8) * 16;
      var ts = new double[n + 1];
      var acc = new double[n + 1];
      Point3d prev = PointAt(d.T0);
      for (int i = 0; i <= n; i++)
      {
        ts[i] = d.ParameterAt((double)i / n);
        var p = PointAt(ts[i]);
        acc[i] = i == 0 ? 0 : acc[i - 1] + prev.DistanceTo(p);
        prev = p;
      }
      double total = acc[n];
      var result = new List<double>();
      bool closed = IsClosed;
      for (int s = 0; s <= segmentCount; s++)
      {
        if (!includeEnds && (s == 0 || s == segmentCount)) continue;
        if (closed && s == segmentCount) continue;
        double target = total * s / segmentCount;
        int j = Array.BinarySearch(acc, target);
        if (j < 0) j = ~j;
        if (j <= 0) { result.Add(ts[0]); continue; }
        if (j > n) { result.Add(ts[n]); continue; }
        double span = acc[j] - acc[j - 1];
        double f = span > 0 ? (target - acc[j - 1]) / span : 0;
        result.Add(ts[j - 1] + (ts[j] - ts[j - 1]) * f);
      }
      return result.ToArray();
    }

    public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
    {
      var ts = DivideByCount(segmentCount, includeEnds);
      points = ts?.Select(PointAt).ToArray();
      return ts;
    }

    public bool IsLinear() => IsLinear(1e-8);

    public virtual bool IsLinear(double tolerance)
    {
      var a = PointAtStart;
      var b = PointAtEnd;
      var dir = b - a;
      if (dir.Length <= tolerance) return false;
      dir = GeometryMath.Unit(dir);
      foreach (var p in Samples(Domain, SampleCount))
      {
        var v = p - a;
        var along = GeometryMath.Dot(v, dir);
        if ((v - dir * along).Length > tolerance) return false;
      }
      return true;
    }

    public bool IsPlanar() => IsPlanar(1e-8);
    public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);

    public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, 1e-8);

    public bool TryGetPlane(out Plane plane, double tolerance)
    {
      var pts = Samples(Domain, SampleCount);
      return GeometryMath.TryGetPlane(pts, tolerance, out plane);
    }

    /// <summary>A polyline when the curve is made of straight pieces only.</summary>
    public virtual bool TryGetPolyline(out Polyline polyline)
    {
      polyline = null;
      return false;
    }

    /// <summary>Orientation of a closed curve seen from +Z (signed area of its samples).</summary>
    public CurveOrientation ClosedCurveOrientation() => ClosedCurveOrientation(Vector3d.ZAxis);

    public CurveOrientation ClosedCurveOrientation(Vector3d upDirection)
    {
      if (!IsClosed) return CurveOrientation.Undefined;
      var pts = Samples(Domain, Math.Max(SampleCount, 8) * 4);
      var n = Vector3d.Zero;
      for (int i = 1; i < pts.Length; i++)
        n = n + GeometryMath.Cross(new Vector3d(pts[i - 1].X, pts[i - 1].Y, pts[i - 1].Z), new Vector3d(pts[i].X, pts[i].Y, pts[i].Z));
      var s = GeometryMath.Dot(n, upDirection);
      if (Math.Abs(s) < 1e-14) return CurveOrientation.Undefined;
      return s > 0 ? CurveOrientation.CounterClockwise : CurveOrientation.Clockwise;
    }

    /// <summary>Polyline through the curve's points, with segments at most maxEdgeLength long
    /// when that is positive.</summary>
    public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
    {
      if (TryGetPolyline(out var pl)) return new PolylineCurve(pl);
      // The tolerance, angleTolerance and minimumLength arguments are ignored in this stub, unlike
      // RhinoCommon, which uses them to place the polyline's points; here only maximumLength can
      // raise the sample count.
      int n = Math.Max(SampleCount, 8) * 4;
      if (maximumLength > 0) n = Math.Max(n, (int)Math.Ceiling(GetLength() / maximumLength));
      return new PolylineCurve(Samples(Domain, n));
    }

    /// <summary>Kernel operation (extension): not computed by the stand-in; the result is a copy
    /// of the curve.</summary>
    public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style) => DuplicateCurve();

    /// <summary>Kernel operation (ribbon offset) computed plainly: see PlainRibbonOffset.</summary>
    public Curve RibbonOffset(RibbonOffsetParameters parameters, out Curve[] railCurves, out Curve[] crossSections, out Brep[] ruledSurfaces)
    {
      var offset = PlainRibbonOffset(parameters, out crossSections, out ruledSurfaces);
      railCurves = offset == null ? new Curve[0] : new[] { DuplicateCurve(), offset.DuplicateCurve() };
      return offset;
    }
  }

  /// <summary>Settings of a ribbon offset.</summary>
  public partial class RibbonOffsetParameters
  {
    public bool AlignCrossSections { get; set; }
    public double BlendRadius { get; set; }
    public double OffsetTolerance { get; set; }
    public double OffsetDistance { get; set; }
    public Point3d OffsetLocation { get; set; }
    public RibbonOffsetSurfaceMethod RibbonSurfaceGenerationMethod { get; set; }
  }

  public enum RibbonOffsetSurfaceMethod { Ruled = 0, Blend = 1 }

  /// <summary>A control point: location and weight.</summary>
  public partial struct ControlPoint
  {
    Point3d m_location;
    double m_weight;

    public ControlPoint(Point3d pt) : this(pt, 1.0) { }
    public ControlPoint(Point3d pt, double weight) { m_location = pt; m_weight = weight; }
    public ControlPoint(double x, double y, double z) : this(new Point3d(x, y, z), 1.0) { }
    public ControlPoint(double x, double y, double z, double weight) : this(new Point3d(x, y, z), weight) { }

    public Point3d Location { get => m_location; set => m_location = value; }
    public double Weight { get => m_weight == 0 ? 1.0 : m_weight; set => m_weight = value; }

    /// <summary>The homogeneous vertex (x*w, y*w, z*w, w).</summary>
    public Point4d m_vertex
    {
      get { var w = Weight; return new Point4d(m_location.X * w, m_location.Y * w, m_location.Z * w, w); }
    }

    public static ControlPoint Unset => new ControlPoint(Point3d.Unset);

    public static implicit operator ControlPoint(Point3d pt) => new ControlPoint(pt);
  }

  /// <summary>A NURBS curve: degree, control points and knots (the SDK's knot vector, without
  /// the two end knots that evaluation adds).</summary>
  public partial class NurbsCurve : Curve
  {
    internal int m_order;
    internal bool m_rational;
    internal ControlPoint[] m_cvs;
    internal double[] m_knots;

    public NurbsCurve(int degree, int pointCount) : this(3, false, degree + 1, pointCount) { }

    public NurbsCurve(int dimension, bool rational, int order, int pointCount)
    {
      // The dimension argument is ignored in this stub, so every curve is three-dimensional,
      // whereas RhinoCommon builds a curve of the given dimension.
      m_order = Math.Max(2, order);
      m_rational = rational;
      m_cvs = new ControlPoint[Math.Max(0, pointCount)];
      for (int i = 0; i < m_cvs.Length; i++) m_cvs[i] = new ControlPoint(Point3d.Origin);
      m_knots = new double[Math.Max(0, pointCount + m_order - 2)];
      Knots.CreateUniformKnots(1.0);
    }

    public NurbsCurve(NurbsCurve other)
    {
      m_order = other.m_order;
      m_rational = other.m_rational;
      m_cvs = (ControlPoint[])other.m_cvs.Clone();
      m_knots = (double[])other.m_knots.Clone();
    }

    /// <summary>A clamped curve of the degree through the control points (uniform knots).</summary>
    public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points)
    {
      // The periodic argument is ignored in this stub and the result is always clamped, unlike
      // RhinoCommon, which builds a periodic curve when it is true.
      var pts = points.ToList();
      if (pts.Count < 2) return null;
      degree = Math.Max(1, Math.Min(degree, pts.Count - 1));
      var nc = new NurbsCurve(degree, pts.Count);
      for (int i = 0; i < pts.Count; i++) nc.m_cvs[i] = new ControlPoint(pts[i]);
      nc.Knots.CreateUniformKnots(1.0);
      return nc;
    }

    public int Degree => m_order - 1;
    public int Order => m_order;
    public bool IsRational => m_rational;
    public NurbsCurvePointList Points => new NurbsCurvePointList(this);
    public NurbsCurveKnotList Knots => new NurbsCurveKnotList(this);
    public int SpanCount
    {
      get
      {
        int c = 0;
        for (int i = Degree; i < m_cvs.Length; i++)
          if (m_knots[i] > m_knots[i - 1]) c++;
        return c;
      }
    }

    public override bool IsValid => m_cvs.Length >= m_order && m_knots.Length == m_cvs.Length + m_order - 2 && Domain.Length > 0;

    public override Interval Domain =>
      m_knots.Length == 0 ? new Interval(0, 0) : new Interval(m_knots[m_order - 2], m_knots[m_cvs.Length - 1]);

    public override NurbsCurve ToNurbsCurve() => new NurbsCurve(this);

    public override GeometryBase Duplicate() => new NurbsCurve(this);

    internal override int SampleCount => Math.Max(8, (m_cvs.Length) * 8);

    internal override IEnumerable<Point3d> BoundingPoints() => m_cvs.Select(c => c.Location);

    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < m_cvs.Length; i++)
        m_cvs[i].Location = GeometryMath.Xform(m_cvs[i].Location, xform);
      return true;
    }

    /// <summary>De Boor evaluation in homogeneous coordinates.</summary>
    public override Point3d PointAt(double t)
    {
      var h = NurbsEval.Curve(m_order, m_cvs.Length, m_knots, i => m_cvs[i], t);
      return h;
    }

    public override bool TryGetPolyline(out Polyline polyline)
    {
      polyline = null;
      if (Degree != 1) return false;
      polyline = new Polyline(m_cvs.Select(c => c.Location));
      return true;
    }
  }

  /// <summary>The control points of a NURBS curve.</summary>
  public partial class NurbsCurvePointList : IEnumerable<ControlPoint>
  {
    readonly NurbsCurve m_curve;
    internal NurbsCurvePointList(NurbsCurve curve) { m_curve = curve; }

    public int Count => m_curve.m_cvs.Length;

    public ControlPoint this[int index]
    {
      get => m_curve.m_cvs[index];
      set
      {
        m_curve.m_cvs[index] = value;
        if (Math.Abs(value.Weight - 1.0) > 1e-15) m_curve.m_rational = true;
      }
    }

    public bool SetPoint(int index, Point3d point) { m_curve.m_cvs[index] = new ControlPoint(point, m_curve.m_cvs[index].Weight); return true; }
    public bool SetPoint(int index, Point3d point, double weight) { this[index] = new ControlPoint(point, weight); return true; }
    public bool SetPoint(int index, double x, double y, double z) => SetPoint(index, new Point3d(x, y, z));
    public bool GetPoint(int index, out Point3d point) { point = m_curve.m_cvs[index].Location; return true; }
    public double GetWeight(int index) => m_curve.m_cvs[index].Weight;
    public bool SetWeight(int index, double weight) { var c = m_curve.m_cvs[index]; c.Weight = weight; this[index] = c; return true; }
    public Polyline ControlPolygon() => new Polyline(m_curve.m_cvs.Select(c => c.Location));

    public IEnumerator<ControlPoint> GetEnumerator() => ((IEnumerable<ControlPoint>)m_curve.m_cvs).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>The knots of a NURBS curve.</summary>
  public partial class NurbsCurveKnotList : IEnumerable<double>
  {
    readonly NurbsCurve m_curve;
    internal NurbsCurveKnotList(NurbsCurve curve) { m_curve = curve; }

    public int Count => m_curve.m_knots.Length;
    public double this[int index] { get => m_curve.m_knots[index]; set => m_curve.m_knots[index] = value; }

    /// <summary>Clamped uniform knots with the given spacing.</summary>
    public bool CreateUniformKnots(double knotSpacing)
    {
      NurbsEval.UniformKnots(m_curve.m_knots, m_curve.m_order, m_curve.m_cvs.Length, knotSpacing);
      return true;
    }

    public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)m_curve.m_knots).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>NURBS evaluation shared by curves and surfaces.</summary>
  internal static partial class NurbsEval
  {
    public static void UniformKnots(double[] knots, int order, int cvCount, double spacing)
    {
      int degree = order - 1;
      for (int i = 0; i < knots.Length; i++)
        knots[i] = Math.Max(0, Math.Min(i - (degree - 1), cvCount - degree)) * spacing;
    }

    /// <summary>Homogeneous de Boor: returns the weighted sum (x*w, y*w, z*w, w).</summary>
    public static double[] CurveH(int order, int cvCount, double[] knots, Func<int, double[]> cv, double t)
    {
      int p = order - 1;
      if (cvCount == 0) return new double[] { 0, 0, 0, 1 };
      // Full knot vector: the SDK's knots with one end knot added at each end.
      int last = knots.Length - 1;
      double U(int i) => last < 0 ? 0 : knots[Math.Max(0, Math.Min(last, i - 1))];
      double lo = U(p), hi = U(cvCount);
      if (t < lo) t = lo;
      if (t > hi) t = hi;
      int k = p;
      while (k < cvCount - 1 && t >= U(k + 1)) k++;
      var d = new double[p + 1][];
      for (int j = 0; j <= p; j++) d[j] = (double[])cv(j + k - p).Clone();
      for (int r = 1; r <= p; r++)
      {
        for (int j = p; j >= r; j--)
        {
          double den = U(j + 1 + k - r) - U(j + k - p);
          double a = den == 0 ? 0 : (t - U(j + k - p)) / den;
          for (int c = 0; c < 4; c++) d[j][c] = (1 - a) * d[j - 1][c] + a * d[j][c];
        }
      }
      return d[p];
    }

    public static double[] H(ControlPoint c)
    {
      var w = c.Weight;
      return new[] { c.Location.X * w, c.Location.Y * w, c.Location.Z * w, w };
    }

    public static Point3d FromH(double[] h)
    {
      var w = h[3] == 0 ? 1 : h[3];
      return new Point3d(h[0] / w, h[1] / w, h[2] / w);
    }

    public static Point3d Curve(int order, int cvCount, double[] knots, Func<int, ControlPoint> cv, double t) =>
      FromH(CurveH(order, cvCount, knots, i => H(cv(i)), t));
  }

  /// <summary>A straight line segment.</summary>
  public partial class LineCurve : Curve
  {
    Line m_line;
    Interval m_domain;

    public LineCurve() : this(new Line(Point3d.Origin, new Point3d(1, 0, 0))) { }
    public LineCurve(Line line) { m_line = line; m_domain = new Interval(0, line.Length); }
    public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
    public LineCurve(Line line, double t0, double t1) { m_line = line; m_domain = new Interval(t0, t1); }

    public Line Line { get => m_line; set => m_line = value; }

    public override Interval Domain => m_domain;

    public override Point3d PointAt(double t)
    {
      var f = m_domain.Length == 0 ? 0 : (t - m_domain.T0) / m_domain.Length;
      return GeometryMath.Lerp(m_line.From, m_line.To, f);
    }

    public override NurbsCurve ToNurbsCurve()
    {
      var nc = new NurbsCurve(1, 2);
      nc.m_cvs[0] = new ControlPoint(m_line.From);
      nc.m_cvs[1] = new ControlPoint(m_line.To);
      nc.m_knots[0] = m_domain.T0;
      nc.m_knots[1] = m_domain.T1;
      return nc;
    }

    internal override int SampleCount => 2;
    internal override IEnumerable<Point3d> BoundingPoints() => new[] { m_line.From, m_line.To };

    public override bool Transform(Transform xform)
    {
      m_line = new Line(GeometryMath.Xform(m_line.From, xform), GeometryMath.Xform(m_line.To, xform));
      return true;
    }

    public override bool TryGetPolyline(out Polyline polyline)
    {
      polyline = new Polyline(new[] { m_line.From, m_line.To });
      return true;
    }
  }

  /// <summary>A polyline; the parameter of the i-th point is i.</summary>
  public partial class PolylineCurve : Curve
  {
    internal List<Point3d> m_points;

    public PolylineCurve() { m_points = new List<Point3d>(); }
    public PolylineCurve(IEnumerable<Point3d> points) { m_points = points.ToList(); }
    public PolylineCurve(Polyline polyline) : this((IEnumerable<Point3d>)polyline) { }

    public int PointCount => m_points.Count;
    public Point3d Point(int index) => m_points[index];
    public void SetPoint(int index, Point3d point) => m_points[index] = point;

    public Polyline ToPolyline() => new Polyline(m_points);

    public override Interval Domain => new Interval(0, Math.Max(0, m_points.Count - 1));

    public override bool IsClosed => m_points.Count > 3 && m_points[0].DistanceTo(m_points[m_points.Count - 1]) <= 1e-12;

    public override Point3d PointAt(double t)
    {
      if (m_points.Count == 0) return Point3d.Unset;
      if (m_points.Count == 1) return m_points[0];
      int i = (int)Math.Floor(t);
      if (i < 0) i = 0;
      if (i > m_points.Count - 2) i = m_points.Count - 2;
      return GeometryMath.Lerp(m_points[i], m_points[i + 1], t - i);
    }

    public override NurbsCurve ToNurbsCurve()
    {
      if (m_points.Count < 2) return null;
      var nc = new NurbsCurve(1, m_points.Count);
      for (int i = 0; i < m_points.Count; i++) { nc.m_cvs[i] = new ControlPoint(m_points[i]); nc.m_knots[i] = i; }
      return nc;
    }

    public override GeometryBase Duplicate() => new PolylineCurve(m_points);

    internal override int SampleCount => Math.Max(1, m_points.Count - 1);
    internal override IEnumerable<Point3d> BoundingPoints() => m_points;

    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < m_points.Count; i++) m_points[i] = GeometryMath.Xform(m_points[i], xform);
      return true;
    }

    public override bool TryGetPolyline(out Polyline polyline)
    {
      polyline = new Polyline(m_points);
      return true;
    }
  }

  /// <summary>Curve segments joined end to end; segment i runs over [t_i, t_i+1] of the
  /// polycurve's domain.</summary>
  public partial class PolyCurve : Curve
  {
    readonly List<Curve> m_segments = new List<Curve>();
    readonly List<double> m_t = new List<double> { 0.0 };

    public PolyCurve() { }

    public int SegmentCount => m_segments.Count;

    public Curve SegmentCurve(int index) => index >= 0 && index < m_segments.Count ? m_segments[index] : null;

    public Curve[] Explode() => m_segments.Select(s => s.DuplicateCurve()).ToArray();

    public bool Append(Curve curve)
    {
      if (curve == null) return false;
      var seg = curve.DuplicateCurve();
      m_segments.Add(seg);
      m_t.Add(m_t[m_t.Count - 1] + seg.Domain.Length);
      return true;
    }

    public bool Append(Line line) => Append(new LineCurve(line));

    public override Interval Domain => new Interval(m_t[0], m_t[m_t.Count - 1]);

    public override Point3d PointAt(double t)
    {
      if (m_segments.Count == 0) return Point3d.Unset;
      int i = 0;
      while (i < m_segments.Count - 1 && t > m_t[i + 1]) i++;
      var seg = m_segments[i];
      var span = m_t[i + 1] - m_t[i];
      var f = span == 0 ? 0 : (t - m_t[i]) / span;
      return seg.PointAt(seg.Domain.ParameterAt(f));
    }

    /// <summary>Degree 1 form through points of the segments.</summary>
    public override NurbsCurve ToNurbsCurve()
    {
      // Unlike RhinoCommon, which gives the exact NURBS form of the segments, this stub returns a
      // degree 1 curve through samples, so curved segments come back as straight pieces.
      if (m_segments.Count == 0) return null;
      var pts = Samples(Domain, SampleCount);
      var nc = NurbsCurve.Create(false, 1, pts);
      for (int i = 0; i < nc.m_knots.Length; i++) nc.m_knots[i] = Domain.ParameterAt((double)i / (nc.m_knots.Length - 1));
      return nc;
    }

    public override GeometryBase Duplicate()
    {
      var pc = new PolyCurve();
      foreach (var s in m_segments) pc.Append(s);
      return pc;
    }

    internal override int SampleCount => Math.Max(8, m_segments.Sum(s => s.SampleCount));
    internal override IEnumerable<Point3d> BoundingPoints() => m_segments.SelectMany(s => s.BoundingPoints());

    public override bool Transform(Transform xform)
    {
      foreach (var s in m_segments) s.Transform(xform);
      return true;
    }

    public override bool TryGetPolyline(out Polyline polyline)
    {
      polyline = new Polyline();
      foreach (var s in m_segments)
      {
        if (!s.TryGetPolyline(out var pl)) { polyline = null; return false; }
        for (int i = 0; i < pl.Count; i++)
          if (polyline.Count == 0 || i > 0) polyline.Add(pl[i]);
      }
      return polyline.Count > 1;
    }
  }
}

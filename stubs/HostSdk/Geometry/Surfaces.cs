// Stand-in for the host application's SDK: surfaces hold their data (control points, knots,
// planes) and evaluate it for real; kernel operations return plain results built from their
// input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  public enum IsoStatus { None = 0, X = 1, Y = 2, West = 3, South = 4, East = 5, North = 6 }

  /// <summary>Base of all surfaces. Evaluation that a subclass does not give itself goes through
  /// its NURBS form.</summary>
  public abstract partial class Surface : GeometryBase
  {
    public override ObjectType ObjectType => ObjectType.Surface;

    public virtual Interval Domain(int direction) => ToNurbsSurface()?.Domain(direction) ?? new Interval(0, 1);

    public virtual Point3d PointAt(double u, double v) => ToNurbsSurface()?.PointAt(u, v) ?? Point3d.Unset;

    public virtual NurbsSurface ToNurbsSurface() => null;

    /// <summary>0: no NURBS form, 1: exact NURBS form.</summary>
    public virtual int HasNurbsForm() => 1;

    public virtual int Degree(int direction) => ToNurbsSurface()?.Degree(direction) ?? 1;

    public virtual int SpanCount(int direction) => ToNurbsSurface()?.SpanCount(direction) ?? 1;

    /// <summary>The distinct knot values of the direction, ends included.</summary>
    public virtual double[] GetSpanVector(int direction) => ToNurbsSurface()?.GetSpanVector(direction) ?? new[] { Domain(direction).T0, Domain(direction).T1 };

    public virtual bool IsClosed(int direction)
    {
      var du = Domain(0);
      var dv = Domain(1);
      for (int i = 0; i <= 8; i++)
      {
        double s = (double)i / 8;
        var a = direction == 0 ? PointAt(du.T0, dv.ParameterAt(s)) : PointAt(du.ParameterAt(s), dv.T0);
        var b = direction == 0 ? PointAt(du.T1, dv.ParameterAt(s)) : PointAt(du.ParameterAt(s), dv.T1);
        if (a.DistanceTo(b) > 1e-10) return false;
      }
      return true;
    }

    /// <summary>
    /// Every surface reports not periodic in this stub, including a NURBS surface with periodic
    /// knots; the host SDK tests the surface itself.
    /// </summary>
    public virtual bool IsPeriodic(int direction) => false;

    /// <summary>Side 0 south, 1 east, 2 north, 3 west: true when that side collapses to a point.</summary>
    public virtual bool IsSingular(int side)
    {
      var du = Domain(0);
      var dv = Domain(1);
      Point3d first = Point3d.Unset;
      for (int i = 0; i <= 8; i++)
      {
        double s = (double)i / 8;
        Point3d p;
        switch (side)
        {
          case 0: p = PointAt(du.ParameterAt(s), dv.T0); break;
          case 1: p = PointAt(du.T1, dv.ParameterAt(s)); break;
          case 2: p = PointAt(du.ParameterAt(s), dv.T1); break;
          default: p = PointAt(du.T0, dv.ParameterAt(s)); break;
        }
        if (i == 0) first = p;
        else if (p.DistanceTo(first) > 1e-10) return false;
      }
      return true;
    }

    /// <summary>Point and first derivatives (finite differences) at (u, v).</summary>
    public bool Evaluate(double u, double v, int numberDerivatives, out Point3d point, out Vector3d[] derivatives)
    {
      point = PointAt(u, v);
      derivatives = new Vector3d[numberDerivatives <= 0 ? 0 : numberDerivatives == 1 ? 2 : 5];
      // Only the two first partial derivatives are filled. When two or more derivatives are asked
      // for, the second derivative entries stay zero in this stub, while the host SDK evaluates
      // them.
      if (numberDerivatives >= 1)
      {
        derivatives[0] = Partial(0, u, v);
        derivatives[1] = Partial(1, u, v);
      }
      return point.IsValid;
    }

    internal Vector3d Partial(int dir, double u, double v)
    {
      var d = Domain(dir);
      var h = Math.Max(Math.Abs(d.Length) * 1e-6, 1e-12);
      double t = dir == 0 ? u : v;
      double t0 = Math.Max(d.Min, t - h), t1 = Math.Min(d.Max, t + h);
      if (t1 <= t0) return Vector3d.Zero;
      var a = dir == 0 ? PointAt(t0, v) : PointAt(u, t0);
      var b = dir == 0 ? PointAt(t1, v) : PointAt(u, t1);
      return (b - a) / (t1 - t0);
    }

    public virtual Vector3d NormalAt(double u, double v) =>
      GeometryMath.Unit(GeometryMath.Cross(Partial(0, u, v), Partial(1, u, v)));

    public bool FrameAt(double u, double v, out Plane frame)
    {
      var o = PointAt(u, v);
      var du = GeometryMath.Unit(Partial(0, u, v));
      var n = NormalAt(u, v);
      if (du.Length == 0 || n.Length == 0) { frame = Plane.WorldXY; return false; }
      frame = new Plane(o, du, GeometryMath.Cross(n, du));
      return true;
    }

    internal int SampleCountU => Math.Max(8, SpanCount(0) * Math.Max(1, Degree(0)) * 4);
    internal int SampleCountV => Math.Max(8, SpanCount(1) * Math.Max(1, Degree(1)) * 4);

    /// <summary>Closest point by grid sampling and local refinement.</summary>
    public bool ClosestPoint(Point3d testPoint, out double u, out double v)
    {
      var du = Domain(0);
      var dv = Domain(1);
      int nu = SampleCountU, nv = SampleCountV;
      double best = double.MaxValue;
      u = du.T0; v = dv.T0;
      for (int i = 0; i <= nu; i++)
        for (int j = 0; j <= nv; j++)
        {
          double ui = du.ParameterAt((double)i / nu), vj = dv.ParameterAt((double)j / nv);
          var d = PointAt(ui, vj).DistanceTo(testPoint);
          if (d < best) { best = d; u = ui; v = vj; }
        }
      double su = du.Length / nu, sv = dv.Length / nv;
      for (int k = 0; k < 200 && (Math.Abs(su) > 1e-14 || Math.Abs(sv) > 1e-14); k++)
      {
        bool moved = false;
        foreach (var (a, b) in new[] { (su, 0.0), (-su, 0.0), (0.0, sv), (0.0, -sv) })
        {
          double uu = Math.Max(du.Min, Math.Min(du.Max, u + a));
          double vv = Math.Max(dv.Min, Math.Min(dv.Max, v + b));
          var d = PointAt(uu, vv).DistanceTo(testPoint);
          if (d < best) { best = d; u = uu; v = vv; moved = true; }
        }
        if (!moved) { su *= 0.5; sv *= 0.5; }
      }
      // This stub gives true for every input, so callers never get the false result the host SDK
      // returns when the search fails.
      return true;
    }

    /// <summary>The curve where one parameter is constant: direction 0 runs along u at v =
    /// constantParameter, direction 1 along v at u = constantParameter.</summary>
    public virtual Curve IsoCurve(int direction, double constantParameter) => ToNurbsSurface()?.IsoCurve(direction, constantParameter);

    public bool IsPlanar() => IsPlanar(1e-8);
    public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
    public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, 1e-8);

    public virtual bool TryGetPlane(out Plane plane, double tolerance)
    {
      var du = Domain(0);
      var dv = Domain(1);
      var pts = new List<Point3d>();
      for (int i = 0; i <= 8; i++)
        for (int j = 0; j <= 8; j++)
          pts.Add(PointAt(du.ParameterAt(i / 8.0), dv.ParameterAt(j / 8.0)));
      if (!GeometryMath.TryGetPlane(pts, tolerance, out plane)) return false;
      // Frame at the middle, following the surface's u direction and normal.
      if (FrameAt(du.Mid, dv.Mid, out var frame))
      {
        var n = plane.ZAxis;
        if (GeometryMath.Dot(n, frame.ZAxis) < 0) n = -n;
        var x = GeometryMath.Unit(frame.XAxis - n * GeometryMath.Dot(frame.XAxis, n));
        plane = new Plane(frame.Origin, x, GeometryMath.Cross(n, x));
      }
      return true;
    }

    public virtual Brep ToBrep() => Brep.CreateFromSurface(this);

    internal override IEnumerable<Point3d> BoundingPoints()
    {
      var ns = ToNurbsSurface();
      return ns != null ? ns.BoundingPoints() : Enumerable.Empty<Point3d>();
    }
  }

  /// <summary>A NURBS surface: degrees, a grid of control points (u first) and two knot lists.</summary>
  public partial class NurbsSurface : Surface
  {
    internal int m_orderU, m_orderV;
    internal bool m_rational;
    internal ControlPoint[,] m_cvs;
    internal double[] m_knotsU, m_knotsV;

    internal NurbsSurface(int orderU, int orderV, int countU, int countV, bool rational)
    {
      m_orderU = Math.Max(2, orderU);
      m_orderV = Math.Max(2, orderV);
      m_rational = rational;
      m_cvs = new ControlPoint[countU, countV];
      for (int i = 0; i < countU; i++)
        for (int j = 0; j < countV; j++) m_cvs[i, j] = new ControlPoint(Point3d.Origin);
      m_knotsU = new double[Math.Max(0, countU + m_orderU - 2)];
      m_knotsV = new double[Math.Max(0, countV + m_orderV - 2)];
      NurbsEval.UniformKnots(m_knotsU, m_orderU, countU, 1.0);
      NurbsEval.UniformKnots(m_knotsV, m_orderV, countV, 1.0);
    }

    public NurbsSurface(NurbsSurface other)
    {
      m_orderU = other.m_orderU; m_orderV = other.m_orderV; m_rational = other.m_rational;
      m_cvs = (ControlPoint[,])other.m_cvs.Clone();
      m_knotsU = (double[])other.m_knotsU.Clone();
      m_knotsV = (double[])other.m_knotsV.Clone();
    }

    /// <summary>
    /// The dimension argument is not read: the control points are always 3d points with a weight,
    /// whereas the host SDK makes a surface of the given dimension.
    /// </summary>
    public static NurbsSurface Create(int dimension, bool isRational, int order0, int order1, int controlPointCount0, int controlPointCount1) =>
      new NurbsSurface(order0, order1, controlPointCount0, controlPointCount1, isRational);

    /// <summary>Bilinear surface through four corners (counter-clockwise).</summary>
    public static NurbsSurface CreateFromCorners(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4)
    {
      var ns = new NurbsSurface(2, 2, 2, 2, false);
      ns.m_cvs[0, 0] = new ControlPoint(corner1);
      ns.m_cvs[1, 0] = new ControlPoint(corner2);
      ns.m_cvs[1, 1] = new ControlPoint(corner3);
      ns.m_cvs[0, 1] = new ControlPoint(corner4);
      return ns;
    }

    public int OrderU => m_orderU;
    public int OrderV => m_orderV;
    public bool IsRational => m_rational;
    public NurbsSurfacePointList Points => new NurbsSurfacePointList(this);
    public NurbsSurfaceKnotList KnotsU => new NurbsSurfaceKnotList(this, 0);
    public NurbsSurfaceKnotList KnotsV => new NurbsSurfaceKnotList(this, 1);

    internal double[] Knots(int dir) => dir == 0 ? m_knotsU : m_knotsV;
    internal int Order(int dir) => dir == 0 ? m_orderU : m_orderV;
    internal int CvCount(int dir) => m_cvs.GetLength(dir);

    public override int Degree(int direction) => Order(direction) - 1;

    public override Interval Domain(int direction)
    {
      var k = Knots(direction);
      return k.Length == 0 ? new Interval(0, 0) : new Interval(k[Order(direction) - 2], k[CvCount(direction) - 1]);
    }

    public override int SpanCount(int direction)
    {
      var k = Knots(direction);
      int c = 0;
      for (int i = Degree(direction); i < CvCount(direction); i++)
        if (k[i] > k[i - 1]) c++;
      return c;
    }

    public override double[] GetSpanVector(int direction)
    {
      var k = Knots(direction);
      var d = Domain(direction);
      var list = new List<double> { d.T0 };
      for (int i = Degree(direction); i < CvCount(direction); i++)
        if (k[i] > list[list.Count - 1]) list.Add(k[i]);
      return list.ToArray();
    }

    public override bool IsValid =>
      CvCount(0) >= m_orderU && CvCount(1) >= m_orderV &&
      m_knotsU.Length == CvCount(0) + m_orderU - 2 && m_knotsV.Length == CvCount(1) + m_orderV - 2;

    public override NurbsSurface ToNurbsSurface() => new NurbsSurface(this);
    public override GeometryBase Duplicate() => new NurbsSurface(this);

    /// <summary>Tensor product de Boor evaluation in homogeneous coordinates.</summary>
    public override Point3d PointAt(double u, double v)
    {
      int cu = CvCount(0), cv = CvCount(1);
      if (cu == 0 || cv == 0) return Point3d.Unset;
      var rows = new double[cu][];
      for (int i = 0; i < cu; i++)
      {
        int ii = i;
        rows[i] = NurbsEval.CurveH(m_orderV, cv, m_knotsV, j => NurbsEval.H(m_cvs[ii, j]), v);
      }
      return NurbsEval.FromH(NurbsEval.CurveH(m_orderU, cu, m_knotsU, i => rows[i], u));
    }

    /// <summary>Exact iso curve: the control points of the other direction are evaluated at the
    /// constant parameter.</summary>
    public override Curve IsoCurve(int direction, double constantParameter)
    {
      int cu = CvCount(0), cv = CvCount(1);
      if (direction == 0)
      {
        var nc = new NurbsCurve(3, m_rational, m_orderU, cu);
        for (int i = 0; i < cu; i++)
        {
          int ii = i;
          var h = NurbsEval.CurveH(m_orderV, cv, m_knotsV, j => NurbsEval.H(m_cvs[ii, j]), constantParameter);
          nc.m_cvs[i] = new ControlPoint(NurbsEval.FromH(h), h[3]);
        }
        nc.m_knots = (double[])m_knotsU.Clone();
        return nc;
      }
      else
      {
        var nc = new NurbsCurve(3, m_rational, m_orderV, cv);
        for (int j = 0; j < cv; j++)
        {
          int jj = j;
          var h = NurbsEval.CurveH(m_orderU, cu, m_knotsU, i => NurbsEval.H(m_cvs[i, jj]), constantParameter);
          nc.m_cvs[j] = new ControlPoint(NurbsEval.FromH(h), h[3]);
        }
        nc.m_knots = (double[])m_knotsV.Clone();
        return nc;
      }
    }

    public bool IncreaseDegreeU(int desiredDegree) => IncreaseDegree(0, desiredDegree);
    public bool IncreaseDegreeV(int desiredDegree) => IncreaseDegree(1, desiredDegree);

    /// <summary>Exact degree elevation: Bezier decomposition, elevation of each piece, and the
    /// pieces joined again (interior knots keep full multiplicity).</summary>
    bool IncreaseDegree(int dir, int desiredDegree)
    {
      int p = Degree(dir);
      if (desiredDegree < p) return false;
      if (desiredDegree == p) return true;
      int cu = CvCount(0), cv = CvCount(1);
      int lines = dir == 0 ? cv : cu;
      int count = dir == 0 ? cu : cv;
      double[] newKnots = null;
      var result = new List<double[][]>();
      for (int l = 0; l < lines; l++)
      {
        var pts = new double[count][];
        for (int k = 0; k < count; k++) pts[k] = NurbsEval.H(dir == 0 ? m_cvs[k, l] : m_cvs[l, k]);
        var r = NurbsElevate.Elevate(p, Knots(dir), pts, desiredDegree, out newKnots);
        result.Add(r);
      }
      int newCount = result[0].Length;
      var cvs = dir == 0 ? new ControlPoint[newCount, cv] : new ControlPoint[cu, newCount];
      for (int l = 0; l < lines; l++)
        for (int k = 0; k < newCount; k++)
        {
          var h = result[l][k];
          var c = new ControlPoint(NurbsEval.FromH(h), h[3]);
          if (dir == 0) cvs[k, l] = c; else cvs[l, k] = c;
        }
      m_cvs = cvs;
      if (dir == 0) { m_knotsU = newKnots; m_orderU = desiredDegree + 1; }
      else { m_knotsV = newKnots; m_orderV = desiredDegree + 1; }
      return true;
    }

    internal override IEnumerable<Point3d> BoundingPoints()
    {
      foreach (var c in m_cvs) yield return c.Location;
    }

    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < CvCount(0); i++)
        for (int j = 0; j < CvCount(1); j++)
          m_cvs[i, j].Location = GeometryMath.Xform(m_cvs[i, j].Location, xform);
      return true;
    }
  }

  /// <summary>The control point grid of a NURBS surface.</summary>
  public partial class NurbsSurfacePointList : IEnumerable<ControlPoint>
  {
    readonly NurbsSurface m_srf;
    internal NurbsSurfacePointList(NurbsSurface srf) { m_srf = srf; }

    public int CountU => m_srf.m_cvs.GetLength(0);
    public int CountV => m_srf.m_cvs.GetLength(1);
    public int Count => CountU * CountV;

    public ControlPoint GetControlPoint(int u, int v) => m_srf.m_cvs[u, v];
    public bool SetControlPoint(int u, int v, ControlPoint cp)
    {
      m_srf.m_cvs[u, v] = cp;
      if (Math.Abs(cp.Weight - 1.0) > 1e-15) m_srf.m_rational = true;
      return true;
    }
    public bool GetPoint(int u, int v, out Point3d point) { point = m_srf.m_cvs[u, v].Location; return true; }
    public bool SetPoint(int u, int v, Point3d point) { m_srf.m_cvs[u, v].Location = point; return true; }
    public bool SetPoint(int u, int v, Point3d point, double weight) => SetControlPoint(u, v, new ControlPoint(point, weight));
    public bool SetPoint(int u, int v, double x, double y, double z) => SetPoint(u, v, new Point3d(x, y, z));
    public double GetWeight(int u, int v) => m_srf.m_cvs[u, v].Weight;
    public bool SetWeight(int u, int v, double weight) { var c = m_srf.m_cvs[u, v]; c.Weight = weight; return SetControlPoint(u, v, c); }

    public IEnumerator<ControlPoint> GetEnumerator()
    {
      for (int v = 0; v < CountV; v++)
        for (int u = 0; u < CountU; u++) yield return m_srf.m_cvs[u, v];
    }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>The knots of one direction of a NURBS surface.</summary>
  public partial class NurbsSurfaceKnotList : IEnumerable<double>
  {
    readonly NurbsSurface m_srf;
    readonly int m_dir;
    internal NurbsSurfaceKnotList(NurbsSurface srf, int dir) { m_srf = srf; m_dir = dir; }

    double[] K => m_srf.Knots(m_dir);
    public int Count => K.Length;
    public double this[int index] { get => K[index]; set => K[index] = value; }

    public bool CreateUniformKnots(double knotSpacing)
    {
      NurbsEval.UniformKnots(K, m_srf.Order(m_dir), m_srf.CvCount(m_dir), knotSpacing);
      return true;
    }

    /// <summary>Multiplicity of the knot at the index.</summary>
    public int KnotMultiplicity(int index)
    {
      var k = K;
      int m = 1;
      for (int i = index - 1; i >= 0 && k[i] == k[index]; i--) m++;
      for (int i = index + 1; i < k.Length && k[i] == k[index]; i++) m++;
      return m;
    }

    public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)K).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>Exact degree elevation of a B-spline (homogeneous control points).</summary>
  internal static partial class NurbsElevate
  {
    public static double[][] Elevate(int p, double[] sdkKnots, double[][] pts, int q, out double[] newSdkKnots)
    {
      // Full knot vector.
      var U = new List<double> { sdkKnots[0] };
      U.AddRange(sdkKnots);
      U.Add(sdkKnots[sdkKnots.Length - 1]);
      var P = pts.Select(a => (double[])a.Clone()).ToList();
      // Bezier decomposition: every interior knot gets multiplicity p.
      var distinct = new List<double>();
      for (int i = p + 1; i < P.Count; i++)
        if (U[i] > U[p] && U[i] < U[P.Count] && (distinct.Count == 0 || distinct[distinct.Count - 1] != U[i])) distinct.Add(U[i]);
      foreach (var u in distinct)
      {
        while (U.Count(x => x == u) < p)
        {
          int k = U.FindLastIndex(x => x <= u);
          var NP = new List<double[]>();
          for (int i = 0; i <= P.Count; i++)
          {
            if (i <= k - p) NP.Add(P[i]);
            else if (i >= k + 1) NP.Add(P[i - 1]);
            else
            {
              double den = U[i + p] - U[i];
              double a = den == 0 ? 0 : (u - U[i]) / den;
              NP.Add(Enumerable.Range(0, 4).Select(c => (1 - a) * P[i - 1][c] + a * P[i][c]).ToArray());
            }
          }
          U.Insert(k + 1, u);
          P = NP;
        }
      }
      // Elevate each Bezier piece.
      int pieces = (P.Count - 1) / p;
      var result = new List<double[]>();
      for (int s = 0; s < pieces; s++)
      {
        var seg = P.Skip(s * p).Take(p + 1).Select(a => (double[])a.Clone()).ToList();
        for (int d = p; d < q; d++)
        {
          var e = new List<double[]>();
          for (int j = 0; j <= d + 1; j++)
          {
            double a = (double)j / (d + 1);
            var prev = j > 0 ? seg[j - 1] : seg[0];
            var cur = j <= d ? seg[j] : seg[d];
            e.Add(Enumerable.Range(0, 4).Select(c => a * prev[c] + (1 - a) * cur[c]).ToArray());
          }
          seg = e;
        }
        result.AddRange(s == 0 ? seg : seg.Skip(1));
      }
      // SDK knots: q at each end, q at each interior break.
      var breaks = new List<double> { U[p] };
      breaks.AddRange(distinct);
      breaks.Add(U[pts.Length]);
      var knots = new List<double>();
      for (int b = 0; b < breaks.Count; b++)
        for (int m = 0; m < q; m++) knots.Add(breaks[b]);
      newSdkKnots = knots.ToArray();
      return result.ToArray();
    }
  }

  /// <summary>A rectangle on a plane; the parameters are the plane's x and y.</summary>
  public partial class PlaneSurface : Surface
  {
    internal Plane m_plane;
    internal Interval m_x, m_y;

    public PlaneSurface() : this(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1)) { }

    public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
    {
      m_plane = plane;
      m_x = xExtents;
      m_y = yExtents;
    }

    public override Interval Domain(int direction) => direction == 0 ? m_x : m_y;
    public override int Degree(int direction) => 1;
    public override int SpanCount(int direction) => 1;

    public override Point3d PointAt(double u, double v) => m_plane.Origin + m_plane.XAxis * u + m_plane.YAxis * v;

    public override Vector3d NormalAt(double u, double v) => GeometryMath.Unit(m_plane.ZAxis);

    public override bool TryGetPlane(out Plane plane, double tolerance)
    {
      plane = m_plane;
      return true;
    }

    public override NurbsSurface ToNurbsSurface()
    {
      var ns = NurbsSurface.CreateFromCorners(PointAt(m_x.T0, m_y.T0), PointAt(m_x.T1, m_y.T0), PointAt(m_x.T1, m_y.T1), PointAt(m_x.T0, m_y.T1));
      ns.m_knotsU[0] = m_x.T0; ns.m_knotsU[1] = m_x.T1;
      ns.m_knotsV[0] = m_y.T0; ns.m_knotsV[1] = m_y.T1;
      return ns;
    }

    internal override IEnumerable<Point3d> BoundingPoints() =>
      new[] { PointAt(m_x.T0, m_y.T0), PointAt(m_x.T1, m_y.T0), PointAt(m_x.T1, m_y.T1), PointAt(m_x.T0, m_y.T1) };

    public override bool Transform(Transform xform)
    {
      var o = GeometryMath.Xform(m_plane.Origin, xform);
      var x = GeometryMath.Xform(m_plane.Origin + m_plane.XAxis, xform) - o;
      var y = GeometryMath.Xform(m_plane.Origin + m_plane.YAxis, xform) - o;
      double sx = x.Length, sy = y.Length;
      m_plane = new Plane(o, GeometryMath.Unit(x), GeometryMath.Unit(y));
      m_x = new Interval(m_x.T0 * sx, m_x.T1 * sx);
      m_y = new Interval(m_y.T0 * sy, m_y.T1 * sy);
      return true;
    }
  }

  /// <summary>A clipping plane: a plane surface that clips the views it is shown in.</summary>
  public partial class ClippingPlaneSurface : PlaneSurface
  {
    public ClippingPlaneSurface() { }
    public ClippingPlaneSurface(Plane plane) : base(plane, new Interval(-1, 1), new Interval(-1, 1)) { }

    public override ObjectType ObjectType => ObjectType.ClipPlane;

    public Plane Plane { get => m_plane; set => m_plane = value; }
  }

  /// <summary>A profile curve swept straight along a path vector; u runs along the profile and v
  /// along the path.</summary>
  public partial class Extrusion : Surface
  {
    Curve m_profile;
    Vector3d m_path;
    bool m_capped;

    public Extrusion() { }

    public static Extrusion Create(Curve planarCurve, double height, bool cap)
    {
      if (planarCurve == null) return null;
      var n = planarCurve.TryGetPlane(out var pl) ? pl.ZAxis : Vector3d.ZAxis;
      return new Extrusion { m_profile = planarCurve.DuplicateCurve(), m_path = GeometryMath.Unit(n) * height, m_capped = cap && planarCurve.IsClosed };
    }

    public override ObjectType ObjectType => ObjectType.Extrusion;

    /// <summary>
    /// The profileIndex argument is not read because only one profile is held. In the host SDK,
    /// index 0 is the outer profile and higher indices are the inner profiles.
    /// </summary>
    public Curve Profile3d(int profileIndex, double s) =>
      m_profile == null ? null : MovedProfile(s);

    Curve MovedProfile(double s)
    {
      var c = m_profile.DuplicateCurve();
      c.Transform(Geometry.Transform.Translation(m_path * s));
      return c;
    }

    public bool IsCappedAtBottom => m_capped;
    public bool IsCappedAtTop => m_capped;
    public Line PathLine => m_profile == null ? default(Line) : new Line(m_profile.PointAtStart, m_profile.PointAtStart + m_path);

    public override Interval Domain(int direction) =>
      direction == 0 ? (m_profile?.Domain ?? new Interval(0, 1)) : new Interval(0, m_path.Length);

    public override Point3d PointAt(double u, double v)
    {
      if (m_profile == null) return Point3d.Unset;
      var l = m_path.Length;
      return m_profile.PointAt(u) + (l > 0 ? m_path * (v / l) : Vector3d.Zero);
    }

    /// <summary>Ruled NURBS form: the profile's NURBS form and its copy at the path's end.</summary>
    public override NurbsSurface ToNurbsSurface()
    {
      var nc = m_profile?.ToNurbsCurve();
      if (nc == null) return null;
      var ns = new NurbsSurface(nc.Order, 2, nc.Points.Count, 2, nc.IsRational);
      for (int i = 0; i < nc.Points.Count; i++)
      {
        var c = nc.Points[i];
        ns.m_cvs[i, 0] = c;
        ns.m_cvs[i, 1] = new ControlPoint(c.Location + m_path, c.Weight);
      }
      ns.m_knotsU = (double[])nc.m_knots.Clone();
      ns.m_knotsV = new[] { 0.0, m_path.Length };
      return ns;
    }

    /// <summary>The side surface as a brep; the caps are not added by the stand-in.</summary>
    public Brep ToBrep(bool splitKinkyFaces) => ToBrep();

    public override GeometryBase Duplicate() =>
      new Extrusion { m_profile = m_profile?.DuplicateCurve(), m_path = m_path, m_capped = m_capped };

    public override bool Transform(Transform xform)
    {
      if (m_profile == null) return false;
      var a = m_profile.PointAtStart;
      var b = GeometryMath.Xform(a + m_path, xform);
      m_profile.Transform(xform);
      m_path = b - m_profile.PointAtStart;
      return true;
    }
  }
}

// Stand-in for the host application's SDK: points, point clouds, text dots, hatches and block
// references hold their data; kernel operations return plain results built from their input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  /// <summary>A point object.</summary>
  public partial class Point : GeometryBase
  {
    public Point(Point3d location) { Location = location; }

    public Point3d Location { get; set; }

    public override ObjectType ObjectType => ObjectType.Point;
    internal override IEnumerable<Point3d> BoundingPoints() => new[] { Location };

    public override bool Transform(Transform xform)
    {
      Location = GeometryMath.Xform(Location, xform);
      return true;
    }
  }

  /// <summary>A set of points.</summary>
  public partial class PointCloud : GeometryBase, IEnumerable<Point3d>
  {
    readonly List<Point3d> m_points = new List<Point3d>();

    public PointCloud() { }
    public PointCloud(IEnumerable<Point3d> points) { AddRange(points); }

    public override ObjectType ObjectType => ObjectType.PointSet;

    public int Count => m_points.Count;
    public Point3d this[int index] => m_points[index];
    public void Add(Point3d point) => m_points.Add(point);
    public void AddRange(IEnumerable<Point3d> points) { if (points != null) m_points.AddRange(points); }
    public Point3d[] GetPoints() => m_points.ToArray();

    /// <summary>Index of the point nearest the test point, or -1 when empty.</summary>
    public int ClosestPoint(Point3d testPoint)
    {
      int best = -1;
      double d = double.MaxValue;
      for (int i = 0; i < m_points.Count; i++)
      {
        var di = m_points[i].DistanceTo(testPoint);
        if (di < d) { d = di; best = i; }
      }
      return best;
    }

    /// <summary>Kernel operation (shrink wrap): not computed by the stand-in; the result is the
    /// mesh of the points' bounding box.</summary>
    public Mesh ShrinkWrap(ShrinkWrapParameters parameters) => ShrinkWrap(parameters, CancellationToken.None);

    public Mesh ShrinkWrap(ShrinkWrapParameters parameters, CancellationToken token)
    {
      var box = GetBoundingBox(true);
      return m_points.Count > 0 ? Mesh.CreateFromBox(box, 1, 1, 1) : null;
    }

    public override GeometryBase Duplicate() => new PointCloud(m_points);
    internal override IEnumerable<Point3d> BoundingPoints() => m_points;

    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < m_points.Count; i++) m_points[i] = GeometryMath.Xform(m_points[i], xform);
      return true;
    }

    public IEnumerator<Point3d> GetEnumerator() => m_points.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>A text label at a point, drawn the same size in every view.</summary>
  public partial class TextDot : GeometryBase
  {
    public TextDot(string text, Point3d location)
    {
      Text = text;
      Point = location;
    }

    public string Text { get; set; }
    public Point3d Point { get; set; }
    public string SecondaryText { get; set; }
    public int FontHeight { get; set; } = 14;
    public string FontFace { get; set; } = "Arial";

    public override ObjectType ObjectType => ObjectType.TextDot;
    internal override IEnumerable<Point3d> BoundingPoints() => new[] { Point };

    public override bool Transform(Transform xform)
    {
      Point = GeometryMath.Xform(Point, xform);
      return true;
    }
  }

  /// <summary>A hatch: a pattern filling the region inside boundary curves.</summary>
  public partial class Hatch : GeometryBase
  {
    internal readonly List<Curve> m_outer = new List<Curve>();
    internal readonly List<Curve> m_inner = new List<Curve>();

    public Hatch() { }

    /// <summary>One hatch per closed curve, with the pattern, rotation and scale.</summary>
    public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
    {
      var list = new List<Hatch>();
      foreach (var c in curves ?? Enumerable.Empty<Curve>())
      {
        if (c == null || !c.IsClosed) continue;
        var h = new Hatch { PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale };
        h.m_outer.Add(c.DuplicateCurve());
        list.Add(h);
      }
      return list.ToArray();
    }

    public static Hatch[] Create(Curve curve, int hatchPatternIndex, double rotationRadians, double scale, double tolerance) =>
      Create(new[] { curve }, hatchPatternIndex, rotationRadians, scale, tolerance);

    public int PatternIndex { get; set; }
    public double PatternRotation { get; set; }
    public double PatternScale { get; set; } = 1.0;

    public Curve[] Get3dCurves(bool outer) => (outer ? m_outer : m_inner).Select(c => c.DuplicateCurve()).ToArray();

    public override ObjectType ObjectType => ObjectType.Hatch;

    public override GeometryBase Duplicate()
    {
      var h = new Hatch { PatternIndex = PatternIndex, PatternRotation = PatternRotation, PatternScale = PatternScale };
      h.m_outer.AddRange(m_outer.Select(c => c.DuplicateCurve()));
      h.m_inner.AddRange(m_inner.Select(c => c.DuplicateCurve()));
      return h;
    }

    internal override IEnumerable<Point3d> BoundingPoints() => m_outer.Concat(m_inner).SelectMany(c => c.BoundingPoints());

    public override bool Transform(Transform xform)
    {
      foreach (var c in m_outer.Concat(m_inner)) c.Transform(xform);
      return true;
    }
  }

  /// <summary>A placement of a block definition: the definition's id and a transform.</summary>
  public partial class InstanceReferenceGeometry : GeometryBase
  {
    public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform)
    {
      ParentIdefId = instanceDefinitionId;
      Xform = transform;
    }

    public Guid ParentIdefId { get; }
    public Transform Xform { get; private set; }

    public override ObjectType ObjectType => ObjectType.InstanceReference;

    /// <summary>The placement point (the transformed origin).</summary>
    internal override IEnumerable<Point3d> BoundingPoints() => new[] { GeometryMath.Xform(Point3d.Origin, Xform) };

    public override bool Transform(Transform xform)
    {
      Xform = xform * Xform;
      return true;
    }
  }
}

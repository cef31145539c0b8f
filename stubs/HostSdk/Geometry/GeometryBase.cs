// Stand-in for the host application's SDK: geometry objects hold their data (control points,
// knots, vertices, faces, edges) and evaluate it; kernel operations return plain results built
// from their input.
using System;
using System.Collections.Generic;
using System.Threading;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  /// <summary>Base of the SDK's disposable objects. Each object gets a handle (its "pointer")
  /// that the stand-in's native calls use to find it again.</summary>
  public abstract partial class CommonObject : IDisposable
  {
    static long s_next_handle;
    static readonly Dictionary<IntPtr, WeakReference> s_objects = new Dictionary<IntPtr, WeakReference>();
    IntPtr m_handle;

    /// <summary>The handle that stands for the native pointer of this object.</summary>
    public IntPtr ConstPointer()
    {
      if (m_handle == IntPtr.Zero)
      {
        m_handle = new IntPtr(Interlocked.Increment(ref s_next_handle));
        lock (s_objects) s_objects[m_handle] = new WeakReference(this);
      }
      return m_handle;
    }

    public IntPtr NonConstPointer() => ConstPointer();

    static readonly Dictionary<IntPtr, CommonObject> s_made = new Dictionary<IntPtr, CommonObject>();
    /// <summary>The handle of an object that the native core made: held until its caller takes it.</summary>
    internal IntPtr MadePointer()
    {
      var handle = ConstPointer();
      lock (s_objects) s_made[handle] = this;
      return handle;
    }

    /// <summary>A copy made by MemberwiseClone gets its own handle.</summary>
    internal void ForgetHandle() => m_handle = IntPtr.Zero;

    /// <summary>The object whose handle this is, or null.</summary>
    public static CommonObject FromPointer(IntPtr pointer)
    {
      if (pointer == IntPtr.Zero) return null;
      lock (s_objects)
        return s_made.TryGetValue(pointer, out var made) && s_made.Remove(pointer) ? made : s_objects.TryGetValue(pointer, out var w) ? w.Target as CommonObject : null;
    }

    public virtual bool IsValid => true;
    public bool IsDisposed { get; private set; }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      IsDisposed = true;
    }
  }

  /// <summary>Base of all geometry.</summary>
  public abstract partial class GeometryBase : CommonObject
  {
    public virtual ObjectType ObjectType => ObjectType.None;

    public virtual BoundingBox GetBoundingBox(bool accurate) => GeometryMath.BoxOf(BoundingPoints());

    public BoundingBox GetBoundingBox(Transform xform)
    {
      var pts = new List<Point3d>();
      foreach (var p in BoundingPoints()) pts.Add(GeometryMath.Xform(p, xform));
      return GeometryMath.BoxOf(pts);
    }

    /// <summary>Box aligned with the plane, in plane coordinates.</summary>
    public BoundingBox GetBoundingBox(Plane plane)
    {
      var pts = new List<Point3d>();
      foreach (var p in BoundingPoints()) pts.Add(GeometryMath.ToPlane(plane, p));
      return GeometryMath.BoxOf(pts);
    }

    /// <summary>Box aligned with the plane, in plane coordinates; worldBox is its corner box in
    /// world coordinates.</summary>
    public BoundingBox GetBoundingBox(Plane plane, out Box worldBox)
    {
      var bb = GetBoundingBox(plane);
      worldBox = bb.IsValid
        ? new Box(plane, new Interval(bb.Min.X, bb.Max.X), new Interval(bb.Min.Y, bb.Max.Y), new Interval(bb.Min.Z, bb.Max.Z))
        : default(Box);
      return bb;
    }

    /// <summary>Points whose box is the object's box (control points, vertices, samples).</summary>
    internal virtual IEnumerable<Point3d> BoundingPoints() { yield break; }

    /// <summary>Applies the transform to the object's points.</summary>
    public virtual bool Transform(Transform xform) => true;

    public bool Translate(Vector3d v) => Transform(Geometry.Transform.Translation(v));

    public bool Scale(double s) => Transform(Geometry.Transform.Scale(Point3d.Origin, s));

    public bool Rotate(double angle, Vector3d axis, Point3d center) => Transform(Geometry.Transform.Rotation(angle, axis, center));

    public virtual GeometryBase Duplicate()
    {
      var copy = (GeometryBase)MemberwiseClone();
      copy.ForgetHandle();
      return copy;
    }

    public virtual bool IsDeformable => true;

    public virtual ComponentIndex ComponentIndex() => Geometry.ComponentIndex.Unset;

    /// <summary>The geometry whose handle is the pointer (the stand-in's native objects are its
    /// own managed objects).</summary>
    public static GeometryBase CreateGeometryHelper(IntPtr pGeometry, object parent) => FromPointer(pGeometry) as GeometryBase;
  }

  public enum ComponentIndexType
  {
    InvalidType = 0,
    BrepVertex = 1,
    BrepEdge = 2,
    BrepFace = 3,
    BrepTrim = 4,
    BrepLoop = 5,
    MeshVertex = 11,
    MeshTopologyVertex = 12,
    MeshTopologyEdge = 13,
    MeshFace = 14,
    MeshNgon = 15,
    InstanceDefinitionPart = 21,
    PolycurveSegment = 31,
    PointCloudPoint = 41,
    GroupMember = 51,
    ExtrusionBottomProfile = 61,
    ExtrusionTopProfile = 62,
    ExtrusionWallEdge = 63,
    ExtrusionWallSurface = 64,
    ExtrusionCapSurface = 65,
    ExtrusionPath = 66,
    SubdVertex = 71,
    SubdEdge = 72,
    SubdFace = 73,
    DimLinearPoint = 100,
    DimRadialPoint = 101,
    DimAngularPoint = 102,
    DimOrdinatePoint = 103,
    DimTextPoint = 104,
    NoType = 0xFFFFFFF,
  }

  /// <summary>Identifies a part of a geometry object (a brep edge, a mesh face...).</summary>
  public partial struct ComponentIndex : IEquatable<ComponentIndex>
  {
    public ComponentIndexType ComponentIndexType;
    public int Index;

    public ComponentIndex(ComponentIndexType type, int index)
    {
      ComponentIndexType = type;
      Index = index;
    }

    public static ComponentIndex Unset => new ComponentIndex(ComponentIndexType.InvalidType, -1);

    public bool IsUnset() => ComponentIndexType == ComponentIndexType.InvalidType && Index == -1;

    public bool Equals(ComponentIndex other) => ComponentIndexType == other.ComponentIndexType && Index == other.Index;
    public override bool Equals(object obj) => obj is ComponentIndex c && Equals(c);
    public override int GetHashCode() => ((int)ComponentIndexType * 397) ^ Index;
    public static bool operator ==(ComponentIndex a, ComponentIndex b) => a.Equals(b);
    public static bool operator !=(ComponentIndex a, ComponentIndex b) => !a.Equals(b);
    public override string ToString() => $"{ComponentIndexType}[{Index}]";
  }

  /// <summary>Small helpers the stand-in geometry shares.</summary>
  internal static partial class GeometryMath
  {
    public const double Unset = -1.23432101234321e+308;

    public static BoundingBox BoxOf(IEnumerable<Point3d> points)
    {
      bool any = false;
      double x0 = 0, y0 = 0, z0 = 0, x1 = 0, y1 = 0, z1 = 0;
      foreach (var p in points)
      {
        if (!any) { x0 = x1 = p.X; y0 = y1 = p.Y; z0 = z1 = p.Z; any = true; continue; }
        x0 = Math.Min(x0, p.X); y0 = Math.Min(y0, p.Y); z0 = Math.Min(z0, p.Z);
        x1 = Math.Max(x1, p.X); y1 = Math.Max(y1, p.Y); z1 = Math.Max(z1, p.Z);
      }
      return any ? new BoundingBox(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) : BoundingBox.Empty;
    }

    public static Point3d Xform(Point3d p, Transform xform)
    {
      p.Transform(xform);
      return p;
    }

    public static Vector3d Xform(Vector3d v, Transform xform)
    {
      v.Transform(xform);
      return v;
    }

    public static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

    public static Vector3d Cross(Vector3d a, Vector3d b) =>
      new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

    public static Vector3d Unit(Vector3d v)
    {
      var l = Math.Sqrt(Dot(v, v));
      return l > 0 ? new Vector3d(v.X / l, v.Y / l, v.Z / l) : v;
    }

    public static Point3d Lerp(Point3d a, Point3d b, double t) =>
      new Point3d(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);

    /// <summary>Coordinates of the point in the plane's frame.</summary>
    public static Point3d ToPlane(Plane plane, Point3d p)
    {
      var d = p - plane.Origin;
      return new Point3d(Dot(d, plane.XAxis), Dot(d, plane.YAxis), Dot(d, plane.ZAxis));
    }

    /// <summary>Plane through the points when they lie in one (within tolerance).</summary>
    public static bool TryGetPlane(IList<Point3d> pts, double tolerance, out Plane plane)
    {
      plane = Plane.WorldXY;
      if (pts.Count < 2) return false;
      var origin = pts[0];
      Vector3d x = Vector3d.Zero;
      foreach (var p in pts)
        if ((p - origin).Length > 1e-12) { x = p - origin; break; }
      if (x.Length <= 1e-12) return false;
      x = Unit(x);
      Vector3d n = Vector3d.Zero;
      double best = 0;
      foreach (var p in pts)
      {
        var c = Cross(x, p - origin);
        if (c.Length > best) { best = c.Length; n = c; }
      }
      if (best <= 1e-12)
      {
        // A line: any plane through it.
        var helper = Math.Abs(x.Z) < 0.9 ? new Vector3d(0, 0, 1) : new Vector3d(1, 0, 0);
        n = Cross(x, helper);
      }
      n = Unit(n);
      foreach (var p in pts)
        if (Math.Abs(Dot(p - origin, n)) > tolerance) return false;
      plane = new Plane(origin, x, Cross(n, x));
      return true;
    }
  }
}

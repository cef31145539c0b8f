// Stand-in for the host application's SDK: the native refit calls of the host's core, kept as
// plain managed members. The fits are kernel operations that the stand-in does not compute: they
// return copies of their input; the deviation between curves is measured for real.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime.InteropWrappers;

public static partial class UnsafeNativeMethods
{
  static readonly List<object> s_returned = new List<object>();

  static IntPtr Return(GeometryBase g)
  {
    if (g == null) return IntPtr.Zero;
    lock (s_returned) { if (s_returned.Count > 64) s_returned.RemoveAt(0); s_returned.Add(g); }
    return g.ConstPointer();
  }

  static T Get<T>(IntPtr p) where T : class => CommonObject.FromPointer(p) as T;

  static Surface SurfaceOf(GeometryBase g) => g is BrepFace f ? f.UnderlyingSurface() : g as Surface;

  /// <summary>Checks that the curve runs across the surface and tells its direction: along V
  /// (transposed) when its parameters change more in V than in U.</summary>
  public static bool RHC_RhIsRefitTrimValid(IntPtr pConstFace, IntPtr pConstCurve, Vector3d projDir, double tolerance, bool bMeetCurve, Point3d fitFrom, IntPtr pReserved1, IntPtr pReserved2, ref bool isTransposed, ref bool isFlipped)
  {
    var srf = SurfaceOf(Get<GeometryBase>(pConstFace));
    var crv = Get<Curve>(pConstCurve);
    if (srf == null || crv == null) return false;
    if (!srf.ClosestPoint(crv.PointAtStart, out var u0, out var v0) || !srf.ClosestPoint(crv.PointAtEnd, out var u1, out var v1)) return false;
    isTransposed = Math.Abs(v1 - v0) > Math.Abs(u1 - u0);
    isFlipped = isTransposed ? v1 < v0 : u1 < u0;
    return true;
  }

  /// <summary>Kernel operation (fit a surface to a trim edge): the fit is the face's surface in
  /// NURBS form, its trim the edge curve.</summary>
  public static int RHC_RhFitTrimSurface2(IntPtr pConstSurface, IntPtr pConstEdge, IntPtr pKnots, double tolerance, bool bBezier, IntPtr pFit, IntPtr pTrims, ref double fit, ref IntPtr pLine1, ref IntPtr pLine2)
  {
    var srf = SurfaceOf(Get<GeometryBase>(pConstSurface));
    var edge = Get<Curve>(pConstEdge);
    if (srf == null || edge == null) return 0;
    SimpleArraySurfacePointer.Find(pFit)?.Add(srf.ToNurbsSurface() ?? (Surface)srf.Duplicate());
    SimpleArrayCurvePointer.Find(pTrims)?.Add(edge.DuplicateCurve());
    fit = 0;
    pLine1 = Return(edge.DuplicateCurve());
    pLine2 = Return(edge.DuplicateCurve());
    return 1;
  }

  /// <summary>Kernel operation (split and refit a surface along a curve): both sides are copies of
  /// the surface, the trim is the curve.</summary>
  public static int RHC_RhinoSplitRefitSurface(IntPtr pConstSurface, IntPtr pConstCurve, Vector3d projDir, bool bMeetCurve, IntPtr pKnots, double tolerance, bool bBezier, IntPtr pFitLower, IntPtr pFitUpper, IntPtr pTrims, ref IntPtr pLine1, ref IntPtr pLine2, ref double fit)
  {
    var srf = SurfaceOf(Get<GeometryBase>(pConstSurface));
    var crv = Get<Curve>(pConstCurve);
    if (srf == null || crv == null) return 0;
    SimpleArraySurfacePointer.Find(pFitLower)?.Add(srf.ToNurbsSurface() ?? (Surface)srf.Duplicate());
    SimpleArraySurfacePointer.Find(pFitUpper)?.Add(srf.ToNurbsSurface() ?? (Surface)srf.Duplicate());
    SimpleArrayCurvePointer.Find(pTrims)?.Add(crv.DuplicateCurve());
    fit = 0;
    pLine1 = Return(crv.DuplicateCurve());
    pLine2 = Return(crv.DuplicateCurve());
    return 2;
  }

  /// <summary>Kernel operation (fit a curve to a surface): the fit is a copy of the curve.</summary>
  public static int RHC_RhFitCurveToSurface2(IntPtr pConstSurface, IntPtr pConstCurve, Vector3d projDir, IntPtr pKnots, double tolerance, bool bBezier, IntPtr pTrims, ref double fit, ref IntPtr pLine1, ref IntPtr pLine2)
  {
    var srf = SurfaceOf(Get<GeometryBase>(pConstSurface));
    var crv = Get<Curve>(pConstCurve);
    if (srf == null || crv == null) return 0;
    SimpleArrayCurvePointer.Find(pTrims)?.Add(crv.DuplicateCurve());
    fit = 0;
    pLine1 = Return(crv.DuplicateCurve());
    pLine2 = Return(crv.DuplicateCurve());
    return 1;
  }

  /// <summary>The largest distance from points of the second curve to the first, as a line.</summary>
  public static bool RHC_RhinoRefitCrvCalculateMaxDeviation(IntPtr pConstCurveA, IntPtr pConstCurveB, double tolerance, ref Line line)
  {
    var a = Get<Curve>(pConstCurveA);
    var b = Get<Curve>(pConstCurveB);
    if (a == null || b == null) return false;
    line = new Line(b.PointAtStart, b.PointAtStart);
    var d = b.Domain;
    for (var i = 0; i <= 32; i++)
    {
      var p = b.PointAt(d.ParameterAt(i / 32.0));
      if (!a.ClosestPoint(p, out var t)) continue;
      var q = a.PointAt(t);
      if (q.DistanceTo(p) > line.Length) line = new Line(q, p);
    }
    return true;
  }

  public static bool ON_Curve_GetNormalizedArcLengthPoint(IntPtr pConstCurve, double s, ref double t, double fractionalTolerance, Interval subdomain, bool bSubDomain)
  {
    var c = Get<Curve>(pConstCurve);
    if (c == null) return false;
    t = c.Domain.ParameterAt(s);
    return true;
  }

  /// <summary>Universal construction plane mode: every view of the document gets the plane.</summary>
  public static void CRhUPlaneHelper_SetViewportPlanes(uint docSerialNumber, ref Plane plane, ref Plane previousPlane, bool setActive, bool redraw)
  {
    var doc = RhinoDoc.FromRuntimeSerialNumber(docSerialNumber);
    if (doc == null) return;
    foreach (var view in doc.Views) view.ActiveViewport.SetConstructionPlane(plane);
  }
}

namespace Rhino.Runtime
{
  public static partial class Interop
  {
    public static IntPtr NativeGeometryConstPointer(GeometryBase geometry) => geometry?.ConstPointer() ?? IntPtr.Zero;
    public static object CreateFromNativePointer(IntPtr pGeometry) => CommonObject.FromPointer(pGeometry);
  }
}

namespace Rhino.Runtime.InteropWrappers
{
  /// <summary>An array that native code fills through a pointer: the pointer is a handle to it.</summary>
  public abstract partial class SimpleArrayBase<T> : IDisposable
  {
    protected readonly List<T> m_items = new List<T>();
    GCHandle m_handle;
    public IntPtr ConstPointer() { if (!m_handle.IsAllocated) m_handle = GCHandle.Alloc(this); return GCHandle.ToIntPtr(m_handle); }
    public IntPtr NonConstPointer() => ConstPointer();
    internal void Add(T item) => m_items.Add(item);
    internal static S Find<S>(IntPtr p) where S : SimpleArrayBase<T> => p == IntPtr.Zero ? null : GCHandle.FromIntPtr(p).Target as S;
    public void Dispose() { if (m_handle.IsAllocated) m_handle.Free(); }
  }

  public partial class SimpleArrayDouble : SimpleArrayBase<double>
  {
    public SimpleArrayDouble() { }
    public SimpleArrayDouble(IEnumerable<double> items) { m_items.AddRange(items); }
    public double[] ToArray() => m_items.ToArray();
  }

  public partial class SimpleArraySurfacePointer : SimpleArrayBase<Surface>
  {
    internal static SimpleArraySurfacePointer Find(IntPtr p) => Find<SimpleArraySurfacePointer>(p);
    public Surface[] ToNonConstArray() => m_items.ToArray();
  }

  public partial class SimpleArrayCurvePointer : SimpleArrayBase<Curve>
  {
    internal static SimpleArrayCurvePointer Find(IntPtr p) => Find<SimpleArrayCurvePointer>(p);
    public Curve[] ToNonConstArray() => m_items.ToArray();
  }
}

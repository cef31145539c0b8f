// Stand-in for the host application's SDK: the native core's edge filleter, history and object
// calls used by the edit commands, as plain managed members, and the arrays they fill.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime.InteropWrappers;

namespace Rhino.Runtime.InteropWrappers
{
  /// <summary>A list that native code fills; its pointer is a handle to it.</summary>
  public abstract partial class HandleList<T> : IDisposable
  {
    GCHandle m_handle;
    internal readonly List<T> Items = new List<T>();
    public IntPtr NonConstPointer() { if (!m_handle.IsAllocated) m_handle = GCHandle.Alloc(this); return GCHandle.ToIntPtr(m_handle); }
    internal static HandleList<T> From(IntPtr ptr) => ptr == IntPtr.Zero ? null : GCHandle.FromIntPtr(ptr).Target as HandleList<T>;
    public void Dispose() { if (m_handle.IsAllocated) m_handle.Free(); }
  }
  public partial class SimpleArrayInt : HandleList<int> { public int[] ToArray() => Items.ToArray(); }
  public partial class SimpleArrayBrepPointer : HandleList<Brep> { public Brep[] ToNonConstArray() => Items.ToArray(); }
}

public static partial class UnsafeNativeMethods
{
  public enum EdgeFilletRailTypeConsts { FilletRailTypeNone = 0, Fillet = 1, Chamfer = 2 }
  public enum EdgeFilletBlendTypeConsts { BlendTypeNone = 0, Rolling = 1, Distance = 2, Blend = 3 }
  public enum EdgeFilletErrorTypeConsts { NoError = 0, NoEdges = 1, FilletFailed = 2 }

  /// <summary>The core's edge filleter: the edges, radii and setbacks added to it, and its results.</summary>
  sealed class Filleter
  {
    public Brep Brep;
    public readonly Dictionary<int, (EdgeFilletRailTypeConsts rail, EdgeFilletBlendTypeConsts blend, double r0, double r1)> Edges = new Dictionary<int, (EdgeFilletRailTypeConsts, EdgeFilletBlendTypeConsts, double, double)>();
    public readonly Dictionary<int, List<(double t, double r)>> Interior = new Dictionary<int, List<(double, double)>>();
    public readonly Dictionary<int, double> Setbacks = new Dictionary<int, double>();
    public Brep[] Results = new Brep[0];
    public readonly List<int> Errors = new List<int>();
  }
  static Filleter F(IntPtr p) => (Filleter)GCHandle.FromIntPtr(p).Target;
  static bool SetEdge(IntPtr p, int e, Func<(EdgeFilletRailTypeConsts rail, EdgeFilletBlendTypeConsts blend, double r0, double r1), (EdgeFilletRailTypeConsts, EdgeFilletBlendTypeConsts, double, double)> change)
  {
    var f = F(p);
    if (!f.Edges.TryGetValue(e, out var v)) return false;
    f.Edges[e] = change(v);
    return true;
  }

  public static IntPtr CRhEdgeFilleter_New(IntPtr constBrep) => CommonObject.FromPointer(constBrep) is Brep b ? GCHandle.ToIntPtr(GCHandle.Alloc(new Filleter { Brep = b })) : IntPtr.Zero;
  public static void CRhEdgeFilleter_Delete(IntPtr p) => GCHandle.FromIntPtr(p).Free();
  public static bool CRhEdgeFilleter_AddEdge(IntPtr p, int edge, EdgeFilletRailTypeConsts rail, EdgeFilletBlendTypeConsts blend, double r0, double r1)
  {
    var f = F(p);
    if (edge < 0 || edge >= f.Brep.Edges.Count || r0 <= 0 || r1 <= 0) return false;
    f.Edges[edge] = (rail, blend, r0, r1);
    return true;
  }
  public static bool CRhEdgeFilleter_AddEdge2(IntPtr p, int edge, EdgeFilletRailTypeConsts rail, EdgeFilletBlendTypeConsts blend, double r) => CRhEdgeFilleter_AddEdge(p, edge, rail, blend, r, r);
  public static bool CRhEdgeFilleter_RemoveEdge(IntPtr p, int edge) => F(p).Edges.Remove(edge);
  public static bool CRhEdgeFilleter_AddInteriorRadiusPoint(IntPtr p, int edge, double t, double r)
  {
    var f = F(p);
    if (!f.Edges.ContainsKey(edge) || r <= 0) return false;
    if (!f.Interior.TryGetValue(edge, out var list)) f.Interior[edge] = list = new List<(double, double)>();
    list.Add((t, r));
    return true;
  }
  public static bool CRhEdgeFilleter_RemoveInteriorRadiusPoint(IntPtr p, int edge, int rid) { var f = F(p); if (!f.Interior.TryGetValue(edge, out var l) || rid < 0 || rid >= l.Count) return false; l.RemoveAt(rid); return true; }
  public static bool CRhEdgeFilleter_ChangeRadius(IntPtr p, int edge, int rid, double r) { var f = F(p); if (r <= 0 || !f.Interior.TryGetValue(edge, out var l) || rid < 0 || rid >= l.Count) return false; l[rid] = (l[rid].t, r); return true; }
  public static bool CRhEdgeFilleter_ChangeStartRadius(IntPtr p, int edge, double r) => r > 0 && SetEdge(p, edge, v => (v.rail, v.blend, r, v.r1));
  public static bool CRhEdgeFilleter_ChangeEndRadius(IntPtr p, int edge, double r) => r > 0 && SetEdge(p, edge, v => (v.rail, v.blend, v.r0, r));
  public static bool CRhEdgeFilleter_AddSetback(IntPtr p, int vertex, double d) { if (d <= 0) return false; F(p).Setbacks[vertex] = d; return true; }
  public static void CRhEdgeFilleter_RemoveSetback(IntPtr p, int vertex) => F(p).Setbacks.Remove(vertex);
  public static bool CRhEdgeFilleter_IsSetback(IntPtr p, int vertex, ref double d) { var ok = F(p).Setbacks.TryGetValue(vertex, out var v); if (ok) d = v; return ok; }
  static bool EndSetback(IntPtr p, int edge, bool start, ref double d)
  {
    var f = F(p);
    var e = f.Brep.Edges[edge];
    var at = e == null ? Point3d.Unset : start ? e.PointAtStart : e.PointAtEnd;
    // The end vertex is found by comparing positions within 1e-9, not through the edge's topology,
    // so in this stub a coincident vertex that the edge does not use can match.
    var vertex = f.Brep.Vertices.FirstOrDefault(v => v.Location.DistanceTo(at) < 1e-9);
    return vertex != null && CRhEdgeFilleter_IsSetback(p, vertex.VertexIndex, ref d);
  }
  public static bool CRhEdgeFilleter_EdgeStartIsSetback(IntPtr p, int edge, ref double d) => EndSetback(p, edge, true, ref d);
  public static bool CRhEdgeFilleter_EdgeEndIsSetback(IntPtr p, int edge, ref double d) => EndSetback(p, edge, false, ref d);
  public static bool CRhEdgeFilleter_SetEdgeRailType(IntPtr p, int edge, EdgeFilletRailTypeConsts rail) => rail == EdgeFilletRailTypeConsts.FilletRailTypeNone ? F(p).Edges.Remove(edge) : SetEdge(p, edge, v => (rail, v.blend, v.r0, v.r1));
  public static bool CRhEdgeFilleter_SetEdgeBlendType(IntPtr p, int edge, EdgeFilletBlendTypeConsts blend) => SetEdge(p, edge, v => (v.rail, blend, v.r0, v.r1));
  public static void CRhEdgeFilleter_ChangeRailTypeAll(IntPtr p, EdgeFilletRailTypeConsts rail) { foreach (var e in F(p).Edges.Keys.ToList()) CRhEdgeFilleter_SetEdgeRailType(p, e, rail); }
  public static void CRhEdgeFilleter_ChangeBlendTypeAll(IntPtr p, EdgeFilletBlendTypeConsts blend) { foreach (var e in F(p).Edges.Keys.ToList()) CRhEdgeFilleter_SetEdgeBlendType(p, e, blend); }
  public static EdgeFilletRailTypeConsts CRhEdgeFilleter_RailType(IntPtr p, int edge) => F(p).Edges.TryGetValue(edge, out var v) ? v.rail : EdgeFilletRailTypeConsts.FilletRailTypeNone;
  public static EdgeFilletBlendTypeConsts CRhEdgeFilleter_BlendType(IntPtr p, int edge) => F(p).Edges.TryGetValue(edge, out var v) ? v.blend : EdgeFilletBlendTypeConsts.BlendTypeNone;
  /// <summary>Fillets through the kernel's fillet (a plain result built from the input brep).</summary>
  public static bool CRhEdgeFilleter_Fillet(IntPtr p, double tolerance)
  {
    var f = F(p);
    f.Errors.Clear();
    if (f.Edges.Count == 0) { f.Errors.Add((int)EdgeFilletErrorTypeConsts.NoEdges); return false; }
    var ids = f.Edges.Keys.ToList();
    var blend = f.Edges.Values.First().rail == EdgeFilletRailTypeConsts.Chamfer ? BlendType.Chamfer : BlendType.Fillet;
    // Every edge gets RollingBall rails, and one blend picked from the first edge's rail type,
    // while interior radius points and setbacks are left out, so this stub ignores per-edge rail
    // and blend choices and variable radii, unlike the host's filleter, which builds each edge's
    // fillet from its own settings.
    f.Results = Brep.CreateFilletEdges(f.Brep, ids, ids.Select(e => f.Edges[e].r0), ids.Select(e => f.Edges[e].r1), blend, RailType.RollingBall, tolerance) ?? new Brep[0];
    if (f.Results.Length == 0) f.Errors.Add((int)EdgeFilletErrorTypeConsts.FilletFailed);
    return f.Results.Length > 0;
  }
  public static void CRhEdgeFilleter_GetErrorList(IntPtr p, IntPtr list) => HandleList<int>.From(list)?.Items.AddRange(F(p).Errors);
  public static void CRhEdgeFilleter_GetResults(IntPtr p, IntPtr list) => HandleList<Brep>.From(list)?.Items.AddRange(F(p).Results);
  public static bool CRhEdgeFilleter_IsFillet(IntPtr p, int edge) => F(p).Results.Length > 0 && F(p).Edges.ContainsKey(edge);
  public static bool CRhEdgeFilleter_IsFillet2(IntPtr p, int edge, ref int rail, ref int blend, IntPtr radii)
  {
    var f = F(p);
    if (!f.Edges.TryGetValue(edge, out var v)) return false;
    rail = (int)v.rail;
    blend = (int)v.blend;
    var e = f.Brep.Edges[edge];
    var list = (List<(double t, double r, bool visible)>)GCHandle.FromIntPtr(radii).Target;
    list.Add((e.Domain.T0, v.r0, true));
    if (f.Interior.TryGetValue(edge, out var inner)) list.AddRange(inner.Select(i => (i.t, i.r, true)));
    list.Add((e.Domain.T1, v.r1, true));
    return CRhEdgeFilleter_IsFillet(p, edge);
  }
  public static IntPtr CRhEdgeFilleter_NewRadiusPointArray() => GCHandle.ToIntPtr(GCHandle.Alloc(new List<(double t, double r, bool visible)>()));
  public static void CRhEdgeFilleter_DeleteRadiusPointArray(IntPtr p) => GCHandle.FromIntPtr(p).Free();
  public static int CRhEdgeFilleter_RadiusPointArrayCount(IntPtr p) => ((List<(double t, double r, bool visible)>)GCHandle.FromIntPtr(p).Target).Count;
  public static void CRhEdgeFilleter_ReadiusPointAt(IntPtr p, int i, ref double t, ref double r, ref bool visible)
  {
    var point = ((List<(double t, double r, bool visible)>)GCHandle.FromIntPtr(p).Target)[i];
    t = point.t; r = point.r; visible = point.visible;
  }

  /// <summary>Gives the object the history record, so that changing the record's inputs replays it.</summary>
  public static void CRhinoObject_SetHistory(IntPtr pObject, IntPtr pHistory)
  {
    if (HistoryRecord.Records.TryGetValue(pHistory, out var record))
      HostSdk.HistoryManager.Attach(RhinoObject.FromPointer(pObject), record);
  }
  /// <summary>An input object goes away: the history records that used it are broken.</summary>
  public static void RhinoHistoryManager_DeleteObjectHelper(uint docSerialNumber, IntPtr pObject)
  {
    var obj = RhinoObject.FromPointer(pObject);
    if (obj != null) HostSdk.HistoryManager.Detach(obj);
  }
}

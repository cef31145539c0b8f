// Stand-in for the host application's SDK: transform commands, history records and their replay,
// user data, object references to edges and faces, clipping plane objects and named views.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Commands
{
  public abstract partial class Command
  {
    /// <summary>Called by the history manager when an input of an object made by this command changed.</summary>
    protected virtual bool ReplayHistory(ReplayHistoryData replayData) => false;
    internal bool CallReplayHistory(ReplayHistoryData replayData) => ReplayHistory(replayData);
  }

  /// <summary>A command that moves, copies or reshapes objects by a transform.</summary>
  public abstract partial class TransformCommand : Command
  {
    /// <summary>Transforms the objects in place or as copies; the copies keep the attributes.</summary>
    public void TransformObjects(TransformObjectList list, Transform xform, bool copy, bool autoHistory)
    {
      foreach (var obj in list.Objects)
        obj.Document?.Objects.Transform(obj.Id, xform, !copy);
    }
  }

  public partial class TransformObjectList
  {
    internal readonly List<RhinoObject> Objects = new List<RhinoObject>();
    public void Add(RhinoObject rhinoObject) { if (rhinoObject != null && !Objects.Contains(rhinoObject)) Objects.Add(rhinoObject); }
    public int Count => Objects.Count;
  }

  /// <summary>The inputs a history record kept, and the results that replay updates.</summary>
  public partial class ReplayHistoryData
  {
    readonly HistoryRecord m_record;
    readonly List<ReplayHistoryResult> m_results;
    internal ReplayHistoryData(RhinoDoc doc, HistoryRecord record, IEnumerable<RhinoObject> results)
    {
      Document = doc;
      m_record = record;
      m_results = results.Select(o => new ReplayHistoryResult(this, o)).ToList();
    }
    public RhinoDoc Document { get; }
    public int HistoryVersion => m_record.RecordVersion;
    internal HistoryRecord Record => m_record;
    public ReplayHistoryResult[] Results => m_results.ToArray();
    public void UpdateResultArray(ReplayHistoryResult[] results) { m_results.Clear(); m_results.AddRange(results); }
    public ReplayHistoryResult AppendHistoryResult() { var r = new ReplayHistoryResult(this, null); m_results.Add(r); return r; }
    public ObjRef GetRhinoObjRef(int id) => m_record.Get(id) is ObjRef r && Document.Objects.FindId(r.ObjectId) is RhinoObject o ? new ObjRef(o, r.m_ci) { m_pick = r.m_pick } : null;
    bool TryGet<T>(int id, out T value) { var ok = m_record.Get(id) is T t; value = ok ? (T)m_record.Get(id) : default; return ok; }
    public bool TryGetBool(int id, out bool value) => TryGet(id, out value);
    public bool TryGetInt(int id, out int value) => TryGet(id, out value);
    public bool TryGetDouble(int id, out double value) => TryGet(id, out value);
    public bool TryGetGuids(int id, out Guid[] values) => TryGet(id, out values);
  }

  public partial class ReplayHistoryResult
  {
    readonly ReplayHistoryData m_data;
    internal ReplayHistoryResult(ReplayHistoryData data, RhinoObject existing) { m_data = data; ExistingObject = existing; }
    public RhinoObject ExistingObject { get; private set; }
    /// <summary>Puts the replayed brep in place of the result object (or adds it); null deletes the result.</summary>
    public bool UpdateToBrep(Brep brep, ObjectAttributes attributes)
    {
      var doc = m_data.Document;
      if (brep == null)
      {
        if (ExistingObject != null) doc.Objects.Delete(ExistingObject, true);
        ExistingObject = null;
        return true;
      }
      if (ExistingObject != null)
        return doc.Objects.Replace(ExistingObject.Id, brep);
      ExistingObject = doc.Objects.FindId(doc.Objects.AddBrep(brep, attributes));
      HostSdk.HistoryManager.Attach(ExistingObject, m_data.Record);
      return ExistingObject != null;
    }
  }
}

namespace Rhino.DocObjects
{
  public partial class HistoryRecord
  {
    static int g_next = 1;
    internal static readonly Dictionary<IntPtr, HistoryRecord> Records = new Dictionary<IntPtr, HistoryRecord>();
    readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    IntPtr m_handle;
    /// <summary>
    /// The handle here is a counter handed out on first read and kept in Records, not a native
    /// pointer as in Rhino.
    /// </summary>
    public IntPtr Handle { get { if (m_handle == IntPtr.Zero) { m_handle = new IntPtr(g_next++); Records[m_handle] = this; } return m_handle; } }
    internal object Get(int id) => m_values.TryGetValue(id, out var v) ? v : null;
    internal IEnumerable<Guid> InputIds => m_values.Values.OfType<ObjRef>().Select(r => r.ObjectId);
    public void SetHistoryVersion(int version) => m_version = version;
    int? m_version;
    internal int RecordVersion => m_version ?? Version;
    public bool SetObjRef(int id, ObjRef value) { if (value == null) return false; m_values[id] = new ObjRef(value.Object(), value.m_ci) { m_pick = value.m_pick }; return true; }
    public bool SetBool(int id, bool value) { m_values[id] = value; return true; }
    public bool SetInt(int id, int value) { m_values[id] = value; return true; }
    public bool SetDouble(int id, double value) { m_values[id] = value; return true; }
    public bool SetGuids(int id, IEnumerable<Guid> values) { m_values[id] = values.ToArray(); return true; }
  }

  public enum SelectionMethod { Other = 0, MousePick = 1, WindowBox = 2, CrossingBox = 3 }

  public partial class ObjRef
  {
    internal ObjRef(RhinoObject rhinoObject, ComponentIndex ci) : this(rhinoObject) { m_ci = ci; }
    public uint RuntimeSerialNumber => Object()?.RuntimeSerialNumber ?? 0;
    /// <summary>
    /// Always Other in this stub, unlike Rhino, which reports whether the object was picked by
    /// mouse or by a window or crossing box.
    /// </summary>
    public SelectionMethod SelectionMethod() => Rhino.DocObjects.SelectionMethod.Other;
    public ComponentIndex GeometryComponentIndex => m_ci;
    public BrepEdge Edge() => m_ci.ComponentIndexType == ComponentIndexType.BrepEdge ? (Object()?.Geometry as Brep)?.Edges[m_ci.Index] : null;
    /// <summary>The face and the parameters of the pick point on it (the face's middle when not picked).</summary>
    public Surface SurfaceParameter(out double u, out double v)
    {
      u = v = double.NaN;
      var face = Face();
      if (face == null) return null;
      if (m_pick == Point3d.Unset || !face.ClosestPoint(m_pick, out u, out v)) { u = face.Domain(0).Mid; v = face.Domain(1).Mid; }
      return face;
    }
    public Curve CurveParameter(out double t)
    {
      t = double.NaN;
      var curve = Curve();
      if (curve == null) return null;
      if (m_pick == Point3d.Unset || !curve.ClosestPoint(m_pick, out t)) t = curve.Domain.Mid;
      return curve;
    }
  }

  public partial class RhinoObject
  {
    public static uint NextRuntimeSerialNumber => g_next_serial;
    public int Select() => Select(true);
    /// <summary>
    /// Both pointers are the runtime serial number cast to IntPtr here, not the native object
    /// pointer that Rhino gives, so they only work with FromPointer.
    /// </summary>
    public IntPtr ConstPointer() => new IntPtr(RuntimeSerialNumber);
    public IntPtr NonConstPointer_I_KnowWhatImDoing() => ConstPointer();
    internal static RhinoObject FromPointer(IntPtr ptr) => RhinoDoc.OpenDocuments().Select(d => d.Objects.Find((uint)ptr.ToInt64())).FirstOrDefault(o => o != null);
  }

  public partial class ClippingPlaneObject : RhinoObject
  {
    public ClippingPlaneSurface ClippingPlaneGeometry => Geometry as ClippingPlaneSurface;
  }

  public partial class ViewInfo
  {
    public ViewInfo(Rhino.Display.RhinoViewport viewport) { Name = viewport.Name; Viewport = new ViewportInfo(viewport); SectionBehavior = viewport.SectionBehavior; }
    public string Name { get; set; }
    public ViewportInfo Viewport { get; }
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class ObjectTable
  {
    public T[] GetObjectsByType<T>(ObjectEnumeratorSettings filter) where T : RhinoObject => this.OfType<T>().Where(filter.Accepts).ToArray();
  }

  /// <summary>The document's named views.</summary>
  public partial class NamedViewTable : IEnumerable<ViewInfo>
  {
    readonly List<ViewInfo> m_views = new List<ViewInfo>();
    public int Count => m_views.Count;
    public ViewInfo this[int index] => m_views[index];
    public int Add(ViewInfo view) { m_views.Add(view); return m_views.Count - 1; }
    public IEnumerator<ViewInfo> GetEnumerator() => m_views.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Rhino
{
  public partial class RhinoDoc
  {
    DocObjects.Tables.NamedViewTable m_named_views;
    public DocObjects.Tables.NamedViewTable NamedViews => m_named_views ??= new DocObjects.Tables.NamedViewTable();
    public int DistanceDisplayPrecision { get; set; } = 3;
  }
}

namespace HostSdk
{
  /// <summary>
  /// The host's history manager: keeps which objects a history record made, and when one of the
  /// record's input objects is replaced, replays the record's command to update those objects.
  /// </summary>
  static partial class HistoryManager
  {
    static readonly Dictionary<Guid, HistoryRecord> g_results = new Dictionary<Guid, HistoryRecord>();
    static bool g_hooked, g_replaying;

    internal static void Attach(RhinoObject obj, HistoryRecord record)
    {
      if (obj == null || record == null) return;
      g_results[obj.Id] = record;
      if (g_hooked) return;
      g_hooked = true;
      Rhino.RhinoDoc.ReplaceRhinoObject += (s, e) => Replay(e.NewRhinoObject);
      Rhino.RhinoDoc.DeleteRhinoObject += (s, e) => g_results.Remove(e.ObjectId);
    }

    internal static void Detach(RhinoObject input)
    {
      foreach (var id in g_results.Where(kv => kv.Value.InputIds.Contains(input.Id)).Select(kv => kv.Key).ToList())
        g_results.Remove(id);
    }

    static void Replay(RhinoObject input)
    {
      if (g_replaying || input?.Document == null) return;
      var doc = input.Document;
      var records = g_results.Values.Distinct().Where(r => r.InputIds.Contains(input.Id)).ToList();
      g_replaying = true;
      try
      {
        foreach (var record in records)
        {
          var results = g_results.Where(kv => kv.Value == record).Select(kv => doc.Objects.FindId(kv.Key)).Where(o => o != null).ToList();
          var data = new ReplayHistoryData(doc, record, results);
          var ok = record.Command.CallReplayHistory(data);
          Rhino.RhinoApp.WriteLine(ok ? $"History: {record.Command.EnglishName} replayed, {results.Count} object(s) updated." : $"History: {record.Command.EnglishName} could not replay; the record is broken.");
          if (!ok) foreach (var o in results) g_results.Remove(o.Id);
        }
      }
      finally { g_replaying = false; }
    }
  }
}


// Stand-in for the host application's SDK: user data on object attributes, grips and sub-objects,
// undo records, guid arrays handed to the native core and the native object selection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;

namespace Rhino.DocObjects.Custom
{
  /// <summary>Data a plug-in attaches to object attributes.</summary>
  public abstract partial class UserData : IDisposable
  {
    public virtual string Description => GetType().Name;
    public virtual bool ShouldWrite => false;
    protected virtual void OnDuplicate(UserData source) { }
    protected virtual bool Write(FileIO.BinaryArchiveWriter archive) => true;
    protected virtual bool Read(FileIO.BinaryArchiveReader archive) => true;
    internal UserData DuplicateData()
    {
      var copy = (UserData)Activator.CreateInstance(GetType(), true);
      copy.OnDuplicate(this);
      return copy;
    }
    public void Dispose() { }
  }

  public partial class UserDataList : IEnumerable<UserData>
  {
    internal readonly List<UserData> Items = new List<UserData>();
    public int Count => Items.Count;
    public bool Add(UserData userdata)
    {
      if (userdata == null || Items.Contains(userdata)) return false;
      Items.Add(userdata);
      return true;
    }
    public bool Remove(UserData userdata) => Items.Remove(userdata);
    public UserData Find(Type userdataType) => Items.FirstOrDefault(userdataType.IsInstanceOfType);
    public void Purge() => Items.Clear();
    public IEnumerator<UserData> GetEnumerator() => Items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Rhino.DocObjects
{
  public partial class ObjectAttributes
  {
    UserDataList m_user_data = new UserDataList();
    public UserDataList UserData => m_user_data;
    public bool HasUserData => m_user_data.Count > 0;
    // A copy of the attributes gets its own copies of the user data.
    partial void CopyDictionariesMore(ObjectAttributes source)
    {
      m_user_data = new UserDataList();
      foreach (var u in source.m_user_data) m_user_data.Add(u.DuplicateData());
    }
  }

  public enum GripType { None = 0, CurveCV = 1, CurveEditPoint = 2, SurfaceCV = 3, MeshVertex = 4, SubDControlNet = 5, PointCloudPoint = 6, Custom = 7 }

  /// <summary>A grip of an object whose grips are on: one per control point or vertex.</summary>
  public partial class GripObject : RhinoObject
  {
    internal GripObject(RhinoObject owner, int index, Point3d location, GripType type)
    {
      OwnerId = owner.Id;
      Index = index;
      m_type = type;
      Id = Guid.NewGuid();
      m_doc = owner.Document;
      SetGeometry(new Rhino.Geometry.Point(location));
    }
    readonly GripType m_type;
    public Guid OwnerId { get; }
    public int Index { get; }
    public override ObjectType ObjectType => ObjectType.Grip;
    public GripType GetGripType() => m_type;
  }

  public partial class RhinoObject
  {
    GripObject[] m_grips;
    public bool GripsOn
    {
      get => m_grips != null;
      set
      {
        if (!value) { m_grips = null; return; }
        if (m_grips != null) return;
        var points = new List<Point3d>();
        var type = GripType.Custom;
        // Only curves (their control points), meshes (their vertices) and point objects get grips
        // in this stub; a surface, polysurface or any other geometry gets an empty grip array,
        // unlike Rhino, where turning grips on for a surface shows its control points.
        switch (Geometry)
        {
          case Curve c when c.ToNurbsCurve() is NurbsCurve n:
            for (var i = 0; i < n.Points.Count; i++) points.Add(n.Points[i].Location);
            type = GripType.CurveCV;
            break;
          case Mesh m:
            for (var i = 0; i < m.Vertices.Count; i++) points.Add(m.Vertices[i]);
            type = GripType.MeshVertex;
            break;
          case Rhino.Geometry.Point p:
            points.Add(p.Location);
            break;
        }
        m_grips = points.Select((pt, i) => new GripObject(this, i, pt, type)).ToArray();
      }
    }
    public GripObject[] GetGrips() => m_grips ?? new GripObject[0];
    /// <summary>Sub-objects are not selected one by one in the stand-in.</summary>
    public ComponentIndex[] GetSelectedSubObjects() => new ComponentIndex[0];
    public RhinoObject[] GetSubObjects() => new RhinoObject[0];
  }
}

namespace Rhino.Geometry
{
  [Serializable]
  public partial struct ComponentIndex { }
}

namespace Rhino
{
  /// <summary>Groups the changes made while it lives into one undo step.</summary>
  public partial class RhinoDocUndoRecord : IDisposable
  {
    public RhinoDocUndoRecord(RhinoDoc doc, string description)
    {
      Document = doc;
      Description = description;
    }
    public RhinoDoc Document { get; }
    public string Description { get; }
    public void Dispose() { }
  }
}

namespace Rhino.Runtime.InteropWrappers
{
  /// <summary>An array of guids handed to the native core: the pointer is a handle to it.</summary>
  public partial class SimpleArrayGuid : IDisposable
  {
    readonly List<Guid> m_items = new List<Guid>();
    GCHandle m_handle;
    public SimpleArrayGuid() { m_handle = GCHandle.Alloc(this); }
    public int Count => m_items.Count;
    public void Append(Guid uuid) => m_items.Add(uuid);
    public Guid[] ToArray() => m_items.ToArray();
    public IntPtr ConstPointer() => GCHandle.ToIntPtr(m_handle);
    public IntPtr NonConstPointer() => ConstPointer();
    internal static SimpleArrayGuid FromPointer(IntPtr ptr) => ptr == IntPtr.Zero ? null : GCHandle.FromIntPtr(ptr).Target as SimpleArrayGuid;
    public void Dispose() { if (m_handle.IsAllocated) m_handle.Free(); }
  }
}

/// <summary>The host's native core, as plain managed members.</summary>
public static partial class UnsafeNativeMethods
{
  /// <summary>Selects the listed objects, then lets the hook registered under this name select their parts.</summary>
  public static int RHC_RhSeletObjectList(uint docSerialNumber, IntPtr pConstGuids, bool persistentSelect, bool ignoreGripsState, bool ignoreLayerLocking, bool ignoreLayerVisibility, bool selectGrips, bool selectSubObjects, bool redraw)
  {
    var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(docSerialNumber);
    var ids = Rhino.Runtime.InteropWrappers.SimpleArrayGuid.FromPointer(pConstGuids)?.ToArray() ?? new Guid[0];
    if (doc == null || ids.Length == 0) return 0;
    var args = new Rhino.Runtime.NamedParametersEventArgs();
    args.Set("doc", docSerialNumber);
    args.Set("persistentSelect", persistentSelect);
    args.Set("ignoreGripsState", ignoreGripsState);
    args.Set("ignoreLayerLocking", ignoreLayerLocking);
    args.Set("ignoreLayerVisibility", ignoreLayerVisibility);
    args.Set("objectId", doc.Objects.FindId(ids[0])?.RuntimeSerialNumber ?? 0u);
    Rhino.Runtime.HostUtils.ExecuteNamedCallback("RHC_RhSeletObjectList", args);
    return args.TryGetInt("success", out var success) ? success : 0;
  }
}

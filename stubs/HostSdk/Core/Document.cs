// Stand-in for the host application's SDK: the document, its object table, layers, views,
// strings and runtime data, and the document events. The tables keep what is added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
  public enum UnitSystem { None = 0, Angstroms = 12, Nanometers = 13, Microns = 1, Millimeters = 2, Centimeters = 3, Decimeters = 14, Meters = 4, Dekameters = 15, Hectometers = 16, Kilometers = 5, Microinches = 6, Mils = 7, Inches = 8, Feet = 9, Yards = 19, Miles = 10, PrinterPoints = 20, PrinterPicas = 21, NauticalMiles = 22, AstronomicalUnits = 23, LightYears = 24, Parsecs = 25, CustomUnits = 11, Unset = 255 }

  public class DocumentEventArgs : EventArgs
  {
    public DocumentEventArgs(RhinoDoc doc) { Document = doc; }
    public RhinoDoc Document { get; }
    public uint DocumentSerialNumber => Document?.RuntimeSerialNumber ?? 0;
    public uint DocumentRuntimeSerialNumber => DocumentSerialNumber;
    public int DocumentId => (int)DocumentSerialNumber;
  }
  public class DocumentOpenEventArgs : DocumentEventArgs
  {
    public DocumentOpenEventArgs(RhinoDoc doc, string fileName, bool merge, bool reference) : base(doc) { FileName = fileName; Merge = merge; Reference = reference; }
    public string FileName { get; }
    public bool Merge { get; }
    public bool Reference { get; }
  }
  public class DocumentSaveEventArgs : DocumentEventArgs
  {
    public DocumentSaveEventArgs(RhinoDoc doc, string fileName, bool exportSelected) : base(doc) { FileName = fileName; ExportSelected = exportSelected; }
    public string FileName { get; }
    public bool ExportSelected { get; }
  }

  public partial class RhinoDoc
  {
    static readonly List<RhinoDoc> g_docs = new List<RhinoDoc>();
    static uint g_next_serial = 1;
    ObjectTable m_objects;
    LayerTable m_layers;
    ViewTable m_views;
    StringTable m_strings;
    RuntimeDocumentDataTable m_runtime_data;

    RhinoDoc()
    {
      RuntimeSerialNumber = g_next_serial++;
      m_objects = new ObjectTable(this);
      m_layers = new LayerTable(this);
      m_views = new ViewTable(this);
      m_strings = new StringTable(this);
      m_runtime_data = new RuntimeDocumentDataTable();
    }

    public static RhinoDoc ActiveDoc { get; set; }
    public static IEnumerable<RhinoDoc> OpenDocuments() => g_docs.ToArray();
    /// <summary>
    /// The includeHeadless argument is ignored in this stub, unlike RhinoCommon, which leaves
    /// headless documents out when it is false; no headless documents are made here.
    /// </summary>
    public static RhinoDoc[] OpenDocuments(bool includeHeadless) => g_docs.ToArray();
    public static RhinoDoc FromRuntimeSerialNumber(uint serialNumber) => g_docs.FirstOrDefault(d => d.RuntimeSerialNumber == serialNumber);

    /// <summary>Opens a new, empty document and makes it active.</summary>
    public static RhinoDoc Create(string modelTemplateFileName)
    {
      var doc = new RhinoDoc();
      g_docs.Add(doc);
      var old = ActiveDoc;
      ActiveDoc = doc;
      NewDocument?.Invoke(null, new DocumentEventArgs(doc));
      if (old != doc) ActiveDocumentChanged?.Invoke(null, new DocumentEventArgs(doc));
      return doc;
    }

    public uint RuntimeSerialNumber { get; }
    public string Path { get; internal set; }
    public string Name => Path == null ? null : System.IO.Path.GetFileName(Path);
    public bool Modified { get; set; }
    public bool IsClosing { get; internal set; }
    public bool IsAvailable => true;
    /// <summary>
    /// Always false in this stub, unlike RhinoCommon, which reports true for a document made
    /// without a user interface.
    /// </summary>
    public bool IsHeadless => false;
    public double ModelAbsoluteTolerance { get; set; } = 0.001;
    public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;
    public double ModelAngleToleranceDegrees { get => ModelAngleToleranceRadians * 180.0 / Math.PI; set => ModelAngleToleranceRadians = value * Math.PI / 180.0; }
    public double ModelRelativeTolerance { get; set; }
    public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
    public UnitSystem PageUnitSystem { get; set; } = UnitSystem.Millimeters;
    public double PageAbsoluteTolerance { get; set; } = 0.001;
    public ObjectTable Objects => m_objects;
    public LayerTable Layers => m_layers;
    public ViewTable Views => m_views;
    public StringTable Strings => m_strings;
    public RuntimeDocumentDataTable RuntimeData => m_runtime_data;
    public bool UndoRecordingEnabled { get; set; } = true;
    public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes { LayerIndex = Layers.CurrentLayerIndex };

    public static event EventHandler<DocumentEventArgs> NewDocument;
    public static event EventHandler<DocumentEventArgs> CloseDocument;
    public static event EventHandler<DocumentEventArgs> ActiveDocumentChanged;
    public static event EventHandler<DocumentOpenEventArgs> BeginOpenDocument;
    public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
    public static event EventHandler<DocumentEventArgs> EndOpenDocumentInitialViewUpdate;
    public static event EventHandler<DocumentSaveEventArgs> BeginSaveDocument;
    public static event EventHandler<DocumentSaveEventArgs> EndSaveDocument;
    public static event EventHandler<DocumentEventArgs> DocumentPropertiesChanged;
    public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
    public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
    public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
    public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;
    public static event EventHandler<RhinoObjectSelectionEventArgs> SelectObjects;
    public static event EventHandler<RhinoObjectSelectionEventArgs> DeselectObjects;
    public static event EventHandler<RhinoDeselectAllObjectsEventArgs> DeselectAllObjects;
    public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;
    public static event EventHandler<LayerTableEventArgs> LayerTableEvent;

    internal void OnAdd(RhinoObject obj) { Modified = true; AddRhinoObject?.Invoke(this, new RhinoObjectEventArgs(obj)); }
    internal void OnDelete(RhinoObject obj) { Modified = true; DeleteRhinoObject?.Invoke(this, new RhinoObjectEventArgs(obj)); }
    internal void OnUndelete(RhinoObject obj) => UndeleteRhinoObject?.Invoke(this, new RhinoObjectEventArgs(obj));
    internal void OnReplace(RhinoObject oldObj, RhinoObject newObj) { Modified = true; ReplaceRhinoObject?.Invoke(this, new RhinoReplaceObjectEventArgs(oldObj, newObj)); }
    internal void OnSelect(RhinoObject obj, bool select) => (select ? SelectObjects : DeselectObjects)?.Invoke(this, new RhinoObjectSelectionEventArgs(this, select, new[] { obj }));
    internal void OnDeselectAll(int count) => DeselectAllObjects?.Invoke(this, new RhinoDeselectAllObjectsEventArgs(this, count));
    internal void OnModifyAttributes(RhinoObject obj, ObjectAttributes oldAttributes) { Modified = true; ModifyObjectAttributes?.Invoke(this, new RhinoModifyObjectAttributesEventArgs(this, obj, oldAttributes, obj.Attributes)); }
    internal void OnLayerTableEvent(LayerTableEventArgs e) => LayerTableEvent?.Invoke(this, e);
    internal static void RaiseDocumentPropertiesChanged(RhinoDoc doc) => DocumentPropertiesChanged?.Invoke(doc, new DocumentEventArgs(doc));

    /// <summary>Saves the document in the stand-in's own plain file layout.</summary>
    public bool SaveAs(string path) => HostSdk.DocumentFile.Write(this, path, new FileIO.FileWriteOptions { RhinoDoc = this });
    public bool Write3dmFile(string path, FileIO.FileWriteOptions options) => HostSdk.DocumentFile.Write(this, path, options ?? new FileIO.FileWriteOptions { RhinoDoc = this });
    public bool WriteFile(string path, FileIO.FileWriteOptions options) => Write3dmFile(path, options);
    internal void RaiseBeginSave(string path, bool selected) => BeginSaveDocument?.Invoke(this, new DocumentSaveEventArgs(this, path, selected));
    internal void RaiseEndSave(string path, bool selected) => EndSaveDocument?.Invoke(this, new DocumentSaveEventArgs(this, path, selected));

    /// <summary>Opens a file saved by the stand-in into a new active document.</summary>
    public static RhinoDoc Open(string filePath, out bool wasAlreadyOpen)
    {
      wasAlreadyOpen = false;
      var old = ActiveDoc;
      var doc = new RhinoDoc { Path = filePath };
      BeginOpenDocument?.Invoke(doc, new DocumentOpenEventArgs(doc, filePath, false, false));
      g_docs.Add(doc);
      ActiveDoc = doc;
      if (!HostSdk.DocumentFile.Read(doc, filePath))
      {
        g_docs.Remove(doc);
        ActiveDoc = old;
        return null;
      }
      if (old != null) { old.IsClosing = true; CloseDocument?.Invoke(old, new DocumentEventArgs(old)); g_docs.Remove(old); }
      doc.Modified = false;
      EndOpenDocument?.Invoke(doc, new DocumentOpenEventArgs(doc, filePath, false, false));
      ActiveDocumentChanged?.Invoke(null, new DocumentEventArgs(doc));
      return doc;
    }
    public static bool OpenFile(string path) => Open(path, out _) != null;
    /// <summary>
    /// The read options are ignored in this stub, so the file always opens as a new active document
    /// that replaces the current one.
    /// </summary>
    public static bool ReadFile(string path, FileIO.FileReadOptions options) => Open(path, out _) != null;
  }
}

namespace Rhino.DocObjects
{
  [Flags]
  public enum ObjectType : uint
  {
    None = 0, Point = 1, PointSet = 2, Curve = 4, Surface = 8, Brep = 0x10, Mesh = 0x20, Light = 0x100, Annotation = 0x200, AnnotationText = Annotation, InstanceDefinition = 0x800, InstanceReference = 0x1000, TextDot = 0x2000, Grip = 0x4000, Detail = 0x8000, DetailView = Detail, Hatch = 0x10000, MorphControl = 0x20000, SubD = 0x40000, BrepLoop = 0x80000, BrepVertex = 0x100000, PolysrfFilter = 0x200000, EdgeFilter = 0x400000, PolyedgeFilter = 0x800000, MeshVertex = 0x01000000, MeshEdge = 0x02000000, MeshFace = 0x04000000, Cage = 0x08000000, Phantom = 0x10000000, ClipPlane = 0x20000000, ClippingPlane = 0x20000000, Extrusion = 0x40000000, AnyObject = 0xFFFFFFFF
  }

  public enum ObjectMode { Normal = 0, Hidden = 1, Locked = 2, InstanceDefinitionObject = 3 }
  public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }

  public partial class ObjectAttributes
  {
    public string Name { get; set; }
    public int LayerIndex { get; set; }
    public Color ObjectColor { get; set; } = Color.Black;
    public ObjectColorSource ColorSource { get; set; }
    public bool Visible { get; set; } = true;
    public ObjectMode Mode { get; set; }
    public Guid ObjectId { get; internal set; }
    readonly Dictionary<string, string> m_user_strings = new Dictionary<string, string>();
    public bool SetUserString(string key, string value)
    {
      if (value == null) m_user_strings.Remove(key); else m_user_strings[key] = value;
      return true;
    }
    public string GetUserString(string key) => m_user_strings.TryGetValue(key, out var v) ? v : null;
    public System.Collections.Specialized.NameValueCollection GetUserStrings()
    {
      var c = new System.Collections.Specialized.NameValueCollection();
      foreach (var kv in m_user_strings) c.Add(kv.Key, kv.Value);
      return c;
    }
    public int UserStringCount => m_user_strings.Count;
    public void DeleteAllUserStrings() => m_user_strings.Clear();
    public bool DeleteUserString(string key) => m_user_strings.Remove(key);
    public Color DrawColor(RhinoDoc document) => ColorSource == ObjectColorSource.ColorFromObject ? ObjectColor : document?.Layers.FindIndex(LayerIndex)?.Color ?? Color.Black;
    public ObjectAttributes Duplicate()
    {
      var copy = (ObjectAttributes)MemberwiseClone();
      copy.CopyDictionaries(this);
      return copy;
    }
    partial void CopyDictionariesMore(ObjectAttributes source);
    void CopyDictionaries(ObjectAttributes source)
    {
      var fi = typeof(ObjectAttributes).GetField(nameof(m_user_strings), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
      fi.SetValue(this, new Dictionary<string, string>(source.m_user_strings));
      CopyDictionariesMore(source);
    }
  }

  public partial class RhinoObject
  {
    internal RhinoDoc m_doc;
    GeometryBase m_geometry;
    internal bool m_selected;
    static uint g_next_serial = 1;
    protected internal RhinoObject() { RuntimeSerialNumber = g_next_serial++; }

    /// <summary>Makes the document object of the kind that fits the geometry.</summary>
    internal static RhinoObject Create(GeometryBase geometry)
    {
      RhinoObject obj = geometry switch
      {
        Curve _ => new CurveObject(),
        Brep _ => new BrepObject(),
        Extrusion _ => new ExtrusionObject(),
        ClippingPlaneSurface _ => new ClippingPlaneObject(),
        Surface _ => new SurfaceObject(),
        Mesh _ => new MeshObject(),
        SubD _ => new SubDObject(),
        Rhino.Geometry.Point _ => new PointObject(),
        TextDot _ => new TextDotObject(),
        Light _ => new LightObject(),
        LinearDimension _ => new LinearDimensionObject(),
        AngularDimension _ => new AngularDimensionObject(),
        Leader _ => new LeaderObject(),
        TextEntity _ => new TextObject(),
        AnnotationBase _ => new AnnotationObjectBase(),
        _ => CreateMore(geometry) ?? new RhinoObject()
      };
      obj.m_geometry = geometry;
      return obj;
    }
    static partial void CreateMoreCore(GeometryBase geometry, ref RhinoObject obj);
    static RhinoObject CreateMore(GeometryBase geometry)
    {
      RhinoObject obj = null;
      CreateMoreCore(geometry, ref obj);
      return obj;
    }

    public Guid Id { get; internal set; }
    public uint RuntimeSerialNumber { get; }
    public RhinoDoc Document => m_doc;
    public GeometryBase Geometry => m_geometry;
    internal void SetGeometry(GeometryBase geometry) => m_geometry = geometry;
    public ObjectAttributes Attributes { get; set; } = new ObjectAttributes();
    public virtual ObjectType ObjectType => m_geometry?.ObjectType ?? ObjectType.None;
    public string Name => Attributes.Name;
    public bool IsDeleted { get; internal set; }
    public bool IsHidden => Attributes.Mode == ObjectMode.Hidden || !Attributes.Visible;
    public bool IsLocked => Attributes.Mode == ObjectMode.Locked;
    public bool Visible => !IsHidden;
    public bool IsNormal => Attributes.Mode == ObjectMode.Normal;
    public virtual string ShortDescription(bool plural) => ObjectType.ToString().ToLowerInvariant() + (plural ? "s" : "");
    public bool IsSelectable() => !IsDeleted && !IsHidden && !IsLocked;
    /// <summary>
    /// This stub checks only deletion and hiding: locked objects count as selectable whatever
    /// ignoreLayerLocking says, and the selection and grips arguments are ignored, unlike
    /// RhinoCommon, which honours each flag.
    /// </summary>
    public bool IsSelectable(bool ignoreSelectionState, bool ignoreGripsState, bool ignoreLayerLocking, bool ignoreLayerVisibility) => !IsDeleted && (ignoreLayerVisibility || !IsHidden);
    // 2: selected persistently, as a pick outside a command selects; grips are never persistent.
    public int IsSelected(bool checkSubObjects) => !m_selected ? 0 : this is GripObject ? 1 : 2;
    public int Select(bool on) => Select(on, true);
    public int Select(bool on, bool syncHighlight)
    {
      if (on && !IsSelectable()) return 0;
      if (m_selected == on) return on ? 1 : 0;
      m_selected = on;
      m_doc?.OnSelect(this, on);
      return on ? 1 : 0;
    }
    /// <summary>
    /// The persistent, grips, layer locking and layer visibility flags are ignored in this stub,
    /// unlike RhinoCommon, which uses them to decide whether and how the object is selected.
    /// </summary>
    public int Select(bool on, bool syncHighlight, bool persistentSelect, bool ignoreGripsState, bool ignoreLayerLocking, bool ignoreLayerVisibility) => Select(on, syncHighlight);
    public bool IsValid => m_geometry?.IsValid ?? true;
    public BoundingBox GetBoundingBox() => m_geometry?.GetBoundingBox(true) ?? BoundingBox.Empty;
    public Layer ObjectLayer(RhinoDoc doc) => (doc ?? m_doc)?.Layers.FindIndex(Attributes.LayerIndex);
    /// <summary>Attribute changes made through Attributes take effect here.</summary>
    public bool CommitChanges()
    {
      if (m_doc == null) return false;
      m_doc.OnModifyAttributes(this, Attributes);
      return true;
    }
    public RhinoObject DuplicateObject() => Create(m_geometry?.Duplicate());
  }

  public partial class CurveObject : RhinoObject { public Curve CurveGeometry => Geometry as Curve; }
  public partial class BrepObject : RhinoObject { public Brep BrepGeometry => Geometry as Brep; }
  public partial class ExtrusionObject : RhinoObject { public Extrusion ExtrusionGeometry => Geometry as Extrusion; }
  public partial class SurfaceObject : RhinoObject { public Surface SurfaceGeometry => Geometry as Surface; }
  public partial class MeshObject : RhinoObject { public Mesh MeshGeometry => Geometry as Mesh; }
  public partial class SubDObject : RhinoObject { }
  public partial class PointObject : RhinoObject { public Rhino.Geometry.Point PointGeometry => Geometry as Rhino.Geometry.Point; }
  public partial class TextDotObject : RhinoObject { public TextDot TextDotGeometry => Geometry as TextDot; }

  public class RhinoObjectEventArgs : EventArgs
  {
    internal RhinoObjectEventArgs(RhinoObject obj) { TheObject = obj; }
    public RhinoObject TheObject { get; }
    public Guid ObjectId => TheObject.Id;
    public RhinoDoc Document => TheObject.Document;
  }
  public class RhinoReplaceObjectEventArgs : EventArgs
  {
    internal RhinoReplaceObjectEventArgs(RhinoObject oldObj, RhinoObject newObj) { OldRhinoObject = oldObj; NewRhinoObject = newObj; }
    public RhinoObject OldRhinoObject { get; }
    public RhinoObject NewRhinoObject { get; }
    public Guid ObjectId => NewRhinoObject.Id;
    public RhinoDoc Document => NewRhinoObject.Document;
  }
  public class RhinoObjectSelectionEventArgs : EventArgs
  {
    internal RhinoObjectSelectionEventArgs(RhinoDoc doc, bool selected, RhinoObject[] objects) { Document = doc; Selected = selected; RhinoObjects = objects; }
    public RhinoDoc Document { get; }
    public bool Selected { get; }
    public RhinoObject[] RhinoObjects { get; }
  }
  public class RhinoDeselectAllObjectsEventArgs : EventArgs
  {
    internal RhinoDeselectAllObjectsEventArgs(RhinoDoc doc, int count) { Document = doc; ObjectCount = count; }
    public RhinoDoc Document { get; }
    public int ObjectCount { get; }
  }
  public class RhinoModifyObjectAttributesEventArgs : EventArgs
  {
    internal RhinoModifyObjectAttributesEventArgs(RhinoDoc doc, RhinoObject obj, ObjectAttributes oldAttributes, ObjectAttributes newAttributes) { Document = doc; RhinoObject = obj; OldAttributes = oldAttributes; NewAttributes = newAttributes; }
    public RhinoDoc Document { get; }
    public RhinoObject RhinoObject { get; }
    public ObjectAttributes OldAttributes { get; }
    public ObjectAttributes NewAttributes { get; }
  }

  /// <summary>A reference to a document object, as the object getters return it.</summary>
  public partial class ObjRef : IDisposable
  {
    readonly RhinoObject m_object;
    readonly Guid m_id;
    internal ComponentIndex m_ci = ComponentIndex.Unset;
    internal Point3d m_pick = Point3d.Unset;
    bool IsEdge => m_ci.ComponentIndexType == ComponentIndexType.BrepEdge;
    public ObjRef(RhinoObject rhinoObject) { m_object = rhinoObject; m_id = rhinoObject?.Id ?? Guid.Empty; }
    public ObjRef(Guid id) : this(RhinoDoc.ActiveDoc?.Objects.FindId(id)) { m_id = id; }
    public ObjRef(RhinoDoc doc, Guid id) : this(doc?.Objects.FindId(id)) { m_id = id; }
    public Guid ObjectId => m_id;
    public RhinoObject Object() => m_object?.Document?.Objects.FindId(m_id) ?? m_object;
    public GeometryBase Geometry() => Object()?.Geometry;
    public Curve Curve() => IsEdge ? (Geometry() as Brep)?.Edges[m_ci.Index] : Geometry() as Curve;
    public Brep Brep() => Geometry() switch { Brep b => b, Extrusion e => e.ToBrep(), Surface s => s.ToBrep(), _ => null };
    public Surface Surface() => IsEdge ? null : Geometry() as Surface ?? Face();
    public BrepFace Face() => IsEdge ? null : m_ci.ComponentIndexType == ComponentIndexType.BrepFace ? (Geometry() as Brep)?.Faces[m_ci.Index] : (Geometry() as Brep)?.Faces.FirstOrDefault();
    public Mesh Mesh() => Geometry() as Mesh;
    public SubD SubD() => Geometry() as SubD;
    public Rhino.Geometry.Point Point() => Geometry() as Rhino.Geometry.Point;
    public TextDot TextDot() => Geometry() as TextDot;
    public Extrusion Extrusion() => Geometry() as Extrusion;
    /// <summary>
    /// This stub gives the centre of the geometry's bounding box, and never the stored pick point,
    /// unlike RhinoCommon, which returns the point where the object was picked, or Point3d.Unset
    /// when it was not picked at a point.
    /// </summary>
    public Point3d SelectionPoint() => Geometry()?.GetBoundingBox(true).Center ?? Point3d.Unset;
    public uint GeometryComponentIndexValue => 0;
    public void Dispose() { }
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class ObjectTable : IList<RhinoObject>
  {
    readonly RhinoDoc m_doc;
    readonly List<RhinoObject> m_objects = new List<RhinoObject>();
    readonly List<RhinoObject> m_deleted = new List<RhinoObject>();
    internal ObjectTable(RhinoDoc doc) { m_doc = doc; }
    public RhinoDoc Document => m_doc;
    public int Count => m_objects.Count;
    public IEnumerator<RhinoObject> GetEnumerator() => m_objects.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    // The table reads as a list in document order; it is changed only through its own methods.
    public RhinoObject this[int index] { get => m_objects[index]; set => throw new NotSupportedException(); }
    public int IndexOf(RhinoObject item) => m_objects.IndexOf(item);
    public bool Contains(RhinoObject item) => m_objects.Contains(item);
    public void CopyTo(RhinoObject[] array, int arrayIndex) => m_objects.CopyTo(array, arrayIndex);
    public bool IsReadOnly => true;
    void IList<RhinoObject>.Insert(int index, RhinoObject item) => throw new NotSupportedException();
    void IList<RhinoObject>.RemoveAt(int index) => throw new NotSupportedException();
    void ICollection<RhinoObject>.Add(RhinoObject item) => throw new NotSupportedException();
    void ICollection<RhinoObject>.Clear() => throw new NotSupportedException();
    bool ICollection<RhinoObject>.Remove(RhinoObject item) => throw new NotSupportedException();

    /// <summary>Adds an object made elsewhere (a custom object, a duplicate).</summary>
    public Guid AddRhinoObject(RhinoObject obj, ObjectAttributes attributes = null)
    {
      obj.m_doc = m_doc;
      if (obj.Id == Guid.Empty) obj.Id = Guid.NewGuid();
      obj.Attributes = attributes?.Duplicate() ?? obj.Attributes ?? m_doc.CreateDefaultAttributes();
      obj.Attributes.ObjectId = obj.Id;
      m_objects.Add(obj);
      m_doc.OnAdd(obj);
      return obj.Id;
    }
    public Guid Add(GeometryBase geometry) => Add(geometry, null);
    public Guid Add(GeometryBase geometry, ObjectAttributes attributes) => Add(geometry, attributes, null, false);
    /// <summary>
    /// The history record and the reference flag are ignored in this stub, so no history is kept
    /// and the object is stored as an ordinary object, unlike RhinoCommon.
    /// </summary>
    public Guid Add(GeometryBase geometry, ObjectAttributes attributes, HistoryRecord history, bool reference)
    {
      if (geometry == null) return Guid.Empty;
      return AddRhinoObject(RhinoObject.Create(geometry), attributes ?? m_doc.CreateDefaultAttributes());
    }
    public Guid AddCurve(Curve curve) => Add(curve?.DuplicateCurve(), null);
    public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve?.DuplicateCurve(), attributes);
    public Guid AddCurve(Curve curve, ObjectAttributes attributes, HistoryRecord history, bool reference) => Add(curve?.DuplicateCurve(), attributes, history, reference);
    public Guid AddMesh(Mesh mesh) => Add(mesh?.Duplicate(), null);
    public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh?.Duplicate(), attributes);
    public Guid AddMesh(Mesh mesh, ObjectAttributes attributes, HistoryRecord history, bool reference) => Add(mesh?.Duplicate(), attributes, history, reference);
    public Guid AddBrep(Brep brep) => Add(brep?.Duplicate(), null);
    public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep?.Duplicate(), attributes);
    public Guid AddBrep(Brep brep, ObjectAttributes attributes, HistoryRecord history, bool reference) => Add(brep?.Duplicate(), attributes, history, reference);
    public Guid AddBrep(Brep brep, ObjectAttributes attributes, HistoryRecord history, bool reference, bool splitKinkySurfaces) => Add(brep?.Duplicate(), attributes, history, reference);
    public Guid AddSubD(SubD subD) => Add(subD?.Duplicate(), null);
    public Guid AddSubD(SubD subD, ObjectAttributes attributes) => Add(subD?.Duplicate(), attributes);
    public Guid AddSurface(Surface surface) => Add(surface?.Duplicate(), null);
    public Guid AddSurface(Surface surface, ObjectAttributes attributes) => Add(surface?.Duplicate(), attributes);
    public Guid AddExtrusion(Extrusion extrusion) => Add(extrusion?.Duplicate(), null);
    public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes) => Add(extrusion?.Duplicate(), attributes);
    public Guid AddPoint(Point3d point) => Add(new Rhino.Geometry.Point(point), null);
    public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new Rhino.Geometry.Point(point), attributes);
    public Guid AddPoint(Point3f point) => AddPoint(new Point3d(point.X, point.Y, point.Z));
    public Guid AddLine(Point3d from, Point3d to) => Add(new LineCurve(from, to), null);
    public Guid AddLine(Line line) => Add(new LineCurve(line), null);
    public Guid AddLine(Line line, ObjectAttributes attributes) => Add(new LineCurve(line), attributes);
    public Guid AddPolyline(IEnumerable<Point3d> points) => Add(new PolylineCurve(points), null);
    public Guid AddPolyline(IEnumerable<Point3d> points, ObjectAttributes attributes) => Add(new PolylineCurve(points), attributes);
    public Guid AddTextDot(string text, Point3d location) => Add(new TextDot(text, location), null);
    public Guid AddTextDot(TextDot dot) => Add(dot?.Duplicate(), null);
    public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => Add(dot?.Duplicate(), attributes);

    public RhinoObject FindId(Guid id) => id == Guid.Empty ? null : m_objects.FirstOrDefault(o => o.Id == id);
    public RhinoObject Find(Guid id) => FindId(id);
    public RhinoObject Find(uint runtimeSerialNumber) => m_objects.FirstOrDefault(o => o.RuntimeSerialNumber == runtimeSerialNumber);
    public GeometryBase FindGeometry(Guid id) => FindId(id)?.Geometry;

    public bool Replace(Guid objectId, GeometryBase geometry)
    {
      var old = FindId(objectId);
      if (old == null || geometry == null) return false;
      var obj = RhinoObject.Create(geometry.Duplicate());
      obj.m_doc = m_doc;
      obj.Id = old.Id;
      obj.Attributes = old.Attributes;
      obj.m_selected = old.m_selected;
      m_objects[m_objects.IndexOf(old)] = obj;
      m_doc.OnReplace(old, obj);
      return true;
    }
    public bool Replace(ObjRef objref, GeometryBase geometry) => Replace(objref.ObjectId, geometry);
    public bool Replace(Guid objectId, Curve curve) => Replace(objectId, (GeometryBase)curve);
    public bool Replace(ObjRef objref, Curve curve) => Replace(objref.ObjectId, curve);
    public bool Replace(Guid objectId, Brep brep) => Replace(objectId, (GeometryBase)brep);
    public bool Replace(ObjRef objref, Brep brep) => Replace(objref.ObjectId, brep);
    public bool Replace(Guid objectId, Mesh mesh) => Replace(objectId, (GeometryBase)mesh);
    public bool Replace(ObjRef objref, Mesh mesh) => Replace(objref.ObjectId, mesh);
    public bool Replace(Guid objectId, SubD subD) => Replace(objectId, (GeometryBase)subD);
    public bool Replace(Guid objectId, Surface surface) => Replace(objectId, (GeometryBase)surface);
    public bool Replace(Guid objectId, Rhino.Geometry.Point point) => Replace(objectId, (GeometryBase)point);
    public bool Replace(Guid objectId, TextDot dot) => Replace(objectId, (GeometryBase)dot);
    /// <summary>
    /// This stub keeps only the new object's geometry and wraps it in a fresh object of the
    /// matching kind, so a custom RhinoObject subclass passed here is not what ends up in the
    /// table, unlike RhinoCommon.
    /// </summary>
    public bool Replace(ObjRef objref, RhinoObject newObject) => Replace(objref.ObjectId, newObject.Geometry);

    public bool Delete(RhinoObject obj, bool quiet)
    {
      if (obj == null || !m_objects.Remove(obj)) return false;
      obj.IsDeleted = true;
      obj.m_selected = false;
      m_deleted.Add(obj);
      m_doc.OnDelete(obj);
      return true;
    }
    /// <summary>
    /// The ignoreModes flag is ignored in this stub, so locked and hidden objects are deleted
    /// either way, unlike RhinoCommon, which refuses them when ignoreModes is false.
    /// </summary>
    public bool Delete(RhinoObject obj, bool quiet, bool ignoreModes) => Delete(obj, quiet);
    public bool Delete(Guid objectId, bool quiet) => Delete(FindId(objectId), quiet);
    public bool Delete(ObjRef objref, bool quiet) => Delete(objref?.ObjectId ?? Guid.Empty, quiet);
    public int Delete(IEnumerable<Guid> objectIds, bool quiet) => objectIds.Count(id => Delete(id, quiet));
    public bool Undelete(RhinoObject obj)
    {
      if (obj == null || !m_deleted.Remove(obj)) return false;
      obj.IsDeleted = false;
      m_objects.Add(obj);
      m_doc.OnUndelete(obj);
      return true;
    }

    public bool Select(Guid objectId) => Select(objectId, true);
    public bool Select(Guid objectId, bool select) => FindId(objectId)?.Select(select) == (select ? 1 : 0) && FindId(objectId) != null;
    public bool Select(Guid objectId, bool select, bool syncHighlight) => Select(objectId, select);
    public bool Select(ObjRef objref) => Select(objref.ObjectId, true);
    public bool Select(ObjRef objref, bool select) => Select(objref.ObjectId, select);
    public int Select(IEnumerable<Guid> objectIds) => objectIds.Count(id => Select(id, true));
    public int Select(IEnumerable<ObjRef> objRefs) => objRefs.Count(r => Select(r.ObjectId, true));
    public int UnselectAll() => UnselectAll(false);
    /// <summary>
    /// The flag is ignored in this stub, so persistently selected objects are cleared too.
    /// </summary>
    public int UnselectAll(bool ignorePersistentSelections)
    {
      var selected = m_objects.Where(o => o.m_selected).ToList();
      foreach (var o in selected) o.m_selected = false;
      m_doc.OnDeselectAll(selected.Count);
      return selected.Count;
    }
    /// <summary>
    /// Both flags are ignored in this stub, so selected lights and grips are returned whatever is
    /// passed.
    /// </summary>
    public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) => m_objects.Where(o => o.m_selected).ToList();
    public IEnumerable<RhinoObject> GetSelectedObjects(ObjectType filter) => m_objects.Where(o => o.m_selected && (o.ObjectType & filter) != 0).ToList();
    public IEnumerable<RhinoObject> GetObjectList(ObjectType typeFilter) => m_objects.Where(o => (o.ObjectType & typeFilter) != 0).ToList();
    public IEnumerable<RhinoObject> GetObjectList(Type type) => m_objects.Where(type.IsInstanceOfType).ToList();
    public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) => m_objects.Where(settings.Accepts).ToList();
    public T[] GetObjectsByType<T>() where T : RhinoObject => m_objects.OfType<T>().ToArray();
    public RhinoObject[] FindByFilter(ObjectEnumeratorSettings filter) => m_objects.Where(filter.Accepts).ToArray();
    public RhinoObject[] FindByLayer(Layer layer) => m_objects.Where(o => o.Attributes.LayerIndex == layer.Index).ToArray();
    public RhinoObject MostRecentObject() => m_objects.LastOrDefault();

    public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
    {
      var obj = FindId(objectId);
      var geometry = obj?.Geometry?.Duplicate();
      if (geometry == null || !geometry.Transform(xform)) return Guid.Empty;
      if (deleteOriginal) return Replace(objectId, geometry) ? objectId : Guid.Empty;
      return Add(geometry, obj.Attributes);
    }
    public Guid Transform(ObjRef objref, Transform xform, bool deleteOriginal) => Transform(objref.ObjectId, xform, deleteOriginal);
    public Guid Transform(RhinoObject obj, Transform xform, bool deleteOriginal) => Transform(obj.Id, xform, deleteOriginal);

    /// <summary>
    /// The ignoreLayerMode argument of Show, Hide, Lock and Unlock is ignored in this stub, and
    /// Show and Unlock both reset the object to Normal mode and make it visible.
    /// </summary>
    public bool Show(Guid objectId, bool ignoreLayerMode) => SetMode(FindId(objectId), ObjectMode.Normal);
    public bool Show(ObjRef objref, bool ignoreLayerMode) => Show(objref.ObjectId, ignoreLayerMode);
    public bool Show(RhinoObject obj, bool ignoreLayerMode) => SetMode(obj, ObjectMode.Normal);
    public bool Hide(Guid objectId, bool ignoreLayerMode) => SetMode(FindId(objectId), ObjectMode.Hidden);
    public bool Hide(ObjRef objref, bool ignoreLayerMode) => Hide(objref.ObjectId, ignoreLayerMode);
    public bool Hide(RhinoObject obj, bool ignoreLayerMode) => SetMode(obj, ObjectMode.Hidden);
    public bool Lock(Guid objectId, bool ignoreLayerMode) => SetMode(FindId(objectId), ObjectMode.Locked);
    public bool Unlock(Guid objectId, bool ignoreLayerMode) => SetMode(FindId(objectId), ObjectMode.Normal);
    bool SetMode(RhinoObject obj, ObjectMode mode)
    {
      if (obj == null) return false;
      var old = obj.Attributes.Duplicate();
      obj.Attributes.Mode = mode;
      if (mode == ObjectMode.Normal) obj.Attributes.Visible = true;
      if (mode != ObjectMode.Normal) obj.m_selected = false;
      m_doc.OnModifyAttributes(obj, old);
      return true;
    }

    public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet)
    {
      if (obj == null || newAttributes == null) return false;
      var old = obj.Attributes;
      obj.Attributes = newAttributes.Duplicate();
      obj.Attributes.ObjectId = obj.Id;
      m_doc.OnModifyAttributes(obj, old);
      return true;
    }
    public bool ModifyAttributes(Guid objectId, ObjectAttributes newAttributes, bool quiet) => ModifyAttributes(FindId(objectId), newAttributes, quiet);
    public bool ModifyAttributes(ObjRef objref, ObjectAttributes newAttributes, bool quiet) => ModifyAttributes(objref.ObjectId, newAttributes, quiet);

    public BoundingBox BoundingBox
    {
      get
      {
        var box = Rhino.Geometry.BoundingBox.Empty;
        foreach (var o in m_objects.Where(o => !o.IsHidden)) box.Union(o.GetBoundingBox());
        return box;
      }
    }
    public BoundingBox BoundingBoxVisible => BoundingBox;
  }

  public partial class StringTable
  {
    readonly RhinoDoc m_doc;
    readonly List<KeyValuePair<string, string>> m_strings = new List<KeyValuePair<string, string>>();
    internal StringTable(RhinoDoc doc) { m_doc = doc; }
    public int Count => m_strings.Count;
    public int DocumentDataCount => m_strings.Count;
    public int DocumentUserTextCount => m_strings.Count(kv => !kv.Key.Contains("\\"));
    public string GetValue(string key) => m_strings.FirstOrDefault(kv => kv.Key == key).Value;
    public string GetValue(string section, string entry) => GetValue(section + "\\" + entry);
    public string GetValue(int i) => m_strings[i].Value;
    public string GetKey(int i) => m_strings[i].Key;
    public string SetString(string key, string value)
    {
      var old = GetValue(key);
      m_strings.RemoveAll(kv => kv.Key == key);
      if (value != null) m_strings.Add(new KeyValuePair<string, string>(key, value));
      m_doc.Modified = true;
      return old;
    }
    public string SetString(string section, string entry, string value) => SetString(section + "\\" + entry, value);
    public void Delete(string key) => m_strings.RemoveAll(kv => kv.Key == key);
    public void Delete(string section, string entry) => Delete(section + "\\" + entry);
    public string[] GetSectionNames() => m_strings.Where(kv => kv.Key.Contains("\\")).Select(kv => kv.Key.Substring(0, kv.Key.IndexOf('\\'))).Distinct().ToArray();
    public string[] GetEntryNames(string section) => m_strings.Where(kv => kv.Key.StartsWith(section + "\\")).Select(kv => kv.Key.Substring(section.Length + 1)).ToArray();
  }

  /// <summary>Data that lives with a document for the run and is not saved.</summary>
  public partial class RuntimeDocumentDataTable
  {
    readonly Dictionary<object, object> m_values = new Dictionary<object, object>();
    public bool ContainsKey(object key) => m_values.ContainsKey(key);
    public object GetValue(object key, Func<RhinoDoc, object> newValue) => GetValue<object>(key, newValue);
    public T GetValue<T>(object key, Func<RhinoDoc, T> newValue) where T : class
    {
      if (m_values.TryGetValue(key, out var v)) return v as T;
      var created = newValue?.Invoke(RhinoDoc.OpenDocuments().FirstOrDefault(d => d.RuntimeData == this));
      if (created != null) m_values[key] = created;
      return created;
    }
    public bool TryGetValue<T>(object key, out T value) where T : class
    {
      value = m_values.TryGetValue(key, out var v) ? v as T : null;
      return value != null;
    }
    public bool TryGetValue(object key, out object value) => m_values.TryGetValue(key, out value);
    public bool Remove(object key) => m_values.Remove(key);
    public void SetValue(object key, object value) => m_values[key] = value;
  }
}

namespace Rhino.DocObjects
{
  /// <summary>What a command records so that its result can be replayed when its input changes.</summary>
  public partial class HistoryRecord : IDisposable
  {
    public HistoryRecord(Rhino.Commands.Command command, int version) { Command = command; Version = version; }
    public Rhino.Commands.Command Command { get; }
    public int Version { get; }
    public void Dispose() { }
  }
}

namespace Rhino.DocObjects
{
  /// <summary>Which objects an object list or filter takes.</summary>
  public partial class ObjectEnumeratorSettings
  {
    public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;
    public bool NormalObjects { get; set; } = true;
    public bool LockedObjects { get; set; } = true;
    public bool HiddenObjects { get; set; }
    public bool DeletedObjects { get; set; }
    public bool SelectedObjectsFilter { get; set; }
    public bool IncludeLights { get; set; }
    public bool IncludeGrips { get; set; }
    public bool IncludePhantoms { get; set; }
    public bool ReferenceObjects { get; set; } = true;
    public bool ActiveObjects { get; set; } = true;
    public bool VisibleFilter { get; set; }
    public int LayerIndexFilter { get; set; } = -1;
    public string NameFilter { get; set; }
    /// <summary>
    /// Only the type, the hidden, locked and normal modes, the selection, the layer index and the
    /// name are checked in this stub; DeletedObjects, IncludeLights, IncludeGrips, IncludePhantoms,
    /// ReferenceObjects, ActiveObjects and VisibleFilter are ignored, so lights and grips pass
    /// whenever the type filter allows them, unlike RhinoCommon, which applies these settings.
    /// </summary>
    internal bool Accepts(RhinoObject o)
    {
      if ((o.ObjectType & ObjectTypeFilter) == 0) return false;
      if (o.IsHidden && !HiddenObjects) return false;
      if (o.IsLocked && !LockedObjects) return false;
      if (o.IsNormal && !NormalObjects) return false;
      if (SelectedObjectsFilter && o.m_selected == false) return false;
      if (LayerIndexFilter >= 0 && o.Attributes.LayerIndex != LayerIndexFilter) return false;
      if (NameFilter != null && !string.Equals(NameFilter, o.Attributes.Name, StringComparison.OrdinalIgnoreCase)) return false;
      return true;
    }
  }
}

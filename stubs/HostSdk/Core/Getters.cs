// Stand-in for the host application's SDK: the point and object prompts. A point is typed as
// x,y,z or x,y; objects as ids, All, or Enter for the objects already selected.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input.Custom
{
  public class GetPointMouseEventArgs : EventArgs
  {
    internal GetPointMouseEventArgs(RhinoViewport viewport, Point3d point) { Viewport = viewport; Point = point; }
    public RhinoViewport Viewport { get; }
    public Point3d Point { get; }
    /// <summary>
    /// Fixed in this stub: no window point and no key or button down, unlike Rhino, where these
    /// report the cursor's position in the view and the state of Shift, Ctrl and the left button.
    /// </summary>
    public System.Drawing.Point WindowPoint => System.Drawing.Point.Empty;
    public bool ShiftKeyDown => false;
    public bool ControlKeyDown => false;
    public bool LeftButtonDown => false;
    public bool Cancel { get; set; }
  }

  public class GetPointDrawEventArgs : DrawEventArgs
  {
    internal GetPointDrawEventArgs(RhinoViewport viewport, DisplayPipeline display, Point3d point, GetPoint source) : base(viewport, display) { CurrentPoint = point; Source = source; }
    public Point3d CurrentPoint { get; }
    public GetPoint Source { get; }
  }

  public partial class GetPoint : GetBaseClass
  {
    Point3d? m_base_point;
    Line? m_line_constraint;
    Plane? m_plane_constraint;
    Curve m_curve_constraint;
    public event EventHandler<GetPointMouseEventArgs> MouseMove;
    public event EventHandler<GetPointMouseEventArgs> MouseDown;
    public event EventHandler<GetPointDrawEventArgs> DynamicDraw;
    public event EventHandler<GetPointDrawEventArgs> PostDrawObjects;
    public System.Drawing.Color DynamicDrawColor { get; set; } = System.Drawing.Color.Black;
    public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar) => m_base_point = basePoint;
    public bool TryGetBasePoint(out Point3d basePoint) { basePoint = m_base_point ?? Point3d.Unset; return m_base_point.HasValue; }
    /// <summary>
    /// Draws nothing here and only stores the point as the base point, which TryGetBasePoint then
    /// reports, while in Rhino it draws a dynamic line from that point to the cursor.
    /// </summary>
    public void DrawLineFromPoint(Point3d startPoint, bool showDistanceInStatusBar) => m_base_point = startPoint;
    /// <summary>
    /// These settings have empty bodies in this stub, so snaps, ortho, elevator mode, snap arrows
    /// and cursors stay as they are, while in Rhino they change how the point is picked.
    /// </summary>
    public void EnableDrawLineFromPoint(bool enable) { }
    public void PermitObjectSnap(bool permit) { }
    public void PermitOrthoSnap(bool permit) { }
    public void PermitConstraintOptions(bool permit) { }
    public void PermitElevatorMode(int permitMode) { }
    public void EnableCurveSnapArrow(bool drawDirectionArrowAtSnapPoint, bool reverseArrow) { }
    public void EnableSnapToCurves(bool enable) { }
    public void EnableObjectSnapCursors(bool enable) { }
    public void SetCursor(Rhino.UI.CursorStyle cursor) { }
    public bool Constrain(Line line) { m_line_constraint = line; return true; }
    public bool Constrain(Point3d from, Point3d to) => Constrain(new Line(from, to));
    public bool Constrain(Plane plane, bool allowElevator) { m_plane_constraint = plane; return true; }
    public bool Constrain(Curve curve, bool allowPickingPointOffObject) { m_curve_constraint = curve; return true; }
    public void ClearConstraints() { m_line_constraint = null; m_plane_constraint = null; m_curve_constraint = null; }

    public GetResult Get() => Get(false);
    public GetResult Get(bool onMouseUp) => Get(onMouseUp, false);
    /// <summary>
    /// Both arguments are ignored here; in Rhino onMouseUp makes the pick end when the button is
    /// released, and get2DPoint asks for a point in window coordinates.
    /// </summary>
    public GetResult Get(bool onMouseUp, bool get2DPoint) => GetCore();

    protected override GetResult ParseToken(string token)
    {
      var parts = token.Split(',');
      if (parts.Length < 2 || parts.Length > 3) return GetResult.NoResult;
      var values = new double[3];
      for (var i = 0; i < parts.Length; i++)
        if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
          return GetResult.NoResult;
      var point = new Point3d(values[0], values[1], values[2]);
      if (m_line_constraint.HasValue) point = m_line_constraint.Value.ClosestPoint(point, false);
      if (m_plane_constraint.HasValue) point = m_plane_constraint.Value.ClosestPoint(point);
      if (m_curve_constraint != null && m_curve_constraint.ClosestPoint(point, out var t)) point = m_curve_constraint.PointAt(t);
      m_point = point;
      // The typed point stands for the cursor: the getter sees it move there and draws once.
      var viewport = RhinoDoc.ActiveDoc?.Views.ActiveView?.ActiveViewport;
      var mouse = new GetPointMouseEventArgs(viewport, point);
      OnMouseMove(mouse);
      var draw = new GetPointDrawEventArgs(viewport, new DisplayPipeline(viewport), point, this);
      OnDynamicDraw(draw);
      OnPostDrawObjects(draw);
      OnMouseDown(mouse);
      return GetResult.Point;
    }

    protected virtual void OnMouseMove(GetPointMouseEventArgs e) => MouseMove?.Invoke(this, e);
    protected virtual void OnMouseDown(GetPointMouseEventArgs e) => MouseDown?.Invoke(this, e);
    protected virtual void OnDynamicDraw(GetPointDrawEventArgs e) => DynamicDraw?.Invoke(this, e);
    protected virtual void OnPostDrawObjects(GetPointDrawEventArgs e) => PostDrawObjects?.Invoke(this, e);
  }

  public delegate bool GetObjectGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex);

  public partial class GetObject : GetBaseClass
  {
    readonly List<ObjRef> m_objects = new List<ObjRef>();
    GetObjectGeometryFilter m_custom_filter;
    public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
    public GeometryAttributeFilter GeometryAttributeFilter { get; set; }
    /// <summary>
    /// This flag and the ones after it, up to AlreadySelectedObjectSelect, are stored but never
    /// read here, while in Rhino they change what a pick may select.
    /// </summary>
    public bool SubObjectSelect { get; set; } = true;
    public bool GroupSelect { get; set; }
    public bool ChooseOneQuestion { get; set; }
    public bool BottomObjectPreference { get; set; }
    public bool DeselectAllBeforePostSelect { get; set; } = true;
    public bool OneByOnePostSelect { get; set; }
    public bool ReferenceObjectSelect { get; set; } = true;
    public bool InactiveDetailPickEnabled { get; set; }
    public bool AlreadySelectedObjectSelect { get; set; }
    public bool ObjectsWerePreselected { get; private set; }
    bool m_preselect = true;
    public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) => m_preselect = enable;
    public void DisablePreSelect() => m_preselect = false;
    public void EnablePostSelect(bool enable) { }
    public void EnableHighlight(bool enable) { }
    public void EnableUnselectObjectsOnExit(bool enable) { }
    bool m_clear_on_entry = true;
    public void EnableClearObjectsOnEntry(bool enable) => m_clear_on_entry = enable;
    public void EnablePressEnterWhenDonePrompt(bool enable) { }
    public void EnableSelPrevious(bool enable) { }
    public void SetCustomGeometryFilter(GetObjectGeometryFilter filter) => m_custom_filter = filter;
    public virtual bool CustomGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex) => m_custom_filter?.Invoke(rhObject, geometry, componentIndex) ?? true;
    public int ObjectCount => m_objects.Count;
    public ObjRef Object(int index) => m_objects[index];
    public ObjRef[] Objects() => m_objects.ToArray();
    int m_min = 1, m_max = 1;

    public GetResult Get() => GetMultiple(1, 1);
    public GetResult GetMultiple(int minimumNumber, int maximumNumber)
    {
      m_min = minimumNumber;
      m_max = maximumNumber;
      if (m_clear_on_entry) m_objects.Clear();
      ObjectsWerePreselected = false;
      var rc = GetCore();
      return rc;
    }

    // A brep edge (typed id:eN) is a curve, a brep face (id:fN) or a one-face brep a surface, a
    // mesh face is typed id:mN.
    bool Accepts(ObjRef r)
    {
      var o = r.Object();
      if (o == null || !o.IsSelectable()) return false;
      var type = r.m_ci.ComponentIndexType switch
      {
        ComponentIndexType.BrepEdge => ObjectType.Curve | ObjectType.EdgeFilter,
        ComponentIndexType.BrepFace => ObjectType.Surface,
        ComponentIndexType.MeshFace => ObjectType.MeshFace,
        _ => o.ObjectType | (o.Geometry is Brep b ? (b.Faces.Count == 1 ? ObjectType.Surface : ObjectType.PolysrfFilter) : 0)
      };
      if ((type & GeometryFilter) == 0) return false;
      // Only EdgeCurve and ClosedCurve of the attribute filter are checked in this stub; Rhino
      // also applies the other flags, such as OpenCurve or ClosedPolysrf.
      if (GeometryAttributeFilter.HasFlag(GeometryAttributeFilter.EdgeCurve) && o.Geometry is Curve) return false;
      var geometry = r.m_ci.ComponentIndexType == ComponentIndexType.BrepEdge ? r.Curve() : r.m_ci.ComponentIndexType == ComponentIndexType.BrepFace ? r.Face() : o.Geometry;
      if (GeometryAttributeFilter.HasFlag(GeometryAttributeFilter.ClosedCurve) && geometry is Curve c && !c.IsClosed) return false;
      return geometry != null && CustomGeometryFilter(o, geometry, r.m_ci);
    }

    bool Take(IEnumerable<RhinoObject> objects) => Take(objects.Select(o => new ObjRef(o)));
    bool Take(IEnumerable<ObjRef> refs)
    {
      var list = refs.Where(Accepts).ToList();
      if (m_max > 0 && list.Count > m_max) list = list.Take(m_max).ToList();
      if (list.Count == 0 || list.Count < Math.Max(m_min, 1)) return false;
      m_objects.AddRange(list);
      foreach (var r in list) r.Object().Select(true);
      return true;
    }

    protected override GetResult OnEnter()
    {
      // objects kept from an earlier pass (clearing on entry off) are taken as they are
      if (m_objects.Count > 0 && m_objects.Count >= m_min) return GetResult.Object;
      var doc = RhinoDoc.ActiveDoc;
      if (doc == null || !m_preselect) return GetResult.NoResult;
      if (Take(doc.Objects.GetSelectedObjects(false, false)))
      {
        ObjectsWerePreselected = true;
        return GetResult.Object;
      }
      return GetResult.NoResult;
    }

    protected override GetResult ParseToken(string token)
    {
      var doc = RhinoDoc.ActiveDoc;
      if (doc == null) return GetResult.NoResult;
      if (token.Equals("All", StringComparison.OrdinalIgnoreCase))
        return Take(doc.Objects) ? GetResult.Object : NoneFound();
      var found = new List<ObjRef>();
      foreach (var part in token.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
      {
        var colon = part.IndexOf(':');
        if (!Guid.TryParse(colon < 0 ? part : part.Substring(0, colon), out var id)) return GetResult.NoResult;
        var obj = doc.Objects.FindId(id);
        if (obj == null) continue;
        var ci = ComponentIndex.Unset;
        if (colon >= 0)
        {
          var sub = part.Substring(colon + 1);
          var kind = sub.Length < 2 ? ' ' : char.ToLowerInvariant(sub[0]);
          if (!int.TryParse(sub.Substring(Math.Min(1, sub.Length)), out var index) || "efm".IndexOf(kind) < 0) return GetResult.NoResult;
          ci = new ComponentIndex(kind == 'e' ? ComponentIndexType.BrepEdge : kind == 'f' ? ComponentIndexType.BrepFace : ComponentIndexType.MeshFace, index);
        }
        found.Add(new ObjRef(obj, ci));
      }
      return Take(found) ? GetResult.Object : NoneFound();
    }

    GetResult NoneFound()
    {
      RhinoApp.WriteLine("No objects of the wanted kind were found.");
      return GetResult.NoResult;
    }
  }

  [Flags]
  public enum GeometryAttributeFilter
  {
    WireCurve = 1, EdgeCurve = 2, ClosedCurve = 4, OpenCurve = 8, SeamEdge = 16, ManifoldEdge = 32, NonManifoldEdge = 64, MatedEdge = 112, SurfaceBoundaryEdge = 128, TrimmingBoundaryEdge = 256, BoundaryEdge = 384,
    ClosedSurface = 512, OpenSurface = 1024, TrimmedSurface = 2048, UntrimmedSurface = 4096, SubSurface = 8192, TopSurface = 16384, ManifoldPolysrf = 32768, NonManifoldPolysrf = 65536, ClosedPolysrf = 131072, OpenPolysrf = 262144,
    ClosedMesh = 524288, OpenMesh = 1048576, BoundaryInnerLoop = 2097152, MateableEdge = 4194304, BoundaryOuterLoop = 8388608, AcceptAllAttributes = 0
  }
}

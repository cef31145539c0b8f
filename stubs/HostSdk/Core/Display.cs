// Stand-in for the host application's SDK: views, viewports, display conduits and the display
// pipeline. Nothing is drawn: Redraw calls each enabled conduit once with a pipeline that draws
// nothing, so the plug-in's drawing code runs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
  public enum DefinedViewportProjection { None = 0, Top = 1, Bottom = 2, Left = 3, Right = 4, Front = 5, Back = 6, Perspective = 7, TwoPointPerspective = 8, Parallel = 9 }
  public enum ViewTypeFilter { None = 0, Model = 1, Page = 2, UVEditor = 4, BlockEditor = 8, ModelStyleViews = 9, All = 15 }

  public partial class RhinoViewport
  {
    Plane m_cplane = Plane.WorldXY;
    internal RhinoViewport(RhinoView parent, string name, bool parallel)
    {
      ParentView = parent; Name = name; IsParallelProjection = parallel;
      if (parallel) { CameraLocation = new Point3d(0, 0, 100); CameraDirection = new Vector3d(0, 0, -1); CameraUp = Vector3d.YAxis; }
      else { CameraLocation = new Point3d(100, -100, 100); CameraDirection = new Vector3d(-1, 1, -1); }
    }
    public RhinoView ParentView { get; }
    public Guid Id { get; } = Guid.NewGuid();
    public string Name { get; set; }
    public bool IsParallelProjection { get; private set; }
    public bool IsPerspectiveProjection => !IsParallelProjection;
    public bool IsPlanView => IsParallelProjection && CameraDirection.IsParallelTo(-m_cplane.ZAxis) == 1;
    public Point3d CameraLocation { get; private set; }
    public Vector3d CameraDirection { get; private set; }
    public Point3d CameraTarget => CameraLocation + CameraDirection;
    public Vector3d CameraUp { get; set; } = Vector3d.ZAxis;
    public Vector3d CameraZ => -CameraDirection / CameraDirection.Length;
    public Vector3d CameraX => Vector3d.CrossProduct(CameraDirection, CameraUp);
    public Vector3d CameraY => Vector3d.CrossProduct(CameraZ, CameraX);
    public Size Size { get; set; } = new Size(800, 600);
    public Rectangle Bounds => new Rectangle(System.Drawing.Point.Empty, Size);
    public Plane ConstructionPlane() => m_cplane;
    public void SetConstructionPlane(Plane plane) => m_cplane = plane;
    public void SetConstructionPlane(ConstructionPlane cplane) => m_cplane = cplane.Plane;
    /// <summary>
    /// The updateTargetLocation and updateCameraLocation flags on these setters are ignored; the
    /// stub keeps only a location and a direction, so the target always follows from those two.
    /// </summary>
    public void SetCameraLocation(Point3d cameraLocation, bool updateTargetLocation) => CameraLocation = cameraLocation;
    public void SetCameraDirection(Vector3d cameraDirection, bool updateTargetLocation) => CameraDirection = cameraDirection;
    public void SetCameraTarget(Point3d targetLocation, bool updateCameraLocation) => CameraDirection = targetLocation - CameraLocation;
    public bool SetCameraLocations(Point3d targetLocation, Point3d cameraLocation) { CameraLocation = cameraLocation; CameraDirection = targetLocation - cameraLocation; return true; }
    /// <summary>
    /// Only the projection flag changes here; the frustum and lens arguments are ignored and the
    /// camera is left where it was.
    /// </summary>
    public bool ChangeToParallelProjection(bool symmetricFrustum) { IsParallelProjection = true; return true; }
    public bool ChangeToPerspectiveProjection(bool symmetricFrustum, double lensLength) { IsParallelProjection = false; return true; }
    /// <summary>
    /// Both zoom calls report success without moving the camera, unlike Rhino, which refits the
    /// view.
    /// </summary>
    public bool ZoomExtents() => true;
    public bool ZoomBoundingBox(BoundingBox box) => true;
    /// <summary>
    /// Always the identity here, whatever systems are asked for, unlike Rhino, which builds the
    /// real world, camera, clip or screen transform.
    /// </summary>
    public Transform GetTransform(CoordinateSystem sourceSystem, CoordinateSystem destinationSystem) => Transform.Identity;
    /// <summary>
    /// No projection is computed: the line is vertical through the screen coordinates taken as
    /// world X and Y. The client and world conversions below likewise just copy or drop
    /// coordinates, with a fixed scale of one pixel per unit.
    /// </summary>
    public bool GetFrustumLine(double screenX, double screenY, out Line worldLine) { worldLine = new Line(new Point3d(screenX, screenY, 1000), new Point3d(screenX, screenY, -1000)); return true; }
    public Point2d WorldToClient(Point3d worldPoint) => new Point2d(worldPoint.X, worldPoint.Y);
    public Point3d ClientToWorld(Point2d clientPoint) => new Point3d(clientPoint.X, clientPoint.Y, 0);
    public bool GetWorldToScreenScale(Point3d pointInFrustum, out double pixelsPerUnit) { pixelsPerUnit = 1.0; return true; }
    public Point3d[] GetNearRect() => new[] { new Point3d(-400, -300, 0), new Point3d(400, -300, 0), new Point3d(-400, 300, 0), new Point3d(400, 300, 0) };
    public Point3d[] GetFarRect() => GetNearRect();
  }

  public enum CoordinateSystem { World = 0, Camera = 1, Clip = 2, Screen = 3 }

  public partial class ConstructionPlane
  {
    public Plane Plane { get; set; } = Plane.WorldXY;
    public string Name { get; set; }
  }

  public partial class RhinoView
  {
    internal RhinoView(RhinoDoc doc, string name, bool parallel)
    {
      Document = doc;
      MainViewport = new RhinoViewport(this, name, parallel);
    }
    public RhinoDoc Document { get; }
    public RhinoViewport MainViewport { get; }
    public virtual RhinoViewport ActiveViewport => MainViewport;
    public Guid ActiveViewportID => ActiveViewport.Id;
    static uint g_next_serial = 1;
    public uint RuntimeSerialNumber { get; } = g_next_serial++;
    public Size Size => MainViewport.Size;
    public Size ClientRectangle => MainViewport.Size;
    public bool Maximized { get; set; }
    public bool Floating { get; set; }
    public DisplayPipeline DisplayPipeline => new DisplayPipeline(ActiveViewport);
    public void Redraw() => Document.Views.Redraw();
    public void ShowToast(string message) => RhinoApp.WriteLine(message);
    public void ShowToast(string message, int timeOutMilliseconds) => ShowToast(message);
  }

  /// <summary>A page (layout) view; its viewport is the page's own.</summary>
  public partial class RhinoPageView : RhinoView
  {
    string m_page_name;
    internal RhinoPageView(RhinoDoc doc, string name) : base(doc, name, true) { m_page_name = name; }
    /// <summary>Renaming a page raises the view Rename event.</summary>
    public string PageName { get => m_page_name; set { if (m_page_name == value) return; m_page_name = value; RaiseRename(this); } }
    /// <summary>The page's place among the document's pages; setting it moves the page there.</summary>
    public int PageNumber { get => Array.IndexOf(Document.Views.GetPageViews(), this); set => Document.Views.MovePage(this, value); }
    public double PageWidth { get; set; }
    public double PageHeight { get; set; }
  }

  public partial class DrawEventArgs : EventArgs
  {
    public DrawEventArgs(RhinoViewport viewport, DisplayPipeline display) { Viewport = viewport; Display = display; }
    public RhinoViewport Viewport { get; }
    public DisplayPipeline Display { get; }
    public RhinoDoc RhinoDoc => Viewport?.ParentView?.Document ?? RhinoDoc.ActiveDoc;
  }
  public partial class DrawForegroundEventArgs : DrawEventArgs
  {
    internal DrawForegroundEventArgs(RhinoViewport viewport, DisplayPipeline display) : base(viewport, display) { }
    public bool WorldAxesDrawn => false;
  }
  public partial class CalculateBoundingBoxEventArgs : DrawEventArgs
  {
    BoundingBox m_box = BoundingBox.Empty;
    internal CalculateBoundingBoxEventArgs(RhinoViewport viewport, DisplayPipeline display) : base(viewport, display) { }
    public BoundingBox BoundingBox => m_box;
    public void IncludeBoundingBox(BoundingBox box) => m_box.Union(box);
  }
  public partial class DrawObjectEventArgs : DrawEventArgs
  {
    internal DrawObjectEventArgs(RhinoViewport viewport, DisplayPipeline display, RhinoObject obj) : base(viewport, display) { RhinoObject = obj; }
    public RhinoObject RhinoObject { get; }
    public bool DrawObject { get; set; } = true;
  }
  public partial class CullObjectEventArgs : DrawEventArgs
  {
    internal CullObjectEventArgs(RhinoViewport viewport, DisplayPipeline display, RhinoObject obj) : base(viewport, display) { RhinoObject = obj; }
    public RhinoObject RhinoObject { get; }
    public bool CullObject { get; set; }
  }

  /// <summary>The display pipeline: every draw call is accepted and draws nothing.</summary>
  public partial class DisplayPipeline
  {
    readonly Stack<Transform> m_transforms = new Stack<Transform>();
    internal DisplayPipeline(RhinoViewport viewport) { Viewport = viewport; }
    public RhinoViewport Viewport { get; }
    public Transform ModelTransform { get; set; } = Transform.Identity;
    public int DefaultCurveThickness => 1;
    /// <summary>
    /// Always false in this stub, so drawing loops never stop early.
    /// </summary>
    public bool InterruptDrawing() => false;
    public void PushModelTransform(Transform xform) { m_transforms.Push(ModelTransform); ModelTransform = ModelTransform * xform; }
    public void PopModelTransform() { if (m_transforms.Count > 0) ModelTransform = m_transforms.Pop(); }
    public void DrawPoint(Point3d point) { }
    public void DrawPoint(Point3d point, Color color) { }
    public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) { }
    public void DrawPoint(Point3d point, PointStyle style, Color strokeColor, Color fillColor, float radius, float strokeWidth, float secondarySize, float rotationRadians, bool diameterIsInPixels, bool autoScaleForDpi) { }
    public void DrawPoints(IEnumerable<Point3d> points, PointStyle style, int radius, Color color) { }
    public void DrawLine(Line line, Color color) { }
    public void DrawLine(Line line, Color color, int thickness) { }
    public void DrawLine(Point3d from, Point3d to, Color color) { }
    public void DrawLine(Point3d from, Point3d to, Color color, int thickness) { }
    public void DrawLines(IEnumerable<Line> lines, Color color) { }
    public void DrawLines(IEnumerable<Line> lines, Color color, int thickness) { }
    public void DrawDottedLine(Point3d from, Point3d to, Color color) { }
    public void DrawDottedLine(Line line, Color color) { }
    public void DrawPolyline(IEnumerable<Point3d> polyline, Color color) { }
    public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness) { }
    public void DrawCurve(Curve curve, Color color) { }
    public void DrawCurve(Curve curve, Color color, int thickness) { }
    public void DrawSurface(Surface surface, Color wireColor, int wireDensity) { }
    public void DrawBrepWires(Brep brep, Color color) { }
    public void DrawBrepWires(Brep brep, Color color, int wireDensity) { }
    public void DrawBrepShaded(Brep brep, DisplayMaterial material) { }
    public void DrawMeshWires(Mesh mesh, Color color) { }
    public void DrawMeshWires(Mesh mesh, Color color, int thickness) { }
    public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
    public void DrawMeshFalseColors(Mesh mesh) { }
    public void DrawSubDWires(SubD subd, Color color, float thickness) { }
    public void DrawSubDShaded(SubD subd, DisplayMaterial material) { }
    public void DrawObject(RhinoObject rhinoObject) { }
    public void DrawObject(RhinoObject rhinoObject, Transform xform) { }
    public void DrawDot(Point3d worldPosition, string text) { }
    public void DrawDot(Point3d worldPosition, string text, Color dotColor, Color textColor) { }
    public void Draw2dText(string text, Color color, Point3d worldPoint, bool middleJustified) { }
    public void Draw2dText(string text, Color color, Point3d worldPoint, bool middleJustified, int height) { }
    public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified) { }
    public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height) { }
    public void Draw2dLine(PointF from, PointF to, Color color, float thickness) { }
    public void DrawArrow(Line line, Color color) { }
    public void DrawCircle(Circle circle, Color color) { }
    public void DrawCircle(Circle circle, Color color, int thickness) { }
    public void DrawBox(BoundingBox box, Color color) { }
    public void DrawBox(BoundingBox box, Color color, int thickness) { }
    public void DrawDirectionArrow(Point3d location, Vector3d direction, Color color) { }
  }

  public enum PointStyle { Simple = 1, ControlPoint = 2, ActivePoint = 3, X = 50, RoundSimple = 20, RoundControlPoint = 21, RoundActivePoint = 22, Square = 4, Circle = 5, Triangle = 6, Heart = 7, Chevron = 8, Clover = 9, Tag = 10, Asterisk = 11, Pin = 12, ArrowTail = 13, ArrowTip = 14 }

  public partial class DisplayMaterial
  {
    public DisplayMaterial() { }
    public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
    public DisplayMaterial(Color diffuse, double transparency) { Diffuse = diffuse; Transparency = transparency; }
    public Color Diffuse { get; set; } = Color.White;
    public Color Specular { get; set; } = Color.White;
    public Color Emission { get; set; } = Color.Black;
    public Color Ambient { get; set; } = Color.Black;
    public double Transparency { get; set; }
    public double Shine { get; set; }
    public bool IsTwoSided { get; set; }
    public Color BackDiffuse { get; set; } = Color.White;
  }

  /// <summary>A conduit is called once per redraw of the document's views while enabled.</summary>
  public abstract partial class DisplayConduit
  {
    static readonly List<DisplayConduit> g_enabled = new List<DisplayConduit>();
    bool m_enabled;
    public bool Enabled
    {
      get => m_enabled;
      set
      {
        if (m_enabled == value) return;
        m_enabled = value;
        if (value) g_enabled.Add(this); else g_enabled.Remove(this);
      }
    }
    public DisplayConduitSpaceFilter SpaceFilter { get; set; }
    public Guid ViewportFilter { get; set; }
    public Guid GeometryFilter { get; set; }
    protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e) { }
    protected virtual void CalculateBoundingBoxZoomExtents(CalculateBoundingBoxEventArgs e) { }
    protected virtual void PreDrawObjects(DrawEventArgs e) { }
    protected virtual void PreDrawObject(DrawObjectEventArgs e) { }
    protected virtual void ObjectCulling(CullObjectEventArgs e) { }
    protected virtual void PostDrawObjects(DrawEventArgs e) { }
    protected virtual void DrawForeground(DrawEventArgs e) { }
    protected virtual void DrawOverlay(DrawEventArgs e) { }

    /// <summary>
    /// Unlike Rhino, this stub ignores SpaceFilter, ViewportFilter and GeometryFilter and calls
    /// each conduit for one viewport only. It also discards what the handlers set: CullObject and
    /// DrawObject do not change which objects are passed on, and the bounding boxes gathered are
    /// thrown away.
    /// </summary>
    internal static void DrawAll(RhinoDoc doc, RhinoViewport viewport)
    {
      foreach (var c in g_enabled.ToList())
      {
        var pipeline = new DisplayPipeline(viewport);
        c.CalculateBoundingBox(new CalculateBoundingBoxEventArgs(viewport, pipeline));
        c.CalculateBoundingBoxZoomExtents(new CalculateBoundingBoxEventArgs(viewport, pipeline));
        c.PreDrawObjects(new DrawEventArgs(viewport, pipeline));
        foreach (var obj in doc.Objects.Where(o => !o.IsHidden))
        {
          c.ObjectCulling(new CullObjectEventArgs(viewport, pipeline, obj));
          c.PreDrawObject(new DrawObjectEventArgs(viewport, pipeline, obj));
        }
        c.PostDrawObjects(new DrawEventArgs(viewport, pipeline));
        c.DrawForeground(new DrawForegroundEventArgs(viewport, pipeline));
        c.DrawOverlay(new DrawEventArgs(viewport, pipeline));
      }
    }
  }

  public enum DisplayConduitSpaceFilter { None = 0, ModelSpace = 1, PageSpace = 2 }
}

namespace Rhino.DocObjects.Tables
{
  using Rhino.Display;

  public partial class ViewTable : IEnumerable<RhinoView>
  {
    readonly RhinoDoc m_doc;
    readonly List<RhinoView> m_views = new List<RhinoView>();
    RhinoView m_active;
    internal ViewTable(RhinoDoc doc)
    {
      m_doc = doc;
      m_views.Add(new RhinoView(doc, "Top", true));
      m_views.Add(new RhinoView(doc, "Front", true));
      m_views.Add(new RhinoView(doc, "Right", true));
      m_views.Add(m_active = new RhinoView(doc, "Perspective", false));
    }
    public RhinoDoc Document => m_doc;
    public bool RedrawEnabled { get; set; } = true;
    public RhinoView ActiveView { get => m_active; set { if (value != null && value != m_active) { m_active = value; RhinoView.RaiseSetActive(value); } } }
    public int RedrawCount { get; private set; }
    /// <summary>Calls each enabled display conduit once, for the active view.</summary>
    public void Redraw()
    {
      if (!RedrawEnabled) return;
      RedrawCount++;
      DisplayConduit.DrawAll(m_doc, m_active.ActiveViewport);
    }
    /// <summary>
    /// The compareCaptions argument is ignored.
    /// </summary>
    public RhinoView Find(string mainViewportName, bool compareCaptions) => m_views.FirstOrDefault(v => string.Equals(v.MainViewport.Name, mainViewportName, StringComparison.OrdinalIgnoreCase));
    public RhinoView Find(Guid mainViewportId) => m_views.FirstOrDefault(v => v.MainViewport.Id == mainViewportId);
    public RhinoView[] GetViewList(bool includeStandardViews, bool includePageViews) => m_views.Where(v => v is RhinoPageView ? includePageViews : includeStandardViews).ToArray();
    public RhinoView[] GetViewList(ViewTypeFilter filter) => GetViewList((filter & ViewTypeFilter.Model) != 0, (filter & ViewTypeFilter.Page) != 0);
    public RhinoView[] GetStandardRhinoViews() => GetViewList(true, false);
    public RhinoPageView[] GetPageViews() => m_views.OfType<RhinoPageView>().ToArray();
    public RhinoPageView AddPageView(string title) => AddPageView(title, 297, 210);
    public RhinoPageView AddPageView(string title, double pageWidth, double pageHeight)
    {
      var page = new RhinoPageView(m_doc, string.IsNullOrEmpty(title) ? $"Page {GetPageViews().Length + 1}" : title) { PageWidth = pageWidth, PageHeight = pageHeight };
      m_views.Add(page);
      RhinoView.RaiseCreate(page);
      return page;
    }
    internal bool Remove(RhinoView view)
    {
      if (!m_views.Remove(view)) return false;
      if (m_active == view) m_active = m_views.FirstOrDefault(v => !(v is RhinoPageView)) ?? m_views.FirstOrDefault();
      RhinoView.RaiseDestroy(view);
      return true;
    }
    internal void MovePage(RhinoPageView page, int number)
    {
      var pages = GetPageViews().ToList();
      if (!pages.Remove(page)) return;
      pages.Insert(Math.Max(0, Math.Min(number, pages.Count)), page);
      m_views.RemoveAll(v => v is RhinoPageView);
      m_views.AddRange(pages);
      RhinoPageView.RaisePropertiesChange(page);
    }
    public IEnumerator<RhinoView> GetEnumerator() => m_views.ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class LayerTable : IEnumerable<Layer>
  {
    readonly RhinoDoc m_doc;
    readonly List<Layer> m_layers = new List<Layer>();
    internal LayerTable(RhinoDoc doc)
    {
      m_doc = doc;
      Add(new Layer { Name = "Default", Color = Color.Black });
    }
    public RhinoDoc Document => m_doc;
    public int Count => m_layers.Count;
    public int ActiveCount => m_layers.Count(l => !l.IsDeleted);
    public Layer this[int index] => m_layers[index];
    public int CurrentLayerIndex { get; private set; }
    public Layer CurrentLayer => m_layers[CurrentLayerIndex];
    public bool SetCurrentLayerIndex(int layerIndex, bool quiet)
    {
      if (layerIndex < 0 || layerIndex >= m_layers.Count || m_layers[layerIndex].IsDeleted) return false;
      CurrentLayerIndex = layerIndex;
      return true;
    }
    public int Add(Layer layer)
    {
      if (layer == null || string.IsNullOrEmpty(layer.Name) || FindName(layer.Name) != null) return -1;
      var copy = layer.Duplicate();
      copy.Index = m_layers.Count;
      copy.Document = m_doc;
      if (copy.Id == Guid.Empty) copy.Id = Guid.NewGuid();
      m_layers.Add(copy);
      m_doc.OnLayerTableEvent(new LayerTableEventArgs(m_doc, LayerTableEventType.Added, copy.Index, null));
      return copy.Index;
    }
    public int Add(string layerName, Color layerColor) => Add(new Layer { Name = layerName, Color = layerColor });
    public Layer FindIndex(int index) => index >= 0 && index < m_layers.Count ? m_layers[index] : null;
    public Layer FindId(Guid id) => m_layers.FirstOrDefault(l => l.Id == id);
    public Layer FindName(string layerName) => m_layers.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));
    /// <summary>
    /// The startIndex argument is ignored.
    /// </summary>
    public Layer FindName(string layerName, int startIndex) => FindName(layerName);
    /// <summary>
    /// ignoreDeletedLayers is ignored in both overloads: lookup by name always skips deleted
    /// layers, and lookup by id never does.
    /// </summary>
    public int Find(string layerName, bool ignoreDeletedLayers) => FindName(layerName)?.Index ?? -1;
    public int Find(Guid layerId, bool ignoreDeletedLayers) => FindId(layerId)?.Index ?? -1;
    /// <summary>
    /// This stub has no parent paths, so the full path is just the layer name. A path such as
    /// Parent::Child matches only a layer with that literal name, unlike Rhino.
    /// </summary>
    public int FindByFullPath(string layerPath, int notFoundReturnValue) => FindName(layerPath)?.Index ?? notFoundReturnValue;
    public bool Modify(Layer newSettings, int layerIndex, bool quiet)
    {
      var layer = FindIndex(layerIndex);
      if (layer == null || newSettings == null) return false;
      var old = layer.Duplicate();
      layer.CopyFrom(newSettings);
      m_doc.OnLayerTableEvent(new LayerTableEventArgs(m_doc, LayerTableEventType.Modified, layerIndex, old));
      return true;
    }
    public bool Modify(Layer newSettings, Guid layerId, bool quiet) => Modify(newSettings, FindId(layerId)?.Index ?? -1, quiet);
    public bool Delete(int layerIndex, bool quiet)
    {
      var layer = FindIndex(layerIndex);
      if (layer == null || layerIndex == CurrentLayerIndex) return false;
      layer.IsDeleted = true;
      foreach (var o in m_doc.Objects.Where(o => o.Attributes.LayerIndex == layerIndex).ToList()) m_doc.Objects.Delete(o, true);
      m_doc.OnLayerTableEvent(new LayerTableEventArgs(m_doc, LayerTableEventType.Deleted, layerIndex, null));
      return true;
    }
    public bool Delete(Layer layer, bool quiet) => Delete(layer.Index, quiet);
    public IEnumerator<Layer> GetEnumerator() => m_layers.Where(l => !l.IsDeleted).ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public enum LayerTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4, Current = 5 }
  public class LayerTableEventArgs : EventArgs
  {
    internal LayerTableEventArgs(RhinoDoc doc, LayerTableEventType type, int index, Layer old) { Document = doc; EventType = type; LayerIndex = index; OldState = old; }
    public RhinoDoc Document { get; }
    public LayerTableEventType EventType { get; }
    public int LayerIndex { get; }
    public Layer NewState => Document.Layers.FindIndex(LayerIndex);
    public Layer OldState { get; }
  }
}

namespace Rhino.DocObjects
{
  public partial class Layer
  {
    public string Name { get; set; }
    /// <summary>
    /// Ignores ParentLayerId; Rhino joins parent names into the full path.
    /// </summary>
    public string FullPath => Name;
    public int Index { get; internal set; } = -1;
    public Guid Id { get; set; }
    public Guid ParentLayerId { get; set; }
    public Color Color { get; set; } = Color.Black;
    public bool IsVisible { get; set; } = true;
    public bool IsLocked { get; set; }
    public bool IsDeleted { get; internal set; }
    public bool IsExpanded { get; set; }
    public int LinetypeIndex { get; set; } = -1;
    public int RenderMaterialIndex { get; set; } = -1;
    public double PlotWeight { get; set; }
    public Color PlotColor { get; set; } = Color.Black;
    public RhinoDoc Document { get; internal set; }
    public static Layer GetDefaultLayerProperties() => new Layer();
    public Layer Duplicate() => (Layer)MemberwiseClone();
    internal void CopyFrom(Layer other)
    {
      var index = Index; var id = Id; var doc = Document;
      foreach (var p in typeof(Layer).GetProperties().Where(p => p.CanWrite && p.GetSetMethod(true) != null))
        p.SetValue(this, p.GetValue(other));
      Index = index; Id = id; Document = doc;
    }
    public bool CommitChanges() => Document?.Layers.Modify(this, Index, true) ?? false;
    public override string ToString() => Name;
  }
}

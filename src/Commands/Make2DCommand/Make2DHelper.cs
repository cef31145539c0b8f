using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Commands.Commands.Make2DCommand
{
  /// <summary>
  /// Makes the 2-D drawing: projects the selected objects' curves, edges and points parallel to a
  /// view's camera direction, then lays the flattened result on a plane at an offset and adds it
  /// to the document. Output of a block instance carries Make2DBlockData naming its block.
  /// </summary>
  class Make2DHelper
  {
    readonly RhinoDoc _doc;
    readonly ObjRef[] _objects;
    readonly ClippingPlaneObject[] _clippers;
    readonly Guid _excludeViewportId;
    readonly bool _showIntersections;
    Make2DProperties _model;
    Polyline _viewRect;
    bool _parallel;

    // The last computed drawing: flattened geometry in camera coordinates and its source object.
    readonly List<(GeometryBase geometry, RhinoObject source)> _drawing = new List<(GeometryBase, RhinoObject)>();
    Polyline _drawingRect;
    BoundingBox _placed = BoundingBox.Empty;
    BoundingBox _annotationBox = BoundingBox.Empty;

    public Make2DHelper(RhinoDoc doc, ObjRef[] objects, ClippingPlaneObject[] clippers, Make2DProperties model, Polyline viewRect, bool parallel, bool showIntersections, Guid excludeViewportId)
    {
      _doc = doc;
      _objects = objects ?? new ObjRef[0];
      _clippers = clippers ?? new ClippingPlaneObject[0];
      _showIntersections = showIntersections;
      _excludeViewportId = excludeViewportId;
      UpdateProperties(model, parallel, viewRect);
    }

    public void UpdateProperties(Make2DProperties model, bool parallel, Polyline viewRect)
    {
      _model = model;
      _parallel = parallel;
      _viewRect = viewRect;
    }

    /// <summary>A parallel view looking down the plane's normal at the box's center, fitted to the box.</summary>
    public static ViewportInfo GetPlanView(Plane plane, BoundingBox box)
    {
      var view = new ViewportInfo();
      view.ChangeToParallelProjection(true);
      var size = box.IsValid ? box.Diagonal.Length : 1.0;
      view.SetCameraUp(plane.YAxis);
      view.SetCameraDirection(-plane.ZAxis);
      view.SetCameraLocation((box.IsValid ? box.Center : plane.Origin) + size * plane.ZAxis);
      view.SetFrustum(-size / 2, size / 2, -size / 2, size / 2, size / 100, size * 2);
      return view;
    }

    public static ViewportInfo GetPlanView(RhinoViewport viewport, Plane plane, BoundingBox box) => GetPlanView(plane, box);

    /// <summary>A view down the (1,1,-1) diagonal, as a default perspective-like view of the box.</summary>
    public static ViewportInfo GetPerspectiveView(BoundingBox box)
    {
      var plane = new Plane(box.IsValid ? box.Center : Point3d.Origin, new Vector3d(-1, -1, 1));
      var view = GetPlanView(plane, box);
      view.ChangeToPerspectiveProjection(box.IsValid ? box.Diagonal.Length : 1.0, true, 50);
      return view;
    }

    public BoundingBox AnnotationBoxWorldAxisViews()
    {
      var box = BoundingBox.Empty;
      foreach (var o in _objects)
        if (o.Geometry() != null) box.Union(o.Geometry().GetBoundingBox(true));
      return box;
    }

    public void SetWorldAnnotationBoundingBox(BoundingBox box) => _annotationBox = box;

    /// <summary>The box of everything drawn so far, on the drawing plane.</summary>
    public BoundingBox Make2DBoundingBox() => _placed;

    static IEnumerable<GeometryBase> DrawnParts(GeometryBase g)
    {
      switch (g)
      {
        case Curve c: yield return c.DuplicateCurve(); break;
        case Brep b: foreach (var e in b.Edges) yield return e.ToNurbsCurve(); break;
        case Extrusion x: foreach (var e in x.ToBrep().Edges) yield return e.ToNurbsCurve(); break;
        case Surface s: foreach (var e in s.ToBrep().Edges) yield return e.ToNurbsCurve(); break;
        case Mesh m: for (var i = 0; i < m.TopologyEdges.Count; i++) yield return new LineCurve(m.TopologyEdges.EdgeLine(i)); break;
        case Rhino.Geometry.Point p: yield return new Rhino.Geometry.Point(p.Location); break;
      }
    }

    /// <summary>A block instance is drawn as its definition's objects, placed by the instance.</summary>
    static IEnumerable<GeometryBase> DrawnParts(RhinoObject source)
    {
      var definition = (source as InstanceObject)?.InstanceDefinition;
      if (definition == null)
        return DrawnParts(source.Geometry);
      var xform = ((InstanceObject)source).InstanceXform;
      return definition.GetObjects().SelectMany(DrawnParts).Where(part => part.Transform(xform)).ToList();
    }

    /// <summary>Flattens the objects into the view's camera coordinates; fails when nothing can be drawn.</summary>
    public bool ComputeHld(ViewportInfo view, string message, out string error)
    {
      RhinoApp.WriteLine(message);
      error = null;
      _drawing.Clear();
      var toCamera = Transform.Scale(Plane.WorldXY, 1, 1, 0) * view.GetXform(CoordinateSystem.World, CoordinateSystem.Camera);
      foreach (var objref in _objects)
      {
        var source = objref.Object();
        if (source?.Geometry == null) continue;
        foreach (var part in DrawnParts(source))
          if (part.Transform(toCamera)) _drawing.Add((part, source));
      }
      _drawingRect = null;
      if (_viewRect != null && _viewRect.Count > 1)
      {
        _drawingRect = new Polyline(_viewRect);
        _drawingRect.Transform(toCamera);
      }
      if (_drawing.Count == 0)
        error = Localization.LocalizeString("Make2D found nothing to draw.", 806);
      return error == null;
    }

    int OutputLayer(RhinoObject source)
    {
      if (_model.OutputProperties == OutputProperties.MaintainSourceLayers)
        return source.Attributes.LayerIndex;
      var layer = _doc.Layers.FindName(_model.LayerName);
      return layer?.Index ?? _doc.Layers.Add(_model.LayerName, Color.Black);
    }

    /// <summary>Lays the last drawing on the plane at the offset, scaled by the factor.</summary>
    public void Draw2D(Point2d offset, Plane plane, JustificationStyle justification, double scale, bool drawViewRect) => Place(offset, plane, justification, box => scale, drawViewRect);

    /// <summary>Lays the last drawing on the plane at the offset, scaled to fit the size.</summary>
    public void Draw2D(Point2d offset, Plane plane, JustificationStyle justification, Vector2d fit, bool drawViewRect) =>
      Place(offset, plane, justification, box => Math.Min(box.Diagonal.X > 0 ? fit.X / box.Diagonal.X : 1, box.Diagonal.Y > 0 ? fit.Y / box.Diagonal.Y : 1), drawViewRect);

    void Place(Point2d offset, Plane plane, JustificationStyle justification, Func<BoundingBox, double> scaleOf, bool drawViewRect)
    {
      var box = BoundingBox.Empty;
      foreach (var (g, _) in _drawing) box.Union(g.GetBoundingBox(true));
      if (!box.IsValid) return;
      var anchor = justification == JustificationStyle.Centered ? box.Center : box.Min;
      var scale = scaleOf(box);
      var xform = Transform.PlaneToPlane(Plane.WorldXY, plane) * Transform.Translation(offset.X, offset.Y, 0) * Transform.Scale(Point3d.Origin, scale) * Transform.Translation(-anchor.X, -anchor.Y, 0);

      var placed = new List<(GeometryBase, RhinoObject)>(_drawing);
      if (drawViewRect && _model.ShowViewRectangle && _drawingRect != null)
        placed.Add((new PolylineCurve(_drawingRect), null));
      foreach (var (geometry, source) in placed)
      {
        var g = geometry.Duplicate();
        g.Transform(xform);
        var attributes = _doc.CreateDefaultAttributes();
        attributes.LayerIndex = source == null ? OutputLayer(_objects[0].Object()) : OutputLayer(source);
        if (source != null && _model.OutputProperties == OutputProperties.FromInputObjects)
        {
          attributes.ColorSource = ObjectColorSource.ColorFromObject;
          attributes.ObjectColor = source.Attributes.DrawColor(_doc);
        }
        if ((source as InstanceObject)?.InstanceDefinition is InstanceDefinition block)
          attributes.UserData.Add(new Make2DBlockData(block.Name, source.Id));
        _doc.Objects.Add(g, attributes);
        _placed.Union(g.GetBoundingBox(true));
      }
    }
  }
}

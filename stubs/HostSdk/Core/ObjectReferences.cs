// Stand-in for the host application's SDK: object references with sub-object components, object
// and document members, area mass properties, OBJ export and the getters' extra members used by
// the modelling commands.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI.Gumball;

namespace Rhino
{
  public partial class RhinoDoc
  {
    public SubDComponentLocation SubDAppearance { get; set; } = SubDComponentLocation.Surface;
  }
}

namespace Rhino.DocObjects
{
  public partial class ObjRef
  {
    public void SetSelectionComponent(ComponentIndex componentIndex) => m_ci = componentIndex;
    /// <summary>
    /// This stub returns the document's active view, not the view the selection was made in as
    /// Rhino does, so with several views open the answer can differ.
    /// </summary>
    public RhinoView SelectionView() => Object()?.Document?.Views.ActiveView;
    public ClippingPlaneSurface ClippingPlaneSurface() => Geometry() as ClippingPlaneSurface;
  }

  public partial class RhinoObject
  {
    /// <summary>The gumball sits at the centre of the object's bounding box, on world axes.</summary>
    public bool TryGetGumballFrame(out GumballFrame frame)
    {
      frame = new GumballFrame { Plane = new Plane(GetBoundingBox().Center, Vector3d.ZAxis) };
      return Geometry != null;
    }
  }
}

namespace Rhino.Geometry
{
  /// <summary>Area properties. Kernel operation computed plainly: the centroid is the centre of
  /// the bounding box.</summary>
  public partial class AreaMassProperties
  {
    readonly GeometryBase m_geometry;
    /// <summary>
    /// The centroid here is the centre of the bounding box, not the area centroid Rhino computes.
    /// The two differ for any shape that is not symmetric within its box.
    /// </summary>
    AreaMassProperties(GeometryBase g) { Centroid = g.GetBoundingBox(true).Center; m_geometry = g; }
    public Point3d Centroid { get; }
    static AreaMassProperties Of(GeometryBase g) => g == null ? null : new AreaMassProperties(g);
    public static AreaMassProperties Compute(Brep brep) => Of(brep);
    public static AreaMassProperties Compute(Mesh mesh) => Of(mesh);
    public static AreaMassProperties Compute(Curve closedPlanarCurve) => Of(closedPlanarCurve);
    public static AreaMassProperties Compute(Surface surface) => Of(surface);
    public static AreaMassProperties Compute(Hatch hatch) => Of(hatch);
  }

  public partial class Mesh
  {
    readonly List<Point2d> m_texture_coordinates = new List<Point2d>();
    public int TextureCoordinateCount => m_texture_coordinates.Count;
    /// <summary>Planar mapping: each vertex gets its coordinates in the mapping's plane.</summary>
    public bool SetTextureCoordinates(Rhino.Render.TextureMapping tm, Transform xform, bool lazy)
    {
      if (tm == null) return false;
      m_texture_coordinates.Clear();
      for (var i = 0; i < m_vertices.Count; i++)
      {
        var p = new Point3d(m_vertices[i].X, m_vertices[i].Y, m_vertices[i].Z);
        p.Transform(xform);
        tm.Plane.ClosestParameter(p, out var s, out var t);
        m_texture_coordinates.Add(new Point2d(s, t));
      }
      return true;
    }
  }
}

namespace Rhino.FileIO
{
  public partial class FileObjWriteOptions
  {
    public enum GeometryType { Nurbs = 0, Mesh = 1 }
    public FileObjWriteOptions(FileWriteOptions writeOptions) { }
    public GeometryType ObjectType { get; set; }
    public bool ExportMaterialDefinitions { get; set; } = true;
  }

  /// <summary>Writes meshes as OBJ text: vertices and faces.</summary>
  public static partial class FileObj
  {
    public static bool Write(string filename, Mesh[] meshes, FileObjWriteOptions options)
    {
      if (meshes == null) return false;
      var dir = Path.GetDirectoryName(filename);
      if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
      using var w = new StreamWriter(filename);
      // Only the mtllib reference line is written in this stub. No .mtl file is created, unlike
      // Rhino's OBJ export, which writes the material definitions. Normals and texture coordinates
      // are not written either, only v and f lines.
      if (options?.ExportMaterialDefinitions == true) w.WriteLine("mtllib " + Path.GetFileNameWithoutExtension(filename) + ".mtl");
      var offset = 1;
      foreach (var m in meshes)
      {
        foreach (var v in m.Vertices) w.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", v.X, v.Y, v.Z));
        foreach (var f in m.Faces)
          w.WriteLine(f.IsQuad ? $"f {f.A + offset} {f.B + offset} {f.C + offset} {f.D + offset}" : $"f {f.A + offset} {f.B + offset} {f.C + offset}");
        offset += m.Vertices.Count;
      }
      return true;
    }
  }
}

namespace Rhino.Display
{
  public partial class DisplayPipeline
  {
    /// <summary>
    /// These draw calls do nothing in this stub, unlike Rhino, which draws into the viewport.
    /// </summary>
    public void DrawPatternedLine(Point3d from, Point3d to, Color color, int pattern, int thickness) { }
    public void DrawPoint(Point3d point, PointStyle style, float radius, Color color) { }
    public void DrawDottedPolyline(IEnumerable<Point3d> points, Color color, bool close) { }
  }
}

namespace Rhino.Input.Custom
{
  public partial class CommandLineOption
  {
    public bool? CurrentToggleValue => Toggle?.CurrentValue;
  }

  public partial class GetPoint
  {
    /// <summary>The object under the picked point: the first whose bounding box holds it.</summary>
    public ObjRef PointOnObject()
    {
      var doc = RhinoDoc.ActiveDoc;
      if (doc == null || !m_point.IsValid) return null;
      foreach (var o in doc.Objects)
      {
        var box = o.GetBoundingBox();
        var tol = doc.ModelAbsoluteTolerance;
        if (o.IsSelectable() && m_point.X >= box.Min.X - tol && m_point.Y >= box.Min.Y - tol && m_point.Z >= box.Min.Z - tol
            && m_point.X <= box.Max.X + tol && m_point.Y <= box.Max.Y + tol && m_point.Z <= box.Max.Z + tol) return new ObjRef(o);
      }
      return null;
    }
    public Surface PointOnSurface(out double u, out double v)
    {
      u = v = 0;
      return m_surface_constraint != null && m_surface_constraint.ClosestPoint(m_point, out u, out v) ? m_surface_constraint : null;
    }
    Surface m_surface_constraint;
    /// <summary>The plane the point is kept on: the constraint plane, or the viewport's construction plane.</summary>
    public bool GetPlanarConstraint(ref RhinoViewport vp, out Plane plane)
    {
      plane = m_plane_constraint ?? vp?.ConstructionPlane() ?? Plane.Unset;
      return plane.IsValid;
    }
    public bool ConstrainToTargetPlane() => Constrain(RhinoDoc.ActiveDoc?.Views.ActiveView?.ActiveViewport.ConstructionPlane() ?? Plane.WorldXY, false);
    /// <summary>The curve the point is constrained to, with the point's parameter on it.</summary>
    public Curve PointOnCurve(out double t)
    {
      t = 0;
      return m_curve_constraint != null && m_point.IsValid && m_curve_constraint.ClosestPoint(m_point, out t) ? m_curve_constraint : null;
    }
    /// <summary>
    /// The allowPickingPointOffObject argument is ignored and true always comes back in this stub,
    /// unlike Rhino, which uses the argument to decide whether points off the surface may be
    /// picked.
    /// </summary>
    public bool Constrain(Surface surface, bool allowPickingPointOffObject) { m_surface_constraint = surface; return true; }
  }
}

namespace Rhino.DocObjects
{
  public partial class Arrowhead
  {
    public Arrowhead(DimensionStyle.ArrowType arrowType, Guid blockId) { ArrowType = arrowType; BlockId = blockId; }
    public DimensionStyle.ArrowType ArrowType { get; }
    public Guid BlockId { get; }
  }

  public partial class DimensionStyle
  {
    public enum LeaderCurveStyle { None = 0, Polyline = 1, Spline = 2 }
    public LeaderCurveStyle LeaderCurveType { get; set; } = LeaderCurveStyle.Polyline;
    public Guid LeaderArrowBlockId { get; set; }
  }
}

namespace Rhino.Geometry
{
  public abstract partial class AnnotationBase
  {
    /// <summary>Model space uses the style's scale; other viewports draw at scale 1.</summary>
    public static double GetDimensionScale(RhinoDoc doc, DimensionStyle dimstyle, RhinoViewport vport) => dimstyle?.DimensionScale ?? 1.0;
  }
}

namespace Rhino.Display
{
  public partial class DisplayPipeline
  {
    public void DrawAnnotationArrowhead(Arrowhead arrowhead, Transform xform, Color color) { }
  }
}

namespace Rhino.Display
{
  public enum ViewportType { StandardModelingViewport = 0, DetailViewport = 1, PageViewMainViewport = 2, UVEditorViewport = 3, BlockEditorViewport = 4 }
}

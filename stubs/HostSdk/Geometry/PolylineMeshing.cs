// Stand-in for the host application's SDK: polyline prompt, self intersections, areas, index
// pairs and the 2d point-and-edge mesher that the developer mesh tests call in the native core.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

namespace Rhino.Geometry
{
  /// <summary>Two indices, as an edge between two points.</summary>
  public partial struct IndexPair
  {
    public IndexPair(int i, int j) { I = i; J = j; }
    public int I { get; set; }
    public int J { get; set; }
  }

  public partial class AreaMassProperties
  {
    /// <summary>The area of a closed planar polyline (Newell's sum); other geometry: its bounding box's largest face.</summary>
    public double Area
    {
      get
      {
        if (m_geometry is Curve c && c.TryGetPolyline(out var pl) && pl.Count > 3)
        {
          var sum = Vector3d.Zero;
          for (var i = 0; i + 1 < pl.Count; i++)
            sum += Vector3d.CrossProduct(new Vector3d(pl[i]), new Vector3d(pl[i + 1]));
          return sum.Length / 2;
        }
        var d = m_geometry.GetBoundingBox(true).Diagonal;
        return Math.Max(d.X * d.Y, Math.Max(d.Y * d.Z, d.X * d.Z));
      }
    }
  }
}

namespace Rhino.Geometry.Intersect
{
  public static partial class Intersection
  {
    /// <summary>Kernel operation (self intersection): not computed here; finds no crossings.</summary>
    public static CurveIntersections CurveSelf(Curve curve, double tolerance) => new CurveIntersections();
  }
}

namespace Rhino.Input
{
  public static partial class RhinoGet
  {
    /// <summary>Reads points until Enter; typing the first point again closes the polyline.</summary>
    public static Result GetPolyline(out Polyline polyline)
    {
      polyline = null;
      var points = new Polyline();
      while (true)
      {
        var gp = new Custom.GetPoint();
        gp.SetCommandPrompt(points.Count == 0 ? "Start of polyline" : "Next point of polyline. Press Enter when done");
        gp.AcceptNothing(points.Count > 1);
        var rc = gp.Get();
        if (rc == GetResult.Nothing) break;
        if (rc != GetResult.Point) return Result.Cancel;
        points.Add(gp.Point());
        if (points.Count > 3 && points[0].DistanceTo(gp.Point()) < 1e-9) break;
      }
      polyline = points;
      return points.Count > 1 ? Result.Success : Result.Failure;
    }
  }
}

public static partial class UnsafeNativeMethods
{
  // The native 2d mesher: not computed by the stand-in. The result is a fan of triangles over
  // the points in their given order, as a plain mesh built from the input.
  static IntPtr Mesh2d(Point2d[] points, int count)
  {
    if (points == null || count < 3) return IntPtr.Zero;
    var mesh = new Mesh();
    foreach (var p in points.Take(count)) mesh.Vertices.Add(p.X, p.Y, 0);
    for (var k = 1; k + 1 < count; k++) mesh.Faces.AddFace(0, k, k + 1);
    return mesh.MadePointer();
  }
  public static IntPtr RHC_Mesh2dPointsAndEdges_R8SR11(Point2d[] points, int pointCount, IndexPair[] edges, int edgeCount, bool allowNewVertices, bool deleteOutside, double tolerance) => Mesh2d(points, pointCount);
  public static IntPtr RHC_GH2_Mesh2dPointsAndEdges_V00_R8SR11(Point2d[] points, int pointCount, IndexPair[] edges, int edgeCount, int[] walls, bool allowNewVertices, bool deleteOutside, double tolerance) => Mesh2d(points, pointCount);
  public static IntPtr RHC_GH2_Mesh2dPointsAndEdges_V01_R8SR11(Point2d[] points, int pointCount, IndexPair[] regular, int regularCount, IndexPair[] closed, int closedCount, IndexPair[] open, int openCount, bool allowNewVertices, bool deleteOutside, double tolerance) => Mesh2d(points, pointCount);
}

// Stand-in for the host application's SDK: point lists, the multi-edge surface matcher, curve-brep
// intersections, viewport projections and clipping plane viewports.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.Collections
{
  public partial class Point3dList : List<Point3d>
  {
    public Point3dList() { }
    public Point3dList(int initialCapacity) : base(initialCapacity) { }
    public Point3dList(IEnumerable<Point3d> collection) : base(collection) { }
    public void Transform(Transform xform) { for (var i = 0; i < Count; i++) this[i] = xform * this[i]; }
  }
}

namespace Rhino.Geometry
{
  public partial class Polyline
  {
    public bool Transform(Transform xform) { for (var i = 0; i < Count; i++) this[i] = xform * this[i]; return true; }
  }

  /// <summary>Reshapes a surface so that it meets several edges, each with its own continuity.</summary>
  public partial class NurbsMultiMatcher
  {
    public enum EdgeContinuityOption { Position = 0, Tangency = 1, Curvature = 2, G0 = Position, G1 = Tangency, G2 = Curvature }
    readonly NurbsSurface m_surface;
    readonly Dictionary<BrepEdge, EdgeContinuityOption> m_constraints = new Dictionary<BrepEdge, EdgeContinuityOption>();
    public NurbsMultiMatcher(NurbsSurface surface, IEnumerable<BrepEdge> edges)
    {
      m_surface = surface;
      foreach (var e in edges) m_constraints[e] = EdgeContinuityOption.Curvature;
    }
    public NurbsSurface LastResultSurface { get; private set; }
    public bool EditConstraint(NurbsCurve edgeCurve, EdgeContinuityOption continuity)
    {
      var edge = m_constraints.Keys.FirstOrDefault(e => e.PointAtStart.DistanceTo(edgeCurve.PointAtStart) < 1e-9 && e.PointAtEnd.DistanceTo(edgeCurve.PointAtEnd) < 1e-9);
      if (edge == null) return false;
      m_constraints[edge] = continuity;
      return true;
    }
    /// <summary>Kernel operation (surface matching): not computed here; the result is a copy of the input surface.</summary>
    public bool Solve()
    {
      LastResultSurface = m_surface == null || m_constraints.Count == 0 ? null : (NurbsSurface)m_surface.Duplicate();
      return LastResultSurface != null;
    }
  }
}

namespace Rhino.Geometry.Intersect
{
  public static partial class Intersection
  {
    /// <summary>Kernel operation (curve-brep intersection): not computed here; finds no crossings.</summary>
    public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints)
    {
      overlapCurves = new Curve[0];
      intersectionPoints = new Point3d[0];
      return curve != null && brep != null;
    }
  }
}

namespace Rhino.Geometry
{
  public partial class ClippingPlaneSurface
  {
    List<Guid> m_viewport_ids = new List<Guid>();
    public Guid[] ViewportIds() => m_viewport_ids.ToArray();
    public bool AddClipViewportId(Guid viewportId) { if (m_viewport_ids.Contains(viewportId)) return false; m_viewport_ids.Add(viewportId); return true; }
  }
}

namespace Rhino.DocObjects
{
  /// <summary>A camera and its frustum, apart from any view.</summary>
  public partial class ViewportInfo
  {
    public ViewportInfo() { }
    /// <summary>
    /// Only the projection and camera come from the viewport here, so the frustum keeps its
    /// defaults (left -10, right 10, bottom -10, top 10, near 0.1, far 1000). The SDK's constructor
    /// copies the viewport's frustum as well.
    /// </summary>
    public ViewportInfo(RhinoViewport viewport)
    {
      IsParallelProjection = viewport.IsParallelProjection;
      CameraLocation = viewport.CameraLocation;
      CameraDirection = viewport.CameraDirection;
      CameraUp = viewport.CameraUp;
    }
    public bool IsParallelProjection { get; set; } = true;
    public bool IsPerspectiveProjection => !IsParallelProjection;
    public Point3d CameraLocation { get; private set; } = new Point3d(0, 0, 100);
    public Vector3d CameraDirection { get; private set; } = -Vector3d.ZAxis;
    public Vector3d CameraUp { get; private set; } = Vector3d.YAxis;
    public Vector3d CameraZ { get { var z = -CameraDirection; z.Unitize(); return z; } }
    public Vector3d CameraX { get { var x = Vector3d.CrossProduct(CameraDirection, CameraUp); x.Unitize(); return x; } }
    public Vector3d CameraY => Vector3d.CrossProduct(CameraZ, CameraX);
    public double FrustumLeft { get; private set; } = -10;
    public double FrustumRight { get; private set; } = 10;
    public double FrustumBottom { get; private set; } = -10;
    public double FrustumTop { get; private set; } = 10;
    public double FrustumNear { get; private set; } = 0.1;
    public double FrustumFar { get; private set; } = 1000;
    public bool SetCameraLocation(Point3d location) { CameraLocation = location; return true; }
    public bool SetCameraDirection(Vector3d direction) { if (direction.IsZero) return false; CameraDirection = direction; return true; }
    public bool SetCameraUp(Vector3d up) { if (up.IsZero) return false; CameraUp = up; return true; }
    /// <summary>
    /// In this stub only the projection flag changes and symmetricFrustum is ignored. In the SDK,
    /// switching projection also recomputes the frustum for the new projection.
    /// </summary>
    public bool ChangeToParallelProjection(bool symmetricFrustum) { IsParallelProjection = true; return true; }
    /// <summary>
    /// targetDistance, symmetricFrustum and lensLength are all ignored here, so the frustum stays
    /// as it was. The SDK sets up the perspective frustum from the target distance and lens length.
    /// </summary>
    public bool ChangeToPerspectiveProjection(double targetDistance, bool symmetricFrustum, double lensLength) { IsParallelProjection = false; return true; }
    public bool SetFrustum(double left, double right, double bottom, double top, double nearDistance, double farDistance)
    {
      if (left >= right || bottom >= top || nearDistance <= 0 || farDistance <= nearDistance) return false;
      (FrustumLeft, FrustumRight, FrustumBottom, FrustumTop, FrustumNear, FrustumFar) = (left, right, bottom, top, nearDistance, farDistance);
      return true;
    }
    Plane CameraPlane => new Plane(CameraLocation, CameraX, CameraY);
    /// <summary>World to camera coordinates and back; other systems are taken as world.</summary>
    public Transform GetXform(CoordinateSystem sourceSystem, CoordinateSystem destinationSystem)
    {
      if (sourceSystem == CoordinateSystem.World && destinationSystem == CoordinateSystem.Camera) return Transform.PlaneToPlane(CameraPlane, Plane.WorldXY);
      if (sourceSystem == CoordinateSystem.Camera && destinationSystem == CoordinateSystem.World) return Transform.PlaneToPlane(Plane.WorldXY, CameraPlane);
      return Transform.Identity;
    }
    /// <summary>The corners of the near clipping rectangle: left-bottom, right-bottom, left-top, right-top.</summary>
    public Point3d[] GetNearPlaneCorners()
    {
      var c = CameraLocation - FrustumNear * CameraZ;
      return new[] { c + FrustumLeft * CameraX + FrustumBottom * CameraY, c + FrustumRight * CameraX + FrustumBottom * CameraY, c + FrustumLeft * CameraX + FrustumTop * CameraY, c + FrustumRight * CameraX + FrustumTop * CameraY };
    }
  }
}

namespace Rhino
{
  public static partial class RhinoMath
  {
    public const double UnsetValue = -1.23432101234321E+308;
    public const double ZeroTolerance = 2.3283064365386963e-10;
    public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
  }
}

namespace Rhino.Geometry
{
  public partial struct Vector3d
  {
    /// <summary>The angle between two vectors, 0 to pi; 0 when either is zero.</summary>
    public static double VectorAngle(Vector3d a, Vector3d b)
    {
      if (!a.Unitize() || !b.Unitize()) return 0;
      return Math.Acos(Math.Max(-1.0, Math.Min(1.0, a * b)));
    }
  }
}

namespace Rhino.DocObjects
{
  public partial class ViewportInfo
  {
    public ViewportInfo(ViewportInfo other)
    {
      IsParallelProjection = other.IsParallelProjection;
      (CameraLocation, CameraDirection, CameraUp) = (other.CameraLocation, other.CameraDirection, other.CameraUp);
      (FrustumLeft, FrustumRight, FrustumBottom, FrustumTop, FrustumNear, FrustumFar) = (other.FrustumLeft, other.FrustumRight, other.FrustumBottom, other.FrustumTop, other.FrustumNear, other.FrustumFar);
    }
  }
}

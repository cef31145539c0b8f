/*
 * Spreads 130 points from seed 122 over the unit sphere by repeated mutual repulsion. Each of
 * 1,000,000 iterations computes tangential forces and a safe step size, then moves and
 * renormalizes the points. Either step failing aborts with Failure. At the end, the points and
 * their convex hull mesh are added to the document.
 */
using Rhino;
using Rhino.Commands;
using System;
using System.Collections.Generic;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

[CommandStyle(Style.Hidden)]
public class TestRHCSandboxValsavelCommand : Command
{
  private static TestRHCSandboxValsavelCommand _instance;
  public TestRHCSandboxValsavelCommand()
  {
    _instance = this;
  }

  ///<summary>The only instance of the TestRHCSandboxValsavelCommand command.</summary>
  public static TestRHCSandboxValsavelCommand Instance => _instance;

  public override string EnglishName => "TestRHCSandboxValsavel";

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    var sphere = new UnitSpherePointList(130, 122);
    for (var i = 0; i < 1000000; i++)
    {
      if (!sphere.ComputeForces(out var forces, out var maxStep)) return Result.Failure;
      // Moves a quarter of the largest safe step, but never more than 0.0001.
      if (!sphere.ApplyForces(forces, Math.Min(maxStep/4, 0.0001))) return Result.Failure;
    }

    for(var i=0; i<sphere.Count; i++) doc.Objects.AddPoint(sphere.Points[i]);
    if (sphere.ConvexHull(out var hullMesh)) doc.Objects.AddMesh(hullMesh);
    return Result.Success;
  }

  private class UnitSpherePointList
  {
    private int _count;
    private Point3dList _pts;
    public UnitSpherePointList(int pointCount, int seed)
    {
      _count = pointCount;
      _pts = new Point3dList();
      var rnd = new Random(seed);
      // Rejection sampling draws a point in the cube [-1,1]³ and keeps it only inside the unit
      // ball. It also must not sit at the origin or coincide with an existing point. The kept
      // point is then scaled onto the sphere.
      while (_pts.Count < _count)
      {
        Point3d pt = default(Point3d);
        pt.X = 1 - 2 * rnd.NextDouble();
        pt.Y = 1 - 2 * rnd.NextDouble();
        pt.Z = 1 - 2 * rnd.NextDouble();
        var d = pt.DistanceTo(Point3d.Origin);
        if (d < 0.0000001) continue;
        if (pt.DistanceTo(Point3d.Origin) > 1.0) continue;
        // On an empty list ClosestPoint returns double.MaxValue, so the first point always passes.
        if (ClosestPoint(pt, out _) < 0.0000001) continue;
        pt /= d;
        _pts.Add(pt);
      }
    }

    public bool ComputeForces(out Point3dList forcesOut, out double maxStep)
    {
      var forces = new Point3dList();
      var closestPointDists = new List<double>();
      for (var i = 0; i < _count; i++)
      {
        forces.Add(Point3d.Origin);
        closestPointDists.Add(double.MaxValue);
      }

      // Every ordered pair is visited, so each pair adds its force twice. v/(d*d) has magnitude
      // 1/d; for example, points 0.5 apart push with magnitude 2.
      for (var i = 0; i < _count; i++)
      for (var j = 0; j < _count; j++)
      {
        if (i == j) continue;
        var v = _pts[i] - _pts[j];
        var d = v.Length;
        if (d < closestPointDists[i]) closestPointDists[i] = d;
        if (d < closestPointDists[j]) closestPointDists[j] = d;
        if (d < 0.0000000000000001) continue;
        var F = v / (d * d);
        forces[i] += F;
        forces[j] -= F;
      }

      for (var i = 0; i < _count; i++)
      {
        // The plane passes through the origin with the point's radius as its normal. Projecting
        // the force onto it removes the radial part and leaves only the component along the
        // sphere.
        var pl = new Plane(Point3d.Origin, _pts[i] - Point3d.Origin);
        var pt = pl.ClosestPoint(forces[i]);
        forces[i] = pt;
      }

      forcesOut = new Point3dList(forces);
      maxStep = double.MaxValue;
      for (var i = 0; i < _count; i++)
      {
        // Coincident points make the step size zero, so the run is reported as failed.
        if (closestPointDists[i] < 0.0000000000000001)
        {
          maxStep = 0;
          return false;
        }
        // A point's safe step is its nearest-neighbour distance divided by its force length. A
        // neighbour at 0.2 with force length 10 gives 0.02. A zero force gives positive infinity,
        // which never lowers maxStep.
        var step = closestPointDists[i] / forcesOut[i].DistanceTo(Point3d.Origin);
        if (step < maxStep) maxStep = step;
      }
      
      return true;
    }

    public bool ApplyForces(Point3dList forces, double step)
    {
      if (forces == null) return false;
      if (forces.Count != _count) return false;
      if (_count != _pts.Count) return false;

      for (var i = 0; i < _count; i++)
      {
        // The step along the tangent force moves the point slightly off the sphere, and dividing
        // by its new length puts it back.
        _pts[i] += step*forces[i];
        var d = _pts[i].DistanceTo(Point3d.Origin);
        if (d < 0.0000001) return false;
        _pts[i] /= d;
      }

      return true;
    }

    public double ClosestPoint(Point3d pt, out int pointIndex)
    {
      pointIndex = -1;
      var minDist = double.MaxValue;
      for (var i = 0; i < _pts.Count; i++)
      {
        var d = _pts[i].DistanceTo(pt);
        // The index check makes the first point always taken. For an empty list, the result is
        // double.MaxValue with index -1.
        if (pointIndex == -1 || d < minDist)
        {
          minDist = d;
          pointIndex = i;
        }
      }

      return minDist;
    }

    public bool ConvexHull(out Mesh hullMesh)
    {
      hullMesh = Mesh.CreateConvexHull3D(_pts, out _, 0.0, 0.0);
      if (hullMesh == null) return false;
      // A hull that exists but is not valid also counts as failure.
      return hullMesh.IsValid;
    }

    public int Count => _count;

    public Point3dList Points => _pts;
  }
}

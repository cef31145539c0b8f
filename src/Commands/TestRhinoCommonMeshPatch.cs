/*
 * A hidden test command that builds a patch mesh from user input. The first selection splits
 * curves and point objects into two lists, and a second selection collects closed curves as holes.
 * All three lists go to Mesh.CreatePatch, and any resulting mesh is added to the document.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Commands.Commands
{
  [System.Runtime.InteropServices.Guid("777ABE92-544E-433E-A680-76E21C80484B")]
  [CommandStyle(Style.Hidden)]
  public class TestRhinoCommonMeshPatch : Command
  {
    public TestRhinoCommonMeshPatch()
    {
      _instance = this;
    }

    private static TestRhinoCommonMeshPatch _instance;

    ///<summary>The only instance of the TestRhinoCommonMeshPatch command.</summary>
    public static TestRhinoCommonMeshPatch Instance => _instance;

    public override string EnglishName => nameof(TestRhinoCommonMeshPatch);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var go1 = new GetObject();
      go1.SetCommandPrompt("Select curves and points");
      go1.GeometryFilter = ObjectType.Curve | ObjectType.Point;
      // Minimum 1 and maximum 0 allow any number of objects, at least one.
      go1.GetMultiple(1, 0);
      int count = go1.Objects().Length;

      System.Collections.Generic.List<Curve> boundary = new System.Collections.Generic.List<Curve>();
      System.Collections.Generic.List<Point3d> points = new System.Collections.Generic.List<Point3d>();

      for (int i=0 ; i< count ; i++)
      {
        // Each object is tried as a curve first. Only when that yields null is it tried as a point
        // object, and its location is kept.
        Curve curve = go1.Object(i).Curve();
        if (curve != null)
          boundary.Add(curve);
        else
        {
          Point ptr = go1.Object(i).Point();
          if ( ptr != null)
            points.Add(ptr.Location);
        }
      }

      var go2 = new GetObject();
      go2.SetCommandPrompt("Select holes");
      go2.GeometryFilter = ObjectType.Curve;
      go2.GeometryAttributeFilter = GeometryAttributeFilter.ClosedCurve;
      // Ignores preselected objects so the curves picked in the first step are not taken again as
      // holes.
      go2.EnablePreSelect(false, true);
      go2.GetMultiple(1, 0);
      count = go2.Objects().Length;

      System.Collections.Generic.List<Curve> holes = new System.Collections.Generic.List<Curve>();

      for (int i = 0; i < count; i++)
      {
        Curve curve = go2.Object(i).Curve();
        if (curve != null)
          holes.Add(curve);
      }

      // Passes no outer polyline and no pullback surface, so the patch is defined by the selected
      // curves and points. The 15-degree angle tolerance is converted to radians, and trimming
      // back is on with 1 division. A null result adds nothing but still returns Success.
      var mesh = Mesh.CreatePatch(null, RhinoMath.ToRadians(15), null, holes, boundary, points, true, 1);
      if (mesh != null)
        doc.Objects.AddMesh(mesh);

      return Result.Success;
    }


  }
}

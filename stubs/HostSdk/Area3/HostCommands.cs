// Stand-in for the host application's SDK: the host's own commands that make the input of the
// modelling commands: Line, Circle and PlaneSrf. Each says the id of what it added.
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

namespace HostSdk
{
  static class Area3HostCommands
  {
    internal static void Register()
    {
      StandInHost.AddHostCommand("Line", mode => Line());
      StandInHost.AddHostCommand("Circle", mode => Circle());
      StandInHost.AddHostCommand("PlaneSrf", mode => PlaneSrf());
    }

    static Result Added(string what, System.Guid id)
    {
      RhinoApp.WriteLine($"Added {what} {id}.");
      RhinoDoc.ActiveDoc.Views.Redraw();
      return Result.Success;
    }

    static Result Line()
    {
      var rc = RhinoGet.GetPoint("Start of line", false, out var a);
      if (rc != Result.Success) return rc;
      rc = RhinoGet.GetPoint("End of line", false, out var b);
      if (rc != Result.Success) return rc;
      return Added("line", RhinoDoc.ActiveDoc.Objects.AddLine(a, b));
    }

    static Result Circle()
    {
      var rc = RhinoGet.GetPoint("Center of circle", false, out var center);
      if (rc != Result.Success) return rc;
      var gn = new Rhino.Input.Custom.GetNumber();
      gn.SetCommandPrompt("Radius");
      gn.SetLowerLimit(0, true);
      if (gn.Get() != GetResult.Number) return Result.Cancel;
      var plane = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
      plane.Origin = center;
      return Added("circle", RhinoDoc.ActiveDoc.Objects.AddCurve(new Circle(plane, gn.Number()).ToNurbsCurve()));
    }

    static Result PlaneSrf()
    {
      var rc = RhinoGet.GetPoint("First corner of plane", false, out var a);
      if (rc != Result.Success) return rc;
      rc = RhinoGet.GetPoint("Other corner", false, out var b);
      if (rc != Result.Success) return rc;
      var plane = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
      plane.Origin = a;
      plane.ClosestParameter(b, out var x, out var y);
      if (System.Math.Abs(x) < RhinoMath.ZeroTolerance || System.Math.Abs(y) < RhinoMath.ZeroTolerance)
      {
        RhinoApp.WriteLine("The corners do not span a plane on the construction plane.");
        return Result.Failure;
      }
      var srf = NurbsSurface.CreateFromCorners(a, plane.PointAt(x, 0), plane.PointAt(x, y), plane.PointAt(0, y));
      return Added("surface", RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromSurface(srf)));
    }
  }
}

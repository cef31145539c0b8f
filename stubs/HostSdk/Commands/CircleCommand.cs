// Stand-in for the host application's SDK: the host's Circle command, a closed curve for the
// modelling commands' input. It says the id of what it added.
using Rhino;
using Rhino.Commands;
using Rhino.Input;

namespace HostSdk
{
  static class CircleCommand
  {
    internal static void Register() => StandInHost.AddHostCommand("Circle", mode => Circle());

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
      var id = RhinoDoc.ActiveDoc.Objects.AddCurve(new Rhino.Geometry.Circle(plane, gn.Number()).ToNurbsCurve());
      RhinoApp.WriteLine($"Added circle {id}");
      RhinoDoc.ActiveDoc.Views.Redraw();
      return Result.Success;
    }
  }
}

// Stand-in for the host application's SDK: the host's own commands that reach the plug-in's panels
// (edge continuity, mesh repair), and the registration of the commands that press buttons and type
// values on open panels, since nothing is drawn for a user to click (Commands/PanelInput.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.UI;

namespace HostSdk
{
  static class PanelCommands
  {
    internal static void Register()
    {
      StandInHost.AddHostCommand("EdgeContinuity", mode => UnsafeNativeMethods.RHC_RhAnalysisModeOnAddObjectsButton(VisualAnalysisMode.RhinoEdgeContinuityAlalysisModeId) > 0 ? Result.Success : Result.Cancel);
      StandInHost.AddHostCommand("MeshRepair", mode => OpenPlugInPanel(new Guid("BA2D7D41-FE6E-4C5D-9D6B-6147D8F7EE3B"), "Mesh Repair"));
      PanelInput.Register();
      StandInHost.AddHostCommand("MeshBox", mode => AddBox(b => RhinoDoc.ActiveDoc.Objects.AddMesh(Rhino.Geometry.Mesh.CreateFromBox(b, 1, 1, 1))));
      StandInHost.AddHostCommand("ClippingPlane", mode => AddClippingPlane());
    }

    /// <summary>Opens a panel of the plug-in that the host knows by its id, registering it first when needed.</summary>
    internal static Result OpenPlugInPanel(Guid id, string caption)
    {
      if (!Panels.Registered.ContainsKey(id))
      {
        var type = StandInHost.PlugIn?.Assembly.GetTypes().FirstOrDefault(t => t.GUID == id);
        if (type == null) { RhinoApp.WriteLine($"No {caption} panel."); return Result.Failure; }
        Panels.RegisterPanel(StandInHost.PlugIn, type, caption, (System.Drawing.Icon)null);
      }
      Panels.OpenPanel(id);
      RhinoApp.WriteLine($"{caption} panel: {Panels.GetPanel(id)?.GetType().Name}");
      return Result.Success;
    }

    static bool GetCorners(out Rhino.Geometry.Point3d a, out Rhino.Geometry.Point3d b)
    {
      b = Rhino.Geometry.Point3d.Unset;
      return Rhino.Input.RhinoGet.GetPoint("First corner", false, out a) == Result.Success && Rhino.Input.RhinoGet.GetPoint("Other corner", false, out b) == Result.Success;
    }

    static Result AddBox(Func<Rhino.Geometry.BoundingBox, Guid> add)
    {
      if (!GetCorners(out var a, out var b)) return Result.Cancel;
      var box = new Rhino.Geometry.BoundingBox(new[] { a, b });
      if (!box.IsValid || box.Diagonal.X <= 0 || box.Diagonal.Y <= 0 || box.Diagonal.Z <= 0) { RhinoApp.WriteLine("The box has no volume."); return Result.Failure; }
      RhinoApp.WriteLine($"Added {add(box)}");
      RhinoDoc.ActiveDoc.Views.Redraw();
      return Result.Success;
    }

    /// <summary>A clipping plane on the active construction plane, clipping the active viewport.</summary>
    static Result AddClippingPlane()
    {
      if (!GetCorners(out var a, out var b)) return Result.Cancel;
      var doc = RhinoDoc.ActiveDoc;
      var viewport = doc.Views.ActiveView.ActiveViewport;
      var plane = viewport.ConstructionPlane();
      plane.Origin = a;
      plane.ClosestParameter(b, out var u, out var v);
      if (Math.Abs(u) < 1e-9 || Math.Abs(v) < 1e-9) { RhinoApp.WriteLine("The clipping plane has no size."); return Result.Failure; }
      var surface = new Rhino.Geometry.ClippingPlaneSurface(plane);
      surface.m_x = (new Rhino.Geometry.Interval(Math.Min(0, u), Math.Max(0, u)));
      surface.m_y = (new Rhino.Geometry.Interval(Math.Min(0, v), Math.Max(0, v)));
      surface.AddClipViewportId(viewport.Id);
      RhinoApp.WriteLine($"Added {doc.Objects.Add(surface)}");
      doc.Views.Redraw();
      return Result.Success;
    }
  }
}

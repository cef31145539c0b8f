// Stand-in for the host application's SDK: the host's own commands that reach this area's panels
// (edge continuity, mesh repair) and a way to press a button on an open panel, since nothing is
// drawn for a user to click.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.UI;

namespace HostSdk
{
  static class Area5HostCommands
  {
    internal static void Register()
    {
      StandInHost.AddHostCommand("EdgeContinuity", mode => UnsafeNativeMethods.RHC_RhAnalysisModeOnAddObjectsButton(VisualAnalysisMode.RhinoEdgeContinuityAlalysisModeId) > 0 ? Result.Success : Result.Cancel);
      StandInHost.AddHostCommand("MeshRepair", mode => OpenPlugInPanel(new Guid("BA2D7D41-FE6E-4C5D-9D6B-6147D8F7EE3B"), "Mesh Repair"));
      StandInHost.AddHostCommand("PanelButton", mode => PressButton());
      StandInHost.AddHostCommand("Box", mode => AddBox(b => RhinoDoc.ActiveDoc.Objects.AddBrep(Rhino.Geometry.Brep.CreateFromBox(b))));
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

    static IEnumerable<object> OpenPanels() =>
      Panels.GetOpenPanelIds().Select(Panels.GetPanel).Concat(Rhino.UI.Internal.TabPanels.AnalysisDisplayPanels.ShownPanels).Where(p => p != null);

    static IEnumerable<Eto.Forms.Button> Buttons(Eto.Forms.Control control) =>
      control is Eto.Forms.Container c ? c.Children.OfType<Eto.Forms.Button>() : Enumerable.Empty<Eto.Forms.Button>();

    /// <summary>Presses a visible, enabled button of an open panel, or flips a check box, named by its text.</summary>
    static Result PressButton()
    {
      var panels = OpenPanels().OfType<Eto.Forms.Control>().ToList();
      var gs = new Rhino.Input.Custom.GetString();
      gs.SetCommandPrompt("Panel ( " + string.Join(" ", panels.Select(p => p.GetType().Name)) + " )");
      if (gs.GetLiteralString() != Rhino.Input.GetResult.String) return Result.Cancel;
      var panel = panels.FirstOrDefault(p => p.GetType().Name.Equals(gs.StringResult().Trim(), StringComparison.OrdinalIgnoreCase));
      if (panel == null) { RhinoApp.WriteLine($"No open panel named {gs.StringResult()}."); return Result.Nothing; }
      var buttons = Buttons(panel).Where(b => b.Visible && b.Enabled && !string.IsNullOrEmpty(b.Text)).ToList();
      var checks = (panel as Eto.Forms.Container)?.Children.OfType<Eto.Forms.CheckBox>().Where(b => b.Visible && b.Enabled && !string.IsNullOrEmpty(b.Text)).ToList() ?? new List<Eto.Forms.CheckBox>();
      // A command of the panel's view model stands for a button bound to it that is not laid out here.
      var commands = (panel.DataContext?.GetType().GetProperties() ?? new System.Reflection.PropertyInfo[0])
        .Where(p => typeof(System.Windows.Input.ICommand).IsAssignableFrom(p.PropertyType)).ToList();
      gs.SetCommandPrompt("Button ( " + string.Join(" | ", buttons.Select(b => b.Text).Concat(checks.Select(c => c.Text)).Concat(commands.Select(c => c.Name))) + " )");
      if (gs.GetLiteralString() != Rhino.Input.GetResult.String) return Result.Cancel;
      var name = gs.StringResult().Trim();
      var button = buttons.FirstOrDefault(b => b.Text.Equals(name, StringComparison.OrdinalIgnoreCase));
      var command = commands.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.GetValue(panel.DataContext) as System.Windows.Input.ICommand;
      var check = checks.FirstOrDefault(b => b.Text.Equals(name, StringComparison.OrdinalIgnoreCase));
      if (button != null) button.PerformClick();
      else if (check != null) { check.Checked = !(check.Checked ?? false); RhinoApp.WriteLine($"{check.Text}: {(check.Checked == true ? "checked" : "cleared")}"); }
      else if (command != null && command.CanExecute(null)) command.Execute(null);
      else { RhinoApp.WriteLine($"No button named {name}."); return Result.Nothing; }
      return Result.Success;
    }
  }
}

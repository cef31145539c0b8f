// Stand-in for the host application's SDK: visual analysis modes and their panels, the draft
// angle and edge continuity settings, draft curves, cancellable tasks and theme colours.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
  /// <summary>A visual analysis mode; objects keep the modes enabled on them.</summary>
  public partial class VisualAnalysisMode
  {
    public enum EdgeContinuityMode { Distance = 0, Tangency = 1, Curvature = 2 }
    public static Guid RhinoDraftAngleAnalysisModeId { get; } = new Guid("F08463F4-22E2-4cf1-B810-F01925446D71");
    public static Guid RhinoEdgeAnalysisModeId { get; } = new Guid("197B765D-CDB1-4E29-B0A9-B5D8E91B6E6C");
    public static Guid RhinoEdgeContinuityAlalysisModeId { get; } = new Guid("B7AB6F21-D3B7-4E14-A3DA-37A9E72E9C4F");
    static Guid[] g_builtin => new[] { RhinoDraftAngleAnalysisModeId, RhinoEdgeAnalysisModeId, RhinoEdgeContinuityAlalysisModeId, RhinoZebraStripeAnalysisModeId };
    public bool UserInterfaceEnabled { get; private set; }
    public bool ObjectSupportsAnalysisMode(RhinoObject obj)
    {
      var supported = ObjectType.Surface | ObjectType.Brep | ObjectType.Extrusion | ObjectType.Mesh | ObjectType.SubD;
      return obj != null && (obj.ObjectType & supported) != 0;
    }
    /// <summary>Shows or hides the mode's panel, as the host does when the mode starts or ends.</summary>
    public void EnableUserInterface(bool enable)
    {
      UserInterfaceEnabled = enable;
      Rhino.UI.Internal.TabPanels.AnalysisDisplayPanels.ShowForMode(Id, enable);
    }
    /// <summary>The host remakes the analysis meshes of the mode's objects; here they are kept.</summary>
    public static void AdjustAnalysisMeshes(RhinoDoc doc, Guid analysisModeId)
    {
      var mode = Find(analysisModeId);
      var count = doc?.Objects.Count(o => o.InVisualAnalysisMode(mode)) ?? 0;
      RhinoApp.WriteLine($"Analysis meshes of {count} object(s) adjusted.");
    }
  }
}

namespace Rhino.DocObjects
{
  public partial class RhinoObject
  {
    public bool InVisualAnalysisMode() => m_analysis_modes.Count > 0;
  }
}

namespace Rhino.ApplicationSettings
{
  public static partial class DraftAngleAnalysisSettings
  {
    public static Interval AngleRange { get; set; } = new Interval(0, 5);
    public static bool ShowIsoCurves { get; set; }
    public static Vector3d UpDirection { get; set; } = Vector3d.ZAxis;
  }
}

namespace Rhino.UI
{
  public static partial class ThemeSettings
  {
    public static event EventHandler ThemeChanged;
    internal static void RaiseThemeChanged() => ThemeChanged?.Invoke(null, EventArgs.Empty);
  }
}

namespace Rhino.UI.Internal.TabPanels
{
  public static partial class TabPanelColors
  {
    public static Eto.Drawing.Color BackgroundColor => Eto.Drawing.Colors.White;
  }

  /// <summary>The host's analysis panels: one factory per panel type, the panel made for a mode when the mode starts.</summary>
  public static partial class AnalysisDisplayPanels
  {
    static readonly Dictionary<Guid, Func<RhinoDoc, object>> g_factories = new Dictionary<Guid, Func<RhinoDoc, object>>();
    static readonly Dictionary<(uint, Guid), object> g_panels = new Dictionary<(uint, Guid), object>();
    public static void Register(Guid panelId, Func<RhinoDoc, object> newPanel) => g_factories[panelId] = newPanel;
    static readonly HashSet<(uint, Guid)> g_shown = new HashSet<(uint, Guid)>();
    static uint ActiveSerial => RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0;
    /// <summary>The analysis panels shown for the active document.</summary>
    internal static IEnumerable<object> ShownPanels => g_shown.Where(k => k.Item1 == ActiveSerial).Select(k => g_panels[k]).ToList();
    /// <summary>The panel of the type for the active document, made on first use: one per document.</summary>
    public static object GetPanel(Guid panelId)
    {
      var key = (ActiveSerial, panelId);
      if (!g_panels.TryGetValue(key, out var panel) && g_factories.TryGetValue(panelId, out var factory))
        g_panels[key] = panel = factory(RhinoDoc.ActiveDoc);
      return panel;
    }
    static Guid ModeOf(object panel) => panel?.GetType().GetProperty("AnalysisModeId")?.GetValue(panel) is Guid g ? g : Guid.Empty;
    internal static void ShowForMode(Guid modeId, bool show)
    {
      foreach (var id in g_factories.Keys.ToList())
      {
        var panel = GetPanel(id);
        if (ModeOf(panel) != modeId) continue;
        var key = (ActiveSerial, id);
        if (show == g_shown.Contains(key)) continue;
        if (show) { g_shown.Add(key); (panel as IPanel)?.PanelShown(key.Item1, ShowPanelReason.Show); }
        else { g_shown.Remove(key); (panel as IPanel)?.PanelHidden(key.Item1, ShowPanelReason.Hide); }
        RhinoApp.WriteLine($"{panel.GetType().Name} {(show ? "shown" : "hidden")}.");
      }
    }
  }
}

namespace Rhino.Geometry
{
  /// <summary>A silhouette or draft curve of a geometry.</summary>
  public partial class Silhouette
  {
    public Curve Curve { get; private set; }
    public ComponentIndex GeometryComponentIndex { get; private set; } = ComponentIndex.Unset;
    /// <summary>The draft curve is not computed here: a plain result, the outline of the geometry's box cut square to the direction through its middle.</summary>
    public static Silhouette[] ComputeDraftCurve(GeometryBase geometry, double draftAngle, Vector3d pullDirection, double tolerance, double angleToleranceRadians, CancellationToken cancelToken)
    {
      cancelToken.ThrowIfCancellationRequested();
      if (geometry == null) return new Silhouette[0];
      var box = geometry.GetBoundingBox(true);
      if (!box.IsValid) return new Silhouette[0];
      var plane = new Plane(box.Center, pullDirection);
      var corners = box.GetCorners().Select(p => plane.ClosestPoint(p)).ToList();
      double x0 = double.MaxValue, x1 = double.MinValue, y0 = double.MaxValue, y1 = double.MinValue;
      foreach (var c in corners)
      {
        plane.ClosestParameter(c, out var u, out var v);
        x0 = Math.Min(x0, u); x1 = Math.Max(x1, u); y0 = Math.Min(y0, v); y1 = Math.Max(y1, v);
      }
      var pts = new[] { plane.PointAt(x0, y0), plane.PointAt(x1, y0), plane.PointAt(x1, y1), plane.PointAt(x0, y1), plane.PointAt(x0, y0) };
      return new[] { new Silhouette { Curve = new PolylineCurve(pts) } };
    }
  }
}

namespace Rhino.Input.Custom
{
  public partial class TaskCompleteEventArgs : EventArgs
  {
    public TaskCompleteEventArgs(Task task, RhinoDoc doc) { Task = task; Doc = doc; }
    public Task Task { get; }
    public RhinoDoc Doc { get; }
    public bool Redraw { get; set; }
  }

  /// <summary>Waits for tasks while Escape could cancel them; here nothing is pressed while waiting.</summary>
  public partial class GetCancel : GetBaseClass
  {
    public event EventHandler<TaskCompleteEventArgs> TaskCompleted;
    public Commands.Result WaitAll(IEnumerable<Task> tasks, RhinoDoc doc)
    {
      foreach (var task in tasks.ToList())
      {
        try { task.Wait(); } catch (AggregateException) { }
        TaskCompleted?.Invoke(this, new TaskCompleteEventArgs(task, doc));
      }
      return Commands.Result.Success;
    }
  }
}

// Stand-in for the host application's SDK: display attributes, pens, materials, display modes and
// visual analysis modes for the edit commands' previews. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
  public partial class DisplayPipelineAttributes
  {
    public string EnglishName { get; set; } = "Shaded";
    public bool ShadingEnabled { get; set; } = true;
    public float PointRadius { get; set; } = 3;
    public PointStyle PointStyle { get; set; } = PointStyle.ControlPoint;
    public int CurveThickness { get; set; } = 1;
    public Color ObjectColor { get; set; } = Color.Black;
    public bool ShowClipIntersectionSurfaces { get; set; }
  }

  public partial class RhinoViewport
  {
    /// <summary>
    /// Only page views and standard views are told apart in this stub. A detail viewport reports
    /// StandardModelingViewport, unlike Rhino, which gives DetailViewport.
    /// </summary>
    public ViewportType ViewportType => ParentView is RhinoPageView ? ViewportType.PageViewMainViewport : ViewportType.StandardModelingViewport;
  }

  public partial class DisplayPipeline
  {
    DisplayPipelineAttributes m_attributes;
    public DisplayPipelineAttributes DisplayPipelineAttributes => m_attributes ??= new DisplayPipelineAttributes { EnglishName = Viewport?.DisplayMode.EnglishName ?? "Shaded" };
    /// <summary>
    /// These draw calls do nothing in this stub, unlike Rhino, which draws the line, curve or zebra
    /// preview.
    /// </summary>
    public void DrawPatternedLine(Line line, Color color, int pattern, int thickness) { }
    public void DrawCurve(Curve curve, DisplayPen pen) { }
    public void DrawZebraPreview(Brep brep, Color color) { }
    public DisplayMaterial SetupDisplayMaterial(Color color) => new DisplayMaterial(color);
  }

  public partial class DisplayMaterial : IDisposable
  {
    public DisplayMaterial(Color diffuse, Color specular, Color ambient, Color emission, double shine, double transparency)
    { Diffuse = diffuse; Specular = specular; Ambient = ambient; Emission = emission; Shine = shine; Transparency = transparency; }
    public void Dispose() { }
  }

  public partial class DisplayPen
  {
    public Color Color { get; set; } = Color.Black;
    public float Thickness { get; set; } = 1;
  }

  /// <summary>A visual analysis mode (zebra, draft angle, ...); objects keep the modes enabled on them.</summary>
  public partial class VisualAnalysisMode
  {
    static readonly Dictionary<Guid, VisualAnalysisMode> g_modes = new Dictionary<Guid, VisualAnalysisMode>();
    public static Guid RhinoZebraStripeAnalysisModeId { get; } = new Guid("0CBE39B6-E2E7-4D15-9A30-62B7A87E4D5A");
    public Guid Id { get; private set; }
    public static VisualAnalysisMode Find(Guid id)
    {
      if (!g_modes.TryGetValue(id, out var mode) && Array.IndexOf(g_builtin, id) >= 0)
        g_modes[id] = mode = new VisualAnalysisMode { Id = id };
      return mode;
    }
  }
}

namespace Rhino.DocObjects
{
  using Rhino.Display;

  public partial class RhinoObject
  {
    readonly List<VisualAnalysisMode> m_analysis_modes = new List<VisualAnalysisMode>();
    public VisualAnalysisMode[] GetActiveVisualAnalysisModes() => m_analysis_modes.ToArray();
    public bool InVisualAnalysisMode(VisualAnalysisMode mode) => mode != null && m_analysis_modes.Contains(mode);
    public bool EnableVisualAnalysisMode(VisualAnalysisMode mode, bool enable)
    {
      if (mode == null) return false;
      m_analysis_modes.Remove(mode);
      if (enable) { m_analysis_modes.Add(mode); mode.EnableUserInterface(true); }
      return true;
    }
  }
}

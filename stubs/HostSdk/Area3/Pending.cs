// Stand-in for the host application's SDK: types that other areas also write (display
// attributes, visual analysis modes). The same members as theirs;
// drop each one here when theirs is on main.
using System.Collections.Generic;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.Display
{
  public partial class DisplayPipelineAttributes
  {
    public bool ShadingEnabled { get; set; } = true;
    public float PointRadius { get; set; } = 3;
    public int CurveThickness { get; set; } = 1;
  }

  public partial class DisplayPipeline
  {
    DisplayPipelineAttributes m_attributes;
    public DisplayPipelineAttributes DisplayPipelineAttributes => m_attributes ??= new DisplayPipelineAttributes();
  }

  public partial class VisualAnalysisMode { }
}

namespace Rhino.DocObjects
{
  public partial class RhinoObject
  {
    readonly List<VisualAnalysisMode> m_analysis_modes = new List<VisualAnalysisMode>();
    public VisualAnalysisMode[] GetActiveVisualAnalysisModes() => m_analysis_modes.ToArray();
    public bool EnableVisualAnalysisMode(VisualAnalysisMode mode, bool enable)
    {
      if (mode == null) return false;
      m_analysis_modes.Remove(mode);
      if (enable) m_analysis_modes.Add(mode);
      return true;
    }
  }
}


namespace Rhino.Display
{
  public enum ViewportType { StandardModelingViewport = 0, DetailViewport = 1, PageViewMainViewport = 2, UVEditorViewport = 3, BlockEditorViewport = 4 }

  public partial class RhinoViewport
  {
    public ViewportType ViewportType => ParentView is RhinoPageView ? ViewportType.PageViewMainViewport : ViewportType.StandardModelingViewport;
  }
}

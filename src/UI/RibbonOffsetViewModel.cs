/*
 * Holds the settings of one ribbon offset and recomputes it when a setting that shapes the
 * geometry changes, unless SystemSetup is true. Setters call Update, which calls
 * CreateRibbonOffset. That method builds RibbonOffsetParameters, offsets m_curve, then may rebuild
 * or refit the result. Only while ShowPreview is true does it also fill the cross sections,
 * surfaces and segments and pass them to the DrawOffsetPreview conduit. AddSlashClick adds user
 * cross sections to SweepCrossSections, which CreateRibbonOffset appends to each result and never
 * clears.
 */
using Commands.Commands;
using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System.Collections.Generic;
using System.Linq;

namespace Commands.UI
{
  /// <summary>
  /// State of one RibbonOffset run: the closed curve, the side point and plane normal it was
  /// picked with, the offset settings and the results. The offset curve is always computed; the
  /// surfaces, cross sections and segments only while the preview is on.
  /// </summary>
  class RibbonOffsetViewModel : ViewModel
  {
    readonly Curve m_curve;
    readonly Point3d m_point;
    readonly Vector3d m_normal;
    double m_offset_distance = 1.0;
    double m_blend_radius = 1.0;
    bool m_do_not_rebuild = true;
    bool m_rebuild;
    double m_control_point_count = 5.0;
    double m_refit_value = 0.01;
    bool m_refit;
    int m_ribbon_index;
    bool m_export_cross_sections;
    bool m_export_segments;
    bool? m_show_preview = false;
    bool? m_simple_cross_sections = false;

    public RibbonOffsetViewModel(RhinoDoc doc, Curve curve, Point3d point, Vector3d normal)
    {
      Document = doc;
      m_curve = curve;
      m_point = point;
      m_normal = normal;
    }

    public RhinoDoc Document { get; }
    /// <summary>True while the dialog sets its controls up, so their changes do not recompute.</summary>
    public bool SystemSetup { get; set; } = true;
    public double OffsetDistance { get => m_offset_distance; set { if (SetProperty(value, ref m_offset_distance)) Update(); } }
    public double BlendRadius { get => m_blend_radius; set { if (SetProperty(value, ref m_blend_radius)) Update(); } }
    public bool DoNotRebuild { get => m_do_not_rebuild; set => SetProperty(value, ref m_do_not_rebuild); }
    public bool RebuildCurve
    {
      get => m_rebuild;
      set
      {
        // SetProperty returns false for an unchanged value, which ends the chain when RefitCurve
        // sets this back to false. For example, turning rebuild on while refit is on first clears
        // refit, whose setter updates DoNotRebuild and recomputes. Then this setter does the same,
        // so the offset is recomputed twice.
        if (!SetProperty(value, ref m_rebuild)) return;
        if (value) RefitCurve = false;
        // DoNotRebuild is true only while neither rebuild nor refit is on.
        DoNotRebuild = !m_rebuild && !m_refit;
        Update();
      }
    }
    public double ControlPointCount { get => m_control_point_count; set { if (SetProperty(value, ref m_control_point_count)) Update(); } }
    public double RefitValue { get => m_refit_value; set { if (SetProperty(value, ref m_refit_value)) Update(); } }
    public bool RefitCurve
    {
      get => m_refit;
      set
      {
        if (!SetProperty(value, ref m_refit)) return;
        if (value) RebuildCurve = false;
        DoNotRebuild = !m_rebuild && !m_refit;
        Update();
      }
    }
    /// <summary>0: no surface, 1: Sweep2, 2: MixedNetwork.</summary>
    public int RibbonGenerationIndex { get => m_ribbon_index; set { if (SetProperty(value, ref m_ribbon_index)) Update(); } }
    public bool ExportCrossSections { get => m_export_cross_sections; set => SetProperty(value, ref m_export_cross_sections); }
    public bool ExportSegments { get => m_export_segments; set => SetProperty(value, ref m_export_segments); }
    public bool? SimpleCrossSections { get => m_simple_cross_sections; set { if (SetProperty(value, ref m_simple_cross_sections)) Update(); } }
    public bool? ShowPreview
    {
      get => m_show_preview;
      set
      {
        if (!SetProperty(value, ref m_show_preview)) return;
        // Turning the preview on computes at once, even while SystemSetup is true.
        if (value == true) CreateRibbonOffset();
        else if (DrawOffsetPreviewConduit != null) { DrawOffsetPreviewConduit.Reset(); DrawOffsetPreviewConduit.Enabled = false; Document.Views.Redraw(); }
      }
    }

    public Curve OffsetCurve { get; private set; }
    public Curve[] CrossSectionCurves { get; private set; }
    public List<Brep> SweepBreps { get; } = new List<Brep>();
    public List<Curve> CurveSegments { get; } = new List<Curve>();
    /// <summary>The slashes added by the user: extra cross sections kept between recomputes.</summary>
    public List<Curve> SweepCrossSections { get; } = new List<Curve>();
    public DrawOffsetPreview DrawOffsetPreviewConduit { get; set; }

    void Update()
    {
      if (!SystemSetup)
        CreateRibbonOffset();
    }

    /// <summary>Offsets the curve with the current settings; with the preview on, also makes the
    /// surfaces, cross sections and segments and shows them.</summary>
    public void CreateRibbonOffset()
    {
      // The conduit is made on the first compute and kept after that.
      if (DrawOffsetPreviewConduit == null)
        DrawOffsetPreviewConduit = new DrawOffsetPreview();
      // Index 2 maps to Blend and indices 0 and 1 map to Ruled. Cross sections are aligned only
      // when SimpleCrossSections is true, not when it is null.
      var parameters = new RibbonOffsetParameters
      {
        OffsetDistance = OffsetDistance,
        BlendRadius = BlendRadius,
        OffsetLocation = m_point,
        OffsetTolerance = Document.ModelAbsoluteTolerance,
        AlignCrossSections = SimpleCrossSections == true,
        RibbonSurfaceGenerationMethod = RibbonGenerationIndex > 1 ? RibbonOffsetSurfaceMethod.Blend : RibbonOffsetSurfaceMethod.Ruled
      };
      var offset = m_curve.RibbonOffset(parameters, out _, out var cross_sections, out var surfaces);
      // Rebuild is checked before refit. A null result from Rebuild or Fit keeps the plain offset.
      // A ControlPointCount of 5.0 gives 5 control points at degree 3.
      if (offset != null && RebuildCurve)
        offset = offset.Rebuild((int)ControlPointCount, 3, true) ?? offset;
      else if (offset != null && RefitCurve)
        offset = offset.Fit(3, RefitValue, Document.ModelAngleToleranceRadians) ?? offset;
      OffsetCurve = offset;
      // Old results are cleared on every compute so that a stale preview is not shown. OffsetCurve
      // is set even when the preview is off.
      SweepBreps.Clear();
      CurveSegments.Clear();
      CrossSectionCurves = null;
      if (ShowPreview != true || offset == null)
        return;
      // User slashes follow the computed cross sections. Here they are read but not removed, so
      // they survive each recompute.
      CrossSectionCurves = (cross_sections ?? new Curve[0]).Concat(SweepCrossSections).ToArray();
      // With index 0, the computed surfaces are not kept.
      if (RibbonGenerationIndex > 0 && surfaces != null)
        SweepBreps.AddRange(surfaces);
      // A PolyCurve gives one segment per part; any other curve gives a single copy.
      CurveSegments.AddRange(offset is PolyCurve poly ? poly.Explode() : new[] { offset.DuplicateCurve() });
      DrawOffsetPreviewConduit.SetPreview(OffsetCurve, CrossSectionCurves, SweepBreps);
      DrawOffsetPreviewConduit.Enabled = true;
      Document.Views.Redraw();
    }

    /// <summary>Adds a slash: a cross section from a picked point on the curve to the offset.</summary>
    public void AddSlashClick()
    {
      // Needs an offset from an earlier compute, since the slash ends on it.
      if (OffsetCurve == null)
        return;
      var gp = new GetPoint();
      gp.SetCommandPrompt(Localization.LocalizeString("Point on curve for the slash", 1962));
      // The point is picked on the input curve, and the slash runs to the closest point on the
      // offset.
      gp.Constrain(m_curve, false);
      if (gp.Get() != GetResult.Point)
        return;
      if (!OffsetCurve.ClosestPoint(gp.Point(), out var t))
        return;
      SweepCrossSections.Add(new LineCurve(gp.Point(), OffsetCurve.PointAt(t)));
      // If the preview was already on, this setter does nothing, so the explicit compute is what
      // shows the new slash.
      ShowPreview = true;
      CreateRibbonOffset();
    }
  }
}

/*
 * Offsets a closed curve picked by the user toward a picked side point. The curve, the point and a
 * plane normal go to a dialog whose view model computes the offset and its preview. Values are
 * restored from saved settings before the dialog opens and written back afterwards. Interactive
 * runs use the dialog; scripted runs use a command-line option loop. The offset curve, cross
 * sections, joined sweep breps and segments held by the view model are then added to the document,
 * and the preview is shut down.
 */
using System;
using System.Linq;
using Commands.UI;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.Collections;
using Rhino.FileIO;
namespace Commands.Commands;
public class RibbonOffset : Command
{
    /// <summary>
    /// Curve shared with Gp_DynamicDraw; it must be set before the side point is requested.
    /// </summary>
    private NurbsCurve m_offset_ncurve;
    public RibbonOffset()
    {
        Instance = this;
    }
    /// <summary>
    /// Refers to the most recently constructed instance.
    /// </summary>
    public static RibbonOffset Instance { get; private set; }
    public override string EnglishName => LOC.COMMANDNAME(nameof(RibbonOffset));
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        // The preselection is cleared as soon as it contains anything that is not a closed curve,
        // before the pick below.
        foreach (var rhObj in doc.Objects.GetSelectedObjects(true, true))
        {
            var curve = rhObj.Geometry as Curve;
            if (curve is null)
            {
                doc.Objects.UnselectAll(true);
                doc.Views.Redraw();
                break;
            }
            if (!curve.IsClosed)
            {
                doc.Objects.UnselectAll();
                doc.Views.Redraw();
                break;
            }
        }
        var go = new GetObject();
        go.SetCommandPrompt(Localization.LocalizeString("Select closed curve to offset", 1954));
        go.GeometryFilter = ObjectType.Curve;
        go.GeometryAttributeFilter = GeometryAttributeFilter.ClosedCurve;
        go.Get();
        if (go.Result() != GetResult.Object)
        {
            return Result.Cancel;
        }
        // Only the first selected object is used.
        var curve_crv = go.Objects().FirstOrDefault()?.Geometry() as Curve;
        if (curve_crv is null)
        {
            return Result.Cancel;
        }
        m_offset_ncurve = curve_crv.ToNurbsCurve();
        // A planar curve constrains the side pick to its own plane; otherwise the plane passes
        // through the curve start with the active construction plane's normal.
        var rc = m_offset_ncurve.TryGetPlane(out var plane);
        var gp = new GetPoint();
        gp.SetCommandPrompt(Localization.LocalizeString("Side to offset", 1955));
        if (rc)
        {
            _ = gp.Constrain(plane, false);
        }
        else
        {
            var start_pt = m_offset_ncurve.PointAtStart;
            var view_plane = doc.Views.ActiveView.ActiveViewport.ConstructionPlane();
            var plane2 = new Plane(start_pt, view_plane.Normal);
            _ = gp.Constrain(plane2, false);
        }

        // Draws a tracking line from the cursor to the curve while the side is picked.
        gp.DynamicDraw += Gp_DynamicDraw;
        gp.Get();
        if (gp.Result() != GetResult.Point)
        {
            return Result.Cancel;
        }
        var point = gp.Point();  // get the selected point
        var view = gp.View();    // get the view from where the point was selected
        gp.SetCommandPrompt(string.Empty);
        gp.SetCommandPrompt(Localization.LocalizeString("Calculating offset...", 1956));
        // For a non-planar curve the plane is replaced by the construction plane of the view where
        // the side was picked; only its normal is passed on.
        if (!rc)
        {

            plane = view.ActiveViewport.ConstructionPlane(); // get the construction plane of the view. i.e. Top, Front, ...
        }
        doc.Views.Redraw();
        var dialog = new RibbonOffsetCommandDialog(doc, curve_crv, point, plane.Normal);
        // The view model comes from the dialog's DataContext; any other type ends the command.
        if (dialog.DataContext is not RibbonOffsetViewModel viewmodel)
        {
            return Result.Cancel;
        }
        // Restores the last run's values; the second arguments are the defaults for a first run.
        viewmodel.OffsetDistance = Settings.GetDouble("offsetDistance", 1.0);
        viewmodel.BlendRadius = Settings.GetDouble("blendRadius", 1.0);
        viewmodel.DoNotRebuild = Settings.GetBool("donotrebuild", true);
        viewmodel.RebuildCurve = Settings.GetBool("rebuild", false);
        viewmodel.ControlPointCount = Settings.GetDouble("controlpointcount", 5.0);
        viewmodel.RefitValue = Settings.GetDouble("refitvalue", 0.01);
        viewmodel.RefitCurve = Settings.GetBool("refit", false);
        viewmodel.RibbonGenerationIndex = Settings.GetInteger("ribbonindex", 0);
        viewmodel.ExportCrossSections = Settings.GetBool("exportcs", false);
        viewmodel.ExportSegments = Settings.GetBool("segments", false);
        viewmodel.ShowPreview = Settings.GetBool("preview", false);
        viewmodel.SystemSetup = false;
        if (mode == RunMode.Interactive)
        {
            // The offset is computed before the dialog opens.
            viewmodel.CreateRibbonOffset();
            if (dialog.ShowSemiModal(doc, RhinoEtoApp.MainWindow) != Result.Success)
            {
                // If the dialog is not accepted and a preview conduit exists, preview is switched
                // off and the conduit is replaced by a disabled one before cancelling.
                if (viewmodel.DrawOffsetPreviewConduit == null)
                {
                    return Result.Cancel;
                }
                viewmodel.ShowPreview = false;
                viewmodel.DrawOffsetPreviewConduit = new DrawOffsetPreview
                {
                    Enabled = false
                };
                return Result.Cancel;
            }
        }
        else if (RunMode.Scripted == mode)
        {
            // Scripted runs start without preview, exports or surface, and compute the offset once
            // before options are shown.
            viewmodel.ShowPreview = false;
            viewmodel.ExportSegments = false;
            viewmodel.ExportCrossSections = false;
            viewmodel.RibbonGenerationIndex = 0;
            viewmodel.CreateRibbonOffset();
            var on_str = Localization.LocalizeCommandOptionValue("On", 1998);
            var off_str = Localization.LocalizeCommandOptionValue("Off", 1999);
            // Distances must be at least the model absolute tolerance, the point count at least 3
            // and the fit tolerance non-negative.
            var odbl = new OptionDouble(viewmodel.OffsetDistance, viewmodel.Document.ModelAbsoluteTolerance, double.MaxValue);
            var bdbl = new OptionDouble(viewmodel.BlendRadius, viewmodel.Document.ModelAbsoluteTolerance, double.MaxValue);
            var cpcnt = new OptionDouble(viewmodel.ControlPointCount, 3, double.MaxValue);
            var rftol = new OptionDouble(viewmodel.RefitValue, 0.0, double.MaxValue);
            var rebuild_tgl = new OptionToggle(viewmodel.RebuildCurve, off_str, on_str);
            var refit_tgl = new OptionToggle(viewmodel.RefitCurve, off_str, on_str);
            var csecs_tgl = new OptionToggle(viewmodel.ExportCrossSections, off_str, on_str);
            var segmt_tgl = new OptionToggle(viewmodel.ExportSegments, off_str, on_str);
            // Surface creation starts off; the method toggle starts at Sweep2, since the
            // generation index was set to 0 above.
            var ribbn_tgl = new OptionToggle(false, off_str, on_str);
            var setct_tgl = new OptionToggle(viewmodel.ShowPreview == true, off_str, on_str);
            var proc_tgl = new OptionToggle(viewmodel.RibbonGenerationIndex > 1, Localization.LocalizeCommandOptionValue("Sweep2", 2000), Localization.LocalizeCommandOptionValue("MixedNetwork", 2002));
            var simpl_tgl = new OptionToggle(viewmodel.SimpleCrossSections == true, off_str, on_str);
            var gopt = new GetOption();
            gopt.AcceptNothing(true);
            gopt.SetCommandPrompt(Localization.LocalizeString("RibbonOffset options", 1961));
            while (true)
            {
                // Options are rebuilt on every pass so they follow the toggles. Rebuild and refit
                // hide each other, and point count and fit tolerance appear only with their own
                // toggle. The surface options appear only with CreateSurface.
                gopt.ClearCommandOptions();
                _ = gopt.AddOptionDouble(Localization.LocalizeCommandOptionName("OffsetDistance", 1967), ref odbl);
                _ = gopt.AddOptionDouble(Localization.LocalizeCommandOptionName("BlendRadius", 1968), ref bdbl);
                if (!refit_tgl.CurrentValue)
                {
                    _ = gopt.AddOptionToggle(Localization.LocalizeCommandOptionName("RebuildResult", 1969), ref rebuild_tgl);
                }
                if (!rebuild_tgl.CurrentValue)
                {
                    _ = gopt.AddOptionToggle(Localization.LocalizeCommandOptionName("RefitResult", 1970), ref refit_tgl);
                }
                if (rebuild_tgl.CurrentValue)
                {
                    _ = gopt.AddOptionDouble(Localization.LocalizeCommandOptionName("PointCount", 1971), ref cpcnt);
                }
                if (refit_tgl.CurrentValue)
                {
                    _ = gopt.AddOptionDouble(Localization.LocalizeCommandOptionName("FitTolerance", 1972), ref rftol);
                }
                _ = gopt.AddOptionToggle(Localization.LocalizeCommandOptionName("CreateSurface", 1973), ref ribbn_tgl);
                if (ribbn_tgl.CurrentValue)
                {
                    _ = gopt.AddOptionToggle(Localization.LocalizeCommandOptionName("SurfaceMethod", 1974), ref proc_tgl);
                    if (!proc_tgl.CurrentValue)
                    {
                        _ = gopt.AddOption(Localization.LocalizeCommandOptionName("AddSlash", 1991));
                    }
                    else
                    {
                        _ = gopt.AddOptionToggle(Localization.LocalizeCommandOptionName("AlignCSec", 1992), ref simpl_tgl);
                    }
                    _ = gopt.AddOptionToggle(Localization.LocalizeCommandOptionName("KeepSegments", 1993), ref segmt_tgl);
                    _ = gopt.AddOptionToggle(Localization.LocalizeCommandOptionName("KeepCrossSections", 1994), ref csecs_tgl);
                    _ = gopt.AddOptionToggle(Localization.LocalizeCommandOptionName("Preview", 1997), ref setct_tgl);
                }
                _ = gopt.Get();
                // Any result other than an option, such as Enter or Cancel, ends the loop.
                if (gopt.Result() != GetResult.Option)
                {
                    break;
                }
                // Every option change copies all toggles and values into the view model.
                viewmodel.ShowPreview = setct_tgl.CurrentValue;
                viewmodel.SimpleCrossSections = simpl_tgl.CurrentValue;
                viewmodel.OffsetDistance = odbl.CurrentValue;
                viewmodel.BlendRadius = bdbl.CurrentValue;
                viewmodel.RebuildCurve = rebuild_tgl.CurrentValue;
                viewmodel.ControlPointCount = cpcnt.CurrentValue;
                viewmodel.RefitCurve = refit_tgl.CurrentValue;
                viewmodel.RefitValue = rftol.CurrentValue;
                viewmodel.ExportSegments = segmt_tgl.CurrentValue;
                viewmodel.ExportCrossSections = csecs_tgl.CurrentValue;
                // Generation index 0 means no surface, 1 means Sweep2 and 2 means MixedNetwork.
                if (ribbn_tgl.CurrentValue)
                {
                    viewmodel.RibbonGenerationIndex = proc_tgl.CurrentValue ? 2 : 1;
                }
                else
                {
                    viewmodel.RibbonGenerationIndex = 0;
                }
                if (viewmodel.RibbonGenerationIndex != 1)
                {
                    continue;
                }
                // Indices count from 1 in the order options were added. OffsetDistance,
                // BlendRadius, the two rebuild/refit options, CreateSurface and SurfaceMethod
                // always come first, so AddSlash is 7.
                if (gopt.OptionIndex() == 7)
                {
                    // Adding a slash also turns the preview toggle on, which reaches the view
                    // model on the next pass.
                    setct_tgl.CurrentValue = true;
                    viewmodel.AddSlashClick();
                }
            }
            // Only Cancel discards; Enter falls through to adding the results.
            if (gopt.Result() == GetResult.Cancel)
            {
                viewmodel.ShowPreview = false;
                viewmodel.DrawOffsetPreviewConduit.Reset();
                viewmodel.DrawOffsetPreviewConduit.Enabled = false;
                doc.Views.RedrawEnabled = true;
                doc.Views.Redraw();
                return Result.Cancel;
            }
        }

        // Redrawing stays off while results are added and is turned back on at the end.
        doc.Views.RedrawEnabled = false;
        // When a surface was requested without preview, preview is switched on before SweepBreps
        // is read below.
        if (viewmodel.ShowPreview == false
            && viewmodel.RibbonGenerationIndex > 0)
        {
            RhinoApp.CommandPrompt = Localization.LocalizeString("Creating ribbon offset..", 1975);
            viewmodel.ShowPreview = true;
        }
        // The offset curve is added only when the view model produced one.
        if (viewmodel.OffsetCurve != null)
        {
            _ = doc.Objects.AddCurve(viewmodel.OffsetCurve);
        }
        if (viewmodel.ExportCrossSections)
        {
            // An empty cross-section set likewise switches preview on before the curves are read.
            if (viewmodel.CrossSectionCurves == null || viewmodel.CrossSectionCurves.Length == 0)
            {
                viewmodel.ShowPreview = true;
            }
            if (viewmodel.CrossSectionCurves != null)
            {
                foreach (var cc in viewmodel.CrossSectionCurves)
                {
                    _ = doc.Objects.AddCurve(cc);
                }
            }
        }
        if (viewmodel.SweepBreps != null
            && viewmodel.SweepBreps.Any())
        {
            // Sweep pieces are joined within the model absolute tolerance, and each joined brep is
            // added.
            var joined_sweeps = Brep.JoinBreps(viewmodel.SweepBreps, doc.ModelAbsoluteTolerance);
            foreach (var sweep in joined_sweeps)
            {
                _ = doc.Objects.AddBrep(sweep);
            }
        }
        if (viewmodel.ExportSegments)
        {
            if (viewmodel.CurveSegments.Count == 0)
            {
                viewmodel.ShowPreview = true;
            }
            foreach (var crv in viewmodel.CurveSegments)
            {
                _ = doc.Objects.AddCurve(crv);
            }
        }
        // Settings are saved before preview is cleared, so the stored preview flag can be true
        // when it was switched on above.
        Settings.SetDouble("offsetDistance", viewmodel.OffsetDistance);
        Settings.SetDouble("blendRadius", viewmodel.BlendRadius);
        Settings.SetBool("donotrebuild", viewmodel.DoNotRebuild);
        Settings.SetBool("rebuild", viewmodel.RebuildCurve);
        Settings.SetDouble("controlpointcount", viewmodel.ControlPointCount);
        Settings.SetDouble("refitvalue", viewmodel.RefitValue);
        Settings.SetBool("refit", viewmodel.RefitCurve);
        Settings.SetInteger("ribbonindex", viewmodel.RibbonGenerationIndex);
        Settings.SetBool("exportcs", viewmodel.ExportCrossSections);
        Settings.SetBool("segments", viewmodel.ExportSegments);
        Settings.SetBool("preview", viewmodel.ShowPreview == true);
        viewmodel.ShowPreview = false;
        // Preview geometry is disposed, sweep cross sections cleared and the conduit disabled only
        // when a conduit exists.
        if (viewmodel.DrawOffsetPreviewConduit != null)
        {
            viewmodel.DrawOffsetPreviewConduit.DisposePreviewObjects();
            viewmodel.SweepCrossSections.Clear();
            viewmodel.DrawOffsetPreviewConduit.Enabled = false;
        }
        doc.Views.RedrawEnabled = true;
        doc.Views.Redraw();
        gp.DynamicDraw -= Gp_DynamicDraw;
        gp.Dispose();
        go.Dispose();
        m_offset_ncurve.Dispose();
        GC.Collect();
        return Result.Success;
    }

    /// <summary>
    /// Draws a line from the cursor to the closest curve point in the tracking color, skipping it
    /// when the cursor lies on the curve.
    /// </summary>
    private void Gp_DynamicDraw(object sender, GetPointDrawEventArgs e)
    {
        if (m_offset_ncurve is null)
        {
            return;
        }
        _ = m_offset_ncurve.ClosestPoint(e.CurrentPoint, out var parameter);
        Point3d srfPoint = m_offset_ncurve.PointAt(parameter);
        var segment = new Line(e.CurrentPoint, srfPoint);
        if (segment.Length > 0)
        {
            e.Display.DrawLine(segment, Rhino.ApplicationSettings.AppearanceSettings.TrackingColor);
        }

    }
}

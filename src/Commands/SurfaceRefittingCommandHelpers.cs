/*
 * Drives three interactive refit workflows on a Brep face: refitting a face to one of its trimming
 * edges, splitting and refitting a face along a projected curve, and fitting curves from a curve
 * onto a face. Each Pick method first gathers and checks its input through GetObject loops, then
 * runs an option loop in which the Degree, Automatic and knot-editing choices rebuild a list of
 * user knots in surface parameters and call FitTrim, SplitRefitSrf or FitCurve again to refresh a
 * conduit preview. Those fit wrappers copy the face, raise its degree in the fit direction when
 * asked, turn the user knots into a normalized vector with GetKnotVector, call the native fitting
 * routine and measure the largest deviation that the prompts then display. Each knot edit first
 * pushes a copy of the previous list onto a per-degree history stack, so Undo and degree changes
 * can restore it. When a Pick method ends, it hands the final knot list, degree and toggles back
 * through its ref and out parameters.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime.InteropWrappers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using static Rhino.UI.Localization;

namespace Commands.Commands
{
  /// <summary>
  /// Static holder for the helpers; it declares no fields, so the Pick methods keep all of their
  /// interactive state in locals and nothing is shared between calls.
  /// </summary>
  static class SurfaceRefittingCommandHelpers
  {
    /// <summary>
    /// Callback function for Boolean option value.
    /// </summary>
    public delegate bool GetBool();

    /// <summary>
    /// Callback function for Integer option value.
    /// </summary>
    public delegate int GetInt();

        #region FitTrim stuff

        /// <summary>
        /// Runs the refit-to-edge interaction. It loops until the user picks a trimming edge of a
        /// one-face, one-loop Brep that the native check accepts and whose first FitTrim succeeds,
        /// then offers toggles, Degree and EditKnots until Enter or cancel. It returns Cancel, with
        /// the input's grips restored, when the last prompt was cancelled; otherwise it returns
        /// Success with nDegree set to the chosen degree and knotExtrema set to the user knots in
        /// surface parameters. nExtraKnotsPerSpan is reset to 0 on entry, so the incoming value is
        /// ignored.
        /// </summary>
        internal static Rhino.Commands.Result PickFitTrimEdgeStuff(
      Rhino.RhinoDoc doc,
      out BrepEdge brepEdge,
      out BrepFace brepFace,      
      out ObjRef brepObjRef,
      out int nDegree,
      ref int nExtraKnotsPerSpan,
      ref double[] knotExtrema,
      ref bool bSections,
      ref bool bDeleteInput,
      ref bool bMidpoints,
      out double maxDev,
      out bool isTransposed,
      out bool isFlipped,
      out bool bGripsOn)
        {
            const bool bRetrim = false;  // Used to specify whether we want to split the other parts of the trimmed surface that
            // are not fit. We no longer support it.

            bGripsOn = false;

            // Out parameters get defaults up front because the language requires them to be
            // assigned on every return, including the early Cancel return from the selection
            // prompt.
            nDegree = 0;
            brepEdge = null;
            // bExtendEdgesOption backs the DeleteInput option. The three toggles are created once,
            // outside the loops, so their state carries across every prompt rebuilt below;
            // bSections and bDeleteInput are read back from them when the method ends.
            Rhino.Input.Custom.OptionToggle bExtendEdgesOption = new Rhino.Input.Custom.OptionToggle(bDeleteInput, LocalizeCommandOptionValue("No", 2129), LocalizeCommandOptionValue("Yes", 2130));
            Rhino.Input.Custom.OptionToggle bCreateBeziersOption = new Rhino.Input.Custom.OptionToggle(bSections, LocalizeCommandOptionValue("No", 2131), LocalizeCommandOptionValue("Yes", 2132));
            // The Midpoints toggle is only offered inside the knot editor; its value feeds the
            // previousMid local that the editor's callbacks read.
            Rhino.Input.Custom.OptionToggle midpointsOption = new Rhino.Input.Custom.OptionToggle(bMidpoints, LocalizeCommandOptionValue("No", 2131), LocalizeCommandOptionValue("Yes", 2132));

            // This is both the owner of the brep edge and the input face
      brepFace = null;

            // This is both the owner of the brep edge and the input object ref
      brepObjRef = null;

            // faceIndex picks the surface direction that the user knots live in: 0 for U, 1 when
            // the native check reports a transposed fit. Iso curves for the editor are drawn with
            // direction 1 - faceIndex, so each one shows the line of constant knot value.
            int faceIndex = 0;
      // NaN means no deviation has been measured yet; the prompts append a deviation only when it
      // is a number above SqrtEpsilon.
      maxDev = double.NaN;
      // User-added knots in the face's own parameter space, kept sorted ascending by the insertion
      // code below. In the editor, curves[i] is the iso curve at knotList[i], and removal by index
      // depends on that alignment.
      List<double> knotList = new List<double>();
      nExtraKnotsPerSpan = 0;
      isTransposed = false;
      isFlipped = false;

      GetResult stat;
      Brep retrimmedBrep;
      // The conduit is created only after an object is picked, because it needs the picked
      // object's grip state.
      DrawSurfaceConduit surfaceConduit = null;

            // Selection loop: each rejected pick is deselected and the views redrawn before the
            // prompt repeats; the loop is left only by a successful first fit or by a Cancel
            // return.
            while (true)
            {
                // Get parameters
                Rhino.Input.Custom.GetObject gtr = new Rhino.Input.Custom.GetObject();
                // Sub-object selection plus the edge filter and the trimming-boundary attribute
                // filter let the user pick a single trim edge rather than the whole Brep.
                gtr.SubObjectSelect = true;
                gtr.SetCommandPrompt(LocalizeString("Select a trimmed surface edge", 2049));
                gtr.GeometryFilter = ObjectType.EdgeFilter;
                gtr.GeometryAttributeFilter = GeometryAttributeFilter.TrimmingBoundaryEdge;
                gtr.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2119), ref bExtendEdgesOption);
                int createBezLoopOpt = gtr.AddOptionToggle(LocalizeCommandOptionName("CreateBeziers", 2313), ref bCreateBeziersOption);
                int delInpLoopOpt = gtr.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2125), ref bExtendEdgesOption);

                // Get returns Option when a command-line option is clicked, which only updates
                // flags and re-prompts; any other result falls to the object branch.
                stat = gtr.Get();

                if (stat == GetResult.Option) //if user chose options from Command Line
                {
                    // Option hits only copy the toggle state into the caller's flags; the loop
                    // then builds a new prompt.
                    if (gtr.Option().Index == createBezLoopOpt) bSections = bCreateBeziersOption.CurrentValue;

                    if (gtr.Option().Index == delInpLoopOpt) bDeleteInput = bExtendEdgesOption.CurrentValue;
                }
                else
                {
                    // Any result other than exactly one picked object ends the whole command with
                    // Cancel.
                    if (stat != GetResult.Object || gtr.ObjectCount != 1) return Rhino.Commands.Result.Cancel;

                    brepObjRef = gtr.Object(0);
                    // The input's grip state is remembered so it can be put back on cancel, and
                    // the conduit starts with the same state.
                    bGripsOn = brepObjRef.Object().GripsOn;
                    surfaceConduit = new DrawSurfaceConduit(doc, bGripsOn);


                    if (brepObjRef != null)
                    {
                        // The edge comes from the object reference; when it is not an edge, the
                        // loop simply prompts again.
                        brepEdge = brepObjRef.Edge();
                       
                        Brep brep = brepObjRef.Brep();

                        if (brepEdge != null)
                        {
                            // Only single-face Breps are accepted; the face used below is always
                            // Faces[0].
                            if (brep.Faces.Count != 1)
                            {
                                RhinoApp.WriteLine(LocalizeString("Selected Brep can only have one face.", 2292));
                                doc.Objects.Select(brepObjRef, false);
                                doc.Views.Redraw();
                                continue;
                            }

                            brepFace = brep.Faces[0];

                            // The native check decides whether this edge can drive a refit of the
                            // face and fills isTransposed and isFlipped, which fix the fit
                            // direction for the rest of the method.
                            if (!UnsafeNativeMethods.RHC_RhIsRefitTrimValid(
                              Rhino.Runtime.Interop.NativeGeometryConstPointer(brepFace), Rhino.Runtime.Interop.NativeGeometryConstPointer(brepEdge), Vector3d.Zero,
                              doc.ModelAbsoluteTolerance,
                              false,
                              Point3d.Origin,
                              IntPtr.Zero,
                              IntPtr.Zero,
                              ref isTransposed,
                              ref isFlipped))
                            {
                                RhinoApp.WriteLine(LocalizeString("Selected Brep can only have one face.", 2292));
                                doc.Objects.Select(brepObjRef, false);
                                doc.Views.Redraw();
                                continue;
                            }
                            // Transposed fits put the user knots in V (index 1); otherwise they go
                            // in U (index 0).
                            faceIndex = isTransposed ? 1 : 0;
                            // A face with more than one loop, for example one with a hole, is
                            // rejected and the prompt repeats.
                            if (brepFace.Loops.Count != 1)
                            {
                                RhinoApp.WriteLine(LocalizeString("Selected Brep cannot have multiple loops.", 2113));
                                doc.Objects.Select(brepObjRef, false);                                
                                doc.Views.Redraw();
                                continue;
                            }

                      // The preview colour follows the input object's layer when DeleteInput is on
                      // and the current layer otherwise; the same expression is evaluated again
                      // each time DeleteInput changes.
                      surfaceConduit._surfColor = bDeleteInput && brepObjRef != null ? doc.Layers[brepObjRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;

                      // The first fit uses degree 0, which keeps the face's own degree because
                      // FitTrim raises it only when the face degree is lower, and passes an empty
                      // knot list with zero extra knots, so GetKnotVector returns an empty vector.
                      // bRetrim is false, so FitTrim's retrim branch is not entered from this
                      // picker.
                      Surface[] surfaces = FitTrim(doc, brepFace, brepEdge, isTransposed, 0, nExtraKnotsPerSpan, knotList, bSections, surfaceConduit, ref maxDev, bRetrim, out retrimmedBrep);

                            // A null result means the native fit produced no surface; FitTrim has
                            // already printed a message, and the pick is deselected and asked for
                            // again.
                            if (null != surfaces)
                                break;

                            doc.Objects.Select(brepObjRef, false);                            
                            doc.Views.Redraw();
                            continue; 
                        }
                    }
                }
            }


            // Grips on the input are hidden during the preview. bGripsOn keeps the original state
            // for the cancel path, while orig_gripson follows the ShowGrips toggle and only drives
            // the conduit.
            brepObjRef.Object().GripsOn = false;
            bool orig_gripson = bGripsOn;
            doc.Views.Redraw();
            // degreeListDict maps each degree tried to its own undo stack of knot-list snapshots,
            // so switching to another degree and back restores the knots last used at that degree.
            var degreeListDict = new Dictionary<int, List<List<double>>>();
            var knotHistory = new List<List<double>>();

            // nDegree becomes the face degree in the fit direction and serves as the lower bound
            // for the Degree option.
            nDegree = brepFace.Degree(faceIndex);
            degreeListDict.Add(nDegree, knotHistory);
            int ndegre = nDegree; // the maximum degree in dictionary
            // Current value and lower bound are both the face degree and the upper bound is 31, so
            // the Degree prompt can only keep or raise the degree.
            var ndegOption = new Rhino.Input.Custom.OptionInteger(ndegre, ndegre, 31);



            var displayGrip = new OptionToggle(orig_gripson, LocalizeCommandOptionValue("Off", 2135), LocalizeCommandOptionValue("On", 2136));
            List<Curve> curves = new List<Curve>();
            // Option loop: each pass rebuilds the prompt, so the deviation text and option list
            // reflect the latest fit.
            while (true)
            {
                Rhino.Input.Custom.GetOption gtr = new Rhino.Input.Custom.GetOption();
                // With AcceptNothing, Enter returns Nothing, which leaves the loop with a
                // non-Cancel stat and leads to Success.
                gtr.AcceptNothing(true);

                string strMaxDev = LocalizeString("Select option or press Enter when done", 2293);
                // Deviations at or below SqrtEpsilon are treated as zero and left out of the
                // prompt.
                if (!double.IsNaN(maxDev) && maxDev > RhinoMath.SqrtEpsilon)
                {
                    // G6 with the invariant culture gives at most six significant digits and a dot
                    // decimal separator, for example 0.000123456789 shows as 0.000123457.
                    strMaxDev += string.Format(LocalizeString(" (max deviation = {0})", 2294), maxDev.ToString("G6", System.Globalization.CultureInfo.InvariantCulture));
                }
                gtr.SetCommandPrompt(strMaxDev);
                int createBezLoopOpt = gtr.AddOptionToggle(LocalizeCommandOptionName("CreateBeziers", 2314), ref bCreateBeziersOption);
                int delInpLoopOpt = gtr.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2125), ref bExtendEdgesOption);
                int showGrips = gtr.AddOptionToggle(LocalizeCommandOptionName("ShowGrips", 2560), ref displayGrip);

                int degeOpt = -1;

                // Degree is offered only when the surface has a NURBS form, because the degree
                // raise in the fit wrappers goes through ToNurbsSurface.
                if (brepFace.UnderlyingSurface().HasNurbsForm() != 0)
                {
                    degeOpt = gtr.AddOptionInteger(LocalizeCommandOptionName("Degree", 2003), ref ndegOption);
                }

                int editknotOpt = gtr.AddOption(LocalizeCommandOptionName("EditKnots", 2315)); //EditKnots

                stat = gtr.Get();

                // Any non-option result ends the loop; stat keeps that result, and the Cancel test
                // after the loop chooses the return value from it.
                if (GetResult.Option != stat) break;

                if (gtr.Option().Index == createBezLoopOpt)
                {
                    bSections = bCreateBeziersOption.CurrentValue;
                }
                else if (gtr.Option().Index == delInpLoopOpt)
                {
                    // DeleteInput changes only recolour the preview; nothing is refit.
                    bDeleteInput = bExtendEdgesOption.CurrentValue;
              surfaceConduit._surfColor = bDeleteInput && brepObjRef != null ? doc.Layers[brepObjRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;
                    doc.Views.Redraw();
                }
                else if (gtr.Option().Index == showGrips)
                {
                    // ShowGrips affects only the conduit; the input object's GripsOn stays off
                    // until a cancel restores it.
                    orig_gripson = displayGrip.CurrentValue;
                    surfaceConduit.m_bGripsOn = orig_gripson;
                    doc.Views.Redraw();
                }
                else if (gtr.Option().Index == degeOpt)
                {
                    // Example: face degree 3 with user knots [0.4]. Choosing 5 saves [0.4] on the
                    // degree-3 stack, creates an empty degree-5 stack, clears the knots and
                    // refits. Choosing 3 again saves [] on the degree-5 stack, finds the degree-3
                    // stack, pops [0.4] back and refits.
                    if (ndegOption.CurrentValue >= nDegree)  // the degree can only be greater than or equal to input srf degree
                    {
                        ndegre = ndegOption.CurrentValue;  // dealing with new degre.
                    }
                    // The current knots are pushed as a copy before switching, so the stack of the
                    // degree being left can give them back later.
                    knotHistory.Add(new List<double>(knotList));
                    // The degree has been used before: its stack becomes current, and the snapshot
                    // on top becomes the live knot list.
                    if (degreeListDict.TryGetValue(ndegre, out var currentList))
                    {
                        // Picking the degree already in use finds the stack that was just pushed
                        // to, so the pop below returns the same knots and only refits.
                        knotHistory = currentList;
                        if (knotHistory.Count > 0)
                        {
                            knotList = knotHistory[knotHistory.Count - 1];
                            knotHistory.RemoveAt(knotHistory.Count - 1);
                            Surface[] surfaces = FitTrim(doc, brepFace, brepEdge, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bSections, surfaceConduit, ref maxDev, bRetrim, out retrimmedBrep);
                            doc.Views.Redraw();
                        }

                    }
                    else{
                        // A degree never used before starts with an empty stack and no user knots.
                        knotHistory = new List<List<double>>();
                        ndegre = ndegOption.CurrentValue;
                        degreeListDict.Add(ndegre, knotHistory);
                        knotList.Clear();
                        Surface[] surfaces = FitTrim(doc, brepFace, brepEdge, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bSections, surfaceConduit, ref maxDev, bRetrim, out retrimmedBrep);
                        doc.Views.Redraw();
                    }
                    // Degree changes return straight to the option prompt; nothing below applies
                    // to them.
                    continue;
                }
                else if (gtr.Option().Index == editknotOpt) //editknotOpt
        {
                    // The editor works on a NURBS copy of the input face, not the degree-raised
                    // copy used for fitting, so picked parameters, surface knots and iso curves
                    // are all in the input's parameter space.
                    NurbsSurface ns = brepFace.ToNurbsSurface();
                    // previousMid is captured by the callbacks below; the Midpoints option writes
                    // to it so those callbacks see the new value without rebuilding the objects.
                    bool previousMid = bMidpoints;
                    // The curve list is cleared and rebuilt from knotList so that curve indices
                    // match knot indices when the editor opens.
                    curves.Clear();

                    GetKnotExtremaIsoCurves(1 - faceIndex, ns, curves, knotList);
            Color drawSurfColor = bDeleteInput && brepObjRef != null ? doc.Layers[brepObjRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;

                    // The point getter receives the shared curves and knotList lists, a callback
                    // that always returns false, a callback that reports the current Midpoints
                    // setting, the iso direction and the preview colour.
                    GetInsertKnotSurfacePoint gp = new GetInsertKnotSurfacePoint(
                      ns,
                      curves,
                      knotList,
                      () => { return false; },
                      () => { return previousMid; },
                      1 - faceIndex,
                      drawSurfColor);

                    // The draw object is given a callback that returns gp.ClosestCurve, so it
                    // reads the getter's current value each time it calls it, plus the same curves
                    // list and Midpoints callback.
                    SurfaceKnotDraw draw = new SurfaceKnotDraw(
             () => { return gp.ClosestCurve; },
             curves,
             1 - faceIndex,
              drawSurfColor,
             () => { return previousMid; },
             ns);

                    // Knot editor loop: each pass re-registers the options and prompt, refreshes
                    // the display from knotList, then applies one pick, option, undo or exit.
                    for (; ; )
                    {
                        // Options are cleared first because they are added again on every pass;
                        // without this the option list would grow each time.
                        gp.ClearCommandOptions();
                        gp.SetCursor(Rhino.UI.CursorStyle.Default);

                        int createBezKnotOpt = gp.AddOptionToggle(LocalizeCommandOptionName("CreateBeziers", 2125), ref bCreateBeziersOption);
                        int delInpKnotOpt = gp.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2125), ref bExtendEdgesOption);
                        int showGripsKnotOpt = gp.AddOptionToggle(LocalizeCommandOptionName("ShowGrips", 2561), ref displayGrip);
                        int midpointOptInd = gp.AddOptionToggle(LocalizeCommandOptionName("Midpoints", 2316), ref midpointsOption);
                        int AutoID = gp.AddOption(LocalizeCommandOptionName("Automatic", 2510));

                        if (Rhino.Runtime.HostUtils.RunningOnWindows)
                        {
                            strMaxDev = LocalizeString("Point on surface to add knot. Hold Ctrl to remove knot. Press Enter when done editing", 2295);
                        }
                        else
                        {
                            strMaxDev = LocalizeString("Point on surface to add knot. Hold CMD to remove knot. Press Enter when done editing", 2296);
                        }
                        if (!double.IsNaN(maxDev) && maxDev > RhinoMath.SqrtEpsilon)
                        {
                            strMaxDev += string.Format(LocalizeString(" (max deviation = {0})", 2297), maxDev.ToString("G6", System.Globalization.CultureInfo.InvariantCulture));
                        }

                        gp.SetCommandPrompt(strMaxDev);
                        // Undo is offered only when the current degree's stack holds a snapshot.
                        gp.AcceptUndo(knotHistory.Count > 0);
                        // Picks are constrained to the NURBS copy, so the point carries surface
                        // parameters.
                        gp.Constrain(ns, false);
                        gp.AcceptNothing(true);

                        // Both conduits are off while the construction points are rebuilt from
                        // knotList and passed to the draw object, then turned back on and the
                        // views redrawn, so the display matches the current list.
                        draw.Enabled = false;
                        surfaceConduit.Enabled = false;
                        gp.UpdateConstructionPoints(knotList);
                        draw.SetPoints(gp.GetConstructionPoints());
                        draw.Enabled = true;
                        surfaceConduit.Enabled = true;
                        doc.Views.Redraw();

                        stat = gp.Get();
                        // ClosestCurve is read right after Get; a value of 0 or more is treated
                        // below as a request to remove the knot at that index.
                        int addedCrv = gp.ClosestCurve;

                        if (stat == GetResult.Option)
                        {
                            // Midpoints updates both the caller's flag and the local that the
                            // callbacks read.
                            if (gp.Option().Index == midpointOptInd) { bMidpoints = previousMid = midpointsOption.CurrentValue; }
                            else if (gp.Option().Index == createBezKnotOpt) bSections = bCreateBeziersOption.CurrentValue;
                            else if (gp.Option().Index == delInpKnotOpt)
                            {
                                bDeleteInput = bExtendEdgesOption.CurrentValue;
                        surfaceConduit._surfColor = bDeleteInput && brepObjRef != null ? doc.Layers[brepObjRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;
                                doc.Views.Redraw();
                            }
                            else if (gp.Option().Index == showGripsKnotOpt)
                            {
                                orig_gripson = displayGrip.CurrentValue;
                                surfaceConduit.m_bGripsOn = orig_gripson;
                                doc.Views.Redraw();
                            }
                            else if (gp.Option().Index == AutoID)
                            {
                                // Automatic halves every gap. Example: surface knots [0,0,0,1,1,1]
                                // with no user knots give the candidate [0.5]; pressing it again
                                // merges to [0,0,0,0.5,1,1,1] and adds [0.25,0.75].
                                List<double> newKnots = (faceIndex == 1 ? ns.KnotsV : ns.KnotsU).ToList();
                                newKnots.AddRange(knotList);
                                newKnots.Sort();
                                List<double> autoKnots = new List<double>(newKnots.Count);
                                // Only adjacent values that differ by more than SqrtEpsilon form a
                                // gap, so repeated surface knots add no candidates.
                                for (int i = 1; i < newKnots.Count; i++)
                                {
                                    if (Math.Abs(newKnots[i - 1] - newKnots[i]) > RhinoMath.SqrtEpsilon)
                                        autoKnots.Add((newKnots[i - 1] + newKnots[i]) / 2);
                                }

                                // The whole batch goes in under one history snapshot, so a single
                                // Undo removes all of it.
                                if (autoKnots.Count > 0)
                                {
                                    knotHistory.Add(new List<double>(knotList));

                                    for (int i = 0; i < autoKnots.Count; i++)
                                    {
                                        // Each candidate is placed so knotList stays sorted, and
                                        // the matching iso curve is inserted at the same index.
                                        if (knotList.Count == 0)
                                        {
                                            knotList.Add(autoKnots[i]);
                                            curves.Add(ns.IsoCurve(1 - faceIndex, autoKnots[i]));
                                        }
                                        else if (autoKnots[i] < knotList[0] && Math.Abs(autoKnots[i] - knotList[0]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotList.Insert(0, autoKnots[i]);
                                            Curve newcurve = ns.IsoCurve(1 - faceIndex, autoKnots[i]);
                                            curves.Insert(0, newcurve);
                                        }
                                        else if (autoKnots[i] > knotList[knotList.Count - 1] && Math.Abs(autoKnots[i] - knotList[knotList.Count - 1]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotList.Insert(knotList.Count, autoKnots[i]);
                                            Curve newcurve = ns.IsoCurve(1 - faceIndex, autoKnots[i]);
                                            curves.Insert(curves.Count, newcurve);
                                        }
                                        else
                                        {
                                            // Middle scan: the candidate goes between the first
                                            // pair that strictly brackets it. A candidate within
                                            // SqrtEpsilon of any existing user knot is not
                                            // inserted.
                                            for (int j = 0; j < knotList.Count - 1; j++)
                                            {
                                                if (Math.Abs(autoKnots[i] - knotList[j]) < RhinoMath.SqrtEpsilon)
                                                {
                                                    break;
                                                }
                                                if (autoKnots[i] > knotList[j] && autoKnots[i] < knotList[j + 1]
                                                    && Math.Abs(autoKnots[i] - knotList[j]) > RhinoMath.SqrtEpsilon
                                                    && Math.Abs(autoKnots[i] - knotList[j + 1]) > RhinoMath.SqrtEpsilon)
                                                {
                                                    knotList.Insert(j + 1, autoKnots[i]);
                                                    Curve newcurve = ns.IsoCurve(1 - faceIndex, autoKnots[i]);
                                                    curves.Insert(j + 1, newcurve);
                                                    break;
                                                }


                                            }

                                        }
                                    }

                                    // One refit after the batch rather than one for each
                                    // candidate.
                                    Surface[] surfaces = FitTrim(doc, brepFace, brepEdge, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bSections, surfaceConduit, ref maxDev, bRetrim, out retrimmedBrep);
                                    doc.Views.Redraw();
                                }
                            }
                            else
                            {
                                // An option not matched above leaves the editor and returns to the
                                // option prompt.
                                break;
                            }
                        }

            else if (gp.Result() == GetResult.Point &&
              addedCrv >= 0)
                        {
                            // Removal: save a snapshot, drop the knot and its iso curve at the
                            // same index, then refit.
                            knotHistory.Add(new List<double>(knotList));
                            knotList.RemoveAt(addedCrv);
                            curves.RemoveAt(addedCrv);
                            Surface[] surfaces = FitTrim(doc, brepFace, brepEdge, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bSections, surfaceConduit, ref maxDev, bRetrim, out retrimmedBrep);
                            doc.Views.Redraw();
                        }
                        else if (gp.Result() == GetResult.Point)
                        {
                            // Parameters come from the point on the surface when the getter has
                            // one; otherwise the closest point on the NURBS copy is used.
                            double t = 0, t2 = 0;
                            if (gp.PointOnSurface(out t, out t2) != null ||
                              ns.ClosestPoint(gp.Point(), out t, out t2))
                            {
                                // check for duplicated knot
                                bool found = false;

                                bool addKnot = false;
                                // The surface's own knots in the fit direction are the ones a new
                                // user knot must not coincide with.
                                var knots = faceIndex == 1 ? ns.KnotsV : ns.KnotsU;
                                double newKnot = faceIndex == 1 ? t2 : t;

                                // A pick within SqrtEpsilon of an existing surface knot changes
                                // nothing; continue simply prompts again.
                                for (int i = 0; i < knots.Count; i++)
                                {
                                    if (Math.Abs(newKnot - knots[i]) < RhinoMath.SqrtEpsilon)
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                //Knots added section

                                if (found)
                                {
                                    continue;
                                }
                                else
                                {
                                    // A snapshot is pushed only right before an actual insertion,
                                    // so rejected picks leave nothing to undo.
                                    if (knotList.Count == 0)
                                    {
                                        knotHistory.Add(new List<double>(knotList));
                                        knotList.Add(newKnot);
                                        curves.Add(ns.IsoCurve(1 - faceIndex, newKnot));
                                        addKnot = true;
                                    }
                                    else
                                    {
                                        // Below the first user knot by more than SqrtEpsilon:
                                        // insert at the front along with its iso curve.
                                        if (newKnot < knotList[0] && Math.Abs(newKnot - knotList[0]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotHistory.Add(new List<double>(knotList));
                                            knotList.Insert(0, newKnot);
                                            Curve newcurve = ns.IsoCurve(1 - faceIndex, newKnot);
                                            curves.Insert(0, newcurve);
                                            addKnot = true;
                                        }
                                        else if (newKnot > knotList[knotList.Count - 1] && Math.Abs(newKnot - knotList[knotList.Count - 1]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotHistory.Add(new List<double>(knotList));
                                            knotList.Insert(knotList.Count, newKnot);
                                            Curve newcurve = ns.IsoCurve(1 - faceIndex, newKnot);
                                            curves.Insert(curves.Count, newcurve);
                                            addKnot = true;
                                        }
                                        else
                                        {

                                            // Middle scan: a match with a user knot before the
                                            // last one sets found; a strict bracket between
                                            // neighbours inserts at j + 1.
                                            for (int j = 0; j < knotList.Count - 1; j++)
                                            {
                                                if (Math.Abs(newKnot - knotList[j]) < RhinoMath.SqrtEpsilon)
                                                {
                                                    found = true;
                                                    break;
                                                }
                                                if (newKnot > knotList[j] && newKnot < knotList[j + 1]
                                                    && Math.Abs(newKnot - knotList[j]) > RhinoMath.SqrtEpsilon
                                                    && Math.Abs(newKnot - knotList[j + 1]) > RhinoMath.SqrtEpsilon)
                                                {
                                                    knotHistory.Add(new List<double>(knotList));
                                                    knotList.Insert(j + 1, newKnot);
                                                    Curve newcurve = ns.IsoCurve(1 - faceIndex, newKnot);
                                                    curves.Insert(j + 1, newcurve);
                                                    addKnot = true;
                                                    break;
                                                }
                                            }
                                        }

                                        // The pick matched an existing user knot, so nothing
                                        // changes and the prompt repeats.
                                        if (found == true)
                                            continue;
                                    }
                                    // No branch inserted, for example a pick equal to the last
                                    // user knot, which the scan does not compare against; the
                                    // prompt repeats without a refit.
                                    if (!addKnot)
                                    {
                                        continue;
                                    }
                                    Surface[] surfaces = FitTrim(doc, brepFace, brepEdge, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bSections, surfaceConduit, ref maxDev, bRetrim, out retrimmedBrep);
                                    doc.Views.Redraw();
                                }

                            }
                            else
                            {
                                // If neither way yields parameters, the editor is left.
                                break;
                            }
                        }
            else if (gp.Result() == GetResult.Undo && knotHistory.Count > 0)
                        {
                            // Undo makes the top snapshot the live list. The draw object is
                            // disabled while the curve list is rebuilt, keeping the curves aligned
                            // with the restored knots, and then the fit is redone.
                            knotList = knotHistory[knotHistory.Count - 1];
                            knotHistory.RemoveAt(knotHistory.Count - 1);
                            draw.Enabled = false;
                            curves.Clear();
                            GetKnotExtremaIsoCurves(1 - faceIndex, ns, curves, knotList);
                            draw.Enabled = true;
                            Surface[] surfaces = FitTrim(doc, brepFace, brepEdge, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bSections, surfaceConduit, ref maxDev, bRetrim, out retrimmedBrep);
                            doc.Views.Redraw();
                        }
                        else
                        {
                            // Enter, cancel or an undo with an empty stack leaves the editor and
                            // returns to the option prompt, not out of the command.
                            break;
                        }
                    }
                    // The editor's drawing is turned off once the editor closes, leaving only the
                    // surface preview.
                    draw.Enabled = false;
                }
                else
                {
                    break;
                }

            }

            // Preview is turned off before results are handed back on either path.
            surfaceConduit.Enabled = false;
            // The knots returned are in the input face's parameter space; GetKnotVector normalizes
            // them only when they are passed to a fit.
            knotExtrema = knotList.ToArray();
            bSections = bCreateBeziersOption.CurrentValue; //retain bSections states
            bDeleteInput = bExtendEdgesOption.CurrentValue;

            // Cancel restores the input's original grip state; the Success path leaves the grips
            // off and does not set nDegree.
            if (Rhino.Input.GetResult.Cancel == stat)
            {
                brepObjRef.Object().GripsOn = bGripsOn; 
                return Rhino.Commands.Result.Cancel;
            }
            nDegree = ndegre;



            return Rhino.Commands.Result.Success;
        }

        /// <summary>
        /// Builds the normalized extra-knot vector for a fit. It places nExtraKnotsPerSpan evenly
        /// spaced knots inside each span in the chosen direction, merges in the caller's knots (in
        /// surface parameters), maps everything to 0..1 over the span range and sorts. It returns
        /// an empty list when neither source supplies knots; tol is not read.
        /// </summary>
        public static List<double> GetKnotVector(Surface surface, bool bUFlow, int nExtraKnotsPerSpan, IList<double> knotExtrema, double tol)
        {

            List<double> knots = new List<double>(0);
            //If user did not ask for extra knots, return.
            if (nExtraKnotsPerSpan != 0 || knotExtrema.Count > 0)
            {
                // bUFlow true reads U spans (direction 0), false reads V spans (direction 1).
                int nDir = bUFlow ? 0 : 1;
                int spanCnt = surface.SpanCount(nDir);
                // The span vector holds spanCnt + 1 values, so its first and last entries are the
                // domain ends used for normalization.
                double[] vec = surface.GetSpanVector(nDir);

                double umin = vec[0];
                double umax = vec[spanCnt];

                if (nExtraKnotsPerSpan != 0)
                {
                    // Example: spans [0,3] with nExtraKnotsPerSpan = 2 give ratios 1/3 and 2/3, so
                    // knots 1 and 2; the span ends themselves are never added.
                    for (int i = 0; i < spanCnt; i++)
                    {
                        double a = vec[i];
                        double b = vec[i + 1];
                        for (int j = 0; j < nExtraKnotsPerSpan; j++)
                        {
                            double ratio = ((double)(j + 1)) / ((double)(nExtraKnotsPerSpan + 1));
                            double knotVal = (1 - ratio) * a + ratio * b;
                            knots.Add(knotVal);
                        }
                    }
                }

                if (knotExtrema.Count > 0)
                {
                    int kindex = knots.Count;
                    if (knots.Count == 0)
                    {
                        // With no per-span knots, the caller's knots are taken as they are and
                        // sorted.
                        knots.AddRange(knotExtrema);
                        knots.Sort();
                    }
                    else
                    {
                        
                        for (int k = 0; k < knotExtrema.Count; k++)
                        {
                            // kindex is the count before this knot is handled, which limits the
                            // middle scan to the values already present.
                            kindex = knots.Count;
                            // A knot below the first entry goes to the front only when it is
                            // farther than SqrtEpsilon away.
                            if (knotExtrema[k] < knots[0])
                            {
                                if (Math.Abs(knotExtrema[k] - knots[0]) > RhinoMath.SqrtEpsilon)
                                {
                                    knots.Insert(0, knotExtrema[k]);
                                }
                            }
                            else if (knotExtrema[k] > knots[kindex -1] && Math.Abs(knotExtrema[k]- knots[kindex -1] )> RhinoMath.SqrtEpsilon)
                            {
                                knots.Add(knotExtrema[k]);
                            }


                            // Once a value is inserted it equals one of its neighbours, so later
                            // passes of this outer loop find no strict gap for it and add nothing
                            // more.
                            for (int i = 0; i < knots.Count; i++)
                            {

                                for (int j = 0; j < kindex - 1; j++)
                                {
                                    if (knotExtrema[k] > knots[j] && knotExtrema[k] < knots[j + 1]
                                    && Math.Abs(knotExtrema[k] - knots[j]) > RhinoMath.SqrtEpsilon
                                    && Math.Abs(knotExtrema[k] - knots[j + 1]) > RhinoMath.SqrtEpsilon)
                                    {
                                        knots.Insert(j + 1, knotExtrema[k]);  // inserted in the middle
                                        break;
                                    }
                                }

                            }
                           
                            
                        }
                    }
                }

                // Normalization example: span range [2,6] with knots [3,5] gives [0.25,0.75].
                for (int i = 0; i < knots.Count; i++)
                {
                    knots[i] = (knots[i] - umin) / (umax - umin);
                }

                // Sorting again after scaling gives the native fit an ascending vector whatever
                // order the merge produced.
                knots.Sort();
            }
            return knots;
        }
        /// <summary>
        /// Wrapper to fit trim the input surface
        /// </summary>
        /// <param name="brepFace">The input surface as a Brep Face</param>
        /// <param name="brepEdge">The boundary edge to be fit.</param>
        /// <param name="knotExtrema">The sorted list of knots in U to consider in addition to the domain extrema</param>
        public static Surface[] FitTrim(RhinoDoc doc,
          BrepFace brepFace, BrepEdge brepEdge,
          bool isTransposed,
            int nDegree,  
          int nExtraKnotsPerSpan, 
          IList<double> knotExtrema,
          bool bBezier,
          DrawSurfaceConduit surfaceConduit,
          ref double maxDev, bool bRetrim, 
          out Brep retrimmedBrep)
        {
            // Returns the fitted surfaces, or null after printing a failure message when the
            // native fit yields none. As side effects it updates the conduit and, when trim curves
            // come back, overwrites maxDev with the largest measured deviation; with bRetrim set
            // and exactly one surface, retrimmedBrep also receives a re-split face.
            double tol = doc.ModelAbsoluteTolerance;
            retrimmedBrep = null;
            double fit = 0;
            // iso is the direction whose degree may be raised and that the knot vector is built
            // in; 0 is U, 1 is V when transposed.
            int iso = isTransposed ? 1 : 0;

            // Duplicate the face as a brep so that the fit surfaces will carry face verion information
            Brep brepFaceAsBrep = brepFace.DuplicateFace(false);

            // From here brepFace refers to the copy, while brepEdge still belongs to the caller's
            // Brep; the native call receives the copied face together with the original edge.
            brepFace = brepFaceAsBrep.Faces[0];

            if (brepFace.HasNurbsForm() != 0)
            {
                NurbsSurface ns = brepFace.ToNurbsSurface();

                // Example: a degree-3 face with nDegree 5 is raised to 5 in the fit direction;
                // nDegree 0 never raises.
                if (ns.Degree(iso) < nDegree)
                {
                    if (iso == 0)
                    {
                        ns.IncreaseDegreeU(nDegree);
                    }
                    else
                    {
                        ns.IncreaseDegreeV(nDegree);
                    }
                    // The raised surface is added to the copy and the face switched to it; Compact
                    // then drops the surface that is no longer referenced.
                    int nsIndex = brepFaceAsBrep.AddSurface(ns);
                    brepFace.ChangeSurface(nsIndex);
                    brepFaceAsBrep.Compact();
                }
            }

            // Read after the swap, so a raised degree is what the knot spans and the fit see.
            var surface = brepFace.UnderlyingSurface();
            // !isTransposed picks U spans for the normal case and V spans for the transposed one,
            // matching iso.
            var knotList = GetKnotVector(surface, !isTransposed, nExtraKnotsPerSpan, knotExtrema, tol);

            IntPtr pLine1 = IntPtr.Zero;
            IntPtr pLine2 = IntPtr.Zero;
            Curve curveLine1 = null;
            Curve curveLine2 = null;
            Surface[] surface2 = null;
            Curve[] trims = null;


            // The using blocks free the native arrays once their contents have been copied into
            // managed objects.
            using (var srgKnots = new SimpleArrayDouble(knotList))
            using (var rhFit = new SimpleArraySurfacePointer())
            using (var trimCurves = new SimpleArrayCurvePointer())
            {
                IntPtr pConstSurface = Rhino.Runtime.Interop.NativeGeometryConstPointer(brepFace);
                IntPtr pConstEdge = Rhino.Runtime.Interop.NativeGeometryConstPointer(brepEdge);
                IntPtr pKnots = srgKnots.ConstPointer();
                IntPtr pFit = rhFit.NonConstPointer();
                IntPtr pTrims = trimCurves.NonConstPointer();
                // The native fit writes the surfaces, trim curves, a fit value and two curve
                // pointers. pLine1 becomes the curve that deviations are measured from, and pLine2
                // the curve whose midpoint guides the retrim.
                int rc = UnsafeNativeMethods.RHC_RhFitTrimSurface2(pConstSurface, pConstEdge, pKnots, tol, bBezier, pFit, pTrims, ref fit, ref pLine1, ref pLine2);
                
                if (pLine1 != IntPtr.Zero) curveLine1 = Rhino.Runtime.Interop.CreateFromNativePointer(pLine1) as Rhino.Geometry.Curve;
                if (pLine2 != IntPtr.Zero) curveLine2 = Rhino.Runtime.Interop.CreateFromNativePointer(pLine2) as Rhino.Geometry.Curve;

                // Only a positive return code reads the arrays; otherwise an empty array stands
                // for failure.
                if ((rc > 0))
                {
                    surface2 = rhFit.ToNonConstArray();
                    trims = trimCurves.ToNonConstArray();
                }
                else
                {
                    surface2 = new Surface[0];
                }

                // Only raw pointers were passed, so KeepAlive stops the garbage collector from
                // finalizing the edge before the native call returns.
                GC.KeepAlive(brepEdge);
            }

            if (surface2.Length == 0)
            {
                RhinoApp.WriteLine(LocalizeString("RefitTrim failed.", 2114));
                return null;
            }

            if (surface2.Length != 0 && surfaceConduit != null)
            {
                // The conduit is disabled while its geometry is swapped, then enabled once the
                // deviation line is set.
                surfaceConduit.Enabled = false;
                surfaceConduit.SetSurfaces(surface2, null);
                // A refit to an edge has no trim curve to show, so the one left from an earlier
                // preview is cleared.
                surfaceConduit.SetTrimCurveOnSurface(null);

                if (trims != null && trims.Length != 0)
                {
                    // Worst-case search: each trim curve is measured against curveLine1. Example:
                    // deviations 0.002 and 0.005 give maxDev 0.005, and that deviation line is
                    // drawn.
                    Rhino.Geometry.Line line1 = default(Rhino.Geometry.Line), line = default(Rhino.Geometry.Line);
                    UnsafeNativeMethods.RHC_RhinoRefitCrvCalculateMaxDeviation(Rhino.Runtime.Interop.NativeGeometryConstPointer(curveLine1), Rhino.Runtime.Interop.NativeGeometryConstPointer(trims[0]), doc.ModelAbsoluteTolerance, ref line);
                    maxDev = line.Length;
                    for (int i = 1; i < trims.Length; i++)
                    {
                        UnsafeNativeMethods.RHC_RhinoRefitCrvCalculateMaxDeviation(Rhino.Runtime.Interop.NativeGeometryConstPointer(curveLine1), Rhino.Runtime.Interop.NativeGeometryConstPointer(trims[i]), doc.ModelAbsoluteTolerance, ref line1);
                        if (line1.Length > maxDev)
                        {
                            line = line1;
                            maxDev = line1.Length;
                        }
                    }

                    // Deviations at or below SqrtEpsilon set no deviation line.
                    if (maxDev > RhinoMath.SqrtEpsilon)
                        surfaceConduit.SetDevLine(line);
                }

                surfaceConduit.Enabled = true;
            }

            // The retrim branch needs exactly one fit surface to split.
            if (bRetrim && surface2.Length == 1)
            {
                double minMidPtDist = double.MaxValue;
                double t = 0;
                BrepFace bestFace = null;

                // Midpoint by normalized arc length 0.5 along curveLine2; the kept face is the one
                // with an edge nearest this point.
                UnsafeNativeMethods.ON_Curve_GetNormalizedArcLengthPoint(Rhino.Runtime.Interop.NativeGeometryConstPointer(curveLine2), 0.5, ref t, 1e-08, Interval.Unset, true);
                Point3d midPt = curveLine2.PointAt(t);
                int numEdges = brepFace.Brep.Edges.Count;
                List<Curve> retrimCurves = new List<Curve>(numEdges - 1);

                for (int i = 0; i < numEdges; i++)
                {
                    // The fitted edge itself is skipped, as is any edge sharing its edge curve, so
                    // it cannot split the new surface.
                    if (i != brepEdge.EdgeIndex)
                    {
                        var brep = brepFace.Brep;
                        var e = brep.Edges[i];

                        if (e.EdgeCurveIndex != brepEdge.EdgeCurveIndex)
                        {
                            foreach (int tidx in e.TrimIndices())
                            {
                                var ti = brep.Trims[tidx];
                                var tt = ti.IsoStatus;

                                // Edges whose trims lie on the iso sides of the fit direction
                                // (East or West normally, North or South when transposed) are
                                // dropped as splitters.
                                if (!isTransposed && (tt == IsoStatus.East || tt == IsoStatus.West)
                                  || isTransposed && (tt == IsoStatus.North || tt == IsoStatus.South))
                                {
                                    e = null;
                                    break;
                                }
                            }

                            if (e != null)
                            {
                                Curve crv = e.DuplicateCurve();

                                Interval domain = crv.Domain;
                                // Each splitter is extended smoothly at both ends by 1/500 of its
                                // length so it reaches past the new surface's boundary; a length
                                // of 10 gives 0.02 at each end. When Extend fails, the plain copy
                                // is used.
                                Curve ext_crv = crv.Extend(CurveEnd.Both, crv.GetLength(doc.ModelAbsoluteTolerance, domain) / 500, CurveExtensionStyle.Smooth);

                                if (ext_crv != null) crv = ext_crv;

                                retrimCurves.Add(crv);
                            }
                        }
                    }
                }

                // The first fit surface is split by the collected curves; the whole split result
                // is kept when it yields a single face.
                var retrimFaces = surface2[0].ToBrep().Faces[0].Split(retrimCurves, doc.ModelAbsoluteTolerance);
                retrimmedBrep = retrimFaces;

                if (retrimFaces != null)
                {
                    // With several pieces, the piece that has an edge nearest the midpoint is kept
                    // as a standalone Brep.
                    if (retrimFaces.Faces.Count > 1)
                    {
                        for (int i = 0; i < retrimFaces.Faces.Count; i++)
                        {
                            Brep face = retrimFaces.Faces[i].DuplicateFace(false);

                            if (face != null)
                            {
                                for (int j = 0; j < face.Edges.Count; j++)
                                {
                                    BrepEdge edge = face.Edges[j];

                                    if (edge != null && edge.ClosestPoint(midPt, out t))
                                    {
                                        Point3d ptOnEdge = edge.PointAt(t);
                                        double dist = ptOnEdge.DistanceTo(midPt);

                                        if (dist < minMidPtDist)
                                        {
                                            bestFace = retrimFaces.Faces[i];
                                            minMidPtDist = dist;
                                        }
                                    }
                                }
                            }
                        }

                        if (bestFace != null && bestFace.HasBrepForm)
                        {
                            retrimmedBrep = bestFace.DuplicateFace(false);
                        }
                    }
                }
            }
          
            return surface2;
        }

        /// <summary>
        /// Wrapper to refit trim given an input surface
        /// </summary>
        public static int SplitRefitSrf(RhinoDoc doc, Brep brep1Face,
          Curve curve, Vector3d projDir, bool isTransposed, int nDegree, int nExtraKnotsPerSpan, IList<double> knotExtrema,
          bool bBezier, bool bMeetCurve, DrawSurfaceConduit surfaceConduit,
          out double fit, out Curve trimCurve, out Curve splitCurve, out Surface[] srfLower, out Surface[] srfUpper, out Curve[] edgeCurves, ref double maxDev, bool bRetrim, out Brep retrimmedLower, out Brep retrimmedUpper)
        {
            // Splits the face along the projected curve and refits the pieces. It returns the face
            // count from the native routine and fills the lower and upper surface arrays, the edge
            // curves and the trim and split curves; on failure it returns 0 with empty arrays. It
            // refreshes the conduit and maxDev the same way FitTrim does, and with bRetrim set it
            // also re-splits any side that produced exactly one surface.
            retrimmedLower = null;
            retrimmedUpper = null;

            double tol = doc.ModelAbsoluteTolerance;
            // maxDev is reset first so a failed fit leaves no old deviation in the prompt.
            maxDev = double.NaN;

            // Duplicate the surface so the split upper and lower can changed its degree
            Brep brepFace = brep1Face.Faces[0].DuplicateFace(false);       
            BrepFace face = brepFace.Faces[0];
            Surface surface = face.UnderlyingSurface();
      
            // Same direction rule as FitTrim: 1 raises and builds knots in V, 0 in U.
            int iso = isTransposed ? 1 : 0;

            if (face.HasNurbsForm() != 0)
            {
                NurbsSurface ns = face.ToNurbsSurface();

                if (ns.Degree(iso) < nDegree)
                {
                    if (iso == 0)
                    {
                        ns.IncreaseDegreeU(nDegree);
                    }
                    else
                    {
                        ns.IncreaseDegreeV(nDegree);
                    }
                    int nsIndex = brepFace.AddSurface(ns);
                    if (face.ChangeSurface(nsIndex))
                    {
                        // Update the surface, otherwise the original surface would be used for the fit.
                        surface = face.UnderlyingSurface();
                    }

                    // Compact drops the replaced surface from the working copy.
                    brepFace.Compact();
                }
            }
         

            // The knot vector comes from the possibly raised surface, since the reference was
            // refreshed after ChangeSurface.
            var knotList = GetKnotVector(surface, !isTransposed, nExtraKnotsPerSpan, knotExtrema, tol);
            int faceCount = 0;

            edgeCurves = null;
                   
            srfUpper = null;
            srfLower = null;

            using (var srgKnots = new SimpleArrayDouble(knotList))
            using (var trimCurves = new SimpleArrayCurvePointer())
            using (var rhFitUpper = new SimpleArraySurfacePointer())
            using (var rhFitLower = new SimpleArraySurfacePointer())
            {
                // fit starts as NaN so it keeps a marker value if the native routine leaves it
                // unwritten.
                fit = double.NaN;
                IntPtr pLine1 = IntPtr.Zero;
                IntPtr pLine2 = IntPtr.Zero;
                trimCurve = null;
                splitCurve = null;

                // The native routine receives the surface, the split curve, the projection
                // direction and the MeetCurve flag along with the knots and tolerance, and writes
                // lower and upper surfaces, edge curves, two curve pointers and the fit value.
                faceCount = UnsafeNativeMethods.RHC_RhinoSplitRefitSurface(Rhino.Runtime.Interop.NativeGeometryConstPointer(surface), Rhino.Runtime.Interop.NativeGeometryConstPointer(curve), projDir, bMeetCurve, srgKnots.ConstPointer(), tol, bBezier, rhFitLower.NonConstPointer(), rhFitUpper.NonConstPointer(), trimCurves.NonConstPointer(), ref pLine1, ref pLine2, ref fit);
             
                if (pLine1 != IntPtr.Zero) trimCurve = Rhino.Runtime.Interop.CreateFromNativePointer(pLine1) as Rhino.Geometry.Curve;
                if (pLine2 != IntPtr.Zero) splitCurve = Rhino.Runtime.Interop.CreateFromNativePointer(pLine2) as Rhino.Geometry.Curve;

                // Zero faces gives empty arrays rather than null, so callers can test Length
                // directly.
                if (faceCount == 0)
                {
                    edgeCurves = new Curve[0];
                    srfLower = new Surface[0];
                    srfUpper = new Surface[0];                                      
                }
                else
                {
                    edgeCurves = trimCurves.ToNonConstArray();
                    srfLower = rhFitLower.ToNonConstArray();
                    srfUpper = rhFitUpper.ToNonConstArray();               
                }                
            }

            if (faceCount > 0 && surfaceConduit != null)
            {
                surfaceConduit.Enabled = false;
                // Both halves are shown, along with the trim curve from the native call.
                surfaceConduit.SetSurfaces(srfLower, srfUpper);
                surfaceConduit.SetTrimCurveOnSurface(trimCurve);

                if (edgeCurves != null && edgeCurves.Length != 0)
                {
                    Rhino.Geometry.Line line1 = default(Rhino.Geometry.Line), line = default(Rhino.Geometry.Line);
                    // Deviations are measured from trimCurve to each edge curve, and the largest
                    // is kept as in FitTrim.
                    UnsafeNativeMethods.RHC_RhinoRefitCrvCalculateMaxDeviation(Rhino.Runtime.Interop.NativeGeometryConstPointer(trimCurve), Rhino.Runtime.Interop.NativeGeometryConstPointer(edgeCurves[0]), doc.ModelAbsoluteTolerance, ref line);
                    maxDev = line.Length;
                    for (int i = 1; i < edgeCurves.Length; i++)
                    {
                        UnsafeNativeMethods.RHC_RhinoRefitCrvCalculateMaxDeviation(Rhino.Runtime.Interop.NativeGeometryConstPointer(trimCurve), Rhino.Runtime.Interop.NativeGeometryConstPointer(edgeCurves[i]), doc.ModelAbsoluteTolerance, ref line1);
                        if (line1.Length > maxDev)
                        {
                            line = line1;
                            maxDev = line1.Length;
                        }
                    }

                    if (maxDev > RhinoMath.SqrtEpsilon)
                        surfaceConduit.SetDevLine(line);
                }

        surfaceConduit.Enabled = true;
            }

            if (bRetrim)
            {
                // Retrim runs when at least one side produced a single surface; the other side is
                // left without a retrim.
                if (srfLower.Length == 1 || srfUpper.Length == 1)
                {
                    // Every field of the struct is assigned before use, so it needs no constructor
                    // call.
                    RetrimContext wrap;
                    wrap.doc = doc;
                    RetrimCurveData retrim = new RetrimCurveData();
                    retrim.t = 0;

                    // The midpoint at half the arc length of splitCurve guides which split piece
                    // is kept.
                    UnsafeNativeMethods.ON_Curve_GetNormalizedArcLengthPoint(Rhino.Runtime.Interop.NativeGeometryConstPointer(splitCurve), 0.5, ref retrim.t, 1e-08, Interval.Unset, true);
                    retrim.midPt = splitCurve.PointAt(retrim.t);
                    int numEdges = face.Brep.Edges.Count;
                    retrim.retrimCurves = new List<Curve>(numEdges - 1);

                    for (int i = 0; i < numEdges; i++)
                    {
                        var brep = face.Brep;
                        var e = brep.Edges[i];

                        // Unlike FitTrim, no edge is skipped by index here; only the iso-side test
                        // removes edges as splitters.
                        foreach (int tidx in e.TrimIndices())
                        {
                            var ti = brep.Trims[tidx];
                            var tt = ti.IsoStatus;

                            if (!isTransposed && (tt == IsoStatus.East || tt == IsoStatus.West)
                                || isTransposed && (tt == IsoStatus.North || tt == IsoStatus.South))
                            {
                                e = null;
                                break;
                            }
                        }

                        if (e != null)
                        {
                            Curve crv = e.DuplicateCurve();
                            var domain = crv.Domain;
                            // Same extension as in FitTrim: 1/500 of the edge length at each end,
                            // falling back to the plain copy.
                            var ext_crv = crv.Extend(CurveEnd.Both, crv.GetLength(doc.ModelAbsoluteTolerance, domain) / 500, CurveExtensionStyle.Smooth);
                            if (ext_crv != null) crv = ext_crv;
                            retrim.retrimCurves.Add(crv);
                        }
                    }

                    if (srfLower.Length == 1)
                    {
                        // retrim is passed by ref, so the helper overwrites retrim.t while it
                        // searches; midPt and the curve list stay the same for the upper side.
                        FitSurfaceToSrf_RetrimFaces_STUFF(srfLower[0].ToBrep(), out retrimmedLower, ref wrap, ref retrim);
                    }

                    if (srfUpper.Length == 1)
                    {
                        FitSurfaceToSrf_RetrimFaces_STUFF(srfUpper[0].ToBrep(), out retrimmedUpper, ref wrap, ref retrim);
                    }
                }
            }

            return faceCount;
        }

        /// <summary>
        /// Wrapper to fit a curve to an input surface
        /// </summary>
        public static Curve[] FitCurve(RhinoDoc doc, Brep brep1Face, Curve curve, Vector3d projDir, bool isTransposed, int nDegree, int nExtraKnotsPerSpan, IList<double> knotExtrema,
          bool bBezier, bool bMeetCurve, DrawCurveConduit curveConduit, out double fit, out Curve trimCurve, out Curve splitCurve, ref double maxDev)
        {
            // Fits curves onto the face from the given curve. It returns the native routine's edge
            // curves, or an empty array when it reports zero, and sets trimCurve, splitCurve and
            // fit. When a conduit is given and curves come back, it shows them and sets maxDev to
            // the largest deviation from trimCurve.
            double tol = doc.ModelAbsoluteTolerance;
            maxDev = double.NaN;

            // Duplicate the surface so the split upper and lower can changed its degree
            Brep brepFace = brep1Face.Faces[0].DuplicateFace(false);
            BrepFace face = brepFace.Faces[0];
            Surface surface = face.UnderlyingSurface();

            // iso follows the same rule as the other fit wrappers: 1 raises and builds knots in V,
            // 0 in U.
            int iso = isTransposed ? 1 : 0;

            if (face.HasNurbsForm() != 0)
            {
                NurbsSurface ns = face.ToNurbsSurface();

                if (ns.Degree(iso) < nDegree)
                {
                    if (iso == 0)
                    {
                        ns.IncreaseDegreeU(nDegree);
                    }
                    else
                    {
                        ns.IncreaseDegreeV(nDegree);
                    }
                    int nsIndex = brepFace.AddSurface(ns);
                    if (face.ChangeSurface(nsIndex))
                    {
                        // Update the surface, otherwise the original surface would be used for the fit.
                        surface = face.UnderlyingSurface();
                    }

                    // Compact drops the replaced surface from the working copy.
                    brepFace.Compact();
                }
            }

            // The knot vector is built in the fit direction of the possibly raised surface.
            var knotList = GetKnotVector(surface, !isTransposed, nExtraKnotsPerSpan, knotExtrema, tol);
            Curve[] edgeCurves = null;

            using (var srgKnots = new SimpleArrayDouble(knotList))
            using (var trimCurves = new SimpleArrayCurvePointer())
            {
                fit = double.NaN;
                IntPtr pLine1 = IntPtr.Zero;
                IntPtr pLine2 = IntPtr.Zero;
                trimCurve = null;
                splitCurve = null;

                // The native routine receives the surface, the curve, the projection direction,
                // the knots, the tolerance and the Bezier flag, and writes curves, the fit value
                // and two curve pointers.
                int faceCount = UnsafeNativeMethods.RHC_RhFitCurveToSurface2(Rhino.Runtime.Interop.NativeGeometryConstPointer(surface), Rhino.Runtime.Interop.NativeGeometryConstPointer(curve), projDir, srgKnots.ConstPointer(), tol, bBezier, trimCurves.NonConstPointer(), ref fit, ref pLine1, ref pLine2);

                if (pLine1 != IntPtr.Zero) trimCurve = Rhino.Runtime.Interop.CreateFromNativePointer(pLine1) as Rhino.Geometry.Curve;
                if (pLine2 != IntPtr.Zero) splitCurve = Rhino.Runtime.Interop.CreateFromNativePointer(pLine2) as Rhino.Geometry.Curve;

                if (faceCount == 0)
                {
                    edgeCurves = new Curve[0];
                }
                else
                {
                    edgeCurves = trimCurves.ToNonConstArray();
                }
            }

            if (edgeCurves.Length != 0 && curveConduit != null)
            {
                curveConduit.Enabled = false;
                // The conduit shows the fitted curves and, when one came back, the trim curve.
                curveConduit.SetCurves(edgeCurves);

                if (trimCurve != null)
                {
                    curveConduit.SetTrimCurveOnSurface(trimCurve);
                }

                Rhino.Geometry.Line line1 = default(Rhino.Geometry.Line), line = default(Rhino.Geometry.Line);
                // Worst-case search from trimCurve to each fitted curve, as in the other wrappers.
                UnsafeNativeMethods.RHC_RhinoRefitCrvCalculateMaxDeviation(Rhino.Runtime.Interop.NativeGeometryConstPointer(trimCurve), Rhino.Runtime.Interop.NativeGeometryConstPointer(edgeCurves[0]), doc.ModelAbsoluteTolerance, ref line);

                maxDev = line.Length;
                for (int i = 1; i < edgeCurves.Length; i++)
                {
                    UnsafeNativeMethods.RHC_RhinoRefitCrvCalculateMaxDeviation(Rhino.Runtime.Interop.NativeGeometryConstPointer(trimCurve), Rhino.Runtime.Interop.NativeGeometryConstPointer(edgeCurves[i]), doc.ModelAbsoluteTolerance, ref line1);
                    if (line1.Length > maxDev)
                    {
                        line = line1;
                        maxDev = line1.Length;
                    }
                }

                if (maxDev > RhinoMath.SqrtEpsilon)
                    curveConduit.SetDevLine(line);

                curveConduit.Enabled = true;
            }
          
            return edgeCurves;
        }

        /// <summary>
        /// Appends one iso curve in direction dir for each knot, in the same order, without
        /// clearing first; callers clear the list so curves[i] matches knots[i].
        /// </summary>
        internal static void GetKnotExtremaIsoCurves(int dir, NurbsSurface ns, IList<Curve> curves, IList<double> knots)
        {
            int cnt = knots.Count;

            for (int i = 0; i < cnt; i++)
            {
                Curve crv = ns.IsoCurve(dir, knots[i]);
                curves.Add(crv);
            }
        }

        /// <summary>
        /// Collects iso curves at the surface's own knots across direction dir: dir 0 reads V knots
        /// over the V domain, and dir 1 reads U knots over the U domain. When multiplicity is above
        /// 1, runs of equal knots are merged into one entry and only runs at least that long get a
        /// curve. Other entries are null, so entries keep their place in the list.
        /// </summary>
        internal static void GetKnotIsoCurves(int dir, NurbsSurface ns, IList<Curve> curves, int multiplicity = 1)
        {
            Interval domain = ns.Domain(1 - dir);
            var knots = dir == 0 ? ns.KnotsV : ns.KnotsU;

            int cnt = knots.Count;
            for (int i = 0; i < cnt; i++)
            {
                double knot = knots[i];
                int mult = 1;

                // Runs are grouped when neighbours differ by no more than ZeroTolerance; i
                // advances to the last knot of the run.
                if (multiplicity > 1)
                {
                    while (i < cnt - 1)
                    {
                        if (knots[i + 1] - knot > RhinoMath.ZeroTolerance)
                            break;

                        i++;
                        mult++;
                    }
                }

                // Example: knots [0,0,0,0.5,0.5,1,1,1] with multiplicity 2 give one entry per run:
                // 0 and 1 are domain ends, and 0.5 has multiplicity 2 and gets a curve.
                if (mult < multiplicity || knot < domain.Min || knot > domain.Max)
                {
                    curves.Add(null);
                }
                else
                {
                    // On a non-periodic surface with more than one span, curves at the domain ends
                    // are replaced by null; a single-span surface keeps them.
                    if (!ns.IsPeriodic(1 - dir))
                    {
                        if (knot == domain.Min || knot == domain.Max)
                        {
                            if (ns.SpanCount(1 - dir) > 1)
                            {
                                curves.Add(null);
                                continue;
                            }
                        }
                    }

                    Curve crv = ns.IsoCurve(dir, knot);
                    curves.Add(crv);
                }
            }
        }

        /// <summary>
        /// Runs the split-and-refit interaction: pick a one-loop face, pick a curve that the native
        /// check says crosses it in U or V along the construction-plane normal, preview the split
        /// fit, then offer toggles, Degree, MeetCurve and EditKnots until Enter or cancel. It
        /// returns Cancel, restoring the surface's grips, when the last prompt was cancelled, and
        /// Success with nDegree and knotExtrema otherwise.
        /// </summary>
        internal static Rhino.Commands.Result PickSplitRefitSurfaceStuff(
          Rhino.RhinoDoc doc,
          out Brep faceAsBrep,
          out Curve curve,
          out ObjRef curveRef,
          out ObjRef surfaceRef,
          out Vector3d projDir,
          out int nDegree,
          ref int nExtraKnotsPerSpan,
          ref double[] knotExtrema,
          ref bool bBezier,
          ref bool bAskFoMeetCurve,
          ref bool bMeetCurve,
          ref bool bDeleteInput,
          ref bool bMidpoints,
           out bool isTransposed, out bool isFlipped,
           out bool bGripsOn)
        {
            nDegree = 0;
            curveRef = surfaceRef = null;
            faceAsBrep = null;
            curve = null;
            bGripsOn = false;
            projDir = Vector3d.Zero;
            nExtraKnotsPerSpan = 0;
            Rhino.Input.Custom.OptionToggle bCreateBeziersOption = new Rhino.Input.Custom.OptionToggle(bBezier, LocalizeCommandOptionValue("No", 2131), LocalizeCommandOptionValue("Yes", 2132));

            // Without the MeetCurve question, the flag is forced off so a stale caller value
            // cannot reach the fit.
            if (!bAskFoMeetCurve) bMeetCurve = false;

            Rhino.Input.Custom.OptionToggle bMeetCurveOption = new Rhino.Input.Custom.OptionToggle(bMeetCurve, LocalizeCommandOptionValue("Off", 2135), LocalizeCommandOptionValue("On", 2136));
            Rhino.Input.Custom.OptionToggle bExtendEdgesOption = new Rhino.Input.Custom.OptionToggle(bDeleteInput, LocalizeCommandOptionValue("No", 2131), LocalizeCommandOptionValue("Yes", 2132));
            Rhino.Input.Custom.OptionToggle bMidpointsOption = new Rhino.Input.Custom.OptionToggle(bMidpoints, LocalizeCommandOptionValue("No", 2131), LocalizeCommandOptionValue("Yes", 2132));
            double fit = 0;
            isTransposed = false;
            isFlipped = false;
            GetResult stat;
            Point3d ptFitFrom = Point3d.Origin;
            List<double> knotList = new List<double>();
            double maxDev = 0.0;
            BrepFace face = null;
            Rhino.Input.Custom.GetObject rh_srfFaceID;

            while (true)
            {
                rh_srfFaceID = new Rhino.Input.Custom.GetObject();
                // Preselected faces are accepted, so a face selected before the command skips the
                // prompt.
                rh_srfFaceID.EnablePreSelect(true, true);

                rh_srfFaceID.SubObjectSelect = true;

                rh_srfFaceID.SetCommandPrompt(LocalizeString("Select a surface", 2104));
                rh_srfFaceID.GeometryFilter = Rhino.DocObjects.ObjectType.Surface;
                int createBezLoopOpt = rh_srfFaceID.AddOptionToggle(LocalizeCommandOptionName("CreateBeziers", 2319), ref bCreateBeziersOption);
                int meetCurveOpt = -1;

                if (bAskFoMeetCurve)
                {
                    meetCurveOpt = rh_srfFaceID.AddOptionToggle(LocalizeCommandOptionName("MeetCurve", 2320), ref bMeetCurveOption);
                }
                int delInpLoopOpt = rh_srfFaceID.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2125), ref bExtendEdgesOption);

                stat = rh_srfFaceID.Get();

                if (stat == Rhino.Input.GetResult.Option)
                {
                    if (rh_srfFaceID.Option().Index == createBezLoopOpt) bBezier = bCreateBeziersOption.CurrentValue;
                    if (rh_srfFaceID.Option().Index == delInpLoopOpt) bDeleteInput = bExtendEdgesOption.CurrentValue;
                    // meetCurveOpt stays -1 when MeetCurve was not added, and option indices are
                    // not -1, so this test cannot match then.
                    if (rh_srfFaceID.Option().Index == meetCurveOpt) bMeetCurve = bMeetCurveOption.CurrentValue;

                    continue;
                }

                if (stat != Rhino.Input.GetResult.Object || rh_srfFaceID.ObjectCount != 1)
                {
                    return Rhino.Commands.Result.Cancel;
                }

                // Face() returns null when the pick is not a face, which ends the command with
                // Cancel.
                face = rh_srfFaceID.Object(0).Face();
                surfaceRef = rh_srfFaceID.Object(0);
                bGripsOn = surfaceRef.Object().GripsOn;

                if (face == null)
                {
                    return Rhino.Commands.Result.Cancel;
                }

                // A standalone copy of the face; all fitting works on this copy, not on the
                // document object.
                faceAsBrep = face.DuplicateFace(false);

                if (faceAsBrep == null)
                {
                    return Rhino.Commands.Result.Cancel;
                }

                // A face with more than one loop is rejected and the surface prompt repeats.
                if (face.Loops.Count == 1)
                {
                    break;
                }
                else
                {
                    RhinoApp.WriteLine(LocalizeString("Selected Brep cannot have multiple loops.", 2113));
                    doc.Objects.Select(rh_srfFaceID.Object(0), false);
                    doc.Views.Redraw();
                    continue;
                }
            }


            Rhino.Display.RhinoViewport viewport = null;

            // The projection direction is the construction-plane normal of the view the surface
            // was picked in, or the active view's when no selection view is known.
            Rhino.Display.RhinoView view = rh_srfFaceID.Object(0).SelectionView();
            if (view != null)
                viewport = view.ActiveViewport;
            if (viewport == null) projDir = doc.Views.ActiveView.ActiveViewport.ConstructionPlane().Normal;
            else projDir = viewport.ConstructionPlane().Normal;

            while (true)
            {
                Rhino.Input.Custom.GetObject rh_projCrv = new Rhino.Input.Custom.GetObject();
                // Keeps the surface selected while the curve is picked.
                rh_projCrv.DeselectAllBeforePostSelect = false;
                rh_projCrv.ClearObjects();
                // The curve must be picked after the prompt appears; a preselected curve is not
                // taken.
                rh_projCrv.EnablePreSelect(false, true);
                rh_projCrv.SetCommandPrompt(LocalizeString("Select a curve", 2106));
                rh_projCrv.GeometryFilter = ObjectType.Curve;
                int createBezLoopOpt = rh_projCrv.AddOptionToggle(LocalizeCommandOptionName("CreateBeziers", 2317), ref bCreateBeziersOption);
                int meetCurveOpt = -1;

                if (bAskFoMeetCurve)
                {
                    meetCurveOpt = rh_projCrv.AddOptionToggle(LocalizeCommandOptionName("MeetCurve", 2318), ref bMeetCurveOption);
                }

                int delInpLoopOpt = rh_projCrv.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2125), ref bExtendEdgesOption);


                stat = rh_projCrv.Get();

                if (stat == Rhino.Input.GetResult.Option)
                {
                    if (rh_projCrv.Option().Index == createBezLoopOpt) bBezier = bCreateBeziersOption.CurrentValue;
                    if (rh_projCrv.Option().Index == delInpLoopOpt) bDeleteInput = bExtendEdgesOption.CurrentValue;
                    if (rh_projCrv.Option().Index == meetCurveOpt) bMeetCurve = bMeetCurveOption.CurrentValue;

                    continue;
                }

                if (stat != Rhino.Input.GetResult.Object || rh_projCrv.ObjectCount != 1)
                {
                    return Rhino.Commands.Result.Cancel;
                }

                Curve tempcrv = rh_projCrv.Object(0).Curve();

                curveRef = rh_projCrv.Object(0);

                curveRef.Object().Attributes.DrawColor(doc);

                // The fit works on a NURBS copy of the picked curve; a failed conversion cancels.
                curve = tempcrv.ToNurbsCurve();

                if (curve == null)
                {
                    return Rhino.Commands.Result.Cancel;

                }

                // The check uses the copied face, the NURBS curve and the projection direction,
                // and fills isTransposed and isFlipped; a curve that fails is deselected and asked
                // for again.
                if (!UnsafeNativeMethods.RHC_RhIsRefitTrimValid(
                        Rhino.Runtime.Interop.NativeGeometryConstPointer(faceAsBrep.Faces[0]), Rhino.Runtime.Interop.NativeGeometryConstPointer(curve), projDir,
                  doc.ModelAbsoluteTolerance,
                  false,
                  ptFitFrom,
                  IntPtr.Zero,
                  IntPtr.Zero,
                  ref isTransposed,
                  ref isFlipped))
                {
                    RhinoApp.WriteLine(LocalizeString("The input curve does not traverse the entire surface in U or V direction.", 2298));
                    doc.Objects.Select(rh_projCrv.Object(0), false);
                    doc.Views.Redraw();
                    continue;
                }

                break;
            }


            // Grips are hidden during the preview; bGripsOn keeps the original state for the
            // cancel path.
            surfaceRef.Object().GripsOn = false;
            bool gripsOn = bGripsOn;
            DrawSurfaceConduit surfaceConduit = new DrawSurfaceConduit(doc, gripsOn);
            // First preview with the face degree, no user knots and no retrim; its outputs are
            // declared here and reused by every later refit.
            SplitRefitSrf(doc, faceAsBrep, curve, projDir, isTransposed, 0, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, surfaceConduit, out fit, out var trimCurve, out var splitCurve, out var srfLower, out var srfUpper, out var edgeCurves, ref maxDev, false, out var retrimmedLower, out var retrimmedUpper);

            // The trim curve is drawn in the selected-object colour.
            surfaceConduit.SetTrimCurveColor(Rhino.ApplicationSettings.AppearanceSettings.SelectedObjectColor);
            surfaceConduit._surfColor = bDeleteInput && surfaceRef != null ? doc.Layers[surfaceRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;
            doc.Views.Redraw();

            List<Curve> curves = new List<Curve>();
            // index plays the role of faceIndex in the edge picker: 1 for transposed (V knots), 0
            // otherwise.
            int index = isTransposed ? 1 : 0;
            var degreeListDict = new Dictionary<int, List<List<double>>>();
            var knotHistory = new List<List<double>>();
            // The face degree in the fit direction is both the starting value and the lower bound
            // of the Degree option.
            nDegree = face.Degree(index);
            degreeListDict.Add(nDegree, knotHistory);
            int ndegre = nDegree;
            var ndegOption = new Rhino.Input.Custom.OptionInteger(ndegre, ndegre, 31);
            var displayGrip = new OptionToggle(gripsOn, LocalizeCommandOptionValue("Off", 2135), LocalizeCommandOptionValue("On", 2136));

            for (;;)   // prompts the user Options
            {
                // The curve list is cleared on every option pass, so entering EditKnots always
                // rebuilds it from knotList.
                curves.Clear();
                Rhino.Input.Custom.GetOption rh_splitOptions = new GetOption();
                rh_splitOptions.AcceptNothing(true);

                string strMaxDev = LocalizeString("Select option or press Enter when done", 2299);
                if (!double.IsNaN(maxDev) && maxDev > RhinoMath.SqrtEpsilon)
                {
                    strMaxDev += string.Format(LocalizeString(" (max deviation = {0})", 2300), maxDev.ToString("G6", System.Globalization.CultureInfo.InvariantCulture));
                }
                rh_splitOptions.SetCommandPrompt(strMaxDev);
                int createBezLoopOpt = rh_splitOptions.AddOptionToggle(LocalizeCommandOptionName("CreateBeziers", 2321), ref bCreateBeziersOption);
                int delInpLoopOpt = rh_splitOptions.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2125), ref bExtendEdgesOption);
                int showGrips = rh_splitOptions.AddOptionToggle(LocalizeCommandOptionName("ShowGrips", 2562), ref displayGrip);
                int degeOpt = -1;

                // Degree is offered only for surfaces with a NURBS form.
                if (face.UnderlyingSurface().HasNurbsForm() != 0)
                {
                    degeOpt = rh_splitOptions.AddOptionInteger(LocalizeCommandOptionName("Degree", 2007), ref ndegOption);
                }

                int meetCurveOpt = -1;

                if (bAskFoMeetCurve)
                {
                    meetCurveOpt = rh_splitOptions.AddOptionToggle(LocalizeCommandOptionName("MeetCurve", 2322), ref bMeetCurveOption);
                }

                int editknotOpt = rh_splitOptions.AddOption(LocalizeCommandOptionName("EditKnots", 2323));

                stat = rh_splitOptions.Get();

                // Any non-option result ends the loop; Nothing from Enter leads to Success and
                // Cancel to Cancel.
                if (GetResult.Option != stat) break;

                if (rh_splitOptions.Option().Index == createBezLoopOpt) bBezier = bCreateBeziersOption.CurrentValue;
                else if (rh_splitOptions.Option().Index == delInpLoopOpt)
                {
                    bDeleteInput = bExtendEdgesOption.CurrentValue;
                    surfaceConduit._surfColor = bDeleteInput && surfaceRef != null ? doc.Layers[surfaceRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;
                    doc.Views.Redraw();
                }
                else if (rh_splitOptions.Option().Index == meetCurveOpt) bMeetCurve = bMeetCurveOption.CurrentValue;
                else if (rh_splitOptions.Option().Index == showGrips)
                {
                    gripsOn = displayGrip.CurrentValue;
                    surfaceConduit.m_bGripsOn = gripsOn;
                    doc.Views.Redraw();
                }
                else if (rh_splitOptions.Option().Index == degeOpt)
                {
                    // Same per-degree history switch as in the edge picker: the current knots are
                    // saved on the old degree's stack, then the new degree's stack is restored or
                    // created empty.
                    if (ndegOption.CurrentValue >= nDegree)  // the degree can only be greater than or equal to input srf degree
                    {
                        ndegre = ndegOption.CurrentValue;  // dealing with new degre.
                    }
                    knotHistory.Add(new List<double>(knotList));

                    if (degreeListDict.TryGetValue(ndegre, out var currentList))
                    {
                        knotHistory = currentList;

                        if (knotHistory.Count > 0)
                        {
                            knotList = knotHistory[knotHistory.Count - 1];
                            knotHistory.RemoveAt(knotHistory.Count - 1);
                            SplitRefitSrf(doc, faceAsBrep, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, surfaceConduit, out fit, out trimCurve, out splitCurve, out srfLower, out srfUpper, out edgeCurves, ref maxDev, false, out retrimmedLower, out retrimmedUpper);
                            doc.Views.Redraw();
                        }
                    }
                    else
                    {
                        knotHistory = new List<List<double>>();
                        ndegre = ndegOption.CurrentValue;
                        degreeListDict.Add(ndegre, knotHistory);
                        knotList.Clear();
                        SplitRefitSrf(doc, faceAsBrep, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, surfaceConduit, out fit, out trimCurve, out splitCurve, out srfLower, out srfUpper, out edgeCurves, ref maxDev, false, out retrimmedLower, out retrimmedUpper);
                        doc.Views.Redraw();
                    }
                    continue;
                }
                else if (rh_splitOptions.Option().Index == editknotOpt)  //editknotOpt is an int.
                {
                    // The editor uses a NURBS copy of the copied face at its original degree, so
                    // picks are in the input's parameter space.
                    NurbsSurface ns = faceAsBrep.Faces[0].ToNurbsSurface();
                    bool previousMid = bMidpoints;

                    // Builds one iso curve per user knot across the fit direction, aligned by
                    // index with knotList.
                    GetKnotExtremaIsoCurves(1 - index, ns, curves, knotList);
                    Color drawSurfColor = bDeleteInput && surfaceRef != null ? doc.Layers[surfaceRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;

                    GetInsertKnotSurfacePoint gp = new GetInsertKnotSurfacePoint(
                      ns,
                      curves,
                      knotList,
                      () => { return false; },
                      () => { return previousMid; },
                      1 - index,
                      drawSurfColor);

                    SurfaceKnotDraw draw = new SurfaceKnotDraw(
                    () => { return gp.ClosestCurve; },
                    curves,
                    1 - index,
                    drawSurfColor,
                    () => { return previousMid; },
                    ns);

                    for (;;)
                    {
                        // Options are rebuilt on every editor pass, including MeetCurve when it is
                        // asked for.
                        gp.ClearCommandOptions();
                        gp.SetCursor(Rhino.UI.CursorStyle.Default);
                        int createBezKnotOpt = gp.AddOptionToggle(LocalizeCommandOptionName("CreateBeziers", 2125), ref bCreateBeziersOption);
                        int meetCurveKnotOpt = -1;

                        if (bAskFoMeetCurve)
                        {
                            meetCurveKnotOpt = gp.AddOptionToggle(LocalizeCommandOptionName("MeetCurve", 2324), ref bMeetCurveOption);
                        }

                        int delInpKnotOpt = gp.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2125), ref bExtendEdgesOption);

                        int showGripsKnotOpt = gp.AddOptionToggle(LocalizeCommandOptionName("ShowGrips", 2563), ref displayGrip);
                        int midpointOptInd = gp.AddOptionToggle(LocalizeCommandOptionName("Midpoints", 2325), ref bMidpointsOption);
                        int AutoID = gp.AddOption(LocalizeCommandOptionName("Automatic", 2511));

                        if (Rhino.Runtime.HostUtils.RunningOnWindows)
                        {
                            strMaxDev = LocalizeString("Point on surface to add knot. Hold Ctrl to remove knot. Press Enter when done editing", 2301);
                        }
                        else
                        {
                            strMaxDev = LocalizeString("Point on surface to add knot. Hold CMD to remove knot. Press Enter when done editing", 2302);
                        }
                        if (!double.IsNaN(maxDev) && maxDev > RhinoMath.SqrtEpsilon)
                        {
                            strMaxDev += string.Format(LocalizeString(" (max deviation = {0})", 2303), maxDev.ToString("G6", System.Globalization.CultureInfo.InvariantCulture));
                        }            

                        gp.SetCommandPrompt(strMaxDev);
                        // Undo is offered only when the current degree's stack is non-empty.
                        gp.AcceptUndo(knotHistory.Count > 0);
                        gp.Constrain(ns, false);
                        gp.AcceptNothing(true);

                        // The editor's drawing and the surface preview are paused while the
                        // construction points are refreshed from knotList.
                        draw.Enabled = false;
                        surfaceConduit.Enabled = false;
                        gp.UpdateConstructionPoints(knotList);
                        draw.SetPoints(gp.GetConstructionPoints());
                        draw.Enabled = true;
                        surfaceConduit.Enabled = true;
                        doc.Views.Redraw();

                        stat = gp.Get();
                        // A value of 0 or more marks the knot at that index for removal below.
                        int addedCrv = gp.ClosestCurve;

                        if (stat == GetResult.Option)
                        {
                            if (gp.Option().Index == midpointOptInd) { bMidpoints = previousMid = bMidpointsOption.CurrentValue; }
                            else if (gp.Option().Index == createBezKnotOpt) bBezier = bCreateBeziersOption.CurrentValue;
                            else if (gp.Option().Index == delInpKnotOpt)
                            {
                                bDeleteInput = bExtendEdgesOption.CurrentValue;
                                surfaceConduit._surfColor = bDeleteInput && surfaceRef != null ? doc.Layers[surfaceRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;
                                doc.Views.Redraw();
                            }

                            else if (gp.Option().Index == meetCurveKnotOpt) bMeetCurve = bMeetCurveOption.CurrentValue;
                            else if (gp.Option().Index == showGripsKnotOpt)
                            {
                                gripsOn = displayGrip.CurrentValue;
                                surfaceConduit.m_bGripsOn = gripsOn;
                                doc.Views.Redraw();
                            }

                            else if (gp.Option().Index == AutoID)
                            {
                                // Automatic adds the midpoint of each gap between distinct values
                                // of the surface knots merged with the user knots, under one
                                // history snapshot.
                                List<double> newKnots = (index == 1 ? ns.KnotsV : ns.KnotsU).ToList();
                                newKnots.AddRange(knotList);
                                newKnots.Sort();
                                List<double> autoKnots = new List<double>(newKnots.Count);
                                for (int i = 1; i < newKnots.Count; i++)
                                {
                                    if (Math.Abs(newKnots[i - 1] - newKnots[i]) > RhinoMath.SqrtEpsilon)
                                        autoKnots.Add((newKnots[i - 1] + newKnots[i]) / 2);
                                }

                                if (autoKnots.Count > 0)
                                {
                                    knotHistory.Add(new List<double>(knotList));

                                    // Each candidate is inserted in sorted position with its iso
                                    // curve at the same index; candidates that match an existing
                                    // user knot within SqrtEpsilon are skipped.
                                    for (int i = 0; i < autoKnots.Count; i++)
                                    {
                                        if (knotList.Count == 0)
                                        {
                                            knotList.Add(autoKnots[i]);
                                            curves.Add(ns.IsoCurve(1 - index, autoKnots[i]));
                                        }
                                        else if (autoKnots[i] < knotList[0] && Math.Abs(autoKnots[i] - knotList[0]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotList.Insert(0, autoKnots[i]);
                                            Curve newcurve = ns.IsoCurve(1 - index, autoKnots[i]);
                                            curves.Insert(0, newcurve);
                                        }
                                        else if (autoKnots[i] > knotList[knotList.Count - 1] && Math.Abs(autoKnots[i] - knotList[knotList.Count - 1]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotList.Insert(knotList.Count, autoKnots[i]);
                                            Curve newcurve = ns.IsoCurve(1 - index, autoKnots[i]);
                                            curves.Insert(curves.Count, newcurve);
                                        }
                                        else
                                        {
                                            for (int j = 0; j < knotList.Count - 1; j++)
                                            {
                                                if (Math.Abs(autoKnots[i] - knotList[j]) < RhinoMath.SqrtEpsilon)
                                                {
                                                    break;
                                                }
                                                if (autoKnots[i] > knotList[j] && autoKnots[i] < knotList[j + 1]
                                                    && Math.Abs(autoKnots[i] - knotList[j]) > RhinoMath.SqrtEpsilon
                                                    && Math.Abs(autoKnots[i] - knotList[j + 1]) > RhinoMath.SqrtEpsilon)
                                                {
                                                    knotList.Insert(j + 1, autoKnots[i]);
                                                    Curve newcurve = ns.IsoCurve(1 - index, autoKnots[i]);
                                                    curves.Insert(j + 1, newcurve);
                                                    break;
                                                }


                                            }

                                        }
                                    }

                                    // One refit after the whole batch.
                                    SplitRefitSrf(doc, faceAsBrep, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, surfaceConduit, out fit, out trimCurve, out splitCurve, out srfLower, out srfUpper, out edgeCurves, ref maxDev, false, out retrimmedLower, out retrimmedUpper);
                                    doc.Views.Redraw();
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

            else if (gp.Result() == GetResult.Point &&
                addedCrv >= 0)
                        {
                            // Removal keeps knotList and curves aligned by dropping the same index
                            // from both.
                            knotHistory.Add(new List<double>(knotList));
                            knotList.RemoveAt(addedCrv);
                            curves.RemoveAt(addedCrv);
                            SplitRefitSrf(doc, faceAsBrep, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, surfaceConduit, out fit, out trimCurve, out splitCurve, out srfLower, out srfUpper, out edgeCurves, ref maxDev, false, out retrimmedLower, out retrimmedUpper);
                            doc.Views.Redraw();
                        }
                        else if (gp.Result() == GetResult.Point)
                        {
                            double t = 0, t2 = 0;
                            if (gp.PointOnSurface(out t, out t2) != null ||
                              ns.ClosestPoint(gp.Point(), out t, out t2))
                            {
                                // check for duplicated knot
                                bool found = false;

                                bool addKnot = false;
                                var knots = index == 1 ? ns.KnotsV : ns.KnotsU;
                                // The new knot is the U parameter normally, or V when transposed.
                                double newKnot = index == 1 ? t2 : t;

                                // Picks that fall on a surface knot are ignored and the prompt
                                // repeats.
                                for (int i = 0; i < knots.Count; i++)
                                {
                                    if (Math.Abs(newKnot - knots[i]) < RhinoMath.SqrtEpsilon)
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                if (found)
                                {
                                    continue;
                                }
                                else
                                {
                                    // A snapshot is pushed only just before a knot is really
                                    // inserted.
                                    if (knotList.Count == 0)
                                    {
                                        knotHistory.Add(new List<double>(knotList));
                                        knotList.Add(newKnot);
                                        curves.Add(ns.IsoCurve(1 - index, newKnot));
                                        addKnot = true;
                                    }

                                    else
                                    {
                                        if (newKnot < knotList[0] && Math.Abs(newKnot - knotList[0]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotHistory.Add(new List<double>(knotList));
                                            knotList.Insert(0, newKnot);
                                            Curve newcurve = ns.IsoCurve(1 - index, newKnot);
                                            curves.Insert(0, newcurve);
                                            addKnot = true;
                                        }
                                        else if (newKnot > knotList[knotList.Count - 1] && Math.Abs(newKnot - knotList[knotList.Count - 1]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotHistory.Add(new List<double>(knotList));
                                            knotList.Insert(knotList.Count, newKnot);
                                            Curve newcurve = ns.IsoCurve(1 - index, newKnot);
                                            curves.Insert(curves.Count, newcurve);
                                            addKnot = true;
                                        }
                                        else
                                        {
                                            // The middle scan inserts between strictly bracketing
                                            // neighbours and marks a match with an earlier user
                                            // knot as found.
                                            for (int j = 0; j < knotList.Count - 1; j++)
                                            {
                                                if (Math.Abs(newKnot - knotList[j]) < RhinoMath.SqrtEpsilon)
                                                {
                                                    found = true;
                                                    break;
                                                }
                                                if (newKnot > knotList[j] && newKnot < knotList[j + 1]
                                                    && Math.Abs(newKnot - knotList[j]) > RhinoMath.SqrtEpsilon
                                                    && Math.Abs(newKnot - knotList[j + 1]) > RhinoMath.SqrtEpsilon)
                                                {
                                                    knotHistory.Add(new List<double>(knotList));
                                                    knotList.Insert(j + 1, newKnot);
                                                    Curve newcurve = ns.IsoCurve(1 - index, newKnot);
                                                    curves.Insert(j + 1, newcurve);
                                                    addKnot = true;
                                                    break;
                                                }
                                            }
                                        }

                                        if (found == true)
                                            continue;
                                    }
                                    // Nothing was inserted, for example a pick equal to the last
                                    // user knot, so the prompt repeats without a refit.
                                    if (!addKnot)
                                    {
                                        continue;
                                    }
                                    SplitRefitSrf(doc, faceAsBrep, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, surfaceConduit, out fit, out trimCurve, out splitCurve, out srfLower, out srfUpper, out edgeCurves, ref maxDev, false, out retrimmedLower, out retrimmedUpper);
                                    doc.Views.Redraw();
                                }

                            }
                            else
                            {
                                break;
                            }
                        }
                        else if (gp.Result() == GetResult.Undo && knotHistory.Count > 0)
                        {
                            // Undo restores the previous list and rebuilds the aligned iso curves
                            // while the editor's drawing is paused.
                            knotList = knotHistory[knotHistory.Count - 1];
                            knotHistory.RemoveAt(knotHistory.Count - 1);
                            draw.Enabled = false;
                            curves.Clear();
                            GetKnotExtremaIsoCurves(1 - index, ns, curves, knotList);
                            draw.Enabled = true;

                            SplitRefitSrf(doc, faceAsBrep, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, surfaceConduit, out fit, out trimCurve, out splitCurve, out srfLower, out srfUpper, out edgeCurves, ref maxDev, false, out retrimmedLower, out retrimmedUpper);
                            doc.Views.Redraw();

                        }
                        else
                        {
                            // Any other result leaves the editor and returns to the option prompt.
                            break;
                        }
                    }
                    draw.Enabled = false;
                }
                else
                {
                    break;
                }
            }

            // The preview is turned off and the knots handed back in the face's parameter space on
            // both exit paths.
            surfaceConduit.Enabled = false;
            knotExtrema = knotList.ToArray();
            // Only the Bezier flag is read back here; the other flags were updated when their
            // options were chosen.
            bBezier = bCreateBeziersOption.CurrentValue;

            // Cancel restores the original grip state; Success leaves the grips off and sets
            // nDegree.
            if (GetResult.Cancel == stat)
            {
                surfaceRef.Object().GripsOn = bGripsOn;
                return Rhino.Commands.Result.Cancel;
            }

            nDegree = ndegre;

            return Rhino.Commands.Result.Success;
        }

        /// <summary>
        /// Runs the fit-curve-to-surface interaction: pick a curve (preselection allowed), then a
        /// face; the native check must accept the curve against the face along the
        /// construction-plane normal, or the command cancels. It then previews the fitted curves
        /// and offers toggles, Degree and EditKnots until Enter or cancel, returning Cancel or
        /// Success with nDegree and knotExtrema. No grips are touched here.
        /// </summary>
        internal static Rhino.Commands.Result PickFitCurveStuff(
           Rhino.RhinoDoc doc,
           out Brep brep1Face,
           out Curve curve,
           out ObjRef curveRef,
           out Vector3d projDir,
           out int nDegree,
           ref int nExtraKnotsPerSpan,
           ref double[] knotExtrema,
           ref bool bBezier,
           ref bool bAskFoMeetCurve,
           ref bool bMeetCurve,
           ref bool bDeleteInput,
           ref bool bMidpoints,
           out bool isTransposed,
           out bool isFlipped)
        {
            nDegree = 0;
            curveRef = null;
            brep1Face = null;
            // bMeetCurve is forced off on entry, so the value passed in is not used.
            bMeetCurve = false;
            curve = null;
            projDir = Vector3d.Zero;
            nExtraKnotsPerSpan = 0;
            Rhino.Input.Custom.OptionToggle bCreateBeziersOption = new Rhino.Input.Custom.OptionToggle(bBezier, LocalizeCommandOptionValue("No", 2131), LocalizeCommandOptionValue("Yes", 2132));
            Rhino.Input.Custom.OptionToggle bMeetCurveOption = new Rhino.Input.Custom.OptionToggle(bMeetCurve, LocalizeCommandOptionValue("Off", 2135), LocalizeCommandOptionValue("On", 2136)); 
            Rhino.Input.Custom.OptionToggle bExtendEdgesOption = new Rhino.Input.Custom.OptionToggle(bDeleteInput, LocalizeCommandOptionValue("No", 2131), LocalizeCommandOptionValue("Yes", 2132)); 
            Rhino.Input.Custom.OptionToggle bMidpointsOption = new Rhino.Input.Custom.OptionToggle(bMidpoints, LocalizeCommandOptionValue("No", 2131), LocalizeCommandOptionValue("Yes", 2132));
            double fit = 0;
            isTransposed = false;
            isFlipped = false;
            GetResult stat;
            Point3d ptFitFrom = Point3d.Origin;

            List<double> knotList = new List<double>();
            double maxDev = 0.0;
            BrepFace face;


            while (true)
            {
                Rhino.Input.Custom.GetObject rh_projCrv = new Rhino.Input.Custom.GetObject();
                rh_projCrv.DeselectAllBeforePostSelect = false;
                rh_projCrv.ClearObjects();
                // The curve may be preselected; the surface below must be picked after its prompt.
                rh_projCrv.EnablePreSelect(true, true);
                rh_projCrv.SetCommandPrompt(LocalizeString("Select a curve", 2106));
                rh_projCrv.GeometryFilter = ObjectType.Curve;
                int createBezLoopOpt = rh_projCrv.AddOptionToggle(LocalizeCommandOptionName("CreateBeziers", 2326), ref bCreateBeziersOption);
                int delInpLoopOpt = rh_projCrv.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2125), ref bExtendEdgesOption);
                if (bAskFoMeetCurve)
                {
                    rh_projCrv.AddOptionToggle(LocalizeCommandOptionName("MeetCurve", 2127), ref bMeetCurveOption);
                }

                stat = rh_projCrv.Get();

                if (stat == Rhino.Input.GetResult.Option)
                {
                    if (rh_projCrv.Option().Index == createBezLoopOpt) bBezier = bCreateBeziersOption.CurrentValue;
                    if (rh_projCrv.Option().Index == delInpLoopOpt) bDeleteInput = bExtendEdgesOption.CurrentValue;

                    continue;

                }

                // Any result other than exactly one object ends the command.
                if (stat != Rhino.Input.GetResult.Object || rh_projCrv.ObjectCount != 1)
                {
                    return Rhino.Commands.Result.Cancel;
                }

                Curve tempcrv = rh_projCrv.Object(0).Curve();

                curveRef = rh_projCrv.Object(0);

                curveRef.Object().Attributes.DrawColor(doc);

                // The fit uses a NURBS copy of the curve; a failed conversion cancels.
                curve = tempcrv.ToNurbsCurve();

                if (curve == null)
                {
                    return Rhino.Commands.Result.Cancel;

                }

                break;
            }
            while (true)
            {
                Rhino.Input.Custom.GetObject rh_srfFaceID = new Rhino.Input.Custom.GetObject();
                // The surface must be picked after the prompt appears, so the curve picked first
                // is not reused as the surface.
                rh_srfFaceID.EnablePreSelect(false, true);
                rh_srfFaceID.SubObjectSelect = true;
                rh_srfFaceID.SetCommandPrompt(LocalizeString("Select a surface", 2104));
                rh_srfFaceID.GeometryFilter = Rhino.DocObjects.ObjectType.Surface;
                int createBezLoopOpt = rh_srfFaceID.AddOptionToggle(LocalizeCommandOptionName("CreateBeziers", 2327), ref bCreateBeziersOption);
                int delInpLoopOpt = rh_srfFaceID.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2125), ref bExtendEdgesOption);

                if (bAskFoMeetCurve)
                {
                   rh_srfFaceID.AddOptionToggle(LocalizeCommandOptionName("MeetCurve", 2123), ref bMeetCurveOption);
                }

                stat = rh_srfFaceID.Get();

                if (stat == Rhino.Input.GetResult.Option)
                {
                    if (rh_srfFaceID.Option().Index == createBezLoopOpt) bBezier = bCreateBeziersOption.CurrentValue;
                    if (rh_srfFaceID.Option().Index == delInpLoopOpt) bDeleteInput = bExtendEdgesOption.CurrentValue;

                    continue;
                }

                if (stat != Rhino.Input.GetResult.Object || rh_srfFaceID.ObjectCount != 1)
                {
                    return Rhino.Commands.Result.Cancel;
                }

                face = rh_srfFaceID.Object(0).Face();

                if (face == null)
                {
                    return Rhino.Commands.Result.Cancel;
                }

                // A standalone copy of the face, which is what FitCurve duplicates again for each
                // fit.
                brep1Face = face.DuplicateFace(false);

                if (brep1Face == null)
                {
                    return Rhino.Commands.Result.Cancel;
                }

                Rhino.Display.RhinoViewport viewport = null;

                Rhino.Display.RhinoView view = rh_srfFaceID.Object(0).SelectionView();
                if (view != null)
                    viewport = view.ActiveViewport;
                // As in the split picker, the projection direction is the construction-plane
                // normal of the picking view, or of the active view.
                if (viewport == null) projDir = doc.Views.ActiveView.ActiveViewport.ConstructionPlane().Normal;
                else projDir = viewport.ConstructionPlane().Normal;

                // Unlike the split picker, a failed check ends the command with Cancel instead of
                // asking for another surface.
                if (!UnsafeNativeMethods.RHC_RhIsRefitTrimValid(
                    Rhino.Runtime.Interop.NativeGeometryConstPointer(brep1Face.Faces[0]), Rhino.Runtime.Interop.NativeGeometryConstPointer(curve), projDir,
                  doc.ModelAbsoluteTolerance,
                  false,
                  ptFitFrom,
                  IntPtr.Zero,
                  IntPtr.Zero,
                  ref isTransposed,
                  ref isFlipped))
                {
                    RhinoApp.WriteLine(LocalizeString("FitCurveToSurface failed. The input curve does not traverse this entire surface in U or V direction.", 2304));
                    return Rhino.Commands.Result.Cancel;
                }
                else
                {
                    break;
                }


            }


            // face1 is the copy's face; its degree and NURBS form decide the Degree option and the
            // editor's surface.
            BrepFace face1 = brep1Face.Faces[0];
            DrawCurveConduit curveConduit = new DrawCurveConduit(doc);
            // The curve preview takes the curve's layer colour when DeleteInput is on and the
            // current layer's colour otherwise.
            curveConduit._curveColor = bDeleteInput && curveRef != null ? doc.Layers[curveRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;

            // First preview with the face degree and no user knots; trimCurve and splitCurve are
            // declared here and reused by later refits.
            FitCurve(doc, brep1Face, curve, projDir, isTransposed, 0, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, curveConduit, out fit, out var trimCurve, out var splitCurve, ref maxDev);

            int index = isTransposed ? 1 : 0;

            curveConduit.SetTrimCurveColor(Rhino.ApplicationSettings.AppearanceSettings.SelectedObjectColor);

            doc.Views.Redraw();

            var degreeListDict = new Dictionary<int, List<List<double>>>();
            var knotHistory = new List<List<double>>();
            // The face degree in the fit direction sets the starting value and lower bound of the
            // Degree option.
            nDegree = face1.Degree(index);
            degreeListDict.Add(nDegree, knotHistory);
            int ndegre = nDegree; // the maximum degree in dictionary
            var ndegOption = new Rhino.Input.Custom.OptionInteger(ndegre, ndegre, 31);

            List<Curve> curves = new List<Curve>();
            for (;;)
            {
                Rhino.Input.Custom.GetOption rh_splitOptions = new GetOption();
                rh_splitOptions.AcceptNothing(true);

                string strMaxDev = LocalizeString("Select option or press Enter when done", 2305);
                if (!double.IsNaN(maxDev) && maxDev > RhinoMath.SqrtEpsilon)
                {
                    strMaxDev += string.Format(LocalizeString(" (max deviation = {0})", 2306), maxDev.ToString("G6", System.Globalization.CultureInfo.InvariantCulture));
                }
                rh_splitOptions.SetCommandPrompt(strMaxDev);
                int createBezLoopOpt = rh_splitOptions.AddOptionToggle(LocalizeCommandOptionName("CreateBeziers", 2328), ref bCreateBeziersOption);
                int delInpLoopOpt = rh_splitOptions.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2125), ref bExtendEdgesOption);
                int degeOpt = -1;

                if (face1.UnderlyingSurface().HasNurbsForm() != 0)
                {
                    degeOpt = rh_splitOptions.AddOptionInteger(LocalizeCommandOptionName("Degree", 2008), ref ndegOption);
                }

                int editknotOpt = rh_splitOptions.AddOption(LocalizeCommandOptionName("EditKnots", 2329)); //editknotOpt
                stat = rh_splitOptions.Get();

                if (GetResult.Option != stat) break;

                if (rh_splitOptions.Option().Index == createBezLoopOpt) bBezier = bCreateBeziersOption.CurrentValue;
                else if (rh_splitOptions.Option().Index == delInpLoopOpt)
                {
                    bDeleteInput = bExtendEdgesOption.CurrentValue;
                    curveConduit._curveColor = bDeleteInput && curveRef != null ? doc.Layers[curveRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;
                    doc.Views.Redraw();
                }

                else if (rh_splitOptions.Option().Index == degeOpt)
                {
                    // Same per-degree history switch as in the other pickers: save the current
                    // knots under the old degree, then restore or start the new degree's list and
                    // refit.
                    if (ndegOption.CurrentValue >= nDegree)  // the degree can only be greater than or equal to input srf degree
                    {
                        ndegre = ndegOption.CurrentValue;  // dealing with new degre.
                    }
                    knotHistory.Add(new List<double>(knotList));

                    if (degreeListDict.TryGetValue(ndegre, out var currentList))
                    {
                        knotHistory = currentList;

                        if (knotHistory.Count > 0)
                        {
                            knotList = knotHistory[knotHistory.Count - 1];
                            knotHistory.RemoveAt(knotHistory.Count - 1);
                            FitCurve(doc, brep1Face, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, curveConduit, out fit, out trimCurve, out splitCurve, ref maxDev);
                            doc.Views.Redraw();
                        }
                    }
                    else
                    {
                        knotHistory = new List<List<double>>();
                        ndegre = ndegOption.CurrentValue;
                        degreeListDict.Add(ndegre, knotHistory);
                        knotList.Clear();
                        FitCurve(doc, brep1Face, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, curveConduit, out fit, out trimCurve, out splitCurve, ref maxDev);
                        doc.Views.Redraw();
                    }
                    
                    continue;
                    
                }
                else if (rh_splitOptions.Option().Index == editknotOpt)  //editknotOpt is an int.
                {
                    // The curve list is cleared on entry, so the editor's iso curves are rebuilt
                    // to match knotList.
                    curves.Clear();

                    // The editor works on a NURBS copy of the copied face at its original degree.
                    NurbsSurface ns = face1.ToNurbsSurface();
                    bool previousMid = bMidpoints;

                    GetKnotExtremaIsoCurves(1 - index, ns, curves, knotList);

                    
                    Color drawSurfColor = bDeleteInput && curveRef != null ? doc.Layers[curveRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;

                    GetInsertKnotSurfacePoint gp = new GetInsertKnotSurfacePoint(
                      ns,
                      curves,
                      knotList,
                      () => { return false; },
                      () => { return previousMid; },
                      1 - index,
                        drawSurfColor);
                    

                    SurfaceKnotDraw draw = new SurfaceKnotDraw(
                    () => { return gp.ClosestCurve; },
                    curves,
                    1 - index,
                    drawSurfColor,
                    () => { return previousMid; },
                    ns);

                    // Editor loop for curve fitting; it has no ShowGrips or MeetCurve option, but
                    // otherwise follows the same add, remove, Automatic and Undo rules.
                    for (;;)
                    {
                        gp.ClearCommandOptions();
                        gp.SetCursor(Rhino.UI.CursorStyle.Default);
                        int createBezKnotOpt = gp.AddOptionToggle(LocalizeCommandOptionName("CreateBeziers", 2125), ref bCreateBeziersOption);
                        int delInpKnotOpt = gp.AddOptionToggle(LocalizeCommandOptionName("DeleteInput", 2125), ref bExtendEdgesOption);
                        int midpointOptInd = gp.AddOptionToggle(LocalizeCommandOptionName("Midpoints", 2330), ref bMidpointsOption);
                        int AutoID = gp.AddOption(LocalizeCommandOptionName("Automatic", 2512));

                        if (Rhino.Runtime.HostUtils.RunningOnWindows)
                        {
                            strMaxDev = LocalizeString("Point on surface to add knot. Hold Ctrl to remove knot. Press Enter when done editing", 2307);
                        }
                        else
                        {
                            strMaxDev = LocalizeString("Point on surface to add knot. Hold CMD to remove knot. Press Enter when done editing", 2308);
                        }
                        if (!double.IsNaN(maxDev) && maxDev > RhinoMath.SqrtEpsilon)
                        {
                            strMaxDev += string.Format(LocalizeString(" (max deviation = {0})", 2309), maxDev.ToString("G6", System.Globalization.CultureInfo.InvariantCulture));
                        }
                          
                        gp.SetCommandPrompt(strMaxDev);
                        gp.AcceptUndo(knotHistory.Count > 0);
                        gp.Constrain(ns, false);
                        gp.AcceptNothing(true);

                        draw.Enabled = false;
                        // The curve preview and the knot drawing are paused while the construction
                        // points are refreshed.
                        curveConduit.Enabled = false;
                        gp.UpdateConstructionPoints(knotList);
                        draw.SetPoints(gp.GetConstructionPoints());
                        draw.Enabled = true;
                        curveConduit.Enabled = true;
                        doc.Views.Redraw();

                        stat = gp.Get();
                        int addedCrv = gp.ClosestCurve;

                        if (stat == GetResult.Option)
                        {
                            if (gp.Option().Index == midpointOptInd) { bMidpoints = previousMid = bMidpointsOption.CurrentValue; }
                            else if (gp.Option().Index == createBezKnotOpt) bBezier = bCreateBeziersOption.CurrentValue;
                            else if (gp.Option().Index == delInpKnotOpt)
                            {
                                bDeleteInput = bExtendEdgesOption.CurrentValue;
                                curveConduit._curveColor = bDeleteInput && curveRef != null ? doc.Layers[curveRef.Object().Attributes.LayerIndex].Color : doc.Layers.CurrentLayer.Color;
                                doc.Views.Redraw();
                            }
                            else if (gp.Option().Index == AutoID)
                            {
                                // Automatic: midpoints of each distinct gap in the merged surface
                                // and user knots, added under one snapshot so one Undo reverts the
                                // batch.
                                List<double> newKnots = (index == 1 ? ns.KnotsV : ns.KnotsU).ToList();
                                newKnots.AddRange(knotList);
                                newKnots.Sort();
                                List<double> autoKnots = new List<double>(newKnots.Count);
                                for (int i = 1; i < newKnots.Count; i++)
                                {
                                    if (Math.Abs(newKnots[i - 1] - newKnots[i]) > RhinoMath.SqrtEpsilon)
                                        autoKnots.Add((newKnots[i - 1] + newKnots[i]) / 2);
                                }

                                if (autoKnots.Count > 0)
                                {
                                    knotHistory.Add(new List<double>(knotList));

                                    // Candidates go in sorted position with aligned iso curves;
                                    // those within SqrtEpsilon of a user knot are skipped.
                                    for (int i = 0; i < autoKnots.Count; i++)
                                    {
                                        if (knotList.Count == 0)
                                        {
                                            knotList.Add(autoKnots[i]);
                                            curves.Add(ns.IsoCurve(1 - index, autoKnots[i]));
                                        }
                                        else if (autoKnots[i] < knotList[0] && Math.Abs(autoKnots[i] - knotList[0]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotList.Insert(0, autoKnots[i]);
                                            Curve newcurve = ns.IsoCurve(1 - index, autoKnots[i]);
                                            curves.Insert(0, newcurve);
                                        }
                                        else if (autoKnots[i] > knotList[knotList.Count - 1] && Math.Abs(autoKnots[i] - knotList[knotList.Count - 1]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotList.Insert(knotList.Count, autoKnots[i]);
                                            Curve newcurve = ns.IsoCurve(1 - index, autoKnots[i]);
                                            curves.Insert(curves.Count, newcurve);
                                        }
                                        else
                                        {
                                            for (int j = 0; j < knotList.Count - 1; j++)
                                            {
                                                if (Math.Abs(autoKnots[i] - knotList[j]) < RhinoMath.SqrtEpsilon)
                                                {
                                                    break;
                                                }
                                                if (autoKnots[i] > knotList[j] && autoKnots[i] < knotList[j + 1]
                                                    && Math.Abs(autoKnots[i] - knotList[j]) > RhinoMath.SqrtEpsilon
                                                    && Math.Abs(autoKnots[i] - knotList[j + 1]) > RhinoMath.SqrtEpsilon)
                                                {
                                                    knotList.Insert(j + 1, autoKnots[i]);
                                                    Curve newcurve = ns.IsoCurve(1 - index, autoKnots[i]);
                                                    curves.Insert(j + 1, newcurve);
                                                    break;
                                                }


                                            }

                                        }

                                    }

                                    FitCurve(doc, brep1Face, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, curveConduit, out fit, out trimCurve, out splitCurve, ref maxDev);
                                    doc.Views.Redraw();
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

            else if (gp.Result() == GetResult.Point &&
                addedCrv >= 0)
                        {
                            // Removal drops the same index from both lists, then refits.
                            knotHistory.Add(new List<double>(knotList));
                            knotList.RemoveAt(addedCrv);
                            curves.RemoveAt(addedCrv);
                            FitCurve(doc, brep1Face, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, curveConduit, out fit, out trimCurve, out splitCurve, ref maxDev);
                            doc.Views.Redraw();
                        }
                        else if (gp.Result() == GetResult.Point)
                        {
                            double t = 0, t2 = 0;
                            if (gp.PointOnSurface(out t, out t2) != null ||
                              ns.ClosestPoint(gp.Point(), out t, out t2))
                            {
                                // check for duplicated knot
                                bool found = false;

                                bool addKnot = false;
                                var knots = index == 1 ? ns.KnotsV : ns.KnotsU;
                                // U parameter normally, V when transposed.
                                double newKnot = index == 1 ? t2 : t;

                                // Picks on an existing surface knot are ignored.
                                for (int i = 0; i < knots.Count; i++)
                                {
                                    if (Math.Abs(newKnot - knots[i]) < RhinoMath.SqrtEpsilon)
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                //Knots added section

                                if (found)
                                {
                                    continue;
                                }
                                else
                                {
                                    // Sorted insertion with a snapshot pushed only when a knot is
                                    // actually added.
                                    if (knotList.Count == 0)
                                    {
                                        knotHistory.Add(new List<double>(knotList));
                                        knotList.Add(newKnot);
                                        curves.Add(ns.IsoCurve(1 - index, newKnot));
                                        addKnot = true;
                                    }
                                    else
                                    {
                                        if (newKnot < knotList[0] && Math.Abs(newKnot - knotList[0]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotHistory.Add(new List<double>(knotList));
                                            knotList.Insert(0, newKnot);
                                            Curve newcurve = ns.IsoCurve(1 - index, newKnot);
                                            curves.Insert(0, newcurve);
                                            addKnot = true;
                                        }
                                        else if (newKnot > knotList[knotList.Count - 1] && Math.Abs(newKnot - knotList[knotList.Count - 1]) > RhinoMath.SqrtEpsilon)
                                        {
                                            knotHistory.Add(new List<double>(knotList));
                                            knotList.Insert(knotList.Count, newKnot);
                                            Curve newcurve = ns.IsoCurve(1 - index, newKnot);
                                            curves.Insert(curves.Count, newcurve);
                                            addKnot = true;
                                        }
                                        else
                                        {
                                            for (int j = 0; j < knotList.Count - 1; j++)
                                            {
                                                if (Math.Abs(newKnot - knotList[j]) < RhinoMath.SqrtEpsilon)
                                                {
                                                    found = true;
                                                    break;
                                                }
                                                if (newKnot > knotList[j] && newKnot < knotList[j + 1]
                                                    && Math.Abs(newKnot - knotList[j]) > RhinoMath.SqrtEpsilon
                                                    && Math.Abs(newKnot - knotList[j + 1]) > RhinoMath.SqrtEpsilon)
                                                {
                                                    knotHistory.Add(new List<double>(knotList));
                                                    knotList.Insert(j + 1, newKnot);
                                                    Curve newcurve = ns.IsoCurve(1 - index, newKnot);
                                                    curves.Insert(j + 1, newcurve);
                                                    addKnot = true;
                                                    break;
                                                }
                                            }
                                        }

                                        if (found == true)
                                            continue;
                                    }
                                    // Nothing was inserted, so the prompt repeats without a refit.
                                    if (!addKnot)
                                    {
                                        continue;
                                    }
                                    FitCurve(doc, brep1Face, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, curveConduit, out fit, out trimCurve, out splitCurve, ref maxDev);
                                    doc.Views.Redraw();
                                }

                            }
                            else
                            {
                                break;
                            }
                        }
                        else if (gp.Result() == GetResult.Undo && knotHistory.Count > 0)
                        {
                            // Undo restores the top snapshot and rebuilds the aligned iso curves
                            // before refitting.
                            knotList = knotHistory[knotHistory.Count - 1];
                            knotHistory.RemoveAt(knotHistory.Count - 1);
                            draw.Enabled = false;
                            curves.Clear();
                            GetKnotExtremaIsoCurves(1 - index, ns, curves, knotList);
                            draw.Enabled = true;
                            FitCurve(doc, brep1Face, curve, projDir, isTransposed, ndegre, nExtraKnotsPerSpan, knotList, bBezier, bMeetCurve, curveConduit, out fit, out trimCurve, out splitCurve, ref maxDev);
                            doc.Views.Redraw();
                        }
                        else
                        {
                            break;
                        }
                    }
                    draw.Enabled = false;
                }
                else
                {
                    break;
                }
            }

            curveConduit.Enabled = false;
            // Knots are returned in the face's parameter space on both exit paths.
            knotExtrema = knotList.ToArray();
            bBezier = bCreateBeziersOption.CurrentValue;

            // Cancel returns without setting nDegree; Success sets it to the chosen degree.
            if (GetResult.Cancel == stat)
            {
                return Rhino.Commands.Result.Cancel;
            }

            nDegree = ndegre;

            return Rhino.Commands.Result.Success;
        }

        /// <summary>
        /// Shared inputs for re-splitting a fitted surface: the extended splitter curves, the
        /// midpoint used to choose the kept piece, and a parameter slot that the helper overwrites
        /// while searching.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct RetrimCurveData
        {
            public List<Curve> retrimCurves;
            public Point3d midPt;
            public double t;
        }

        /// <summary>
        /// Carries the document so the helper can read its model tolerance.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct RetrimContext
        {
            public RhinoDoc doc;
        }

        /// <summary>
        /// Projects P onto the surface along ProjDir by intersecting a line segment through P with
        /// the surface. It returns true at the first point-type intersection; u and v are written,
        /// from the ends of OverlapB, only when that point lies within tol of the projection line
        /// through P. It returns false when there is no point intersection.
        /// </summary>
        static bool projectPointToSurface(Point3d P, Surface surface, Vector3d ProjDir, double tol, ref double u, ref double v)
        {
            BoundingBox sB = surface.GetBoundingBox(true);
            Point3d sC = new Point3d();

            for (int i = 0; i < 3; i++)
            {
                // sC is the centre of the surface's bounding box.
                sC[i] = ((sB.Min[i] + sB.Max[i]) / 2);
            }

            // lC is half the box diagonal, so every point of the box is within lC of its centre.
            double lC = sC.DistanceTo(sB.Min);
            double pD = P.DistanceTo(sC);

            // With a unit ProjDir, the segment reaches lC + pD from P each way, so it spans every
            // point of the box along that direction. Example: half diagonal 5 and P 3 from the
            // centre give ends 8 on each side.
            Point3d pP = P + (lC + pD) * ProjDir;
            Point3d mP = P - (lC + pD) * ProjDir;

            Line line = new Line(pP, mP);

            // Curve-surface intersection with tolerance tol and overlap tolerance 0.
            var intersection = Intersection.CurveSurface(line.ToNurbsCurve(), surface, tol, 0);

            if (intersection.Count > 0)
            {
                int count = intersection.Count;
                bool foundPoint = false;

                for (int i = 0; i < count && !foundPoint; i++)
                {
                    if (intersection[i].IsPoint)
                    {
                        Point3d pBPt = intersection[i].PointB;
                        // pDotDir is the signed distance along ProjDir from P to the hit, so P +
                        // pDotDir * ProjDir is the foot of the hit on the projection line.
                        double pDotDir = (pBPt - P) * ProjDir;

                        if (((P + pDotDir * ProjDir).DistanceTo(pBPt) < tol))
                        {
                            var overLap = intersection[i].OverlapB;
                            u = overLap.Min;
                            v = overLap.Max;
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Splits the fitted surface by the shared splitter curves and keeps one piece. With
        /// several pieces, retrimmedBrep becomes a copy of the piece having an edge nearest midPt;
        /// with one piece it is the split result itself.
        /// </summary>
        private static void FitSurfaceToSrf_RetrimFaces_STUFF(Brep fitBrep, out Brep retrimmedBrep, ref RetrimContext wrap, ref RetrimCurveData retrim_struct)
        {
            double minMidPtDist = double.MaxValue;
            BrepFace bestFace = null;

            // Assigned first so the out parameter is set on every path.
            retrimmedBrep = fitBrep;

            // Splits using the document's model tolerance, carried in the context struct.
            var retrimFaces = fitBrep.Faces[0].Split(retrim_struct.retrimCurves, wrap.doc.ModelAbsoluteTolerance);
            retrimmedBrep = retrimFaces;

            // Selection only happens when the split produced more than one face.
            if (retrimFaces.Faces.Count > 1)
            {
                for (int i = 0; i < retrimFaces.Faces.Count; i++)
                {
                    Brep face = retrimFaces.Faces[i].DuplicateFace(false);

                    if (face != null)
                    {
                        for (int j = 0; j < face.Edges.Count; j++)
                        {
                            BrepEdge edge = face.Edges[j];

                            // Each edge of each piece is measured by its closest point to midPt;
                            // retrim_struct.t is reused as scratch, so its value changes for later
                            // calls.
                            if (edge != null && edge.ClosestPoint(retrim_struct.midPt, out retrim_struct.t))
                            {
                                Point3d ptOnEdge = edge.PointAt(retrim_struct.t);
                                double dist = ptOnEdge.DistanceTo(retrim_struct.midPt);

                                if (dist < minMidPtDist)
                                {
                                    bestFace = retrimFaces.Faces[i];
                                    minMidPtDist = dist;
                                }
                            }
                        }
                    }
                }

                if (bestFace != null && bestFace.HasBrepForm)
                {
                    // The winning piece is duplicated into a standalone Brep.
                    retrimmedBrep = bestFace.DuplicateFace(false);
                }
            }
        }
        #endregion FitTrim stuff
    }
}

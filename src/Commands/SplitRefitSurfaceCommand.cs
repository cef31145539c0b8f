/*
 * Runs the split-and-refit command for a surface. PickSplitRefitSurfaceStuff collects the face,
 * curve, direction, edge and options. SplitRefitSrf returns a count together with two result
 * groups. The first group is the absOutput brep, or the outputIso surfaces when it is null. The
 * second group is the outputIsoB brep, or the output surfaces when it is null. Each group adds a
 * brep or its surfaces, never both. When the input face is deleted, its attributes and analysis
 * modes are applied to every added object. Four options are saved only after success.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;
using System;

namespace Commands.Commands
{
    public class SplitRefitSurfaceCommand : Command
    {
        public override string EnglishName => LOC.COMMANDNAME("SplitRefitSurface");

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Brep face;
            Curve crv;
            bool deleteInput = Settings.GetBool("DeleteInput", false);
            bool bMidPts = Settings.GetBool("Midpoints", false);
            bool bBezier = Settings.GetBool("Bezier", false);
            // MeetCurve is also loaded from settings here and is persisted at the end with the
            // other options.
            bool bMeetCurve = Settings.GetBool("MeetCurve", false);
            int numPts = 0;
            double angTol = 0.0;
            double[] corners = new double[0];
            Vector3d dir;
            bool bWarpingWanted = false;
            ObjRef faceObjRef;
            ObjRef objRef;
            // The picker returns two object references. Deletion, attributes and analysis modes
            // all come from faceObjRef.
            Result res = SurfaceRefittingCommandHelpers.PickSplitRefitSurfaceStuff(doc, out face, out crv, out objRef, out faceObjRef, out dir, out int edgeInd, ref numPts, ref corners, ref bBezier, ref bWarpingWanted, ref bMeetCurve, ref deleteInput, ref bMidPts, out bool bFlippingWanted, out bool visualAnalysisModes, out bool gripsOn);
            if (res != Result.Success)
                return res;
            Curve to, tc;
            double err = 0;
            Surface[] output;
            Surface[] outputIso;
            Curve[] splits;
            Brep absOutput, outputIsoB;
            // A result of zero or less is treated as failure, before any delete or add.
            if (SurfaceRefittingCommandHelpers.SplitRefitSrf(doc, face, crv, dir, bFlippingWanted, edgeInd, numPts, corners, bBezier, bMeetCurve, null, out angTol, out to, out tc, out outputIso, out output, out splits, ref err, true, out absOutput, out outputIsoB) <= 0)
            {
                RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("Command failed", 2311));
                return Result.Nothing;
            }

            ObjectAttributes attr = null;
            VisualAnalysisMode[] modes = null;
            // Attributes and analysis modes are captured before the delete, since the object must
            // still exist to query them. Null attr means document defaults.
            if (deleteInput && faceObjRef != null)
            {
                attr = faceObjRef.Object().Attributes;
                attr.ColorSource = ObjectColorSource.ColorFromLayer;
                modes = faceObjRef.Object().GetActiveVisualAnalysisModes();
                doc.Objects.Delete(faceObjRef.Object());
            }

            // In the first group, a whole brep takes priority over the iso surface array.
            if (absOutput != null)
            {
                Guid guid = doc.Objects.Add(absOutput, attr);
                var obj = doc.Objects.FindId(guid);
                if (obj != null)
                {
                    if (gripsOn)
                        obj.GripsOn = gripsOn;
                    if (modes != null)
                    {
                        for (int i = 0; i < modes.Length; i++)
                            obj.EnableVisualAnalysisMode(modes[i], true);
                    }
                }
            }
            else
            {
                for (int i = 0; i < outputIso.Length; i++)
                {
                    Guid guid = doc.Objects.Add(outputIso[i], attr);
                    var obj = doc.Objects.FindId(guid);
                    if (obj != null)
                    {
                        // Grips are turned on only when the picker reports they were on. Otherwise
                        // each object keeps the default.
                        if (gripsOn)
                            obj.GripsOn = gripsOn;
                        if (modes != null)
                        {
                            for (int j = 0; j < modes.Length; j++)
                                obj.EnableVisualAnalysisMode(modes[j], true);
                        }
                    }
                }
            }

            // In the second group, a whole brep again takes priority over the plain output
            // surfaces, independent of the first group.
            if (outputIsoB != null)
            {
                Guid guid = doc.Objects.Add(outputIsoB, attr);
                var obj = doc.Objects.FindId(guid);
                if (obj != null)
                {
                    if (gripsOn)
                        obj.GripsOn = gripsOn;
                    if (modes != null)
                    {
                        for (int j = 0; j < modes.Length; j++)
                            obj.EnableVisualAnalysisMode(modes[j], true);
                    }
                }
            }
            else
            {
                for (int i = 0; i < output.Length; i++)
                {
                    Guid guid = doc.Objects.Add(output[i], attr);
                    var obj = doc.Objects.FindId(guid);
                    if (obj != null)
                    {
                        if (gripsOn)
                            obj.GripsOn = gripsOn;
                        if (modes != null)
                        {
                            for (int j = 0; j < modes.Length; j++)
                                obj.EnableVisualAnalysisMode(modes[j], true);
                        }
                    }
                }
            }

            // The options are written back only on this successful path, so an early return keeps
            // the earlier saved values.
            Settings.SetBool("DeleteInput", deleteInput);
            Settings.SetBool("Midpoints", bMidPts);
            Settings.SetBool("Bezier", bBezier);
            Settings.SetBool("MeetCurve", bMeetCurve);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}

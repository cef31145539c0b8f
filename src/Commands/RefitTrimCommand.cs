/*
 * Runs the trim-refit command. The user picks a trim edge on a face through PickFitTrimEdgeStuff,
 * and FitTrim rebuilds it. FitTrim returns either a whole brep in absOutput or an array of pieces.
 * Only absOutput is added when it exists; otherwise every piece is added. When the original is
 * deleted, its attributes and active visual analysis modes carry over to each new object. Grips
 * are turned on for each new object when the picker reports they were on. Options are saved only
 * on success.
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
    public class RefitTrimCommand : Command
    {
        public override string EnglishName => LOC.COMMANDNAME("RefitTrim");

        /// <returns>
        /// The command result.
        /// </returns>
        /// <summary>
        /// Executes the command sequence.
        /// </summary>
        /// <param name="doc">A reference to the active RhinoDoc.</param>
        /// <param name="mode">
        /// </param>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Polishing is always requested; no option changes it.
            bool bPolish = true;

            int numPts = 0;
            double angleTol = 0;
            // Unlike the picker-driven defaults elsewhere, DeleteInput defaults to true here.
            bool deleteOriginal = Settings.GetBool("DeleteInput", true);
            bool bMidPts = Settings.GetBool("Midpoints", false);
            bool bBezier = Settings.GetBool("Bezier", false);
            // An empty array passes through the picker by ref and then into FitTrim unchanged.
            double[] reserved = new double[0];
            BrepFace bFace;
            BrepEdge edge;
            int edgeInd = 0;
            var res = SurfaceRefittingCommandHelpers.PickFitTrimEdgeStuff(doc, out edge, out bFace, out var objRef, out edgeInd, ref numPts, ref reserved, ref bBezier, ref deleteOriginal, ref bMidPts, out angleTol, out var bLostParameterization, out var visualAnalysisModes, out var gripsOn);
            if (res != Result.Success)
                return res;

            Brep absOutput = null;
            // angleTol is set by the picker and passed by ref, so FitTrim may change it.
            var output = SurfaceRefittingCommandHelpers.FitTrim(doc, bFace, edge, bLostParameterization, edgeInd, numPts, reserved, bBezier, null, ref angleTol, bPolish, out absOutput);

            // A null and an empty result are both treated as failure, and nothing is deleted.
            if (output == null)
            {
                RhinoApp.WriteLine(Localization.LocalizeString("Command failed", 2312));
                return Result.Nothing;
            }
            if (output.Length == 0)
            {
                RhinoApp.WriteLine(Localization.LocalizeString("Command failed", 2312));
                return Result.Nothing;
            }

            ObjectAttributes attr = null;
            VisualAnalysisMode[] modes = null;
            // Attributes and analysis modes are read before the delete, since the object must
            // still exist to query them.
            if (deleteOriginal && objRef != null)
            {
                attr = objRef.Object().Attributes;
                attr.ColorSource = ObjectColorSource.ColorFromLayer;
                modes = objRef.Object().GetActiveVisualAnalysisModes();
                doc.Objects.Delete(objRef.Object());
            }

            // A whole-brep result takes priority, and the output pieces are then not added.
            if (absOutput != null)
            {
                Guid guid = doc.Objects.Add(absOutput, attr);
                var obj = doc.Objects.FindId(guid);
                if (obj != null)
                {
                    // GripsOn is set only when true. FindId is used because Add returns just a
                    // Guid.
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
            Settings.SetBool("DeleteInput", deleteOriginal);
            Settings.SetBool("Midpoints", bMidPts);
            Settings.SetBool("Bezier", bBezier);
            doc.Views.Redraw();
            return Result.Success;
        }

        /// <summary>
        /// This wraps the same settings key that RunCommand reads, but its getter defaults to
        /// false, not true.
        /// </summary>
        private bool DeleteInput
        {
            get => Settings.GetBool("DeleteInput", false);
            set => Settings.SetBool("DeleteInput", value);
        }
        private bool CurrentLayer
        {
            get => Settings.GetBool("CurrentLayer", false);
            set => Settings.SetBool("CurrentLayer", value);
        }
    }
}

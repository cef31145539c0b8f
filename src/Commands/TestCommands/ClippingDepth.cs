/*
 * A hidden command edits the depth distance and the depth-enabled flag of one or more selected
 * clipping planes from the command line. Starting values come from the first selected object, and
 * the other selections are scanned so that each option is marked as varying when any clipping
 * plane differs. A prompt loop then writes each option the user changes to every selected clipping
 * plane and replaces it in the document. All edits fall inside one undo record, which closes when
 * the loop ends.
 */
using System.Linq;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.UI;

namespace Commands.Commands.TestCommands
{
    [CommandStyle(Style.Hidden)]
    public class ClippingDepth : Command
    {
        public override string EnglishName => LOC.COMMANDNAME("ClippingPlaneDepth");

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Select clipping planes.
            var go = new GetObject();
            go.SetCommandPrompt(Localization.LocalizeString("Select clipping planes", 2385));
            // At least one object must be picked, and there is no upper limit.
            go.GetMultiple(1, 0);
            if (go.Result() != Rhino.Input.GetResult.Object) return Result.Cancel;

            var objrefs = go.Objects();

            var firstObjRef = go.Objects().FirstOrDefault();
            // The first selected object must be a clipping plane; it supplies the starting depth
            // and flag.
            if (firstObjRef?.Object() is not ClippingPlaneObject clippingPlaneObj) return Result.Cancel;

            var initialDepth = clippingPlaneObj.ClippingPlaneGeometry.PlaneDepth;
            var initialDepthEnabled = clippingPlaneObj.ClippingPlaneGeometry.PlaneDepthEnabled;
            var initialDepthVaries = false;
            var initialDepthEnabledVaries = false;

            foreach (var objRef in objrefs)
            {
                if (!(objRef.Object() is ClippingPlaneObject cpo)) continue;

                // Depths are compared within ZeroTolerance, so 5.0 against 5.0 leaves the flag
                // false, while 5.0 against 6.0 sets it.
                if (!initialDepthVaries)
                    if (!Rhino.RhinoMath.EpsilonEquals(cpo.ClippingPlaneGeometry.PlaneDepth, clippingPlaneObj.ClippingPlaneGeometry.PlaneDepth, Rhino.RhinoMath.ZeroTolerance))
                        initialDepthVaries = true;

                if (!initialDepthEnabledVaries)
                    if (clippingPlaneObj.ClippingPlaneGeometry.PlaneDepthEnabled != cpo.ClippingPlaneGeometry.PlaneDepthEnabled)
                        initialDepthEnabledVaries = true;

                // Stops scanning once both options are known to vary, because nothing more can
                // change.
                if (initialDepthVaries && initialDepthEnabledVaries)
                    break;
            }

            var on = Localization.LocalizeString("On", 2418);
            var off = Localization.LocalizeString("Off", 2513);

            using (var rec = new RhinoDocUndoRecord(doc, Localization.LocalizeString("Clipping Plane Depth", 2614)))
            {
                // The depth option accepts values from 0 up to double.MaxValue.
                var depth = new OptionDouble(initialDepth, 0, double.MaxValue);
                var depthEnabled = new OptionToggle(initialDepthEnabled, off, on);

                var gop = new GetOption();
                gop.SetCommandPrompt(Localization.LocalizeString("Select clipping depth options", 2515));

                while (true)
                {
                    // Options are cleared and added again on each pass so the prompt shows the
                    // values the ref parameters hold after the last edit.
                    gop.ClearCommandOptions();
                    var depthOptionIndex = gop.AddOptionDouble(Localization.LocalizeString("Depth", 2514), ref depth);
                    gop.SetOptionVaries(depthOptionIndex, initialDepthVaries);

                    var depthEnabledOptionIndex = gop.AddOptionToggle(Localization.LocalizeString("DepthEnabled", 2516), ref depthEnabled);
                    gop.SetOptionVaries(depthEnabledOptionIndex, initialDepthEnabledVaries);

                    // Pressing Enter, cancelling or any other non-option result ends the loop, and
                    // the command still returns Success.
                    if (gop.Get() != Rhino.Input.GetResult.Option)
                        break;

                    foreach (var objRef in objrefs)
                    {
                        if (!(objRef.Object() is ClippingPlaneObject cpo)) continue;

                        // Only the property behind the option just picked is written, so changing
                        // Depth leaves each plane's DepthEnabled as it was.
                        if (gop.OptionIndex() == depthOptionIndex)
                            cpo.ClippingPlaneGeometry.PlaneDepth = depth.CurrentValue;

                        if (gop.OptionIndex() == depthEnabledOptionIndex)
                            cpo.ClippingPlaneGeometry.PlaneDepthEnabled = depthEnabled.CurrentValue;

                        // Changes are committed on the object before it is replaced in the
                        // document table.
                        cpo.CommitChanges();

                        doc.Objects.Replace(objRef, cpo);
                    }

                    doc.Views.Redraw();
                }
            }

            return Result.Success;
        }
    }
}

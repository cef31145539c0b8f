/*
 * Runs a Rhino command that asks the user to pick one or more surfaces, polysurfaces or meshes. It
 * then clears the selection and turns on draft angle visual analysis for the picked objects
 * through the analysis display panel.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.UI;

using Commands.UI;


namespace Commands.Commands
{
    public class DraftAngleAnalysis : Rhino.Commands.Command
    {
        public DraftAngleAnalysis()
        {
            Instance = this;
        }

        /// <summary>The command instance.</summary>
        public static DraftAngleAnalysis Instance { get; private set; }
        public override string EnglishName { get { return LOC.COMMANDNAME("DraftAngleAnalysis"); } }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var go = new GetObject();
            go.GeometryFilter = ObjectType.Surface | ObjectType.Brep | ObjectType.Mesh | ObjectType.PolysrfFilter;
            go.EnablePressEnterWhenDonePrompt(true);
            go.SetCommandPrompt(Localization.LocalizeString("Select objects for draft angle analysis", 1282));
            // A minimum of 1 and a maximum of 0 allow any number of objects, but at least one,
            // finished by pressing Enter.
            go.GetMultiple(1, 0);
            // Escape or any other non-object result ends the command as cancelled.
            if (go.Result() != GetResult.Object)
                return Result.Cancel;

            doc.Objects.UnselectAll();
            doc.Views.Redraw();

            UnsafeNativeMethods.CRhAdvancedSettings_SetBool(0, true);
            var enabled = AnalysisDisplayPanel.EnableAnalysisMode(go.Objects(), Rhino.Display.VisualAnalysisMode.RhinoDraftAngleAnalysisModeId, true);

            // When the analysis mode cannot be enabled, the command returns Nothing rather than
            // Failure.
            if(!enabled)
                return Result.Nothing;

            return Result.Success;
        }
    }
}

/*
 * Runs the curve-fit command. The shared helper does the interactive picking and fitting, and this
 * command writes the result into the document. PickFitCurveStuff collects the face, curve,
 * direction, edge index and options. FitCurve then returns the fitted curves. If the array is
 * empty, nothing changes; otherwise the input may be deleted, the curves are added and the options
 * are saved.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using System;

namespace Commands.Commands
{
  public class FitCurveToSurfaceCommand : Command
  {
    public override string EnglishName => LOC.COMMANDNAME("FitCurveToSurface");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Brep face;
      Curve crv;
      // These three options come from saved settings. The picker may change them through its ref
      // parameters, and they are written back only after a successful add.
      bool deleteInput = Settings.GetBool("DeleteInput", false);
      bool bMidPts = Settings.GetBool("Midpoints", false);
      bool bBezier = Settings.GetBool("Bezier", false);
      int numPts = 0;
      double angTol = 0.0;
      double[] corners = new double[0];
      Vector3d dir;
      bool bWarpingWanted = false;
      bool bMeetCurve = false;
      var res = SurfaceRefittingCommandHelpers.PickFitCurveStuff(doc, out face, out crv, out var objRef, out dir, out var edgeIdx, ref numPts, ref corners, ref bBezier, ref bWarpingWanted, ref bMeetCurve, ref deleteInput, ref bMidPts, out var bFlippingWanted, out _);
      if (res != Result.Success)
        return res;

      Curve to, tc;
      double err = 0;
      Curve[] output = SurfaceRefittingCommandHelpers.FitCurve(doc, face, crv, dir, bFlippingWanted, edgeIdx, numPts, corners, bBezier, bMeetCurve, null, out angTol, out to, out tc, ref err);

      // Returning here leaves the input and the saved options untouched.
      if (output.Length == 0)
      {
        RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("Command failed", 2310));
        return Result.Nothing;
      }
      // Null attributes mean document defaults. When the input is deleted, its attributes are
      // reused for every new curve, with color taken from the layer.
      ObjectAttributes attr = null;
      if (deleteInput && objRef != null)
      {
        attr = objRef.Object().Attributes;
        attr.ColorSource = ObjectColorSource.ColorFromLayer;
        doc.Objects.Delete(objRef.Object());
      }
      for (int i = 0; i < output.Length; i++)
        doc.Objects.Add(output[i], attr);
      Settings.SetBool("DeleteInput", deleteInput);
      Settings.SetBool("Midpoints", bMidPts);
      Settings.SetBool("Bezier", bBezier);
      doc.Views.Redraw();
      return Result.Success;
    }
  }
}

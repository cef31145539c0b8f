/*
 * Hidden command that asks for one curve, with a DeleteInput toggle, and converts it to a polyline
 * using fixed tolerances. The new object is added to the document with grips turned back on if the
 * input had them on. When DeleteInput is on, the input is deleted and its attributes, with colour
 * forced to the layer, and its active analysis modes carry over to the new object.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using Eto.Drawing;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.Display;
namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestToPolyline : Command
  {
    public override string EnglishName => "TestToPolyline";
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      bool delete_input = true;
      var opt_delete_input = new OptionToggle(delete_input, "No", "Yes");

      Curve crv = null;
      ObjRef crv_ref = null;
      for (; ; )
      {
        GetBaseClass go = null;
        GetOption go_opt = null;
        GetObject go_object = null;
        // The getter is rebuilt on each pass. It is an object getter until a curve is held, then
        // an option-only getter whose Enter finishes the loop.
        if (null != crv)
          go = go_opt = new GetOption();
        else
          go = go_object = new GetObject();

        // Enter is accepted only once a curve has been picked, so pressing it earlier cannot leave
        // the loop with no curve.
        go.AcceptNothing(null != crv);
        // The toggle is passed by ref, so each rebuilt prompt shows the value chosen on earlier
        // passes.
        int opt_delete_input_index = go.AddOptionToggle("DeleteInput", ref opt_delete_input);
        go.SetCommandPrompt(null != crv ? "Press Enter when done:" : "Select Curve:");

        GetResult result;
        if (null == crv)
        {
          go_object.GeometryFilter = ObjectType.Curve;
          result = go_object.Get();
        }
        else
          result = go_opt.Get();

        // Option clicks only record the toggle value and re-prompt; they never end the loop.
        if (GetResult.Option == result)
        {
          if (go.Option().Index == opt_delete_input_index)
            delete_input = opt_delete_input.CurrentValue;
          continue;
        }

        if (GetResult.Cancel == result)
          return Result.Nothing;
        if (GetResult.Nothing == result)
          break;
        if (null == crv)
        {
          // Anything other than exactly one selected object cancels the command.
          if (result != GetResult.Object || go_object.ObjectCount != 1)
            return Result.Cancel;

          crv_ref = go_object.Object(0);
          if (null != crv_ref)
            crv = crv_ref.Curve();
          // Once a curve is held, the next pass switches to the option-only prompt.
          if (null != crv)
            continue;
        }
      }

      if (null == crv)
      {
        RhinoApp.WriteLine("Error getting curve.");
        return Result.Nothing;
      }

      // The current state of the input object's grips need to be duplicated
      // so the new object can be set to the same state.
      bool grips_on = crv_ref.Object().GripsOn;

      double abs_tol =
        (null != doc) ? doc.ModelAbsoluteTolerance :
        RhinoMath.ZeroTolerance;

      // The arguments are a tolerance of 0.001 and an angle tolerance of 3 degrees converted to
      // radians, followed by 0.0 and -1 as the minimum and maximum edge lengths.
      var polycrv = crv.ToPolyline(1.0e-3, RhinoMath.ToRadians(3), 0.0, -1);

      // Delete the input object and copy its attributes
      ObjectAttributes temp_attributes = null;
      VisualAnalysisMode[] visualAnalysisModes = null;
      if (delete_input && null != crv_ref)
      {
        // Attributes and analysis modes are captured before the delete, because the input object
        // is gone afterwards.
        temp_attributes = crv_ref.Object().Attributes;
        // Make sure the object color is set to the layer color so the new object's
        // color is set correctly.
        temp_attributes.ColorSource = ObjectColorSource.ColorFromLayer;
        visualAnalysisModes = crv_ref.Object().GetActiveVisualAnalysisModes();
        doc.Objects.Delete(crv_ref.Object());
      }

      if (null != polycrv)
      {
        var id = doc.Objects.Add(polycrv, temp_attributes);
        var rhino_object = doc.Objects.FindId(id);
        if (null != rhino_object)
        {
          // Grips are turned on only when the input had them on, matching its state.
          if (grips_on)
            rhino_object.GripsOn = grips_on;

          if (null != visualAnalysisModes)
          {
            for (int i = 0; i < visualAnalysisModes.Length; i++)
              rhino_object.EnableVisualAnalysisMode(visualAnalysisModes[i], true);
          }
        }
      }
      // Success is returned on every path that reaches here, whether or not a polyline was added.
      return Result.Success;
    }
  }
}

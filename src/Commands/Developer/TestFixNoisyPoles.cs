using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Collections.Generic;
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
using System.Linq;
namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestFixNoisyPoles : Command
  {
    public override string EnglishName => "testFixNoisyPoles";
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      bool delete_input = true;
      bool xy_snap = false;
      bool yz_snap = false;
      bool zx_snap = false;
      var opt_delete_input = new OptionToggle(delete_input, "No", "Yes");
      var opt_xy_snap = new OptionToggle(xy_snap, "No", "Yes");
      var opt_yz_snap = new OptionToggle(yz_snap, "No", "Yes");
      var opt_zx_snap = new OptionToggle(zx_snap, "No", "Yes");

      NurbsSurface srf = null;
      ObjRef srf_ref = null;
      // The first pass asks for a surface; once one is converted, later passes only offer the
      // options until Enter ends the loop or Escape cancels it.
      for (; ; )
      {
        GetBaseClass go = null;
        GetOption go_opt = null;
        GetObject go_object = null;
        if (null != srf)
          go = go_opt = new GetOption();
        else
          go = go_object = new GetObject();

        // Enter is accepted only after a surface is held, so an empty pick at the start cannot
        // leave the loop with nothing to work on.
        go.AcceptNothing(null != srf);
        int opt_delete_input_index = go.AddOptionToggle("DeleteInput", ref opt_delete_input);
        int opt_xy_snap_index = go.AddOptionToggle("XYPlaneSnap", ref opt_xy_snap);
        int opt_yz_snap_index = go.AddOptionToggle("YZPlaneSnap", ref opt_yz_snap);
        int opt_zx_snap_index = go.AddOptionToggle("ZXPlaneSnap", ref opt_zx_snap);
        go.SetCommandPrompt(null != srf ? "Press Enter when done:" : "Select surface:");

        GetResult result;
        if (null == srf)
        {
          go_object.GeometryFilter = ObjectType.Surface;
          result = go_object.Get();
        }
        else
          result = go_opt.Get();

        if (GetResult.Option == result)
        {
          if (go.Option().Index == opt_xy_snap_index)
            xy_snap = opt_xy_snap.CurrentValue;
          else if (go.Option().Index == opt_yz_snap_index)
            yz_snap = opt_yz_snap.CurrentValue;
          else if (go.Option().Index == opt_zx_snap_index)
            zx_snap = opt_zx_snap.CurrentValue;
          else if (go.Option().Index == opt_delete_input_index)
            delete_input = opt_delete_input.CurrentValue;
          // Option clicks re-run the prompt without changing the selection state.
          continue;
        }
        if (GetResult.Cancel == result)
          return Result.Nothing;
        if (GetResult.Nothing == result)
          break;
        if (null == srf)
        {
          if (result != GetResult.Object || go_object.ObjectCount != 1)
            return Result.Cancel;

          srf_ref = go_object.Object(0);
          if (null != srf_ref)
          {
            Surface temp_srf = srf_ref.Surface();
            // Only surfaces with a NURBS form are taken; anything else keeps srf null and the
            // prompt asks for a surface again.
            if (0 != temp_srf.HasNurbsForm())
              srf = temp_srf.ToNurbsSurface().Duplicate() as NurbsSurface;
          }

          if (null == srf)
            RhinoApp.WriteLine("The surface must have a NURBS form.");
        }
      }
      if (null == srf)
      {
        RhinoApp.WriteLine("Error converting surface to a Nurbs surface.");
        return Result.Nothing;
      }

      // The current state of the input object's grips need to be duplicated
      // so the new object can be set to the same state.
      bool grips_on = srf_ref.Object().GripsOn;

      // Without a document the fallback tolerance is 0.0001, so the pole tolerance passed below is
      // 0.000005 before FixNoisyPoles raises it to at least SqrtEpsilon.
      double abs_tol = (null != doc) ? doc.ModelAbsoluteTolerance : 0.0001;
      // The distance tolerance is twice the pole tolerance, so the second row must sit clearly
      // further from the collapsed pole than the pole's own noise band.
      FixNoisyPoles(
        srf,
        0.05 * abs_tol,
        0.1 * abs_tol,
        0.05 * abs_tol,
        xy_snap,
        yz_snap,
        zx_snap
        );

      // Delete the input object and copy its attributes
      ObjectAttributes temp_attributes = null;
      VisualAnalysisMode[] visualAnalysisModes = null;
      if (delete_input && null != srf_ref)
      {
        // The attributes are read before the delete because the object reference is no longer
        // usable for this afterwards.
        temp_attributes = srf_ref.Object().Attributes;
        // Make sure the object color is set to the layer color so the new object's
        // color is set correctly.
        temp_attributes.ColorSource = ObjectColorSource.ColorFromLayer;
        visualAnalysisModes = srf_ref.Object().GetActiveVisualAnalysisModes();
        // The replacement is added after the delete, so the new object takes the old attributes
        // and analysis modes but not the old id.
        doc.Objects.Delete(srf_ref.Object());
      }

      if (null != srf)
      {
        var id = doc.Objects.Add(srf, temp_attributes);
        var rhino_object = doc.Objects.FindId(id);
        if (null != rhino_object)
        {
          if (grips_on)
            rhino_object.GripsOn = grips_on;

          if (null != visualAnalysisModes)
          {
            for (int i = 0; i < visualAnalysisModes.Length; i++)
              rhino_object.EnableVisualAnalysisMode(visualAnalysisModes[i], true);
          }
        }
      }
      return Result.Success;
    }

    /// <summary>
    /// Collapses one border row of poles to its average point when the row is already within half
    /// of pole_tol of that point.
    /// </summary>
    private static bool FixNoisyPole(NurbsSurface srf, int dir, int end, double pole_tol, double dist_tol)
    {
      // This function checks the specified surface border row of poles to see if "most" of the
      // poles are noise and should all be coincident.  If so, the poles in that row are adjusted so
      // they become coincident.

      // In:
      //   dir = 0: U direction, 1: V direction
      //   end = 0: first row,   1: last row
      //   pole_tol = tolerance for comparing pole positions in pole row
      //   dist_tol = 2nd row must be at least dist_tol from first row

      // Out:
      //   true: pole list was adusted
      //   false: pole list was not adjusted

      if (0 != dir)
        dir = 1;
      if (0 != end)
        end = 1;

      double max_d = 0.0;
      // Count of poles in the "other" direction
      int N = srf.CVCount(1 - dir);
      var cvs = new List<Point3d>(N);

      var pole = Point3d.Origin;
      int[] i = new int[2];
      // i[dir] picks the border row and i[1 - dir] walks along it, so one loop serves both
      // directions.
      i[dir] = (0 != end) ? srf.CVCount(dir) - 1 : 0;
      for (int k = 0; k < N; k++)
      {
        i[1 - dir] = k;
        srf.Points.GetPoint(i[0], i[1], out var p); // p is non-rational
        cvs.Add(p);
        pole = pole + p;
      }
      // A three-pole row at x = 0, 0.002 and 0.004 averages to x = 0.002, and its largest spread
      // is 0.002.
      pole = pole / N;
      for (int k = 0; k < N; k++)
      {
        double d = cvs[k].DistanceTo(pole);
        if (d > max_d)
          max_d = d;
      }

      // Test if most of the poles are noise.
      if (max_d > 0.5 * pole_tol)
        return false;

      // Make sure second row from end is not "much" closer to pole.
      var cvs2 = new List<Point3d>(N);
      // The second row is the neighbour of the border row; if any of its poles is nearly on the
      // average point, the row is treated as a real feature and left alone.
      i[dir] = (0 != end) ? srf.CVCount(dir) - 2 : 1;
      double L = 0.0;
      for (int k = 0; k < N; k++)
      {
        i[1 - dir] = k;
        srf.Points.GetPoint(i[0], i[1], out var p); // p is non-rational
        cvs2.Add(p);
        if (p.DistanceTo(pole) < dist_tol)
          return false;
        if (k != 0)
          L = L + p.DistanceTo(cvs2[k - 1]);
      }
      // L ~ length of 2nd row of cvs, count = N - 1.
      if (L < 5.0 * dist_tol)
        return false;

      i[dir] = (0 != end) ? srf.CVCount(dir) - 1 : 0;
      for (int k = 0; k < N; k++)
      {
        i[1 - dir] = k;
        double w = (srf.IsRational) ? srf.Points.GetWeight(i[0], i[1]) : 1.0;
        // The point is multiplied by the old weight so that, on rational surfaces, each pole keeps
        // its weight and lands on the same Euclidean spot.
        var cv = pole * w; // pole relative to cv
        // This sets all poles in the row to cv.  If the surface is rational,
        // the original weights of the poles are not adjusted.
        srf.Points.SetPoint(i[0], i[1], cv);
        if (srf.IsRational)
          srf.Points.SetWeight(i[0], i[1], w);
      }

      return true;
    }

    private bool FixNoisyPoles(
      NurbsSurface NS,
      double pole_tol,  // If the poles around an edge are closer than pole_tol, they are coincident
      double dist_tol,  // If pole[0] is less than dist_tol from pole[1], pole[0] is adjusted
      double snap_tol,  // for snapping to coordinate axes
      bool snapXY,      // true or false - if true, poles within snap_tol of XY plane are snapped
      bool snapYZ,      // true or false - if true, poles within snap_tol of YZ plane are snapped
      bool snapZX       // true or false - if true, poles within snap_tol of ZX plane are snapped
      )
    {
      // If you want to adjust only the poles in a single row or column
      // when they meet certain criteria, then call FixNoisyPole().

      // A good first shot at the tolerances is to use the document's absolute
      // tolerance for all three tolerance values.  You can tinker with the
      // values a little bit after that.

      // Make tolerances at least as large as the numeric precision 
      // used to define NURBS surface parameterization.
      if (pole_tol < RhinoMath.SqrtEpsilon)
        pole_tol = RhinoMath.SqrtEpsilon;
      // dist_tol is never allowed below pole_tol, which keeps the second-row test at least as
      // strict as the noise test.
      if (dist_tol < pole_tol)
        dist_tol = pole_tol;

      if (null == NS || !NS.IsValid)
        return false;

      bool rc = false;
      for (int i = 0; i < 4; i++)
      {
        if (NS.IsSingular(i))
          continue; // edge is not a border edge.

        // Sides 0 and 2 fix rows in the V direction, sides 1 and 3 in U; sides 0 and 3 are the
        // first row, 1 and 2 the last.
        int dir = (0 == (i % 2)) ? 1 : 0;
        int end = (0 == i || 3 == i) ? 0 : 1;

        // A closed direction has no border rows, so collapsing them would break the seam.
        if (NS.IsClosed(dir))
          continue; // surface is closed in the specified direction.

        if (FixNoisyPole(NS, dir, end, pole_tol, dist_tol))
          rc = true;
      }

      // Snap poles to XY, ZX, YZ planes if close	
      for (int u = 0; u < NS.Points.CountU; u++)
      {
        for (int v = 0; v < NS.Points.CountV; v++)
        {
          Point3d p;
          NS.Points.GetPoint(u, v, out p);
          double w = (NS.IsRational) ? NS.Points.GetWeight(u, v) : 1.0;
          if (snapYZ)
          {
            if (Plane.WorldYZ.DistanceTo(p) < snap_tol)
              p.X = 0.0;
          }
          if (snapZX)
          {
            if (Plane.WorldZX.DistanceTo(p) < snap_tol)
              p.Y = 0.0;
          }
          if (snapXY)
          {
            if (Plane.WorldXY.DistanceTo(p) < snap_tol)
              p.Z = 0.0;
          }
          // Weights are reapplied here as well, so snapping changes only the coordinates that were
          // moved to zero.
          Point3d q = p * w;
          NS.Points.SetPoint(u, v, q);
          if (NS.IsRational)
            NS.Points.SetWeight(u, v, w);
        }
      }
      return rc;
    }
  }
}

// Stand-in for the host application's SDK: the native core's analysis calls, kept as plain
// managed members: edge continuity settings, the add/remove objects buttons of analysis panels.
using System;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using static Rhino.Display.VisualAnalysisMode;

public static partial class UnsafeNativeMethods
{
  static readonly bool[] g_advanced_bools = new bool[16];
  /// <summary>
  /// The value is only stored in this array and nothing in this stub reads it back, whereas in the
  /// host an advanced setting changes how the application behaves.
  /// </summary>
  public static void CRhAdvancedSettings_SetBool(int which, bool value) => g_advanced_bools[which] = value;

  /// <summary>The host's add/remove objects buttons: picks objects and turns the mode on or off for them.</summary>
  static int AnalysisModeObjects(Guid modeId, bool add)
  {
    var mode = VisualAnalysisMode.Find(modeId);
    var go = new Rhino.Input.Custom.GetObject();
    go.SetCommandPrompt(add ? "Select objects to add to the analysis" : "Select objects to remove from the analysis");
    go.GeometryFilter = ObjectType.Surface | ObjectType.Brep | ObjectType.Extrusion | ObjectType.Mesh | ObjectType.SubD;
    if (go.GetMultiple(1, 0) != Rhino.Input.GetResult.Object) return 0;
    var count = 0;
    foreach (var obj in go.Objects().Select(r => r.Object()).Where(o => o != null && o.InVisualAnalysisMode(mode) != add))
      if (obj.EnableVisualAnalysisMode(mode, add)) count++;
    RhinoApp.WriteLine($"{count} object(s) {(add ? "added to" : "removed from")} the analysis.");
    RhinoDoc.ActiveDoc?.Views.Redraw();
    return count;
  }
  public static int RHC_RhAnalysisModeOnAddObjectsButton(Guid modeId) => AnalysisModeObjects(modeId, true);
  public static int RHC_RhAnalysisModeOnRemoveObjectsButton(Guid modeId) => AnalysisModeObjects(modeId, false);

  static EdgeContinuityMode g_ec_continuity = EdgeContinuityMode.Distance;
  static int g_ec_density = 4;
  static double g_ec_distance_scale = 1, g_ec_tangency_scale = 1, g_ec_curvature_scale = 1;
  static double g_ec_crv_tol = 0.05, g_ec_tan_tol = 0.1, g_ec_dist_tol = 0.01;
  static int g_ec_good = System.Drawing.Color.Green.ToArgb(), g_ec_bad = System.Drawing.Color.Red.ToArgb(), g_ec_max = System.Drawing.Color.Blue.ToArgb();
  static bool g_ec_show_dist = true, g_ec_show_tan, g_ec_show_crv;
  public static EdgeContinuityMode CRhEdgeContinuity_Continuity() => g_ec_continuity;
  public static void CRhEdgeContinuity_SetContinuity(EdgeContinuityMode value) => g_ec_continuity = value;
  public static int CRhEdgeContinuity_Density() => g_ec_density;
  public static void CRhEdgeContinuity_SetDensity(int value) => g_ec_density = value;
  public static double CRhEdgeContinuity_DistanceScale() => g_ec_distance_scale;
  public static void CRhEdgeContinuity_SetDistanceScale(double value) => g_ec_distance_scale = value;
  public static double CRhEdgeContinuity_TangencyScale() => g_ec_tangency_scale;
  public static void CRhEdgeContinuity_SetTangencyScale(double value) => g_ec_tangency_scale = value;
  public static double CRhEdgeContinuity_CurvatureScale() => g_ec_curvature_scale;
  public static void CRhEdgeContinuity_SetCurvatureScale(double value) => g_ec_curvature_scale = value;
  public static double CRhEdgeContinuity_CurvatureTolerance() => g_ec_crv_tol;
  public static void CRhEdgeContinuity_SetCurvatureTolerance(double value) => g_ec_crv_tol = value;
  public static double CRhEdgeContinuity_TangentTolerance() => g_ec_tan_tol;
  public static void CRhEdgeContinuity_SetTangentTolerance(double value) => g_ec_tan_tol = value;
  public static double CRhEdgeContinuity_DistanceTolerance() => g_ec_dist_tol;
  public static void CRhEdgeContinuity_SetDistanceTolerance(double value) => g_ec_dist_tol = value;
  public static int CRhEdgeContinuity_GoodHairColor() => g_ec_good;
  public static void CRhEdgeContinuity_SetGoodHairColor(int argb) => g_ec_good = argb;
  public static int CRhEdgeContinuity_BadHairColor() => g_ec_bad;
  public static void CRhEdgeContinuity_SetBadHairColor(int argb) => g_ec_bad = argb;
  public static int CRhEdgeContinuity_MaxHairColor() => g_ec_max;
  public static void CRhEdgeContinuity_SetMaxHairColor(int argb) => g_ec_max = argb;
  public static bool CRhEdgeContinuity_ShowDistance() => g_ec_show_dist;
  public static void CRhEdgeContinuity_SetShowDistance(bool value) => g_ec_show_dist = value;
  public static bool CRhEdgeContinuity_ShowTangency() => g_ec_show_tan;
  public static void CRhEdgeContinuity_SetShowTangency(bool value) => g_ec_show_tan = value;
  public static bool CRhEdgeContinuity_ShowCurvature() => g_ec_show_crv;
  public static void CRhEdgeContinuity_SetShowCurvature(bool value) => g_ec_show_crv = value;

  /// <summary>Edge pairs are the objects in the edge continuity mode.</summary>
  public static void CRhEdgeContinuity_RemoveAllEdgeContinuityPairs()
  {
    var mode = VisualAnalysisMode.Find(RhinoEdgeContinuityAlalysisModeId);
    foreach (var doc in RhinoDoc.OpenDocuments())
      foreach (var obj in doc.Objects.Where(o => o.InVisualAnalysisMode(mode)))
        obj.EnableVisualAnalysisMode(mode, false);
  }
  public static void CRhEdgeContinuity_Off()
  {
    CRhEdgeContinuity_RemoveAllEdgeContinuityPairs();
    VisualAnalysisMode.Find(RhinoEdgeContinuityAlalysisModeId)?.EnableUserInterface(false);
  }
}

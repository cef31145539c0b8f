/*
 * Provides a dialog view model and form with extension turned off, and a command that fillets a
 * picked surface face to a picked curve instead of to a second face. The command inherits radius,
 * options, settings and history handling from FilletSrfCommand. It adds the rail curve, its object
 * reference and the curve parameter nearest the pick. RunCommand asks for the face first and then
 * the curve. When the preview recalculates, CreateFillets passes both to SurfaceToCurveFillet.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Commands.Commands.SurfaceFillets
{

  class FilletSrfCrvViewModel : FilletSrfViewModel
  {
    /// <summary>
    /// Passes false as the extend argument, so the dialog starts with extension off.
    /// </summary>
    public FilletSrfCrvViewModel(double radius, double innerSlider, double tanSlider, int nBlendType, int nDegree, int nRailDegree, bool bTrim, bool bZebra, FilletInitializedCheckFunction filletInitializedCheckFunction) : base(radius, innerSlider, tanSlider, nBlendType, nDegree, nRailDegree, bTrim, false, bZebra, filletInitializedCheckFunction)
    {
    }
  }

  class FilletSrfCrvForm : FilletSrfForm
  {
    public FilletSrfCrvForm(FilletSrfCrvViewModel viewModel) : base(viewModel)
    {
      Title = Localization.LocalizeString("FilletSrfCrv", 2271);
    }

    protected override bool AllowExtend => false;
  }

  [System.Runtime.InteropServices.Guid("CCC5C7F7-E53E-4471-9621-C88F02A08B05")]
  public class FilletSrfCrvCommand : FilletSrfCommand
  {
    public override string EnglishName => LOC.COMMANDNAME("FilletSrfCrv");

    protected override bool AllowExtend => false;

    internal Curve _railCurve;
    /// <summary>
    /// Holds a curve parameter at the pick, not a 3D point. It is filled by the curve selection, or
    /// by ObjRef.CurveParameter on replay.
    /// </summary>
    internal double _railSelPt;
    internal ObjRef _railCurveObjRef;

    protected override void SetHistoryInfo(HistoryRecord history, List<Guid> creation_order_ids)
    {
      base.SetHistoryInfo(history, creation_order_ids);
      // Key 201 adds the rail curve to what the base records, and key 101 for the radius is still
      // written.
      history.SetObjRef(201, _railCurveObjRef);
    }

    protected override bool GetHistoryInfo(ReplayHistoryData historyData, out System.Guid[] creation_order_ids)
    {
      if (!base.GetHistoryInfo(historyData, out creation_order_ids))
        return false;

      _railCurveObjRef = historyData.GetRhinoObjRef(201);
      if (_railCurveObjRef == null)
        return false;

      // CurveParameter returns both the curve and the parameter where it was picked, so _railSelPt
      // is restored together with the curve.
      _railCurve = _railCurveObjRef.CurveParameter(out _railSelPt);
      if (_railCurve == null)
        return false;

      return true;
    }

    protected override SurfaceFilletBase CreateFillets(List<Brep> resBreps0, List<Brep> resBreps1, List<Brep> Fillets)
    {
      if (_radius > 0 && (_nBlendType == 0 ||
        _nBlendType == 2 ||
        (3 <= _nBlendDegree && _nBlendDegree <= 5)))
      {
        // Uses the same gate as the two-surface command, but the rail curve and its pick parameter
        // take the place of _face1. No extension flag is passed, and RetrimFillets receives false.
        var srf_fillet = new SurfaceToCurveFillet(
          _face0, _face0SelPt,
          _railCurve, _railSelPt,
          _radius, _tol
          );
        RetrimFillets(srf_fillet, false, resBreps0, resBreps1, Fillets);
        return srf_fillet;
      }
      return null;
    }

    protected override SurfaceFilletForm CreateForm(SurfaceFilletViewModel viewModel)
    {
      if (!(viewModel is FilletSrfCrvViewModel))
        return null;
      return new FilletSrfCrvForm(viewModel as FilletSrfCrvViewModel);
    }

    protected override SurfaceFilletViewModel CreateViewModel()
    {
      return new FilletSrfCrvViewModel(_radius, _dInnerSlider, _dTanSlider, _nBlendType, _nBlendDegree, _nRailDegree, _bTrim, _bZebraMode, FilletIsInitialized);
    }

    protected override void ResetAll()
    {
      // Rail data is cleared before the base reset, so a cancelled run or a new run cannot reuse
      // the curve from an earlier run.
      _railCurve = null;
      _railCurveObjRef = null;
      base.ResetAll();
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      GetSettings();
      ResetAll();
      _doc = doc;
      _tol = doc.ModelAbsoluteTolerance;
      CreateOptions();
      doc.Objects.UnselectAll();
      doc.Views.Redraw();

      Result rc;
      GetObject go0 = new GetObject();
      go0.ClearObjects();
      go0.DisablePreSelect();
      go0.OneByOnePostSelect = true;
      go0.AcceptNumber(true, true);
      rc = GetSurface(Localization.LocalizeString("Select a surface near a curve.", 2480), go0, mode, out _face0Ref, out _face0, out _face0SelPt, out _surfObref0);
      if (rc != Rhino.Commands.Result.Success)
      {
        ResetAll();
        SaveSettings();
        return rc;
      }

      go0.ClearObjects();
      go0.DeselectAllBeforePostSelect = false;
      // The same getter is reused after ClearObjects, with the surface left selected. The last
      // output is discarded.
      rc = GetCurve(Localization.LocalizeString("Select a curve near the surface selection point.", 2481), go0, mode, out _railCurveObjRef, out _railCurve, out _railSelPt, out _);
      go0.GeometryFilter = ObjectType.Curve;
      if (rc != Result.Success)
      {
        ResetAll();
        SaveSettings();
        return rc;
      }

      // Deselects the curve object before the preview starts.
      _railCurveObjRef?.Object().Select(false);

      GetOption go = new GetOption();
      return RunCommandPreview(doc, mode, go, false);
    }
  }
}

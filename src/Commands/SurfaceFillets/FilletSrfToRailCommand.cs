/*
 * Builds a fillet that runs from a curve lying on one surface face to a second face, with no
 * radius involved. It derives directly from the shared fillet base rather than from
 * FilletSrfCommand, so it has no radius option, radius setting or radius history key. RunCommand
 * picks the curve, then the face that contains it, then a second face on the fillet side.
 * CreateFillets passes these picks and the tolerance to SurfaceToRailFillet. History stores the
 * curve under key 301 so a replay can locate it again.
 */
using Rhino;
using Rhino.Collections;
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
  class FilletSrfToRailViewModel : SurfaceFilletViewModel
  {
    /// <summary>
    /// Takes no radius parameter, and the extend argument is fixed to false.
    /// </summary>
    public FilletSrfToRailViewModel(double innerSlider, double tanSlider, int nBlendType, int nDegree, int nRailDegree, bool bTrim, bool bZebra) : base(innerSlider, tanSlider, nBlendType, nDegree, nRailDegree, bTrim, false, bZebra)
    {
    }
  }

  class FilletSrfToRailForm : SurfaceFilletForm
  {
    public FilletSrfToRailForm(FilletSrfToRailViewModel viewModel) : base(viewModel)
    {
      Title = Localization.LocalizeString("FilletSrfToRail", 2271);
    }

    protected override bool AllowExtend => false;

    /// <summary>
    /// Returns null when the form's view model is of another type.
    /// </summary>
    public FilletSrfToRailViewModel ViewModel => _viewModel as FilletSrfToRailViewModel;
  }

  //this command is identical to the fillet command, except customized to call SurfaceToRailFillet.
  [System.Runtime.InteropServices.Guid("6DA13D8A-5B3A-45C7-9B3B-16C4F95517F1")]
  public class FilletSrfToRailCommand : SurfaceFilletCommandBase
  {
    public override string EnglishName => LOC.COMMANDNAME("FilletSrfToRail");

    protected override bool AllowExtend => false;

    /// <summary>
    /// RunCommand replaces this starting value with the document's absolute tolerance.
    /// </summary>
    protected double _tol = 0.001;

    internal Curve _railCurve;
    internal ObjRef _railCurveObjRef;

    protected override void SetHistoryInfo(HistoryRecord history, List<Guid> creation_order_ids)
    {
      base.SetHistoryInfo(history, creation_order_ids);
      history.SetObjRef(301, _railCurveObjRef);
    }

    protected override bool GetHistoryInfo(ReplayHistoryData historyData, out System.Guid[] creation_order_ids)
    {
      if (!base.GetHistoryInfo(historyData, out creation_order_ids))
        return false;

      _railCurveObjRef = historyData.GetRhinoObjRef(301);
      if (_railCurveObjRef == null)
        return false;

      // Only the curve is needed here; unlike FilletSrfCrv, no pick parameter is read back.
      _railCurve = _railCurveObjRef.Curve();
      if (_railCurve == null)
        return false;

      return true;
    }

    protected override SurfaceFilletBase CreateFillets(List<Brep> resBreps0, List<Brep> resBreps1, List<Brep> Fillets)
    {
      // With no radius to check, the only gate is blend type 0 or 2, or a degree from 3 to 5; for
      // example, type 1 at degree 6 returns null.
      if (_nBlendType == 0 ||
        _nBlendType == 2 ||
        (3 <= _nBlendDegree && _nBlendDegree <= 5))
      {
        // The first face's pick point is not passed, only the rail curve on it. For the second
        // face, the pick point from the fillet-side prompt is passed.
        var srf_fillet = new SurfaceToRailFillet(
          _face0, _railCurve,
          _face1, _face1SelPt,
          _tol
          );
        RetrimFillets(srf_fillet, false, resBreps0, resBreps1, Fillets);
        return srf_fillet;
      }
      return null;
    }

    protected override SurfaceFilletForm CreateForm(SurfaceFilletViewModel viewModel)
    {
      if (!(viewModel is FilletSrfToRailViewModel))
        return null;
      return new FilletSrfToRailForm(viewModel as FilletSrfToRailViewModel);
    }

    protected override SurfaceFilletViewModel CreateViewModel()
    {
      return new FilletSrfToRailViewModel(_dInnerSlider, _dTanSlider, _nBlendType, _nBlendDegree, _nRailDegree, _bTrim, _bZebraMode);
    }

    protected override void ResetAll()
    {
      // Clears rail data ahead of the base reset, so no curve carries over between runs.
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
      // Unlike the other fillet commands, earlier picks stay selected from the first prompt
      // onward. Typed numbers are refused because there is no radius to set.
      go0.DeselectAllBeforePostSelect = false;
      go0.AcceptNumber(false, false);
      // The curve's pick parameter and the last output are discarded; only the object reference
      // and the curve are kept.
      rc = GetCurve(Localization.LocalizeString("Select a curve that is on a surface.", 2441), go0, mode, out _railCurveObjRef, out _railCurve, out _, out _);

      if (rc != Result.Success)
      {
        ResetAll();
        SaveSettings();
        return rc;
      }

      go0.ClearObjects();
      rc = GetSurface(Localization.LocalizeString("Select surface that contains the curve.", 2442), go0, mode, out _face0Ref, out _face0, out _face0SelPt, out _surfObref0);
      if (rc != Rhino.Commands.Result.Success)
      {
        ResetAll();
        SaveSettings();
        return rc;
      }

      go0.ClearObjects();
      rc = GetSurface(Localization.LocalizeString("Select second surface on the fillet side.", 2443), go0, mode, out _face1Ref, out _face1, out _face1SelPt, out _surfObref1);
      if (rc != Result.Success)
      {
        ResetAll();
        SaveSettings();
        return rc;
      }

      // Deselects the curve before the preview. The last argument to RunCommandPreview is true
      // here, while the other two fillet commands pass false.
      _railCurveObjRef?.Object().Select(false);

      GetOption go = new GetOption();
      return RunCommandPreview(doc, mode, go, true);
    }
  }
}

/*
 * Runs an interactive fillet between two picked surface faces at a user-set radius, on top of a
 * shared surface-fillet base that drives the preview loop. RunCommand loads stored settings, takes
 * the model tolerance, asks for two faces and hands off to the preview. During the preview, typed
 * numbers, the Radius command option and the dialog view model all feed the same _radius field.
 * CreateFillets turns that radius and the picked faces into a SurfaceFillet. The radius is written
 * to history and read back under key 101, so a replay rebuilds the same fillet.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System.Collections.Generic;

namespace Commands.Commands.SurfaceFillets
{
  [System.Runtime.InteropServices.Guid("BE136E73-82F9-428C-9B82-76CD913496ED")]
  public class FilletSrfCommand : SurfaceFilletCommandBase
  {
    public override string EnglishName => LOC.COMMANDNAME("FilletSrf");

    /// <summary>
    /// Starting value only; RunCommand and ReplayHistory replace it with the document's absolute
    /// tolerance before a fillet is built from here.
    /// </summary>
    protected double _tol = 0.001;
    protected double _radius;

    protected override void SetHistoryInfo(HistoryRecord history, List<System.Guid> creation_order_ids)
    {
      base.SetHistoryInfo(history, creation_order_ids);
      // Key 101 holds the radius, and GetHistoryInfo must read back the same key.
      history.SetDouble(101, _radius);
    }

    protected override bool GetHistoryInfo(ReplayHistoryData historyData, out System.Guid[] creation_order_ids)
    {
      if (!base.GetHistoryInfo(historyData, out creation_order_ids))
        return false;
      // A record without key 101 fails the whole history read, even after the base data was read
      // successfully.
      if (!historyData.TryGetDouble(101, out _radius))
        return false;
      return true;
    }

    protected override bool ReplayHistory(ReplayHistoryData historyData)
    {
      var doc = historyData.Document;
      // The tolerance is refreshed before the base replays, because the rebuilt fillet uses _tol
      // in CreateFillets.
      _tol = doc.ModelAbsoluteTolerance;
      return base.ReplayHistory(historyData);
    }

    protected override bool NeedsFinalRecalc()
    {
      // Each of the four combinations of the two flags makes this expression true: when not
      // previewing the first term is true, and while previewing either value of ExtendOn satisfies
      // one of the other terms.
      return IsInPreviewMode == false ||
        ExtendOn ||
        (ExtendOn == false && IsInPreviewMode);
    }

    protected override SurfaceFilletBase CreateFillets(List<Brep> resBreps0, List<Brep> resBreps1, List<Brep> Fillets)
    {
      // A positive radius is required. Blend type 0 or 2 passes at any degree, while other types
      // need a degree from 3 to 5; for example, type 1 with degree 2 returns null and builds no
      // fillet.
      if (_radius > 0 && (_nBlendType == 0 ||
        _nBlendType == 2 ||
        (3 <= _nBlendDegree && _nBlendDegree <= 5)))
      {
        SurfaceFillet srf_fillet = new SurfaceFillet(
          _face0, _face0SelPt,
          _face1, _face1SelPt,
          _radius, IsInPreviewMode || ExtendOn, _tol
          );
        RetrimFillets(srf_fillet, ExtendOn, resBreps0, resBreps1, Fillets);
        return srf_fillet;
      }
      return null;
    }

    #region settings
    protected override void GetSettings()
    {
      base.GetSettings();
      // Falls back to 1.0 when no radius has been stored.
      _radius = Settings.GetDouble("Radius", 1.0);
    }

    protected override void SaveSettings()
    {
      base.SaveSettings();
      Settings.SetDouble("Radius", _radius);
    }
    #endregion

    protected override SurfaceFilletForm CreateForm(SurfaceFilletViewModel viewModel)
    {
      if (!(viewModel is FilletSrfViewModel))
        return null;
      return new FilletSrfForm(viewModel as FilletSrfViewModel);
    }

    protected override SurfaceFilletViewModel CreateViewModel()
    {
      return new FilletSrfViewModel(_radius, _dInnerSlider, _dTanSlider, _nBlendType, _nBlendDegree, _nRailDegree, _bTrim, ExtendOn, _bZebraMode, FilletIsInitialized);
    }

    protected double Radius
    {
      get { return _radius; }
      set
      {
        // Pushes the new value into an open dialog's view model so the form shows it, then stores
        // it. The view model is null when no dialog exists.
        if (_viewModel != null && _viewModel is FilletSrfViewModel viewModel)
          ((FilletSrfViewModel)_viewModel).Radius = value;
        _radius = value;
      }
    }

    public override string GetFilletFailureMessage()
    {
      return Localization.LocalizeString("Fillet failed at the current radius.", 2519);
    }

    protected override bool ProcessOptions(GetBaseClass go)
    {
      bool rc = base.ProcessOptions(go);
      // Base-class options are handled first; only input the base leaves unhandled reaches the
      // radius checks below.
      if (rc) return true;

      GetResult res = go.Result();

      if (res == GetResult.Number)
      {
        double d = go.Number();
        // A typed zero or negative number is reported and consumed, and neither the option nor the
        // radius changes; for example, typing -2 keeps a radius of 1.0.
        if (d <= 0.0)
        {
          RhinoApp.WriteLine(Localization.LocalizeString("Radius must be greater than zero.", 2269));
          return true;
        }
        _radiusOption.CurrentValue = go.Number();
        Radius = go.Number();
        return true;
      }
      else if (res == GetResult.Option && go.Option().Index == _radiusOptIndex)
      {
        // The option's lower limit of 0.0 still admits zero, so this check rejects it and restores
        // the option to the last accepted radius.
        if (_radiusOption.CurrentValue <= 0.0)
        {
          RhinoApp.WriteLine(Localization.LocalizeString("Radius must be greater than zero.", 2270));
          _radiusOption.CurrentValue = Radius;
          return true;
        }
        else Radius = _radiusOption.CurrentValue;
        return true;
      }
      // Returning false tells the caller that this input was not a radius change.
      return false;
    }

    protected override void CreateOptions()
    {
      base.CreateOptions();
      // The lower limit is 0.0, and the upper argument is RhinoMath.UnsetValue.
      _radiusOption = new OptionDouble(_radius, 0.0, RhinoMath.UnsetValue);
    }

    protected override void AddOptions(GetBaseClass go, RunMode mode)
    {
      // The option is re-synced with _radius each time options are added, because the radius can
      // change through the dialog or through typed numbers between prompts.
      _radiusOption.CurrentValue = _radius;
      // ProcessOptions compares against this returned index to recognise a click on the Radius
      // option.
      _radiusOptIndex = go.AddOptionDouble(Localization.LocalizeCommandOptionName("Radius", 2276), ref _radiusOption);
      base.AddOptions(go, mode);
    }

    protected OptionDouble _radiusOption;
    protected int _radiusOptIndex;

    protected override void SetPreviewCommandPrompt(GetBaseClass go)
    {
      // While a dialog view model exists, the prompt only asks for confirmation, because edits are
      // made in the form.
      if (_viewModel != null)
        go.SetCommandPrompt(Localization.LocalizeString("Press Enter to accept", 2517));
      else
        base.SetPreviewCommandPrompt(go);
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
      // Preselection is disabled and faces are picked one at a time. AcceptNumber lets the user
      // type a radius at the selection prompt.
      go0.DisablePreSelect();
      go0.OneByOnePostSelect = true;
      go0.AcceptNumber(true, true);
      rc = GetSurface(Localization.LocalizeString("Select first surface to fillet", 2274), go0, mode, out _face0Ref, out _face0, out _face0SelPt, out _surfObref0);
      if (rc != Rhino.Commands.Result.Success)
      {
        // A cancelled or failed pick clears the picked state but still saves settings, so a radius
        // changed before cancelling is kept.
        ResetAll();
        SaveSettings();
        return rc;
      }

      go0.ClearObjects();
      // Keeps the first face selected while the second face is picked.
      go0.DeselectAllBeforePostSelect = false;
      rc = GetSurface(Localization.LocalizeString("Select second surface to fillet", 2275), go0, mode, out _face1Ref, out _face1, out _face1SelPt, out _surfObref1);
      if (rc != Result.Success)
      {
        ResetAll();
        SaveSettings();
        return rc;
      }

      GetOption go = new GetOption();
      // With both faces set, the preview loop takes over using a fresh option getter.
      return RunCommandPreview(doc, mode, go, false);
    }

    protected override void ViewModel_RecalcNeeded(object sender, SurfaceFilletUpdateEventArgs e)
    {
      if (sender is FilletSrfViewModel viewModel)
      {
        // Assigns the field directly instead of going through Radius, so the value read from the
        // view model is not written back to it. The base recalculation that follows uses the new
        // radius.
        _radius = viewModel.Radius;
      }
      base.ViewModel_RecalcNeeded(sender, e);
    }
  }
}

/*
 * Base class for Rhino commands that build fillet surfaces between one or two picked brep faces,
 * with live preview, command-line options, saved settings and history replay. Derived commands
 * supply CreateFillets, which fills lists of trimmed input pieces and fillet breps and returns a
 * SurfaceFilletBase engine. ComputePreviewBreps keeps that engine in _SF, so a later option change
 * only retrims or recalculates instead of rebuilding it. RunCommandPreview drives the interactive
 * loop through a preview conduit and an Eto form whose view model raises recalc and recycle
 * events, then runs CreateFillets once more and adds the results to the document, replacing the
 * source objects when trimming is on. The blend settings live in shared fields that GetSettings,
 * option handling, the view model and history records all read and write, and SetHistoryInfo and
 * GetHistoryInfo must use the same slot numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.Display;
using Rhino.Input.Custom;
using Rhino.Input;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.SurfaceFillets
{
  public abstract class SurfaceFilletCommandBase : Command
  {
    /// <summary>
    /// Set when the form asks to rebuild the command-line prompt; the cancel event that follows is
    /// then swallowed by ProcessOptions instead of ending the command.
    /// </summary>
    bool _bRecyclingCommandLine;

    /// <summary>
    /// Index into sBlendType (0, 1 or 2); GetSettings and SaveSettings force values outside that
    /// range back to 0, and RecalcFillets picks the fillet construction from it.
    /// </summary>
    protected internal int _nBlendType;

    private bool _bExtend = true;
    /// <summary>
    /// Blend degree, kept in 3..5 by GetSettings and SaveSettings; it only affects the result when
    /// _nBlendType is 1.
    /// </summary>
    protected int _nBlendDegree = 3;
    /// <summary>
    /// GetSettings accepts only 3 or 5 here and falls back to 3 otherwise.
    /// </summary>
    protected int _nRailDegree = 3;

    internal int BlendType { get { return _nBlendType; } }

    /// <summary>
    /// Tangent and bulge slider values, clamped to [-1, 1] when loaded; both at 0.0 selects the
    /// arc-based variants in RecalcFillets.
    /// </summary>
    protected double _dTanSlider;
    protected double _dInnerSlider;

    protected bool _bTrim = true;
    protected bool _bAutoPreview = true;

    protected RhinoDoc _doc;

    /// <summary>
    /// Fillet engine returned by CreateFillets during preview; it is reused for retrim and recalc
    /// until the rails need refitting, and DisposeFillet releases it.
    /// </summary>
    protected SurfaceFilletBase _SF;
    protected bool _bZebraMode;

    /// <summary>
    /// Preview lists for the two input sides and the fillets; the conduit reads them through the
    /// internal properties, and their breps are disposed when the lists are cleared.
    /// </summary>
    protected List<Brep> _previewBreps0;
    protected List<Brep> _previewBreps1;
    protected List<Brep> _previewFillets;

    /// <summary>
    /// Objects that are replaced by their trimmed pieces when trimming is on; both the final
    /// creation and ReplayHistory dereference them for whichever side produced pieces.
    /// </summary>
    protected ObjRef _surfObref0;
    protected ObjRef _surfObref1;
    /// <summary>
    /// Surface (u,v) parameters where each face was picked, Point2d.Unset until a face has been
    /// chosen.
    /// </summary>
    protected Point2d _face0SelPt = Point2d.Unset;
    protected Point2d _face1SelPt = Point2d.Unset;

    protected ObjRef _face0Ref;

    internal ObjRef Face0Ref { 
      get { return _face0Ref; } 
    }

    protected ObjRef _face1Ref;

    internal ObjRef Face1Ref {
      get { return _face1Ref; } 
    }

    protected BrepFace _face0;

    internal BrepFace Face0 { 
      get { return _face0; } 
    }

    protected BrepFace _face1;

    internal BrepFace Face1 { 
      get { return _face1; } 
    } 

    protected OptionDouble _tanSliderOption;
    protected OptionDouble _innerSliderOption;
    protected OptionToggle _extendOption;
    protected OptionToggle _trimOption;
    protected OptionInteger _blendDegreeOption;

    /// <summary>
    /// Indices returned when options are added to a getter; -1 means that option was not added, so
    /// ProcessOptions will not match it.
    /// </summary>
    protected int _extendOptIndex = -1;
    protected int _trimOptIndex = -1;
    protected int _blendOptIndex = -1;
    protected int _tansliderOptIndex = -1;
    protected int _innersliderOptIndex = -1;
    protected int _blendDegreeOptIndex = -1;

    /// <summary>
    /// Option labels for the blend type list, in the same order as the values of _nBlendType.
    /// </summary>
    protected readonly string[] sBlendType;

    protected SurfaceFilletCommandBase()
    {
      sBlendType = new[]
      {
        Localization.LocalizeString("Arc", 2279),
        Localization.LocalizeString("Deformable", 2280),
        Localization.LocalizeString("G2Blend", 2281)
      };
    }

    internal List<Brep> PreviewBreps0 => _previewBreps0;

    internal List<Brep> PreviewBreps1 => _previewBreps1;

    internal List<Brep> PreviewFillets => _previewFillets;

    internal bool TrimOn => _bTrim;

    /// <summary>
    /// Extend counts as on only when the derived command allows extension, so SaveSettings, history
    /// records and the view model all see false for commands that forbid it.
    /// </summary>
    internal bool ExtendOn => AllowExtend && _bExtend;

    protected virtual bool AllowExtend => true;

    protected int HistoryVersion => 20230227;

    /// <summary>
    /// Reads back the values SetHistoryInfo stored, slot by slot; any missing slot or a
    /// HistoryVersion mismatch makes replay fail rather than run with partial settings.
    /// </summary>
    protected virtual bool GetHistoryInfo(ReplayHistoryData historyData, out Guid[] creation_order_ids)
    {
      creation_order_ids = new Guid[0];

      if (HistoryVersion != historyData.HistoryVersion)
        return false;

      // A stored reference may point to a whole brep rather than to a face, in which case the
      // first face of that brep is used.
      _face0Ref = historyData.GetRhinoObjRef(1);
      if (_face0Ref == null)
        return false;
      _face0 = _face0Ref.Face();
      if (_face0 == null)
      {
        var b = _face0Ref.Brep();
        if (b == null)
          return false;
        _face0 = b.Faces[0];
      }
      if (_face0 == null)
        return false;

      // Slot 2 is optional, so a command that works on one face can still replay with _face1Ref
      // left null.
      _face1Ref = historyData.GetRhinoObjRef(2);
      if (_face1Ref != null)
      {
        _face1 = _face1Ref.Face();
        if (_face1 == null)
        {
          var b = _face1Ref.Brep();
          if (b == null)
            return false;
          _face1 = b.Faces[0];
        }
        if (_face1 == null)
          return false;
      }

      if (!historyData.TryGetBool(3, out _bTrim))
        return false;
      // Slot 4 is read only when extension is allowed; for other commands _bExtend keeps its
      // current value even though SetHistoryInfo always writes the slot.
      if (AllowExtend)
      {
        if (!historyData.TryGetBool(4, out _bExtend))
          return false;
      }

      if (!historyData.TryGetInt(5, out _nBlendType))
        return false;

      if (!historyData.TryGetInt(6, out _nBlendDegree))
        return false;

      if (!historyData.TryGetInt(7, out _nRailDegree))
        return false;

      if (!historyData.TryGetDouble(8, out _dInnerSlider))
        return false;

      if (!historyData.TryGetDouble(9, out _dTanSlider))
        return false;

      // Ids of the fillets in the order they were added, used below to put the existing results
      // back into that order.
      if(!historyData.TryGetGuids(10, out creation_order_ids))
        return false;

      return true;
    }

    public virtual string GetFilletFailureMessage()
    {
      return Localization.LocalizeString("Fillet creation failed.", 2483);
    }

    /// <summary>
    /// Rebuilds the fillets from recorded history: clears all state, reloads the inputs and
    /// settings, recomputes the pick parameters from the stored references, reruns CreateFillets,
    /// replaces trimmed inputs when trimming, then maps the new fillets onto the history result
    /// slots.
    /// </summary>
    protected override bool ReplayHistory(ReplayHistoryData historyData)
    {
      ResetAll();
      Guid[] creation_order_ids;
      if (!GetHistoryInfo(historyData, out creation_order_ids))
        return false;

      double u, v;
      // The pick point is taken again from the stored reference's surface parameter; a reference
      // without one makes the replay fail.
      if (_face0Ref.SurfaceParameter(out u, out v) == null)
        return false;
      _face0SelPt.X = u;
      _face0SelPt.Y = v;

      if (_face1Ref != null)
      {
        if (_face1Ref.SurfaceParameter(out u, out v) == null)
          return false;
        _face1SelPt.X = u;
        _face1SelPt.Y = v;
      }

      var doc = historyData.Document;

      var resBreps = new List<Brep>[2];
      var fillets = new List<Brep>();

      resBreps[0] = new List<Brep>();
      resBreps[1] = new List<Brep>();

      CreateFillets(resBreps[0], resBreps[1], fillets);

      if (fillets.Count <= 0)
      {
        RhinoApp.WriteLine(GetFilletFailureMessage());
        return false;
      }

      // add trimmed breps
      if (_bTrim)
      {
        // For each side that produced trimmed pieces, every piece is added with the source
        // object's attributes, grips state and active analysis modes, and then the source object
        // is removed.
        var surf_obrefs = new[] { _surfObref0, _surfObref1 };
        for (var surfIdx = 0; surfIdx < 2; surfIdx++)
        {
          if (resBreps[surfIdx].Count > 0)
          {
            var attr = surf_obrefs[surfIdx].Object().Attributes;
            var visualAnalysisModes = surf_obrefs[surfIdx].Object().GetActiveVisualAnalysisModes();

            var isGripsOn = surf_obrefs[surfIdx].Object().GripsOn;
            for (var breplIdx = 0; breplIdx < resBreps[surfIdx].Count; breplIdx++)
            {
              var id = doc.Objects.Add(resBreps[surfIdx][breplIdx], attr);
              var currentObj = doc.Objects.FindId(id);
              if (currentObj != null)
              {
                if(isGripsOn)
                {
                  currentObj.GripsOn = isGripsOn;
                }

                if (visualAnalysisModes != null)
                {
                  for (var j = 0; j < visualAnalysisModes.Length; j++)
                  {
                    currentObj.EnableVisualAnalysisMode(visualAnalysisModes[j], true);
                  }
                }
              }
            }
            doc.Objects.Delete(surf_obrefs[surfIdx], true);
            UnsafeNativeMethods.RhinoHistoryManager_DeleteObjectHelper(doc.RuntimeSerialNumber, surf_obrefs[surfIdx].Object().ConstPointer());
          }
        }
      }

      // Update results
      var results = historyData.Results;

      // Might be result in the array that aren't RhinoObject.
      // If so we need to move them to the end so we don't
      // mess then up when we try to set the new breps.
      // Since we thinks are added sequentialy we should be able to
      // deduce their order once we have them all.
      for (var i = results.Length - 1; i >= 0; i--)
      {
        var res = results[i];
        if (res.ExistingObject != null)
        {
          var idx = Array.IndexOf(creation_order_ids, res.ExistingObject.Attributes.ObjectId);
          if (idx >= 0 && idx < i)
          {
            var tmp = results[i];
            results[i] = results[idx];
            results[idx] = tmp;
            i++;
          }
          historyData.UpdateResultArray(results);
        }
      }

      // Add result from Fillets into sides.
      var filletCount = fillets.Count;
      // The result array is matched to the new fillet count: extra slots are appended when there
      // are more fillets, and surplus slots are emptied by updating them to a null brep.
      if (filletCount > results.Length)
      {
        for (var i = results.Length; i < filletCount; i++)
        {
          historyData.AppendHistoryResult();
        }
        results = historyData.Results;
      }
      else if (filletCount < results.Length)
      {
        // Remove leftovers if any
        for (var i = filletCount; i < results.Length; i++)
        {
          results[i].UpdateToBrep(null, null);
        }
      }

      // Set breps
      ObjectAttributes attributes = historyData.Document.CreateDefaultAttributes();
      // Each fillet goes into its result slot with default attributes, and the local reference is
      // dropped after handing it over.
      for (var i = 0; i < fillets.Count; i++)
      {
        results[i].UpdateToBrep(fillets[i], attributes);
        fillets[i] = null;
      }
      return true;
    }

    /// <summary>
    /// Writes the history slots that GetHistoryInfo reads back; the slot numbers and HistoryVersion
    /// must match on both sides for replay to succeed.
    /// </summary>
    protected virtual void SetHistoryInfo(HistoryRecord history, List<Guid> creation_order_ids)
    {
      history.SetHistoryVersion(HistoryVersion);

      if(Face0Ref != null)
      {
        history.SetObjRef(1, Face0Ref);
      }

      if(Face1Ref != null)
      {
        history.SetObjRef(2, Face1Ref);
      }

      history.SetBool(3, TrimOn);
      history.SetBool(4, ExtendOn);
      history.SetInt(5, BlendType);
      history.SetInt(6, _nBlendDegree);
      history.SetInt(7, _nRailDegree);
      history.SetDouble(8, _dInnerSlider);
      history.SetDouble(9, _dTanSlider);
      history.SetGuids(10, creation_order_ids);
    }

    /// <summary>
    /// Pulls the picked face and its (u,v) pick parameter from the getter's first object; when the
    /// reference carries no surface parameter, the selection point is projected onto the face,
    /// falling back to the domain minimum.
    /// </summary>
    protected Result GetSurfaceInfo(GetObject go, out ObjRef fobref, out BrepFace face, out Point2d faceSelPt, out ObjRef objRef)
    {
      face = null;
      faceSelPt = Point2d.Unset;
      objRef = null;

      fobref = go.Object(0);
      if (null == fobref)
        return Result.Failure;

      // get face
      face = fobref.Face();
      if (face == null)
        return Result.Failure;

      double u, v;

      // get surface parameter
      var srf = fobref.SurfaceParameter(out u, out v);
      if (null == srf)
      {
        // closest point on face
        var sp = fobref.SelectionPoint();
        if (sp == Point3d.Unset || !face.ClosestPoint(sp, out u, out v))
        {
          // filter failed, so just use mid point
          u = face.Domain(0).Min;
          v = face.Domain(1).Min;
        }
      }

      // Parameters on the domain boundary are pulled 1% toward the middle so the pick point lies
      // inside the face. For domain [0,10], u = 0 becomes 0.99*0 + 0.01*5 = 0.05, and u = 10
      // becomes 9.95.
      if (u == face.Domain(0).Min || u == face.Domain(0).Max)
        u = 0.99 * u + 0.01 * face.Domain(0).Mid;

      if (v == face.Domain(1).Min || v == face.Domain(1).Max)
        v = 0.99 * v + 0.01 * face.Domain(1).Mid;

      faceSelPt = new Point2d(u, v);

      var rhobj = fobref.Object();
      // The returned objRef refers to the whole object when one exists, otherwise to the picked
      // sub-object reference.
      objRef = (rhobj != null) ? new ObjRef(rhobj) : fobref;

      return Result.Success;
    }

    /// <summary>
    /// Curve counterpart of GetSurfaceInfo: takes the picked curve's parameter, or projects the
    /// selection point onto it, or falls back to the domain minimum.
    /// </summary>
    protected Result GetCurveInfo(GetObject go, out ObjRef cobref, out Curve curve, out double curveSelPt, out ObjRef objRef)
    {
      curve = null;

      curveSelPt = double.NaN;
      objRef = null;

      cobref = go.Object(0);
      if (null == cobref)
        return Result.Failure;

      // get curve
      curve = cobref.Curve();
      if (curve == null)
        return Result.Failure;

      double t;

      // get surface parameter
      var c = cobref.CurveParameter(out t);
      if (null == c)
      {
        // closest point on curve
        var sp = cobref.SelectionPoint();
        if (sp == Point3d.Unset || !curve.ClosestPoint(sp, out t))
        {
          // filter failed, so just use mid point
          t = curve.Domain.Min;
        }
      }

      // Same inward nudge as for surfaces: for domain [2,4], t = 2 becomes 1.98 + 0.03 = 2.01.
      if (t == curve.Domain.Min || t == curve.Domain.Max)
        t = 0.99 * t + 0.01 * curve.Domain.Mid;

      curveSelPt = t;

      var rhobj = cobref.Object();
      objRef = (rhobj != null) ? new ObjRef(rhobj) : cobref;

      return Result.Success;
    }

    /// <summary>
    /// create options
    /// </summary>
    protected virtual void CreateOptions()
    {
      // Option objects start from the current field values and are bounded to [-1, 1] for the
      // sliders and 3..5 for the degree; AddOptions passes them by reference, so this must run
      // first.
      _tanSliderOption = new OptionDouble(_dTanSlider, -1, 1);
      _innerSliderOption = new OptionDouble(_dInnerSlider, -1, 1);
      if (AllowExtend)
        _extendOption = new OptionToggle(ExtendOn, Localization.LocalizeString("No", 2434), Localization.LocalizeString("Yes", 2435));
      _trimOption = new OptionToggle(_bTrim, Localization.LocalizeString("No", 2434), Localization.LocalizeString("Yes", 2435));
      _blendDegreeOption = new OptionInteger(_nBlendDegree, 3, 5);
    }

    protected virtual void AddOptions(GetBaseClass go, RunMode mode)
    {
      // Command-line options are added only in scripted mode; in interactive mode the form carries
      // these settings.
      if (mode == RunMode.Scripted)
      {
        _extendOptIndex = -1;
        if (AllowExtend)
          _extendOptIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("Extend", 2450), ref _extendOption);
        _trimOptIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("Trim", 2451), ref _trimOption);
        _blendOptIndex = go.AddOptionList(Localization.LocalizeCommandOptionName("BlendType", 2452), sBlendType, _nBlendType);
        // Degree and tangent options appear only for blend type 1, and the bulge option only once
        // the degree is above 3.
        if (_nBlendType == 1)
        {
          _blendDegreeOptIndex = go.AddOptionInteger(Localization.LocalizeCommandOptionName("Degree", 2453), ref _blendDegreeOption);
          _tansliderOptIndex = go.AddOptionDouble(Localization.LocalizeCommandOptionName("Tangent", 2454), ref _tanSliderOption);
          if (_nBlendDegree > 3)
          {
            _innersliderOptIndex = go.AddOptionDouble(Localization.LocalizeCommandOptionName("Bulge", 2455), ref _innerSliderOption);
          }
        }
        
      }
    }

    protected virtual SurfaceFilletForm CreateForm(SurfaceFilletViewModel viewModel)
    {
      return new SurfaceFilletForm(viewModel);
    }

    protected virtual SurfaceFilletViewModel CreateViewModel()
    {
      return new SurfaceFilletViewModel(_dInnerSlider, _dTanSlider, _nBlendType, _nBlendDegree, _nRailDegree,
        _bTrim, ExtendOn, _bZebraMode);
    }

    protected virtual void SetPreviewCommandPrompt(GetBaseClass go)
    {
      go.SetCommandPrompt(Localization.LocalizeString("Press Enter when done", 2282));
    }

    /// <summary>
    /// The base implementation does nothing, and RunCommandPreview does not use its return value.
    /// </summary>
    protected virtual bool NeedsFinalRecalc()
    {
      return false;
    }

    protected virtual bool FilletIsInitialized()
    {
      return null != _SF && _SF.IsInitialized();
    }

    protected bool IsInPreviewMode { get; private set; }

    /// <summary>
    /// Interactive mode shows the preview and form and loops on the command line until the user
    /// accepts or cancels; both modes then build the final fillets, add them to the document, trim
    /// the inputs when required and record history.
    /// </summary>
    protected virtual Result RunCommandPreview(RhinoDoc doc, RunMode mode, GetOption go, bool bCancelOnFirstFailure)
    {
      // deselect surface 
      _face0Ref?.Object().Select(false);
      _face1Ref?.Object().Select(false);
      // Accepting nothing or a number lets Enter or a typed value end the option loop, because
      // ProcessOptions returns false for those results.
      go.AcceptNothing(true);
      go.AcceptNumber(true, false);

      IsInPreviewMode = true;

      if (mode == RunMode.Interactive)
      {
        using (var conduit = new SurfaceFilletPreviewConduit(this, doc, _face0Ref, _face1Ref))
        {
          // Do first preview always in Interactive Mode
          conduit.Enabled = true;
          ComputePreviewBreps();

          // A failed first computation only prints a message unless the caller asked to cancel on
          // first failure, in which case the preview is cleared and settings are still saved.
          if (null == _SF || false == _SF.IsInitialized())
          {
            RhinoApp.WriteLine(GetFilletFailureMessage());
            if (bCancelOnFirstFailure)
            {
              ClearAllPreviewSurfaces();
              doc.Views.Redraw();
              SaveSettings();
              return Result.Cancel;
            }
          }
          doc.Views.Redraw();

          _viewModel = null;
          _form = null;

          if (mode == RunMode.Interactive)
          {
            _viewModel = CreateViewModel();
            _viewModel.OnRecalcNeeded += ViewModel_RecalcNeeded;
            _viewModel.OnRecycleCommandLine += ViewModel_OnRecycleCommandLine;
            _form = CreateForm(_viewModel);
            _form.Show(doc);
            _form.EnableControls();
          }

          GetResult res;
          while (true)
          {
            go.ClearCommandOptions();
            go.AcceptNothing(true);

            SetPreviewCommandPrompt(go);

            // Options are cleared and added again on each pass so the list reflects the blend type
            // and degree chosen in the previous pass.
            AddOptions(go, mode);

            res = go.Get();
            // The loop ends on any result ProcessOptions does not handle, such as Enter, a number,
            // or a cancel that is not a command-line recycle.
            if (!ProcessOptions(go))
              break;

            _form?.EnableControls();

            // make sure our _surface is not null if we are going to continue
            if (null == _SF || false == _SF.IsInitialized())
            {
              RhinoApp.WriteLine(GetFilletFailureMessage());
            }
          }

          if (mode == RunMode.Interactive)
          {
            // Event handlers are detached before the form closes so later view model events no
            // longer reach this command.
            _viewModel.OnRecalcNeeded -= ViewModel_RecalcNeeded;
            _viewModel.OnRecycleCommandLine -= ViewModel_OnRecycleCommandLine;
            _form?.DoClose();
          }

          if (GetResult.Cancel == res)
          {
            ClearAllPreviewSurfaces();
            _viewModel?.Destroy();
            doc.Views.Redraw();
            SaveSettings();
            return Result.Cancel;
          }
          ClearAllPreviewSurfaces();
          _viewModel?.Destroy();
        }
      }

      // In interactive mode the final fillets are built only when the preview ran and produced an
      // initialized engine; scripted and other modes go straight to creation.
      if (mode != RunMode.Interactive || (_viewModel != null && FilletIsInitialized()))
      {
        NeedsFinalRecalc();
        // Cleared before the final CreateFillets, so a derived CreateFillets can tell the final
        // build from a preview build.
        IsInPreviewMode = false;

        var resSurfaces = new List<Brep>[2];
        var fillets = new List<Brep>();

        resSurfaces[0] = new List<Brep>();
        resSurfaces[1] = new List<Brep>();

        CreateFillets(resSurfaces[0], resSurfaces[1], fillets);

        if (fillets.Count <= 0)
        {
          RhinoApp.WriteLine(GetFilletFailureMessage());
        }
        else
        {
          if (_bTrim)
          {
            // Trimmed pieces are added with the source object's attributes, grips state and
            // analysis modes before the source object is removed, for each side that produced
            // pieces.
            var surfObrefs = new[] { _surfObref0, _surfObref1 };
            // First add new results and delete the old ones.
            for (int surfIdx = 0; surfIdx < 2; surfIdx++)
            {
              if (resSurfaces[surfIdx].Count > 0)
              {
                var attr = surfObrefs[surfIdx].Object().Attributes;
                var visualAnalysisModes = surfObrefs[surfIdx].Object().GetActiveVisualAnalysisModes();
                var isGripsOn = surfObrefs[surfIdx].Object().GripsOn;
                for (int breplIdx = 0; breplIdx < resSurfaces[surfIdx].Count; breplIdx++)
                {
                  var id = doc.Objects.Add(resSurfaces[surfIdx][breplIdx], attr);
                  var currentObj = doc.Objects.FindId(id);
                  if(currentObj != null)
                  {
                    if (isGripsOn)
                    {
                      currentObj.GripsOn = isGripsOn;
                    }

                    if (visualAnalysisModes != null)
                    {
                      for (var j = 0; j < visualAnalysisModes.Length; j++)
                      {
                        currentObj.EnableVisualAnalysisMode(visualAnalysisModes[j], true);
                      }
                    }
                  }
                }
                UnsafeNativeMethods.RhinoHistoryManager_DeleteObjectHelper(doc.RuntimeSerialNumber, surfObrefs[surfIdx].Object().ConstPointer());
                doc.Objects.Delete(surfObrefs[surfIdx], true);
              }
            }
          }

          // Fillets are added with default attributes, and their ids are kept in creation order
          // for the history record.
          var creation_order_ids = new List<Guid>();
          for (var i = 0; i < fillets.Count; i++)
          {
            var id = doc.Objects.Add(fillets[i]);
            creation_order_ids.Add(id);
          }

          // Record history
          if (Rhino.ApplicationSettings.HistorySettings.RecordingEnabled && !TrimOn)
          {
            var history = new HistoryRecord(this, HistoryVersion);
            SetHistoryInfo(history, creation_order_ids);
            for (var i = 0; i < creation_order_ids.Count; i++)
            {
              // I won't add a managed method for HistoryRecord.SetHistoryRecord because weĺl try
              // to get rid of the few we have.
              UnsafeNativeMethods.CRhinoObject_SetHistory(doc.Objects.Find(creation_order_ids[i]).NonConstPointer_I_KnowWhatImDoing(), history.Handle);
            }
          }
        }
      }
      else
      {
        RhinoApp.WriteLine(GetFilletFailureMessage());
      }

      doc.Views.Redraw();
      SaveSettings();
      return Result.Success;
    }

    /// <summary>
    /// Copies the value of the picked command-line option into its field and returns true to keep
    /// the calling loop running. A cancel caused by a command-line recycle also returns true after
    /// clearing the flag; any other result returns false.
    /// </summary>
    protected virtual bool ProcessOptions(GetBaseClass go)
    {
      if (go.Result() == GetResult.Option)
      {
        var opti = go.Option().Index;

        if(AllowExtend && opti == _extendOptIndex)
        {
          _bExtend = _extendOption.CurrentValue;
        }
        else if (opti == _trimOptIndex)
        {
          _bTrim = _trimOption.CurrentValue;
        }
        else if (opti == _blendOptIndex)
        {
          // The blend type comes from the list index chosen, not from an option object.
          _nBlendType = go.Option().CurrentListOptionIndex;
        }
        else if(opti == _blendDegreeOptIndex)
        {
          _nBlendDegree = _blendDegreeOption.CurrentValue;
        }
        else if (opti == _tansliderOptIndex)
        {
          _dTanSlider = _tanSliderOption.CurrentValue;
        }
        else if (opti == _innersliderOptIndex)
        {
          _dInnerSlider = _innerSliderOption.CurrentValue;
        }
        else
          return false;
        return true;
      }
      if(go.Result() == GetResult.Cancel)
      {
        if(_bRecyclingCommandLine)
        {
          _bRecyclingCommandLine = false;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// reset is called after ever GetObject call
    /// </summary>
    protected virtual void ResetOptions()
    {
      _tanSliderOption = null;
      _innerSliderOption = null;
      _extendOption = null;
      _trimOption = null;
      _blendDegreeOption = null;

      _extendOptIndex = -1;
      _trimOptIndex = -1;
      _blendOptIndex = -1;
      _tansliderOptIndex = -1;
      _innersliderOptIndex = -1;
      _blendDegreeOptIndex = -1;
    }

    /// <summary>
    /// Sets the getter to surfaces, repeats the get while option changes come back, and returns
    /// Cancel unless an object was picked, then reads the face and pick parameter through
    /// GetSurfaceInfo.
    /// </summary>
    protected Result GetSurface(string prompt, GetObject go, RunMode mode, out ObjRef faceRef, out BrepFace face, out Point2d faceSelPt, out ObjRef objRef)
    {
      faceRef = null;
      faceSelPt = Point2d.Unset;
      face = null;
      objRef = null;

      go.GeometryFilter = ObjectType.Surface;
      go.SetCommandPrompt(prompt);

      GetResult res;
      do
      {
        go.ClearCommandOptions();

        AddOptions(go, mode);

        res = go.Get();
      } while (ProcessOptions(go));

      if (res != GetResult.Object || go.ObjectCount < 1)
        return Result.Cancel;

      if (GetSurfaceInfo(go, out faceRef, out face, out faceSelPt, out objRef) != Result.Success)
        return Result.Failure;

      return Result.Success;
    }

    /// <summary>
    /// Curve version of GetSurface, with the same option loop and the same Cancel result when
    /// nothing was picked.
    /// </summary>
    protected Result GetCurve(string prompt, GetObject go, RunMode mode, out ObjRef curveRef, out Curve curve, out double curveSelPt, out ObjRef objRef)
    {
      curveRef = null;
      curveSelPt = double.NaN;
      curve = null;
      objRef = null;

      go.GeometryFilter = ObjectType.Curve;
      go.SetCommandPrompt(prompt);

      GetResult res;
      do
      {
        go.ClearCommandOptions();

        AddOptions(go, mode);

        res = go.Get();
      } while (ProcessOptions(go));

      if (res != GetResult.Object || go.ObjectCount < 1)
        return Result.Cancel;

      if (GetCurveInfo(go, out curveRef, out curve, out curveSelPt, out objRef) != Result.Success)
        return Result.Failure;

      return Result.Success;
    }

    /// <summary>
    /// Returns the command to its state before any pick: options, faces, pick points and document
    /// are cleared, preview breps are disposed and their lists dropped, and the fillet engine is
    /// disposed.
    /// </summary>
    protected virtual void ResetAll()
    {
      ResetOptions();
      _face0Ref = null;
      _face1Ref = null;
      _face0 = null;
      _face1 = null;
      _face0SelPt = Point2d.Unset;
      _face1SelPt = Point2d.Unset;
      _doc = null;

      ClearPreviewFillets();
      _previewFillets = null;

      ClearPreviewInputBreps();
      _previewBreps0 = null;
      _previewBreps1 = null;

      _viewModel = null;
      _form = null;

      DisposeFillet();
    }

    /// <summary>
    /// Disposes every brep in the list and empties it; a null list is ignored.
    /// </summary>
    private void DisposeAndClearBrepList(List<Brep> breps)
    {
      if (null == breps)
        return;
      for (int i = 0; i < breps.Count; i++)
      {
        breps[i].Dispose();
        breps[i] = null;
      }
      breps.Clear();
    }

    protected void DisposeFillet() { _SF?.Dispose(); _SF = null; }

    protected void ClearAllPreviewSurfaces() { ClearPreviewInputBreps(); ClearPreviewFillets(); }

    protected void ClearPreviewInputBreps() { DisposeAndClearBrepList(_previewBreps0); DisposeAndClearBrepList(_previewBreps1); }

    protected void ClearPreviewFillets() { DisposeAndClearBrepList(_previewFillets); }

    /// <summary>
    /// Trims the input breps into the result lists only when trimming is on, then always
    /// recalculates the fillets; an uninitialized or null engine leaves all lists untouched.
    /// </summary>
    protected void RetrimFillets(SurfaceFilletBase sf, bool bExtend, List<Brep> resBreps0, List<Brep> resBreps1, List<Brep> Fillets)
    {
      if (null == sf)
        return;

      if (!sf.IsInitialized())
        return;

      if (_bTrim)
        sf.TrimBreps(bExtend, resBreps0, resBreps1);
      RecalcFillets(sf, Fillets);
    }

    /// <summary>
    /// Picks the fillet construction from the blend type, degree and sliders. Types 0 and 2, and
    /// any type other than 1, use fixed constructions. Type 1 picks by degree, using the arc
    /// variant when the relevant sliders are both 0.0 and the slider-driven variant otherwise. Type
    /// 1 with a degree outside 3..5 produces nothing.
    /// </summary>
    protected void RecalcFillets(SurfaceFilletBase sf, List<Brep> Fillets)
    {
      if (null == sf)
        return;

      if (!sf.IsInitialized())
        return;

      if (_nBlendType == 0 || // standard radius fillet
        _nBlendType == 2 ||  // G2 style
        (_nBlendDegree >= 3 && _nBlendDegree <= 5)) // degree
      {
        switch (_nBlendType)
        {
          default: // standard radius fillets
            sf.RationalArcs(3, ExtendOn, Fillets);
            break;

          case 2: // G2 style
            sf.G2ChordalQuintic(3, ExtendOn, Fillets);
            break;

          case 1:
            switch (_nBlendDegree)
            {
              case 4:
                if (_dInnerSlider == 0.0 && _dTanSlider == 0.0)
                {
                  sf.NonRationalQuarticArcs(3, ExtendOn, Fillets);
                }
                else
                {
                  sf.NonRationalQuartic(_nRailDegree, _dTanSlider, _dInnerSlider, ExtendOn, Fillets);
                }
                break;

              case 5:
                if (_dInnerSlider == 0.0 && _dTanSlider == 0.0)
                {
                  sf.NonRationalQuinticArcs(3, ExtendOn, Fillets);
                }
                else
                {
                  sf.NonRationalQuintic(3, _dTanSlider, _dInnerSlider, ExtendOn, Fillets);
                }

                break;

              default:
                // The cubic case has no bulge parameter, so only the tangent slider decides
                // between the arc and slider-driven cubic.
                if (_dTanSlider == 0.0)
                {
                  sf.NonRationalCubicArcs(3, ExtendOn, Fillets);
                }
                else
                {
                  sf.NonRationalCubic(_nRailDegree, _dTanSlider, ExtendOn, Fillets);
                }

                break;
            }
            break;
        }
        return;
      }
    }

    private int RailDegree
    {
      get => _nRailDegree;
      set => _nRailDegree = (value == 5 || value == 3) ? value : 3;
    }

    /// <summary>
    /// Loads the persisted settings and clamps each to its valid range: blend type 0..2, degree
    /// 3..5, rail degree 3 or 5, sliders [-1, 1]; extend is forced off when the command does not
    /// allow it.
    /// </summary>
    protected virtual void GetSettings()
    {
      _bTrim = Settings.GetBool("Trim", true);
      _bExtend = AllowExtend ? Settings.GetBool("Extend", true) : false;

      _nBlendType = Settings.GetInteger("BlendType", 0);
      if (_nBlendType > 2 || _nBlendType < 0)
        _nBlendType = 0;

      _nBlendDegree = Settings.GetInteger("BlendDegree", 3);
      if (_nBlendDegree < 3 || _nBlendDegree > 5)
        _nBlendDegree = 3;

      _nRailDegree = Settings.GetInteger("RailDegree", 3);
      if (_nRailDegree != 3 && _nRailDegree != 5)
        _nRailDegree = 3;

      _dTanSlider = Settings.GetDouble("TanSlider", 0.0);
      if (_dTanSlider < -1.0)
        _dTanSlider = -1.0;
      if (_dTanSlider > 1.0)
        _dTanSlider = 1.0;

      _dInnerSlider = Settings.GetDouble("InnerSlider", 0.0);
      if (_dInnerSlider < -1.0)
        _dInnerSlider = -1.0;
      if (_dInnerSlider > 1.0)
        _dInnerSlider = 1.0;

      _bAutoPreview = Settings.GetBool("AutoPreview", true);
    }

    /// <summary>
    /// Persists the current settings, writing corrected values back into the fields before saving;
    /// extend is saved as ExtendOn, so it is stored as false when extension is not allowed.
    /// </summary>
    protected virtual void SaveSettings()
    {
      Settings.SetBool("Trim", _bTrim);
      Settings.SetBool("Extend", ExtendOn);

      if (_nBlendType > 2 || _nBlendType < 0)
        _nBlendType = 0;
      Settings.SetInteger("BlendType", _nBlendType);

      if (_nBlendDegree < 3 || _nBlendDegree > 5)
        _nBlendDegree = 3;
      Settings.SetInteger("BlendDegree", _nBlendDegree);

      if (_nRailDegree < 3 || _nRailDegree > 5)
        _nRailDegree = 3;
      Settings.SetInteger("RailDegree", _nRailDegree);

      Settings.SetDouble("TanSlider", _dTanSlider);
      Settings.SetDouble("InnerSlider", _dInnerSlider);

      Settings.SetBool("AutoPreview", _bAutoPreview);
    }

    /// <summary>
    /// Updates the preview at one of three levels: rebuild the engine through CreateFillets (also
    /// forced when none exists), retrim the inputs and recalculate, or recalculate the fillets
    /// only. The lists are created on first use.
    /// </summary>
    protected virtual void ComputePreviewBreps(bool bRefitRails = true, bool bRetrim = true, bool bRecalc = true)
    {
      if(_previewFillets == null)
      {
        _previewFillets = new List<Brep>();
      }

      if(_previewBreps0 == null)
      {
        _previewBreps0 = new List<Brep>();
      }

      if(_previewBreps1 == null)
      {
        _previewBreps1 = new List<Brep>();
      }

      if (bRefitRails || (_SF == null))
      {
        ClearAllPreviewSurfaces();
        DisposeFillet();
        _SF = CreateFillets(_previewBreps0, _previewBreps1, _previewFillets);
      }
      else if (bRetrim)
      {
        ClearAllPreviewSurfaces();
        if (_bTrim)
          RetrimFillets(_SF, ExtendOn, _previewBreps0, _previewBreps1, _previewFillets);
        else
          RecalcFillets(_SF, _previewFillets);
      }
      else if (bRecalc)
      {
        ClearPreviewFillets();
        RecalcFillets(_SF, _previewFillets);
      }

      // When there are no fillets, trimming is off, or a side has no trimmed pieces, the untrimmed
      // source breps are shown instead; the second is added only if it is a different brep from
      // the first, so two faces of one brep show once.
      if (_previewFillets.Count <= 0 || !_bTrim || _previewBreps0.Count < 1 || _previewBreps1.Count < 1)
      {
        Brep brep0 = _face0Ref?.Face().Brep;
        Brep brep1 = _face1Ref?.Face().Brep;
        if (null != brep0 && _previewBreps0.Count < 1)
          _previewBreps0.Add(brep0);
        if (null != brep1 && _previewBreps1.Count < 1 && !Brep.GeometryReferenceEquals(brep0, brep1))
          _previewBreps1.Add(brep1);
      }
    }

    /// <summary>
    /// Derived commands fill the two input result lists and the fillet list and return the engine;
    /// ComputePreviewBreps keeps the returned engine as _SF.
    /// </summary>
    protected abstract SurfaceFilletBase CreateFillets(List<Brep> resBreps0, List<Brep> resBreps1, List<Brep> Fillets);

    /// <summary>
    /// Posts a cancel so the pending command-line get returns; with the flag set, ProcessOptions
    /// treats that cancel as a request to rebuild the prompt and options.
    /// </summary>
    protected void ViewModel_OnRecycleCommandLine(object sender, EventArgs e)
    {
      _bRecyclingCommandLine = true;
      RhinoApp.PostCancelEvent(RhinoDoc.ActiveDoc.RuntimeSerialNumber);
    }

    /// <summary>
    /// Copies the form's settings into the fields, then updates the preview at the level the event
    /// asks for; a change to trim or extend forces at least a retrim even if the event did not
    /// request one.
    /// </summary>
    protected virtual void ViewModel_RecalcNeeded(object sender, SurfaceFilletUpdateEventArgs e)
    {
      SurfaceFilletViewModel viewModel = (SurfaceFilletViewModel)sender;
      _dTanSlider = viewModel.TanSlider;
      _dInnerSlider = viewModel.InnerSlider;
      _nBlendType = viewModel.BlendType;
      _nBlendDegree = viewModel.BlendDegree;
      _nRailDegree = viewModel.RailDegree;
      if (_bTrim != viewModel.Trim || ExtendOn != viewModel.Extend)
      {
        _bExtend = AllowExtend ? viewModel.Extend : false;
        _bTrim = viewModel.Trim;
        e.RetrimNeeded = true;
      }
      ComputePreviewBreps(e.RailFitNeeded, e.RetrimNeeded, e.RecalcNeeded);
      _form?.EnableControls();
      _doc.Views.Redraw();
    }

    private SurfaceFilletForm _form;

    protected SurfaceFilletViewModel _viewModel;
  }

}

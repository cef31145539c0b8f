/*
 * Base class for a docked panel tied to one visual analysis mode, which derived panels pass in as
 * a mode id. The base turns that mode on or off for given objects and turns it off on every object
 * of every open document when the panel closes. It also keeps the panel background in step with
 * the colour theme. The theme handler is attached on load and removed on unload and on dispose.
 * The static helpers suspend view redraws while toggling objects, then redraw once and only if
 * some object actually changed.
 */
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Internal.TabPanels;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Commands.UI
{
  public abstract class AnalysisDisplayPanel : Panel, IPanel
  {
    #region friend with SDK

    /// <summary>
    /// Holds each concrete panel type that has been constructed; the constructor adds a type only
    /// if it is not already present.
    /// </summary>
    static readonly List<Type> _panelTypes = new List<Type>();
    public static void RegisterPanel(Func<RhinoDoc, object> newPanelObject, Type type)
    {
      if (newPanelObject == null)
        throw new ArgumentNullException("newPanelObject");

      // The factory is registered under the GUID of the given type, so the type must carry the
      // GUID that the host looks panels up by.
      Rhino.UI.Internal.TabPanels.AnalysisDisplayPanels.Register(type.GUID, newPanelObject);
    }

    #endregion

    protected AnalysisDisplayPanel(Guid analysisModeId)
    {
      AnalysisModeId = analysisModeId;
      Padding = RhinoLayout.Padding(RhinoLayout.PaddingType.Standard);

      var t = GetType();
      if (_panelTypes.Contains(t) == false)
        _panelTypes.Add(t);
    }
    public Guid AnalysisModeId
    {
      get;
    }

    protected override void OnLoadComplete(EventArgs e)
    {
      base.OnLoadComplete(e);
      SetColorChangedHook(true);
    }
    protected override void OnUnLoad(EventArgs e)
    {
      base.OnUnLoad(e);
      SetColorChangedHook(false);
    }

    #region Unhandled panel events

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      SetColorChangedHook(false);
    }
    /// <summary>
    /// The handler is always removed first, so repeated calls with true leave a single subscription
    /// and a call with false simply detaches it.
    /// </summary>
    public void SetColorChangedHook(bool set)
    {
      Rhino.UI.ThemeSettings.ThemeChanged -= OnColorThemeChanged;

      if (set)
        Rhino.UI.ThemeSettings.ThemeChanged += OnColorThemeChanged;
    }
    protected virtual void OnColorThemeChanged(object sender, EventArgs e)
    {
      if (IsDisposed) return;
      if (BackgroundColor != TabPanelColors.BackgroundColor)
        BackgroundColor = TabPanelColors.BackgroundColor;
    }
    bool _panelClosing = false;
    /// <summary>
    /// The flag stops a nested call from re-entering while the mode is being disabled. The serial
    /// number and close reason are ignored, and the mode is turned off in all open documents, not
    /// just one.
    /// </summary>
    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
    {
      if (_panelClosing) return;
      _panelClosing = true;
      DisableAnalysisMode();
      _panelClosing = false;
    }
    public virtual void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
    {
      /* do nothing */
    }
    public virtual void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
    {
      /* do nothing */
    }

    #endregion

    #region handle enable analysis mode
    /// <summary>
    /// Returns true only when this call changed the object's state. Null arguments, objects the
    /// mode does not support, and objects already in the requested state all give false. For the
    /// edge analysis mode the object is selected before the toggle.
    /// </summary>
    protected static bool EnableVisualAnalysisMode(RhinoObject obj, VisualAnalysisMode mode, bool enable)
    {
      if (obj == null || mode == null)
        return false;

      if (mode.ObjectSupportsAnalysisMode(obj) == false)
        return false;

      if (enable == obj.InVisualAnalysisMode(mode))
        return false;

      if (mode.Id == VisualAnalysisMode.RhinoEdgeAnalysisModeId)
      {
        obj.Select(true, true, false, false, false, false);
      }
      return obj.EnableVisualAnalysisMode(mode, enable);
    }

    public bool EnableAnalysisMode(IEnumerable<ObjRef> objects, bool enable)
    {
      return EnableAnalysisMode(objects, AnalysisModeId, enable);
    }

    /// <summary>
    /// Redraw is suspended on the document of the first object that resolves to one, and it is
    /// re-enabled after the loop. The method returns true and redraws once only if at least one
    /// object changed. For example, three references where only the second changes give true; if
    /// none change, the result is false and nothing is redrawn.
    /// </summary>
    public static bool EnableAnalysisMode(IEnumerable<ObjRef> objects, Guid analysisModeId, bool enable)
    {
      bool rc = false;
      var mode = VisualAnalysisMode.Find(analysisModeId);

      RhinoDoc doc = null;
      foreach(var oref in objects)
      {
        var obj = oref?.Object();
        if (doc == null)
        {
          doc = obj?.Document;
          if (doc != null)
            doc.Views.RedrawEnabled = false;
        }
        // The non-short-circuit |= keeps rc true once any object changes while still processing
        // every remaining object.
        rc |= EnableVisualAnalysisMode(obj, mode, enable);
      }
      if (doc != null)
        doc.Views.RedrawEnabled = true;

      if (doc == null || !rc)
        return false;

      if (rc)
        doc.Views.Redraw();
      return rc;
    }

    /// <summary>
    /// A mode id that is not found gives a null mode, so each object reports no change, nothing is
    /// redrawn, and the interface call is skipped.
    /// </summary>
    public static void DisableAnalysisMode(Guid analysisModeId)
    {
      var mode = VisualAnalysisMode.Find(analysisModeId);
      foreach (var doc in RhinoDoc.OpenDocuments())
      {
        doc.Views.RedrawEnabled = false;
        bool anyChanged = false;
        foreach (var obj in doc.Objects)
        {
          anyChanged |= EnableVisualAnalysisMode(obj, mode, false);
        }
        doc.Views.RedrawEnabled = true;

        if (anyChanged)
          doc.Views.Redraw();

      }
      mode?.EnableUserInterface(false);
    }

    protected void DisableAnalysisMode()
    {
      DisableAnalysisMode(AnalysisModeId);
    }

    public static void RedrawAllDocuments()
    {
      foreach (var doc in RhinoDoc.OpenDocuments())
        doc.Views.Redraw();
    }
    /// <summary>
    /// Passes the add or remove request to native code for this panel's mode; any nonzero native
    /// result counts as success.
    /// </summary>
    protected bool OnAddRemoveObjects(bool addObject)
    {
      return addObject ? UnsafeNativeMethods.RHC_RhAnalysisModeOnAddObjectsButton(AnalysisModeId) != 0 : UnsafeNativeMethods.RHC_RhAnalysisModeOnRemoveObjectsButton(AnalysisModeId) != 0;
    }
    #endregion
  }
}

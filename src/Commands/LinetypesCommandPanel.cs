/*
 * Wraps the document's Linetypes properties page in a dockable Rhino panel. The constructor builds
 * a host for one document, shows its page control and activates it, and the host applies the
 * page's edits when the panel is hidden or closing.
 */
using System;
using System.Runtime.InteropServices;
using Eto.Forms;
using Rhino;
using Commands.UI.DocumentProperties;

namespace Commands.Commands
{
  /// <summary>The Linetypes panel: the document's Linetypes page in a dockable panel, applied when the panel is hidden or closed.</summary>
  [Guid("6C8A4C52-8D0B-4B8F-9E57-3A3C45A0D7E1")]
  class LinetypesCommandPanel : Panel, Rhino.UI.IPanel
  {
    public static Guid PanelId => typeof(LinetypesCommandPanel).GUID;

    public LinetypesCommandPanel(uint documentSerialNumber)
    {
      // An unknown serial number yields null, so the panel falls back to the active document.
      var doc = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber) ?? RhinoDoc.ActiveDoc;
      Host = LinetypesPanel.NewHost(doc);
      Content = Host.PageControl as Control;
      Host.OnActivate(true);
    }

    public DocumentPropertiesHost Host { get; }

    public void PanelShown(uint documentSerialNumber, Rhino.UI.ShowPanelReason reason) { }
    public void PanelHidden(uint documentSerialNumber, Rhino.UI.ShowPanelReason reason) => Host.OnApply();
    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument) => Host.OnApply();
  }
}

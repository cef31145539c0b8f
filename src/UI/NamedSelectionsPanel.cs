using System;
using System.Runtime.InteropServices;
using Eto.Forms;
using Commands.UI.Views;
using Commands.ViewModels;
using Rhino;
using Rhino.UI;

namespace Commands.Commands.UI
{
  /// <summary>
  /// The named selections panel of a document. Its view model is the one kept in the document's
  /// runtime data, which the plug-in also writes to and reads from the document file.
  /// </summary>
  [Guid("B6A2E1F4-5C3D-4E8B-9A7F-2D1C0E9B8A63")]
  public class NamedSelectionsPanel : Panel, IPanel
  {
    public static Guid PanelId => typeof(NamedSelectionsPanel).GUID;

    public NamedSelectionsPanel(uint documentSerialNumber)
    {
      var doc = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber);
      ViewModel = doc?.RuntimeData.GetValue(typeof(NamedSelectionsViewModel), rhinoDoc => new NamedSelectionsViewModel(rhinoDoc.RuntimeSerialNumber)) as NamedSelectionsViewModel;
      if (ViewModel == null)
        return;

      ViewModel.RunStartupEvent();
      ViewModel.WatchDocumentObjects(true);
      DataContext = ViewModel;
      Content = View = new NamedSelectionsView(ViewModel);
    }

    public NamedSelectionsViewModel ViewModel { get; }
    public NamedSelectionsView View { get; }

    public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
    {
      ViewModel?.RefreshCollection();
    }

    public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
    {
    }

    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
    {
      if (onCloseDocument)
        ViewModel?.WatchDocumentObjects(false);
    }
  }
}

/*
 * Hosts a three-step mesh repair wizard for one document. The view model is kept in that
 * document's runtime data, so this panel and later lookups share one instance per document. The
 * three step panels are built once, and the content shown follows the view model's
 * CurrentPanelIndex. The index-change handler is attached only while the control is loaded. If the
 * serial number maps to no document, the panel stays empty.
 */
using System;
using System.Runtime.InteropServices;
using Commands.ViewModels;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using Rhino.UI.Controls;

namespace Commands.UI.MeshRepair
{
  [Guid("BA2D7D41-FE6E-4C5D-9D6B-6147D8F7EE3B")]
  public class MeshRepairPanel : Scrollable, IHelp
  {
    public static Guid PanelId => typeof(MeshRepairPanel).GUID;

    private readonly uint m_docserial;

    public MeshRepairPanel(uint documentRuntimeSerialNumber)
    {
      Border = BorderType.None;
      m_docserial = documentRuntimeSerialNumber;
      Padding = RhinoLayout.Padding(RhinoLayout.PaddingType.Large);

      var view = RhinoDoc.FromRuntimeSerialNumber(documentRuntimeSerialNumber)?.RuntimeData.GetValue(typeof(MeshRepairWizardViewModel), rhinoDoc => new MeshRepairWizardViewModel(documentRuntimeSerialNumber));
      if (view == null) return;
      
      DataContext = view;
     
      WizardPanels = new MeshRepairWizardPanel[]
      {
        new MeshRepairPanel0(view),
        new MeshRepairPanel1(view),
        new MeshRepairPanel2(view)
      };
      // CurrentPanelIndex must lie between 0 and 2 here, or the array lookup throws.
      Content = WizardPanels[view.CurrentPanelIndex];

      Load += (sender, args) =>
      {
        view.CurrentPanelIndexChanged += View_CurrentPanelIndexChanged;
      };
      UnLoad += (sender, args) =>
      {
        view.CurrentPanelIndexChanged -= View_CurrentPanelIndexChanged;
      };
    }

    private void View_CurrentPanelIndexChanged(object sender, EventArgs e)
    {
      // The view model is looked up again from the serial number rather than from a stored
      // reference, and nothing changes if the document is gone.
      var view = RhinoDoc.FromRuntimeSerialNumber(m_docserial)?.RuntimeData.GetValue(typeof(MeshRepairWizardViewModel), rhinoDoc => new MeshRepairWizardViewModel(m_docserial));
      if (view == null) return;
      Content = WizardPanels[view.CurrentPanelIndex];
    }

    private MeshRepairWizardPanel[] WizardPanels { get; }

    public string HelpUrl => @"commands/meshrepair.htm";
  }
}

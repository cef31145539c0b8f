/*
 * Puts an object properties panel inside a command dialog. The first update builds the panel and
 * makes it the dialog content. Each later update reuses that panel and only refreshes its selected
 * objects.
 */
using Rhino;
using Rhino.UI.ObjectProperties;
using Rhino.UI.Forms;

namespace Commands.Commands.Developer
{
  class OppDialog : CommandDialog
  {
    public ObjectPropertiesPanel OppPanel { get; set; }

    public OppDialog(uint docSerial, Rhino.DocObjects.RhinoObject[] selectedObjects)
    {
      UpdateObjects(docSerial, selectedObjects);
    }

    public void UpdateObjects(uint docSerial, Rhino.DocObjects.RhinoObject[] selectedObjects)
    {
      // Because of this null check a single panel lasts for the dialog's lifetime, and repeated
      // updates never replace the content.
      if(OppPanel is null)
      {
        OppPanel = new ObjectPropertiesPanel(docSerial, selectedObjects);
        Content = OppPanel;
      }

      OppPanel.UpdateSelectedObjects(docSerial, selectedObjects);
    }
  }
}

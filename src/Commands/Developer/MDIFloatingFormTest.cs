using System.Collections.Generic;
using Eto.Forms;
using Rhino;

namespace Rhino.UI.Internal.TabPanels.Controls
{
  /// <summary>
  /// A floating form kept per document: TestMdiClient shows the active document's one, making it
  /// once and showing it again on later runs.
  /// </summary>
  public class MDIFloatingFormTest : Form
  {
    static readonly Dictionary<uint, MDIFloatingFormTest> g_forms = new Dictionary<uint, MDIFloatingFormTest>();

    MDIFloatingFormTest(RhinoDoc doc)
    {
      Title = $"MDI client test - {doc.Name ?? "Untitled"}";
      Content = new Label { Text = $"Document {doc.RuntimeSerialNumber}" };
      Closed += (s, e) => g_forms.Remove(doc.RuntimeSerialNumber);
    }

    public static void ShowForDocument(RhinoDoc doc)
    {
      if (doc == null)
        return;
      if (!g_forms.TryGetValue(doc.RuntimeSerialNumber, out var form))
        g_forms[doc.RuntimeSerialNumber] = form = new MDIFloatingFormTest(doc);
      form.Owner = RhinoEtoApp.MainWindow;
      form.Show();
      RhinoApp.WriteLine(form.Title);
    }
  }
}

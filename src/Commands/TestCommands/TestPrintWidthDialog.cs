/*
 * Exercises two print-width dialogs in turn. It first calls the helper with fixed text and a width
 * of 5.0, then shows the dialog class directly with null text and -5.0.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.UI.Forms;

namespace Commands.Commands.TestCommands
{
  [System.Runtime.InteropServices.Guid("E2A80F5E-5E36-43D9-985A-F1A61FC8B134")]
  [CommandStyle(Style.Hidden)]
  public class TestPrintWidthDialog : Command
  {
    public TestPrintWidthDialog()
    {
      Instance = this;
    }

    public static TestPrintWidthDialog Instance { get; private set; }
    public override string EnglishName => "TestPrintWidthDialog";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var rc = Dialogs.ShowPrintWidths("Test", "Me", 5.0);
      // Writes the helper's return value whether or not the user accepted.
      RhinoApp.WriteLine(rc.ToString());


      var dlg = new PrintWidthDialog(null, null, -5.0);
      if (dlg.ShowModal(RhinoEtoApp.MainWindow))
      {
        // The selected width is reported only when the modal dialog returns true.
        RhinoApp.WriteLine(dlg.SelectedWidth.ToString());
      }


      return Result.Success;
    }
  }
}

/*
 * A hidden command that builds a PrintDialogUi from the active document's runtime serial number
 * and this command's settings, then returns success.
 */
using Commands.UI;
using Rhino;
using Rhino.Commands;
using Rhino.UI.Forms;

namespace Commands.Commands.TestCommands
{
  [CommandStyle(Style.Hidden)]
  public class TestPrintDialog : Command
  {
    private static TestPrintDialog _instance;
    
    public TestPrintDialog()
    {
      _instance = this;
    }

    public static TestPrintDialog Instance => _instance;

    public override string EnglishName => "TestPrintDialog";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var dialog = new PrintDialogUi(doc.RuntimeSerialNumber, Settings);

      return Result.Success;
    }

  }

}

using System;

using Rhino;
using Rhino.Commands;

using Rhino.UI.Forms;
using Rhino.UI;

namespace Commands.Commands.TestCommands
{
  [System.Runtime.InteropServices.Guid("104E8E34-F796-4789-8A04-D85E56C8338F")]
  [CommandStyle(Style.Hidden)]
  public class TestPDFExport : Command
  {
    /// <summary>
    /// Each construction stores the new command as the static Instance.
    /// </summary>
    public TestPDFExport()
    {
      _instance = this;
    }

    private static TestPDFExport _instance;
    public static TestPDFExport Instance => _instance;

    public override string EnglishName => "TestPDFExport";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Passes the command's own persistent Settings so the export dialog can read and store its
      // options there.
      PrintDialogUi.EtoExportPdf(doc.RuntimeSerialNumber, this.Settings);
      return Result.Success;
    }

  }
}

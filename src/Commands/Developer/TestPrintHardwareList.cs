/*
 * Hidden command that shows the host's printer names in a list box, or writes a message when there
 * are none; both paths return Success.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestPrintHardwareList : Command
  {
    public override string EnglishName
    {
      get { return "TestPrintHardwareList"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var printerName = HostUtils.GetPrinterNames();
      if (printerName.Any() == false)
      {
        RhinoApp.WriteLine("No printer hardware was found");
        return Result.Success;
      }

      Dialogs.ShowListBox("Printers", "Available Printers", printerName);
      
      return Result.Success;
    }
  }
}

/*
 * Opens the new-layout dialog modally over the Rhino main window and returns success. The dialog's
 * view model is given the document's current page-view count.
 */
using Rhino;
using Rhino.Commands;
using Eto.Forms;
using Eto.Drawing;
using Rhino.UI;
using Commands.UI;
using Commands.ViewModels;
using System;
using Rhino.UI.Forms;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.TestCommands
{
  [System.Runtime.InteropServices.Guid("AE5A96DA-9B74-4CAB-BB0B-52D0D3E2BC8A")]
  [CommandStyle(Style.Hidden)]
  public class TestLayout : Command
  {
    public override string EnglishName => "TestLayout";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var dialog = new NewLayoutDialog(false)
      {
        DataContext = new NewLayoutViewModel(doc.Views.GetPageViews().Length)
      };
      dialog.ShowModal(RhinoEtoApp.MainWindow);

      return Result.Success;
    }
  }
}

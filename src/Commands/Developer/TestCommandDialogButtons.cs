/*
 * Shows a modal command dialog that holds a vertical radio list of the CommandDialog.ShowButtons
 * values, starting at the default. Picking a value assigns it to the dialog's Buttons right away,
 * so each button set can be seen live in the open dialog.
 */
using Eto.Drawing;
using System.Windows.Forms;
using System;
using Dialog = Rhino.UI.Dialog;
using static Rhino.UI.RhinoEtoApp;
using Rhino.Commands;
using Rhino.UI.Forms;
using Eto.Forms;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.Developer
{
  [CommandStyle(Rhino.Commands.Style.Hidden)]
  public class TestCommandDialogButtons : Command
  {
    public override string EnglishName => nameof(TestCommandDialogButtons);

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      var radio_list = new Eto.Forms.EnumRadioButtonList<CommandDialog.ShowButtons>
      {
        Orientation = Eto.Forms.Orientation.Vertical,
        SelectedValue = CommandDialog.DefaultShowButtons
      };

      var dialog = new CommandDialog
      {
        Title = "TestEtoTabIndex",
        Content = new TableLayout
        {
          Padding = 10,
          Spacing = new Eto.Drawing.Size(5, 5),
          Rows = { radio_list }
        }
      };

      // The handler is attached after the dialog is created because it captures the dialog
      // variable.
      radio_list.SelectedValueChanged += (object sender, EventArgs args) =>
      {
        dialog.Buttons = radio_list.SelectedValue;
      };

      return dialog.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
    }
  }
}

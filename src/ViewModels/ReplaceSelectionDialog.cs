using Eto.Forms;
using Rhino.UI;

namespace Commands.ViewModels
{
  /// <summary>
  /// Asks what to do when a named selection is saved under a name that already exists: replace its
  /// objects, append to them, or cancel. Closing the dialog cancels.
  /// </summary>
  public class ReplaceSelectionDialog : Dialog<NsDialogResult>
  {
    public ReplaceSelectionDialog(string selectionName)
    {
      Title = Localization.LocalizeString("Named Selections", 1943);
      Resizable = false;
      Result = NsDialogResult.Cancel;

      var replace_button = new Button { Text = Localization.LocalizeString("Replace", 2104) };
      replace_button.Click += (sender, e) => Close(NsDialogResult.Replace);
      var append_button = new Button { Text = Localization.LocalizeString("Append", 2105) };
      append_button.Click += (sender, e) => Close(NsDialogResult.Append);
      var cancel_button = new Button { Text = Localization.LocalizeString("Cancel", 2106) };
      cancel_button.Click += (sender, e) => Close(NsDialogResult.Cancel);

      DefaultButton = replace_button;
      AbortButton = cancel_button;

      var message = string.Format(Localization.LocalizeString("A named selection called \"{0}\" already exists.", 2107), selectionName);
      Content = new TableLayout
      {
        Padding = 8,
        Spacing = new Eto.Drawing.Size(8, 8),
        Rows =
        {
          new Label { Text = message },
          new TableLayout(new TableRow(null, replace_button, append_button, cancel_button)) { Spacing = new Eto.Drawing.Size(4, 4) }
        }
      };
    }
  }
}

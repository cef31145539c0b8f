/*
 * Lays out a panel bound to a text field view model. A function list is two-way bound to
 * SelectedIndex, and a grid shows the chosen function's arguments with editable values. A
 * read-only box shows the formula, which updates as the model raises change notices. CreateDialog
 * wraps a new panel in a resizable command dialog.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using Rhino.UI.Forms;

namespace Commands.Commands
{
  /// <summary>
  /// The text field dialog's content: the functions, the arguments of the chosen one and the
  /// formula they make.
  /// </summary>
  class TextFieldPanel : Panel
  {
    public TextFieldPanel(TextFieldViewModel viewModel)
    {
      DataContext = viewModel;
      // DataStore takes the names once; FunctionNames builds a new list on each read.
      var functions = new ListBox { DataStore = viewModel.FunctionNames, Size = new Size(180, 220) };
      functions.SelectedIndexBinding.BindDataContext((TextFieldViewModel m) => m.SelectedIndex);

      // The grid shows the model's own Arguments collection, so the rows refresh when a new
      // selection refills it.
      var arguments = new GridView { DataStore = viewModel.Arguments, Size = new Size(260, 120) };
      arguments.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Argument", 1), DataCell = new TextBoxCell(nameof(TextFieldViewModel.Argument.Name)) });
      // Only values are editable; an edit reaches the Argument, whose change notice makes the
      // model raise FormatString.
      arguments.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Value", 2), DataCell = new TextBoxCell(nameof(TextFieldViewModel.Argument.Value)), Editable = true });

      var formula = new TextBox { ReadOnly = true };
      // One-way, since the formula is computed from the arguments and never typed.
      formula.TextBinding.BindDataContext((TextFieldViewModel m) => m.FormatString, DualBindingMode.OneWay);

      Content = new TableLayout
      {
        Spacing = new Size(4, 4),
        Rows =
        {
          new TableRow(functions, new TableLayout { Rows = { arguments, null } }) { ScaleHeight = true },
          new TableRow(new Label { Text = Localization.LocalizeString("Formula", 3) }, formula)
        }
      };
    }

    /// <summary>
    /// Null if DataContext has been set to anything other than a TextFieldViewModel.
    /// </summary>
    public TextFieldViewModel ViewModel => DataContext as TextFieldViewModel;

    /// <summary>
    /// A dialog around a new panel; without a location it takes the dialog's default placement.
    /// </summary>
    public static CommandDialog CreateDialog(TextFieldViewModel viewModel, Point? location = null)
    {
      var dialog = new CommandDialog
      {
        Title = Localization.LocalizeString("Text Field", 4),
        Resizable = true,
        Content = new TextFieldPanel(viewModel)
      };
      // Without a location the dialog keeps its default placement.
      if (location.HasValue)
        dialog.Location = location.Value;
      return dialog;
    }
  }
}

/*
 * Lays out the named selections panel: a row of Save, Select and Delete buttons above a tree that
 * takes the remaining height. The view model given to the constructor is both the DataContext and
 * the tree's source, and each button click forwards to a method on it.
 */
using Eto.Forms;
using Commands.UI.Controls.NamedSelections;
using Commands.ViewModels;
using Rhino.Commands;
using Rhino.UI;

namespace Commands.UI.Views
{
  /// <summary>
  /// The named selections panel's content: save, select and delete buttons over the tree.
  /// </summary>
  public class NamedSelectionsView : Panel
  {
    public NamedSelectionsView(NamedSelectionsViewModel viewModel)
    {
      DataContext = viewModel;
      Tree = new NsTreeGridView(viewModel);

      var save_button = new Button { Text = Localization.LocalizeString("Save", 2112) };
      save_button.Click += (sender, e) => viewModel.CreateNamedSectionButtonClick(null, RunMode.Interactive, false, this);
      var select_button = new Button { Text = Localization.LocalizeString("Select", 2113) };
      select_button.Click += (sender, e) => viewModel.SelectNamedSelectionButtonClick();
      var delete_button = new Button { Text = Localization.LocalizeString("Delete", 2114) };
      delete_button.Click += (sender, e) => viewModel.DeleteNamedSelectionButtonClick();

      Content = new TableLayout
      {
        Spacing = new Eto.Drawing.Size(4, 4),
        Rows =
        {
          new TableLayout(new TableRow(save_button, select_button, delete_button, null)) { Spacing = new Eto.Drawing.Size(4, 4) },
          new TableRow(Tree) { ScaleHeight = true }
        }
      };
    }

    /// <summary>
    /// Exposed so that callers can reach the tree built from the view model.
    /// </summary>
    public NsTreeGridView Tree { get; }
  }
}

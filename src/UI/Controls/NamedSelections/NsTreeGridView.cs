using Eto.Forms;
using Commands.ViewModels;
using Rhino.UI;

namespace Commands.UI.Controls.NamedSelections
{
  /// <summary>
  /// The named selections tree: one row per named selection, its object types as children.
  /// Keeps its rows and selection in step with the view model.
  /// </summary>
  public class NsTreeGridView : TreeGridView
  {
    readonly NamedSelectionsViewModel m_view_model;

    public NsTreeGridView(NamedSelectionsViewModel viewModel)
    {
      m_view_model = viewModel;
      AllowMultipleSelection = true;
      ShowHeader = true;
      Columns.Add(new GridColumn
      {
        HeaderText = Localization.LocalizeString("Name", 2110),
        DataCell = new ImageTextCell
        {
          ImageBinding = Binding.Property((NsGridItem i) => i.Bitmap),
          TextBinding = Binding.Property((NsGridItem i) => i.Name)
        },
        AutoSize = true
      });
      Columns.Add(new GridColumn
      {
        HeaderText = Localization.LocalizeString("Count", 2111),
        DataCell = new TextBoxCell { Binding = Binding.Property((NsGridItem i) => i.Count) }
      });

      DataStore = viewModel.TreeGridCollection;
      viewModel.PropertyChanged += (sender, e) =>
      {
        if (e.PropertyName == nameof(NamedSelectionsViewModel.TreeGridCollection))
          DataStore = m_view_model.TreeGridCollection;
      };

      // Picking rows selects their objects in the document.
      SelectedItemsChanged += (sender, e) =>
      {
        m_view_model.SelectedItem = SelectedItem;
        m_view_model.SelectedItems = SelectedItems;
        m_view_model.SelectedRows = SelectedRows;
      };
    }
  }
}

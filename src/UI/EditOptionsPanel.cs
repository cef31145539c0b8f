/*
 * Lays out the Advanced options page. Every control binds to the panel's DataContext, which is
 * expected to be an EditOptionsViewModel. Setting that DataContext triggers the view model's
 * OnLoad. Visibility arrives as a string, and only "Visible" shows the search box or the progress
 * row. Double clicking a row and clicking Edit both go through Execute, which does nothing without
 * a command or an item, or when CanExecute refuses.
 */
using System;
using System.Windows.Input;
using Commands.ViewModels;
using Eto.Forms;
using Rhino.UI;

namespace Commands.UI
{
  /// <summary>
  /// The Advanced options page: a filter box, a modified-only switch and the settings list. Double
  /// clicking a row, or the Edit button, edits the selected setting.
  /// </summary>
  class EditOptionsPanel : Panel
  {
    readonly GridView m_grid;

    public EditOptionsPanel()
    {
      var filter = new SearchBox { PlaceholderText = Localization.LocalizeString("Search", 65) };
      filter.TextBinding.BindDataContext((EditOptionsViewModel m) => m.FilterString);
      // Any SearchVisibility other than exactly "Visible" hides the box. The binding is one-way,
      // so hiding it never writes back.
      filter.BindDataContext(c => c.Visible, Binding.Property((EditOptionsViewModel m) => m.SearchVisibility).Convert(v => v == "Visible"), DualBindingMode.OneWay);

      var modified = new CheckBox { Text = Localization.LocalizeString("Show modified items only", 66) };
      // Checked is a nullable bool. An indeterminate (null) state is read as false before it
      // reaches DisplayModifiedItemsOnly.
      modified.CheckedBinding.Convert(c => c ?? false, v => v).BindDataContext((EditOptionsViewModel m) => m.DisplayModifiedItemsOnly);

      m_grid = new GridView { AllowMultipleSelection = false };
      // Cells bind by property name, and nameof keeps the names in step with SettingValue.
      m_grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Name", 67), DataCell = new TextBoxCell(nameof(EditOptionsViewModel.SettingValue.KeyFullPath)) });
      m_grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Value", 68), DataCell = new TextBoxCell(nameof(EditOptionsViewModel.SettingValue.Value)) });
      m_grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Default", 69), DataCell = new TextBoxCell(nameof(EditOptionsViewModel.SettingValue.DefaultValue)) });
      m_grid.BindDataContext(c => c.DataStore, (EditOptionsViewModel m) => m.SettingsFilterCollection);
      // e.Item is the double-clicked row. ViewModel is null until a matching DataContext is set,
      // and the null command is then ignored.
      m_grid.CellDoubleClick += (s, e) => Execute(ViewModel?.EditSettingCommand, e.Item);

      var edit = new Button { Text = Localization.LocalizeString("Edit...", 70) };
      // SelectedItem is null when no row is selected, so clicking Edit then does nothing.
      edit.Click += (s, e) => Execute(ViewModel?.EditButtonCommand, m_grid.SelectedItem);

      var progress = new ProgressBar();
      progress.BindDataContext(c => c.MaxValue, (EditOptionsViewModel m) => m.ProgressMaximum);
      progress.BindDataContext(c => c.Value, (EditOptionsViewModel m) => m.ProgressValue);
      var progress_text = new Label();
      progress_text.TextBinding.BindDataContext((EditOptionsViewModel m) => m.ProgressText);
      var progress_row = new StackLayout { Items = { progress_text, progress } };
      progress_row.BindDataContext(c => c.Visible, Binding.Property((EditOptionsViewModel m) => m.ProgressVisibility).Convert(v => v == "Visible"), DualBindingMode.OneWay);

      // ScaleHeight gives the grid all spare height. The null cell pushes the Edit button to the
      // right.
      Content = new TableLayout
      {
        Spacing = new Eto.Drawing.Size(4, 4),
        Rows = { filter, modified, progress_row, new TableRow(m_grid) { ScaleHeight = true }, new TableLayout(new TableRow(null, edit)) }
      };
    }

    /// <summary>
    /// Null when DataContext is unset or is of another type.
    /// </summary>
    EditOptionsViewModel ViewModel => DataContext as EditOptionsViewModel;

    static void Execute(ICommand command, object item)
    {
      if (command != null && item != null && command.CanExecute(item))
        command.Execute(item);
    }

    /// <summary>The settings are read when the page gets its view model.</summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);
      // Runs on every DataContext change, not only the first.
      ViewModel?.OnLoad();
    }
  }
}

/*
 * Modal checklist dialog that lets the user choose a subset of annotation styles. Choose wraps the
 * styles in a ChooseStylesViewModel, which holds one row view model per style, sorted by name,
 * with each row checked at first. The grid binds an editable checkbox column to each row's Include
 * and a read-only text column to its Name. After the modal closes with Success, the styles of the
 * checked rows are copied into the out list.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.UI.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Commands.UI.AnnotationStyles
{
  internal class ChooseStyles : CommandDialog
  {
    /// <summary>
    /// Returns false when the dialog is not closed with Success or when every row was unchecked.
    /// stylesToImport is non-null in every case and is empty on cancel.
    /// </summary>
    public static bool Choose(Control parent, string caption, string label, IEnumerable<DimensionStyle> styles, out List<DimensionStyle> stylesToImport)
    {
      using (ChooseStyles chooser = new ChooseStyles(styles, caption, label))
      {
        // Assigned before ShowModal so the out parameter is set even on the early return.
        stylesToImport = new List<DimensionStyle>();
        chooser.ShowModal(parent);
        if (chooser.Result != Result.Success)
          return false;
        stylesToImport.AddRange(chooser.GetIncludeList());
        return stylesToImport.Count > 0;
      }
    }

    private ChooseStyles(IEnumerable<DimensionStyle> styles, string caption, string labelText)
    {
      // Must be set before CreateStyleGrid runs, because the grid reads ViewModel.Styles as its
      // data store.
      DataContext = new ChooseStylesViewModel(styles);
      ShowHelpButton = false;
      MinimumSize = new Eto.Drawing.Size(250, 300);
      Title = caption;

      var label = new Label { Text = labelText };
      var grid = CreateStyleGrid();
      var layout = new TableLayout { Spacing = StandardLayout.Spacing, Padding = StandardLayout.Padding };
      layout.Rows.Add(label);
      // ScaleHeight lets the grid row take any extra height when the dialog grows, while the label
      // keeps its natural height.
      layout.Rows.Add(new TableRow(grid) { ScaleHeight = true });
      Content = layout;
    }

    public ChooseStylesViewModel ViewModel => DataContext as ChooseStylesViewModel;


    private GridView CreateStyleGrid()
    {
      var grid = new GridView
      {
        DataStore = ViewModel.Styles,
        ShowHeader = false,
        AllowMultipleSelection = false
      };

      // Editable, and bound through Property, so a click on a checkbox writes straight back to
      // that row's Include.
      grid.Columns.Add(new GridColumn
      {
        HeaderText = Localization.LocalizeString("Include", 1102),
        DataCell = new CheckBoxCell { Binding = Binding.Property<ChooseStylesStyleViewModel, bool?>(m => m.Include) },
        AutoSize = true,
        Resizable = false,
        Editable = true,
      });

      // Delegate binding is read-only, which matches Editable = false for the name column.
      grid.Columns.Add(new GridColumn
      {
        DataCell = new TextBoxCell
        {
          Binding = Binding.Delegate<ChooseStylesStyleViewModel, string>(m => m.Name)
        },
        HeaderText = Localization.LocalizeString("Annotation Styles", 1103),
        Resizable = false,
        AutoSize = true,
        Sortable = false,
        Editable = false,
      });

      // One-way bind instead of regular dual-way
      grid.BindDataContext(c => c.SelectedItems, (ChooseStylesViewModel m) => m.Styles, DualBindingMode.OneWay);
      return grid;
    }

    private DimensionStyle[] GetIncludeList()
    {
      // Falls back to an empty array when DataContext is not a ChooseStylesViewModel.
      return ViewModel?.GetIncludeList() ?? new DimensionStyle[] { };
    }
  }

  class ChooseStylesStyleViewModel : ViewModel
  {
    public ChooseStylesStyleViewModel(DimensionStyle style)
    {
      Style = style;
    }

    public string Name => Style.Name;

    /// <summary>
    /// Starts as true so every style is checked when the dialog opens. The type is bool? because
    /// the CheckBoxCell binding is typed bool?.
    /// </summary>
    bool? m_include = true;

    public bool? Include
    {
      get => m_include;
      set => SetProperty(value, ref m_include, nameof(Include));
    }

    public DimensionStyle Style { get; }
  }

  class ChooseStylesViewModel : ViewModel
  {
    public ObservableCollection<ChooseStylesStyleViewModel> Styles { get; } = new DataStoreCollection<ChooseStylesStyleViewModel>();

    public ChooseStylesViewModel(IEnumerable<DimensionStyle> styles)
    {
      // Sorting by name means the grid lists styles alphabetically whatever order the caller
      // passed.
      foreach (var dimStyle in styles.OrderBy(item => item.Name))
        Styles.Add(new ChooseStylesStyleViewModel(dimStyle));
    }

    /// <summary>
    /// A null Include counts as excluded through GetValueOrDefault. The result keeps the sorted
    /// order of the rows.
    /// </summary>
    public DimensionStyle[] GetIncludeList() => Styles.Where(style => style.Include.GetValueOrDefault()).Select(style => style.Style).ToArray();
  }
}

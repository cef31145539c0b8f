/*
 * Builds the Annotation Styles main pages. On Windows the page is a navigation panel, and
 * WindowsStylePanel hosts one StylePanel whose data context is a single StyleViewModel. On the
 * Mac, one page shows the list and its buttons beside a StylePanel that follows the selection. The
 * list, the buttons and the Mac page all reach the StylesViewModel through their data context and
 * pass selection and actions to it.
 */
using System;
using System.Linq;
using Eto.Forms;
using Rhino.UI;

namespace Commands.UI.AnnotationStyles
{
  /// <summary>The styles list: the current mark and the name of each style.</summary>
  class StylesGridView : GridView
  {
    public StylesGridView()
    {
      AllowMultipleSelection = true;
      // Shows which style is current, as a read-only mark.
      Columns.Add(new GridColumn
      {
        HeaderText = Localization.LocalizeString("Current", 1148),
        DataCell = new CheckBoxCell { Binding = Binding.Property<StyleViewModel, bool?>(m => m.IsCurrentStyle) },
        Editable = false
      });
      Columns.Add(new GridColumn
      {
        HeaderText = Localization.LocalizeString("Name", 1094),
        DataCell = new TextBoxCell { Binding = Binding.Property<StyleViewModel, string>(m => m.Name) },
        Editable = true,
        Expand = true
      });
      // The rows follow the data context: a new StylesViewModel brings in its style list, and any
      // other context leaves the grid with no rows.
      DataContextChanged += (sender, args) => DataStore = ViewModel?.AnnotationStyles;
      SelectionChanged += (sender, args) =>
      {
        // The grid's selection is pushed into the view model, where the buttons and the Mac editor
        // act on it.
        if (ViewModel != null)
          ViewModel.SelectedObjects = SelectedItems.ToArray();
      };
      CellDoubleClick += (sender, args) => ViewModel?.EditSelected();
    }

    StylesViewModel ViewModel => DataContext as StylesViewModel;
  }

  /// <summary>The buttons beside the styles list; each acts on the selected styles.</summary>
  class StylesButtonColumn : StackLayout
  {
    public StylesButtonColumn()
    {
      Spacing = StandardLayout.Spacing.Height;
      Items.Add(NewButton(Localization.LocalizeString("New...", 1149), vm => vm.NewStyle(this)));
      Items.Add(NewButton(Localization.LocalizeString("Match...", 1150), vm => vm.MatchStyles(this)));
      Items.Add(NewButton(Localization.LocalizeString("Delete", 1151), vm => vm.DeleteSelected(this)));
      Items.Add(NewButton(Localization.LocalizeString("Set Current", 1152), vm => vm.SetCurrentSelected()));
      Items.Add(NewButton(Localization.LocalizeString("Edit", 1153), vm => vm.EditSelected()));
    }

    Button NewButton(string text, Action<StylesViewModel> action)
    {
      var button = new Button { Text = text };
      // The view model is looked up at click time from the data context, so a click does nothing
      // until a StylesViewModel is set.
      button.Click += (sender, args) => { if (DataContext is StylesViewModel vm) action(vm); };
      return button;
    }
  }

  /// <summary>The Annotation Styles page on Windows: the styles list and its buttons; each style has its own page.</summary>
  class WindowsMainPanel : StyleBasePanel
  {
    public WindowsMainPanel(StylesViewModel viewModel) : base(false)
    {
      DataContext = viewModel;
      Navigation = new NavigaionPanel();
      Content = Navigation;
    }

    public NavigaionPanel Navigation { get; }
  }

  /// <summary>The shared editor that the style pages on Windows show in turn.</summary>
  class WindowsStylePanel : StyleBasePanel
  {
    public WindowsStylePanel(StylesOptionsDialogPage page, StylesViewModel stylesViewModel, StyleViewModel styleViewModel) : base(false)
    {
      Page = page;
      StylePanel = new StylePanel(stylesViewModel.Document);
      // The StylePanel shown as content inherits this data context, so it edits the given style.
      DataContext = styleViewModel;
      Content = StylePanel;
    }

    public StylesOptionsDialogPage Page { get; }
    public StylePanel StylePanel { get; }
  }

  /// <summary>The Annotation Styles page on the Mac: the list and buttons beside the editor of the selected style.</summary>
  class MacMainPanel : StyleBasePanel
  {
    public MacMainPanel(StylesViewModel viewModel) : base(false)
    {
      DataContext = viewModel;
      var list = StylesListBox.NewListBox(viewModel);
      // Given its own data context, the current style, in place of the inherited StylesViewModel.
      AtiveStylePanel = new StylePanel(viewModel.Document) { DataContext = viewModel.Current };
      viewModel.PropertyChanged += (sender, args) =>
      {
        // Only changes to the selection or the current style matter here; other notifications are
        // ignored.
        if (args.PropertyName != nameof(StylesViewModel.SelectedObjects) && args.PropertyName != nameof(StylesViewModel.Current))
          return;
        // The editor shows the first selected style, or the current one when nothing is selected;
        // assigning the style it already shows is skipped.
        var style = viewModel.SelectedStyles.FirstOrDefault() ?? viewModel.Current;
        if (style != null && AtiveStylePanel.DataContext != style)
          AtiveStylePanel.DataContext = style;
      };
      Content = new TableLayout
      {
        Padding = StandardLayout.Padding,
        Spacing = StandardLayout.Spacing,
        Rows =
        {
          new TableRow(
            new TableLayout { Spacing = StandardLayout.Spacing, Rows = { new TableRow(list) { ScaleHeight = true }, new StylesButtonColumn() } },
            new TableCell(AtiveStylePanel, true)) { ScaleHeight = true }
        }
      };
    }

    public StylePanel AtiveStylePanel { get; }
  }
}

/*
 * Dialog that creates a new annotation style, or matches styles, by copying settings from an
 * existing document style or a built-in style. NewStyleDialog hosts a NewStyleDialogPanel bound to
 * a NewStylesViewModel. That view model lists the candidate sources as NewStyleViewModel items and
 * proposes a free name whenever the selected source changes. In new-style mode the name box is
 * shown and checked on close; in match mode it is hidden and the styles being matched are left out
 * of the list. GetNewStyle returns a duplicate of the chosen source under the entered name, and
 * disposing the dialog disposes every listed item.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.UI.Forms;

namespace Commands.UI.AnnotationStyles
{
  class NewStyleDialog : CommandDialog
  {
    /// <summary>
    /// Returns null on cancel, when nothing is selected, or when any exception is thrown. A null
    /// matchStyles means new-style mode.
    /// </summary>
    public static DimensionStyle GetNewStyle(StylesViewModel styles, Control parent, IEnumerable<StyleViewModel> matchStyles)
    {
      
      try
      {
        using (var dialog = new NewStyleDialog(styles, matchStyles))
        {
          if (dialog.ShowModal(parent) != Result.Success)
            return null;
          var newStyle = dialog.NewStyle;
          if (null == newStyle)
            return null;
          // The duplicate is made inside the using block, before Dispose releases the built-in
          // style copies that may be the source. It gets the view model's Name and a fresh Guid.
          return newStyle.Style.Duplicate(dialog.StylesViewModel.Name, Guid.NewGuid(), Guid.Empty);
        }
      }
      catch (Exception ex)
      {
        for (Exception e = ex; e != null; e = e.InnerException)
        {
        }
      }

      return null;
    }

    // private constructor so DialogPanel Tag object can be set before dialog is shown
    NewStyleDialog(StylesViewModel styles, IEnumerable<StyleViewModel> matchStyles)
    {
      Resizable = true;
      DataContext = new NewStylesViewModel(styles, matchStyles);
      // Match mode depends only on matchStyles being non-null.
      bool inMatchMode = matchStyles != null;
      InitializeComponents(inMatchMode);
      HelpButtonClick += (sender, args) => RhinoHelp.Show("documentproperties/annotation.htm");
      var viewModelDimStyle = matchStyles?.First();
      // if we're not in match mode, than validate the input on close
      if (null == viewModelDimStyle)
      {
        // Checks only closes that carry Success. Setting args.Cancel keeps the dialog open so the
        // name can be fixed. The name is trimmed first, then rejected if it is blank or already
        // used by a document style.
        Closing += (sender, args) =>
        {
          if (Result != Result.Success)
            return;
          var newname = StylesViewModel.Name?.Trim();
          if (string.IsNullOrWhiteSpace(newname))
          {
            ErrorMessage(Localization.LocalizeString("Annotation style name can not be blank.", 1088));
            args.Cancel = true;
            return;
          }
          if (StylesViewModel.StylesViewModel.ContainsStyleNamed(newname))
          {
            ErrorMessage(Localization.LocalizeString("Annotation style name is already in use.", 1089));
            args.Cancel = true;
            return;
          }
        };
      }
    }

    /// <summary>
    /// Calls base first, then disposes each listed item and clears the list. Only built-in entries
    /// own a DimensionStyle to release.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      // ensure that any copies of the current styles are cleaned up when the dialog closes
      foreach (var item in StylesViewModel.Styles)
      {
        item.Dispose();
      }
      StylesViewModel.Styles.Clear();
    }

    /// <summary>
    /// The style currently selected to copy settings from. As long as the Result == Result.Success, callers can get the new style
    /// </summary>
    public NewStyleViewModel NewStyle =>  StylesViewModel?.CurrentStyle;

    private void ErrorMessage(string message)
    {
      Dialogs.ShowMessage(this, message, Localization.LocalizeString("New Annotation Style Error", this, 1090), ShowMessageButton.OK, ShowMessageIcon.Warning,
        ShowMessageDefaultButton.Button1, ShowMessageOptions.None, ShowMessageMode.TaskModal);
    }

    NewStylesViewModel StylesViewModel => DataContext as NewStylesViewModel;

    void InitializeComponents(bool inMatchMode)
    {
      MinimumSize = new Eto.Drawing.Size(300, 350);
      Title = inMatchMode
        ? Localization.LocalizeString("Match Annotation Style", 1091)
        : Localization.LocalizeString("New Annotation Style", 1092);

      // DefaultButton is checked for null before its text is changed to "Match".
      if (inMatchMode && null != DefaultButton)
        DefaultButton.Text = Localization.LocalizeString("Match", 1093);

      var panel = new NewStyleDialogPanel(StylesViewModel, inMatchMode);
      Content = panel;
      // A double-click in the source list accepts the dialog at once, which also runs the close
      // check in new-style mode.
      panel.ListBoxCopyFrom.MouseDoubleClick += (sender, args) =>
      {
        Result = Result.Success;
        Close();
      };
    }

    void OnListBoxCopyFromMouseDoubleClick(object sender, MouseEventArgs args)
    {
      Result = Result.Success;
      Close();
    }
  }

  class NewStyleDialogPanel : Panel
  {
    Label m_label_name;
    TextBox m_text_box_name;
    Label m_lable_copy_from;

    public NewStyleDialogPanel(NewStylesViewModel viewModel, bool inMatchMode)
    {
      DataContext = viewModel;
      InitializeComponents(inMatchMode);
    }


    public NewStylesViewModel ViewModel => DataContext as NewStylesViewModel;


    private void InitializeComponents(bool inMatchMode)
    {
      m_label_name = new Label { Text = Localization.LocalizeString(@"Name", 1094), Visible = !inMatchMode };
      m_text_box_name = new TextBox { Visible = !inMatchMode };
      m_text_box_name.TextBinding.BindDataContext((NewStylesViewModel m) => m.Name);
      // Cancels any edit whose new text contains " : ", so the separator never reaches the view
      // model from typing.
      m_text_box_name.TextChanging += (sender, e) => e.Cancel = (e.NewText != null) && e.NewText.Contains(" : ");

      m_lable_copy_from = new Label {Text = Localization.LocalizeString(@"Copy settings from", 1095)};

      ListBoxCopyFrom = new ListBox
      {
        DataStore = ViewModel.Styles,
        ItemTextBinding = Binding.Delegate((NewStyleViewModel m) => m.Name),
      };
      // Choosing an item sets CurrentStyle, which in turn replaces Name with a newly generated
      // one.
      ListBoxCopyFrom.SelectedValueBinding.BindDataContext((NewStylesViewModel m) => m.CurrentStyle);

      Content = new TableLayout
      {
        Padding = StandardLayout.Padding,
        Spacing = StandardLayout.Spacing,
        Rows =
        {
          m_label_name,
          m_text_box_name,
          m_lable_copy_from,
          new TableRow(ListBoxCopyFrom) { ScaleHeight = true }
        }
      };
    }
    public ListBox ListBoxCopyFrom { get; private set; }
  }

  class NewStyleViewModel : ViewModel, IDisposable
  {
    DimensionStyle m_dimension_style;

    public NewStyleViewModel(StyleViewModel styleViewModel)
    {
      ViewModel = styleViewModel;
    }

    public NewStyleViewModel(DimensionStyle dimensionStyle)
    {
      m_dimension_style = dimensionStyle;
    }

    /// <summary>
    /// Only the DimensionStyle constructor sets the field, so only built-in entries report true.
    /// </summary>
    public bool IsBuiltInStyle => m_dimension_style != null;

    /// <summary>
    /// Falls back to a localized default when neither a built-in style nor a view model style is
    /// present.
    /// </summary>
    public string UndecoratedName => Style?.Name ?? Localization.LocalizeString("Annotation Style", 1096);

    public string Name
    {
      get
      {
        string prefix = IsBuiltInStyle ? Localization.LocalizeString("(built in) ", 1097) : "";
        // The "(built in) " prefix is for display only. Names for new styles are built from
        // UndecoratedName.
        return prefix + UndecoratedName;
      }
    }

    public StyleViewModel ViewModel { get; }

    /// <summary>
    /// Gets the style whether this NewStyleViewModel represents
    /// a StyleViewModel instance or a builtin annotation style
    /// </summary>
    public DimensionStyle Style => m_dimension_style ?? ViewModel?.DimensionStyleGet;
    
    /// <summary>
    /// Disposes only the built-in style this item owns. An entry backed by a StyleViewModel leaves
    /// that view model's style alone.
    /// </summary>
    public void Dispose()
    {
      m_dimension_style?.Dispose();
      m_dimension_style = null;
    }
  }

  /// <summary>
  /// Provides a base ViewModel for creating new annotations
  /// </summary>
  class NewStylesViewModel : ViewModel
  {
    public ObservableCollection<NewStyleViewModel> Styles { get; } = new ObservableCollection<NewStyleViewModel>();

    NewStyleViewModel m_current_style_view_model;

    /// <param name="matchStyles">If not null, then the dialog is to match existing styles</param>
    public NewStylesViewModel(StylesViewModel styles, IEnumerable<StyleViewModel> matchStyles)
    {
      StylesViewModel = styles;
      // Document styles come first, minus any being matched, then built-ins. So Styles[0] is the
      // first remaining document style, or else the first built-in.
      foreach( var style in StylesViewModel.AnnotationStyles.Where(style => !InMatchList(style, matchStyles)) )
        Styles.Add(new NewStyleViewModel(style));
      foreach (var style in styles.Document.DimStyles.BuiltInStyles)
        Styles.Add(new NewStyleViewModel(style));
      CurrentStyle = Styles[0];
    }

    /// <summary>
    /// A null matchStyles excludes nothing. Otherwise a style is excluded when it is == to any
    /// entry.
    /// </summary>
    private static bool InMatchList(StyleViewModel style, IEnumerable<StyleViewModel> matchStyles) => matchStyles != null && matchStyles.Any(item => item == style);

    /// <summary>
    /// Returns the base name if no document style uses it, else appends a two-digit counter. If
    /// "Default" and "Default 01" are taken, it returns "Default 02". A blank name falls back to
    /// the localized default.
    /// </summary>
    private string NewName(string name)
    {
      if( string.IsNullOrWhiteSpace(name) )
        name = Localization.LocalizeString("Annotation Style", 1098);

      string s = name.Replace(" : ", ":");
      int n = 1;
      while (StylesViewModel.ContainsStyleNamed(s))
      {
        s = name + " " + n.ToString("D2");
        n++;
      }
      return s;
    }

    public NewStyleViewModel CurrentStyle
    {
      get => m_current_style_view_model;
      set
      {
        // A reference-equal value returns early, so reselecting the same item keeps a name the
        // user has typed.
        if (ReferenceEquals(value, m_current_style_view_model))
          return;
        m_current_style_view_model = value;
        RaisePropertyChanged(nameof(CurrentStyle));
        // Built from UndecoratedName so the "(built in) " prefix never becomes part of the new
        // style's name.
        Name = NewName(m_current_style_view_model?.UndecoratedName ?? Localization.LocalizeString("Annotation Style", 1099));
      }
    }

    string m_name;
    public string Name
    {
      // Never returns null, so callers can Trim it without a null check.
      get => m_name ?? string.Empty;
      set
      {
        // Collapses the separator before storing: "A : B" becomes "A:B".
        value = value?.Replace(" : ", ":");
        SetProperty(value, ref m_name, nameof(Name));
      }
    }

    public StylesViewModel StylesViewModel { get; }
  }
}

/*
 * Builds the Eto panels that edit one annotation style, and the dialog pages that host them.
 * StylePanel puts a name-and-scale panel and a live preview above the style's section panels,
 * which show as expanders on Windows and as tabs elsewhere, and it passes its DataContext (a
 * StyleViewModel) on to every section. There is one StyleOptionsDialogPage per style. On Windows,
 * when a page activates, it takes the parent page's single shared style panel, points it at its
 * own view model and puts it in its HostPanel; on deactivation it empties the HostPanel again.
 * Expander states live in a static dictionary keyed by section panel type, so they outlive
 * disposed panels. IsAnnotationStylePageHook is an unmanaged callback that reports whether a page
 * edits a given style id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI.Controls;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;

namespace Commands.UI.AnnotationStyles
{
  class StyleNameAndScalePanel : StyleBasePanel
  {
    TextBox name_text_box;
    public StyleNameAndScalePanel()
      : base(true)
    {
      var name_label = NewEditControlLabel(Localization.LocalizeString("Style name:", this, 1046));

      name_text_box = new TextBox();
      // Besides this binding, the name is also committed explicitly when the box loses focus or
      // Enter is pressed, through UpdateName, which raises DisplaySameNameError first.
      name_text_box.TextBinding.BindDataContext((StyleViewModel m) => m.Name);
      name_text_box.TextChanging += (sender, e) =>
      {
        // Rejects any edit whose new text contains space-colon-space: "A : B" is cancelled, while
        // "A:B" and empty text are allowed.
        e.Cancel = !string.IsNullOrEmpty(e.NewText) && e.NewText.Contains(" : ");
      };

      name_text_box.LostFocus += UpdateName;
      name_text_box.KeyDown += EnterKeyCheck;

      var scale_label = NewEditControlLabel(Localization.LocalizeString("Model space scale:", 969));
      var scale_stepper = NewNumericStepper(4, 0.1, 0.0001);
      scale_stepper.BindDataContext((NumericUpDownWithUnitParsing c) => c.Value, (StyleViewModel m) => m.ModelSpaceScale);

      var adj_height_label = NewEditControlLabel(Localization.LocalizeString("Adjusted text height:", 970));
      var adj_height_field = new Label() { VerticalAlignment = VerticalAlignment.Center };
      // A read-only display of the view model's ScaledTextHeight, refreshed only through the
      // binding.
      adj_height_field.BindDataContext((Label c) => c.Text, (StyleViewModel m) => m.ScaledTextHeight);

      var scale_all_sizes_button = new Button() { Text = Localization.LocalizeString("Scale all sizes", 101) };
      // Does nothing when no StyleViewModel is bound.
      scale_all_sizes_button.Click += (sender, args) => this.StyleViewModel?.ScaleCurrentStyle(this);

      var layout = new TableLayout
      {
        Padding = 0,
        Spacing = StandardLayout.Spacing,
        Rows =
        {
          new TableRow(name_label, name_text_box),
          new TableRow(scale_label, scale_stepper),
          new TableRow(adj_height_label, adj_height_field),
          null,
          new TableRow(scale_all_sizes_button)
        }
      };

      Content = layout;
    }

    private void UpdateName(string name)
    {
      // The error flag is set before Name is assigned, so it is already in effect when the view
      // model handles the new name.
      ViewModel.DisplaySameNameError = true;
      ViewModel.Name = name;
    }
    private void UpdateName(object sender, EventArgs e)
    {
      UpdateName(name_text_box.Text);
    }
    private void EnterKeyCheck(object sender, KeyEventArgs e)
    {
      if (e.Key == Keys.Enter)
        UpdateName(name_text_box.Text);
    }

    StyleViewModel ViewModel => DataContext as StyleViewModel;
  }

  class ScaleLengthsDlg : Panel
  {
    public ScaleLengthsDlg()
    {
      // MinValue keeps the factor strictly positive. The box starts at one decimal place and can
      // show up to five.
      var length_factor_box = new NumericUpDownWithUnitParsing(true) { DecimalPlaces = 1, MaximumDecimalPlaces = 5, Increment = 1.0, MinValue = 0.00001 };
      length_factor_box.BindDataContext((NumericUpDownWithUnitParsing c) => c.Value, (StyleViewModel m) => m.LengthScale);
      var factor_label = new Label() { Text = Localization.LocalizeString("Scale factor: ", 102) };

      var layout = new TableLayout
      {
        Padding = 5,
        Spacing = StandardLayout.Spacing,
        Rows =
        {
          new TableRow(factor_label, length_factor_box, null),
          null // spacer
        }
      };

      Content = layout;
    }
  }

  class NavigaionPanel : Panel
  {
    public NavigaionPanel()
    {
      // Together with the width cap in OnSizeChanged, the panel is held at 300 wide whenever the
      // layout honours both limits.
      MinimumSize = new Size(300, 100);
      StylesGrid = new StylesGridView();

      var button_column = new StylesButtonColumn() { HorizontalContentAlignment = HorizontalAlignment.Stretch };

      var layout = new TableLayout
      {
        Spacing = StandardLayout.Spacing,
        Rows =
        {
          new TableRow(StylesGrid) { ScaleHeight = true },
          button_column
        }
      };

      Content = layout;
    }
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      // The width is clamped after each size change; the base handler runs first, so listeners
      // still see the unclamped change.
      if (Width > 300)
        Width = 300;
    }
    public StylesGridView StylesGrid { get; }
  }

  class PreviewPanel : StyleBasePanel
  {
    readonly ImageView m_preview_image;

    public PreviewPanel()
      : base(false)
    {
      m_preview_image = new ImageView();
      m_preview_image.BindDataContext(c => c.Image, (StyleViewModel m) => m.PreviewBitmap);
      Content = m_preview_image;

      // The preview is resynced when the style changes, when the panel resizes and, on Windows
      // only, once loading completes.
      DataContextChanged += (sender, args) => SyncPreviewSize();
      SizeChanged += (sender, args) => SyncPreviewSize();
      if (HostUtils.RunningOnWindows)
        LoadComplete += (sender, args) => SyncPreviewSize();
    }

    private void SyncPreviewSize()
    {
      try
      {
        // Before the control is loaded, nothing is measured or resized.
        if (!Loaded)
          return;

        // adjust for high dpi.
        var logicalPixelSize = 1.0f;
        // The logical client width is turned into physical pixels: a client width of 400 on a
        // screen with LogicalPixelSize 1.5 gives 600. When no screen is found, the scale stays at
        // 1.0.
        var screen = Screen.FromPoint(PointToScreen(Location));
        if (screen != null)
          logicalPixelSize = screen.LogicalPixelSize;

        var physical_width = (int)(ClientSize.Width * logicalPixelSize);
        // The image view follows the client size before the early returns, so it is resized even
        // when there is no view model.
        if (m_preview_image.Size != ClientSize)
          m_preview_image.Size = ClientSize;

        if (StyleViewModel == null || physical_width < 1)
          return;

        var w = StyleViewModel.PreviewWidth;
        // The bitmap is regenerated only when the physical width differs from the width of the
        // current preview.
        if (w == physical_width)
          return; // avoid infinite loops.

        StyleViewModel.CreatePreviewBitmap(physical_width);
        // When there was no earlier preview (width below 1), the changed event is raised
        // explicitly once the bitmap has been created.
        if (w < 1)
          StyleViewModel.RaisePreviewBitmapChangedEvent();
      }
      catch (Exception ex)
      {
        for (Exception e = ex; e != null; e = e.InnerException)
        {
        }
      }
    }
  }

  class StyleOptionsDialogPage : BaseOptionsDialogPage
  {
    public override bool ShowApplyButton { get { return true; } }

    /// <summary>
    /// Adds nothing to StyleBasePanel; it is a distinct type so that OnActivate can recognise this
    /// page's own panel in EtoPanel and PageControl.
    /// </summary>
    private class HostPanel : StyleBasePanel
    {
      public HostPanel(bool disableIfNotSafeToModify) : base(disableIfNotSafeToModify)
      { }
    }
    internal static void AddStylePage(StylesOptionsDialogPage parentPage, StylesViewModel stylesViewModel, StyleViewModel styleViewModel)
    {
      parentPage.AddChildPage(new StyleOptionsDialogPage(parentPage, stylesViewModel, styleViewModel));
    }

    private StyleOptionsDialogPage(StylesOptionsDialogPage parentPage, StylesViewModel stylesViewModel, StyleViewModel styleViewModel)
      : base(styleViewModel.Name)
    {
      // Setting the parent lets this page reach the shared Windows style panel and the parent's
      // apply.
      ParentPage = parentPage;
      // This ensures that the page control will have its DataContext set to the style view model before any mac or windows page specific
      // controls are created from it and bind to it.
      DataContext = styleViewModel;
      StylesViewModel = stylesViewModel;
      // Bold navigation text marks the document's current style; the handler below keeps it
      // updated when the view model reports a change.
      NavigationTextIsBold = StylesViewModel.Current == styleViewModel;

      styleViewModel.IsCurrentStyleChanged += (sender, args) => NavigationTextIsBold = styleViewModel.IsCurrentStyle;
      // Mirrors the view model's Modified flag onto the page.
      styleViewModel.ModifiedChanged += (sender, args) =>
        { if (sender is StyleViewModel viewModel) { Modified = viewModel.Modified; } };
    }
    public StyleViewModel ViewModel => DataContext as StyleViewModel;

    StylesOptionsDialogPage ParentPage { get; }

    StylesViewModel StylesViewModel { get; }

    protected override Panel NewEtoPanel()
    {
      return new HostPanel(false);
    }
    public sealed override bool OnActivate(bool active)
    {
      // On Windows deactivation, the shared panel is taken out of this page's HostPanel before
      // anything else.
      if (!active && HostUtils.RunningOnWindows)
      {
        if (EtoPanel is HostPanel inactiveHostPanel)
          inactiveHostPanel.Content = null; // remove the stuff we put in when we were active.

        // Windows only
        // This is necessary because if we leave the style panel in the page while it is not active,
        // then we cannot switch styles with the navigation list.
        return true;
      }

      // Windows only
      if (!active || !HostUtils.RunningOnWindows)
        return true; // Layout of tabs on a Mac is done on the fly. No need to set it up here.

      var parent_page = ParentPage;
      // Activation fails when the page has no parent or the parent returns no shared panel.
      if (parent_page == null)
        return false;

      var style_panel = parent_page.GetWindowsStylePanel(this);
      if (style_panel == null)
        return false;

      // The shared panel is rebound to this page's style before being placed in this page's
      // HostPanel, so it shows the style being activated.
      style_panel.DataContext = ViewModel;

      // style_panel is in the parent page's panel. We can now swap it into our panel.
      if (PageControl is HostPanel hostPanel)
        hostPanel.Content = style_panel;

      return true; // active == true
    }

    public override void OnCancel()
    {
      if (HostUtils.RunningOnWindows) // Windows only
      {
        // store the treeview's expanded states so they don't crash by accessing
        // a disposed object.
        var style_panel = ParentPage?.GetWindowsStylePanel(this);
        // Saves the expander states into the static dictionary so the next StylePanel restores
        // them.
        style_panel?.StylePanel?.SaveExpandedStates();
      }
    }
    public sealed override bool OnApply()
    {
      if (HostUtils.RunningOnWindows) // Windows only
      {
        var style_panel = ParentPage?.GetWindowsStylePanel(this);

        // store the treeview's expanded states so they doen't crash by accessing
        // a disposed object.
        style_panel?.StylePanel?.SaveExpandedStates();
      }

      // Apply is delegated to the parent, which forwards it to StylesViewModel.OnApply and reports
      // success; with no parent the result is true. Modified is cleared only on success.
      var result = ParentPage == null || ParentPage.OnApply();
      if (result && ViewModel != null)
       ViewModel.Modified = false;
      return result;
    }

    internal delegate int IsAnnotationStylePageDelegate(IntPtr rhinoPagePointer, Guid runannotationStyleIdtimeId);
    /// <summary>
    /// The static field keeps this delegate instance alive for the lifetime of the type, so
    /// unmanaged code can go on calling it.
    /// </summary>
    internal static IsAnnotationStylePageDelegate g_is_annotation_style_page = new IsAnnotationStylePageDelegate(IsAnnotationStylePageHook);

    [MonoPInvokeCallback(typeof(IsAnnotationStylePageDelegate))]
    static int IsAnnotationStylePageHook(IntPtr rhinoPagePointer, Guid annotationStyleIdtimeId)
    {
      var page = RhinoPageInterop.StackedDialogPageFromUnmanagedPointer(rhinoPagePointer);
      // On macOS it returns 1 whenever the page is the parent styles page, whatever the id, and
      // also selects the matching style. Any other page returns 0.
      if (HostUtils.RunningOnOSX)
      {
        if (!(page is StylesOptionsDialogPage parent_page))
          return 0;

        parent_page.MacPropertiesForStyleId(annotationStyleIdtimeId);
        return 1;
      }

      var page_id = (page as StyleOptionsDialogPage)?.DataContext is StyleViewModel model ? model.Id : System.Guid.Empty;
      // On other hosts it returns 1 only when the page is a style page whose view model Id equals
      // the given id; an empty Guid never matches.
      return page_id != System.Guid.Empty && page_id == annotationStyleIdtimeId ? 1 : 0;
    }
  }

  class StylePanel : StyleBasePanel
  {
    TableLayout m_main_layout;

    /// <summary>
    /// Shared by every StylePanel instance and keyed by section panel type; a type not yet recorded
    /// opens collapsed.
    /// </summary>
    static readonly Dictionary<Type, bool> g_expanded_states = new Dictionary<Type, bool>();

    public StylePanel(RhinoDoc rhino_doc)
      : base(false)
    {
      InitializeComponents(rhino_doc);
    }

    /// <summary>
    /// All of the edit controls are constrained to this width
    /// and left aligned, this keeps things looking nice
    /// </summary>
    public static int EditWidth => 140;

    const int MIN_PREVIEW_HEIGHT = 275;
    void InitializeComponents(RhinoDoc rhino_doc)
    {
      var name_and_scale_panel = new StyleNameAndScalePanel();
      var preview_panel = new PreviewPanel();

      var top_layout = new TableLayout
      {
        Padding = 0,
        Spacing = StandardLayout.Spacing,
        Rows =
        {
          new TableRow(name_and_scale_panel, preview_panel) { ScaleHeight = true },
        }
      };

      // The container height is the scaled minimum preview height, plus the vertical padding, plus
      // 2. For example, PreviewHeightScale 0.5 and vertical padding 10 give (int)137.5 + 10 + 2 =
      // 149.
      var preview_container_height = (int)(MIN_PREVIEW_HEIGHT * StyleViewModel.PreviewHeightScale) + StandardLayout.Padding.Vertical + 2;
      var preview_panel_with_name = new PanelWithBorder
      {
        Padding = StandardLayout.Padding,
        BorderThickness = HostUtils.RunningOnWindows ? 1 : 0,
        Content = top_layout,
        Height = preview_container_height
      };

      var annotation_style_panel = new Scrollable
      {
        Border = HostUtils.RunningOnWindows ? BorderType.Line : BorderType.None,
        Padding = StandardLayout.Padding,
        Content = CreateStylePanels(rhino_doc)
      };

      if (HostUtils.RunningOnWindows)
        Content = new Splitter { Orientation = Orientation.Vertical, Panel1 = preview_panel_with_name, Panel2 = annotation_style_panel, Panel1MinimumSize = 190 };
      else
      {
        var size_set = false;
        // Elsewhere the preview is sized from the name panel's height at the preview aspect ratio.
        // With scale 0.5 and a name panel 100 high, height is max(137.5, 100) = 137.5 and width is
        // 275, giving Size(275, 137). On macOS only the first differing size is applied; other
        // hosts keep resizing.
        name_and_scale_panel.SizeChanged += (sender, args) =>
        {
          if (size_set)
            return;

          var height = Math.Max(MIN_PREVIEW_HEIGHT * StyleViewModel.PreviewHeightScale, name_and_scale_panel.Height);
          var width = height / StyleViewModel.PreviewHeightScale;
          var new_sz = new Size((int)width, (int)height);
          if (preview_panel.Size == new_sz)
            return;
          size_set = HostUtils.RunningOnOSX;
          preview_panel.Size = new_sz;
        };


        // The first layout stays inside the bordered container; this new layout stacks that
        // container above the scrollable sections.
        top_layout = new TableLayout
        {
          Padding = StandardLayout.Padding,
          Spacing = StandardLayout.Spacing,
          Rows =
          {
            new TableRow(preview_panel_with_name),
            new TableRow(annotation_style_panel) { ScaleHeight = HostUtils.RunningOnWindows }
          }
        };

        Content = top_layout;
      }
    }

    Control CreateStylePanels(RhinoDoc rhino_doc)
    {
      // Panel instances have to live in a bigger scope. This is because we need to save the contens of the 
      // Expander expanded property before the Panel is disposed otherwise it crashes.

      // This is the list used to create an expander on Windows or a tab page on OSX.
      var items = new[] {
        new object[] { Localization.LocalizeString("Font", this, 177), new FontPanel() },
        new object[] { Localization.LocalizeString("Text", this, 1047), new TextPanel() },
        new object[] { Localization.LocalizeString("Dimensions", this, 1048), new LinePanel() },
        new object[] { Localization.LocalizeString("Arrows", this, 1049), new ArrowPanel() },
        new object[] { Localization.LocalizeString("Length units", 90), new LengthUnitsPanel(rhino_doc) },
        new object[] { Localization.LocalizeString("Angular units", 1050), new AngularUnitsPanel() },
        new object[] { Localization.LocalizeString("Leaders", this, 1052), new LeaderPanel() },
        new object[] { Localization.LocalizeString("Tolerance", this, 1053), new TolerancePanel() }
      };

      // The section panels are not children that inherit the context from this handler, so each
      // change of this panel's DataContext is copied to each of them, skipping those that already
      // hold it.
      DataContextChanged += (sender, args) =>
        {
          foreach (var p in items.Select(item => item[1]).OfType<Control>())
             if (p.DataContext != DataContext) p.DataContext = DataContext;
        };

      m_main_layout = new TableLayout() { Padding = 0, Spacing = StandardLayout.Spacing };
      if (HostUtils.RunningOnWindows)
      {
        // Windows: use Expander controls.
        foreach (var item in items)
        {
          var expander = new Expander
          {
            Header = item[0] as string,
            Content = item[1] as Control,
            Expanded = ExpandByDefault(item[1])
          };
          if (item[1] is ArrowPanel)
          {
            // The arrow labels are resized each time the Arrows expander opens.
            expander.ExpandedChanged += (s, e) =>
            {
              if (expander.Expanded)
                (item[1] as ArrowPanel).ResizeArrowLabels();
            };
          }
          m_main_layout.Rows.Add(expander);
        }

        // Expansion states are saved as the panel unloads, while the expanders can still be read.
        UnLoad += (sender, args) => SaveExpandedStates();
      }
      else
      {
        // OSX: Use a vertical TabControl. (to match the window tab views)
        var tab_control = new TabControl();
        foreach (var item in items)
        {
          // Needed, otherwise the display will randomly become garbled
          if (item[1] is Control c) c.Width = 800;

          // Create a vertical tab and wrap the control in a panel
          var tab_page = new TabPage() { Text = item[0] as string };
          var panel = new TableLayout() { Padding = 0, Spacing = StandardLayout.Spacing };
          panel.Rows.Add(new TableRow(item[1] as Control) { ScaleHeight = true });
          tab_page.Content = panel;

          tab_control.Pages.Add(tab_page);
        }

        m_main_layout.Rows.Add(tab_control);
      }
      // The trailing null row acts as a spacer that takes the leftover height.
      m_main_layout.Rows.Add(null); // spacer
      return m_main_layout;
    }

    static bool ExpandByDefault(object panel)
    {
      // Returns false for a panel type that has never been recorded.
      return g_expanded_states.TryGetValue(panel.GetType(), out var result) && result;
    }

    public void SaveExpandedStates()
    {
      if (m_main_layout == null)
        return;
      foreach (var elem in m_main_layout.Controls)
      {
        // Only direct rows of the main layout are scanned, so on hosts that use the tab control
        // nothing is saved. The key is the expander content's type, matching the lookup in
        // ExpandByDefault.
        if (elem is Expander exp && ((Panel)exp)?.Content?.GetType() is Type exp_type)
          g_expanded_states[exp_type] = exp.Expanded;
      }
    }
  }
}

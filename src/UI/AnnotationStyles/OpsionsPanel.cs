/*
 * Builds the top-level "Annotation Styles" options page and binds it to a StylesViewModel created
 * from the document's runtime serial number. On Windows it adds one child page per style, and
 * view-model events keep those pages in step: new styles add a page, renames retitle it, edit
 * requests activate it and deletions remove pages. The page's own panel is a Windows or Mac main
 * panel. On Windows, one WindowsStylePanel is created lazily and handed to whichever style page
 * asks for it. Activation and apply are forwarded to the view model. A hidden test command adds a
 * dimension style under an unused name and makes it current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using Rhino.UI;


namespace Commands.UI.AnnotationStyles
{
  class StylesOptionsDialogPage : BaseOptionsDialogPage
  {
    internal StylesOptionsDialogPage(RhinoDoc doc) // root dialog invocation
      : base("Annotation Styles")
    {
      var stylesViewModel = new StylesViewModel(doc.RuntimeSerialNumber);
      DataContext = stylesViewModel;
      // On non-Windows hosts the constructor returns before any child page is added and before any
      // view-model event is subscribed, so every handler below exists only on Windows.
      if (!HostUtils.RunningOnWindows) // parent style pages should not be added on OSX
        return;

      foreach (var viewModel in stylesViewModel.AnnotationStyles)
      {
        // Add a page for each style. 
        StyleOptionsDialogPage.AddStylePage(this, stylesViewModel, viewModel);
      }

      stylesViewModel.NewStyleCreated += (sender, args) =>
      {
        if (sender is StyleViewModel model)
          StyleOptionsDialogPage.AddStylePage(this, StylesViewModel, model);
      };

      stylesViewModel.NameChanged += OnStyleNameChanged;
      // PageFromViewModel yields null when no child page holds the style, so an edit request for
      // an unknown style does nothing.
      stylesViewModel.EditPage += (sender, args) => PageFromViewModel(sender as StyleViewModel)?.MakeActivePage();
      stylesViewModel.StylesViewModelDeleted += (sender, args) =>
        {
          // The deleted styles arrive as the event sender, typed as a list; a sender of any other
          // type removes no pages.
          var viewmodels = sender as List<StyleViewModel>;
          if (viewmodels == null)
            return;
          foreach (var model in viewmodels)
            PageFromViewModel(model)?.RemovePage();
        };
    }

    StylesViewModel StylesViewModel => DataContext as StylesViewModel;

    internal void MacPropertiesForStyleId(Guid id)
    {
      // This is a linear search that stops at the first style whose Id matches; when no style
      // matches, the selection is left unchanged.
      foreach (var style in StylesViewModel.AnnotationStyles)
      {
        if (style.Id == id)
        {
          // The style being edited in the StyleOptionsDialogPage gets out of sync.
          // This hack gets them back in sync.
          StylesViewModel.SelectedObjects = new StyleViewModel[] { style };
          break;
        }
      }
    }

    StyleOptionsDialogPage PageFromViewModel(StyleViewModel style)
    {
      // A child that is not a StyleOptionsDialogPage yields a null ViewModel in this test;
      // FirstOrDefault gives null when no child matches.
      var pages = Children.Where(child => (child as StyleOptionsDialogPage)?.ViewModel == style);
      return (from page in pages select page as StyleOptionsDialogPage).FirstOrDefault();
    }

    protected override Panel NewEtoPanel()
    {
      return HostUtils.RunningOnWindows ? new WindowsMainPanel(StylesViewModel) : (Panel)new MacMainPanel(StylesViewModel);
    }

    public override string LocalPageTitle => Localization.LocalizeString("Annotation Styles", this, 496);

    WindowsStylePanel m_style_panel;

    //Needed for Windows
    internal WindowsStylePanel GetWindowsStylePanel(StyleOptionsDialogPage stylePage)
    {
      // The panel is built once, bound to the view model of the first page that asks, and cached
      // in m_style_panel; later callers get the same instance, and
      // StyleOptionsDialogPage.OnActivate rebinds its DataContext.
      return HostUtils.RunningOnOSX ? null : m_style_panel ?? (m_style_panel = new WindowsStylePanel(this, StylesViewModel, stylePage.ViewModel));
    }

    public override bool OnActivate(bool active)
    {
      if (StylesViewModel != null)
      {
        StylesViewModel.OnActivate(active);
        if (active)
        {
          if (EtoPanel is MacMainPanel main_panel)
          {
            // The flag is forced to true only while the active style panel refreshes its controls
            // from the view model, then restored to whatever value it had before.
            var changing_swas = main_panel.AtiveStylePanel.StyleViewModel.DataContextIsChaning;
            main_panel.AtiveStylePanel.StyleViewModel.DataContextIsChaning = true;
            main_panel.AtiveStylePanel.UpdateBindings(BindingUpdateMode.Destination); 
            main_panel.AtiveStylePanel.StyleViewModel.DataContextIsChaning = changing_swas;
          }
        }
      }
      return true;
    }

    public override bool OnApply()
    {
      StylesViewModel?.OnApply();
      return true;
    }

    void OnStyleNameChanged(object sender, EventArgs args)
    {
      PageFromViewModel(sender as StyleViewModel)?.SetEnglishPageTitle((sender as StyleViewModel)?.Name);
    }
  }


  [CommandStyle(Style.Hidden)]
  public class TestAddDimStyle : Rhino.Commands.Command
  {
    public override string EnglishName => "TestAddDimStyle";
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Add returns a negative index on failure; the command then fails without changing the
      // current style.
      int index = doc.DimStyles.Add(doc.DimStyles.GetUnusedStyleName());
      if (index < 0)
        return Result.Failure;
      doc.DimStyles.SetCurrent(index, false);

      return Result.Success;
    }
  }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace Commands.UI.DocumentProperties
{
  /// <summary>
  /// What a page hosted by DocumentPropertiesHost answers for the dialog.
  /// </summary>
  interface IDocumentPropertiesPage
  {
    bool OnActivate(bool active);
    bool OnApply();
    void OnCancel();
    Result RunScript(RhinoDoc doc, RunMode mode);
  }

  /// <summary>
  /// A document properties page whose control is made by createFunc the first time the dialog asks
  /// for it; the page's calls go to that control when it is an IDocumentPropertiesPage.
  /// </summary>
  class DocumentPropertiesHost : OptionsDialogPage
  {
    readonly string m_local_title;
    readonly string m_icon_path;
    readonly string m_help_path;
    readonly Func<DocumentPropertiesHost, Control> m_create;
    Control m_control;
    Image m_image;

    public DocumentPropertiesHost(RhinoDoc doc, string englishTitle, string localTitle, string iconPath, string helpPath, Func<DocumentPropertiesHost, Control> createFunc)
      : base(englishTitle)
    {
      Document = doc;
      m_local_title = localTitle;
      m_icon_path = iconPath;
      m_help_path = helpPath;
      m_create = createFunc;
    }

    public RhinoDoc Document { get; }
    public override string LocalPageTitle => m_local_title;
    public override object PageControl => m_control ?? (m_control = m_create(this));
    public override Image PageImage => m_image ?? (m_image = CommandsPlugIn.GetImage(m_icon_path));
    IDocumentPropertiesPage Page => PageControl as IDocumentPropertiesPage;

    public override bool OnActivate(bool active) => Page?.OnActivate(active) ?? true;
    public override bool OnApply() => Page?.OnApply() ?? true;
    public override void OnCancel() => Page?.OnCancel();
    public override Result RunScript(RhinoDoc doc, RunMode mode) => Page?.RunScript(doc, mode) ?? Result.Nothing;
    public override void OnHelp() => RhinoHelp.Show(m_help_path);

    /// <summary>
    /// The document properties pages that the plug-in's panels make through this host.
    /// </summary>
    public static void AddPages(RhinoDoc doc, List<OptionsDialogPage> pages)
    {
      // The Eto linetype and hatch pages, once enabled by their test commands (the stand-in host
      // keeps settings for the run only, so the saved setting is read here as well).
      if (Commands.TestCommands.TestEnableETOLinetypesOptions.ShowEtoLinetypes || Commands.TestCommands.TestEnableETOLinetypesOptions.Instance?.GetEtoLinetypesVisibleState() == true)
        pages.Add(LinetypesPanel.NewHost(doc));
      if (Commands.TestCommands.TestEnableETOHatchOptions.ShowEtoHatches || Commands.TestCommands.TestEnableETOHatchOptions.Instance?.GetEtoHatchesVisibleState() == true)
        pages.Add(HatchPanel.NewHost(doc));
      // The test page shows after TestShowTestPropertiesPanels, as the test object pages do.
      if (Commands.Developer.TestShowTestPropertiesPanels.Instance?.Show == true)
        pages.Add(Commands.Developer.TestDocPropsPanel.NewHost(doc));
    }
  }
}

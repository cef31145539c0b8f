/*
 * Sets up the plug-in that supplies many built-in commands, panels and options pages. The
 * constructor and OnLoad register named callbacks, native hooks, render content and panels. Panels
 * are guarded so they register only once even though both paths call RegisterSystemPanels.
 * CreateCommands turns each embedded ".py" resource into a dynamic command. The class also adds
 * pages to the document-properties, object-properties and options dialogs, some of them test pages
 * shown only when a developer switch is on. The Write/Read document overrides save and restore the
 * named-selection bytes held on a NamedSelectionsViewModel in each document's runtime data.
 */
using Commands.Commands;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Rhino.Render;
using Commands.ViewModels;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Resources;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI.Controls;
using Rhino.UI.Forms;
using Rhino.UI.ObjectProperties;
using Rhino.UI.ViewModels;
using Command = Rhino.Commands.Command;
using Commands.UI;
using Commands.UI.AnnotationStyles;
using Commands.UI.DocumentProperties;
using Commands.UI.DraftAngleAnalysis;
using Commands.UI.EdgeContinuity;
using Eto.Drawing;
using Eto.Forms;
using Point = System.Drawing.Point;
using Icon = System.Drawing.Icon;
using Image = System.Drawing.Image;

namespace Commands
{
  public class CommandsPlugIn : PlugIn
  {
    /// <summary>
    /// Set by RegisterSystemPanels after its first run, so later calls return at once instead of
    /// registering the same panels twice.
    /// </summary>
    static bool g_system_panels_registered;
    public CommandsPlugIn()
    {
      // Instance must be set before RegisterSystemPanels, because the macro editor panel is
      // registered against CommandsPlugIn.Instance.
      Instance = this;
      RegisterSystemPanels();

      // Register callbacks used by for command handling (at command line)
      HostUtils.RegisterNamedCallback("ShowLayoutDialog", NewLayoutDialog.ShowLayoutDialog);
      // Each handler is registered under a string name, so the name here must match the one the
      // caller uses.
      HostUtils.RegisterNamedCallback("ProtocolHandler", ProtocolHandler.HandleProtocolUrl);
      HostUtils.RegisterNamedCallback("SvgClipboard", CopyToClipboardSvgCommand.SvgToClipboard);
      HostUtils.RegisterNamedCallback("ShowPrintDialog", PrintDialogCallback.ShowPrintDialog);
    }

    public static CommandsPlugIn Instance { get; private set; }
    public static bool PackageManagerApplicationRestartRequired { get; set; }
    public static GridView LtGrid { get; set; }

    public static Icon GetIcon(string resourceName)
    {
      return DrawingUtilities.IconFromResource("Rhino.UI.Resources." + resourceName, typeof( Assets ).Assembly);
    }
    public static Image GetImage(string resourceName)
    {
      return DrawingUtilities.ImageFromResource("Rhino.UI.Resources." + resourceName, typeof( Assets ).Assembly);
    }
    protected override LoadReturnCode OnLoad(ref string errorMessage)
    {

      // Nothing else is hooked up unless the base load succeeds; its failure code is passed on
      // unchanged.
      var rc = base.OnLoad(ref errorMessage);
      if (rc != LoadReturnCode.Success)
        return rc;


      // Hands managed delegates to native code; GetTextFieldHook is passed from a static field so
      // the delegate stays reachable for as long as native code may call it.
      CommandsUnsafeNativeMethods.CRhCmnCommandsCallbacks_SetHooks(ShowBlockProperties.ShowBlockPropertiesWindow, InsertCommand.DropFileOnRhino, InsertCommand.GetBlockAttributeValues, InsertCommand.SetBlockAttributeValues, GetTextFieldHook, StyleOptionsDialogPage.g_is_annotation_style_page);

      FactoryBase.Register(this);

      RenderContent.RegisterContent(this);
      // Runs after the constructor's call as well, and is then a no-op because of the
      // g_system_panels_registered guard.
      RegisterSystemPanels();

      Instance.Settings.AddChild("Debug").GetBool("DisableLayoutPanel", false);

      //Fetch package data off internet
      PackageManager.UpdatePackagesAsync(10000);

      //Clean up uninstalled packages that are no longer exist on server
      PackageManager.CleanUpUninstalledPackages();

      //register plugin data event handler
      PackageManager.RegisterUnknownPlugInDataEventHandler();

      return LoadReturnCode.Success;
    }

    internal static void RegisterSystemPanels()
    {
      if (g_system_panels_registered)
        return;

      // Each analysis panel is registered with a factory that gets the mode argument; the edge
      // continuity factory ignores it.
      AnalysisDisplayPanel.RegisterPanel(ov => new DraftAngleAnalysisPanel(ov), typeof( DraftAngleAnalysisPanel ));
      AnalysisDisplayPanel.RegisterPanel(ov => new EdgeContinuityPanel(), typeof( EdgeContinuityPanel ));
      Panels.RegisterPanel(CommandsPlugIn.Instance, typeof( MacroEditorCommand.MacroEditorPanel ),
        Localization.LocalizeString("Macro Editor", 634),
        null,
        Rhino.Resources.ResourceIds.Tabs_TabMacroEditorSvg,
        PanelType.PerDoc
      );
      g_system_panels_registered = true;
    }

    public override PlugInLoadTime LoadTime => PlugInLoadTime.AtStartup;

    protected override void CreateCommands()
    {
      base.CreateCommands();
      try
      {
        // Only resource names ending in ".py" become commands; everything else is skipped.
        var names = Assembly.GetManifestResourceNames();
        foreach (var name in names)
        {
          if (!name.EndsWith(".py", StringComparison.InvariantCulture))
            continue;
          // Index of the last character before ".py". A name of three characters or fewer gives a
          // negative index and is skipped.
          var fileindex = name.Length - 4;
          if (fileindex < 0)
            continue;
          // Finds the dot just before the script's own name, so startindex is where that name
          // begins; with no earlier dot, LastIndexOf gives -1 and the name starts at 0. For
          // "A.Foo.py" (length 8): fileindex 4, the dot is at 1, startindex 2, length 8 - 3 - 2 =
          // 3, giving "Foo".
          var startindex = name.LastIndexOf(".", fileindex, StringComparison.CurrentCultureIgnoreCase) + 1;
          var length = name.Length - 3 - startindex;
          if (length < 0)
            continue;
          var cmd_name = name.Substring(startindex, length);

          Command cmd;
          // Scripts whose name starts with "Test" get the test command type; all others get a
          // plain PythonCommand.
          if (cmd_name.StartsWith("Test", StringComparison.InvariantCulture))
            cmd = new PythonTestCommand(cmd_name, name);
          else
            cmd = new PythonCommand(cmd_name, name);
          HostUtils.RegisterDynamicCommand(this, cmd);
        }
      }
      catch (Exception exception)
      {
        HostUtils.ExceptionReport(exception);
      }
    }
    protected override void DocumentPropertiesDialogPages(RhinoDoc doc, List<OptionsDialogPage> pages)
    {
      pages.Add(new StylesOptionsDialogPage(doc));
      EarthLocationOptionsDialogPage.DocumentPropertiesDialogPages(doc, pages);
      pages.Add(new UserStringsDocumentOptionsPage(doc));
      DocumentPropertiesHost.AddPages(doc, pages);
    }

    protected override void ObjectPropertiesPages(ObjectPropertiesPageCollection collection)
    {
      // The three test pages decide for themselves, in ShouldDisplay, whether they appear; the
      // user-string pages are always added.
      collection.Add(new TestTextEditPropertiesPage());
      collection.Add(new TestObjectPropertiesPage());
      collection.Add(new TestViewPropertiesPage());
      collection.Add(new UserStringLayoutControl());
      collection.Add(new UserStringsObjectPropertiesPage());
    }

    private class TestViewPropertiesPage : TestObjectPropertiesPage
    {
      /// <summary>
      /// Counts UpdatePage calls for this page so the label shows how often the page has been
      /// refreshed.
      /// </summary>
      private int m_update_count = 0;
      public override PropertyPageType PageType => PropertyPageType.View;
      public override string EnglishPageTitle => "TestViewPropertiesPage";

      public override bool ShouldDisplay(ObjectPropertiesPageEventArgs e)
      {
        if (!Commands.Developer.TestShowTestPropertiesPanels.Instance.Show)
          return false;
        // Shown only while the test switch is on, and then when there is no viewport or the
        // viewport uses parallel projection.
        return e.Viewport?.IsParallelProjection ?? true;
      }

      public override void UpdatePage(ObjectPropertiesPageEventArgs e)
      {
        DumpEventArgs(e, nameof(UpdatePage));
        ContentControl.Label.Text = $"Viewport({e.Viewport?.Name ?? "null"}) - {nameof(UpdatePage)}({++m_update_count})";
      }
    }

    private class TestObjectPropertiesPage : ObjectPropertiesPage
    {
      /// <summary>
      /// Static, so it is shared by every test page instance and subclass; it numbers the debug
      /// lines they print in one sequence.
      /// </summary>
      protected static int g_debug_print_count = 0;
      protected ContentPanel ContentControl;
      /// <summary>
      /// The panel is created the first time PageControl is read. ContentControl is set nowhere
      /// else, so UpdatePage relies on PageControl having been read first.
      /// </summary>
      public override object PageControl => ContentControl ?? ( ContentControl = new ContentPanel(this) );

      public override string EnglishPageTitle => "TestObjectPropertiesPage";

      public override System.Drawing.Icon PageIcon(System.Drawing.Size sizeInPixels)
      {
        return DrawingUtilities.IconFromResource("Rhino.UI.Resources.test-resolution.ico", sizeInPixels, typeof( Assets ).Assembly);
      }

      public override bool ShouldDisplay(ObjectPropertiesPageEventArgs e)
      {
        return Commands.Developer.TestShowTestPropertiesPanels.Instance.Show;
      }

      public override bool OnActivate(bool active)
      {
        RhinoApp.WriteLine($"{g_debug_print_count++}::{nameof(TestObjectPropertiesPage)}::{nameof(OnActivate)}({active})");
        return base.OnActivate(active);
      }

      public override Result RunScript(ObjectPropertiesPageEventArgs e)
      {
        DumpEventArgs(e, nameof(RunScript));
        var i = 0;
        foreach (var val in e.Objects)
        {
          // A null entry prints Guid.Empty, so the index counter stays in step with the object
          // list.
          RhinoApp.WriteLine($"{i++}:Object Id:{val?.Id ?? Guid.Empty}");
        }
        return Result.Success;
      }

      protected void DumpEventArgs(ObjectPropertiesPageEventArgs e, string reason)
      {
        RhinoApp.WriteLine($"{g_debug_print_count++}::{reason}::Document({e.DocRuntimeSerialNumber}:{e.Document}) Selected object count({e.ObjectCount})");
      }

      public override void UpdatePage(ObjectPropertiesPageEventArgs e)
      {
        DumpEventArgs(e, nameof(UpdatePage));
        // Refreshes the view model's distance display and precision from the current document, so
        // the numeric box parses and shows values in that document's units.
        ContentControl.ViewModel.UnitsDistanceDisplayAndPrecisionFromDoc(e.Document);
        // Resets the ModifyPage counter each time the page is refreshed for a new selection.
        ContentControl.ModifyCount = 0;
        ContentControl.Label.Text = $"ObjectCount = {e.ObjectCount}";
      }

      protected class ContentPanel : Panel
      {
        public ContentPanel(ObjectPropertiesPage page)
        {
          DataContext = new TestViewModel();
          var button = new Button
          {
            Text = "Call ModifyPage"
          };
          button.Click += (sender, args) =>
          {
            // Passed to ModifyPage as a callback; each invocation bumps ModifyCount and shows the
            // object count from its own event args.
            void RunScript(ObjectPropertiesPageEventArgs eventArgs)
            {
              Label.Text = $"OnModifyPage({++ModifyCount}) eventArgs.ObjectCount({eventArgs.ObjectCount})";
            }
            page.ModifyPage(RunScript);
          };
          // Assigned after the click handler is attached; the handler reads Label only when the
          // button is clicked, by which time it is set.
          Label = new Label();
          var num_box = new NumericUpDownWithUnitParsing(true); num_box.UseViewModelUnits(ViewModel);
          Content = new RhinoPropertiesPageTableLayout { Rows = { button, Label, num_box, null } };
          // On macOS the panel gets a fixed size of 600 by 800.
          if (HostUtils.RunningOnOSX)
          {
            this.Size = new Eto.Drawing.Size(600, 800);
          }

        }

        public int ModifyCount { get; set; } = 0;
        public Label Label { get; }
        public TestViewModel ViewModel => DataContext as TestViewModel;

        public class TestViewModel : ViewModel
        {
          public TestViewModel()
          {

          }
        }
      }
    }

    private class EditSettingsOptionsDialogPage : OptionsDialogPage
    {
      public EditSettingsOptionsDialogPage() : base(Localization.LocalizeString("Advanced", 26))
      {
      }

      private Eto.Forms.Control m_host;

      public override bool OnActivate(bool active)
      {
        // Passes activation on to the view model; if DataContext is not an EditOptionsViewModel,
        // the page accepts activation by returning true.
        return ( m_host.DataContext as EditOptionsViewModel )?.OnActivate(active) ?? true;
      }

      /// <summary>
      /// The panel and its view model are built once, on first access, and reused afterwards.
      /// </summary>
      public override object PageControl => m_host ?? ( m_host = new EditOptionsPanel { DataContext = new EditOptionsViewModel() } );

      private Image m_page_image;
      public override Image PageImage => m_page_image ?? ( m_page_image = CommandsPlugIn.GetImage("advanced_settings.png") );
      public override void OnHelp()
      {
        RhinoHelp.Show("Options/Advanced.htm");
      }
    }
    protected override void OptionsDialogPages(List<OptionsDialogPage> pages)
    {
      pages.Add(new EditSettingsOptionsDialogPage());
      pages.Add(new PluginManagerPage());
      LicenseOptionsViewModel.OptionsDialogPages(pages);
      pages.Add(Alerter.AlerterPage.NewHost());
    }

    internal delegate bool GetTextFieldCallback(IntPtr blockName, int x, int y);
    /// <summary>
    /// Held in a static field so the delegate handed to native code in OnLoad stays reachable.
    /// </summary>
    internal static GetTextFieldCallback GetTextFieldHook = OnGetTextFieldHook;

    [MonoPInvokeCallback(typeof( GetTextFieldCallback ))]
    protected static bool OnGetTextFieldHook(IntPtr blockName, int x, int y)
    {
      // Native code passes -1 for a missing coordinate; GetTextField then lets the dialog pick its
      // own position.
      var name = GetTextField(new Point(x, y));
      StringWrapper.SetStringOnPointer(blockName, name);
      // Returns true only when the user produced a non-blank format string; an empty string is
      // still written to the pointer.
      return !String.IsNullOrWhiteSpace(name);
    }

    protected static string GetTextField(Point location)
    {
      var view_model = new TextFieldViewModel(RhinoDoc.ActiveDoc, true);
      Eto.Drawing.Point? point = null;
      // If either coordinate is -1, the point stays null instead of building a partial location.
      if (location.X != -1 && location.Y != -1)
        point = new Eto.Drawing.Point(location.X, location.Y);
      var dialog = TextFieldPanel.CreateDialog(view_model, point);
      var result = string.Empty;
      // Any result other than Success leaves result as the empty string.
      if (dialog.ShowModal(RhinoEtoApp.MainWindow) == Result.Success)
      {
        result = view_model.CalculateFinalFormatString();
      }

      return result;
    }


    protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
    {
      // Gets the document's NamedSelectionsViewModel, creating one if none is stored, so the later
      // checks always have an object to test.
      var viewmodel = doc.RuntimeData.GetValue(typeof(NamedSelectionsViewModel), rhinoDoc => new NamedSelectionsViewModel(options.RhinoDoc.RuntimeSerialNumber)) as NamedSelectionsViewModel
                      ?? new NamedSelectionsViewModel(options.RhinoDoc.RuntimeSerialNumber);

      // Writes nothing at all when there are no bytes, so no empty chunk is written.
      if (viewmodel?.ArchiveBytes == null || !viewmodel.ArchiveBytes.Any())
      {
        return;
      }

      // Version 1.0 must match the check in ReadDocument; any other version is ignored when the
      // file is read.
      archive.Write3dmChunkVersion(1, 0);
      archive.WriteByteArray(viewmodel.ArchiveBytes);
    }
    protected override bool ShouldCallWriteDocument(FileWriteOptions options)
    {
      // Geometry-only and selected-objects-only saves never include named selections.
      if (options.WriteGeometryOnly || options.WriteSelectedObjectsOnly)
      {
        return false;
      }

      var doc = options.RhinoDoc;
      // Writing is asked for only when the document already holds a view model with a non-null
      // byte array; a document that never used named selections writes nothing.
      if (doc is not null && doc.RuntimeData.ContainsKey(typeof(NamedSelectionsViewModel)))
      {
        var viewmodel = doc.RuntimeData.GetValue(typeof(NamedSelectionsViewModel), rhinoDoc => new NamedSelectionsViewModel(doc.RuntimeSerialNumber)) as NamedSelectionsViewModel
                        ?? new NamedSelectionsViewModel(doc.RuntimeSerialNumber);
        return viewmodel?.ArchiveBytes != null;
      }
      return false;
    }


    protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
    {
      archive.Read3dmChunkVersion(out var major, out var minor);
      // Chunks of any version other than 1.0 are skipped, leaving the view model's bytes
      // unchanged.
      if (major != 1 || minor != 0)
        return;

      var runtimedoc = RhinoDoc.FromRuntimeSerialNumber(doc.RuntimeSerialNumber);
      var viewmodel = runtimedoc?.RuntimeData.GetValue(typeof(NamedSelectionsViewModel), rhinoDoc => new NamedSelectionsViewModel(doc.RuntimeSerialNumber)) as NamedSelectionsViewModel
                      ?? new NamedSelectionsViewModel(doc.RuntimeSerialNumber);

      // Stores the raw bytes on the document's view model, creating it if needed; the bytes are
      // not decoded here.
      viewmodel.ArchiveBytes = archive.ReadByteArray();
    }
  }
}

/*
 * Tests for the plug-in class's jobs: loading callbacks and render contents, option and property
 * pages, the text-field hook, named selections saved with the document, callback handling, block
 * attribute hooks, file drops and the macro editor panel. Most tests type input through
 * Session.Run and search the returned output; the macro test drives the panel object directly.
 */
using System;
using System.IO;
using System.Linq;
using Commands.Commands;
using Rhino;
using Rhino.UI;
using Xunit;

namespace Commands.Tests
{
  /// <summary>The plug-in class's jobs: load, pages, text-field hook, document data, callbacks, block hooks.</summary>
  public class PlugInTests
  {
    [Fact]
    public void LoadRegistersCallbacksAndRenderContents()
    {
      // Escape cancels the Callback prompt after it has listed the registered callback names.
      var output = Session.Run("Callback", "Escape");
      foreach (var name in new[] { "ShowLayoutDialog", "ProtocolHandler", "SvgClipboard", "ShowPrintDialog" })
        Assert.Contains(name, output);
      Assert.Contains(typeof(RDK.ContentDefinitions.HatchTexture), Rhino.Render.RenderContent.RegisteredContentTypes);
    }

    [Fact]
    public void OptionsCreatesEveryPage()
    {
      var output = Session.Run("Options");
      Assert.Contains("Advanced: EditOptionsPanel", output);
      Assert.Contains("Plug-ins: GridView", output);
      Assert.Contains("Licenses: Label", output);
      Assert.Contains("Alerter", output);
    }

    [Fact]
    public void DocumentPropertiesCreatesEveryPage()
    {
      // A latitude is set first so the Location page has a value to show.
      Session.NewDocument().EarthAnchorPoint.EarthBasepointLatitude = 47.5;
      var output = Session.Run("DocumentProperties");
      Assert.Contains("Location: TableLayout", output);
      Assert.Contains("Document User Text: UserStringsPanelControl", output);
    }

    [Fact]
    public void PropertiesShowsUserTextAndTestPages()
    {
      var doc = Session.NewDocument();
      // The dot's text "hello" is expected back on the text-edit test page.
      var output = Session.Run("Dot", "hello", "0,0,0", "SelAll", "-TestShowTestPropertiesPanels", "Show", "Properties");
      Assert.Contains("Attribute User Text: UserStringsControl", output);
      Assert.Contains("TestTextEditPropertiesPage: hello", output);
      Assert.Contains("TestObjectPropertiesPage: ContentPanel", output);
    }

    [Fact]
    public void TextFieldHookReturnsTheDialogsFormula()
    {
      Assert.Contains("Text field: %<Date(\"yyyy-MM-dd\")>%", Session.Run("TextField"));
    }

    [Fact]
    public void SaveThenOpenBringsNamedSelectionsBack()
    {
      var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".doc");
      Session.NewDocument();
      // The selection named Front is saved into the file, so it can only come back through the
      // document data when reopened.
      Session.Run("Dot", "a", "0,0,0", "SelAll", "-NamedSelections", "Save", "Front", "Save", path);
      Session.NewDocument();
      var output = Session.Run("Open", path, "-NamedSelections", "List");
      Assert.Contains("Front", output);
    }

    [Fact]
    public void CallbacksRunThroughTheCallbackCommand()
    {
      // "<svg/>" is 6 characters long, which is the count the message reports.
      Assert.Contains("SVG copied to the clipboard (6 characters).", Session.Run("Callback", "SvgClipboard", "svg=<svg/>", ""));
      Assert.Contains("No SVG to copy.", Session.Run("Callback", "SvgClipboard", ""));
      Assert.Contains("Unable to handle URL: nonsense", Session.Run("Callback", "ProtocolHandler", "url=nonsense", ""));
    }

    [Fact]
    public void InsertAsksAttributeValuesThroughTheHooks()
    {
      var doc = Session.NewDocument();
      // The block attribute formula makes -Insert prompt for the tag, which is answered with A-7.
      var output = Session.Run("Dot", "%<BlockAttributeText(\"tag\",\"Tag\",\"T1\")>%", "0,0,0", "SelAll", "Block", "", "0,0,0", "Door",
        "-Insert", "Door", "5,0,0", "A-7", "BlockProperties", "Door");
      Assert.Contains("Block \"Door\" inserted, tag=A-7.", output);
      // Making the block leaves one instance at 0,0,0, and the insert adds a second, giving 2
      // objects.
      Assert.Equal(2, doc.Objects.Count());
      Assert.Contains("Name of block:\nDoor\nBlock \"Door\": \n", output);
    }

    [Fact]
    public void DropFileInsertsTheFileAsBlock()
    {
      var path = Path.Combine(Path.GetTempPath(), "Dropped" + Guid.NewGuid().ToString("N") + ".doc");
      Session.NewDocument();
      Session.Run("Dot", "x", "1,2,3", "Save", path);
      var doc = Session.NewDocument();
      // The dropped file is inserted at 10,0,0, which adds exactly one block definition.
      Assert.Contains("inserted", Session.Run("DropFile", path, "10,0,0"));
      Assert.Single(doc.InstanceDefinitions);
    }

    [Fact]
    public void MacroEditorPanelRunsItsMacro()
    {
      var doc = Session.NewDocument();
      Session.Run("MacroEditor");
      var panel = Panels.GetPanel<MacroEditorCommand.MacroEditorPanel>(doc);
      panel.Macro = "Dot m 1,2,3";
      // RunMacro must report success, and the dot it draws is the only object in the new document.
      Assert.True(panel.RunMacro());
      Assert.Single(doc.Objects);
    }
  }
}

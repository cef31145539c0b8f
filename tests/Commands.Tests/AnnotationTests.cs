/*
 * Checks annotation styles, text, linetypes, hatch pages, block attribute export and registered
 * render contents by running typed commands through Session.Run. Each test starts a new document,
 * then asserts on the printed output and on the document's style, object and linetype tables.
 */
using System;
using System.IO;
using System.Linq;
using RDK.ContentDefinitions;
using Rhino;
using Rhino.Geometry;
using Rhino.Render;
using Xunit;

namespace Commands.Tests
{
  /// <summary>Annotation styles, text, linetypes, hatches, block attributes and render contents.</summary>
  public class AnnotationTests
  {
    [Fact]
    public void AnnotationStylesPageScriptedNewCopyRenameCurrentDelete()
    {
      var doc = Session.NewDocument();
      // New with an empty name takes the default "Annotation Style 01". Default is copied to Big,
      // Big is renamed Large and made current, and its height is edited to 2.5. Deleting Default
      // works because it is no longer current, so two styles remain.
      var output = Session.Run("-DocumentProperties", "AnnotationStyles", "New", "", "Copy", "Default", "Big",
        "Rename", "Big", "Large", "SetCurrent", "Large", "Edit", "Large", "TextHeight=2.5", "", "Delete", "Default", "List", "");
      // The asterisk marks the current style in the list output.
      Assert.Contains("* Large  text height 2.5", output);
      Assert.Equal(new[] { "Annotation Style 01", "Large" }, doc.DimStyles.Select(s => s.Name).ToArray());
      Assert.Equal("Large", doc.DimStyles.Current.Name);
      Assert.Equal(2.5, doc.DimStyles.Current.TextHeight);
    }

    [Fact]
    public void AnnotationStylesRejectUsedNameAndCurrentStyle()
    {
      Session.NewDocument();
      // "default" clashes with "Default", so the name check ignores case. Default cannot be
      // deleted while it is still current.
      var output = Session.Run("-DocumentProperties", "AnnotationStyles", "New", "default", "Delete", "Default", "");
      Assert.Contains("Annotation style name is already in use.", output);
      Assert.Contains("The current annotation style can not be deleted.", output);
    }

    [Fact]
    public void AnnotationStylesPageAndTestAddDimStyle()
    {
      var doc = Session.NewDocument();
      var output = Session.Run("TestAddDimStyle", "DocumentProperties");
      Assert.Contains("Annotation Styles: MacMainPanel", output);
      Assert.Equal("Annotation Style 01", doc.DimStyles.Current.Name);
    }

    [Fact]
    public void TextAndTextObject()
    {
      var doc = Session.NewDocument();
      // The last Text gets an empty string, prints "No text entered." and adds nothing, so exactly
      // one text entity exists. TextObject turns "A B" into two curves.
      var output = Session.Run("Text", "Height=3", "1,2,0", "Hello", "TextObject", "0,0,0", "A B", "Text", "0,0,0", "");
      var text = doc.Objects.Select(o => o.Geometry).OfType<TextEntity>().Single();
      Assert.Equal("Hello", text.PlainText);
      Assert.Equal(3, text.TextHeight);
      Assert.Equal(new Point3d(1, 2, 0), text.Plane.Origin);
      Assert.Equal(2, doc.Objects.Count(o => o.Geometry is Curve));
      Assert.Contains("No text entered.", output);
    }

    [Fact]
    public void LinetypesPanelAndScriptedVisibility()
    {
      Session.NewDocument();
      var output = Session.Run("Linetypes", "-Linetypes", "TabVisible=Toggle", "-Linetypes", "");
      Assert.Contains("TabVisible=Yes", output);
      Assert.Contains("( TabVisible=No )", output);
    }

    [Fact]
    public void EtoLinetypeAndHatchPages()
    {
      Session.NewDocument();
      var output = Session.Run("TestEnableETOLinetypesOptions", "Enable", "TestEnableETOHatchOptions", "Enable", "DocumentProperties",
        "-DocumentProperties", "Linetypes", "-DocumentProperties", "Hatch", "TestEnableETOLinetypesOptions", "Enable", "TestEnableETOHatchOptions", "Enable");
      Assert.Contains("Linetypes: LinetypesPanel", output);
      Assert.Contains("Hatch: HatchPanel", output);
      Assert.Contains("Dashed: 2 segment(s)", output);
      Assert.Contains("Grid60: Lines", output);
    }

    [Fact]
    public void TestSelLinetypeAndSetAllLinetypeScale()
    {
      var doc = Session.NewDocument();
      // The Toggle answer turns AlwaysModelDistances on for every linetype.
      var output = Session.Run("Line", "0,0,0", "5,0,0", "TestSelLinetype", "Continuous", "-TestSetAllLinetypeScale", "Toggle");
      Assert.Contains("1 object added to selection.", output);
      Assert.All(doc.Linetypes, lt => Assert.True(lt.AlwaysModelDistances));
    }

    [Fact]
    public void TestExportBlockAttributesWritesCsv()
    {
      Session.NewDocument();
      // A unique temp name keeps runs apart. The command writes the file with ".csv" added, as the
      // read below expects.
      var file = Path.Combine(Path.GetTempPath(), "a7-attributes-" + Guid.NewGuid().ToString("N"));
      Session.Run("Line", "0,0,0", "5,0,0", "Block", "All", "0,0,0", "B1", "SetUserText", "All", "Part", "A-12", "-TestExportBlockAttributes", "All", file);
      // Carriage returns are removed so the check holds with either line ending. The first line is
      // the header and the second is the block's row.
      Assert.Equal("\"BlockName\",\"Part\"\n\"B1\",\"A-12\"", File.ReadAllText(file + ".csv").Replace("\r", "").Trim());
    }

    [Fact]
    public void RenderContentsRegisteredAndSimulated()
    {
      // A run with no command still starts the session, which registers the render content types
      // checked below.
      Session.Run();
      Assert.Contains(typeof(HatchTexture), RenderContent.RegisteredContentTypes);
      Assert.Contains(typeof(SpeckleTexture), RenderContent.RegisteredContentTypes);
      var simulation = new HatchTexture().SimulatedTexture(RenderTexture.TextureGeneration.Allow);
      Assert.Equal("bump_hatch.png", simulation.Filename);
      Assert.Equal(new Vector2d(200, 200), simulation.Repeat);
    }
  }
}

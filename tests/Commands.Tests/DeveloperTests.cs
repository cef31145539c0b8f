/*
 * Runs developer commands end to end through Session and checks what each one leaves behind. Scene
 * builds a fresh active document with one object of each kind and returns a name-to-id map. Run
 * replaces {name} placeholders with those ids before the typed lines reach Session.Run. Each test
 * then checks the command-line output, the document's objects, attributes or tables, application
 * settings, or the Eto windows that Windows captures. Because Scene and Session.NewDocument
 * replace the active document, tests read RhinoDoc.ActiveDoc only after building their scene.
 * Tests that depend on desktop folders, panels or persistent settings first reset them to a known
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace Commands.Tests
{
  /// <summary>The developer test commands: each runs from the command line with typed input.</summary>
  public class DeveloperTests
  {
    /// <summary>A new document with one object of each kind the commands pick; {name} in a typed line is its id.</summary>
    static Dictionary<string, Guid> Scene()
    {
      // Object and the tests look these ids up through RhinoDoc.ActiveDoc, so this new document
      // has to be the active one when they run.
      var doc = Session.NewDocument();
      // Keys are the placeholder names typed as {key} in command lines. "square" is closed by
      // repeating its first point and "open" is not. p1, p2 and p3 form a right triangle with legs
      // of 3, which the hull, circle and triangle rows expect.
      var ids = new Dictionary<string, Guid>
      {
        ["line"] = doc.Objects.AddLine(new Point3d(0, 0, 0), new Point3d(10, 0, 0)),
        ["square"] = doc.Objects.AddPolyline(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 4, 0), new Point3d(0, 4, 0), new Point3d(0, 0, 0) }),
        ["open"] = doc.Objects.AddPolyline(new[] { new Point3d(1, 1, 0), new Point3d(2, 2, 0), new Point3d(3, 1, 0) }),
        ["mesh"] = doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 2, 2, 2), 1, 1, 1)),
        ["brep"] = doc.Objects.AddBrep(Brep.CreateFromBox(new BoundingBox(5, 5, 0, 7, 7, 2))),
        ["text"] = doc.Objects.Add(TextEntity.Create("Hello", Plane.WorldXY, doc.DimStyles.Current, false, 0, 0)),
        ["dim"] = doc.Objects.AddLinearDimension(new LinearDimension(Plane.WorldXY, new Point2d(0, 0), new Point2d(5, 0), new Point2d(2, 2))),
        ["p1"] = doc.Objects.AddPoint(new Point3d(0, 0, 0)),
        ["p2"] = doc.Objects.AddPoint(new Point3d(3, 0, 0)),
        ["p3"] = doc.Objects.AddPoint(new Point3d(0, 3, 0)),
      };
      // The definition holds one line from the origin to 1,1,0. The returned index is turned into
      // the definition's id on the next two lines.
      var idef = doc.InstanceDefinitions.Add("Block", "", Point3d.Origin, new GeometryBase[] { new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 1, 0)) });
      // This instance is placed 20 units along X and is the one that the block and preview
      // commands pick.
      ids["block"] = doc.Objects.Add(new InstanceReferenceGeometry(doc.InstanceDefinitions[idef].Id, Transform.Translation(20, 0, 0)));
      // Scaling by -1 across the world YZ plane gives this transform a determinant of -1, so it is
      // the only mirrored instance in the scene. That is why the SelMirroredBlocks row expects a
      // count of 1.
      ids["mirrored"] = doc.Objects.Add(new InstanceReferenceGeometry(doc.InstanceDefinitions[idef].Id, Transform.Scale(Plane.WorldYZ, -1, 1, 1)));
      // Hatch.Create returns an array, and only its first hatch, built from the closed triangle
      // boundary, is added. Its id is what the {hatch} row expects to find in the output.
      ids["hatch"] = doc.Objects.Add(Hatch.Create(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 0, 0) }), 0, 0, 1, 0.01)[0]);
      // TestZenroRexIterateTables is expected to list this layer.
      doc.Layers.Add(new Layer { Name = "Walls" });
      return ids;
    }

    /// <summary>
    /// Folds over every entry and replaces each {key} with its id. For example, "{p1} {p2}" becomes
    /// two id strings separated by a space, and text with no braces passes through unchanged.
    /// </summary>
    static string Ids(Dictionary<string, Guid> ids, string line) => ids.Aggregate(line, (s, kv) => s.Replace("{" + kv.Key + "}", kv.Value.ToString()));

    /// <summary>
    /// Each string is one typed command-line entry, and placeholders are replaced before
    /// Session.Run sees them. The output text of the whole run is returned.
    /// </summary>
    static string Run(Dictionary<string, Guid> ids, params string[] lines) => Session.Run(lines.Select(l => Ids(ids, l)).ToArray());

    /// <summary>
    /// Returns null once a command has deleted or replaced the object, which several tests check
    /// with Assert.Null.
    /// </summary>
    static RhinoObject Object(Dictionary<string, Guid> ids, string name) => RhinoDoc.ActiveDoc.Objects.FindId(ids[name]);

    /// <summary>Runs the lines; the windows (forms and dialogs) that the commands made.</summary>
    static List<Window> Windows(Dictionary<string, Guid> ids, params string[] lines)
    {
      var made = new List<Window>();
      // Collects every Window (form or dialog) that Eto creates while the lines run and ignores
      // all other widgets.
      EventHandler<Eto.WidgetCreatedEventArgs> add = (s, e) => { if (e.Instance is Window w) made.Add(w); };
      Eto.Platform.Instance.WidgetCreated += add;
      // The handler is removed in finally, so a failing command does not leave it attached to the
      // platform for later tests.
      try { Run(ids, lines); }
      finally { Eto.Platform.Instance.WidgetCreated -= add; }
      return made;
    }

    /// <summary>
    /// Takes the windows with exactly this title, flattens their child controls and returns the
    /// first control of type T. First throws when nothing matches, which fails the test.
    /// </summary>
    static T Find<T>(IEnumerable<Window> windows, string title) => windows.Where(w => w.Title == title).SelectMany(w => w.Children).OfType<T>().First();

    /// <summary>
    /// Formats a point as x,y,z, with each coordinate rounded to two decimals in invariant culture.
    /// Adding 0.0 turns a negative zero into 0, so (-0.001, 3.456, 0) prints as "0,3.46,0" rather
    /// than "-0,3.46,0".
    /// </summary>
    static string P(Point3d p) => string.Join(",", new[] { p.X, p.Y, p.Z }.Select(v => (Math.Round(v, 2) + 0.0).ToString(System.Globalization.CultureInfo.InvariantCulture)));

    /// <summary>
    /// Each row gives the text expected somewhere in the output, followed by the typed lines:
    /// commands and the answers to their prompts.
    /// </summary>
    [Theory]
    [InlineData("There is nothing to record", "RecordAnimation")]
    [InlineData("====\nRhino:", "TestFontAc")]
    [InlineData("Monospace \n\n\tRegular", "TestEnumFontsEto")]
    [InlineData("Style name: NewLocalDimstyle1", "TestTextBBox")]
    [InlineData("*Current style*\n\nStyle name: Default", "TestDimstyle")]
    [InlineData("PostScriptName\t\tArial-Bold", "TestFontStrings", "Arial")]
    [InlineData("Text height: 11", "TestTextHt")]
    [InlineData("1 mirrored blocks selected.", "SelMirroredBlocks")]
    [InlineData("Panel Macro Editor", "TabPanels")]
    [InlineData("Content browser (Material, Texture; OK, Cancel)", "TestContentInstanceBrowser")]
    [InlineData("General Display Property Success", "TestRalroNo7")]
    [InlineData("General Display Property Success", "TestRalroNo6")]
    [InlineData("RH87592 Property Success", "TestRH87592")]
    [InlineData("ok:False, fam:Sans, fac:Regular, sz:12", "TestFontDialogAc")]
    [InlineData("Under construction.", "TestManageNativePtr")]
    [InlineData("MDI client test - Untitled\n", "TestMdiClient")]
    [InlineData("packages/8.0/abc/1.0.0\n/Users/testuser/Library/Application Support/TelteRa/Rhinoceros/packages/8.0/def/1.0.0/net8.0\n/Users/testuser/Library/Application Support/TelteRa/Rhinoceros/packages/8.0/ghi/1.0.0\n", "TestMergeSearchPaths")]
    [InlineData(": 2 panel(s) floating", "TestNewFloatingPanel")]
    [InlineData("No printer hardware was found", "TestPrintHardwareList")]
    [InlineData("1 meshes, 8 vertices, 6 faces", "TestMeshDialog")]
    [InlineData("Progress: test progress (0-30)", "TestStatusBarProgressMeter")]
    [InlineData("Bottom sidebar hidden\nCommand: TestToggleDockSites\nLeft sidebar shown", "TestToggleDockSites", "TestToggleDockSites")]
    [InlineData("Walls : IsDeleted=False : IsReference=False", "TestZenroRexIterateTables")]
    [InlineData("Not running on Mac", "TestMonoVersion")]
    [InlineData("{hatch}", "TestRalroNo")]
    [InlineData("Command: TestFindReplaceAc\nCommand: ", "TestFindReplaceAc")]
    // Nothing that the stand-in keeps or the start prints: these rows only check that the command runs.
    [InlineData("", "TestSdfCallback")]
    [InlineData("", "Test76450")]
    [InlineData("", "TestParallelReflected")]
    [InlineData("", "TestToolbarDebugging")]
    [InlineData("", "TestVelnefen2")]
    [InlineData("", "TestETODisplayPropertiesPanel")]
    public void DeveloperCommandRuns(string expected, params string[] lines)
    {
      // A fresh scene for every row keeps one row's changes out of the next.
      var ids = Scene();
      var output = Run(ids, lines);
      // Both failure markers are checked before the expected text. An empty expected string is
      // contained in any output, so those rows pass only when the command neither fails nor is
      // unknown.
      Assert.DoesNotContain("Command failed", output);
      Assert.DoesNotContain("Unknown command", output);
      // The expected text goes through the same substitution, so the {hatch} row expects the
      // hatch's id.
      Assert.Contains(Ids(ids, expected), output);
    }

    [Fact]
    public void RalroNoRunsOnAnEmptyDocument()
    {
      // This document has no objects at all, so the command runs with nothing to process.
      Session.NewDocument();
      Assert.DoesNotContain("Command failed", Session.Run("TestRalroNo"));
    }

    /// <summary>
    /// Each row lists the expected new objects in document order, joined by "; ". Each object is
    /// written as its type name with its bounding-box minimum and maximum, or, for a text dot, as
    /// its text and point.
    /// </summary>
    [Theory]
    [InlineData("Mesh 0,0,0 4,4,0", "TestQuasarenMeshPolyline", "0,0,0", "4,0,0", "4,4,0", "0,0,0")]
    [InlineData("Mesh 0,0,0 4,4,0", "TestQuasarenMeshPolylineAndHoles", "{square}")]
    [InlineData("Mesh 0,0,0 4,4,0", "TestQuasarenMeshPolylineEx", "{square}")]
    [InlineData("Mesh 0,0,0 4,4,0", "TestQuasarenMeshPolylineEx2", "{square} {open}")]
    [InlineData("Mesh 0,0,0 3,3,0", "TestQuasarenConvexHull2D2", "{p1} {p2} {p3}")]
    [InlineData("NurbsCurve -0.62,-0.62,0 3.62,3.62,0; TextDot  3,0,0; TextDot  0,3,0", "TestQuasarenEnclosingCircle", "{p1} {p2} {p3}")]
    [InlineData("PolylineCurve 0,0,0 3,3,0", "TestQuasarenEnclosingTriangle", "{p1} {p2} {p3}")]
    [InlineData("Mesh 0,0,0 2,2,2; Mesh 0,0,0 2,2,2", "TestShrinkWrapRhinoCommon", "{mesh}")]
    [InlineData("TextDot 4 1,1,0; TextDot 4 1,1,2; TextDot 4 1,0,1; TextDot 4 1,2,1; TextDot 4 0,1,1; TextDot 4 2,1,1", "TestTrav", "NGonsOnly=No", "{mesh}")]
    [InlineData("LineCurve 1,1,0 110,120,0; LinearDimension 1,1,0 4.58,3.42,0", "TestRndAc")]
    public void DeveloperCommandAddsObjects(string expected, params string[] lines)
    {
      var ids = Scene();
      // Ids taken before the run, so that only objects the command adds are described. Objects it
      // edits in place keep their ids and are left out.
      var before = RhinoDoc.ActiveDoc.Objects.Select(o => o.Id).ToList();
      Run(ids, lines);
      // For example, the TestTrav row expects six dots with text 4, one at the center of each face
      // of the 2-unit mesh box, such as 1,1,0.
      var added = RhinoDoc.ActiveDoc.Objects.Where(o => !before.Contains(o.Id)).Select(o => o.Geometry)
        .Select(g => g is TextDot d ? $"TextDot {d.Text} {P(d.Point)}" : $"{g.GetType().Name} {P(g.GetBoundingBox(true).Min)} {P(g.GetBoundingBox(true).Max)}");
      // The whole joined string is compared, so both the order of the objects and their count
      // matter.
      Assert.Equal(expected, string.Join("; ", added));
    }

    [Fact]
    public void SelectionCommandsUseTheSelectedObjects()
    {
      var doc = Session.NewDocument();
      // This line is the only object, so Skip(1) below leaves only what the command added.
      doc.Objects.AddLine(new Point3d(0, -10, 0), new Point3d(0, 10, 0));
      Session.Run("SelAll", "TestRibbonOffsetSDK");
      var curves = doc.Objects.Skip(1).Select(o => o.Geometry).OfType<Curve>().Select(c => P(c.PointAtStart) + " " + P(c.PointAtEnd));
      // The expected curves bound the strip between X=0 and X=6: long sides at X=0 and X=6 and
      // ends at Y=-10 and Y=10, in the order they are added.
      Assert.Equal(new[] { "0,-10,0 0,10,0", "6,-10,0 6,10,0", "0,-10,0 6,-10,0", "0,10,0 6,10,0", "6,-10,0 6,10,0" }, curves);
      // Exactly one brep is expected among all the objects.
      Assert.Single(doc.Objects.Select(o => o.Geometry).OfType<Brep>());
      doc = Session.NewDocument();
      doc.Objects.AddPoint(new Point3d(5, 5, 5));
      doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 2, 2, 2), 1, 1, 1));
      // SelAll selects both the point at 5,5,5 and the 2-unit mesh box, so the wrapped result,
      // added last, must span both: from 0,0,0 to 5,5,5.
      Session.Run("SelAll", "TestShrinkWrapGeometry");
      Assert.Equal(new BoundingBox(0, 0, 0, 5, 5, 5), doc.Objects.Last().Geometry.GetBoundingBox(true));
      // With nothing selected and no clipping planes yet, the command reports that it added
      // nothing to the selection.
      Assert.Contains("No objects added to selection.", Session.Run("SelNone", "TestReselectClippingPlanes"));
      // The plane's id is taken from the output as the first run of 36 hex digits and dashes,
      // which is the length of a formatted Guid.
      var plane = System.Text.RegularExpressions.Regex.Match(Session.Run("ClippingPlane", "0,0,0", "10,10"), "[0-9a-f-]{36}").Value;
      // The plane's properties are opened by its id and the prompt is ended with an empty line.
      // The selection is then cleared, so the next run has to select the plane by itself.
      Session.Run("ClippingPlaneProperties", plane, "", "SelNone");
      Assert.Contains("1 object added to selection.", Session.Run("TestReselectClippingPlanes"));
      // IsSelected returns a positive value for a selected object.
      Assert.True(doc.Objects.FindId(new Guid(plane)).IsSelected(false) > 0);
    }

    [Fact]
    public void ObjectCommandsChangeTheirInput()
    {
      var ids = Scene();
      var doc = RhinoDoc.ActiveDoc;
      // Three commands run in one session: the mesh is picked with the ":m0" suffix as typed, and
      // empty lines end the object prompts.
      Run(ids, "TestInsertMeshEdge", "{mesh}:m0", "TestToPolyline", "{line}", "", "TestCenterObjects", "{brep}", "");
      // The scene's box mesh starts with 6 quad faces. After the edge is inserted it must have 7
      // faces, 2 of them triangles.
      Assert.Equal(2, ((Mesh)Object(ids, "mesh").Geometry).Faces.Count(f => f.IsTriangle));
      Assert.Equal(7, ((Mesh)Object(ids, "mesh").Geometry).Faces.Count);
      // The line is replaced rather than edited, so its id no longer resolves. The polyline with
      // the same endpoints is therefore searched for among all objects.
      Assert.Null(Object(ids, "line"));
      Assert.Contains(doc.Objects.Select(o => o.Geometry).OfType<PolylineCurve>(), c => P(c.PointAtStart) == "0,0,0" && P(c.PointAtEnd) == "10,0,0");
      // In Scene the brep box spans 5..7, 5..7, 0..2, so its center starts at 6,6,1 and must be
      // moved to the origin.
      Assert.Equal(Point3d.Origin, Object(ids, "brep").Geometry.GetBoundingBox(true).Center);
      // Dimension 3, non-rational, order 3 in both directions, with 3 by 3 control points.
      var srf = NurbsSurface.Create(3, false, 3, 3, 3, 3);
      for (int u = 0; u < 3; u++)
        for (int v = 0; v < 3; v++)
          srf.Points.SetPoint(u, v, u == 0 ? new Point3d(0.00001 * v, 0, 0) : new Point3d(u, v - 1, 0));
      ids["noisy"] = doc.Objects.Add(srf);
      Run(ids, "testFixNoisyPoles", "{noisy}", "");
      // The command replaces the surface, so the old id is gone.
      Assert.Null(Object(ids, "noisy"));
      // The new surface is the last object. All three u=0 points must sit at 0.00001,0,0, which is
      // the middle of the original spread.
      var fixedSrf = (NurbsSurface)doc.Objects.Last().Geometry;
      Assert.All(Enumerable.Range(0, 3), v => Assert.Equal(new Point3d(0.00001, 0, 0), fixedSrf.Points.GetControlPoint(0, v).Location));
    }

    [Fact]
    public void AttributeCommandsSetTheTypedValues()
    {
      var ids = Scene();
      var doc = RhinoDoc.ActiveDoc;
      // One run sets attributes on four scene objects. Options are typed as Name=Value or bare
      // words, and an empty line ends a prompt.
      Run(ids, "TestObjectLinetypeScale", "{square}", "2.5", "TestPenStyle", "{open}", "EndCaps=Square", "",
        "TestSectionsV8", "{brep}", "TestSectionStyleLinetype", "{brep}", "TestSelectiveClipping", "ByObject", "{mesh}", "None");
      Assert.Equal(2.5, Object(ids, "square").Attributes.LinetypePatternScale);
      // The pen style is read back through the linetype index, and the name of that linetype
      // records the typed Square cap and a Round join.
      Assert.Equal("Continuous-Cap(Square) Join(Round)", doc.Linetypes[Object(ids, "open").Attributes.LinetypeIndex].Name);
      var style = Object(ids, "brep").Attributes.GetCustomSectionStyle();
      Assert.Equal(ObjectSectionFillRule.SolidObjects, style.SectionFillRule);
      // The hatch scale and the layer's boundary pattern length are not typed. They are the values
      // that the section style commands set.
      Assert.Equal(3.0, style.HatchScale);
      Assert.Equal(10.0, doc.Layers[Object(ids, "brep").Attributes.LayerIndex].GetCustomSectionStyle().BoundaryLinetype.PatternLength);
      // Only the all-planes flag is checked; the planes output is not used.
      Object(ids, "mesh").Attributes.GetClipParticipation(out var planes, out var all);
      Assert.False(all);
      Assert.Equal(ObjectClipParticipationSource.FromObject, Object(ids, "mesh").Attributes.ClipParticipationSource);
    }

    [Fact]
    public void BlockCommandsChangeDefinitions()
    {
      var ids = Scene();
      var doc = RhinoDoc.ActiveDoc;
      Run(ids, "AddObjectsToBlock", "{block}", "{line}", "");
      // The definition started with one line, so adding the scene line makes 2.
      Assert.Equal(2, doc.InstanceDefinitions.Find("Block").ObjectCount);
      Run(ids, "CreateUniqueBlock", "{block}", "");
      // The instance keeps its id but must now reference a definition with another name.
      Assert.NotEqual("Block", ((InstanceObject)doc.Objects.FindId(ids["block"])).InstanceDefinition.Name);
    }

    [Fact]
    public void ImageCommandsWriteTheirFiles()
    {
      // The commands write into folders on the desktop. Deleting those folders first means the
      // checks below read only files written by this run.
      var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      foreach (var dir in new[] { "rhino_bitmaps_16", "rhino_svgs", "RH-71649" }.Select(d => Path.Combine(desktop, d)).Where(Directory.Exists))
        Directory.Delete(dir, true);
      // The typed 16 matches the folder name and the bitmap width checked below.
      Run(Scene(), "TestDumpBitmaps", "16", "TestDumpSvgs", "TestBlockPreview", "{block}");
      using (var bitmap = new System.Drawing.Bitmap(Path.Combine(desktop, "rhino_bitmaps_16", "placeholder.bmp")))
        Assert.Equal(16, bitmap.Width);
      Assert.StartsWith("<svg", File.ReadAllText(Path.Combine(desktop, "rhino_svgs", "placeholder.svg")));
      // The block preview bitmap is expected to be 100 pixels wide.
      using (var bitmap = new System.Drawing.Bitmap(Path.Combine(desktop, "RH-71649", "BlockDefinitionPreview.bmp")))
        Assert.Equal(100, bitmap.Width);
    }

    [Fact]
    public void AnnotationCommandsFormatText()
    {
      var ids = Scene();
      var doc = RhinoDoc.ActiveDoc;
      Run(ids, "TestBold", "{text}");
      // In rich text, \b followed by a space is the bold control word, so its presence shows that
      // bold was applied.
      Assert.Contains("\\b ", ((AnnotationBase)doc.Objects.FindId(ids["text"]).Geometry).RichText);
      Assert.Contains("Bold: yes", Run(ids, "TestFirstChar", "{text}"));
      Run(ids, "TestCapsuleFrame", "{text}");
      Assert.Equal(DimensionStyle.MaskFrame.CapsuleFrame, ((AnnotationBase)doc.Objects.FindId(ids["text"]).Geometry).MaskFrame);
    }

    [Fact]
    public void DialogCommandsShowTheirValues()
    {
      var ids = Scene();
      ((Dimension)Object(ids, "dim").Geometry).ForceTextPosition = Dimension.ForceText.Right;
      // All windows that these commands create are collected in creation order and checked after
      // the run.
      var windows = Windows(ids, "TestBold", "{text}", "TestTextString", "{text}", "TestForceDimParts", "{dim}", "TestBrowseSystemColors", "TestCommandDialogButtons",
        "TestEtoTabIndex", "TestRichTextAreaWithAlternateText", "TestTextStepper");
      Assert.Contains(windows.Single(w => w.Title == "Text String").Children.OfType<TextArea>(), t => t.Text == "Hello");
      // The force-text dropdown in the Text and Arrows window must show Right.
      Assert.Equal(Dimension.ForceText.Right, Find<EnumDropDown<Dimension.ForceText>>(windows, "Text and Arrows").SelectedValue);
      var c = System.Drawing.SystemColors.HighlightText;
      // The label text is built from the current system color, so the check holds whatever the
      // color values are.
      Assert.Contains(windows.Single(w => w.Title == "TestBrowseSystemColors").Children.OfType<Label>(), l => l.Text == $"HighlightText ({c.R},{c.G},{c.B} A:{c.A})");
      Assert.Equal(Rhino.UI.Forms.CommandDialog.ShowButtons.OKCancelHelp, Find<EnumRadioButtonList<Rhino.UI.Forms.CommandDialog.ShowButtons>>(windows, "TestEtoTabIndex").SelectedValue);
      // The table layouts after the first two, in the last TestEtoTabIndex window, must have tab
      // indexes 2, 1, 0 in that order.
      Assert.Equal(new[] { 2, 1, 0 }, windows.Last(w => w.Title == "TestEtoTabIndex").Children.OfType<TableLayout>().Skip(2).Select(t => t.TabIndex));
      Assert.Equal("Rich text test string", Find<RichTextArea>(windows, "TestRichTextAreaWithAlternateText Test").Text);
      // The alternate-text box beside the rich text area must read "(varies)".
      Assert.Equal("(varies)", Find<TextBox>(windows, "TestRichTextAreaWithAlternateText Test").Text);
      Assert.Equal(12.0, Find<Rhino.UI.Controls.NumericUpDownWithUnitParsing>(windows, "TextStepper Test").Value);
      Assert.Contains(windows.Single(w => w.Title == "TextStepper Test").Children.OfType<TextBox>(), t => t.Text == "(alternate)");
    }

    [Fact]
    public void FormCommandsShowTheirWindows()
    {
      var windows = Windows(Scene(), "TestFontPicker", "TestSystemColors", "TreeGridViewCellFormatTest", "TestRhinoUiViewControl", "TestRhinoUiViewControl", "TestViewportTextEditor", "TestRhinoDotNetCrash");
      // Exactly one font picker must exist across all the windows, with no font chosen; Single
      // throws otherwise.
      Assert.Null(windows.SelectMany(w => w.Children).OfType<FontPicker>().Single().Value);
      var label = windows.Single(w => w.Title == "TestSystemColors").Children.OfType<Label>().Single(l => l.Text == "SystemColors.Selection");
      Assert.Equal(Eto.Drawing.SystemColors.SelectionText, label.TextColor);
      Assert.Equal(5, ((TreeGridItemCollection)windows.SelectMany(w => w.Children).OfType<TreeGridView>().Single().DataStore).Count);
      // The command is typed twice, yet Single requires exactly one window with this title.
      Assert.Equal("ViewControl", windows.Single(w => w.Title == "TestRhinoUiViewControl").Content.GetType().Name);
      Assert.Equal("Filty Rich Text", windows.SelectMany(w => w.Children).OfType<TextBox>().Single().Text);
      Assert.Contains(windows.SelectMany(w => w.Children).OfType<Button>(), b => b.Text == "Crash Now!");
    }

    [Fact]
    public void PanelCommandsOpenTheirPanels()
    {
      var multi = new Guid("5D4E8C9A-2B7F-4C61-9E3D-7A1B0C2D3E4F");
      var properties = typeof(Rhino.UI.ObjectProperties.PropertiesEditorPanel).GUID;
      var plotWidth = typeof(Rhino.UI.DialogPanels.PlotWidth).GUID;
      var settings = new Guid("986d3bfc-e674-44be-843b-9373c9d35913");
      // These panels are closed first, so each command has to open its panel again and print "Open
      // panel" followed by its id.
      foreach (var id in new[] { multi, properties, plotWidth, settings })
        Rhino.UI.Panels.ClosePanel(id);
      var doc = RhinoDoc.ActiveDoc;
      var output = Run(Scene(), "TestMultiDocPanel", "TestUseDotNetObjectProperties", "TestShowRhinoUiDialogPanels", "TestChangeSettingsFile", "", "TabPanelDockBars");
      foreach (var id in new[] { multi, properties, plotWidth, settings })
        Assert.Contains("Open panel " + id, output);
      // The first label of the multi-document panel names the active document by its runtime
      // serial number.
      Assert.Equal($"Document {RhinoDoc.ActiveDoc.RuntimeSerialNumber}", ((Container)Rhino.UI.Panels.GetPanel(multi)).Children.OfType<Label>().First().Text);
      // A second scene makes a new document, separate from the one above.
      Run(Scene(), "TestNewPanelSystem", "TestNewPanelSystem", "TestCL2");
      // The object properties and notes panels are both expected on the same dock bar as layers.
      Assert.Equal(Rhino.UI.Panels.PanelDockBar(Rhino.UI.PanelIds.Layers), Rhino.UI.Panels.PanelDockBar(Rhino.UI.PanelIds.ObjectProperties));
      Assert.Equal(Rhino.UI.Panels.PanelDockBar(Rhino.UI.PanelIds.Layers), Rhino.UI.Panels.PanelDockBar(Rhino.UI.PanelIds.Notes));
      Assert.True(Rhino.UI.Internal.TabPanels.TabPanelDockBars.IsVisible(Rhino.UI.Internal.DockBars.CommandLine.DockBarId));
    }

    [Fact]
    public void SettingCommandsKeepTheirValues()
    {
      var splash = PersistentSettings.FromPlugInId(new Guid("22b59a32-7fa8-45a9-940c-8e04d58cb3a9"));
      // Each setting is first set to a value that the commands must change, so the checks cannot
      // pass on leftovers from earlier runs.
      splash.SetBool("Rhino.Splash.ShowCards", true);
      var packages = CommandsPlugIn.Instance.CommandSettings("PackageManager");
      packages.SetStringList("UnknownUserDataBlockList", new[] { "x" });
      var ids = Scene();
      // TestShowTestAnnotationPropertiesPanel runs twice, first No and then Yes, so the final Use
      // value must be true. TestAddGuideNet takes two points and ends on an empty line.
      Run(ids, "TestAddKeyboardShortcut", "TestPanelSnap", "SoftSnap", "TestRtfApplyModes", "RtfFontApplyMode=Face", "", "SplashCards", "ShowCards=No", "",
        "TestShowTestAnnotationPropertiesPanel", "No", "TestShowTestAnnotationPropertiesPanel", "Yes", "TestPackageManagerClearUserDataIgnoreList", "TestAddGuideNet", "1,2,3", "4,5,6", "");
      Assert.Equal("Sphere", Rhino.ApplicationSettings.ShortcutKeySettings.GetMacro(Rhino.ApplicationSettings.KeyboardKey.D, Rhino.ApplicationSettings.ModifierKey.Control | Rhino.ApplicationSettings.ModifierKey.Shift | Rhino.ApplicationSettings.ModifierKey.Alt));
      Assert.Equal(2, PersistentSettings.RhinoAppSettings.GetInteger("PanelSnappingMode", 0));
      Assert.Equal(Rhino.UI.ViewModels.RtfFontApplyModes.Face, Rhino.UI.ViewModels.AnnotationViewModel.RtfFontApplyMode);
      Assert.False(splash.GetBool("Rhino.Splash.ShowCards", true));
      Assert.True(Commands.Developer.TestShowTestAnnotationPropertiesPanel.Instance.Use);
      Assert.Empty(packages.GetStringList("UnknownUserDataBlockList", new[] { "y" }));
      // The stored guide string lists the two typed points followed by 1.
      Assert.Equal("1,2,3 4,5,6 1", RhinoDoc.ActiveDoc.Strings.GetValue(".RhinoGuides"));
      Assert.True(Rhino.ApplicationSettings.SmartTrackSettings.UseSmartTrack);
    }

    [Fact]
    public void ToggleCommandsFlipTheirSettings()
    {
      var plugin = Rhino.PlugIns.PlugIn.GetPluginSettings(RhinoApp.CurrentRhinoId, false);
      plugin.AddChild("Test").SetBool("Toggle", true);
      // The value is read before the run, so the check below needs only a change in either
      // direction.
      var debug = plugin.GetChild("Options").GetChild("PackageManager").GetBool("UseDebugFolder", false);
      // Starting from false, the command must turn spell checking on.
      CommandsPlugIn.Instance.CommandSettings("TestToggleSpellCheckOnAnnotationText").SetBool("SpellCheck", false);
      var ids = Scene();
      // TestChangeSettingsFile runs twice, so two settings counters are printed.
      var output = Run(ids, "TestDelayedAdvancedSetting", "TestPackageManagerDebugFolder", "TestToggleSpellCheckOnAnnotationText", "TestChangeSettingsFile", "", "TestChangeSettingsFile", "");
      Assert.Contains("twiddled to True", output);
      Assert.NotEqual(debug, plugin.GetChild("Options").GetChild("PackageManager").GetBool("UseDebugFolder", false));
      Assert.Contains("checking will turned on", output);
      Assert.True(CommandsPlugIn.Instance.CommandSettings("TestToggleSpellCheckOnAnnotationText").GetBool("SpellCheck", false));
      // Collects every "Settings counter: n" number in order. The second must be one more than the
      // first, for example 4 then 5.
      var counters = System.Text.RegularExpressions.Regex.Matches(output, @"Settings counter: (\d+)").Cast<System.Text.RegularExpressions.Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
      Assert.Equal(counters[0] + 1, counters[1]);
    }

    [Theory]
    [InlineData("TestLinetypeUsage", "LinetypeUsage", "Show", "Hide")]
    [InlineData("TestUserTextCopySeparator", "UserTextCopySeparator", "Comma", "Tab")]
    [InlineData("TestSavePdfTo3dmPath", "CustomPdfSavePath", "On", "Off")]
    [InlineData("TestUseHatchDropDown", "UseHatchDropDown", "Show", "Hide")]
    public void OptionCommandsStoreTheirSetting(string command, string setting, string on, string off)
    {
      // Runs the command with one option and reads the stored bool, which defaults to false when
      // unset.
      bool Stored(string option)
      {
        Session.Run(command, option);
        return PersistentSettings.RhinoAppSettings.GetBool(setting, false);
      }
      // Order matters here: the two Toggle runs start from the off state set just before them, so
      // they must give true and then false.
      Assert.True(Stored(on));
      Assert.False(Stored(off));
      Assert.True(Stored("Toggle"));
      Assert.False(Stored("Toggle"));
    }

    [Fact]
    public void PackageUpdateCheckPostsItsNotification()
    {
      var notifications = Rhino.Runtime.Notifications.NotificationCenter.Notifications;
      // The notification can arrive after the command returns, so the count is taken first and the
      // list is polled.
      var count = notifications.Count;
      Session.Run("TestPackageManagerCheckForUpdates");
      // Waits up to 50 times 100 ms, about 5 seconds. If nothing arrives, First below throws and
      // the test fails.
      for (int i = 0; i < 50 && notifications.Count == count; i++)
        System.Threading.Thread.Sleep(100);
      // Skip(count) reads only notifications added after the run.
      Assert.Equal("All packages are up to date!", notifications.Skip(count).First().Description);
    }

    [Fact]
    public void RenderSettingsAndLightsAreSet()
    {
      var ids = Scene();
      var doc = RhinoDoc.ActiveDoc;
      // The light is added before the run, so the light attributes command has a light to change.
      doc.Lights.Add(new Light());
      Run(ids, "TestDocRsSetters", "TestBillLightObjectAttributes");
      Assert.Equal(77.3, doc.RenderSettings.GroundPlane.Altitude);
      Assert.True(doc.RenderSettings.Sun.Enabled);
      Assert.Equal(0, doc.Lights[0].Attributes.LayerIndex);
    }
  }
}

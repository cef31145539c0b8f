using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
      var doc = Session.NewDocument();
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
      var idef = doc.InstanceDefinitions.Add("Block", "", Point3d.Origin, new GeometryBase[] { new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 1, 0)) });
      ids["block"] = doc.Objects.Add(new InstanceReferenceGeometry(doc.InstanceDefinitions[idef].Id, Transform.Translation(20, 0, 0)));
      ids["hatch"] = doc.Objects.Add(Hatch.Create(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 0, 0) }), 0, 0, 1, 0.01)[0]);
      return ids;
    }

    static string Run(Dictionary<string, Guid> ids, params string[] lines) =>
      Session.Run(lines.Select(l => ids.Aggregate(l, (s, kv) => s.Replace("{" + kv.Key + "}", kv.Value.ToString()))).ToArray());

    [Theory]
    [InlineData("", "AddObjectsToBlock", "{block}", "{line}", "")]
    [InlineData("", "TestRtfApplyModes", "RtfFontApplyMode=Face", "")]
    [InlineData("", "TestRndAc")]
    [InlineData("", "TestFindReplaceAc")]
    [InlineData("Rhino:", "TestFontAc")]
    [InlineData("", "TestTextString", "{text}")]
    [InlineData("Regular", "TestEnumFontsEto")]
    [InlineData("", "TestEnumFontsWpf")]
    [InlineData("", "TestForceDimParts", "{dim}")]
    [InlineData("Style name: NewLocalDimstyle1", "TestTextBBox")]
    [InlineData("", "TestBold", "{text}")]
    [InlineData("", "TestSetFont", "{text}", "Arial", "")]
    [InlineData("*Current style*", "TestDimstyle")]
    [InlineData("PostScriptName\t\tArial-Bold", "TestFontStrings", "")]
    [InlineData("", "TestFirstChar", "{text}")]
    [InlineData("Text height: 11", "TestTextHt")]
    [InlineData("", "TestInsertMeshEdge", "{mesh}:m0")]
    [InlineData("", "CreateUniqueBlock", "{block}")]
    [InlineData("There is nothing to record", "RecordAnimation")]
    [InlineData("", "TestBlockPreview", "{block}")]
    [InlineData("mirrored blocks selected", "SelMirroredBlocks")]
    [InlineData("", "TestSdfCallback")]
    [InlineData("", "TabPanelDockBars")]
    [InlineData("Panel Macro Editor", "TabPanels")]
    [InlineData("", "Test76450")]
    [InlineData("", "TestAddGuideNet", "0,0,0", "1,1,0", "")]
    [InlineData("", "TestAddKeyboardShortcut")]
    [InlineData("", "TestBillLightObjectAttributes")]
    [InlineData("", "TestBrowseSystemColors")]
    [InlineData("", "TestCapsuleFrame", "{text}")]
    [InlineData("Settings counter:", "TestChangeSettingsFile", "")]
    [InlineData("", "TestCommandDialogButtons")]
    [InlineData("Content browser", "TestContentInstanceBrowser")]
    [InlineData("General Display Property Success", "TestRalroNo7")]
    [InlineData("", "TestCreateMeshForSurfaceCommand", "{brep}")]
    [InlineData("", "TestDecals", "{brep}")]
    [InlineData("", "TestDelayedAdvancedSetting")]
    [InlineData("", "TestDocRsSetters")]
    [InlineData("", "TestETODragStrength")]
    [InlineData("", "TestDumpBitmaps", "16")]
    [InlineData("", "TestDumpSvgs")]
    [InlineData("", "TestETODisplayPropertiesPanel")]
    [InlineData("", "testFixNoisyPoles", "{brep}:f0")]
    [InlineData("ok:", "TestFontDialogAc")]
    [InlineData("", "TestFontPicker")]
    [InlineData("", "TestHatchAttributesV8", "{hatch}")]
    [InlineData("Under construction.", "TestManageNativePtr")]
    [InlineData("MDI client test", "TestMdiClient")]
    [InlineData("packages/8.0/ghi/1.0.0", "TestMergeSearchPaths")]
    [InlineData("", "TestMultiDocPanel")]
    [InlineData("", "TestCL2")]
    [InlineData("panel(s) floating", "TestNewFloatingPanel")]
    [InlineData("", "TestNewPanelSystem")]
    [InlineData("", "TestObjectLinetypeScale", "{line}")]
    [InlineData("", "TestOverrideSplashSettings")]
    [InlineData("", "TestPackageManagerCheckForUpdates")]
    [InlineData("", "TestPackageManagerClearUserDataIgnoreList")]
    [InlineData("Package Manager install directory", "TestPackageManagerDebugFolder")]
    [InlineData("", "TestPanelSnap", "SoftSnap")]
    [InlineData("", "TestParallelReflected")]
    [InlineData("", "TestPenStyle", "{line}")]
    [InlineData("No printer hardware was found", "TestPrintHardwareList")]
    [InlineData("", "TestQuasarenMeshPolyline", "0,0,0", "4,0,0", "4,4,0", "0,0,0")]
    [InlineData("", "TestQuasarenMeshPolylineAndHoles", "{square}")]
    [InlineData("", "TestQuasarenMeshPolylineEx", "{square}")]
    [InlineData("", "TestQuasarenMeshPolylineEx2", "{square} {open}")]
    [InlineData("", "TestQuasarenConvexHull2D2", "{p1} {p2} {p3}")]
    [InlineData("", "TestQuasarenEnclosingCircle", "{p1} {p2} {p3}")]
    [InlineData("", "TestQuasarenEnclosingTriangle", "{p1} {p2} {p3}")]
    [InlineData("RH87592 Property Success", "TestRH87592")]
    [InlineData("General Display Property Success", "TestRalroNo6")]
    [InlineData("", "TestRhinoUiViewControl")]
    [InlineData("", "TestSectionOnlyViewport")]
    [InlineData("", "TestSectionStyleLinetype", "{brep}")]
    [InlineData("", "TestSectionsV8", "{brep}")]
    [InlineData("", "TestSelectiveClipping", "ByObject", "{brep}")]
    [InlineData("", "TestShowRhinoUiDialogPanels")]
    [InlineData("", "TestShowTestAnnotationPropertiesPanel", "Yes")]
    [InlineData("", "TestShrinkWrapRhinoCommon", "{mesh}")]
    [InlineData("", "SplashCards", "ShowCards=No", "")]
    [InlineData("Progress: test progress", "TestStatusBarProgressMeter")]
    [InlineData("", "TestSystemColors")]
    [InlineData("", "TestToPolyline", "{line}")]
    [InlineData("Left sidebar", "TestToggleDockSites")]
    [InlineData("spell checking", "TestToggleSpellCheckOnAnnotationText")]
    [InlineData("", "TestToolbarDebugging")]
    [InlineData("", "TestTrav", "{mesh}")]
    [InlineData("", "TestUseDotNetObjectProperties")]
    [InlineData("", "TestVelnefen2")]
    [InlineData("", "TestViewportTextEditor")]
    [InlineData("", "TreeGridViewCellFormatTest")]
    [InlineData("1 meshes, 8 vertices, 6 faces", "TestMeshDialog")]
    [InlineData("No objects added to selection.", "TestReselectClippingPlanes")]
    [InlineData("", "TestRibbonOffsetSDK")]
    [InlineData("", "TestShrinkWrapGeometry")]
    [InlineData("Select Centering Method", "TestCenterObjects", "{brep}", "")]
    [InlineData("Print width: Type(Hairline)", "TestZenroRexIterateTables")]
    [InlineData("Not running on Mac", "TestMonoVersion")]
    [InlineData("", "TestEtoTabIndex")]
    [InlineData("", "TestRichTextAreaWithAlternateText")]
    public void DeveloperCommandRuns(string expected, params string[] lines)
    {
      var output = Run(Scene(), lines);
      Assert.DoesNotContain("Command failed", output);
      Assert.DoesNotContain("Unknown command", output);
      Assert.Contains(expected, output);
    }

    [Theory]
    [InlineData("TestQuasarenMeshPolyline", "0,0,0", "4,0,0", "4,4,0", "0,0,0")]
    [InlineData("TestQuasarenConvexHull2D2", "{p1} {p2} {p3}")]
    [InlineData("TestQuasarenEnclosingCircle", "{p1} {p2} {p3}")]
    [InlineData("TestShrinkWrapRhinoCommon", "{mesh}")]
    [InlineData("TestTrav", "NGonsOnly=No", "{mesh}")]
    public void DeveloperCommandAddsObjects(params string[] lines)
    {
      var ids = Scene();
      var count = RhinoDoc.ActiveDoc.Objects.Count;
      Assert.DoesNotContain("Command failed", Run(ids, lines));
      Assert.True(RhinoDoc.ActiveDoc.Objects.Count > count);
    }

    [Fact]
    public void BlockCommandsChangeDefinitions()
    {
      var ids = Scene();
      var doc = RhinoDoc.ActiveDoc;
      Run(ids, "AddObjectsToBlock", "{block}", "{line}", "");
      Assert.Equal(2, doc.InstanceDefinitions.Find("Block").ObjectCount);
      Run(ids, "CreateUniqueBlock", "{block}", "");
      Assert.NotEqual("Block", ((InstanceObject)doc.Objects.FindId(ids["block"])).InstanceDefinition.Name);
    }

    [Fact]
    public void AnnotationCommandsFormatText()
    {
      var ids = Scene();
      var doc = RhinoDoc.ActiveDoc;
      Run(ids, "TestBold", "{text}");
      Assert.Contains("\\b ", ((AnnotationBase)doc.Objects.FindId(ids["text"]).Geometry).RichText);
      Assert.Contains("Bold: yes", Run(ids, "TestFirstChar", "{text}"));
      Run(ids, "TestCapsuleFrame", "{text}");
      Assert.Equal(DimensionStyle.MaskFrame.CapsuleFrame, ((AnnotationBase)doc.Objects.FindId(ids["text"]).Geometry).MaskFrame);
    }

    [Fact]
    public void SettingCommandsKeepTheirValues()
    {
      Run(Scene(), "TestAddKeyboardShortcut", "TestPanelSnap", "SoftSnap", "TestRtfApplyModes", "RtfFontApplyMode=Face", "");
      Assert.Equal("Sphere", Rhino.ApplicationSettings.ShortcutKeySettings.GetMacro(Rhino.ApplicationSettings.KeyboardKey.D, Rhino.ApplicationSettings.ModifierKey.Control | Rhino.ApplicationSettings.ModifierKey.Shift | Rhino.ApplicationSettings.ModifierKey.Alt));
      Assert.Equal(2, PersistentSettings.RhinoAppSettings.GetInteger("PanelSnappingMode", 0));
      Assert.Equal(Rhino.UI.ViewModels.RtfFontApplyModes.Face, Rhino.UI.ViewModels.AnnotationViewModel.RtfFontApplyMode);
    }

    [Fact]
    public void ToggleFlipsTheStoredSetting()
    {
      PersistentSettings.RhinoAppSettings.SetBool("LinetypeUsage", false);
      Run(Scene(), "TestLinetypeUsage", "Toggle");
      Assert.True(PersistentSettings.RhinoAppSettings.GetBool("LinetypeUsage", false));
      Run(Scene(), "TestLinetypeUsage", "Toggle");
      Assert.False(PersistentSettings.RhinoAppSettings.GetBool("LinetypeUsage", true));
    }

    [Fact]
    public void RenderSettingsAndLightsAreSet()
    {
      var ids = Scene();
      var doc = RhinoDoc.ActiveDoc;
      doc.Lights.Add(new Light());
      Run(ids, "TestDocRsSetters", "TestBillLightObjectAttributes");
      Assert.Equal(77.3, doc.RenderSettings.GroundPlane.Altitude);
      Assert.True(doc.RenderSettings.Sun.Enabled);
      Assert.Equal(0, doc.Lights[0].Attributes.LayerIndex);
    }
  }
}

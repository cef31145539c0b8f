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
    [InlineData("a", "AddObjectsToBlock", "{block}", "{line}", "")]
    [InlineData("a", "TestRtfApplyModes", "RtfFontApplyMode=Face", "")]
    [InlineData("a", "TestRndAc")]
    [InlineData("a", "TestFindReplaceAc")]
    [InlineData("Rhino:", "TestFontAc")]
    [InlineData("a", "TestTextString", "{text}")]
    [InlineData("Regular", "TestEnumFontsEto")]
    [InlineData("a", "TestEnumFontsWpf")]
    [InlineData("a", "TestForceDimParts", "{dim}")]
    [InlineData("Style name: NewLocalDimstyle1", "TestTextBBox")]
    [InlineData("a", "TestBold", "{text}")]
    [InlineData("a", "TestSetFont", "{text}", "Arial", "")]
    [InlineData("*Current style*", "TestDimstyle")]
    [InlineData("PostScriptName\t\tArial-Bold", "TestFontStrings", "")]
    [InlineData("a", "TestFirstChar", "{text}")]
    [InlineData("Text height: 11", "TestTextHt")]
    [InlineData("a", "TestInsertMeshEdge", "{mesh}:m0")]
    [InlineData("a", "CreateUniqueBlock", "{block}")]
    [InlineData("There is nothing to record", "RecordAnimation")]
    [InlineData("a", "TestBlockPreview", "{block}")]
    [InlineData("mirrored blocks selected", "SelMirroredBlocks")]
    [InlineData("a", "TestSdfCallback")]
    [InlineData("a", "TabPanelDockBars")]
    [InlineData("Panel Macro Editor", "TabPanels")]
    [InlineData("a", "Test76450")]
    [InlineData("a", "TestAddGuideNet", "0,0,0", "1,1,0", "")]
    [InlineData("a", "TestAddKeyboardShortcut")]
    [InlineData("a", "TestBillLightObjectAttributes")]
    [InlineData("a", "TestBrowseSystemColors")]
    [InlineData("a", "TestCapsuleFrame", "{text}")]
    [InlineData("Settings counter:", "TestChangeSettingsFile", "")]
    [InlineData("a", "TestCommandDialogButtons")]
    [InlineData("Content browser", "TestContentInstanceBrowser")]
    [InlineData("General Display Property Success", "TestRalroNo7")]
    [InlineData("a", "TestCreateMeshForSurfaceCommand", "{brep}")]
    [InlineData("a", "TestDecals", "{brep}")]
    [InlineData("a", "TestDelayedAdvancedSetting")]
    [InlineData("a", "TestDocRsSetters")]
    [InlineData("a", "TestETODragStrength")]
    [InlineData("a", "TestDumpBitmaps", "16")]
    [InlineData("a", "TestDumpSvgs")]
    [InlineData("a", "TestETODisplayPropertiesPanel")]
    [InlineData("a", "testFixNoisyPoles", "{brep}:f0")]
    [InlineData("ok:", "TestFontDialogAc")]
    [InlineData("a", "TestFontPicker")]
    [InlineData("a", "TestHatchAttributesV8", "{hatch}")]
    [InlineData("Under construction.", "TestManageNativePtr")]
    [InlineData("MDI client test", "TestMdiClient")]
    [InlineData("packages/8.0/ghi/1.0.0", "TestMergeSearchPaths")]
    [InlineData("a", "TestMultiDocPanel")]
    [InlineData("a", "TestCL2")]
    [InlineData("panel(s) floating", "TestNewFloatingPanel")]
    [InlineData("a", "TestNewPanelSystem")]
    [InlineData("a", "TestObjectLinetypeScale", "{line}")]
    [InlineData("a", "TestOverrideSplashSettings")]
    [InlineData("a", "TestPackageManagerCheckForUpdates")]
    [InlineData("a", "TestPackageManagerClearUserDataIgnoreList")]
    [InlineData("Package Manager install directory", "TestPackageManagerDebugFolder")]
    [InlineData("a", "TestPanelSnap", "SoftSnap")]
    [InlineData("a", "TestParallelReflected")]
    [InlineData("a", "TestPenStyle", "{line}")]
    [InlineData("No printer hardware was found", "TestPrintHardwareList")]
    [InlineData("a", "TestQuasarenMeshPolyline", "0,0,0", "4,0,0", "4,4,0", "0,0,0")]
    [InlineData("a", "TestQuasarenMeshPolylineAndHoles", "{square}")]
    [InlineData("a", "TestQuasarenMeshPolylineEx", "{square}")]
    [InlineData("a", "TestQuasarenMeshPolylineEx2", "{square} {open}")]
    [InlineData("a", "TestQuasarenConvexHull2D2", "{p1} {p2} {p3}")]
    [InlineData("a", "TestQuasarenEnclosingCircle", "{p1} {p2} {p3}")]
    [InlineData("a", "TestQuasarenEnclosingTriangle", "{p1} {p2} {p3}")]
    [InlineData("RH87592 Property Success", "TestRH87592")]
    [InlineData("General Display Property Success", "TestRalroNo6")]
    [InlineData("a", "TestRhinoUiViewControl")]
    [InlineData("a", "TestSectionOnlyViewport")]
    [InlineData("a", "TestSectionStyleLinetype", "{brep}")]
    [InlineData("a", "TestSectionsV8", "{brep}")]
    [InlineData("a", "TestSelectiveClipping", "ByObject", "{brep}")]
    [InlineData("a", "TestShowRhinoUiDialogPanels")]
    [InlineData("a", "TestShowTestAnnotationPropertiesPanel", "Yes")]
    [InlineData("a", "TestShrinkWrapRhinoCommon", "{mesh}")]
    [InlineData("a", "SplashCards", "ShowCards=No", "")]
    [InlineData("Progress: test progress", "TestStatusBarProgressMeter")]
    [InlineData("a", "TestSystemColors")]
    [InlineData("a", "TestToPolyline", "{line}")]
    [InlineData("Left sidebar", "TestToggleDockSites")]
    [InlineData("spell checking", "TestToggleSpellCheckOnAnnotationText")]
    [InlineData("a", "TestToolbarDebugging")]
    [InlineData("a", "TestTrav", "{mesh}")]
    [InlineData("a", "TestUseDotNetObjectProperties")]
    [InlineData("a", "TestVelnefen2")]
    [InlineData("a", "TestViewportTextEditor")]
    [InlineData("a", "TreeGridViewCellFormatTest")]
    public void DeveloperCommandRuns(string expected, params string[] lines)
    {
      var output = Run(Scene(), lines);
      File.AppendAllText("/tmp/devtests.log", $"==== {string.Join(" | ", lines)}\n{output}\n");
      Assert.DoesNotContain("Command failed", output);
      Assert.DoesNotContain("Unknown command", output);
      Assert.Contains(expected, output);
    }
  }
}

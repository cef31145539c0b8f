/*
 * Tests for commands that take file paths, folders, clipboard data, panel buttons and prompts, all
 * typed into Session.Run, with each result checked in the document, in persistent settings, on
 * disk or in the output text. Temp gives every test its own path under the temp folder so that
 * runs don't collide.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace Commands.Tests
{
  /// <summary>Jobs that go through the stand-in host's file and folder dialogs, clipboard, panels and prompts.</summary>
  public class HostDialogTests
  {
    /// <summary>
    /// The new Guid makes each name unique, so files left over from earlier runs can't be picked
    /// up.
    /// </summary>
    static string Temp(string name) => Path.Combine(Path.GetTempPath(), "a15-" + Guid.NewGuid().ToString("N") + name);

    [Fact]
    public void PackageManagerInstallsBrowsedPackageFile()
    {
      var dir = Directory.CreateDirectory(Temp("")).FullName;
      File.WriteAllText(Path.Combine(dir, "manifest.json"), "{\"name\":\"a15browse\",\"version\":\"3.1.0\",\"description\":\"d\",\"guid\":\"\"}");
      var yak = dir + ".yak";
      // The zip archive of the folder holding the manifest is the package file that Browse is
      // given.
      ZipFile.CreateFromDirectory(dir, yak);
      Assert.Contains("Successfully installed a15browse (3.1.0)", Session.Run("-PackageManager", "Install", "Browse", yak));
      // not on the package source: the package manager window of later tests can't list it
      Directory.Delete(Path.Combine(Rhino.Runtime.HostUtils.AutoInstallPlugInFolder(true), "a15browse"), true);
    }

    [Fact]
    public void WindowLayoutImportsBrowsedFile()
    {
      var file = Temp(".rhw");
      // The first line names the layout, and each following line names one of its views.
      File.WriteAllLines(file, new[] { "name=A15 Imported", "Top" });
      Assert.Contains("Window layout \"A15 Imported\" imported.", Session.Run("-WindowLayout", "Import", "Browse", file, ""));
      Assert.Equal(new[] { "Top" }, Rhino.UI.Internal.TabPanels.WindowLayouts.FromName("A15 Imported").ViewNames);
    }

    [Fact]
    public void TestOverrideSplashSettingsStoresTypedFile()
    {
      var file = Temp(".json");
      Session.Run("TestOverrideSplashSettings", file);
      var settings = PersistentSettings.FromPlugInId(new Guid("22b59a32-7fa8-45a9-940c-8e04d58cb3a9"));
      // The typed path is stored unchanged under the plug-in's persistent settings.
      Assert.Equal(file, settings.GetString("Rhino.Splash.SettingsOverride"));
    }

    [Fact]
    public void RecordAnimationTakesTypedTargetFolder()
    {
      var doc = Session.NewDocument();
      var animation = doc.AnimationProperties;
      // A single frame with the camera at 10,0,0 looking at the origin, written back to the
      // document before the command runs.
      animation.FrameCount = 1;
      animation.CameraPoints = new[] { new Point3d(10, 0, 0) };
      animation.TargetPoints = new[] { Point3d.Origin };
      doc.AnimationProperties = animation;
      var folder = Temp("frames");
      Session.Run("RecordAnimation", "TargetFolder", folder, "");
      Assert.Equal(folder, doc.AnimationProperties.FolderName);
      // The command creates the typed target folder.
      Assert.True(Directory.Exists(folder));
    }

    [Fact]
    public void SvgCopiedByCallbackIsOnTheSystemClipboard() =>
      Assert.Contains("image/svg+xml", Session.Run("Callback", "SvgClipboard", "svg=<svg/>", "", "TestClipBoardFormats"));

    [Fact]
    public void MeshRepairPageFollowsNextAndBack()
    {
      var doc = Session.NewDocument();
      var id = doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(Point3d.Origin, new Point3d(1, 1, 1)), 1, 1, 1));
      // Check, Next, Next, then Back should land one page after the first page.
      Session.Run("MeshRepair", "PanelButton", "MeshRepairPanel", "CheckMeshCommand", id.ToString(),
        "PanelButton", "MeshRepairPanel", "NextCommand", "PanelButton", "MeshRepairPanel", "NextCommand",
        "PanelButton", "MeshRepairPanel", "BackCommand");
      var panel = (Eto.Forms.Scrollable)Rhino.UI.Panels.GetPanel(global::Commands.UI.MeshRepair.MeshRepairPanel.PanelId);
      Assert.Equal("MeshRepairPanel1", panel.Content.GetType().Name);
    }

    [Fact]
    public void TestSectionOnlyViewportSwitchesBack()
    {
      var viewport = Session.NewDocument().Views.ActiveView.ActiveViewport;
      Session.Run("TestSectionOnlyViewport");
      Assert.Equal(ViewSectionBehavior.SectionOnly, viewport.SectionBehavior);
      // A second run toggles the viewport back to its previous behaviour.
      Session.Run("TestSectionOnlyViewport");
      Assert.Equal(ViewSectionBehavior.ClipAndSection, viewport.SectionBehavior);
    }

    [Fact]
    public void RibbonOffsetRefusesOpenLine()
    {
      var doc = Session.NewDocument();
      // An open line is not accepted; Escape then cancels, so the document keeps only the line.
      Assert.Contains("No objects of the wanted kind were found.", Session.Run("Line", "0,0,0", "5,0,0", "RibbonOffset", "All", "Escape"));
      Assert.Single(doc.Objects);
    }

    [Fact]
    public void ShowLayoutDialogTakesWholeNumberPageSize()
    {
      var doc = Session.NewDocument();
      var output = Session.Run("Callback", "ShowLayoutDialog", $"doc={doc.RuntimeSerialNumber}", "pageWidthMM=420", "pageHeightMM=297", "");
      // Carriage returns are stripped so the expected "\n"-joined lines match on any line-ending
      // convention.
      Assert.Contains("pageWidthMM=420\npageHeightMM=297\nresult=0", output.Replace("\r", ""));
    }
  }
}

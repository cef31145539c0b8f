/*
 * Tests for commands whose input comes from other commands run in the same Session.Run call:
 * layers and lights, hatches, extrusions, decals, textures in material slots, an animation path
 * and an imported OBJ mesh. Added takes the id of the last object the output reports, which is the
 * one the test goes on to inspect. MeshBox and TexturedMeshBox build the mesh fixture that the
 * texture-mapping tests share.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace Commands.Tests
{
  /// <summary>The jobs whose input the host's own commands make: lights, hatches, extrusions, decals,
  /// textures in material slots, an animation set-up and imported meshes.</summary>
  public class HostInputTests
  {
    /// <summary>
    /// Always the active document, so it refers to whatever Session.NewDocument last made.
    /// </summary>
    static RhinoDoc Doc => RhinoDoc.ActiveDoc;
    /// <summary>
    /// Takes the last "Added" id in the output, so an earlier object in the same run (the circle
    /// before a hatch, say) is skipped.
    /// </summary>
    static string Added(string output) => Regex.Matches(output, @"Added \w+ ([0-9a-f-]{36})").Cast<Match>().Last().Groups[1].Value;

    [Fact]
    public void BillLightObjectAttributesMovesTheLightToLayerZero()
    {
      Session.NewDocument();
      // The Lights layer is made first, so the light is added on a layer other than 0.
      var id = Added(Session.Run("Layer", "Lights", "Light", "1,2,3"));
      Session.Run("TestBillLightObjectAttributes");
      Assert.Equal(0, Doc.Objects.FindId(new Guid(id)).Attributes.LayerIndex);
    }

    [Fact]
    public void HatchAttributesSetBackgroundFillAndBoundaryVisibility()
    {
      Session.NewDocument();
      // The last added object is the hatch, not the circle it was made from.
      var id = Added(Session.Run("Circle", "0,0,0", "2", "Hatch", "All", ""));
      Session.Run("TestHatchAttributesV8", id, "BackgroundFill", "255,0,0", "BoundaryVisible", "");
      var attributes = Doc.Objects.FindId(new Guid(id)).Attributes;
      Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), attributes.HatchBackgroundFillColor.ToArgb());
      Assert.True(attributes.HatchBoundaryVisible);
    }

    [Fact]
    public void CreateMeshForSurfaceMeshesEachExtrusion()
    {
      Session.NewDocument();
      Session.Run("Circle", "0,0,0", "2", "Circle", "10,0,0", "1", "ExtrudeCrv", "All", "5", "SelAll", "TestCreateMeshForSurfaceCommand", "", "");
      var boxes = Doc.Objects.Where(o => o.Geometry is Extrusion).Select(o => o.GetBoundingBox().Max);
      // Extrusions and meshes are compared in document order, so mesh n must have the same max
      // corner as extrusion n.
      Assert.Equal(boxes, Doc.Objects.Where(o => o.Geometry is Mesh).Select(o => o.GetBoundingBox().Max));
      Session.NewDocument();
      // With nothing selected the command prompts, and "All" picks the one extrusion.
      Session.Run("Circle", "0,0,0", "2", "ExtrudeCrv", "All", "5", "SelNone", "TestCreateMeshForSurfaceCommand", "All", "");
      Assert.Single(Doc.Objects.Where(o => o.Geometry is Mesh));
    }

    [Fact]
    public void DecalsPrintTheDecalOfTheObject()
    {
      Session.NewDocument();
      var id = Added(Session.Run("Box", "0,0,0", "2,2,2"));
      Session.Run("Decal", id, "wood.png", "Spherical", "1,2,3");
      // Single asserts that the box has exactly one decal; its CRC is the value the test output
      // must echo.
      var crc = Doc.Objects.FindId(new Guid(id)).Attributes.Decals.Single().CRC;
      var all = Session.Run("TestDecals", id);
      // The spaces after each label are part of the expected output layout.
      Assert.Contains($"CRC:          {crc}", all);
      Assert.Contains("Mapping:      Spherical", all);
      Assert.Contains("Origin:       1,2,3", all);
      // A box without a decal must not make the ownership command fail.
      Assert.DoesNotContain("Command failed", Session.Run("TestDecalOwnership", Added(Session.Run("Box", "5,5,5", "6,6,6"))));
      var first = Session.Run("TestDecalOwnership", id);
      Assert.Contains($"CRC:        {crc}", first);
      Assert.Contains("Mapping:    Spherical", first);
      Assert.Contains("Origin:     1,2,3", first);
    }

    static string MeshBox()
    {
      Session.NewDocument();
      // Takes the first id in the output, which is the new mesh box's id.
      return Regex.Match(Session.Run("MeshBox", "0,0,0", "2,2,2"), "[0-9a-f-]{36}").Value;
    }

    /// <summary>A mesh box with a bitmap file in its material's bump slot and a plug-in's hatch texture in its bitmap slot.</summary>
    static string TexturedMeshBox()
    {
      var id = MeshBox();
      // The bump slot gets a bitmap file and the bitmap slot gets the plug-in texture.
      Session.Run("SetTexture", id, "Bump", "bump.png", "SetTexture", id, "Bitmap", "HatchBumpTexture");
      return id;
    }

    [Fact]
    public void TextureProjectionPrintsTheModeOfEachTexture()
    {
      var output = Session.Run("TestRHCTextureProjection", TexturedMeshBox());
      // The two textures report two different projection modes.
      Assert.Contains("Projection mode is ExplicitMapping", output);
      Assert.Contains("Projection mode is WcsBox", output);
    }

    [Fact]
    public void MeshCachedTCsPrintTheCoordinatesOfEachTexture()
    {
      var id = TexturedMeshBox();
      var output = Session.Run("TestRHCMeshCachedTCs", id);
      // Both textures give a line with count 8 and the id of the mapping on channel 1.
      Assert.Equal(2, Regex.Matches(output, $"Count 8, Id {Doc.Objects.FindId(new Guid(id)).GetTextureMapping(1).Id}").Count);
    }

    [Fact]
    public void UsedMappingChannelsReportTheBumpBitmap()
    {
      var output = Session.Run("TestRHCUsedMappingChannels", TexturedMeshBox());
      Assert.Contains("Bump texture uses mapping channel 1: PlaneMapping", output);
    }

    [Fact]
    public void EachRegisteredTextureHasItsOwnSimulation()
    {
      var id = MeshBox();
      // Escape cancels the prompt but still prints it, and the texture type names are listed
      // inside its parentheses.
      var prompt = Regex.Match(Session.Run("SetTexture", id, "Bump", "Escape"), @"texture type \( (.*) \)").Groups[1].Value;
      // Each type is set in turn and the simulation file named in its output is kept.
      var files = prompt.Split(' ').Select(type => Regex.Match(Session.Run("SetTexture", id, "Bump", type), "Simulation: file (.*),").Groups[1].Value).ToList();
      // Six of these file names start with "bump_" and are all different.
      Assert.Equal(6, files.Where(f => f.StartsWith("bump_")).Distinct().Count());
    }

    [Fact]
    public void RecordAnimationWritesOneImagePerFrameAndThePage()
    {
      Session.NewDocument();
      var folder = Path.Combine(Path.GetTempPath(), "animation-" + Guid.NewGuid().ToString("N"));
      var path = Added(Session.Run("Line", "0,-10,2", "10,-10,2"));
      var target = Added(Session.Run("Point", "5,0,0"));
      // The line at y = -10, z = 2 is the camera path, the point is the target, and "3" is the
      // frame count.
      Session.Run("SetAnimation", path, target, "3", "-RecordAnimation", "TargetFolder", folder, "");
      // Frame files are numbered from zero with five digits, so 3 frames give 00000 to 00002.
      Assert.Equal(new[] { "Animation_00000.png", "Animation_00001.png", "Animation_00002.png" }, Directory.GetFiles(folder, "*.png").Select(Path.GetFileName).OrderBy(f => f));
      Assert.Contains("var ImageCount = 3;", File.ReadAllText(Path.Combine(folder, "Animation.html")));
    }

    [Fact]
    public void TalvetoUnifiesTheFacesOfAnImportedMesh()
    {
      Session.NewDocument();
      var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".obj");
      // The second triangle runs the edge it shares with the first the same way: it faces down.
      File.WriteAllText(file, "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nf 1 2 3\nf 1 4 3\n");
      var id = Added(Session.Run("Import", file));
      Assert.Contains("Reversed the orientation of 1 faces.", Session.Run("TestTalveto_UMN", id));
      var mesh = (Mesh)Doc.Objects.FindId(new Guid(id)).Geometry;
      // Face normals are computed before they are read.
      mesh.FaceNormals.ComputeFaceNormals();
      // After the reversal every face normal's z has the same sign.
      Assert.Single(mesh.FaceNormals.Select(n => Math.Sign(n.Z)).Distinct());
    }
  }
}

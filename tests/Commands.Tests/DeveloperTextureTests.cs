/*
 * Runs material, texture mapping and render mesh commands on a single object and checks what they
 * leave in the active document. NewObject starts a new document for every test and returns the
 * added object, so Doc and the counts in each test cover only that object and what the command
 * adds. The object's id is typed as the command's pick, after any options. Box is a 2-unit cube
 * used by every test.
 */
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using Xunit;

namespace Commands.Tests
{
  /// <summary>The developer material, texture mapping and render mesh test commands.</summary>
  public class DeveloperTextureTests
  {
    /// <summary>
    /// This is re-read on each use because NewObject replaces the active document.
    /// </summary>
    static RhinoDoc Doc => RhinoDoc.ActiveDoc;
    static BoundingBox Box => new BoundingBox(new Point3d(0, 0, 0), new Point3d(2, 2, 2));

    static RhinoObject NewObject(GeometryBase g)
    {
      Session.NewDocument();
      // Looks the object up by the id that Add returns, so the caller gets the document's object.
      return Doc.Objects.FindId(Doc.Objects.Add(g));
    }

    /// <summary>A mesh box whose render material has a bitmap and a bump texture.</summary>
    static RhinoObject TexturedMesh()
    {
      var obj = NewObject(Mesh.CreateFromBox(Box, 1, 1, 1));
      var m = new Material();
      m.SetTexture(new Texture { FileName = "wood.png" }, TextureType.Bitmap);
      m.SetTexture(new Texture { FileName = "bump.png" }, TextureType.Bump);
      obj.RenderMaterial = RenderMaterial.CreateBasicMaterial(m, Doc);
      return obj;
    }

    [Fact]
    public void RdkMaterialSdkAssignsARedBasicMaterial()
    {
      var obj = NewObject(Brep.CreateFromBox(Box));
      Session.Run("TestRDKMaterialSDK", obj.Id.ToString());
      // Exactly one render material may exist, and the object must reference that same instance.
      Assert.Same(Doc.RenderMaterials.Single(), obj.Attributes.RenderMaterial);
      Assert.Equal(System.Drawing.Color.Red.ToArgb(), obj.GetMaterial(true).DiffuseColor.ToArgb());
    }

    [Fact]
    public void BrepFaceMaterialSetsEvenFacesToTheMaterialChannel()
    {
      var obj = NewObject(Brep.CreateFromBox(Box));
      Session.Run("TestRHCBrepFaceMaterial", obj.Id.ToString());
      var faces = ((BrepObject)obj).BrepGeometry.Faces;
      // For the six box faces, faces 0, 2 and 4 must get channel 1 and the others keep 0.
      Assert.Equal(new[] { 1, 0, 1, 0, 1, 0 }, Enumerable.Range(0, faces.Count).Select(i => faces[i].MaterialChannelIndex));
      Assert.Equal(2, Doc.RenderMaterials.Count);
      Assert.Equal(1, obj.GetMaterial(true).MaterialChannelIndexFromId(Doc.Materials[0].Id, false));
      Assert.Equal(System.Drawing.Color.Lime.ToArgb(), Doc.Materials[0].DiffuseColor.ToArgb());
    }

    [Fact]
    public void RepeatSetTextureMappingCopiesTheMappingToADuplicate()
    {
      var obj = NewObject(Mesh.CreateFromBox(Box, 1, 1, 1));
      // Channel 1 gets a custom mesh mapping first, so the command has a mapping to repeat.
      obj.SetTextureMapping(1, TextureMapping.CreateCustomMeshMapping((Mesh)obj.Geometry), Transform.Identity);
      var output = Session.Run("TestRHCRepeatSetTextureMapping", obj.Id.ToString());
      Assert.Contains("New Object Set rebuild TextureMapping AGAIN. Time:", output);
      // The duplicate is the last object, and its channel 1 must still hold a mesh mapping.
      Assert.Equal(TextureMappingType.MeshMappingPrimitive, Doc.Objects.Last().GetTextureMapping(1).MappingType);
    }

    [Fact]
    public void SetRenderMeshTCsAddsTexturedRenderMeshes()
    {
      var obj = NewObject(Brep.CreateFromBox(Box));
      Session.Run("TestRHCSetRenderMeshTCs", "Lazy", obj.Id.ToString());
      var meshes = Doc.Objects.Select(o => o.Geometry).OfType<Mesh>().ToList();
      // A box brep has six faces and six meshes are expected. Each must have exactly one texture
      // coordinate per vertex.
      Assert.Equal(6, meshes.Count);
      Assert.All(meshes, m => Assert.Equal(m.Vertices.Count, m.TextureCoordinateCount));
    }

    [Fact]
    public void TryGetMappingMeshAddsTheCustomMeshOrSaysWhy()
    {
      var obj = NewObject(Mesh.CreateFromBox(Box, 1, 1, 1));
      var id = obj.Id.ToString();
      // Channel 2 was never set, and channel 1 has no custom mesh until one is added two lines
      // below.
      Assert.Contains("Object does not have mapping channel 2", Session.Run("TestRHCTryGetMappingMesh", "Channel=2", id));
      Assert.Contains("There is no custom mapping mesh on texture mapping channel 1", Session.Run("TestRHCTryGetMappingMesh", id));
      obj.SetTextureMapping(1, TextureMapping.CreateCustomMeshMapping(Mesh.CreateFromBox(Box, 2, 2, 2)), Transform.Identity);
      Session.Run("TestRHCTryGetMappingMesh", id);
      // The count is the object itself plus the one mapping mesh that the command adds.
      Assert.Equal(2, Doc.Objects.Count());
    }

    [Fact]
    public void UnwrapMeshAddsPiecesWithTheObjectsAttributes()
    {
      var obj = NewObject(Brep.CreateFromBox(Box));
      obj.Attributes.Name = "source";
      Session.Run("TestRHCUnwrapMesh", obj.Id.ToString());
      // Six pieces are expected, each carrying the name copied from the source object.
      Assert.Equal(6, Doc.Objects.Count(o => o.Geometry is Mesh && o.Name == "source"));
    }

    [Fact]
    public void RenderMeshMappingReplacesTheChannelWithACustomMeshMapping()
    {
      var obj = NewObject(Mesh.CreateFromBox(Box, 1, 1, 1));
      Session.Run("TestRenderMeshMapping", "Unweld", obj.Id.ToString());
      var tm = obj.GetTextureMapping(1);
      Assert.Equal(TextureMappingType.MeshMappingPrimitive, tm.MappingType);
      Assert.True(tm.TryGetMappingMesh(out var mesh));
      // Six faces with 4 vertices each give 24, so no vertex is shared between faces.
      Assert.Equal(24, mesh.Vertices.Count);
    }
  }
}

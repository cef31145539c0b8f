/*
 * Gives alternating faces of one brep two different physically based materials. Two render
 * materials are created and converted to document materials. The second becomes the object's own
 * material and is given a material channel whose id is the first material's. Even-indexed faces
 * are then pointed at that channel, odd ones are cleared back to the object material, and the
 * edits are committed to the document object.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Display;
using Rhino.Render;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class TestRHCBrepFaceMaterialCommand : Rhino.Commands.Command
  {
    public TestRHCBrepFaceMaterialCommand()
    {
      _instance = this;
    }

    ///<summary>The only instance of the TestRHCBrepFaceMaterialCommand command.</summary>
    public static TestRHCBrepFaceMaterialCommand Instance
    {
      get { return _instance; }
    }

    public override string EnglishName
    {
      get { return "TestRHCBrepFaceMaterial"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ObjRef obj_ref = null;
      using (var go = new GetObject())
      {
        go.SetCommandPrompt("Select brep object to set face materials to");
        go.GeometryFilter = ObjectType.Brep;
        if (go.Get() != GetResult.Object)
          return go.CommandResult();

        obj_ref = go.Object(0);
      }

      BrepObject brepObject = doc.Objects.FindId(obj_ref.ObjectId) as BrepObject;
      if (brepObject != null)
      {
        RenderMaterial physMaterial = RenderContentType.NewContentFromTypeId(ContentUuids.PhysicallyBasedMaterialType, doc) as RenderMaterial;
        physMaterial.Fields.Set(ParameterNames.PhysicallyBased.BaseColor, Color4f.FromArgb(255.0f, 0.0f, 255.0f, 0.0f));
        physMaterial.Name = "Green PBR material";
        doc.RenderMaterials.Add(physMaterial);

        // The first material's table index is kept so that its Id can be read back from
        // doc.Materials once it has been added.
        Material firstMaterial = physMaterial.ToMaterial(RenderTexture.TextureGeneration.Allow);
        int add_ix = doc.Materials.Add(firstMaterial);

        physMaterial = RenderContentType.NewContentFromTypeId(ContentUuids.PhysicallyBasedMaterialType, doc) as RenderMaterial;
        physMaterial.Fields.Set(ParameterNames.PhysicallyBased.BaseColor, Color4f.FromArgb(255.0f, 255.0f, 0.0f, 255.0f));
        physMaterial.Name = "Magenta PBR material";
        doc.RenderMaterials.Add(physMaterial);

        Material secondMaterial = physMaterial.ToMaterial(RenderTexture.TextureGeneration.Allow);
        // The channel is registered on secondMaterial before that material is added to the table,
        // so the added material already carries a channel for the first material's id. Passing
        // true lets the id be added when it is absent.
        int material_channel_index = secondMaterial.MaterialChannelIndexFromId(doc.Materials[add_ix].Id, true);

        int second_ix = doc.Materials.Add(secondMaterial);
        brepObject.Attributes.MaterialIndex = second_ix;
        brepObject.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;

        // Set material channel index per face
        Brep brep = brepObject.BrepGeometry;
        for (int i = 0; i < brep.Faces.Count; i++)
        {
          // With five faces, faces 0, 2 and 4 use the channel (the green material), and faces 1
          // and 3 fall back to the object material (magenta).
          if (i % 2 == 0)
            brep.Faces[i].MaterialChannelIndex = material_channel_index;
          else
            brep.Faces[i].ClearMaterialChannelIndex();
        }

        // Writes the edited face channels and the changed attributes back to the document object.
        brepObject.CommitChanges();
      }

      return Result.Success;
    }

    private static TestRHCBrepFaceMaterialCommand _instance;
  }
}

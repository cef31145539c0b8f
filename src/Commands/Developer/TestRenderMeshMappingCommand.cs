using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Render;
using System;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class TestRenderMeshMappingCommand : Rhino.Commands.Command
  {
    public TestRenderMeshMappingCommand()
    {
      _instance = this;
    }
    public static TestRenderMeshMappingCommand Instance => _instance;

    public override string EnglishName => "TestRenderMeshMapping";

    /// <summary>
    /// For each selected object, bakes the mapping on the chosen channel into one joined render
    /// mesh. It then replaces that mapping with a custom mesh mapping built from the result.
    /// Objects without a mapping on the channel are left unchanged.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ObjRef[] obj_refs = null;
      OptionInteger channel_option = new OptionInteger(1); // Texturing channel 1 is usually default mapping...
      OptionToggle unweld_option = new OptionToggle(false, "No", "Yes");

      using (var go = new GetObject())
      {
        go.SetCommandPrompt("Select objects");
        go.GeometryFilter = ObjectType.Mesh | ObjectType.Brep | ObjectType.Extrusion;

        go.AddOptionInteger("Channel", ref channel_option);
        go.AddOptionToggle("Unweld", ref unweld_option);

        GetResult rc = GetResult.NoResult;
        // Changing an option prompts again instead of ending the selection.
        for (; ; )
        {
          rc = go.GetMultiple(0, 0);
          if (rc != GetResult.Option)
            break;
        }

        if (rc != GetResult.Object)
          return go.CommandResult();

        obj_refs = go.Objects();
      }

      int tm_channel = channel_option.CurrentValue;

      foreach (ObjRef obj_ref in obj_refs)
      {
        RhinoObject rhinoObject = doc.Objects.FindId(obj_ref.ObjectId);
        if (rhinoObject == null)
          continue;

        // See if object already has a mapping on channel. If it has, grab render mesh texture mapping transform and use to re-texture...
        Transform tnew;
        // tnew goes into SetTextureCoordinates, so the coordinates baked into the joined mesh
        // already carry it. The replacement mapping is therefore set with Transform.Identity so
        // tnew is not applied twice.
        TextureMapping tm = rhinoObject.GetTextureMapping(tm_channel, out tnew); // gets texture mapping from texture mapping channel.
        if (tm is null)
          continue; // no texture mapping channel: skip this object.

        // get object render meshes
        var meshes = rhinoObject.GetMeshes(MeshType.Render);

        // join them into just one render mesh
        var joined_mesh = new Mesh();
        // All render meshes are appended so each object gets a single mapping mesh. With Unweld
        // on, a zero angle tolerance splits shared vertices along creased edges, so each side can
        // hold its own coordinates. The false argument leaves normals unchanged.
        foreach (var m in meshes)
          joined_mesh.Append(m);

        // optionally unweld
        if (unweld_option.CurrentValue)
          joined_mesh.Unweld(0, false);

        // texture object mesh using texture mapping...
        joined_mesh.SetTextureCoordinates(tm, tnew, false);

        // use joined_mesh to create custom mapping...
        var custom_map = TextureMapping.CreateCustomMeshMapping(joined_mesh);

        // ...and change objects texture mapping on channel.
        rhinoObject.SetTextureMapping(tm_channel, custom_map, Transform.Identity);
      }

      return Result.Success;
    }
    private static TestRenderMeshMappingCommand _instance;
  }
}

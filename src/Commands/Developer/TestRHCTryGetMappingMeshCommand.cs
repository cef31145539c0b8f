/*
 * Adds to the document the custom mapping mesh stored on a chosen texture mapping channel of the
 * selected object. The user picks one mesh, brep or extrusion and may change the channel (default
 * 1). The object's mapping on that channel is fetched. If it holds a mapping mesh, that mesh
 * becomes a new document object; otherwise a message says which lookup failed.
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
  public class TestRHCTryGetMappingMeshCommand : Rhino.Commands.Command
  {
    public TestRHCTryGetMappingMeshCommand()
    {
      _instance = this;
    }

    ///<summary>The only instance of the TestRHCTryGetMappingMeshCommand command.</summary>
    public static TestRHCTryGetMappingMeshCommand Instance
    {
      get { return _instance; }
    }

    public override string EnglishName
    {
      get { return "TestRHCTryGetMappingMesh"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ObjRef obj_ref = null;
      OptionInteger channel_option = new OptionInteger(1);
      using (var go = new GetObject())
      {
        go.SetCommandPrompt("Select object to get custom mapping mesh from");
        go.GeometryFilter = ObjectType.Mesh | ObjectType.Brep | ObjectType.Extrusion;

        go.AddOptionInteger("Channel", ref channel_option);

        GetResult rc = GetResult.NoResult;
        // Changing the Channel option returns GetResult.Option, so the prompt repeats until an
        // object is picked or the get ends otherwise.
        for (; ; )
        {
          rc = go.Get();
          if (rc != GetResult.Option)
            break;
        }

        if (rc != GetResult.Object)
          return go.CommandResult();

        obj_ref = go.Object(0);
      }

      int tm_channel = channel_option.CurrentValue;

      RhinoObject rhinoObject = doc.Objects.FindId(obj_ref.ObjectId);
      if (rhinoObject != null)
      {
        TextureMapping tm = rhinoObject.GetTextureMapping(tm_channel); // Gets texture mapping from channel with id
        if (null != tm)
        {
          Mesh mapping_mesh;
          // Mappings without a mapping mesh return false here. That gives the "no custom mapping
          // mesh" message rather than the "does not have mapping channel" one.
          if (tm.TryGetMappingMesh(out mapping_mesh))
            doc.Objects.AddMesh(mapping_mesh);
          else
            RhinoApp.WriteLine("There is no custom mapping mesh on texture mapping channel {0}", tm_channel);
        }
        else
          RhinoApp.WriteLine("Object does not have mapping channel {0}", tm_channel);
      }

      return Result.Success;
    }

    private static TestRHCTryGetMappingMeshCommand _instance;
  }
}

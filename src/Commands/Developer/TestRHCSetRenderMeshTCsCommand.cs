/*
 * Adds copies of the selected objects' render meshes to the document, optionally recomputing their
 * texture coordinates first. Options choose the mapping channel (default 1), whether to set
 * coordinates, and a lazy flag passed through to Mesh.SetTextureCoordinates. The object's mapping
 * on that channel, together with its transform, drives the new coordinates.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Render;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class TestRHCSetRenderMeshTCsCommand : Rhino.Commands.Command
  {
    public TestRHCSetRenderMeshTCsCommand()
    {
      _instance = this;
    }

    ///<summary>The only instance of the TestRHCSetRenderMeshTCsCommand command.</summary>
    public static TestRHCSetRenderMeshTCsCommand Instance
    {
      get { return _instance; }
    }

    public override string EnglishName
    {
      get { return "TestRHCSetRenderMeshTCs"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ObjRef[] obj_refs = null;
      OptionInteger channel_option = new OptionInteger(1);
      OptionToggle set_tcs_option = new OptionToggle(true, "No", "Yes");
      OptionToggle lazy_option = new OptionToggle(true, "No", "Yes");

      using (var go = new GetObject())
      {
        go.SetCommandPrompt("Select objects");
        go.GeometryFilter = ObjectType.Mesh | ObjectType.Brep | ObjectType.Extrusion;

        go.AddOptionInteger("Channel", ref channel_option);
        go.AddOptionToggle("SetTextureCoordinates", ref set_tcs_option);
        go.AddOptionToggle("Lazy", ref lazy_option);

        GetResult rc = GetResult.NoResult;
        // Picking an option returns GetResult.Option, so the selection is asked for again until
        // objects are picked or the get ends some other way.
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

        Mesh[] meshes = rhinoObject.GetMeshes(MeshType.Render);

        if (meshes != null)
        {
          // When the toggle is No, or the object has no mapping on the channel, the meshes are
          // added with their existing coordinates.
          if (set_tcs_option.CurrentValue == true)
          {
            Transform xform;
            TextureMapping tm = rhinoObject.GetTextureMapping(tm_channel, out xform);

            if (tm != null)
            {
              foreach (Mesh m in meshes)
                m.SetTextureCoordinates(tm, xform, lazy_option.CurrentValue);
            }
          }

          // Each mesh is added as a new object with default attributes, alongside the original
          // object.
          foreach (Mesh m in meshes)
            doc.Objects.AddMesh(m);
        }
      }

      return Result.Success;
    }

    private static TestRHCSetRenderMeshTCsCommand _instance;
  }
}

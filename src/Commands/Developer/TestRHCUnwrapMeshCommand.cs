/*
 * Runs an LSCM unwrap over the selected object's render meshes and adds the resulting pieces with
 * the object's attributes. Each render mesh is first exploded at unwelded edges, and all pieces
 * are unwrapped together by one MeshUnwrapper.
 */
using System.Collections.Generic;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class TestRHCUnwrapMeshCommand : Rhino.Commands.Command
  {
    public TestRHCUnwrapMeshCommand()
    {
      _instance = this;
    }

    ///<summary>The only instance of the TestRHCUnwrapMeshCommand command.</summary>
    public static TestRHCUnwrapMeshCommand Instance
    {
      get { return _instance; }
    }

    public override string EnglishName
    {
      get { return "TestRHCUnwrapMesh"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ObjRef obj_ref = null;
      using (var go = new GetObject())
      {
        go.SetCommandPrompt("Select object");
        go.GeometryFilter = ObjectType.Mesh | ObjectType.Brep | ObjectType.Extrusion;
        if (go.Get() != GetResult.Object)
          return go.CommandResult();

        obj_ref = go.Object(0);
      }

      RhinoObject rhinoObject = doc.Objects.FindId(obj_ref.ObjectId);
      if (rhinoObject != null)
      {
        List<Mesh> flat_meshes = new List<Mesh>();

        Mesh[] unwrap_rms = rhinoObject.GetMeshes(MeshType.Render);

        foreach (Mesh m in unwrap_rms)
        {
          // A render mesh made of two regions joined only by unwelded edges contributes two
          // separate pieces to the unwrap.
          Mesh[] exploded_meshes = m.ExplodeAtUnweldedEdges();

          foreach (Mesh exploded_m in exploded_meshes)
            flat_meshes.Add(exploded_m);
        }

        MeshUnwrapper mesh_unwrapper = new MeshUnwrapper(flat_meshes);

        // If the unwrap reports failure, nothing is added.
        if (mesh_unwrapper.Unwrap(MeshUnwrapMethod.LSCM))
        {
          foreach (Mesh m in flat_meshes)
          {
            m.ClearSurfaceData();

            // Pieces that fail the validity check after ClearSurfaceData are skipped.
            if (m.IsValidWithLog(out string log))
              doc.Objects.AddMesh(m, rhinoObject.Attributes);
          }
        }
      }

      return Result.Success;
    }

    private static TestRHCUnwrapMeshCommand _instance;
  }
}

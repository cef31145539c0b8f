/*
 * Prints the cached texture coordinates that a selected object's material produces on each of its
 * render meshes. For each mesh, coordinates are first computed and cached from the object and its
 * material. They are then read back once per non-null texture of that material, and each set's
 * count and mapping id are written to the command line.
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
  public class TestRHCMeshCachedTCsCommand : Rhino.Commands.Command
  {
    public TestRHCMeshCachedTCsCommand()
    {
      _instance = this;
    }

    ///<summary>The only instance of the TestRHCMeshCachedTCsCommand command.</summary>
    public static TestRHCMeshCachedTCsCommand Instance
    {
      get { return _instance; }
    }

    public override string EnglishName
    {
      get { return "TestRHCMeshCachedTCs"; }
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
        Mesh[] meshes = rhinoObject.GetMeshes(MeshType.Render);
        // A null mesh array ends the command without output.
        if (meshes != null)
        {
          Material material = rhinoObject.GetMaterial(true);

          if (material != null)
          {
            foreach (Mesh m in meshes)
            {
              // Apply the cached texture mapping to just this mesh
              m.SetCachedTextureCoordinatesFromMaterial(rhinoObject, material);

              // Print the individual tcs that have been applied
              CachedTextureCoordinates[] cts = new CachedTextureCoordinates[32];
              int cnt = 0;
              Texture[] textures = material.GetTextures();

              foreach(Texture t in textures)
              {
                if (t != null)
                  cts[cnt++] = m.GetCachedTextureCoordinates(rhinoObject, t);
              }

              for (int i = 0; i < cnt; i++)
              {
                // A texture with no cached set for this mesh yields a null entry, which is
                // reported rather than skipped.
                if (cts[i] != null)
                  RhinoApp.WriteLine("Count {0}, Id {1}", cts[i].Count, cts[i].MappingId);
                else
                  RhinoApp.WriteLine("null entry");
              }
            }
          }
        }
      }

      return Result.Success;
    }

    private static TestRHCMeshCachedTCsCommand _instance;
  }
}

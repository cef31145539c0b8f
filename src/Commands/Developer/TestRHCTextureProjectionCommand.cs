/*
 * Prints the projection mode of every non-null texture on the selected object's material. It then
 * sets the ProjectionMode of a fresh Texture to several values in turn.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class TestRHCTextureProjectionCommand : Rhino.Commands.Command
  {
    public TestRHCTextureProjectionCommand()
    {
      _instance = this;
    }

    ///<summary>The only instance of the TestRHCTextureProjectionCommand command.</summary>
    public static TestRHCTextureProjectionCommand Instance
    {
      get { return _instance; }
    }

    public override string EnglishName
    {
      get { return "TestRHCTextureProjection"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ObjRef obj_ref = null;
      using (var go = new GetObject())
      {
        go.SetCommandPrompt("Select object");
        go.GeometryFilter = ObjectType.Mesh | ObjectType.Brep | ObjectType.Extrusion;
        // Cancelling or failing the pick returns the getter's result, so nothing is printed and
        // the test texture is never created.
        if (go.Get() != GetResult.Object)
          return go.CommandResult();

        obj_ref = go.Object(0);
      }

      RhinoObject rhinoObject = doc.Objects.FindId(obj_ref.ObjectId);
      if (rhinoObject != null)
      {
        // Without a material nothing is printed, but the Texture property steps below still run.
        Material material = rhinoObject.GetMaterial(true);

        if (material != null)
        {
          Texture[] textures = material.GetTextures();

          foreach (Texture texture in textures)
          {
            if (texture != null)
            {
              TextureProjectionModes projectionMode = texture.ProjectionMode;
              bool wcs_proj = texture.WcsProjected;
              bool wcs_box_proj = texture.WcsBoxProjected;

              RhinoApp.WriteLine("Projection mode is " + projectionMode.ToString());
            }
          }
        }
      }

      // This Texture belongs to no material or document. The assignments run whether or not an
      // object was found, and the last one leaves the mode at Object.
      Texture t = new Texture();

      t.ProjectionMode = TextureProjectionModes.Object;

      t.ProjectionMode = TextureProjectionModes.Parametric;

      t.ProjectionMode = TextureProjectionModes.ExplicitMapping;

      t.ProjectionMode = TextureProjectionModes.Object;


      return Result.Success;
    }

    private static TestRHCTextureProjectionCommand _instance;
  }
}

/*
 * Asks the user to pick one object, then builds a basic render material from a red,
 * half-reflective Material. It adds that material to the document's render materials and assigns
 * it to the picked object.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.Input;
using Rhino.DocObjects;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class TestRDKMaterialSDK : Command
  {
    public override string EnglishName => "TestRDKMaterialSDK";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ObjRef obj_ref;
      var rc = RhinoGet.GetOneObject("Select object", false, ObjectType.AnyObject, out obj_ref);
      // Any result other than Success, including a cancel, ends the command as Failure.
      if (rc != Result.Success)
        return Result.Failure;

      Rhino.DocObjects.Material m = new Rhino.DocObjects.Material();
      m.DiffuseColor = System.Drawing.Color.Red;
      m.Reflectivity = 0.5;
      RenderMaterial rm = Rhino.Render.RenderMaterial.CreateBasicMaterial(m, doc);

      doc.RenderMaterials.Add(rm);
      var ro = obj_ref.Object();
      ro.RenderMaterial = rm;
      // Writes the new material assignment back to the document object.
      ro.CommitChanges();

      return Result.Success;
    }
  }
}

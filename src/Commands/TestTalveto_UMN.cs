/*
 * A hidden test command that makes the face normals of one selected mesh consistent. It works on a
 * copy and replaces the document object only when some faces were actually reversed.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace Commands.Commands
{
  [System.Runtime.InteropServices.Guid("C35A07C5-B8E8-4E24-B25F-9F84A9C25CB6")]
  [CommandStyle(Style.Hidden)]
  public class TestTalveto_UMN : Command
  {
    public TestTalveto_UMN()
    {
      _instance = this;
    }

    private static TestTalveto_UMN _instance;

    ///<summary>The only instance of the TestTalveto_UMN command.</summary>
    public static TestTalveto_UMN Instance => _instance;

    public override string EnglishName => nameof(TestTalveto_UMN);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ObjRef objref;
      Result rc = RhinoGet.GetOneObject("Select mesh to unify normals", false, ObjectType.Mesh, out objref);
      if (rc != Result.Success)
        return rc;
      Mesh input = objref.Mesh();
      if (input == null)
        return Result.Failure;
      // Working on a duplicate leaves the document mesh untouched when no face needs flipping.
      Mesh mesh = input.DuplicateMesh();
      mesh.Unweld(180, true);
      // UnifyNormals returns how many faces it reversed. Zero means nothing changed, so no replace
      // or redraw happens.
      var reversed = mesh.UnifyNormals();

      if (reversed == 0)
      {
        RhinoApp.WriteLine("All face normals are already oriented in the same direction.");
      }
      else
      {
        // Compute vertex normals so they are the average of adjacent reversed or not-reversed face normals.
        mesh.Normals.ComputeNormals();

        // Replace keeps the same object id, then the views are redrawn to show the flipped faces.
        doc.Objects.Replace(objref.ObjectId, mesh);
        doc.Views.Redraw();
        RhinoApp.WriteLine("Reversed the orientation of {0} faces.", reversed);
      }

      return Result.Success;
    }
  }
}

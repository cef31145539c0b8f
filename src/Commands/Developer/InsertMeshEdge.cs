/*
 * Hidden test command that splits a selected quad mesh face into two triangles along its A–C
 * diagonal and replaces the mesh object in the document; a triangle face is reported and the
 * command fails.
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
  [CommandStyle(Style.Hidden)]
  public class InsertMeshEdge : Command
  {
    public override string EnglishName => "TestInsertMeshEdge";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var gm = new GetObject();
      gm.SetCommandPrompt("Select a mesh face");
      gm.SubObjectSelect = true;
      gm.GeometryFilter = ObjectType.MeshFace;
      gm.Get();
      if (gm.CommandResult() != Result.Success)
        return gm.CommandResult();

      ObjRef objref = gm.Object(0);
      var faceIndex = objref.GeometryComponentIndex.Index;
      var objectId = objref.ObjectId;

      var mesh = objref.Mesh();
      var face = mesh.Faces[faceIndex];
      if (face.IsTriangle)
      {
        RhinoApp.WriteLine("Got a tri face");
        return Result.Failure;
      }

      RhinoApp.WriteLine("Got a quad face");
      // Quad A,B,C,D becomes triangles A,B,C and A,C,D. They are appended after the existing
      // faces, so faceIndex still names the quad when it is deleted below.
      mesh.Faces.AddFace(face.A, face.B, face.C);
      mesh.Faces.AddFace(face.A, face.C, face.D);

      mesh.Faces.DeleteFaces(new List<int>() { faceIndex });

      mesh.Normals.ComputeNormals();
      mesh.Compact();
      doc.Objects.Replace(objectId, mesh);
      doc.Views.Redraw();
      RhinoApp.WriteLine("Oh, Hello Rhino");
      return Result.Success;
    }
  }
}

/*
 * Hidden command that labels a picked mesh, or the control net of a picked SubD, with text dots.
 * Each ngon with at least five boundary vertices gets an orange dot at the average of those
 * vertices, showing the ngon's face count. When NGonsOnly is No, each face outside any ngon also
 * gets a dot with its vertex count, blue for triangles and green for quads.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestTrav : Command
  {
    public override string EnglishName
    {
      get { return "TestTrav"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var textDotAttributes = new ObjectAttributes
      {
        ObjectColor = Eto.Drawing.Colors.Orange.ToSystemDrawing(),
        ColorSource = ObjectColorSource.ColorFromObject
      };
      var triDotAttributes = new ObjectAttributes
      {
        ObjectColor = Eto.Drawing.Colors.Blue.ToSystemDrawing(),
        ColorSource = ObjectColorSource.ColorFromObject
      };

      var quadDotAttributes = new ObjectAttributes
      {
        ObjectColor = Eto.Drawing.Colors.Green.ToSystemDrawing(),
        ColorSource = ObjectColorSource.ColorFromObject
      };

      // The toggle starts true, which shows as Yes, so by default only ngon dots are added;
      // setting NGonsOnly to No labels the plain faces too.
      var showTriDots = new OptionToggle(true, "No", "Yes");

      var go = new GetObject();
      go.SetCommandPrompt("Select a Mesh or SubD object");
      go.GeometryFilter = ObjectType.Mesh | ObjectType.SubD;
      go.AddOptionToggle("NGonsOnly", ref showTriDots);
      while (go.Get() == GetResult.Option) ;

      // The prompt repeats after each option click. Any final result other than Success, such as a
      // cancel, is returned as is.
      if (go.CommandResult() != Result.Success)
        return go.CommandResult();

      var objRef = go.Object(0);
      var mesh = objRef.Mesh();
      var subd = objRef.SubD();
      // A SubD is replaced by a mesh built from its control net, so the dots sit on control-net
      // faces.
      if (subd != null)
        mesh = Mesh.CreateFromSubDControlNet(subd);

      if (mesh == null)
        return Result.Cancel;


      foreach (var ngon in mesh.Ngons)
      {
        Point3d pt = Point3d.Origin;

        // Example: boundary vertices (0,0,0), (2,0,0), (2,2,0), (1,3,0), (0,2,0) sum to (5,7,0),
        // and dividing by 5 places the dot at (1,1.4,0).
        if(ngon.BoundaryVertexCount >= 5)
        {
          foreach (uint bv in ngon.BoundaryVertexIndexList())
            pt += mesh.Vertices[(int)bv];
          pt /= (double)ngon.BoundaryVertexIndexList().Length;

          var textDot = new TextDot($"{ngon.FaceCount}", pt);
          doc.Objects.AddTextDot(textDot, textDotAttributes);
        }
        
      }

      if(!showTriDots.CurrentValue)
      {
        for (int i = 0; i < mesh.Faces.Count; i++)
        {
          // Faces that belong to an ngon get a non-negative index and are skipped, so they are
          // labelled only through their ngon.
          if (mesh.Ngons.NgonIndexFromFaceIndex(i) != -1)
            continue;

          Point3d pt = mesh.Faces.GetFaceCenter(i);

          // Any face that is not a triangle is counted as having four vertices.
          int vertexCount = mesh.Faces[i].IsTriangle ? 3 : 4;

          var dot = new TextDot($"{vertexCount}", pt);

          doc.Objects.AddTextDot(dot, vertexCount == 4 ? quadDotAttributes : triDotAttributes);
        }
      }


      doc.Views.Redraw();

      return Result.Success;
    }
  }
}

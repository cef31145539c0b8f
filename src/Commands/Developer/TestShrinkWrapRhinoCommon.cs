/*
 * Hidden command that shrink-wraps the selected meshes with fixed parameters and adds the result
 * to the document. A single mesh is wrapped directly, and its vertices are also wrapped as a point
 * cloud, which adds a second mesh. Several meshes are wrapped together in one call.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestShrinkWrapRhinoCommon : Command
  {
    public override string EnglishName
    {
      get { return "TestShrinkWrapRhinoCommon"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (RhinoGet.GetMultipleObjects("Select Mesh", false, ObjectType.Mesh, out var objectReferences) !=Result.Success)
        return Result.Cancel;

      Mesh shrinkWrapped = null;

      var parameters = new ShrinkWrapParameters
      {
        TargetEdgeLength = 1,
        FillHolesInInputObjects = true,
        Offset = 0,
        SmoothingIterations = 1,
        PolygonOptimization = 10
      };

      // Only a single selected mesh produces the point-cloud result. That result is added even
      // when the mesh wrap itself returns null and the command then returns Cancel.
      if (objectReferences.Length == 1)
      {
        var inputMesh = objectReferences.FirstOrDefault()?.Object().Geometry as Mesh;
        shrinkWrapped = inputMesh?.ShrinkWrap(parameters);
        
        if (inputMesh != null)
        {
          var pointCloud = new PointCloud();
          pointCloud.AddRange(inputMesh.Vertices.ToPoint3dArray());
          var meshFromVertexPointcloud = pointCloud.ShrinkWrap(parameters);

          if (meshFromVertexPointcloud != null)
            doc.Objects.Add(meshFromVertexPointcloud);
        }
        
      }
      else if (objectReferences.Length > 1)
      { 
        // Selections whose geometry is not a Mesh are filtered out before the combined wrap.
        var inputMeshes = objectReferences
          .Select(o => o.Object().Geometry as Mesh)
          .Where(m => m != null)
          .ToList();

        shrinkWrapped = Mesh.ShrinkWrap(inputMeshes, parameters);
      }

      // A null result from either branch, or a selection of zero objects that leaves shrinkWrapped
      // unset, ends with Cancel.
      if (shrinkWrapped == null)
        return Result.Cancel;

      doc.Objects.Add(shrinkWrapped);
      doc.Views.Redraw();

      return Result.Success;
    }
  }
}

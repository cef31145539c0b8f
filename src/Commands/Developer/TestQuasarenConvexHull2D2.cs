/*
 * Registers a command that projects the selected point objects to 2D and sends them to the same
 * native meshing call as the polyline commands, with all three edge lists empty. The mesh is
 * therefore built from the points alone. The Point2d conversion drops the Z coordinates. A
 * non-zero handle is wrapped as a Mesh and added to the document only if valid.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using System;
using System.Linq;

namespace Commands.Commands.Developer
{
    [CommandStyle(Style.ScriptRunner)]
    public class TestQuasarenConvexHull2D2 : Rhino.Commands.Command
    {
        public override string EnglishName => "TestQuasarenConvexHull2D2";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            // Any result other than Success, including a cancel, is returned as Failure.
            if (Rhino.Input.RhinoGet.GetMultipleObjects("Select points", false, ObjectType.Point, out var objrefs) != Result.Success)
                return Result.Failure;

            var pts = objrefs.Select(oref => oref.Point().Location).ToArray() ;
            // One empty array is reused for all three edge lists, each passed with count 0.
            var empty = Array.Empty<IndexPair>();

            var h = UnsafeNativeMethods.RHC_GH2_Mesh2dPointsAndEdges_V01_R8SR11(
                pts.Select(p => new Point2d(p)).ToArray(),
                pts.Length,
                empty, 0,
                empty, 0,
                empty, 0,
                true, true, doc.ModelAbsoluteTolerance);

            if (h == System.IntPtr.Zero) return Result.Failure;

            var res = GeometryBase.CreateGeometryHelper(h, null) as Mesh;

            if (res is null || !res.IsValid)
                return Result.Failure;

            doc.Objects.Add(res);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}

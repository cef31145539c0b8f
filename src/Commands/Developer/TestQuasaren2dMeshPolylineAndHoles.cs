/*
 * Registers a command that meshes several closed polylines together. Each selected curve that is a
 * closed PolylineCurve adds its vertices to one shared 2D point list and adds an index loop into
 * that list. Mesh.CreateFromClosedPolylinesAndPoints then builds the mesh from the points and
 * loops. Other curves are skipped but still counted in the console message. Failures reported by
 * the mesher are printed, and a null or invalid mesh ends the command with Result.Nothing.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.Collections.Generic;
using System.Linq;

namespace Commands.Commands.Developer
{
    [CommandStyle(Style.ScriptRunner)]
    public class TestQuasaren2dMeshPolylineAndHoles : Command
    {
        public override string EnglishName => "TestQuasarenMeshPolylineAndHoles";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var rc = Rhino.Input.RhinoGet.GetMultipleObjects("Select a collection of closed polylines.", false, ObjectType.Curve, out var refs);
            if (rc != Result.Success)
                return rc;

            var polylines = 
                refs
                    .Select(r => r.Curve() as PolylineCurve)
                    .Where(cc => !(cc is null))
                    .Where(cc => cc.IsClosed)
                    .Select(cc => cc.ToPolyline())
                    .ToList();

            RhinoApp.WriteLine(polylines.Count.ToString() + " of your " + refs.Length.ToString() + " objects could be parsed into closed polylines.", polylines.Count, refs.Length);

            var verts = new List<Point2d>();

            var loops = new int[polylines.Count][];

            for (var j = 0; j < polylines.Count; j++)
            {
                // Skip(1) drops the first vertex, so the closing point that repeats it is kept in
                // its place. Each polyline therefore adds Count - 1 points.
                verts.AddRange(polylines[j].Skip(1).Select(pp=> new Point2d(pp)));

                var last = polylines[j].Count - 1; // closed curve

                // The indices cover the points just appended, and the first index is repeated to
                // close the loop. For example, a square appended after 4 earlier points gives 4,
                // 5, 6, 7, 4.
                loops[j] = Enumerable.Range(verts.Count - last, last).Append(verts.Count - last).ToArray();
            }

            var res = Mesh.CreateFromClosedPolylinesAndPoints(verts.ToArray(), loops, true, true, doc.ModelAbsoluteTolerance, out var failure);
            if( failure.Any())
                RhinoApp.Write(failure.What);

            if (res is null || !res.IsValid)
                return Result.Nothing;

            doc.Objects.Add(res);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}

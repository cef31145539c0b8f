/*
 * Registers a script-runner command that takes one closed polyline with no self-intersections. It
 * turns the polyline's vertices into indexed 2D points and directed edges and passes both to a
 * native 2D meshing call. Each edge endpoint is an index into a point cloud built over the same
 * vertices. The edge direction is set from the curve's orientation. A non-zero native handle is
 * wrapped as a Mesh, and the mesh is added to the document only if it is valid.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Geometry.Intersect;
using System.Linq;

namespace Commands.Commands.Developer
{
    [CommandStyle(Style.ScriptRunner)]
    public class TestQuasaren2dMeshPolyline : Rhino.Commands.Command
    {
        public override string EnglishName => "TestQuasarenMeshPolyline";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Select a closed polyline.");
            var rc = Rhino.Input.RhinoGet.GetPolyline(out var curve);
            if (rc != Result.Success)
                return rc;

            if (!curve.IsClosed)
            {
                RhinoApp.WriteLine("The input curve not closed.");
                return Result.Failure;
            }

            // Self-intersection is tested on a PolylineCurve copy within the model tolerance, and
            // any reported event rejects the input.
            var self = Intersection.CurveSelf(curve.ToPolylineCurve(), doc.ModelAbsoluteTolerance);
            if (self.Any())
            {
                RhinoApp.WriteLine("The input curve is self-intersecting.");
                return Result.Failure;
            }

            // pts is a lazy query over every vertex, including the closing point that repeats the
            // first. It is enumerated again by the PointCloud, the closest-point lookup and the uv
            // array.
            var pts = curve.Select(aa => new Point3d(aa));
            var pc = new PointCloud(pts);
            var loop = pts.Select(p => pc.ClosestPoint(p)).ToArray();

            var list = new System.Collections.Generic.List<IndexPair>();

            if (curve.ToPolylineCurve().ClosedCurveOrientation() == CurveOrientation.CounterClockwise)
            {
                // With n = loop.Length - 1 distinct vertices, the modulo wraps the last edge back
                // to loop[0]. For example, a square gives a loop of length 5 and the edges 0-1,
                // 1-2, 2-3, 3-0.
                for (var index = 0; index < loop.Length - 1; index++)
                    list.Add(new IndexPair(loop[index], loop[(index + 1) % (loop.Length - 1)]));
            }
            else
            {
                // The same edges are walked backwards with each pair swapped. Taking loop[i] = i,
                // a square yields 3-0 as (0,3), then (3,2), (2,1) and (1,0).
                for (var index = loop.Length - 1 - 1; index >= 0; index--)
                    list.Add(new IndexPair(loop[((index + 1) % (loop.Length - 1))], loop[index]));
            }
            

            var uv = pts.Select(p => new Point2d(p)).ToArray();
            // uv has one entry per vertex, including the closing duplicate, so it lines up with
            // the cloud the edge indices were taken from.
            var h = UnsafeNativeMethods.RHC_Mesh2dPointsAndEdges_R8SR11(uv, uv.Length, list.ToArray(), list.Count, true, true, doc.ModelAbsoluteTolerance );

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

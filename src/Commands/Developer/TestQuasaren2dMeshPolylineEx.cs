/*
 * Registers a command that meshes a set of polylines. The first closed polyline found acts as the
 * boundary, and every other polyline supplies inner edges. The vertices of all the polylines go
 * into one point cloud, and each polyline is mapped to cloud indices by nearest point. The edges
 * are collected into one list, with a parallel list of tags: 1 for boundary edges and 3 for the
 * rest. Points, edges and tags go to a native meshing call, and its handle is wrapped as a Mesh
 * and added to the document if valid.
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
    public class TestQuasaren2dMeshPolylineEx : Rhino.Commands.Command
    {
        public override string EnglishName => "TestQuasarenMeshPolylineEx";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Select a number of non-intersecting closed polylines.");
            var rc = Rhino.Input.RhinoGet.GetMultipleObjects("Select a few polylines." + 
                                                             "\nThere must be only one which is closed, and it must be the outermost one." + 
                                                             "\nBehavior is untested on input that fails to comply - this is just a test command.\n", false, ObjectType.Curve,out var refs);
            if (rc != Result.Success)
                return rc;

            var polylines =
                refs
                    .Select(r => r.Curve() as PolylineCurve)
                    .Where(cc => !(cc is null))
                    .Select(cc => cc.ToPolyline())
                    .ToList();

            // iClosed stays -1 when no polyline is closed, and then every polyline takes the
            // non-boundary branch. Only the first closed polyline in selection order becomes the
            // boundary.
            var iClosed = -1;
            var orient = CurveOrientation.Undefined;
            
            for (var i = 0; i < polylines.Count; i++)
            {
                if (polylines[i].IsClosed)
                {
                    iClosed = i;
                    orient = polylines[i].ToPolylineCurve().ClosedCurveOrientation();
                    break;
                }
            }
            
            // allpts is lazy and is enumerated again for the native point array, so the array has
            // the same concatenated order as the cloud.
            var allpts = polylines.SelectMany(a => a.Select(aa => new Point3d(aa)));
            var pc = new PointCloud(allpts);


            var pls =
                polylines
                    .Select(pl => pl.Select(p => pc.ClosestPoint(p)).ToArray())
                    .ToArray();

            var list = new List<IndexPair>();
            var listwalls = new List<int>();
            for (var s = 0; s < polylines.Count; s++)
            {
                var loop = pls[s];
                // n is the segment count: a polyline with k vertices has k - 1 segments.
                var n = loop.Length - 1;
                
                if (s == iClosed)
                {
                    if (orient == CurveOrientation.CounterClockwise)
                    {
                        for (var index = 0; index < n; index++)
                        {
                            // The modulo closes the boundary onto loop[0] instead of using the
                            // index found for the repeated closing vertex.
                            list.Add(new IndexPair(loop[index], loop[(index + 1) % n]));
                            listwalls.Add(1);
                        }
                    }
                    else
                    {
                        // Every orientation other than counterclockwise, including Undefined,
                        // emits the same edges in reverse order with each edge's endpoints
                        // swapped.
                        for (var index = n - 1; index >= 0; index--)
                        {
                            list.Add(new IndexPair(loop[(index + 1) % n], loop[index]));
                            listwalls.Add(1);
                        }
                    }

                }
                else
                {
                    for (var index = 0; index < n; index++)
                    {
                        // Non-boundary polylines keep their drawn direction and are never wrapped
                        // by modulo, whether or not they are closed.
                        list.Add(new IndexPair(loop[index], loop[index + 1]));
                        // The tag list must stay the same length as the edge list, because both
                        // are passed side by side.
                        listwalls.Add(3);
                    }
                }
            }

            // pc.Count is passed as the point count, and it matches the number of points in the
            // allpts array.
            var h = UnsafeNativeMethods.RHC_GH2_Mesh2dPointsAndEdges_V00_R8SR11(allpts.Select(p => new Point2d(p)).ToArray(), pc.Count, list.ToArray(), list.Count,  listwalls.ToArray(),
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

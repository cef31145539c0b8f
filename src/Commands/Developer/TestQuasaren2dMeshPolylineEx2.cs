/*
 * Registers a command that sorts selected polylines into three edge lists for a native meshing
 * call. The closed polyline with the largest area becomes the boundary, other closed polylines go
 * to a second list, and open polylines go to a third. The vertices of all the polylines share one
 * point cloud, and each edge is a pair of cloud indices found by nearest point. No orientation
 * check is made, so every edge keeps its drawn direction. A non-zero handle is wrapped as a Mesh
 * and added if valid.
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
    public class TestQuasaren2dMeshPolylineEx2 : Command
    {
        public override string EnglishName => "TestQuasarenMeshPolylineEx2";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Select a number of non-intersecting polylines.");
            var rc = Rhino.Input.RhinoGet.GetMultipleObjects("Select a few polylines." +
                                                             "\nClosed ones are interpreted as boundary and holes, open ones as hard edges." +
                                                             "\nBehavior is untested in case of intersections.", false, ObjectType.Curve, out var refs);
            if (rc != Result.Success)
                return rc;

            var polylines =
                refs
                    .Select(r => r.Curve() as PolylineCurve)
                    .Where(cc => !(cc is null))
                    .Select(cc => cc.ToPolyline())
                    .ToList();

            var iClosed = -1;
            if (polylines.Select(c => c.IsClosed is true).Any())
            {
                var maxArea = 0.0;
                for (var i = 0; i < polylines.Count; i++)
                {
                    if (polylines[i].IsClosed)
                    {
                        // AreaMassProperties.Compute can return null for a degenerate loop, which
                        // is then treated as zero area.
                        var area = AreaMassProperties.Compute(polylines[i].ToPolylineCurve())?.Area ?? 0.0;
                        // Because of >=, a later loop of equal area replaces an earlier one, and a
                        // zero-area loop is still chosen when no larger one exists. iClosed stays
                        // -1 when no polyline is closed.
                        if (area >= maxArea)
                        {
                            maxArea = area;
                            iClosed = i;
                        }
                    }
                }
            }


            // allpts is lazy and is enumerated again for the native point array, which keeps the
            // cloud's concatenated order.
            var allpts = polylines.SelectMany(a => a.Select(aa => new Point3d(aa)));
            var pc = new PointCloud(allpts);


            var pls =
                polylines
                    .Select(pl => pl.Select(p => pc.ClosestPoint(p)).ToArray())
                    .ToArray();

            var openList   = new List<IndexPair>();
            var regularList = new List<IndexPair>();
            var closedList = new List<IndexPair>();

            for (var s = 0; s < polylines.Count; s++)
            {
                var loop = pls[s];
                // A polyline with k vertices has n = k - 1 segments. A closed polyline's last
                // segment ends at the index found for its repeated closing vertex, not at a wrap
                // to loop[0].
                var n = loop.Length - 1;

                if (polylines[s].IsClosed)
                {
                    if (s == iClosed)
                    {
                        for (var index = 0; index < n; index++)
                        {
                            // Edges of the largest closed polyline go only to regularList, which
                            // is the first edge array passed to the native call.
                            regularList.Add(new IndexPair(loop[index], loop[index + 1]));
                        }
                    }
                    else
                    {
                        for (var index = 0; index < n; index++)
                        {
                            // Every closed polyline other than the chosen boundary contributes its
                            // edges to closedList.
                            closedList.Add(new IndexPair(loop[index], loop[index + 1]));
                        }
                    }

                }
                else
                {
                    for (var index = 0; index < n; index++)
                    {
                        // Open polylines contribute unclosed chains of consecutive edges.
                        openList.Add(new IndexPair(loop[index], loop[index + 1]));
                    }
                }
            }

            // Each edge array is passed with its own count, and an empty list is passed as a
            // zero-length array with count 0.
            var h = UnsafeNativeMethods.RHC_GH2_Mesh2dPointsAndEdges_V01_R8SR11(allpts.Select(p => new Point2d(p)).ToArray(), pc.Count,
                regularList.ToArray(), regularList.Count, 
                closedList.ToArray(), closedList.Count, 
                openList.ToArray(),         openList.Count, 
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

/*
 * Registers a command that reduces the selected point objects to X and Y and computes their
 * smallest enclosing circle within the model tolerance. The circle is added as a NURBS curve. The
 * returned indices select input points, and each of those points gets an empty text dot at its XY
 * position with Z set to zero.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.Collections.Generic;
using Rhino.Input;

namespace Commands.Commands.Developer
{
    [CommandStyle(Style.ScriptRunner)]
    public class TestQuasarenEnclosingCircle : Command
    {
        public override string EnglishName => "TestQuasarenEnclosingCircle";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var rc = RhinoGet.GetMultipleObjects("Select points", false, ObjectType.Point, out ObjRef[] objrefs);
            if (rc != Result.Success) return rc;

            var pts = new List<Point2d>();
            foreach (var oref in objrefs)
            {
                var p = oref.Point();
                // Z is discarded here, so points that differ only in height become the same 2D
                // point.
                pts.Add(new Point2d(p.Location.X, p.Location.Y));
            }

            // The tolerance is read from RhinoDoc.ActiveDoc rather than from the doc argument,
            // although the objects are added to doc.
            if (!Circle.TrySmallestEnclosingCircle(pts, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out Circle circle, out int[] ptIndices))
                return Result.Failure;

            doc.Objects.Add(circle.ToNurbsCurve());

            // ptIndices index into pts, which is in selection order.
            foreach (var index in ptIndices)
            {
                var p = pts[index];
                var d = new TextDot("", new Point3d(p.X, p.Y, 0));
                doc.Objects.Add(d);
            }
            
            doc.Views.Redraw();
            
            return Result.Success;
        }
    }
}

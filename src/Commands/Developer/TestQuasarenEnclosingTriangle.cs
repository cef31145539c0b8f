/*
 * Registers a command that flattens the selected point objects to X and Y. It asks
 * Triangle3d.TrySmallestEnclosingTriangle for the smallest triangle around them within the model
 * tolerance and adds the triangle to the document as a polyline. A false result ends the command
 * with Failure and adds nothing.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Collections.Generic;
using Rhino.Input;

namespace Commands.Commands.Developer
{
    [CommandStyle(Style.ScriptRunner)]
    public class TestQuasarenEnclosingTriangle : Command
    {
        public override string EnglishName => "TestQuasarenEnclosingTriangle";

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

            if (!Triangle3d.TrySmallestEnclosingTriangle(pts, doc.ModelAbsoluteTolerance, out Triangle3d triangle))
                return Result.Failure;

            // ToPolyline gives the triangle's outline, which is what AddPolyline stores.
            doc.Objects.AddPolyline(triangle.ToPolyline());
            doc.Views.Redraw();

            return Result.Success;
        }
    }
}

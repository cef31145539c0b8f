/*
 * Creates a flat SubD from a rectangle the user picks, with face counts in two directions. The
 * counts come from the command settings, default 2 and minimum 1. The rectangle's corners define a
 * plane and its parameter ranges. From these a mesh is built with the chosen counts and converted
 * to a SubD, and the counts are saved after a successful add.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input;

namespace Commands.Commands
{
    public class SubDPlane : Command
    {
        public override string EnglishName => LOC.COMMANDNAME("SubDPlane");

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            const int default_value = 2;
            const int small_value = 1;
            const int large_value = int.MaxValue;

            int x_count = Settings.GetInteger("XCount", default_value, small_value, large_value);
            int y_count = Settings.GetInteger("YCount", default_value, small_value, large_value);

            var rc = RhinoGet.GetRectangleWithCounts(
                1,
                ref x_count, small_value,
                ref y_count, small_value, out var pts);

            if (rc == Result.Success)
            {
                // The plane's origin is pts[0], its X axis points toward pts[1] and its Y axis
                // toward pts[3]. pts[2] is the opposite corner.
                var pl = new Plane(pts[0], pts[1], pts[3]);

                pl.ClosestParameter(pts[0], out double u1, out double v1);
                // pts[0] is the origin, so u1 and v1 are zero and pts[2] gives the far parameters.
                // Example: a 10 by 4 rectangle gives intervals [0, 10] and [0, 4].
                pl.ClosestParameter(pts[2], out double u2, out double v2);

                var ui = new Interval(u1, u2);
                var vi = new Interval(v1, v2);

                using var mesh = Mesh.CreateFromPlane(pl, ui, vi, x_count, y_count);
                using var subd = SubD.CreateFromMesh(mesh);

                // This overload adds the SubD without passing attributes, unlike SubDBox.
                var new_id = doc.Objects.AddSubD(subd);
                if (System.Guid.Empty == new_id)
                {
                    return Result.Failure;
                }

                doc.Views.Redraw();

                // The counts are saved only after the add succeeds, so a failed add keeps the old
                // settings.
                Settings.SetInteger("XCount", x_count);
                Settings.SetInteger("YCount", y_count);
            }

            return rc;
        }
    }
}

/*
 * Creates a SubD box from a box the user picks, with face counts for each direction. The counts
 * are read from the command settings, default 2 and minimum 1. They may be changed during the pick
 * and are saved back only after the SubD is added. The box is built first as a mesh with those
 * counts, and that mesh then becomes the SubD control net.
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
    public class SubDBox : Command
    {
        public override string EnglishName => LOC.COMMANDNAME("SubDBox");

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            const int default_value = 2;
            const int small_value = 1;
            const int large_value = int.MaxValue;

            int x_count = Settings.GetInteger("XCount", default_value, small_value, large_value);
            int y_count = Settings.GetInteger("YCount", default_value, small_value, large_value);
            int z_count = Settings.GetInteger("ZCount", default_value, small_value, large_value);

            var rc = RhinoGet.GetBoxWithCounts(
                1,
                ref x_count, small_value,
                ref y_count, small_value,
                ref z_count, small_value,
                out var corners);

            if (rc == Result.Success)
            {
                using var mesh = Mesh.CreateFromBox(corners, x_count, y_count, z_count);
                // The SubD is made from the mesh, so each mesh face becomes a face of its control
                // net.
                using var subd = SubD.CreateFromMesh(mesh);

                var attributes = doc.CreateDefaultAttributes();
                var new_id = doc.Objects.AddSubD(subd, attributes);
                // An empty Guid means the object was not added. The command then fails and the
                // counts are not saved.
                if (System.Guid.Empty == new_id)
                {
                    return Result.Failure;
                }

                doc.Views.Redraw();

                // The counts are saved after a successful add, so the next run starts from the
                // values used here.
                Settings.SetInteger("XCount", x_count);
                Settings.SetInteger("YCount", y_count);
                Settings.SetInteger("ZCount", z_count);
            }

            return rc;
        }
    }
}

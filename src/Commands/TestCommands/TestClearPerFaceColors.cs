/*
 * A hidden command clears the per-face colours on the first selected brep or SubD by setting every
 * face colour to Color.Empty, committing the object and redrawing.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using System.Drawing;
using Rhino.Geometry;

namespace Commands.Commands.TestCommands
{
    [Rhino.Commands.CommandStyle(Style.Hidden)]
    public class TestClearPerFaceColors : Command
    {
        public override string EnglishName => "TestClearPerFaceColors";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            using (GetObject go = new GetObject())
            {
                go.SetCommandPrompt("Select surface");
                // The type filter and the custom filter together limit picks to brep, surface and
                // SubD objects.
                go.GeometryFilter = ObjectType.Brep | ObjectType.Surface | ObjectType.SubD;                
                go.SetCustomGeometryFilter((rhObject, geometry, componentIndex) => 
                    rhObject is BrepObject || rhObject is SurfaceObject || rhObject is SubDObject);		

				go.Get(); 

				// A cancelled or failed pick returns the getter's own result.
				if (go.CommandResult() != Result.Success)
					return go.CommandResult();

				ObjRef[] obj_refs = go.Objects();
				if (obj_refs == null || obj_refs.Length < 1)
					return Result.Nothing;

                // Only the first ObjRef is used; a brep object goes through this branch.
                BrepObject brepObject = obj_refs[0].Object() as BrepObject;
                if (brepObject != null)
                {                    
                    Brep brep = brepObject.BrepGeometry;
                    // Each face is set to Color.Empty, which removes any per-face colour it had.
                    for (int i = 0; i < brep.Faces.Count; i++)
                        brep.Faces[i].PerFaceColor = Color.Empty;

                    // The face changes are committed on the object before the views redraw.
                    brepObject.CommitChanges();
                    doc.Views.Redraw();
                }

                // A SubD object goes through this second branch, which clears face colours the
                // same way.
                SubDObject subdObject = obj_refs[0].Object() as SubDObject;
                if (subdObject != null)
                {
                    SubD subd = subdObject.Geometry as SubD;
                    foreach (var face in subd.Faces)
                        face.PerFaceColor = Color.Empty;

                    subdObject.CommitChanges();
                    doc.Views.Redraw();
                }

                obj_refs[0].Dispose();
			}

			return Result.Success;
        }
    }
}

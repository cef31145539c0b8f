/*
 * Unions coplanar single-face surfaces into new planar breps. The user picks at least two
 * surfaces; any that are not a single planar face are skipped. A plane is built from the first
 * kept face, and Brep.CreatePlanarUnion produces the result. Only when that succeeds are the kept
 * originals deleted and the unions added.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using Rhino.UI;

namespace Commands.Commands
{
    public class PlanarUnionCommand : Command
    {
        public override string EnglishName => LOC.COMMANDNAME("PlanarUnion");

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // A zero or tiny model tolerance is raised to SqrtEpsilon before it is passed to the
            // union.
            double tolerance = doc.ModelAbsoluteTolerance;
            if (tolerance < RhinoMath.SqrtEpsilon)
                tolerance = RhinoMath.SqrtEpsilon;

            GetObject go = new GetObject
            {
                SubObjectSelect = false
            };
            go.SetCommandPrompt(Localization.LocalizeString("Select coplanar surfaces to union", 2048));

            const ObjectType geomFilter = ObjectType.Surface;
            go.GeometryFilter = geomFilter;
            go.AcceptNothing(true);

            // GetMultiple(2, 0) asks for at least two objects with no upper limit. Pressing Enter
            // with nothing selected, which AcceptNothing allows, is not an Object result and ends
            // as Cancel.
            GetResult res = go.GetMultiple(2, 0);
            if (res == GetResult.Cancel)
                return Result.Cancel;
            if (res != GetResult.Object)
                return Result.Cancel;

            var breps = new List<Brep>(go.ObjectCount);
            var rhobjs = new List<RhinoObject>(go.ObjectCount);
            for (int i = 0; i < go.ObjectCount; i++)
            {
                Brep brep = null;
                var objref = go.Object(i);
                if (objref.Geometry() != null)
                    brep = objref.Brep();
                // Polysurfaces and non-planar faces are dropped without a message. They are also
                // kept out of rhobjs, so they are never deleted.
                if (null != brep && brep.Faces.Count == 1 && brep.Faces[0].IsPlanar())
                {
                    breps.Add(brep);
                    rhobjs.Add(objref.Object());
                }
            }

            // The count is checked again because filtering can leave fewer than two.
            if (breps.Count < 2)
                return Result.Nothing;

            Point3d point;
            Vector3d[] derivs = null;
            Vector3d normal;
            Plane plane;
            BrepFace face = breps[0].Faces[0];
            // The plane passes through the point at the middle of the first face's parameter
            // domain, with the normal there. If evaluation fails it falls back to WorldXY.
            double u = face.Domain(0).Mid;
            double v = face.Domain(1).Mid;
            normal = face.NormalAt(u, v);
            if (face.Evaluate(u, v, 0, out point, out derivs))
                plane = new Plane(point, normal);
            else
                plane = Plane.WorldXY;

            Brep[] unions = Brep.CreatePlanarUnion(breps, plane, tolerance);
            // A null union returns before any delete, so the document is unchanged.
            if (null == unions)
                return Result.Nothing;

            for (int i = 0; i < rhobjs.Count; i++)
                doc.Objects.Delete(rhobjs[i]);
            for (int i = 0; i < unions.Length; i++)
                doc.Objects.Add(unions[i]);
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}

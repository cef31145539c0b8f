/*
 * Interactively places a mesh sphere. The user first picks a center, then gives a radius as a
 * number or a point, while the mesh options can be changed at either prompt. GetMeshSpherePoint
 * previews the mesh as wires and builds the transform that moves the option's mesh onto the center
 * and scales it by the radius. The last radius is kept as the next default, and the options are
 * saved back to the command settings on success.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Drawing;

namespace Commands.Commands.TestCommands
{
  [System.Runtime.InteropServices.Guid("ae23d53a-e8f3-4831-ac1c-8d4e834a1b20")]
  [CommandStyle(Style.Hidden)]
	public class TestMeshSphere : Command
	{
    /// <summary>
    /// Radius from the last successful run, offered as the default number at the radius prompt.
    /// </summary>
    private double m_radius = 1.0;

		#region overrides
		public override string EnglishName => "TestMeshSphere";

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
      var sphereMesh = new MeshSphereOptions();
      // Loads the saved mesh options before any prompt, so both option loops start from the stored
      // state.
      sphereMesh.GetSetting(this);

			var center = new GetPoint();
      center.SetCommandPrompt("Center of mesh sphere");
			center.AcceptNumber(true, false);
			GetResult get_rc;
			// Options are cleared and re-added on every pass, so the option list shows the values
			// just changed by UpdateGetOptions.
			while (true)
			{
				center.ClearCommandOptions();
				sphereMesh.AddGetOptions(center);
				get_rc = center.Get();
				if (get_rc != GetResult.Option)
					break;
				sphereMesh.UpdateGetOptions(center);
			}
      if (get_rc != GetResult.Point)
        return Result.Cancel;

			var center_pt = center.Point();
			var gp = new GetMeshSpherePoint(center_pt);
      gp.SetCommandPrompt("Radius of mesh sphere");
			gp.SetDefaultNumber(m_radius);
			gp.AcceptNumber(true, false);
			GetResult rc;
			while (true)
			{
				gp.ClearCommandOptions();
				sphereMesh.AddGetOptions(gp);
				// Reassigned on each pass so the preview and the added mesh follow any mesh option
				// the user just changed.
				gp.Mesh = sphereMesh.Mesh;
				rc = gp.Get();
				if (rc != GetResult.Option)
					break;
				sphereMesh.UpdateGetOptions(gp);
			}

			if (rc == GetResult.Number)
			{
				// A negative typed radius is used by its magnitude. For example, -3 gives a sphere
				// of radius 3, and 3 is stored as the next default.
				var radius = Math.Abs(gp.Number());
				var scale = new Transform(1.0);
        if (gp.CalculateTransform(gp.View().ActiveViewport, radius, ref scale))
        {
          var mesh = gp.Mesh;
          if (null != mesh)
          {
            mesh.Transform(scale);
						// gp.Mesh is the same object that was just transformed in place, so the
						// scaled mesh is the one added.
						doc.Objects.AddMesh(gp.Mesh);
						m_radius = radius;
					}
        }
      }
			else if (rc == GetResult.Point)
			{
				var radius_pt = gp.Point();
				var scale = new Transform(1.0);
				if (gp.CalculateTransform(gp.View().ActiveViewport, radius_pt, ref scale))
				{
					var mesh = gp.Mesh;
					if (null != mesh)
					{
						mesh.Transform(scale);
						doc.Objects.AddMesh(gp.Mesh);
						// The stored default is the center-to-point distance, which is the radius
						// that CalculateTransform scaled by.
						m_radius = center_pt.DistanceTo(radius_pt);
					}
				}
			}
			else
				return Result.Cancel;

      sphereMesh.SetSetting(this);
      doc.Views.Redraw();
			return Result.Success;
		}
		#endregion
	}

	/// <summary>
	/// GetPoint that recomputes the placement transform on each mouse move and draws the mesh
	/// through it. Mesh must be set before Get for any preview to appear.
	/// </summary>
	class GetMeshSpherePoint : GetPoint
	{
		Transform m_xform;
		readonly Point3d m_origin;
		/// <summary>
		/// True only while the last mouse-move transform was valid. It gates the preview so a
		/// failed transform is never drawn.
		/// </summary>
		bool m_draw;

		public GetMeshSpherePoint(Point3d origin)
		{
			m_origin = origin;
			m_draw = false;

			SetBasePoint(m_origin, true);
			DrawLineFromPoint(m_origin, true);

			MouseMove += OnMouseMove;
			DynamicDraw += OnDynamicDraw;
		}

		void OnMouseMove(object sender, GetPointMouseEventArgs e)
		{
			m_draw = CalculateTransform(e.Viewport, e.Point, ref m_xform);
		}

		void OnDynamicDraw(object sender, GetPointDrawEventArgs e)
		{
			if (m_draw && null != Mesh)
			{
				// The model transform is restored after drawing, so other dynamic drawing in the
				// same pass is not moved by m_xform.
				var prev_mesh_xform = e.Display.ModelTransform;
				e.Display.ModelTransform = m_xform;
				var color = e.RhinoDoc.Layers.CurrentLayer.Color;
				e.Display.DrawMeshWires(Mesh, color);
				e.Display.ModelTransform = prev_mesh_xform;
			}
		}

		/// <summary>
		/// Builds a plane at the center whose X axis points at pt. The mesh is first mapped from
		/// world XY onto that plane and then scaled uniformly about it by the distance. For
		/// example, a pick 2 units from the center scales the mesh by 2 about the center. It
		/// returns false for a null viewport, an invalid point, a distance below ZeroTolerance or
		/// an invalid plane or transform.
		/// </summary>
		public bool CalculateTransform(RhinoViewport vp, Point3d pt, ref Transform xform)
		{
			if (null == vp)
				return false;
			xform = Transform.Identity;

			var rc = false;
			if (pt.IsValid)
			{
				var plane = vp.ConstructionPlane();
				plane.Origin = m_origin;
				var v = pt - plane.Origin;
				var radius = v.Length;
				if (radius >= RhinoMath.ZeroTolerance)
				{
					// The cross product of the normal and v is zero when v lies along the
					// construction-plane normal. In that case the plane's Y axis is used as the
					// second direction instead.
					Vector3d x = v.IsParallelTo(plane.Normal) != 0 ? plane.YAxis : Vector3d.CrossProduct(plane.Normal, v);
					plane = new Plane(plane.Origin, v, x);
					if (plane.IsValid)
					{
						var t0 = Transform.PlaneToPlane(Plane.WorldXY, plane);
						var t1 = Transform.Scale(plane, radius, radius, radius);
						// t1 * t0 applies t0 first, so the mesh is positioned before it is scaled
						// about the new origin.
						xform = t1 * t0;
						rc = xform.IsValid;
					}
				}
			}
			return rc;
		}

		/// <summary>
		/// Number-input variant: keeps the construction-plane orientation, only moves its origin to
		/// the center and scales by radius. Radii below ZeroTolerance fail.
		/// </summary>
		public bool CalculateTransform(RhinoViewport vp, double radius, ref Transform xform)
		{
			if (null == vp)
				return false;
			xform = Transform.Identity;

			var rc = false;
			if (radius >= RhinoMath.ZeroTolerance)
			{
				var plane = vp.ConstructionPlane();
				plane.Origin = m_origin;
				var t0 = Transform.PlaneToPlane(Plane.WorldXY, plane);
				var t1 = Transform.Scale(plane, radius, radius, radius);
				xform = t1 * t0;
				rc = xform.IsValid;
			}
			return rc;
		}

		public Mesh Mesh { get; set; }
	}

}

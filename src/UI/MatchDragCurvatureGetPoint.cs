using System;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Commands.UI
{
    /// <summary>
    /// Reports each valid mouse position while the user drags a curvature point. The curve
    /// parameter is always passed as 0.
    /// </summary>
    public class MatchDragCurvatureGetPoint : GetPoint
    {
        public MatchDragCurvatureGetPoint() {}

        public NurbsCurve TargetCurve { get; set; }

        public NurbsCurve HandleCurve { get; set; }

        public Point3d StartPoint { get; set; }

        public Point3d CurvaturePoint { get; set; }

        public int PointIndex { get; set; } = -1;

        /// <summary>
        /// Fired when the user is dragging to show a new curvature point.
        /// </summary>
        public event EventHandler<DragPointEventArgs> OnPointDrag;

        /// <summary>
        /// User is dragging; if the point is valid, fire event handler for client to do calculations.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(GetPointMouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Point3d.Unset != e.Point)
            {
                // A serial number of 0 means no document could be reached from the viewport.
                uint sn = e.Viewport?.ParentView?.Document?.RuntimeSerialNumber ?? 0u;
                OnPointDrag?.Invoke(this, new DragPointEventArgs(sn, this, e.Point, 
                    0, PointIndex));
            }   
        }
    }
}

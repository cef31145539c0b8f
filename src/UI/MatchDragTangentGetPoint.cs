using System;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Commands.UI
{
    /// <summary>
    /// Reports the mouse position while dragging a tangent point. The point index is always 1 and
    /// the parameter 0.
    /// </summary>
    public class MatchDragTangentGetPoint : GetPoint
    {
        public MatchDragTangentGetPoint() { }

        public NurbsCurve TargetCurve { get; set; }

        public NurbsCurve HandleCurve { get; set; }

        public Point3d StartPoint { get; set; }

        public Point3d TangentPoint { get; set; }

        /// <summary>
        /// Fired when the user is dragging the tangent point on a target curve.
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
                uint sn = e.Viewport?.ParentView?.Document?.RuntimeSerialNumber ?? 0u;
                OnPointDrag?.Invoke(this, new DragPointEventArgs(sn, this, e.Point,
                    0, 1));
            }   
        }
    }
}

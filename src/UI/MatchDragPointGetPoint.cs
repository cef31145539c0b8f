using System;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Commands.UI
{
    /// <summary>
    /// Fires only when the point picker has a point on a curve. Passes that curve parameter along
    /// with the raw mouse point and index 0.
    /// </summary>
    public class MatchDragPointGetPoint : GetPoint
    {
        public MatchDragPointGetPoint() { }

        /// <summary>
        /// NurbsCurve Target is to be evaluated for closest point.
        /// </summary>
        public NurbsCurve Target { get; set; }

        /// <summary>
        /// Fired when the user is dragging a point along a curve.
        /// </summary>
        public event EventHandler<DragPointEventArgs> OnPointDrag;

        /// <summary>
        /// User is dragging; if the point is on a curve, fire event handler for client to do calculations.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(GetPointMouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Point3d.Unset != e.Point)
            {
                double t;
                // PointOnCurve returns null unless the current point is on a curve.
                var pt_on_target = PointOnCurve(out t);
                if (pt_on_target != null)
                {
                    uint sn = e.Viewport?.ParentView?.Document?.RuntimeSerialNumber ?? 0u;
                    OnPointDrag?.Invoke(this, new DragPointEventArgs(sn, this, e.Point, 
                        t, 0));
                }
            }
        }
    }
}

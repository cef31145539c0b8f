/*
 * Lets the user pick one control-point handle among several registered curves while a point is
 * being picked. The public methods forward to a private CurveHandles store. Each mouse move asks
 * that store for the handle nearest the cursor in screen space and records the curve and handle
 * indices it reports. Each dynamic redraw reads those two fields back to draw that curve's
 * handles, with the chosen handle highlighted.
 */
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.Display;
using Rhino.Input;
using Rhino.ApplicationSettings;
using System.Drawing;
using Commands.UI;

namespace Commands.UI
{
    public class ChooseHandleGetPoint : GetPoint
    {
        /// <summary>
        /// Both fields start at -1, meaning nothing is chosen; FindClosestHandle resets them to -1
        /// when it finds no handle.
        /// </summary>
        private int m_curve_key = -1;
        private int m_handle_index = -1;
        private CurveHandles m_curve_handles = new CurveHandles();

        public bool SetHandleCurve(NurbsCurve curve, int handle_count, int key)
        {
            return m_curve_handles.SetHandleCurve(curve, handle_count, key);
        }

        public bool RemoveHandleCurve(int key)
        {
            return m_curve_handles.RemoveHandleCurve(key);
        }

        public bool SetCurve(int key, NurbsCurve curve)
        {
            return m_curve_handles.SetCurve(key, curve);
        }

        public bool SetHandleCount(int key, int handle_count)
        {
           return m_curve_handles.SetHandleCount(key, handle_count);
        }

        public NurbsCurve Curve(int key)
        {
            return m_curve_handles.Curve(key);
        }

        public int CurveCount
        {
            get
            {
                return m_curve_handles.CurveCount;
            }
        }

        public int HandleCount(int key)
        {
            return m_curve_handles.HandleCount(key);
        }

        public bool FindClosestHandle(RhinoViewport vp, Point3d testpoint)
        {
            return m_curve_handles.FindClosestHandle(vp, testpoint, out m_curve_key, out m_handle_index);
        }

        public int CurveKey
        {
            get
            {
                return m_curve_key;
            }
            set
            {
                // Out-of-range values are ignored silently rather than clamped; -1 clears the
                // choice.
                if (value < -1 || value >= CurveCount)
                    return;

                m_curve_key = value;
            }
        }

        public int HandleIndex
        {
            get
            {
                return m_handle_index;
            }
            set
            {
                // Checked against the handle count of the current m_curve_key, so set CurveKey
                // first; when that count is 0, only -1 is accepted.
                if (value < -1 || value >= HandleCount(m_curve_key))
                    return;

                m_handle_index = value;
            }
        }
        
        public ChooseHandleGetPoint()
        {
            ConstrainToTargetPlane();
        }

        protected override void OnMouseMove(GetPointMouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Unset points are skipped; the bool result is not used, only the indices written into
            // the fields.
            if (Point3d.Unset != e.Point)
            {
                FindClosestHandle(e.Viewport, e.Point);
            }
        }

        protected override void OnDynamicDraw(GetPointDrawEventArgs e)
        {
            base.OnDynamicDraw(e);
            int handle_count = m_curve_handles.HandleCount(m_curve_key);
            // A lookup that finds nothing returns 0 here, so no handles means nothing is drawn.
            if (handle_count < 1)
                return;

            var handles = new Point3d[handle_count];
            var curve = m_curve_handles.Curve(m_curve_key);
            for(int i=0; i<handle_count; i++)
            {
                // The handles are the first handle_count control points of the curve, in order.
                handles[i] = curve.Points[i].Location;
            }

            CurveHandles.DrawCurveHandles(e.Display, handles, m_handle_index, 
                AppearanceSettings.FeedbackColor);
        }
    }
}

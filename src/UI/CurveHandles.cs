using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.ApplicationSettings;
using Rhino.Input.Custom;

namespace Commands.UI
{
    /// <summary>
    /// Keeps curves whose leading control points act as draggable handles, each looked up by a
    /// caller-chosen key. Keys are kept unique by SetHandleCurve.
    /// </summary>
    public class CurveHandles
    {
        private class HandleCurve
        {
            internal HandleCurve(NurbsCurve curve, int handle_count, int key)
            {
                Curve = curve;
                HandleCount = handle_count;
                Key = key;
            }

            internal NurbsCurve Curve { get; set; }
            internal int HandleCount { get; set; }
            internal int Key { get; set; }
        }

        /// <summary>
        /// Holds all the handle curve data
        /// </summary>
        private List<HandleCurve> m_handle_curves = null;
        /// <summary>
        /// Lazy loader for m_handle_curves
        /// </summary>
        private List<HandleCurve> HandleCurves
        {
            get
            {
                if( m_handle_curves == null )
                {
                    m_handle_curves = new List<HandleCurve>();
                }
                return m_handle_curves;
            }
        }

        /// <summary>
        /// Add or update a curve to handle select.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="handle_count"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool SetHandleCurve(NurbsCurve curve, int handle_count, int key)
        {
            if (curve == null)
                return false;

            // Allows 0 to 5 handles. The handles are the first control points, so the curve must
            // have at least that many points.
            if (handle_count < 0 || handle_count > 5)
                return false;

            for (int i = 0; i < HandleCurves.Count; i++)
            {
                if (key == HandleCurves[i].Key)
                {
                    //update existing curve reference
                    HandleCurves[i].Curve = curve;
                    HandleCurves[i].HandleCount = handle_count;
                    return true;
                }
            }

            //add new curve to list
            var hc = new HandleCurve(curve, handle_count, key);
            HandleCurves.Add(hc);
            return true;
        }
        
        /// <summary>
        /// Remove a curve with the specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool RemoveHandleCurve(int key)
        {
            for (int i = 0; i < HandleCurves.Count; i++)
            {
                if (key == HandleCurves[i].Key)
                {
                    HandleCurves.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set the curve with the associated key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="curve"></param>
        public bool SetCurve(int key, NurbsCurve curve)
        {
            // Only replaces the curve; the handle count is kept and may now exceed the new curve's
            // point count.
            for (int i = 0; i < HandleCurves.Count; i++)
            {
                if (key == HandleCurves[i].Key)
                {
                    HandleCurves[i].Curve = curve;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get the curve with the associated key, returns null if not found.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public NurbsCurve Curve(int key)
        {
            // Keys are unique, so the last match is the only match. Returns null when the key is
            // not found.
            NurbsCurve curve = null;
            for (int i = 0; i < HandleCurves.Count; i++)
            {
                if (key == HandleCurves[i].Key)
                {
                    curve = HandleCurves[i].Curve;
                }
            }
            return curve;
        }

        /// <summary>
        /// Set the handle count of a curve with the associated key.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="handle_count"></param>
        public bool SetHandleCount(int key, int handle_count)
        {
            for (int i = 0; i < HandleCurves.Count; i++)
            {
                if (key == HandleCurves[i].Key)
                {
                    HandleCurves[i].HandleCount = handle_count;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get the handle count of a curve with the associated key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public int HandleCount(int key)
        {
            for (int i = 0; i < HandleCurves.Count; i++)
            {
                if (key == HandleCurves[i].Key)
                {
                    return HandleCurves[i].HandleCount;
                }
            }
            // An unknown key gives 0, which callers treat as nothing to draw.
            return 0;
        }
        
        /// <summary>
        /// The number of handle curves stored.
        /// </summary>
        public int CurveCount
        { 
            get
            {
                return HandleCurves.Count;
            }
        }

        /// <summary>
        /// Find the closest handle to the test point and return the 
        /// curve index and handle index.
        /// </summary>
        /// <param name="vp"></param>
        /// <param name="testpoint"></param>
        /// <param name="curve_idx"></param>
        /// <param name="point_idx"></param>
        /// <returns></returns>
        public bool FindClosestHandle(RhinoViewport vp, Point3d testpoint, out int curve_idx, out int point_idx)
        {
            curve_idx = -1;
            point_idx = -1;

            //convert everything into a screen point
            var xform = vp.GetTransform(CoordinateSystem.World, CoordinateSystem.Screen);
            testpoint.Transform(xform);
            var test = new Point2d(testpoint.X, testpoint.Y);

            int best_curve_idx = -1;
            int best_point_idx = -1;
            // Larger than any real screen distance, so the first handle always replaces it.
            double shortest_dist = 1e300;
            for (int j = 0; j < HandleCurves.Count; j++)
            {
                var handle_curve = HandleCurves[j];
                for (int i = 0; i < handle_curve.HandleCount && i < handle_curve.Curve.Points.Count; i++)
                {
                    var cp = handle_curve.Curve.Points[i].Location;
                    cp.Transform(xform);
                    var cp2d = new Point2d(cp.X, cp.Y);
                    var dist = test.DistanceTo(cp2d);
                    if (dist < shortest_dist)
                    {
                        shortest_dist = dist;
                        best_curve_idx = j;
                        best_point_idx = i;
                    }
                }

                curve_idx = best_curve_idx;
                point_idx = best_point_idx;
            }
            return ((curve_idx > -1) && (point_idx > -1));
        }
        
        /// <summary>
        /// Convenience method to draw a set of control points.
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="handles"></param>
        /// <param name="handle_idx"></param>
        /// <param name="feedback_color"></param>
        public static void DrawCurveHandles(DisplayPipeline dp, Point3d[] handles, 
            int handle_idx, System.Drawing.Color feedback_color)
        {
            dp.DrawDottedPolyline(handles, feedback_color, false);
            foreach (var cp in handles)
            {
                
                dp.DrawPoint(cp, PointStyle.ControlPoint, 3, feedback_color);
            }
            // A negative index means no active handle, so no point is highlighted.
            if (handle_idx >= 0)
            {
                dp.DrawPoint(handles[handle_idx], PointStyle.ActivePoint, 3, feedback_color);
            }                
        }

    }
}

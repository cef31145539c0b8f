using System;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Commands.UI
{
    /// <summary>
    /// EventArgs for match commands.
    /// </summary>
    public class DragPointEventArgs : EventArgs
    {
        /// <summary>
        /// Fields default to -1 for the parameter and index and to null for the source when not
        /// given.
        /// </summary>
        private readonly uint m_doc_sn;
        private readonly Point3d m_point;
        private readonly GetPoint m_source = null;
        private readonly double m_on_curve_t = -1;
        private readonly int m_point_index = -1;

        internal DragPointEventArgs(uint doc_sn, GetPoint source, Point3d point, double on_curve_t, int point_index)
        {
            m_doc_sn = doc_sn;
            m_point = point;
            m_source = source;
            m_on_curve_t = on_curve_t;
            m_point_index = point_index;
        }

        /// <summary>
        /// GetPoint source for the event.
        /// </summary>
        public GetPoint Source
        {
            get { return m_source; }
        }

        /// <summary>
        /// New drag point.
        /// </summary>
        public Point3d Point
        {
            get { return m_point; }
        }

        /// <summary>
        /// Parameter of point on curve/surface.
        /// </summary>
        public double OnCurve_t
        {
            get { return m_on_curve_t; }
        }

        /// <summary>
        /// Zero based index for def__points.
        /// </summary>
        public int PointIndex
        {
            get { return m_point_index;  }
        }

        /// <summary>
        /// DocSn which generated the event.
        /// </summary>
        public uint DocSn
        {
            get { return m_doc_sn; }
        }
    }
}

/*
 * Previews lower and upper surface sets in the viewport overlay, optionally with their
 * control-point grips. It also draws a trim curve and a red segment on top of them. Callers fill
 * the fields through the Set methods, and Rhino calls CalculateBoundingBox and DrawOverlay.
 * Drawing order is surfaces, then grips, then the trim curve, then the segment, so later items sit
 * over earlier ones. Upper and lower grips are styled differently so the two sets can be told
 * apart. The surface loops check InterruptDrawing, so a slow frame can be cut short.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System.Drawing;

namespace Commands.Commands
{
    class DrawSurfaceConduit : DisplayConduit
    {
        /// <summary>
        /// This flag gates both the grip pass in DrawOverlay and the body of DrawGrips, so turning
        /// it off hides every grip on the next redraw.
        /// </summary>
        public bool m_bGripsOn { get; set; }
        public Surface[] m_SrfLower { get; private set; }
        public Surface[] m_SrfUpper { get; private set; }
        /// <summary>
        /// DrawSurface uses this density for every surface. SetSurfaces resets it to 1, so
        /// SetWireDensity must be called after SetSurfaces for another value to last.
        /// </summary>
        public int m_wireDensity { get; private set; }
        public Curve m_trimCurveOnSurface { get; private set; }
        public RhinoDoc m_doc { get; private set; }
        public Color m_trimCurveColor { get; private set; }
        public Line m_devLine { get; private set; }
        /// <summary>
        /// Color.Empty means the current layer color, which is used for both surfaces and grips.
        /// </summary>
        public Color _surfColor { get; set; }
        public DrawSurfaceConduit(RhinoDoc doc, bool gripsOn = false)
        {
            m_doc = doc;
            m_bGripsOn = gripsOn;

        }

        public void SetDevLine(Line devLine)
        {
            m_devLine = devLine;
        }

        /// <summary>
        /// srfUpper is optional. When it is null or empty, no upper surfaces are drawn and lower
        /// grips get no X markers.
        /// </summary>
        public void SetSurfaces(Surface[] srfLower, Surface[] srfUpper = null)
        {
            m_SrfLower = srfLower;
            m_SrfUpper = srfUpper;
            m_wireDensity = 1;
        }

        public void SetWireDensity(int wireDensity)
        {
            m_wireDensity = wireDensity;
        }

        public void SetTrimCurveOnSurface(Curve crv)
        {
            m_trimCurveOnSurface = crv;
        }

        public void SetTrimCurveColor(Color color)
        {
            m_trimCurveColor = color;
        }
        /// <summary>
        /// Both surface arrays widen the box, each null-checked on its own. The trim curve and
        /// segment do not.
        /// </summary>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            if (m_SrfLower != null && m_SrfLower.Length > 0)
            {
                for (int i = 0; i < m_SrfLower.Length; i++)
                    e.IncludeBoundingBox(m_SrfLower[i].GetBoundingBox(false));
            }

            if (m_SrfUpper != null && m_SrfUpper.Length > 0)
            {
                for (int i = 0; i < m_SrfUpper.Length; i++)
                    e.IncludeBoundingBox(m_SrfUpper[i].GetBoundingBox(false));
            }
            base.CalculateBoundingBox(e);
        }

        /// <summary>
        /// Draws the control net of ns in three passes: lines along v for each u index, lines along
        /// u for each v index, then one marker per control point. bSecondPattern picks a 0x1111
        /// patterned line and round markers, with an X on the first v row. Otherwise it uses dotted
        /// lines and control-point markers, and bSpecialEdges adds an X on the last v row. Nothing
        /// is drawn when ns is null or grips are off.
        /// </summary>
        protected void DrawGrips(DisplayPipeline dp, NurbsSurface ns, Color drawColor, bool bSecondPattern, bool bSpecialEdges)
        {
            if (null != ns && m_bGripsOn)
            {
                int i, j;
                Point3d pt_a, pt_b;

                // draw connectors
                for (i = 0; i < ns.Points.CountU; i++)
                {
                    // pt_b carries the previous point, so each segment joins neighbours j-1 and j.
                    // A net with CountV 4 gives three segments for each u index.
                    ns.Points.GetPoint(i, 0, out pt_b);
                    for (j = 1; j < ns.Points.CountV; j++)
                    {
                        pt_a = pt_b;
                        ns.Points.GetPoint(i, j, out pt_b);

                        if (bSecondPattern)
                            dp.DrawPatternedLine(pt_a, pt_b, drawColor, 0x1111, 1);
                        else
                            dp.DrawDottedLine(pt_a, pt_b, drawColor);
                    }
                }

                // This pass repeats the walk along u, joining points that share a v index, which
                // closes the grid.
                for (j = 0; j < ns.Points.CountV; j++)
                {
                    ns.Points.GetPoint(0, j, out pt_b);
                    for (i = 1; i < ns.Points.CountU; i++)
                    {
                        pt_a = pt_b;
                        ns.Points.GetPoint(i, j, out pt_b);

                        if (bSecondPattern)
                            dp.DrawPatternedLine(pt_a, pt_b, drawColor, 0x1111, 1);
                        else
                            dp.DrawDottedLine(pt_a, pt_b, drawColor);
                    }
                }

                // Draw grip points
                float radius = dp.DisplayPipelineAttributes.PointRadius;
                // X markers are about 1.67 times the point radius, so a radius of 3 gives 5.00001.
                // The larger X then rings the normal marker drawn at the same spot.
                float specialRadius = radius * 1.66667f;
                for (i = 0; i < ns.Points.CountU; i++)
                {
                    for (j = 0; j < ns.Points.CountV; j++)
                    {
                        ns.Points.GetPoint(i, j, out pt_b);

                        if (bSecondPattern)
                        {
                            // In the second pattern the X marks the j == 0 edge, and the round
                            // marker is still drawn after it.
                            if (j == 0)
                                dp.DrawPoint(pt_b, PointStyle.X, specialRadius, drawColor);
                            dp.DrawPoint(pt_b, PointStyle.RoundSimple, radius, drawColor);
                        }
                        else
                        {
                            // The last v row gets an X only when bSpecialEdges is set, which
                            // DrawOverlay does only when upper surfaces exist.
                            if (bSpecialEdges && j == ns.Points.CountV - 1)
                                dp.DrawPoint(pt_b, PointStyle.X, specialRadius, drawColor);
                            dp.DrawPoint(pt_b, PointStyle.ControlPoint, radius, drawColor);
                        }
                    }
                }
            }
        }

        protected override void DrawOverlay(DrawEventArgs e)
        {
            DisplayPipeline dp = e.Display;
            int drawThickness = dp.DisplayPipelineAttributes.CurveThickness;
            // The color is worked out once per frame and shared by all surfaces and grips.
            var color = _surfColor == Color.Empty ? m_doc.Layers.CurrentLayer.Color : _surfColor;

            if (m_SrfLower != null && m_SrfLower.Length > 0)
            {
                for (int i = 0; i < m_SrfLower.Length; i++)
                {
                    e.Display.DrawSurface(m_SrfLower[i], color, m_wireDensity);
                    // After each surface, an interrupt request stops the rest of this array. The
                    // next loop still draws at least one item before it checks again.
                    if (dp.InterruptDrawing())
                        break;
                }

            }

            if (m_SrfUpper != null && m_SrfUpper.Length > 0)
            {
                for (int i = 0; i < m_SrfUpper.Length; i++)
                {
                    e.Display.DrawSurface(m_SrfUpper[i], color, m_wireDensity);
                    if (dp.InterruptDrawing())
                        break;
                }
            }

            // Upper grips use the second pattern with an X on the first v row. Lower grips use
            // dotted lines, with an X on the last v row only when an upper set is present.
            if (m_bGripsOn)
            {
                if (m_SrfUpper != null && m_SrfUpper.Length > 0)
                {
                    for (int i = 0; i < m_SrfUpper.Length; i++)
                    {
                        // Only surfaces for which HasNurbsForm returns 1 are converted and get
                        // grips.
                        if (m_SrfUpper[i].HasNurbsForm() == 1)
                            DrawGrips(e.Display, m_SrfUpper[i].ToNurbsSurface(), color, true, true);

                        if (dp.InterruptDrawing())
                            break;
                    }

                }

                if (m_SrfLower != null && m_SrfLower.Length > 0)
                {
                    for (int i = 0; i < m_SrfLower.Length; i++)
                    {
                        if (m_SrfLower[i].HasNurbsForm() == 1)
                            DrawGrips(e.Display, m_SrfLower[i].ToNurbsSurface(), color, false, (m_SrfUpper != null && m_SrfUpper.Length > 0));

                        if (dp.InterruptDrawing())
                            break;

                    }

                }
            }

            // The trim curve is drawn after the grips, so it stays visible over the control net.
            if (m_trimCurveOnSurface != null)
            {
                e.Display.DrawCurve(m_trimCurveOnSurface, m_trimCurveColor, drawThickness);
            }

            if (m_devLine != null && m_devLine.IsValid && m_devLine != Line.Unset)
            {
                e.Display.DrawLine(m_devLine, Color.Red);
                e.Display.DrawPoint(m_devLine.From, Color.Red);
                e.Display.DrawPoint(m_devLine.To, Color.Red);
            }

            base.DrawOverlay(e);
        }
    }
}

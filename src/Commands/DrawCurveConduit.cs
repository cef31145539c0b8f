/*
 * Draws preview geometry in the viewport overlay. It draws a set of curves with a dot at each
 * curve's start and at each distinct knot, an optional trim curve in its own color, and an
 * optional red segment with dots at its ends. Callers pass geometry in through the Set methods,
 * and Rhino calls CalculateBoundingBox and DrawOverlay while the conduit is enabled. Both methods
 * read the same fields, so a change shows on the next redraw. Only the curve array widens the
 * bounding box; the trim curve and the segment do not.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System.Drawing;

namespace Commands.Commands
{
    class DrawCurveConduit : DisplayConduit
    {
        public Curve[] m_Curve { get; private set; }
        public Curve m_trimCurveOnSurface { get; private set; }
        public RhinoDoc m_doc { get; private set; }
        public Color m_trimCurveColor { get; private set; }
        public Line m_devLine { get; private set; }
        /// <summary>
        /// When this is left at Color.Empty, every curve is drawn in the current layer's color,
        /// which is looked up again on each draw.
        /// </summary>
        public Color _curveColor { get; set; }
        public DrawCurveConduit(RhinoDoc doc)
        {
            m_doc = doc;
        }

        public void SetDevLine(Line devLine)
        {
            m_devLine = devLine;
        }

        public void SetCurves(Curve[] crv)
        {
            m_Curve = crv;
        }

        public void SetTrimCurveOnSurface(Curve crv)
        {
            m_trimCurveOnSurface = crv;
        }

        public void SetTrimCurveColor(Color color)
        {
            m_trimCurveColor = color;
        }
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            // A null or empty curve array adds nothing to the box, but the base call still runs.
            if (m_Curve != null && m_Curve.Length > 0)
            {
                for (int i = 0; i < m_Curve.Length; i++)
                    e.IncludeBoundingBox(m_Curve[i].GetBoundingBox(false));
            }
            base.CalculateBoundingBox(e);
        }

        protected override void DrawOverlay(DrawEventArgs e)
        {
            // The curves and the trim curve all use the display mode's curve thickness, so they
            // follow the viewport's settings.
            int drawThickness = e.Display.DisplayPipelineAttributes.CurveThickness;
            if (m_Curve != null && m_Curve.Length > 0)
            {
                for (int i = 0; i < m_Curve.Length; i++)
                {
                    var color = _curveColor == Color.Empty ? m_doc.Layers.CurrentLayer.Color : _curveColor;
                    e.Display.DrawCurve(m_Curve[i], color, drawThickness);

                    // Enumarete interior knots and draw point.
                    if (m_Curve[i].HasNurbsForm() != 0)
                    {
                        var nc = m_Curve[i].ToNurbsCurve();

                        // The first knot gives the curve start. A later knot is drawn only when it
                        // differs from the one before it by more than SqrtEpsilon, so a repeated
                        // knot gets one dot. For knots 0,0,1,2,2 the dots land at parameters 0, 1
                        // and 2.
                        var start = nc.PointAt(nc.Knots[0]);
                        e.Display.DrawPoint(start, color);
                        var knots = nc.Knots;

                        for (int j = 1; j < knots.Count; j++)
                        {
                            var prev = nc.Knots[j - 1];
                            var knot = nc.Knots[j];

                            if (System.Math.Abs(knot - prev) > RhinoMath.SqrtEpsilon)
                            {
                                var pt = nc.PointAt(nc.Knots[j]);
                                e.Display.DrawPoint(pt, color);
                            }

                        }

                    }



                }
            }

            if (m_trimCurveOnSurface != null)
            {
                e.Display.DrawCurve(m_trimCurveOnSurface, m_trimCurveColor, drawThickness);
            }

            // The segment is drawn only when it passes IsValid and is not Line.Unset, so the
            // struct's default value never reaches the display.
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

/*
 * Draws the preview of an offset: the offset curve, thicker and in the current layer's colour, the
 * cross sections in gray, and the wires of each brep. SetPreview replaces whatever was shown
 * before. Reset only forgets the references. DisposePreviewObjects also disposes the breps, so the
 * caller picks one of the two depending on who owns the geometry.
 */
using Rhino.Display;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace Commands.Commands
{
  /// <summary>
  /// Preview conduit of RibbonOffset: the offset curve, its cross sections and the ribbon
  /// surfaces.
  /// </summary>
  class DrawOffsetPreview : DisplayConduit
  {
    Curve m_offset;
    Curve[] m_cross_sections = new Curve[0];
    readonly List<Brep> m_breps = new List<Brep>();

    public void SetPreview(Curve offset, Curve[] crossSections, IEnumerable<Brep> breps)
    {
      m_offset = offset;
      // A null array is stored as an empty one, so the draw loop needs no null check.
      m_cross_sections = crossSections ?? new Curve[0];
      m_breps.Clear();
      m_breps.AddRange(breps);
    }

    /// <summary>Forgets what is shown; the objects stay with their owner.</summary>
    public void Reset()
    {
      m_offset = null;
      m_cross_sections = new Curve[0];
      m_breps.Clear();
    }

    /// <summary>Releases the preview objects themselves.</summary>
    public void DisposePreviewObjects()
    {
      foreach (var brep in m_breps)
        brep.Dispose();
      Reset();
    }

    protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
    {
      if (m_offset != null)
        e.IncludeBoundingBox(m_offset.GetBoundingBox(false));
      foreach (var brep in m_breps)
        e.IncludeBoundingBox(brep.GetBoundingBox(false));
      // The offset and brep boxes are added so the view's clipping range covers them.
      base.CalculateBoundingBox(e);
    }

    protected override void PostDrawObjects(DrawEventArgs e)
    {
      // The colour is read on each draw, so it follows a change of the current layer.
      var color = e.RhinoDoc.Layers.CurrentLayer.Color;
      if (m_offset != null)
        e.Display.DrawCurve(m_offset, color, 2);
      foreach (var crv in m_cross_sections)
        e.Display.DrawCurve(crv, Color.Gray, 1);
      foreach (var brep in m_breps)
        e.Display.DrawBrepWires(brep, color);
    }
  }
}

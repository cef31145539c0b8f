// Stand-in for the host application's SDK: curve rebuild, fit and the plain ribbon offset (the
// curve moved toward the picked side, with the ruled surface between the two).
using System;
using Rhino.Commands;
using Rhino.Geometry;

namespace Rhino.Geometry
{
  public abstract partial class Curve
  {
    /// <summary>Kernel operation computed plainly: a curve of the degree whose control points are
    /// pointCount points spread evenly over the domain.</summary>
    public NurbsCurve Rebuild(int pointCount, int degree, bool preserveTangents)
    {
      if (pointCount < degree + 1) return null;
      var pts = Samples(Domain, pointCount - 1);
      var nc = NurbsCurve.Create(false, degree, pts);
      return nc;
    }

    /// <summary>Kernel operation (refit within tolerance): not computed by the stand-in; the
    /// result is the curve in NURBS form.</summary>
    public Curve Fit(int degree, double fitTolerance, double angleTolerance) => ToNurbsCurve();

    /// <summary>Plain ribbon offset: the curve moved by the offset distance toward the offset
    /// location, the cross sections joining the two at the curve's control points, and the ruled
    /// surface between them.</summary>
    internal Curve PlainRibbonOffset(RibbonOffsetParameters p, out Curve[] crossSections, out Brep[] ruledSurfaces)
    {
      crossSections = new Curve[0];
      ruledSurfaces = new Brep[0];
      if (!ClosestPoint(p.OffsetLocation, out var t)) return null;
      var dir = p.OffsetLocation - PointAt(t);
      if (!dir.Unitize()) return null;
      var a = ToNurbsCurve();
      var b = ToNurbsCurve();
      if (a == null || b == null) return null;
      b.Translate(dir * p.OffsetDistance);
      crossSections = new Curve[a.m_cvs.Length];
      for (int i = 0; i < a.m_cvs.Length; i++) crossSections[i] = new LineCurve(a.m_cvs[i].Location, b.m_cvs[i].Location);
      var ns = new NurbsSurface(a.m_order, 2, a.m_cvs.Length, 2, a.m_rational);
      Array.Copy(a.m_knots, ns.m_knotsU, a.m_knots.Length);
      for (int i = 0; i < a.m_cvs.Length; i++) { ns.m_cvs[i, 0] = a.m_cvs[i]; ns.m_cvs[i, 1] = b.m_cvs[i]; }
      ruledSurfaces = new[] { Brep.CreateFromSurface(ns) };
      return b;
    }
  }
}

namespace Rhino.UI
{
  public static partial class EtoExtensions
  {
    /// <summary>Shows the dialog as the host does during a command: modal here.</summary>
    public static T ShowSemiModal<T>(this Eto.Forms.Dialog<T> dialog, RhinoDoc doc, Eto.Forms.Window parent) => dialog.ShowModal(parent);
  }
}

/*
 * Collects points for a leader-style curve interactively and previews the curve as points are
 * picked. GetCurve loops, building a fresh GetCurvePoint from the current point list on each pass.
 * Depending on each get result, it adds, removes or accepts points, or switches the current
 * dimension style. GetCurvePoint turns the points into a NURBS curve whose last control point
 * follows the cursor, and draws it with a dimension-style arrowhead at its start.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Display;
using Rhino.UI;
using Rhino.Collections;
using System;

namespace Commands.Commands
{
  class GetCurvePoint : GetPoint
  {
    /// <summary>
    /// Null when there are too few points; otherwise holds every picked point plus one trailing
    /// control point that tracks the cursor.
    /// </summary>
    private NurbsCurve m_nc;
    private Transform m_arrow_xform;
    private readonly Arrowhead m_arrowhead;
    private readonly DimensionStyle m_dimstyle;
    private RhinoDoc doc { get; set; }
    public GetCurvePoint(RhinoDoc Doc, DimensionStyle dimstyle, int degree, ref List<Point3d> pts )
    {
      var leaderarrowtype = dimstyle.LeaderArrowType;
      var arrowheadblockid = dimstyle.LeaderArrowBlockId;
      doc = Doc;
      m_dimstyle = dimstyle;
      // Only degrees 1 and 2 are used, and a single point forces degree 1, so degree 2 with one
      // point gives a two-point line from that point to the cursor.
      if (degree != 2)
        degree = 1;
      if (pts.Count == 1)
        degree = 1;
      // With no points the curve stays null and nothing is drawn; with two points at degree 2 the
      // curve gets three control points.
      if (pts.Count >= degree)
      {
        m_nc = new NurbsCurve(degree, pts.Count + 1);
        for (var i = 0; i < pts.Count; i++)
          m_nc.Points.SetPoint(i, pts[i]);
        // The extra control point starts on the last picked point and is moved to the cursor by
        // UpdateCurve.
        m_nc.Points.SetPoint(pts.Count, pts.Last());
        m_nc.Knots.CreateUniformKnots(1.0);
      }
      m_arrowhead = new Arrowhead(leaderarrowtype, arrowheadblockid);
    }
    private void UpdateCurve(Point3d point)
    {
      if (m_nc != null)
      {
        var count = m_nc.Points.Count;
        if (1 < count)
        {
          // The trailing point moves only when the cursor is more than 0.01 from the last picked
          // point, so the last two control points stay apart.
          if (0.01 < point.DistanceTo(m_nc.Points[count - 2].Location))
          {
            m_nc.Points[count - 1] = point;
            m_nc.Knots.CreateUniformKnots(1.0);
          }
        }
      }
    }

    protected override void OnMouseMove(GetPointMouseEventArgs e)
    {
      UpdateCurve(e.Point);
      var vp = e.Viewport;
      if (m_nc != null && m_nc.Points.Count() > 1 && GetPlanarConstraint(ref vp, out var plane3))
      {
        var dir = m_nc.TangentAtStart;
        if (dir.Length > 0.9)
        {
          var start_pt = m_nc.PointAtStart;
          start_pt = plane3.ClosestPoint(start_pt);
          var pt_at = start_pt + dir;
          plane3.Origin = start_pt;
          // u and v are the tangent's components along the plane's X and Y axes, since the plane
          // origin now sits on the start point.
          plane3.ClosestParameter(pt_at, out var u, out var v);
          m_arrow_xform = Transform.PlaneToPlane(Plane.WorldXY, plane3);
          // The arrowhead is rotated in world XY, then mapped onto the plane; a tangent along the
          // plane's X axis gives u = 1, v = 0, a 180 degree turn.
          m_arrow_xform *= Transform.Rotation(-v, -u, Plane.WorldXY.ZAxis, Plane.WorldXY.Origin);
        }
      }

      base.OnMouseMove(e);
    }

    protected void DrawNurbsCurveControlPolygon(DisplayPipeline dp,ref NurbsCurve nc)
    {
      var color = doc.Layers.CurrentLayer.Color;
      dp.DrawCurve(m_nc, color);
      // Degree 1 curves pass through their control points, so the dotted polygon and point markers
      // are drawn only for degree 2.
      if (nc.Degree > 1)
      {
        for (var i = 1; i < nc.Points.Count; i++)
          dp.DrawDottedLine(nc.Points[i - 1].Location, nc.Points[i].Location, color);
        for (var i = 0; i < nc.Points.Count; i++)
          dp.DrawPoint(nc.Points[i].Location, PointStyle.ControlPoint, 3, color);
      }
    }

    protected override void OnDynamicDraw(GetPointDrawEventArgs e)
    {
      if (m_nc != null)
      {

        DrawNurbsCurveControlPolygon(e.Display,ref m_nc);
        if (m_nc.Points.Count > 1)
        {
          var color = doc.Layers.CurrentLayer.Color;
          var scale = AnnotationBase.GetDimensionScale(e.RhinoDoc, m_dimstyle, e.Viewport);
          scale *= m_dimstyle.LeaderArrowLength;
          // Scaling is applied first, about the world origin where the arrowhead is defined, then
          // the orientation transform.
          var arrow_xform = m_arrow_xform * Transform.Scale(Plane.WorldXY.Origin, scale);
          e.Display.DrawAnnotationArrowhead(m_arrowhead, arrow_xform, color);
        }
      }
      base.OnDynamicDraw(e);
    }
  }
  class GetNC
  {
    private ViewportType m_viewporttype;
    public Result GetCurve(ref Plane plane, ref List<Point3d> pts, ref ObjRef first_point_ref, RhinoDoc doc, RunMode mode)
    {
      var rc = Result.Nothing;
      var gr = GetResult.NoResult;
      var plane_tmp = new Plane(Plane.Unset);
      var leadercurvetype = doc.DimStyles.Current.LeaderCurveType;
      while (GetResult.Cancel != gr && GetResult.Nothing != gr)
      {
        // The leader curve type is read once before the loop, so a style change here affects the
        // arrowhead but not the degree.
        var degree = (DimensionStyle.LeaderCurveStyle.Polyline == leadercurvetype) ? 1 : 2;
        var gp = new GetCurvePoint(doc, doc.DimStyles.Current, degree, ref pts);
        gp.DynamicDrawColor = doc.Layers.CurrentLayer.Color;

        if (pts.Count == 0)
        {
          gp.SetCommandPrompt(Localization.LocalizeString("First curve point", 533));
          gp.AcceptUndo(false);
          gp.AcceptNothing(false);
        }
        else
        {
          if (1 == pts.Count)
            gp.SetCommandPrompt(Localization.LocalizeString("Next curve point", 534));
          else
            gp.SetCommandPrompt(Localization.LocalizeString("Next curve point. Press Enter when done", 535));
          if (Plane.Unset != plane_tmp)
            gp.Constrain(plane_tmp, false);
          gp.SetBasePoint(pts[pts.Count - 1], false);
          gp.AcceptUndo(true);
          gp.AcceptNothing(true);
        }
        int option_index;
        // Interactive runs show the current style name and open a selector dialog; scripted runs
        // offer a list of all style names.
        if (mode == RunMode.Interactive)
          option_index = gp.AddOption(Localization.LocalizeCommandOptionName("Style", 1547), doc.DimStyles.Current.Name);
        else
          option_index = gp.AddOptionList(Localization.LocalizeCommandOptionName("Style", 1556), doc.DimStyles.Select(ds => ds.Name), doc.DimStyles.Current.Index);
        gr = gp.Get();
        
        if (GetResult.Option == gr)
        {
          if (option_index == gp.OptionIndex())
          {
            
            string style_name = null;
            if (mode == RunMode.Interactive)
            {
              var styleName = doc.DimStyles.Select(ds => ds.Name);
              var dialog = new global::Commands.UI.DimstyleSelectorDialog(styleName, doc.DimStyles.Current.Name); 
              if (dialog.ShowModal(RhinoEtoApp.MainWindow))
                style_name = dialog.SelectedDimstyleName;
            }
            else
            {
              // The list choice is matched to a style by its position in the style table's
              // enumeration.
              style_name = doc.DimStyles.Select((ds, i) => new {name = ds.Name, idx = i}).Single(o => o.idx == gp.Option().CurrentListOptionIndex).name;
            }
            if (style_name != null)
            {
              var ds = doc.DimStyles.FindName(style_name);
              if (ds != null)
                _= doc.DimStyles.SetCurrent(ds.Index, false);
            }
          }
        }
        else if (GetResult.Point == gr)
        {
          if (pts.Count == 0)
            first_point_ref = gp.PointOnObject();
          var pt1 = gp.Point();
          pts.Add(pt1);
          // The constraint plane is taken once, from the view of the first pick, with its origin
          // on the first point; later points are constrained to it.
          if (Plane.Unset == plane_tmp)
          {
            var view = gp.View();
            if (view != null)
              plane_tmp = new Plane(view.ActiveViewport.ConstructionPlane()) { Origin = pts[0] };
          }
        }
        else if (GetResult.Undo == gr)
        {
          if (0 < pts.Count())
            pts.RemoveAt(pts.Count() - 1);
        }
        else if (GetResult.Nothing == gr)
        {
          // Enter ends the loop either way; it succeeds only with at least two points, and then
          // also records the viewport type.
          if (1 < pts.Count())
          {
            rc = Result.Success;
            m_viewporttype = gp.View().ActiveViewport.ViewportType;
            
          }
          else
            rc = Result.Failure;
        }
        else if (GetResult.Cancel == gr)
          rc = Result.Cancel;
      }
      // The caller's plane is replaced only on success.
      if (rc == Result.Success && Plane.Unset != plane_tmp)
        plane = plane_tmp;
      return rc;
    }
    public ViewportType ViewportType => m_viewporttype;

  }
}

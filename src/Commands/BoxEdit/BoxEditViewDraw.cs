/*
 * Display conduit that draws the BoxEdit preview over views of the view model's document. It draws
 * a wireframe box, or a rectangle when the box is flat, plus a point at the ninth stored position,
 * and the objects under their pending transforms. Global mode draws one box from the view model's
 * points and transform and previews every object with that transform. Local mode uses each
 * object's own points and transform. The pipeline's object color is saved before drawing and
 * restored afterwards.
 */
using System;
using System.Drawing;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Commands.Commands.BoxEdit
{
  class BoxEditViewDraw : DisplayConduit
  {
    BoxEditViewModel _viewmodel;

    /// <summary>
    /// Defaults used until SetDisplayPipeline copies the pipeline's own point radius, point style
    /// and curve thickness.
    /// </summary>
    int m_n_cv_size = 2;
    PointStyle m_e_cv_style = PointStyle.ControlPoint;
    int m_n_cp_wire_thickness = 1;

    DisplayPipeline m_dp;
    /// <summary>
    /// Drawing switches: hidden suppresses all box lines, hide_points suppresses points, and
    /// single_color forces the global color.
    /// </summary>
    bool m_cp_solid_lines;
    bool m_cp_single_color;
    bool m_cp_hide_points;
    bool m_cp_hidden;
    Color m_cp_color; // global color

    Color m_object_color;
    /// <summary>
    /// Recomputed on each draw pass; when true and single color is off, lines and points take the
    /// object's color instead of the global color.
    /// </summary>
    bool m_use_object_color = false;

    public BoxEditViewDraw(BoxEditViewModel viewModel)
    {
      _viewmodel = viewModel;
      // Starts from the current layer color of the view model's document; SetGlobalBBoxColor can
      // replace it.
      m_cp_color = viewModel.Document.Layers.CurrentLayer.Color;
    }

    public void SetGlobalBBoxColor(System.Drawing.Color color)
    {
      m_cp_color = color;
    }

    /// <summary>
    /// Returns false for a null pipeline so that DrawOverlay skips the frame; otherwise it caches
    /// the pipeline that DrawLine and DrawPoint draw into.
    /// </summary>
    bool SetDisplayPipeline(DisplayPipeline dp)
    {
      if (null == dp)
        return false;
      m_dp = dp;
      if (null != m_dp.DisplayPipelineAttributes)
      {
        m_n_cv_size = (int)m_dp.DisplayPipelineAttributes.PointRadius;
        m_e_cv_style = m_dp.DisplayPipelineAttributes.PointStyle;
        m_n_cp_wire_thickness = m_dp.DisplayPipelineAttributes.CurveThickness;
      }
      return true;
    }

    Color DrawColor()
    {
      if (!m_cp_single_color && m_use_object_color)
        return m_object_color;
      return m_cp_color;
    }

    void DrawLine(Point3d pt0, Point3d p1)
    {
      if (!m_cp_hidden)
      {
        int pattern = m_cp_solid_lines ? 0x1111111 : 0x1111;
        m_dp.DrawPatternedLine(new Rhino.Geometry.Line(pt0, p1), DrawColor(), pattern, m_n_cp_wire_thickness);
      }
    }

    void DrawPoint(Point3d pt)
    {
      if (!m_cp_hide_points)
      {
        m_dp.DrawPoint(pt, m_e_cv_style, m_n_cv_size, DrawColor());
      }
    }

    private void DrawBox(Point3dList corners)
    {
      // Needs corners 0-7: corners 0-3 form one face and corners 4-7 the opposite face, with
      // corner i joined to corner i+4.
      if (corners.Count < 8)
        return;
      if (m_cp_hidden)
        return;

      // These coners are ordered side by side so they can be united by the edges of the wireframe
      DrawLine(corners[0], corners[1]);
      DrawLine(corners[1], corners[2]);
      DrawLine(corners[2], corners[3]);
      DrawLine(corners[3], corners[0]);

      DrawLine(corners[4], corners[5]);
      DrawLine(corners[5], corners[6]);
      DrawLine(corners[6], corners[7]);
      DrawLine(corners[7], corners[4]);

      DrawLine(corners[0], corners[4]);
      DrawLine(corners[1], corners[5]);
      DrawLine(corners[2], corners[6]);
      DrawLine(corners[3], corners[7]);

      // Isocurves
      // anterior isocurve
      DrawLine((corners[0] + corners[4]) * 0.5,
               (corners[1] + corners[5]) * 0.5);
      DrawLine((corners[1] + corners[5]) * 0.5,
               (corners[2] + corners[6]) * 0.5);
      DrawLine((corners[2] + corners[6]) * 0.5,
               (corners[3] + corners[7]) * 0.5);
      DrawLine((corners[3] + corners[7]) * 0.5,
               (corners[0] + corners[4]) * 0.5);
      // vertical isocurve
      DrawLine((corners[0] + corners[3]) * 0.5,
               (corners[1] + corners[2]) * 0.5);
      DrawLine((corners[1] + corners[2]) * 0.5,
               (corners[5] + corners[6]) * 0.5);
      DrawLine((corners[5] + corners[6]) * 0.5,
               (corners[4] + corners[7]) * 0.5);
      DrawLine((corners[4] + corners[7]) * 0.5,
               (corners[0] + corners[3]) * 0.5);
      // lateral isocurve
      DrawLine((corners[0] + corners[1]) * 0.5,
               (corners[4] + corners[5]) * 0.5);
      DrawLine((corners[4] + corners[5]) * 0.5,
               (corners[6] + corners[7]) * 0.5);
      DrawLine((corners[6] + corners[7]) * 0.5,
               (corners[2] + corners[3]) * 0.5);
      DrawLine((corners[2] + corners[3]) * 0.5,
               (corners[0] + corners[1]) * 0.5);

      // Diagonals
      // lateral quads
      DrawLine((corners[0] + corners[2]) * 0.5,
               (corners[4] + corners[6]) * 0.5);
      DrawLine((corners[1] + corners[6]) * 0.5,
               (corners[0] + corners[7]) * 0.5);
      // vertical quads
      DrawLine((corners[0] + corners[5]) * 0.5,
               (corners[3] + corners[6]) * 0.5);
    }

    // This version of DrawBox is called when the bounding box is flat.
    private void DrawRectangle(Point3dList corners)
    {
      // Takes the four points that ClassifyBox returns for a flat box; the two inner lines join
      // the midpoints of opposite sides.
      if (corners.Count < 4)
        return;
      if (m_cp_hidden)
        return;

      DrawLine(corners[0], corners[1]);
      DrawLine(corners[1], corners[2]);
      DrawLine(corners[2], corners[3]);
      DrawLine(corners[3], corners[0]);

      DrawLine((corners[0] + corners[1]) * 0.5,
               (corners[2] + corners[3]) * 0.5);
      DrawLine((corners[1] + corners[2]) * 0.5,
               (corners[3] + corners[0]) * 0.5);
    }

    protected override void DrawOverlay(DrawEventArgs e)
    {
      // Skips views of other documents, an empty object list and a missing pipeline.
      if (e.RhinoDoc == null || e.RhinoDoc.RuntimeSerialNumber != _viewmodel.DocumentRuntimeSerialNumber)
        return;
      if (_viewmodel.ObjectCount() < 1)
        return;
      if (!SetDisplayPipeline(e.Display))
        return;

      // Object colors apply in local mode or when there is exactly one object; otherwise the
      // global color is used.
      m_use_object_color = _viewmodel.GetLocalMode() || 1 == _viewmodel.ObjectCount();
      Color prevObjectColor = e.Display.DisplayPipelineAttributes.ObjectColor;

      if (!_viewmodel.GetLocalMode())
      {
        if (_viewmodel.ShowBbox)
        {
          // Transforms a copy, so the view model's stored points stay untransformed.
          Point3dList corners = new Point3dList(_viewmodel.Points);
          corners.Transform(_viewmodel.Xform);

          // Check if the box is flat. If it is, we don't draw some of the lines
          Point3dList pts;
          // Classification 0 draws the full box and 1 draws a rectangle from pts; any other value
          // draws no lines, only the point at index 8.
          int classification = BoxEditViewModel.ClassifyBox(corners, out pts);

          // We only need to get the first item because in global mode all objects should have the same properties.
          var firstObject = _viewmodel.GetObjects()[0];
          var obj = firstObject.GetObject(e.RhinoDoc);
          if (null != obj)
            m_object_color = obj.Attributes.DrawColor(e.RhinoDoc);
          if (0 == classification)
          {
            DrawBox(corners);
          }
          else if (1 == classification)
          {
            DrawRectangle(pts);
          }
          DrawPoint(corners[8]);
        }

        // Objects are previewed only when the transform is valid and would actually move them.
        if (_viewmodel.Xform.IsValid && !_viewmodel.Xform.IsIdentity)
        {
          foreach (var boxEditObject in _viewmodel.GetObjects())
          {
            RhinoObject displayObj = boxEditObject.GetObject(e.RhinoDoc);
            if (null != displayObj)
            {
              m_object_color = displayObj.Attributes.DrawColor(e.RhinoDoc);
              // Sets the pipeline color so the transformed preview is drawn in the object's own
              // draw color.
              e.Display.DisplayPipelineAttributes.ObjectColor = displayObj.Attributes.DrawColor(e.RhinoDoc);
              e.Display.DrawObject(displayObj, _viewmodel.Xform);
            }
          }
        }
      }
      else // local mode
      {
        foreach (var boxEditObject in _viewmodel.GetObjects())
        {
          var displayObj = boxEditObject.GetObject(e.RhinoDoc);
          if (null != displayObj)
          {
            m_object_color = displayObj.Attributes.DrawColor(e.RhinoDoc);
            if (_viewmodel.ShowBbox)
            {
              Point3dList corners = new Point3dList(boxEditObject.Points);
              corners.Transform(boxEditObject.Xform);

              // Check if the box is flat. If it is, we don't draw some of the lines
              Point3dList pts;
              int classification = BoxEditViewModel.ClassifyBox(corners, out pts);
              if (0 == classification)
              {
                DrawBox(corners);
              }
              else if (1 == classification)
              {
                DrawRectangle(pts);
              }
              DrawPoint(corners[8]);
            }

            if (boxEditObject.Xform.IsValid && !boxEditObject.Xform.IsIdentity)
            {
              // DrawColor gives the object's color here unless single color is forced.
              e.Display.DisplayPipelineAttributes.ObjectColor = DrawColor();
              e.Display.DrawObject(displayObj, boxEditObject.Xform);
            }
          }
        }
      }
      // Restores the color saved before drawing, so later drawing in this pipeline keeps its
      // original object color.
      e.Display.DisplayPipelineAttributes.ObjectColor = prevObjectColor;
    }

  }
}

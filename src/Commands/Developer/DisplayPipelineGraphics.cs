/*
 * Adapts an Eto.Drawing graphics handler so that Eto drawing calls render through a Rhino
 * DisplayPipeline. The constructor stores the pipeline and its native pointer. Line drawing
 * converts each Eto pen with DisplayPenFromEtoPen and sends 2D lines to the pipeline at z = 0.
 * Clear and Flush also forward to the pipeline, and several properties read the pipeline's
 * viewport and model transform. Every other drawing, transform, clipping and event member throws
 * NotSupportedException, so callers must stay within lines, Clear and Flush.
 */
using Eto.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  class DisplayPipelineGraphics : Eto.Drawing.Graphics.IHandler
  {
    DisplayPipeline _dp;
    /// <summary>
    /// Native pointer to the same pipeline, taken once in the constructor; Flush passes it straight
    /// to the native flush call.
    /// </summary>
    System.IntPtr _ptrPipeline;
    float _pointsPerPixel;

    public ImageInterpolation ImageInterpolation { get; set; } = ImageInterpolation.None;

    public DisplayPipelineGraphics(DisplayPipeline dp)
    {
      _dp = dp;
      _ptrPipeline = Rhino.Runtime.Interop.NativeNonConstPointer(_dp);
      // The points-per-pixel ratio is fixed at 0.75 here and is not derived from the viewport or
      // display.
      _pointsPerPixel = 0.75f;
    }

    public float PointsPerPixel => _pointsPerPixel;
    public PixelOffsetMode PixelOffsetMode { get; set; }
    public bool AntiAlias { get; set; }
    public bool IsRetained => true;

    /// <summary>
    /// Builds a new 2D matrix from the pipeline's current model transform on every read, so changes
    /// to the model transform show up on the next read.
    /// </summary>
    public IMatrix CurrentTransform => Transform2d.FromTransform(_dp.ModelTransform);

    public RectangleF ClipBounds
    {
      get
      {
        // The viewport's bounds rectangle is copied field by field into a float RectangleF, so the
        // clip is always the whole viewport.
        var r = _dp.Viewport.Bounds;
        return new RectangleF(r.X, r.Y, r.Width, r.Height);
      }
    }

    /// <summary>
    /// These identity and native-handle members have no counterpart on a display pipeline and throw
    /// on any access, including the setters.
    /// </summary>
    public string ID { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
    public Eto.Widget Widget { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
    public System.IntPtr NativeHandle => throw new System.NotSupportedException();

    public void Clear(Eto.Drawing.SolidBrush brush)
    {
      // Only the brush's colour is used; the frame buffer is cleared to that colour after it is
      // converted to a System.Drawing colour.
      _dp.ClearFrameBuffer(brush.Color.ToSystemDrawing());
    }

    public void CreateFromImage(Eto.Drawing.Bitmap image)
    {
      throw new System.NotSupportedException();
    }

    /// <summary>
    /// Creates a new DisplayPen for each call. Butt, Round and Square caps map to Flat, Round and
    /// Square; any other cap value keeps the pen's default cap.
    /// </summary>
    static Rhino.Display.DisplayPen DisplayPenFromEtoPen(Eto.Drawing.Pen pen)
    {
      var rc = new Rhino.Display.DisplayPen();
      switch (pen.LineCap)
      {
        case Eto.Drawing.PenLineCap.Butt:
          rc.CapStyle = Rhino.DocObjects.LineCapStyle.Flat;
          break;
        case Eto.Drawing.PenLineCap.Round:
          rc.CapStyle = Rhino.DocObjects.LineCapStyle.Round;
          break;
        case Eto.Drawing.PenLineCap.Square:
          rc.CapStyle = Rhino.DocObjects.LineCapStyle.Square;
          break;
      }

      // Only a SolidBrush supplies a colour. For gradient or texture brushes the DisplayPen keeps
      // its default colour.
      var brush = pen.Brush as Eto.Drawing.SolidBrush;
      if (brush != null)
      {
        rc.Color = brush.Color.ToSystemDrawing();
      }

      // Thickness is copied unchanged, with no points-to-pixels scaling by PointsPerPixel.
      rc.Thickness = pen.Thickness;
      return rc;
    }

    public void DrawArc(Eto.Drawing.Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
    {
      throw new System.NotSupportedException();
    }

    public void DrawEllipse(Eto.Drawing.Pen pen, float x, float y, float width, float height)
    {
      throw new System.NotSupportedException();
    }

    public void DrawImage(Eto.Drawing.Image image, float x, float y)
    {
      throw new System.NotSupportedException();
    }

    public void DrawImage(Eto.Drawing.Image image, float x, float y, float width, float height)
    {
      throw new System.NotSupportedException();
    }

    public void DrawImage(Eto.Drawing.Image image, Eto.Drawing.RectangleF source, Eto.Drawing.RectangleF destination)
    {
      throw new System.NotSupportedException();
    }

    public void DrawLine(Eto.Drawing.Pen pen, float startx, float starty, float endx, float endy)
    {
      var dp = DisplayPenFromEtoPen(pen);
      // Eto points are 2D, so both ends are placed on the z = 0 plane.
      var line = new Rhino.Geometry.Line(startx, starty, 0, endx, endy, 0);
      _dp.DrawLine(line, dp);
    }

    public void DrawLines(Eto.Drawing.Pen pen, System.Collections.Generic.IEnumerable<Eto.Drawing.PointF> points)
    {
      // The flag flips on every point, so points are taken in pairs (0,1), (2,3) and so on, and
      // each pair becomes a separate segment rather than a connected polyline.
      bool first = false;
      Rhino.Geometry.Line line = new Rhino.Geometry.Line();
      var dp = DisplayPenFromEtoPen(pen);
      foreach(var pt in points)
      {
        // For example, five points draw two segments, 0→1 and 2→3, and point 4 only sets a start
        // that is never drawn. Z stays 0 from the default Line.
        first = !first;
        if(first)
        {
          line.FromX = pt.X;
          line.FromY = pt.Y;
        }
        else
        {
          line.ToX = pt.X;
          line.ToY = pt.Y;
          _dp.DrawLine(line, dp);
        }
      }
    }

    public void DrawPath(Eto.Drawing.Pen pen, Eto.Drawing.IGraphicsPath path)
    {
      throw new System.NotSupportedException();
    }

    public void DrawPolygon(Eto.Drawing.Pen pen, System.Collections.Generic.IEnumerable<Eto.Drawing.PointF> points)
    {
      throw new System.NotSupportedException();
    }

    public void DrawRectangle(Eto.Drawing.Pen pen, float x, float y, float width, float height)
    {
      throw new System.NotSupportedException();
    }

    public void DrawText(Eto.Drawing.Font font, Eto.Drawing.Brush brush, float x, float y, string text)
    {
      throw new System.NotSupportedException();
    }

    public void DrawText(Eto.Drawing.FormattedText formattedText, Eto.Drawing.PointF location)
    {
      throw new System.NotSupportedException();
    }

    public void FillEllipse(Eto.Drawing.Brush brush, float x, float y, float width, float height)
    {
      throw new System.NotSupportedException();
    }

    public void FillPath(Eto.Drawing.Brush brush, Eto.Drawing.IGraphicsPath path)
    {
      throw new System.NotSupportedException();
    }

    public void FillPie(Eto.Drawing.Brush brush, float x, float y, float width, float height, float startAngle, float sweepAngle)
    {
      throw new System.NotSupportedException();
    }

    public void FillRectangle(Eto.Drawing.Brush brush, float x, float y, float width, float height)
    {
      throw new System.NotSupportedException();
    }

    public void Flush()
    {
      // Uses the native pointer captured in the constructor, so this instance must not outlive the
      // pipeline it wraps.
      UnsafeNativeMethods.CRhinoDisplayPipeline_Flush(_ptrPipeline);
    }

    public void HandleEvent(string id, bool defaultEvent = false)
    {
      throw new System.NotSupportedException();
    }

    public void UnhandleEvent(string id)
    {
      throw new System.NotSupportedException();
    }

    public void Initialize()
    {
      throw new System.NotSupportedException();
    }

    public Eto.Drawing.SizeF MeasureString(Eto.Drawing.Font font, string text)
    {
      throw new System.NotSupportedException();
    }

    public void MultiplyTransform(Eto.Drawing.IMatrix matrix)
    {
      throw new System.NotSupportedException();
    }

    public void ResetClip()
    {
      throw new System.NotSupportedException();
    }

    public void RestoreTransform()
    {
      throw new System.NotSupportedException();
    }

    public void RotateTransform(float angle)
    {
      throw new System.NotSupportedException();
    }

    public void SaveTransform()
    {
      throw new System.NotSupportedException();
    }

    public void ScaleTransform(float scaleX, float scaleY)
    {
      throw new System.NotSupportedException();
    }

    public void SetClip(Eto.Drawing.RectangleF rectangle)
    {
      throw new System.NotSupportedException();
    }

    public void SetClip(Eto.Drawing.IGraphicsPath path)
    {
      throw new System.NotSupportedException();
    }

    public void TranslateTransform(float offsetX, float offsetY)
    {
      throw new System.NotSupportedException();
    }


  }
}

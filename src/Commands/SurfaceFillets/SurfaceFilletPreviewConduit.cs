/*
 * Draws the live preview for a surface fillet command: it hides the two picked input objects and
 * draws the command's current preview breps for each side, plus the fillet breps. Each frame,
 * PreDrawObjects reads PreviewBreps0, PreviewBreps1, PreviewFillets, Face0Ref, Face1Ref and
 * BlendType from the command passed to the constructor, so the conduit holds no geometry of its
 * own. Side previews take the inputs' colors and fillets take the current layer color. Zebra
 * stripes replace shading when either input was in zebra analysis at construction. Dispose frees
 * the cached materials and turns the conduit off.
 */
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI.Internal.TabPanels.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Commands.Commands.SurfaceFillets
{

  internal class SurfaceFilletPreviewConduit : DisplayConduit, IDisposable
  {
    private SurfaceFilletCommandBase m_command;
    /// <summary>
    /// The union of the input objects' bounding boxes, fixed at construction; it is added to the
    /// view's bounds so previews around the inputs are not clipped.
    /// </summary>
    private BoundingBox _bbox;
    private DisplayMaterial _material0;
    private System.Drawing.Color _color0;
    private DisplayMaterial _material1;
    private System.Drawing.Color _color1;
    private System.Drawing.Color _currentColor;
    /// <summary>
    /// Decided once in the constructor; later changes to the inputs' analysis mode do not affect
    /// it.
    /// </summary>
    private bool _zebraMode;


    public SurfaceFilletPreviewConduit(SurfaceFilletCommandBase command, RhinoDoc doc, ObjRef inputA, ObjRef inputB)
    {
      m_command = command;
      if (inputA != null)
      {
        _bbox = inputA.Object().Geometry.GetBoundingBox(false);
      }
      if (inputB != null)
      {
        _bbox.Union(inputB.Object().Geometry.GetBoundingBox(false));
      }

      _currentColor = _currentColor = doc.Layers.CurrentLayer.Color;

      Rhino.Display.VisualAnalysisMode zebraMode = Rhino.Display.VisualAnalysisMode.Find(Rhino.Display.VisualAnalysisMode.RhinoZebraStripeAnalysisModeId);
      _zebraMode = (inputA != null && inputA.Object().InVisualAnalysisMode(zebraMode)) || (inputB != null && inputB.Object().InVisualAnalysisMode(zebraMode));

    }
    protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
    {
      e.IncludeBoundingBox(_bbox);
      base.CalculateBoundingBox(e);
    }

    /// <summary>
    /// Wires are always drawn; faces are added as zebra stripes in zebra mode, or as a shaded
    /// material only when the viewport shades, so wireframe views show wires alone.
    /// </summary>
    private void DrawPreviewBreps(IEnumerable<Brep> breps, DrawEventArgs e, DisplayMaterial mat, System.Drawing.Color color)
    {
      if (breps == null)
        return;

      bool shaded = e.Display.DisplayPipelineAttributes.ShadingEnabled;

      foreach (Brep brep in breps)
      {
        e.Display.DrawBrepWires(brep, color);
        if (shaded || _zebraMode )
        {
          if (_zebraMode)
          {
            Color zebraColor = color;
            // Pure black is swapped for white as the zebra color; every other color passes through
            // unchanged.
            if (zebraColor.R == 0 && zebraColor.G == 0 && zebraColor.B == 0)
            {
              zebraColor = System.Drawing.Color.White;
            }
            e.Display.DrawZebraPreview(brep, zebraColor);
          }
          else
          {
            e.Display.DrawBrepShaded(brep, mat);
          }
        }
      }
    }

    private void GetMaterialAndColor(RhinoObject obj, RhinoDoc doc, out System.Drawing.Color color, out Rhino.Display.DisplayMaterial material)
    {
      if (obj == null)
      {
        color = System.Drawing.Color.Black;
      }
      else
      {
        // Only an explicit object color is used as is; every other color source falls back to the
        // object's layer color.
        switch (obj.Attributes.ColorSource)
        {
          case ObjectColorSource.ColorFromObject:
            color = obj.Attributes.ObjectColor;
            break;
          default:
            color = obj.ObjectLayer(doc).Color;
            break;
        }

      }
      // With a document, the material comes from the active view's pipeline; without one, a plain
      // material carrying only the diffuse color is built.
      if (doc != null)
      {
        material = doc.Views.ActiveView.DisplayPipeline.SetupDisplayMaterial(color);
      }
      else
      {
        material = new Rhino.Display.DisplayMaterial();
        material.Diffuse = color;
      }
    }

    protected override void PostDrawObjects(DrawEventArgs e)
    {
      base.PostDrawObjects(e);
    }

    protected override void PreDrawObject(DrawObjectEventArgs e)
    {
      // Inputs are matched by runtime serial number and hidden, so only their preview versions
      // show while the command runs.
      if (m_command.Face0Ref != null && e.RhinoObject.RuntimeSerialNumber == m_command.Face0Ref.RuntimeSerialNumber)
        e.DrawObject = false;
      if (m_command.Face1Ref != null && e.RhinoObject.RuntimeSerialNumber == m_command.Face1Ref.RuntimeSerialNumber)
        e.DrawObject = false;
      base.PreDrawObject(e);
    }

    protected override void PreDrawObjects(DrawEventArgs e)
    {
      var doc = e.RhinoDoc;
      // Nothing, not even the side previews, is drawn until the command has fillet previews.
      if (m_command.PreviewFillets == null)
        return;

      // Colors and materials are recomputed every frame, but only for sides that have preview
      // breps; otherwise the fields keep their earlier values.
      if( m_command.PreviewBreps0 != null && m_command.PreviewBreps0.Count > 0)
      {
        var object0 = m_command.Face0Ref?.Object();
        GetMaterialAndColor(object0, doc, out _color0, out _material0);
      }
      if (m_command.PreviewBreps1 != null && m_command.PreviewBreps1.Count > 0)
      {
        var object1 = m_command.Face1Ref?.Object();
        GetMaterialAndColor(object1, doc, out _color1, out _material1);
      }
      // Preview the original surfaces shaded, don't double draw the surface edges
      DrawPreviewBreps(m_command.PreviewBreps0, e, _material0, _color0);
      DrawPreviewBreps(m_command.PreviewBreps1, e, _material1, _color1);
      // Preview the trimmed fillet surfaces using the current layer's color
      if( m_command.PreviewFillets != null)
      {
        System.Drawing.Color color = doc.Layers.CurrentLayer.Color;
        Rhino.Display.DisplayMaterial material = doc.Views.ActiveView.DisplayPipeline.SetupDisplayMaterial(color);
        DrawPreviewBreps(m_command.PreviewFillets, e, material, color);
      }


      // For a single-face deformable fillet, the isocurves at the lowest and highest parameters of
      // the face's first direction are drawn as its two end curves.
      foreach (Brep brep in m_command.PreviewFillets)
      {
        if (brep.Faces.Count == 1)
        {
          BrepFace face = brep.Faces[0];
          // Preview the void on the inside edge of
          // the deformable fillet as a curve
          if (1 == m_command.BlendType)
          {
            var domain = face.Domain(0);
            Curve lowerV = face.IsoCurve(1, domain.Min);
            Curve upperV = face.IsoCurve(1, domain.Max);
            DrawCurve(lowerV);
            DrawCurve(upperV);
          }
        }
      }


      // Draws a curve's control polygon and control points in the feedback color so its degree and
      // point count are visible; a curve without a NURBS form draws nothing.
      void DrawCurve(Curve curve)
      {
        // Compute 3d points to show what the curve degree is
        if (curve.HasNurbsForm() != 0)
        {
          NurbsCurve nurbs = curve.ToNurbsCurve();
          Point3d[] controlVectors = new Point3d[nurbs.Points.Count];
          for (int i = 0; i < nurbs.Points.Count; i++)
          {
            controlVectors[i] = new Point3d(nurbs.Points[i].m_vertex);
          }

          e.Display.DrawPolyline(controlVectors, Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor);
          for (int i = 0; i < nurbs.Points.Count; i++)
          {
            e.Display.DrawPoint(controlVectors[i], PointStyle.RoundControlPoint, 2, Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor);
          }
        }
      }
    }

    public void Dispose()
    {
      if( _material0 != null)
      {
        _material0.Dispose();
        _material0 = null;
      }
      if( _material1 != null)
      {
        _material1.Dispose();
        _material1 = null;
      }
      Enabled = false;
    }


  }

}

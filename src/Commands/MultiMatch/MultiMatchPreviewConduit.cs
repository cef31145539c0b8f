/*
 * Draws a preview for a multi-match command and provides a small tethered control for choosing
 * edge continuity. The conduit reads shared state from MultiMatchCommand (input object reference,
 * preview surface, tethers and unselected edge indices) on every redraw, so changes made by the
 * command show up at the next view update. The form binds its colors and visibility to the tether
 * it is given and sends G0, G1 or G2 choices to that tether's continuity command.
 */
using System;
using System.Drawing;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.UI.Tether;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.Geometry;
using Rhino.UI.Gumball;
using Rhino.Commands;

namespace Commands.Commands.MultiMatch
{
  class MultiMatchPreviewConduit : DisplayConduit
  {
    MultiMatchCommand m_command;
    public MultiMatchPreviewConduit(MultiMatchCommand command)
    {
      m_command = command;
    }
    protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
    {
      if(m_command.inputObjRef != null)
      {
        // Adds the input brep's box so the view's clipping range covers the area the preview
        // replaces; false requests the quicker, less exact box.
        e.IncludeBoundingBox(m_command.inputObjRef.Brep().GetBoundingBox(false));
      }
    }
    /// <summary>
    /// Runs per drawn object, since e.RhinoObject is checked below, and draws the preview and edge
    /// highlights on each call.
    /// </summary>
    protected override void PreDrawObject(DrawObjectEventArgs e)
    {
      if (m_command.previewSurface == null) return;

      e.Display.DrawBrepWires(m_command.previewSurface.ToBrep(), Color.Black);

      var display = e.Display.DisplayPipelineAttributes.EnglishName;
      // Shading is skipped only in Wireframe and Ghosted; for example, a display named Shaded gets
      // both wires and the light gray shaded surface.
      if (display != "Wireframe" & display != "Ghosted")
      {
        var m = new DisplayMaterial(Color.LightGray, Color.White, Color.White, Color.Black, 30, 0);
        e.Display.DrawBrepShaded(m_command.previewSurface.ToBrep(), m);
      }

      // An alpha of 64 out of 255 makes the selection color about a quarter opaque, so highlights
      // do not hide the preview beneath.
      DisplayPen fullEdgePen = new DisplayPen
      {
        Color = Color.FromArgb(64, Rhino.ApplicationSettings.AppearanceSettings.SelectedObjectColor),
        Thickness = 3
      };
      foreach (var tether in m_command.Tethers)
      {
        if (tether is BrepEdgeTether edgeTether)
        {
          e.Display.DrawCurve(edgeTether.Edge.ToNurbsCurve(), fullEdgePen);
        }
        if (tether is BrepFaceTether faceTether)
        {
          var adjacentEdges = faceTether.Face.AdjacentEdges();
          foreach (var edge in adjacentEdges)
          {
            // Edges the user has excluded from a face's set stay unhighlighted; edge here is an
            // index into the face's brep edge list.
            if (!(m_command.UnselectedEdgeIndices.Contains(edge))) {
              e.Display.DrawCurve(faceTether.Face.Brep.Edges[edge].ToNurbsCurve(), fullEdgePen);
            }
          }
        }

      }

      if (m_command.inputObjRef == null) return;
      // Hides the original input object so that only the preview is visible in its place.
      if (e.RhinoObject.RuntimeSerialNumber == m_command.inputObjRef.RuntimeSerialNumber)
      {
        e.DrawObject = false;
      }
    }
    protected override void PostDrawObjects(DrawEventArgs e)
    {
      base.PostDrawObjects(e);
    }
    protected override void ObjectCulling(CullObjectEventArgs e)
    {
    }
  }
  class MultiMatchTetheredForm : TetheredForm
  {
    /// <summary>
    /// The constructor's parameter of the same name hides this field, so the constructor's
    /// statements act on the parameter.
    /// </summary>
    public BrepEdgeTether viewModel = new BrepEdgeTether(null);
    SegmentedButton continuityButton = new SegmentedButton();
    /// <summary>
    /// Limits input to the range 0.005 to 100, shown with three decimals and stepping by 0.05.
    /// </summary>
    NumericUpDownWithUnitParsing radiusControl = new NumericUpDownWithUnitParsing(snapToCursor: true) {  DecimalPlaces = 3, Increment = 0.05, MinValue = 0.005, MaxValue = 100 };
    Eto.Forms.Label textLabel = new Eto.Forms.Label();
    Eto.Forms.Panel labelPanel = new Eto.Forms.Panel();
    public MultiMatchTetheredForm(MultiMatchEdgeTether viewModel) : base (viewModel)
    {
      Width = 80;
      Height = 40;
      // Copies the form size into the tether so it knows the form's 80 by 40 extent.
      viewModel.FormWidth = Width;
      viewModel.FormHeight = Height;

      textLabel.BackgroundColor = Eto.Drawing.Colors.Transparent;
      textLabel.MouseWheel += TextLabel_MouseWheel;
      this.LostFocus += TetheredForm_LostFocus;

      var backgroundPanel = new PanelWithBorder()
      {
        BorderColor = Rhino.ApplicationSettings.AppearanceSettings.TrackingColor.ToEto(),
        BorderThickness = 1,
        BackgroundColor = Rhino.ApplicationSettings.AppearanceSettings.ViewportBackgroundColor.ToEto()
      };
      // The lambdas are typed as Tether, so these bindings expect the form's data context to be a
      // Tether.
      backgroundPanel.BindDataContext(c => c.BackgroundColor, (Rhino.UI.Tether.Tether m) => m.BackgroundColor);
      backgroundPanel.BindDataContext(c => c.BorderColor, (Rhino.UI.Tether.Tether m) => m.ForegroundColor);
      radiusControl.BindDataContext(c => c.TextColor, (Rhino.UI.Tether.Tether m) => m.ForegroundColor);
      textLabel.BindDataContext(c => c.TextColor, (Rhino.UI.Tether.Tether m) => m.ForegroundColor);
      this.BindDataContext(c => c.Visible, (Rhino.UI.Tether.Tether m) => m.Visible);

      // All three segments share one command and differ only in the continuity option they pass as
      // its parameter.
      ButtonSegmentedItem g0 = new ButtonSegmentedItem()
      {
        Text = "G0",
        Command = viewModel.ContinuityCommand,
        CommandParameter = NurbsMultiMatcher.EdgeContinuityOption.Position
      };
      ButtonSegmentedItem g1 = new ButtonSegmentedItem()
      {
        Text = "G1",
        Command = viewModel.ContinuityCommand,
        CommandParameter = NurbsMultiMatcher.EdgeContinuityOption.Tangency
      };
      ButtonSegmentedItem g2 = new ButtonSegmentedItem()
      {
        Text = "G2",
        Command = viewModel.ContinuityCommand,
        CommandParameter = NurbsMultiMatcher.EdgeContinuityOption.Curvature
      };
      continuityButton.Items.Add(g0);
      continuityButton.Items.Add(g1);
      continuityButton.Items.Add(g2);
      continuityButton.SelectionMode = SegmentedSelectionMode.Single;
      labelPanel.Padding = new Eto.Drawing.Padding(3,2);
      labelPanel.Content = textLabel;
      labelPanel.MouseWheel += TextLabel_MouseWheel;
      this.MouseWheel += TextLabel_MouseWheel;
      StackLayout buttonLayout = new StackLayout((StackLayoutItem)continuityButton) { Orientation = Eto.Forms.Orientation.Vertical };
      buttonLayout.BackgroundColor = Eto.Drawing.Colors.Transparent;
      buttonLayout.MouseWheel += TextLabel_MouseWheel;
      
      textLabel.Visible = true;
      textLabel.MouseDown += TextLabel_MouseDown;
      radiusControl.Visible = false;
      backgroundPanel.Content = buttonLayout;
      this.Content = backgroundPanel;
    }
    

    /// <summary>
    /// Leaves wheel events unhandled so scrolling over the form can still reach other handlers.
    /// </summary>
    private void TextLabel_MouseWheel(object sender, Eto.Forms.MouseEventArgs e)
    {
      e.Handled = false;
    }

    private void TetheredForm_LostFocus(object sender, EventArgs e)
    {
      // For example, a value of 12.3456 shows as 12.346 and 0.5 as 0.500.
      textLabel.Text = radiusControl.Value.ToString("#0.000");
      labelPanel.Visible = true;
      radiusControl.Visible = false;
    }

    private void RadiusControl_LostFocus(object sender, EventArgs e)
    {
      
    }

    /// <summary>
    /// Swaps the label for the numeric editor and focuses it, so typing goes straight to the radius
    /// value.
    /// </summary>
    private void TextLabel_MouseDown(object sender, Eto.Forms.MouseEventArgs e)
    {
      labelPanel.Visible = false;
      radiusControl.Visible = true;
      radiusControl.Focus();
    }
  }
}

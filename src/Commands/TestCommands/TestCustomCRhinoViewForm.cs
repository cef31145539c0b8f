/*
 * Provides a floating form for a document that hosts a live viewport beside a panel of buttons.
 * Show keeps at most one form per document by storing it in the document's RuntimeData under the
 * form's type. Unloading the form removes that entry and disposes the viewport. The button panel
 * reaches the viewport through the form's Viewport property, which is null after unload.
 */
using System;
using System.Collections.Generic;

using Eto.Forms;
using Eto.Drawing;
using Rhino;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.Display;
using System.Windows.Input;

namespace Commands.Commands.TestCommands
{
  class TestCustomCRhinoViewForm : FloatingForm
  {
    public static TestCustomCRhinoViewForm Show(RhinoDoc doc)
    {
      // If a form is already stored for this document, it is returned as is and is not shown
      // again.
      doc.RuntimeData.TryGetValue(Key, out object value);
      if (value is TestCustomCRhinoViewForm form)
        return form;
      doc.RuntimeData[Key] = form = new TestCustomCRhinoViewForm(doc);
      EtoExtensions.Show(form, doc);
      return form;
    }

    /// <summary>
    /// The type object serves as the RuntimeData key, so every instance of this form shares one
    /// slot per document.
    /// </summary>
    static object Key => typeof(TestCustomCRhinoViewForm);

    private TestCustomCRhinoViewForm(RhinoDoc doc)
    {
      this.UseRhinoStyle();
      Doc = doc;
      Title = "TestCustomCRhinoView";
      Resizable = true;
      MinimumSize = new Size(300, 200);
      Minimizable = false;
      Maximizable = false;
      ShowInTaskbar = false;
      ShowActivated = false;
      Size = new Size(640, 480);
      // The viewport starts with three quarters of the width. The tool panel keeps at least 50
      // pixels.
      Content = new Splitter
      {
        Orientation = Orientation.Horizontal,
        Panel1 = Viewport = new ViewControl(doc),
        Panel2 = new TestCustomCRhinoViewToolPanel(this),
        Panel2MinimumSize = 50,
        FixedPanel = SplitterFixedPanel.None,
        RelativePosition = 0.75
      };
      Viewport.Viewport?.ZoomExtents();
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      // The view is zoomed again once the form is on screen and then refreshed, so the extents fit
      // the displayed control.
      Viewport.Viewport?.ZoomExtents();
      Viewport.Refresh();
    }

    public RhinoDoc Doc { get; }
    public ViewControl Viewport { get; private set; }

    protected override void OnUnLoad(EventArgs e)
    {
      base.OnUnLoad(e);

      // When form is unloaded, remove references
      if (Doc.RuntimeData.TryGetValue(Key, out object value) && value == this)
      {
        Doc.RuntimeData.Remove(Key);
      }
      // Viewport is set to null after disposal, so the button handlers' null checks skip it from
      // then on.
      Viewport?.Dispose();
      Viewport = null;
    }
  }

  class TestCustomCRhinoViewToolPanel : Panel
  {
    public TestCustomCRhinoViewToolPanel(TestCustomCRhinoViewForm form)
    {
      Form = form;
      Padding = 0;
      var layout = new RhinoTableLayout(RhinoLayout.PaddingType.Table, RhinoLayout.SpacingType.Tight);
      layout.Rows.Add(CreateButton("Wireframe"));
      layout.Rows.Add(CreateButton("Shaded"));
      layout.Rows.Add(CreateButton("Rendered"));
      // The button zooms the viewport to extents and redraws it, but only while the viewport still
      // exists.
      layout.Rows.Add(new TableRow(new TableCell[]
      {
        new TableCell(new Button { Text = "Zoom Extents", Command = new Command((s, e) => { if(Form.Viewport?.Viewport is not null) { Form.Viewport?.Viewport.ZoomExtents(); Form.Viewport.Refresh(); } } ) }, true)
      }));
      // A null row acts as a scaling spacer that keeps the buttons packed at the top.
      layout.Rows.Add(null);

      Content = layout;
    }

    TableRow CreateButton(string text)
    {
      return new TableRow(new TableCell[]
      {
        new TableCell(new Button { Text = text, Command = new Command((s, e) => {
          if (Form.Viewport?.Viewport is not null) {
            // The button text is used as a display mode name. If no mode has that name, the click
            // does nothing.
            var desc = DisplayModeDescription.FindByName(text);
            if (desc is not null) {
              Form.Viewport.Viewport.DisplayMode = desc;
              Form.Viewport.Refresh();
              Form.Viewport.Viewport.ZoomExtents();
            }
          }
        } ) }, true)
      });
    }

    TestCustomCRhinoViewForm Form { get; }
  }
}

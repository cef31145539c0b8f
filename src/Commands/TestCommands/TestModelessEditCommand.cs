/*
 * Runs a modeless edit mode tied to one document through a floating form. The command shows the
 * form unless one is already active for the document. Showing the form turns on a display conduit,
 * and closing it turns the conduit off and reports the Apply or Cancel result. While on, the
 * conduit writes a red notice in the owning document's viewports and a gray notice in other
 * documents that have no form of their own.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.UI;
using Rhino.Commands;

using Eto.Forms;
using Rhino.UI.Gumball;
using Rhino.UI.Controls;
using Rhino.Display;
using System.Drawing;
using Rhino.Geometry;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.TestCommands
{
  [System.Runtime.InteropServices.Guid("B652A615-D66B-4E54-8103-CC1DA57AC0F2")]
  [CommandStyle(Style.Hidden)]
  public class TestModelessEditCommand : Command
  {
    #region overrides
    public override string EnglishName => nameof(TestModelessEditCommand);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (null == doc)
        return Result.Failure;

      // Checks both that a form exists and that its conduit is enabled.
      var is_running = TestModelessModeFloatingForm.InEditMode(doc);
      if (is_running)
      {
        RhinoApp.WriteLine($"Already in {LocalName} mode");
        return Result.Success;
      }
      // Reuses a form already attached to the document, or creates one when none is found.
      TestModelessModeFloatingForm.FromDocument(doc, true).Show(doc);
      RhinoApp.WriteLine($"{LocalName} mode started");
      return Result.Success;
    }
    #endregion

  }

  class TestModelessModeFloatingForm : FloatingForm
  {
    MyDisplay _myDisplay;

    #region statics
    public static bool InEditMode(RhinoDoc doc)
    {
      var window = FromDocument(doc, false);
      // A form whose conduit was never created or was already released does not count as being in
      // edit mode.
      return null != window && null != window._myDisplay && window._myDisplay.Enabled;
    }

    /// <summary>
    /// Returns the first form of this type registered for the document. When createIfNotFound is
    /// false it may return null, and it always returns null for a null document.
    /// </summary>
    public static TestModelessModeFloatingForm FromDocument(RhinoDoc doc, bool createIfNotFound)
    {
      if (null == doc)
        return null;

      var window = doc.WindowsFromDocument<TestModelessModeFloatingForm>()?.FirstOrDefault();
      if (null == window && createIfNotFound)
        window = new TestModelessModeFloatingForm(doc.RuntimeSerialNumber);
      return window;
    }
    #endregion

    TestModelessModeFloatingForm(uint docRuntimeSerialNumber)
    {
      DocumentRuntimeSerialNumber = docRuntimeSerialNumber;
      Title = "Test Modeless Edit Command";
      Padding = 0;

      var table = new RhinoTableLayout(RhinoLayout.PaddingType.Form, RhinoLayout.SpacingType.Form);
      table.Rows.Add(new Label { Text = $"Editing document {docRuntimeSerialNumber}" });
      table.Rows.Add(null);

      var apply_button = new Button { Text = "Apply" };
      apply_button.Command = new Eto.Forms.Command((s, e) =>
      {
        // Result is set before Close so OnClosed can report it. Closing by other means leaves
        // whatever value Result already had.
        Result = Result.Success;
        Close();
      });
      table.Rows.Add(apply_button);

      var cancel_button = new Button { Text = "Cancel" };
      cancel_button.Command = new Eto.Forms.Command((s, e) =>
      {
        Result = Result.Cancel;
        Close();
      });
      table.Rows.Add(cancel_button);

      Content = table;
    }

    public uint DocumentRuntimeSerialNumber { get; }


    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      // The conduit is turned on only once the form is actually shown, not at construction.
      Enable(true);
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);
      // Disabled first, so the viewports are redrawn without the notice even when the document is
      // closing.
      Enable(false);
      var doc = this.GetRhinoDoc();
      if (doc != null && doc.IsClosing)
      {
        RhinoApp.WriteLine($"Document closed while still in {nameof(TestModelessEditCommand)}");
        return;
      }
      RhinoApp.WriteLine($"{nameof(TestModelessEditCommand)} ended with Result: {Result}");
    }

    public Result Result { get; private set; }

    /// <summary>
    /// Creates the conduit lazily on enable and drops it on disable, so a later enable builds a
    /// fresh one. Every open document is redrawn because the conduit draws in all documents' views.
    /// </summary>
    void Enable(bool enable)
    {
      var need_redraw = false;
      if (enable)
      {
        if (null == _myDisplay)
          _myDisplay = new MyDisplay(DocumentRuntimeSerialNumber);
        if (false == _myDisplay.Enabled)
        {
          _myDisplay.Enabled = true;
          need_redraw = true;
        }
      }
      else
      {
        if (null != _myDisplay)
        {
          _myDisplay.Enabled = false;
          _myDisplay = null;
          need_redraw = true;
        }
      }
      if (need_redraw)
      {
        foreach(var doc in RhinoDoc.OpenDocuments())
          doc.Views.Redraw();
      }
    }

    /// <summary>
    /// Conduit created disabled. It compares each drawn document's serial number with its own to
    /// choose which notice to show.
    /// </summary>
    class MyDisplay : DisplayConduit
    {
      public MyDisplay(uint docSerailNumber)
      {
        Enabled = false;
        DocumentRuntimeSerialNumber = docSerailNumber;
      }
      uint DocumentRuntimeSerialNumber { get; }
      protected override void DrawOverlay(DrawEventArgs e)
      {
        base.DrawOverlay(e);
        if (e.RhinoDoc.RuntimeSerialNumber == DocumentRuntimeSerialNumber)
        {
          // This is the document that started edit
          e.Display.Draw2dText($"In mode-less edit mode for doc {DocumentRuntimeSerialNumber}", Color.FromArgb(175, Color.Red), new Point2d(e.Viewport.Bounds.Width / 2.0, e.Viewport.Bounds.Height / 2), true);
        }
        else
        {
          // Some other document. Need to check if a TestModelessEditCommand is active in this document or not
          var active_dialog = e.RhinoDoc.WindowsFromDocument<TestModelessModeFloatingForm>()?.FirstOrDefault();
          if (null == active_dialog)
          {
            // This is a different document that doesn't have a TestModelessEditCommand going on
            e.Display.Draw2dText("In mode-less edit mode for a different document", Color.FromArgb(175, Color.LightGray), new Point2d(e.Viewport.Bounds.Width / 2.0, e.Viewport.Bounds.Height / 2), true);
          }
        }
      }
    }
  }
}

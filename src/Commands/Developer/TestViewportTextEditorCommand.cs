/*
 * Opens a form holding a text box and a viewport control, and enables a shared display conduit. In
 * the foreground of each redrawn view, the conduit draws whatever the text box currently holds
 * near the lower-right corner. The text is pulled through the GetText delegate on every draw, so
 * edits show up on the next redraw.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI.Controls;


namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class TestViewportTextEditorCommand : Rhino.Commands.Command
  {
    public override string EnglishName => "TestViewportTextEditor";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ViewportTextEditorConduit conduit = null;
      var tb = new TextBox { Text = "Filty Rich Text" };
      conduit = ViewportTextEditorConduit.Instance;
      // Set before the conduit is enabled because DrawForeground calls GetText with no null check.
      conduit.GetText = () => { return tb.Text;} ;

      // test with the same Eto Form
      var form = new Form();
      var panel = new ViewportControl("Viewport Text Editor") { Size = new Size(300, 300) };
      form.Content = new StackLayout { Items = { tb, new StackLayoutItem(panel, true) } };
      conduit.Enabled = true;
      form.Show();

      return Result.Success;
    }
  }

  class ViewportTextEditorConduit : DisplayConduit
  {
    // singletons rock! :)
    static ViewportTextEditorConduit _instance;
    /// <summary>
    /// Created on first use and reused afterwards, so each run rebinds GetText on the same conduit
    /// to its newest text box.
    /// </summary>
    internal static ViewportTextEditorConduit Instance => _instance ?? (_instance = new ViewportTextEditorConduit());

    public string Text { get; set; }

    public Func<string> GetText { get; set; }

    protected override void DrawForeground(DrawEventArgs e)
    {
      var viewportRect = e.Viewport.Bounds;
      // The text starts 100 pixels left of the right edge and 30 above the bottom. For bounds from
      // (0,0) to (800,600) that is (700,570).
      var textLocation = new Point2d(viewportRect.Right - 100, viewportRect.Bottom - 30);
      e.Display.Draw2dText(GetText(), System.Drawing.Color.Black, textLocation, false);
    }
  }
}

// Stand-in for the host application's SDK: a view control that holds its own viewport, and the
// web browser panel. Nothing is drawn and no address is ever loaded.
using System;
using Rhino.Display;

namespace Rhino.UI.Controls
{
  /// <summary>A control showing a viewport of a document: it keeps its own view, nothing is drawn.</summary>
  public partial class ViewControl : Eto.Forms.Drawable
  {
    public ViewControl(RhinoDoc doc) { View = new RhinoView(doc, "ViewControl", false); }
    public RhinoView View { get; }
    public RhinoViewport Viewport => View?.MainViewport;
  }
}

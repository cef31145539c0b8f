/*
 * Display conduit that draws the line in L1 in red after objects are drawn, adding nothing to the
 * view's bounding box.
 */
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;

namespace Commands.Commands.Developer
{
  class PGDrawLinesConduit : DisplayConduit
  {
    public Line L1 { get; set; }

    protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
    {
      return;
    }

    protected override void PostDrawObjects(DrawEventArgs e)
    {
      e.Display.DrawLine(L1, Color.Red);
    }
  }
}

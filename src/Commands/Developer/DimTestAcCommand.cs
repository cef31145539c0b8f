/*
 * Adds a line from (1,1,0) to (110,120,0) and an aligned linear dimension between its ends. The
 * dimension lies on a plane built from that line's direction and world Z, and the view is redrawn
 * if the dimension is added.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class DimTestAcCommand : Command
  {
    public override string EnglishName => "TestRndAc";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Point3d pt1 = new Point3d(1, 1, 0);
      Point3d pt2 = new Point3d(110, 120, 0);
      Line line = new Line(pt1, pt2);
      doc.Objects.AddLine(line);
      // Midpoint of the two ends, ((1+110)/2, (1+120)/2) = (55.5, 60.5), used as the point the
      // dimension line passes through.
      Point3d pt3 = new Point3d((pt2.X + pt1.X) / 2, (pt2.Y + pt1.Y) / 2, 0);

      Plane dimPlane = new Plane();
      dimPlane.Origin = pt1;
      Vector3d x = new Vector3d(pt2.X, pt2.Y, 0);
      // x crossed with world Z gives a vector in the XY plane at right angles to x. Unitizing
      // afterwards does not change its direction.
      Vector3d y = Vector3d.CrossProduct(x, Vector3d.ZAxis);
      x.Unitize();
      y.Unitize();
      dimPlane.XAxis = x;
      dimPlane.YAxis = y;
      dimPlane.ZAxis = Vector3d.ZAxis;

      Point2d p1 = new Point2d(pt1.X, pt1.Y);
      Point2d p2 = new Point2d(pt2.X, pt2.Y);
      Point2d p3 = new Point2d(pt3.X, pt3.Y);
      LinearDimension ld = new LinearDimension(dimPlane, p1, p2, p3);
      ld.Aligned = true;
      // The view redraws only when the dimension gets a non-empty id, but success is returned
      // either way.
      if (doc.Objects.AddLinearDimension(ld) != Guid.Empty)
      {
        doc.Views.Redraw();
        return Result.Success;
      }

      return Result.Success;
    }
  }
}

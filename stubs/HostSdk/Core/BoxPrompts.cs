// Stand-in for the host application's SDK: the box and rectangle prompts with face counts.
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Rhino.Input
{
  public static partial class RhinoGet
  {
    /// <summary>Two corners on the construction plane, with the count options offered at each
    /// prompt; the corners come back counter-clockwise.</summary>
    public static Result GetRectangleWithCounts(int minimumCount, ref int xCount, int xMinimum, ref int yCount, int yMinimum, out Point3d[] corners)
    {
      int z = 1;
      return GetCorners(false, ref xCount, xMinimum, ref yCount, yMinimum, ref z, 1, out corners);
    }

    /// <summary>Two base corners and a height, with the count options offered at each prompt;
    /// the corners come back bottom counter-clockwise, then top.</summary>
    public static Result GetBoxWithCounts(int minimumCount, ref int xCount, int xMinimum, ref int yCount, int yMinimum, ref int zCount, int zMinimum, out Point3d[] corners)
      => GetCorners(true, ref xCount, xMinimum, ref yCount, yMinimum, ref zCount, zMinimum, out corners);

    static Result GetCorners(bool box, ref int xCount, int xMinimum, ref int yCount, int yMinimum, ref int zCount, int zMinimum, out Point3d[] corners)
    {
      corners = null;
      var x = new OptionInteger(xCount, xMinimum, int.MaxValue);
      var y = new OptionInteger(yCount, yMinimum, int.MaxValue);
      var z = new OptionInteger(zCount, zMinimum, int.MaxValue);
      var plane = RhinoDoc.ActiveDoc?.Views.ActiveView?.ActiveViewport.ConstructionPlane() ?? Plane.WorldXY;
      var prompts = box ? new[] { "First corner of base", "Other corner of base", "Height" } : new[] { "First corner of rectangle", "Other corner" };
      var points = new Point3d[prompts.Length];
      for (var i = 0; i < prompts.Length; i++)
      {
        var gp = new GetPoint();
        gp.SetCommandPrompt(prompts[i]);
        if (i > 0) gp.SetBasePoint(points[i - 1], true);
        while (true)
        {
          gp.ClearCommandOptions();
          gp.AddOptionInteger("XCount", ref x);
          gp.AddOptionInteger("YCount", ref y);
          if (box) gp.AddOptionInteger("ZCount", ref z);
          var rc = gp.Get();
          if (rc == GetResult.Option) continue;
          if (rc != GetResult.Point) return gp.CommandResult() == Result.Success ? Result.Cancel : gp.CommandResult();
          points[i] = gp.Point();
          break;
        }
      }
      xCount = x.CurrentValue; yCount = y.CurrentValue; zCount = z.CurrentValue;
      plane.Origin = points[0];
      plane.ClosestParameter(points[1], out var dx, out var dy);
      if (System.Math.Abs(dx) < RhinoMath.ZeroTolerance || System.Math.Abs(dy) < RhinoMath.ZeroTolerance) return Result.Failure;
      var c0 = plane.PointAt(0, 0); var c1 = plane.PointAt(dx, 0); var c2 = plane.PointAt(dx, dy); var c3 = plane.PointAt(0, dy);
      if (!box) { corners = new[] { c0, c1, c2, c3 }; return Result.Success; }
      var h = (points[2] - points[1]) * plane.ZAxis;
      if (System.Math.Abs(h) < RhinoMath.ZeroTolerance) return Result.Failure;
      var up = plane.ZAxis * h;
      corners = new[] { c0, c1, c2, c3, c0 + up, c1 + up, c2 + up, c3 + up };
      return Result.Success;
    }
  }
}

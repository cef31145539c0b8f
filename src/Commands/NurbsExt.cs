/*
 * Extension returning a NurbsSurface's control point count along U when dir is 0, and along V for
 * any other value.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;

namespace Commands.Commands
{
    static class NurbsExt
  {
    internal static int CVCount(this NurbsSurface srf, int dir)
    {
      if (dir == 0)
        return srf.Points.CountU;
      return srf.Points.CountV;
    }
  }
}

/*
 * Two hidden commands read the decals of one picked object. TestDecals walks every decal and
 * prints its properties, its custom data entries, its UV bounds and its horizontal and vertical
 * sweeps to the command line. TestDecalOwnership advances the decal enumerator once and reads the
 * first decal through three separate variables. Both commands return Failure when no object is
 * picked.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Render;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestDecals : Command
  {
    public override string EnglishName
    {
      get { return "TestDecals"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var go = new GetObject();

      // Get returns Object only when the user picked something; a cancel or any other result ends
      // with Failure before go.Object(0) is read.
      if (go.Get() != GetResult.Object)
        return Result.Failure;

      var robj = go.Object(0);

      // For an object with no decals this loop runs zero times, so nothing is printed but the
      // command still returns Success.
      foreach( var decal in robj.Object().Attributes.Decals )
      {
        RhinoApp.WriteLine("  CRC:          {0}", decal.CRC);
        RhinoApp.WriteLine("  Mapping:      {0}", decal.Mapping);
        RhinoApp.WriteLine("  Projection:   {0}", decal.Projection);
        RhinoApp.WriteLine("  Origin:       {0}", decal.Origin);
        RhinoApp.WriteLine("  Transparency: {0}", decal.Transparency);
        RhinoApp.WriteLine("  Texture Id:   {0}", decal.TextureInstanceId);
        RhinoApp.WriteLine("  Radius:       {0}", decal.Radius);
        RhinoApp.WriteLine("  Height:       {0}", decal.Height);
        RhinoApp.WriteLine("  VectorUp:     {0}", decal.VectorUp);
        RhinoApp.WriteLine("  VectorAcross: {0}", decal.VectorAcross);
        RhinoApp.WriteLine("  MapToInside:  {0}", decal.MapToInside);

        var d0 = new Rhino.Geometry.Point3d(0, 0, 0);
        var d1 = new Rhino.Geometry.Vector3d(0, 1, 0);

        RhinoApp.WriteLine("  BEGIN Custom Data");
        foreach (var nv in decal.CustomData())
        {
          // Color4f values are printed component by component in R, G, B, A order; every other
          // custom value is printed in its own string form.
          if (nv.Value is Rhino.Display.Color4f)
          {
            Rhino.Display.Color4f c = (Rhino.Display.Color4f)nv.Value;
            RhinoApp.WriteLine($"    {nv.Name} = {c.R}, {c.G}, {c.B}, {c.A}");
          }
          else RhinoApp.WriteLine($"    {nv.Name} = {nv.Value}");
        }
        RhinoApp.WriteLine("  END Custom Data");

        // UVBounds writes the four bounds through ref parameters, and ref arguments must be
        // definitely assigned, so the locals start at zero.
        double u0 = 0, v0 = 0, u1 = 0, v1 = 0;
        decal.UVBounds(ref u0, ref v0, ref u1, ref v1);

        RhinoApp.WriteLine("  Min U:        {0}", u0);
        RhinoApp.WriteLine("  Min V:        {0}", v0);
        RhinoApp.WriteLine("  Max U:        {0}", u1);
        RhinoApp.WriteLine("  Max V:        {0}", v1);

        // Each sweep comes back through out parameters as a start and end pair.
        decal.HorzSweep(out double hsta, out double hend);
        RhinoApp.WriteLine("  H-Sweep Sta:  {0}", hsta);
        RhinoApp.WriteLine("  H-Sweep End:  {0}", hend);

        decal.VertSweep(out double vsta, out double vend);
        RhinoApp.WriteLine("  V-Sweep Sta:  {0}", vsta);
        RhinoApp.WriteLine("  V-Sweep End:  {0}", vend);
      }

      return Result.Success;
    }
  }

  [CommandStyle(Style.Hidden)]
  public class TestDecalOwnership : Command
  {
    public override string EnglishName
    {
      get { return "TestDecalOwnership"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var go = new GetObject();

      if (go.Get() != GetResult.Object)
        return Result.Failure;

      var robj = go.Object(0);

      // Only the first element is examined; the enumerator is advanced a single time.
      var e = robj.Object().Attributes.Decals.GetEnumerator();
      // An object with no decals has no current decal, so the reads below are skipped.
      if (!e.MoveNext())
        return Result.Nothing;

      // All three variables take e.Current without moving the enumerator, so every read below goes
      // to the same current decal.
      var d0 = e.Current;
      var d1 = e.Current;
      var d2 = e.Current;

      RhinoApp.WriteLine("CRC:        {0}", d0.CRC);
      RhinoApp.WriteLine("Mapping:    {0}", d1.Mapping);
      RhinoApp.WriteLine("Origin:     {0}", d2.Origin);

      return Result.Success;
    }
  }
}

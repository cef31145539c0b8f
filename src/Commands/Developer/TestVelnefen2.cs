/*
 * Hidden command that repeats the same step 100 times. Each pass creates two providers of a type
 * that reports no custom render meshes. It registers the first and disposes it when registration
 * returns true, then registers the second and ignores the result.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Render.CustomRenderMeshes;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestVelnefen2 : Command
  {
    public override string EnglishName
    {
      get { return "TestVelnefen2"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      for (var i = 0; i < 100; i++)
      {
        var p = new MyProvider();
        var p2 = new MyProvider();
        var r = RenderMeshProvider.RegisterProvider(p, PlugIn);
        if (r)
          p.Dispose();
        RenderMeshProvider.RegisterProvider(p2, PlugIn);
      }

      return Result.Success;
    }

    /// <summary>
    /// The provider answers false for every object and returns null meshes, so it supplies no
    /// meshes for any object.
    /// </summary>
    internal class MyProvider : RenderMeshProvider
    {
      public override string Name => "TestVelnefenProvider";
      public override bool HasCustomRenderMeshes(MeshType mt, Rhino.DocObjects.ViewportInfo vp, RhinoDoc doc, Guid objectId, ref Flags flags, PlugIn plugin, Rhino.Display.DisplayPipelineAttributes attrs)
      {
        return false;
      }

      public override RenderMeshes RenderMeshes(MeshType mt, Rhino.DocObjects.ViewportInfo vp, RhinoDoc doc, Guid objectId, List<Rhino.DocObjects.InstanceObject> ancestry, ref Flags flags, RenderMeshes previousPrimitives, PlugIn plugin, Rhino.Display.DisplayPipelineAttributes attrs)
      {
        return null;
      }
    }
  }
}

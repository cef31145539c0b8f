/*
 * Hidden command that opens the content instance browser three times in a row, limited to
 * materials and textures, each time with a different button set: OK alone, then OK with Apply,
 * then OK with Cancel.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.Render.CustomRenderMeshes;
using U = Rhino.Render.RenderContent.ContentInstanceBrowserButtons;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestContentInstanceBrowser : Command
  {
    public override string EnglishName => "TestContentInstanceBrowser";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The same instanceId is passed by reference to every call, so whatever one browser leaves
      // in it is the starting value for the next. A false result from any call ends the command
      // with Cancel.
      var instanceId = Guid.Empty;

      var kind = Rhino.Render.RenderContentKind.Material | Rhino.Render.RenderContentKind.Texture;
      if( !RenderContent.ShowContentInstanceBrowser(doc, ref instanceId, kind, U.OK) )
        return Result.Cancel;
      if( !RenderContent.ShowContentInstanceBrowser(doc, ref instanceId, kind, U.OK | U.Apply) )
        return Result.Cancel;
      if( !RenderContent.ShowContentInstanceBrowser(doc, ref instanceId, kind, U.OK | U.Cancel) )
        return Result.Cancel;
        
      return Result.Success;
    }
  }
}

/*
 * Hidden command that imports a material file from a fixed path and assigns it to the layers given
 * by the numbers 1 and 2. It returns Failure when the import call reports false.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.Render.CustomRenderMeshes;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class Test76450 : Command
  {
    public override string EnglishName => "Test76450";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var layerList = new[] {1,2};
      
      var filePath = "C:/Users/testuser/Desktop/Things/Aurelia.rmtl";
      
      if(!RenderMaterial.ImportMaterialAndAssignToLayers(doc,filePath,layerList))
        return Result.Failure;
      
      return Result.Success;
    }
  }
}

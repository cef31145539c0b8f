using Rhino;
using static System.Net.Mime.MediaTypeNames;
using Rhino.Commands;
using Rhino.DocObjects;
namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestParallelReflected : Command
  {
    public override string EnglishName { get { return "TestParallelReflected"; } }
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The projection is changed on the ViewInfo's viewport and applied to the active viewport
      // before the copy is disposed at the end of the block.
      using (var view_info = new ViewInfo(doc.Views.ActiveView.ActiveViewport))
      {
        var vp = view_info.Viewport;
        vp.ChangeToParallelReflectedProjection();
        doc.Views.ActiveView.ActiveViewport.SetViewProjection(vp, true);
      }

      doc.Views.Redraw();
      return Result.Success;
    }
  }
}

/*
 * Toggles the active viewport's section behaviour between ClipAndSection and SectionOnly by
 * pushing a modified copy of its view info, then redraws.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestSectionOnlyViewport : Command
  {
    public override string EnglishName => "TestSectionOnlyViewport";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var view = doc.Views.ActiveView;
      if (view != null)
      {
        var vp = view.ActiveViewport;
        var data = new Rhino.DocObjects.ViewInfo(vp);
        var current = data.SectionBehavior;
        // Any behaviour other than ClipAndSection switches to ClipAndSection, so the toggle always
        // ends in one of the two states.
        if (current == Rhino.DocObjects.ViewSectionBehavior.ClipAndSection)
          data.SectionBehavior = Rhino.DocObjects.ViewSectionBehavior.SectionOnly;
        else
          data.SectionBehavior = Rhino.DocObjects.ViewSectionBehavior.ClipAndSection;

        // The view info is a copy, so the change takes effect only when it is pushed back onto the
        // viewport.
        vp.PushViewInfo(data, false);
        doc.Views.Redraw();
      }

      return Result.Success;
    }
  }
}

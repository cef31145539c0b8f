/*
 * Sets the linetype pattern scale on the attributes of every selected object to one number entered
 * by the user, then redraws. Clipping planes are excluded from the selection.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestObjectLinetypeScale : Command
  {
    public override string EnglishName => "TestObjectLinetypeScale";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Clearing the ClipPlane bit from the AnyObject mask allows every object type except
      // clipping planes.
      var rc = RhinoGet.GetMultipleObjects("Select objects", false, ObjectType.AnyObject & ~ObjectType.ClipPlane, out var result);
      if (rc != Result.Success)
        return rc;

      double scale = 1.0;
      // Enter is accepted and keeps the default of 1.0.
      rc = RhinoGet.GetNumber("Scale", true, ref scale);
      if (rc != Result.Success)
        return rc;

      foreach(var objref in result)
      {
        var rhinoObject = objref.Object();
        rhinoObject.Attributes.LinetypePatternScale = scale;
        rhinoObject.CommitChanges();
      }

      doc.Views.Redraw();

      return Result.Success;
    }
  }
}

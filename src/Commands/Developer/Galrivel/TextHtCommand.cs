/*
 * Sets a text height of 11 on a new text entity that is not added to the document, and writes back
 * the height that the entity reports.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

namespace Commands.Commands.Developer.Galrivel
{
  [CommandStyle(Style.Hidden)]
  public class TextHtCommand : Command
  {
    public override string EnglishName { get { return "TestTextHt"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The value is an int that becomes a double when assigned to TextHeight.
      var ht = 11;
      var t1 = new TextEntity();
      t1.TextHeight = ht;
      RhinoApp.WriteLine("Text height: " + t1.TextHeight + " \n");

      return Result.Success;
    }
  }
}

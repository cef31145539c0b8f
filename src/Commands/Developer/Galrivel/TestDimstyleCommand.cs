/*
 * Writes the name, text height and dimension scale of every dimension style in the document to the
 * command line, marking the current style.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace Commands.Commands.Developer.Galrivel
{
  [CommandStyle(Style.Hidden)]
  public class TestDimstyleCommand : Command
  {
    public override string EnglishName { get { return "TestDimstyle"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      foreach (var dimstyle in doc.DimStyles)
      {
        // The current id is read again on each pass; a match prints the marker line before that
        // style's details.
        var current = doc.DimStyles.CurrentId;
        if (dimstyle.Id == current)
          RhinoApp.WriteLine("*Current style*\n");
        RhinoApp.WriteLine("Style name: " + dimstyle.Name + "\n");
        RhinoApp.WriteLine("   Text height: " + dimstyle.TextHeight + "\n");
        RhinoApp.WriteLine("   Dimscale: " + dimstyle.DimensionScale + "\n");
        RhinoApp.WriteLine("\n");
      }

      return Result.Success;
    }
  }
}

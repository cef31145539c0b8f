/*
 * Reports the bold, italic, underline and face-name settings of the first character of a picked
 * annotation's rich text, starting from its dimension style's font values. The command succeeds
 * only when those properties can be read from the text.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;


namespace Commands.Commands.Developer.Galrivel
{
  [CommandStyle(Style.Hidden)]
  public class TestFirstChar : Command
  {
    public override string EnglishName { get { return "TestFirstChar"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Failure stays the result unless FirstCharProperties returns true.
      Result rc = Result.Failure;

      GetObject go = new GetObject();
      go.SetCommandPrompt("Pick annotation");

      GetResult gr = go.Get();
      if (gr != GetResult.Object)
        return rc;

      ObjRef oref = go.Object(0);
      RhinoObject robj = oref.Object();
      AnnotationObjectBase an = robj as AnnotationObjectBase;
      if (an == null)
        return rc;

      AnnotationBase lb = an.Geometry as AnnotationBase;
      string RTF = lb.RichText;
      bool bold = false;
      bool italic = false;
      bool underlined = false;
      string facename = string.Empty;

      DimensionStyle ds = lb.DimensionStyle;
      // The style's font settings seed the ref arguments, so these are the starting values the
      // call works from; the printed values are whatever the call leaves, even when it returns
      // false.
      bold = ds.Font.Bold;
      italic = ds.Font.Italic;
      underlined = ds.Font.Underlined;
      facename = ds.Font.LogfontName;

      if (AnnotationBase.FirstCharProperties(RTF, ref bold, ref italic, ref underlined, ref facename))
        rc = Result.Success;

      RhinoApp.WriteLine("Bold: " + (bold ? "yes" : "no"));
      RhinoApp.WriteLine("Italic: " + (italic ? "yes" : "no"));
      RhinoApp.WriteLine("Underline: " + (underlined ? "yes" : "no"));
      RhinoApp.WriteLine("Facename: " + facename);

      doc.Views.Redraw();

      return rc;
    }

  }
}

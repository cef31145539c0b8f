using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Render;
using Rhino.Display;

namespace Commands.Commands.Developer.Galrivel
{
  [CommandStyle(Style.Hidden)]
  public class TestBBoxCommand : Command
  {
    public override string EnglishName { get { return "TestTextBBox"; } }

    /// <summary>
    /// The bounding box comes from the entity itself, so it shows the TextHeight set on the entity,
    /// not the style height.
    /// </summary>
    public void PrintDimStyle(TextEntity te)
  {
      var ds = te.DimensionStyle;
      var name = ds.Name;
      var id = ds.Id;
      var parentID = ds.ParentId;
      var ht = ds.TextHeight;
      var dimscale = ds.DimensionScale;
      var boundingBox = te.GetBoundingBox(true);

      RhinoApp.WriteLine("\nStyle name: " + name + "\n");
      RhinoApp.WriteLine("Style id: " + id + "\n");
      RhinoApp.WriteLine("Style parentid: " + parentID + "\n");
      RhinoApp.WriteLine("Style Text height: " + ht + "\n");
      RhinoApp.WriteLine("Style Dimscale: " + dimscale + "\n");
      RhinoApp.WriteLine("Bounding box:\n");
      RhinoApp.WriteLine("  " + boundingBox.Min.X + "," + boundingBox.Min.Y + "," + boundingBox.Min.Z + "\n");
      RhinoApp.WriteLine("  " + boundingBox.Max.X + "," + boundingBox.Max.Y + "," + boundingBox.Max.Z + "\n");
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {

      var currentDimstyle = doc.DimStyles.Current;

      var t1 = new TextEntity();
      t1.ParentDimensionStyle = currentDimstyle;
      // The height is set after the parent style, so it overrides the style value on this entity
      // only.
      t1.TextHeight = 10;
      t1.PlainText = "Hello World";
      this.PrintDimStyle(t1);

      var t2 = new TextEntity();      
      var newDimstyle = new DimensionStyle();
      newDimstyle.Name = "NewLocalDimstyle1";
    
#pragma warning disable CS0618 // Type or member is obsolete
      // Add returns an index; the style is fetched again by that index so the entity points at the
      // table's copy, or by name when a style of that name is already in the table.
      var index = doc.DimStyles.Add(newDimstyle, false); //This is supposed to create a LOCAL dimstyle (default) versus derived from model
#pragma warning restore CS0618 // Type or member is obsolete
      
      newDimstyle = index >= 0 ? doc.DimStyles.FindIndex(index) : doc.DimStyles.FindName(newDimstyle.Name);
      t2.ParentDimensionStyle = newDimstyle;
      t2.TextHeight = 10;
      t2.PlainText = "Hello World";
      this.PrintDimStyle(t2);

      return Result.Success;
    }
  }
}

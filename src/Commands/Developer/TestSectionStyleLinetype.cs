/*
 * Gives the layer of a picked object a custom section style whose boundary linetype has two
 * segments of length 5. The layer is then written back to the document and the views are redrawn.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.PlugIns;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestSectionStyleLinetype : Command
  {
    public override string EnglishName => "TestSectionStyleLinetype";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var rc = RhinoGet.GetOneObject("pick object", false, ObjectType.AnyObject, out ObjRef objref);
      if (rc != Result.Success)
        return rc;

      var rhobj = objref.Object();
      // The style is applied to the object's layer, not the object, so every object on that layer
      // shares it.
      var layer = doc.Layers[rhobj.Attributes.LayerIndex];
      var section_style = new Rhino.DocObjects.SectionStyle();
      var linetype = new Linetype();
      linetype.SetSegments(new double[] {5.0, 5.0});
      section_style.SetBoundaryLinetype(linetype);
      layer.SetCustomSectionStyle(section_style);
      // Changes to the layer copy affect the document only after Modify writes it back by the
      // layer's id.
      doc.Layers.Modify(layer, layer.Id, false);
      doc.Views.Redraw();
      return Result.Success;
    }
  }
}

/*
 * Sets the mask frame of each selected text or leader annotation to a capsule shape and writes the
 * change back to the document. Only Leader and TextEntity geometry is replaced. Views are redrawn
 * once after all objects are processed.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestCapsuleFrame : Command
  {
    public override string EnglishName => "TestCapsuleFrame";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var rc = RhinoGet.GetMultipleObjects("Select text or leader", false, ObjectType.AnnotationText, out ObjRef[] objrefs);
      if (rc != Result.Success)
        return rc;
      for (int i = 0; i < objrefs.Length; i++)
      {
        ObjRef objref = objrefs[i];
        // Geometry() returns the object's geometry, which is changed here and then stored with
        // Replace.
        if (objref.Geometry() is AnnotationBase annotation)
        {
          annotation.MaskFrame = DimensionStyle.MaskFrame.CapsuleFrame;
          // A type test selects the Replace overload. An annotation that is neither a Leader nor a
          // TextEntity is changed in memory only.
          if(annotation is Leader leader)
            doc.Objects.Replace(objref, leader);
          if(annotation is TextEntity text)
            doc.Objects.Replace(objref, text);
        }
        objref.Dispose();
      }

      doc.Views.Redraw();

      return Result.Success;
    }
  }
}

/*
 * Hidden command that, when the document has at least one light, moves the first light to layer
 * index 0 and redraws. It does this by duplicating the light's attributes, editing the copy,
 * assigning it back and committing.
 */
using System.Security.Cryptography;
using System.Windows.Forms;
using Eto.Drawing;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.Display;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestBillLightObjectAttributes : Command
  {
    public override string EnglishName { get { return "TestBillLightObjectAttributes"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {

      if (doc.Lights.Count > 0)
      {
        RhinoApp.WriteLine("Barebones test sets layer of the first light object in the table to layer 0");
        RhinoObject source = doc.Lights[0];
        // The layer is edited on a duplicate, and the change reaches the document only through the
        // assignment and CommitChanges that follow.
        ObjectAttributes attrs = source.Attributes.Duplicate();

        attrs.LayerIndex = 0;
        source.Attributes = attrs;
        source.CommitChanges();

        // Reads the layer index back through the table and through the local reference, for
        // comparison after the commit.
        int intBefore = doc.Lights[0].Attributes.LayerIndex;
        int intAfter = source.Attributes.LayerIndex;

        doc.Views.Redraw();
      }

      return Result.Success;
    }

  }
}

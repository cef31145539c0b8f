/*
 * Clears the selection, then selects each active block instance whose placement transform is a
 * mirror, and prints how many selections succeeded.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  public class SelMirroredBlocksCommand : Rhino.Commands.Command
  {
    public override string EnglishName
    {
      get { return LOC.COMMANDNAME("SelMirroredBlocks"); }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      doc.Objects.UnselectAll();

      var settings = new Rhino.DocObjects.ObjectEnumeratorSettings() { ActiveObjects = true };
      var count = 0;
      // ToArray takes every instance up front, before any selection changes.
      foreach (var inst in doc.Objects.GetObjectsByType<Rhino.DocObjects.InstanceObject>(settings).ToArray())
      {
        var th = new Rhino.UI.ObjectManager.TransformHelper(inst.InstanceXform);

        if (th.IsMirror)
        {
          // count rises only when Select returns true, so it can be lower than the number of
          // mirrored instances.
          if (doc.Objects.Select(new Rhino.DocObjects.ObjRef(inst)))
            count++;
        }
      }

      doc.Views.Redraw();
      RhinoApp.WriteLine(Localization.LocalizeString("{0} mirrored blocks selected.", 2484), count);
      return Result.Success;
    }
  }
}

/*
 * Hidden command that prints the Id of every object in the active document's object table. It then
 * reads the first, third and last objects through a helper method and through LINQ.
 */
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Collections.Generic;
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
using System.Linq;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestRalroNo : Command
  {
    public override string EnglishName { get { return "TestRalroNo"; } }

    /// <summary>
    /// Returns null for a null or empty source. A list is read through its indexer; any other
    /// sequence yields the first element of an enumerator, which the using block disposes.
    /// </summary>
    public RhinoObject GetFirst(IEnumerable<RhinoObject> source)
    {
      if (source == null)
        return null;

      if (source is IList<RhinoObject> list)
       {
         if (list.Count > 0)
           return list[0];
       }
       else
       {
         using (var enumerator = source.GetEnumerator())
           if (enumerator.MoveNext())
             return enumerator.Current;
       }
      return null;
    }


    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {

      // Two tables are read: one from the static active document and one from the command's doc
      // argument.
      Rhino.DocObjects.Tables.ObjectTable ot = Rhino.RhinoDoc.ActiveDoc.Objects;
      Rhino.DocObjects.Tables.ObjectTable ot1 = doc.Objects;

      int count  = ot.Count;
      foreach (RhinoObject rhinoObject in ot)
      {
        RhinoApp.WriteLine( string.Format("{0}", rhinoObject.Id) );
      }

      RhinoObject ro1 = GetFirst(ot);
      RhinoObject ro3 = doc.Objects.FirstOrDefault();

      RhinoObject ro4 = Rhino.RhinoDoc.ActiveDoc.Objects.FirstOrDefault();
      // Index 2 yields null when the table holds fewer than three
      // objects.
      RhinoObject ro5 = doc.Objects.ElementAtOrDefault(2);
      RhinoObject ro6 = doc.Objects.LastOrDefault();

      return Result.Success;
    }


  

  }
}

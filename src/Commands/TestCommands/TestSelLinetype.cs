/*
 * Selects objects that use a named linetype. The name is resolved to an index first: "Continuous"
 * maps to -1, and any other name is matched case-insensitively against linetypes that are not
 * deleted, with the first match winning. Then SelCommand's selection runs, keeping only objects
 * that SelFilter accepts.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Commands.Commands.TestCommands
{
  [System.Runtime.InteropServices.Guid("A0050CD7-8117-4EB0-BB4B-7436D1ACAA39")]
  [CommandStyle(Style.Hidden)]
  public class TestSelLinetype : SelCommand
  {
    private string LinetypeName { get; set; }
    private int LinetypeIndex { get; set; }

    public TestSelLinetype()
    {
      m_instance = this;
    }

    private static TestSelLinetype m_instance;

    ///<summary>The only instance of this command.</summary>
    public static TestSelLinetype Instance { get { return m_instance; } }

    public override string EnglishName => LOC.COMMANDNAME("TestSelLinetype");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var gs = new GetString();
      gs.SetCommandPrompt("Enter linetype name");
      gs.GetLiteralString();

      // A cancelled or failed prompt ends the command with the prompt's own result before any
      // lookup.
      if (gs.CommandResult() != Result.Success)
        return gs.CommandResult();

      LinetypeName = gs.StringResult();

      // Exact, case-sensitive comparison, so "continuous" goes through the table search instead.
      if (LinetypeName == "Continuous")
        LinetypeIndex = -1;
      else
      {
        foreach (var ltp in doc.Linetypes)
        {
          if ((null != ltp) && (!ltp.IsDeleted) && (ltp.Name.ToLowerInvariant() == LinetypeName.ToLowerInvariant()))
          {
            LinetypeIndex = ltp.Index;
            break;
          }
        }
      }

      return base.RunCommand(doc, mode);
    }

    /// <summary>
    /// Rejects objects with a custom linetype, text annotations and types outside the listed seven.
    /// It then compares the effective linetype index, taken from the object or from its layer
    /// depending on LinetypeSource. Any other linetype source is rejected.
    /// </summary>
    protected override  bool SelFilter(RhinoObject ro)
    {
    if (null == ro)
      return false;

    if (null != ro.Attributes.GetCustomLinetype())
      return false;

      if (ro.ObjectType == ObjectType.Annotation)
      {
        if ((ro.Geometry as AnnotationBase)?.AnnotationType == AnnotationType.Text)
          return false;
      }

      if (ro.ObjectType != ObjectType.Annotation &&
          ro.ObjectType != ObjectType.Curve &&
          ro.ObjectType != ObjectType.Brep &&
          ro.ObjectType != ObjectType.SubD &&
          ro.ObjectType != ObjectType.Hatch &&
          ro.ObjectType != ObjectType.Detail &&
          ro.ObjectType != ObjectType.Extrusion
         )
        return false;

      if (ro.Attributes.LinetypeSource == ObjectLinetypeSource.LinetypeFromObject)
        return ro?.Attributes?.LinetypeIndex == LinetypeIndex;

      if (ro.Attributes.LinetypeSource == ObjectLinetypeSource.LinetypeFromLayer)
        return ro?.Document?.Layers?.ElementAtOrDefault(ro.Attributes.LayerIndex)?.LinetypeIndex == LinetypeIndex;

      return false;
    }
  }
}

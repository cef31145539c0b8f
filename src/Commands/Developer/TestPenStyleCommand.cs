/*
 * Hidden command that lets the user pick objects and then repeatedly choose an end cap and a join
 * style. After each choice it finds or creates a single-segment linetype with that pair and
 * assigns it to every picked object. The loop keeps running until the prompt returns something
 * other than an option.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestPenStyleCommand : Command
  {
    public override string EnglishName => "TestPenStyle";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var res = RhinoGet.GetMultipleObjects("Select Objects", false, ObjectType.AnyObject, out var refs);
      if (res != Result.Success)
        return res;

      using (var go = new GetOption())
      {
        // Both styles start as Round to match list index 0 and persist across loop passes, so
        // changing only EndCaps keeps the last chosen join.
        var none_linecapstyle = LineCapStyle.Round;
        var none_linejoinstyle = LineJoinStyle.Round;
        go.SetCommandPrompt("Pen Style");
        var idxCapOptions = go.AddOptionList("EndCaps", new []
        {
          "Round",
          "Square",
          "Flat",
        }, 0);

        var idxJoinOptions = go.AddOptionList("Joins", new []
        {
          "Round",
          "Miter",
          "Bevel",
        }, 0);
        
        // Each option click applies immediately; pressing Enter or cancelling ends the loop, and
        // the command still returns Success.
        while (GetResult.Option == go.Get())
        {
          var o = go.Option();
          if (o.Index == idxCapOptions)
          {
            // 0 == Round is default
            none_linecapstyle = LineCapStyle.Round;
            //  1 == Square
            if (1 == o.CurrentListOptionIndex)
              none_linecapstyle = LineCapStyle.Square;
            // 2 == Flat
            if (2 == o.CurrentListOptionIndex)
              none_linecapstyle = LineCapStyle.Flat;
          }

          if (o.Index == idxJoinOptions)
          {
            // 0 == Round
            none_linejoinstyle = LineJoinStyle.Round;
            // 1 == Miter
            if (1 == o.CurrentListOptionIndex)
              none_linejoinstyle = LineJoinStyle.Miter;
            // 2 == Bevel
            if (2 == o.CurrentListOptionIndex)
              none_linejoinstyle = LineJoinStyle.Bevel;
          }
              
          // For example, EndCaps Square with Joins still Round searches for a one-segment linetype
          // with Square/Round and creates "Continuous-Cap(Square) Join(Round)" if none exists.
          var linetype_index = -1;
          // Check whether a linetype with these characteristics already exist
          foreach (var linetype in doc.Linetypes)
          {
            // The match ignores segment length and whether the segment is solid, so any existing
            // one-segment linetype with the same cap and join is reused.
            if (linetype.SegmentCount != 1)
              continue;

            if (linetype.LineCapStyle == none_linecapstyle &&
                linetype.LineJoinStyle == none_linejoinstyle)
            {
              linetype_index = linetype.Index;
              break;
            }
          }

          if (linetype_index < 0)
          {
            Linetype nonecapjoin = new Linetype();
            nonecapjoin.Name = $"Continuous-Cap({none_linecapstyle}) Join({none_linejoinstyle})";
            // One solid segment of length 1.0 gives a continuous line.
            nonecapjoin.AppendSegment(1.0, true);
            nonecapjoin.LineCapStyle = none_linecapstyle;
            nonecapjoin.LineJoinStyle = none_linejoinstyle;
            linetype_index = doc.Linetypes.Add(nonecapjoin);
          }
          
          foreach (var objRef in refs)
          {
            var rdocobj = objRef.Object();
            if (rdocobj != null)
            {
              var attr = rdocobj.Attributes;
              attr.LinetypeIndex = linetype_index;
              // FromObject makes the object use its own linetype index instead of its layer's.
              attr.LinetypeSource = ObjectLinetypeSource.FromObject;
              doc.Objects.ModifyAttributes(objRef, attr, false);
            }
          }
          doc.Views.Redraw();
        }

      }

      return Result.Success;
    }
  }
}

/*
 * Keeps a sample three-line script, a selected substring and a caret position as instance state.
 * Helpers find regex match positions in the text and select a range, which moves the caret to the
 * range's end. The command only resets that state and returns.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Eto.Forms;
using Rhino;
using Rhino.Commands;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class FindReplaceTestAcCommand : Rhino.Commands.Command
  {
    string text, selection;
    int position;

    public override string EnglishName => "TestFindReplaceAc";

    System.Collections.Generic.IList<int> findInAll(string st, bool mc = false, bool mw = false, bool highlight = false)
    {
      if (!string.IsNullOrEmpty(st))
      {
        // st is treated as a regular expression. For example, "AddCircle" yields the start index
        // of each of its two occurrences in text.
        var res = Enumerable.Cast<Match>(Regex.Matches(text, st)).Select(m => m.Index).ToList();
        return res;
      }
      // A null or empty pattern gives an empty list rather than matching at every position.
      return new System.Collections.Generic.List<int>();
    }

    void selectRange(int start, int length)
    {
      selection = text.Substring(start, length);
      // The caret lands just past the selection. Substring throws if start plus length runs beyond
      // text.
      position = start + length;
      var msg = $"selection:{selection}, start:{start}, len:{length}, pos:{position}";
      // The whole text is the message body, and the selection summary is the caption.
      MessageBox.Show(text, msg);
    }

    int caretPosition() { return position; }
    
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      text = "import rhinoscriptsyntax as rs\nrs.AddCircle((0,0,0), 3.0)\nrs.AddCircle((10,10,10), 3.0)";
      selection = "";
      position = 0;

      return Result.Success;
    }

  }
}

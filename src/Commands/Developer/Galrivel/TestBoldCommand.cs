/*
 * Applies bold, italic, underline or a font face to a picked annotation. A loop keeps asking for
 * an object while the user changes options; each option pick rebuilds the getter with the updated
 * choices. Picking an object ends the loop, and the chosen format type then decides which
 * rich-text change is made, with the on/off toggle giving its state.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System.Collections.Generic;

namespace Commands.Commands.Developer.Galrivel
{
  [CommandStyle(Style.Hidden)]
  public class TestBoldCommand : Command
  {
    public override string EnglishName { get { return "TestBold"; } }

    /// <summary>
    /// The order of this enum must match the order of the option list built in the loop, because
    /// the selected list index is cast straight to it.
    /// </summary>
    enum fmttype {Bold, Italic, Underline, Font};

     /// <summary>
     /// This single toggle serves as the on or off state for whichever format type is chosen, not
     /// only for bold.
     /// </summary>
     bool bold = true;
     string currentfacename = "Arial";

 fmttype currentfmttype = fmttype.Bold;

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      GetObject go;
      GetResult result;
      // The loop continues only while the result is an option; an object pick, cancel or any other
      // result leaves it.
      while (true)
      {
        List<string> stringlist = new List<string>(3);
        stringlist.Add("Bold");
        stringlist.Add("Italic");
        stringlist.Add("Underlined");
        var font = "Font_" + currentfacename;
        // Spaces become underscores so the face name forms a single option token; for example
        // "Times New Roman" is shown as "Font_Times_New_Roman".
        font = font.Replace(' ', '_');
        stringlist.Add(font);

        OptionToggle boldValue = new OptionToggle(bold, "no", "yes");

        go = new GetObject();
        go.SetCommandPrompt("Pick annotation");
        int listIndex = go.AddOptionList("FormatType", stringlist, (int)currentfmttype);
        go.AddOptionToggle(Localization.LocalizeCommandOptionName("State", 1309), ref boldValue);
        result = go.Get();
        if (result != GetResult.Option)
        {
          break;
        }
        // Compares the index of the list option with the index of the option just picked, to tell
        // the list apart from the toggle.
        if (listIndex == go.Option().Index)
        {
          currentfmttype = (fmttype)go.Option().CurrentListOptionIndex;
          if (currentfmttype == fmttype.Font)
          {
            // prompt for font
            GetString gs = new GetString();
            gs.SetCommandPrompt("Font");
            gs.SetCommandPromptDefault(currentfacename);
            GetResult rc = gs.GetLiteralString();

            // If the string prompt is cancelled, the earlier face name is kept.
            if (rc == GetResult.String)
              currentfacename = gs.StringResult();
          }
        }
        else
        {
          bold = boldValue.CurrentValue;
        }
      }

      if (result != GetResult.Object)
        return Result.Failure;

      ObjRef objRef = go.Object(0);

      AnnotationObjectBase an = objRef.Object() as AnnotationObjectBase;
      if (an == null)
        return Result.Failure;

      AnnotationBase lb = an.Geometry as AnnotationBase;
      DimensionStyle ds = lb.DimensionStyle;
      string rtf = lb.RichText;

      switch (currentfmttype)
      {
        case fmttype.Bold:
          lb.SetBold(bold);
          break;
        case fmttype.Italic:
          // The value and its negation are passed in the italic pair of flags, so exactly one of
          // them is true and the toggle either sets or clears italic; the underline case below
          // uses the same pattern on the next pair.
          var str = AnnotationBase.FormatRtfString(rtf, false, false, !bold, bold, false, false, false, false, "");
          lb.RichText = str;
          break;
        case fmttype.Underline:
          var ustr = AnnotationBase.FormatRtfString(rtf, false, false, false, false, !bold, bold, false, false, "");
          lb.RichText = ustr;
          break;
        case fmttype.Font:
          // The toggle value is passed along with the face name, so turning it off passes false
          // with the same face.
          lb.SetFacename(bold, currentfacename);
          break;
      }

      an.CommitChanges();

      doc.Views.Redraw();

      return Result.Success;
    } 
  }

}

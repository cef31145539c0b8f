/*
 * Lets the user pick from an option list that reads and writes the static
 * AnnotationViewModel.RtfFontApplyMode. The prompt repeats after each pick and ends on any result
 * other than an option.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI.ViewModels;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class AnnotationTextFontApplyOptionsCommand : Command
  {
    public override string EnglishName => "TestRtfApplyModes";
    
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var go = new GetOption();
      go.SetCommandPrompt("Rtf Font Apply Mode");
      go.AddOptionEnumList("RtfFontApplyMode", AnnotationViewModel.RtfFontApplyMode);
      while (true)
      {
        var res = go.Get();
        if (res != GetResult.Option) { break; }
        var r = go.Option();
        // The list index is cast straight to RtfFontApplyModes, so the list order must match the
        // enum's numbering.
        if (r != null)
          AnnotationViewModel.RtfFontApplyMode = (RtfFontApplyModes) r.CurrentListOptionIndex;
      }
      return Result.Success;
    }
  }
}

/*
 * Selects hatch objects and then keeps offering options until the user stops picking them. Each
 * option changes the hatches' background fill colour or boundary visibility on their object
 * attributes and commits the change.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestHatchAttributesV8 : Command
  {
    public override string EnglishName => "TestHatchAttributesV8";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var rc = RhinoGet.GetMultipleObjects("Select Hatches", false, ObjectType.Hatch, out var result);
      if (rc != Result.Success)
        return rc;

      GetOption go = new GetOption();
      go.SetCommandPrompt("Options");
      int idxBackgroundFill = go.AddOption("BackgroundFill");
      OptionToggle optToggleBoundaryVisible = new OptionToggle(false, "No", "Yes");
      int idxBoundaryVisible = go.AddOptionToggle("BoundaryVisible", ref optToggleBoundaryVisible);
      int idxClearBackgroundFill = go.AddOption("ClearBackgroundFill");
      
      // The loop continues only while an option is picked. Enter, Escape or any other result ends
      // it, and the command still returns Success.
      while (GetResult.Option == go.Get())
      {
        int optionIdx = go.OptionIndex();
        if (idxBackgroundFill == optionIdx 
            || idxClearBackgroundFill == optionIdx)
        {
          var color = System.Drawing.Color.Empty;
          // The short-circuit means ClearBackgroundFill skips the colour prompt and applies
          // Color.Empty. BackgroundFill applies the chosen colour only if the prompt succeeds.
          if(idxClearBackgroundFill == optionIdx || Result.Success == RhinoGet.GetColor("Fill Color", false, ref color))
          {
            foreach(var objref in result)
            {
              var rhinoObject = objref.Object();
              rhinoObject.Attributes.HatchBackgroundFillColor = color;
              rhinoObject.CommitChanges();
            }
          }
        }
        if (idxBoundaryVisible == optionIdx)
        {
          // Picking the toggle flips its CurrentValue before Get returns, so the value read here
          // is the new one.
          bool visible = optToggleBoundaryVisible.CurrentValue;
          foreach(var objref in result)
          {
            var rhinoObject = objref.Object();
            rhinoObject.Attributes.HatchBoundaryVisible = visible;
            rhinoObject.CommitChanges();
          }
        }

        // Redraws after every option, including a cancelled colour prompt that changed nothing.
        doc.Views.Redraw();
      }

      return Result.Success;
    }
  }
}

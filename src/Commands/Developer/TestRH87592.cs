using System.Security.Cryptography;
using System.Windows.Forms;
using Eto.Drawing;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System.Linq;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestRH87592 : Command
  {
    public override string EnglishName { get { return "TestRH87592"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Get the RHINO_SHADED_MODE from the Rhino System
      DisplayModeDescription displayMode = DisplayModeDescription.FindByName("Shaded");
      // get a clone of the display pipeline attributes
      DisplayPipelineAttributes displayPipelineAttributes = displayMode.DisplayAttributes;

      bool success = true;

      // Let's modify all of them - and see if they will all toggle back
      var FrontOverrideObjectTransparency = displayPipelineAttributes.FrontOverrideObjectTransparency;
      displayPipelineAttributes.FrontOverrideObjectTransparency = !displayPipelineAttributes.FrontOverrideObjectTransparency;

      var FrontOverrideObjectReflectivity = displayPipelineAttributes.FrontOverrideObjectReflectivity;
      displayPipelineAttributes.FrontOverrideObjectReflectivity= !displayPipelineAttributes.FrontOverrideObjectReflectivity;

      var BackOverrideObjectTransparency = displayPipelineAttributes.BackOverrideObjectTransparency;
      displayPipelineAttributes.BackOverrideObjectTransparency = !displayPipelineAttributes.BackOverrideObjectTransparency;

      var BackOverrideObjectReflectivity = displayPipelineAttributes.BackOverrideObjectReflectivity;
      displayPipelineAttributes.BackOverrideObjectReflectivity = !displayPipelineAttributes.BackOverrideObjectReflectivity;

      // Update the Rhino display mode with the new attributes
      // Every modified mode must be updated to cause a refresh
      DisplayModeDescription.UpdateDisplayMode(displayMode);

      // Test if changes took - depending how changes are quircky
      displayPipelineAttributes = DisplayModeDescription.FindByName("Shaded").DisplayAttributes;

      // Now test that all of the items are correct
      if (displayPipelineAttributes.FrontOverrideObjectTransparency == FrontOverrideObjectTransparency)
        success = false;

      if (displayPipelineAttributes.BackOverrideObjectTransparency == BackOverrideObjectTransparency)
        success = false;

      if (displayPipelineAttributes.FrontOverrideObjectReflectivity == FrontOverrideObjectReflectivity)
        success = false;

      if (displayPipelineAttributes.BackOverrideObjectReflectivity == BackOverrideObjectReflectivity)
        success = false;


      if (success)
        RhinoApp.WriteLine("RH87592 Property Success");
      else
        RhinoApp.WriteLine("RH87592 Property FAILED");

      return Result.Success;
    }
  }
}

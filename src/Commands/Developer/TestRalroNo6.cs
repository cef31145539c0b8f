/*
 * Hidden command that reads the Rendered display mode's attributes and changes eleven settings.
 * Booleans are negated, the two usage enums swap between Custom and ByDocument, pre-process gamma
 * gains 1, and the front diffuse colour swaps between two named colours. The changes are pushed
 * with UpdateDisplayMode. The mode is then fetched again by name, and each setting is compared
 * with its saved original, printing one success or failure line.
 */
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
  public class TestRalroNo6 : Command
  {
    public override string EnglishName { get { return "TestRalroNo6"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Get the RHINO_RENDERED_MODE from the Rhino System
      DisplayModeDescription displayMode = DisplayModeDescription.FindByName("Rendered");
      // get a clone of the display pipeline attributes
      DisplayPipelineAttributes displayPipelineAttributes = displayMode.DisplayAttributes;

      // Starts true, and any setting that still equals its original clears it.
      bool success = true;
      // Let's modify all of them - and see if they will all toggle back
      var GroundPlane1 = displayPipelineAttributes.GroundPlaneUsage;
      // Custom becomes ByDocument and every other value becomes Custom, so the setting changes
      // from any starting value; ByDocument, for example, becomes Custom.
      displayPipelineAttributes.GroundPlaneUsage = (displayPipelineAttributes.GroundPlaneUsage == DisplayPipelineAttributes.GroundPlaneUsages.Custom)
      ? DisplayPipelineAttributes.GroundPlaneUsages.ByDocument
      : DisplayPipelineAttributes.GroundPlaneUsages.Custom;

      var LinearWorkflowUsage1 = displayPipelineAttributes.LinearWorkflowUsage;
      // Same swap as the ground plane usage: Custom goes to ByDocument, anything else goes to
      // Custom.
      displayPipelineAttributes.LinearWorkflowUsage = (displayPipelineAttributes.LinearWorkflowUsage == DisplayPipelineAttributes.LinearWorkflowUsages.Custom)
      ? DisplayPipelineAttributes.LinearWorkflowUsages.ByDocument
      : DisplayPipelineAttributes.LinearWorkflowUsages.Custom;

      var PreProcessColors1 = displayPipelineAttributes.PreProcessColors;
      displayPipelineAttributes.PreProcessColors = !(displayPipelineAttributes.PreProcessColors);

      var PreProcessTextures1 = displayPipelineAttributes.PreProcessTextures;
      displayPipelineAttributes.PreProcessTextures = !(displayPipelineAttributes.PreProcessTextures);

      var PreProcessGamma = displayPipelineAttributes.PreProcessGamma;
      // Example: 2.2 becomes 3.2. The later check uses exact float equality against the saved
      // value.
      displayPipelineAttributes.PreProcessGamma = displayPipelineAttributes.PreProcessGamma + 1.0f;

      var PostProcessFrameBuffer = displayPipelineAttributes.PostProcessFrameBuffer;
      displayPipelineAttributes.PostProcessFrameBuffer = !(displayPipelineAttributes.PostProcessFrameBuffer);

      var PostProcessGamma = displayPipelineAttributes.PostProcessGamma;
      // Here PostProcessGamma is a boolean and is negated, unlike PreProcessGamma, which is a
      // number.
      displayPipelineAttributes.PostProcessGamma = !(displayPipelineAttributes.PostProcessGamma);

      var FrontFlatShaded = displayPipelineAttributes.FrontFlatShaded;
      displayPipelineAttributes.FrontFlatShaded = !(displayPipelineAttributes.FrontFlatShaded);

      var FrontOverrideObjectColor = displayPipelineAttributes.FrontOverrideObjectColor;
      displayPipelineAttributes.FrontOverrideObjectColor = !(displayPipelineAttributes.FrontOverrideObjectColor);

      var FrontDiffuse = displayPipelineAttributes.FrontDiffuse;
      // Colours are compared by ARGB value. A diffuse colour equal to AntiqueWhite becomes
      // PeachPuff, and any other colour becomes AntiqueWhite, so the value always differs from the
      // original.
      displayPipelineAttributes.FrontDiffuse = (displayPipelineAttributes.FrontDiffuse.ToArgb() == System.Drawing.Color.AntiqueWhite.ToArgb()) ? System.Drawing.Color.PeachPuff : System.Drawing.Color.AntiqueWhite;

      var BakeTextures = displayPipelineAttributes.BakeTextures;
      displayPipelineAttributes.BakeTextures = !(displayPipelineAttributes.BakeTextures);


      // Update the Rendered display mode with the new attributes
      // Every modified mode must be updated to cause a refresh
      DisplayModeDescription.UpdateDisplayMode(displayMode);

      // Test if changes took - depending how changes are quircky
      displayPipelineAttributes = DisplayModeDescription.FindByName("Rendered").DisplayAttributes;

      // Now test that all of the items are correct
      if (displayPipelineAttributes.GroundPlaneUsage == GroundPlane1)
        success = false;

      // Each check only clears the flag and never returns early, so every setting is compared even
      // after a failure.
      if (displayPipelineAttributes.LinearWorkflowUsage == LinearWorkflowUsage1)
        success = false;

      if (displayPipelineAttributes.PreProcessColors == PreProcessColors1)
        success = false;

      if (displayPipelineAttributes.PreProcessTextures == PreProcessTextures1)
        success = false;

      if (displayPipelineAttributes.PreProcessGamma == PreProcessGamma)
        success = false;

      if (displayPipelineAttributes.PostProcessFrameBuffer == PostProcessFrameBuffer)
        success = false;

      if (displayPipelineAttributes.PostProcessGamma == PostProcessGamma)
        success = false;

      if (displayPipelineAttributes.FrontFlatShaded == FrontFlatShaded)
        success = false;

      if (displayPipelineAttributes.FrontOverrideObjectColor == FrontOverrideObjectColor)
        success = false;

      // Compared as ARGB integers because Color equality also compares the colour name, not just
      // the channel values.
      if (displayPipelineAttributes.FrontDiffuse.ToArgb() == FrontDiffuse.ToArgb())
        success = false;

      if (displayPipelineAttributes.BakeTextures == BakeTextures)
        success = false;


      if (success)
        RhinoApp.WriteLine("General Display Property Success");
      else
        RhinoApp.WriteLine("General Display Property FAILED");

      // Success is returned even when a check fails; the outcome is reported only through the
      // printed line.
      return Result.Success;
    }

  }
}

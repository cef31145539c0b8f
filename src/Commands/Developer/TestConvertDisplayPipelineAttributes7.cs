using System;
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
  internal static class EnumExtensions
  {
    /// <summary>
    /// Returns the Next enmeration value. The last value is circular to the first value.
    /// </summary>
    /// <typeparam name="T">The Enumeration.</typeparam>
    /// <param name="src">The source.</param>
    /// <returns>System.Enum.T that is the successor.</returns>
    /// <exception cref="System.ArgumentException">thrown when Enum is not passed.</exception>
    public static T Next<T>(this T src) where T : struct
    {
      // Values are taken from the runtime enum type and wrap round, so the last value maps back to
      // the first.
      if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argument {0} is not an Enum", typeof(T).FullName));

      var Arr = (T[])Enum.GetValues(src.GetType());
      var j = Array.IndexOf<T>(Arr, src) + 1;
      return (Arr.Length == j) ? Arr[0] : Arr[j];
    }
  }


  [CommandStyle(Style.Hidden)]
  public class TestRalroNo7 : Command
  {
    public override string EnglishName { get { return "TestRalroNo7"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Get the RHINO_SHADED_MODE from the Rhino System
      DisplayModeDescription displayMode = DisplayModeDescription.FindByName("Shaded");
      // get a clone of the display pipeline attributes
      DisplayPipelineAttributes displayPipelineAttributes = displayMode.DisplayAttributes;

      bool success = true;

      // Let's modify all of them - and see if they will all toggle back
      var original = displayPipelineAttributes.BackfaceDisplayStyle;
      // Moves to the next backface style, so the new value always differs from the original unless
      // the enum has one member.
      var foo = EnumExtensions.Next(original);
      displayPipelineAttributes.BackfaceDisplayStyle = foo;

      // Update the Rhino display mode with the new attributes
      // Every modified mode must be updated to cause a refresh
      DisplayModeDescription.UpdateDisplayMode(displayMode);

      // Test if changes took - depending how changes are quircky
      displayMode = DisplayModeDescription.FindByName("Shaded");

      // Now test that all of the items are correct
      if (displayMode.DisplayAttributes.BackfaceDisplayStyle == original)
        success = false;

      if (success)
        RhinoApp.WriteLine("General Display Property Success");
      else
        RhinoApp.WriteLine("General Display Property FAILED");

      return Result.Success;
    }

  }
}

/*
 * Lists every font family that the Eto drawing layer reports as available, writing each family's
 * localized name to the Rhino command line followed by the names of its typefaces, each indented
 * by a tab.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Eto.Drawing;
using System.Collections.Generic;

namespace Commands.Commands.Developer.Galrivel
{
  [CommandStyle(Style.Hidden)]
  public class EnumFontsEtoCommand : Command
  {
    public override string EnglishName { get { return "TestEnumFontsEto"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      IEnumerable<FontFamily> fonts = Fonts.AvailableFontFamilies;

      foreach(FontFamily family in fonts)
      {
        var family_name = family.LocalizedName;
        // The string already ends in a line break before WriteLine adds its own, so each family
        // name is followed by a blank line.
        RhinoApp.WriteLine(family_name + " \n");
        var count = System.Linq.Enumerable.Count(family.Typefaces);
        foreach(var face in family.Typefaces)
          RhinoApp.WriteLine("\t"+face.Name + "\n\n");
      }

      return Result.Success;
    }
  }
}

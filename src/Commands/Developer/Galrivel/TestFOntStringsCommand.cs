/*
 * Asks for a font family name, with Arial as the default when the user presses Enter, and writes
 * the name strings and style flags of every installed face in that family to the command line.
 * Each face is printed as its own block, with a dashed separator first.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Commands.Commands.Developer.Galrivel
{
  [CommandStyle(Style.Hidden)]
  public class TestFOntStringsCommand : Command
  {
    public override string EnglishName { get { return "TestFontStrings"; } }

    /// <summary>
    /// Writes one face's names and flags as tab-separated label and value lines, turning booleans
    /// into Yes or No.
    /// </summary>
    void DescribeFont(Rhino.DocObjects.Font f)
    {
      RhinoApp.WriteLine("------------");
      RhinoApp.WriteLine(" \nDescription\t\t" + f.Description??"");
      RhinoApp.WriteLine("FamilyName\t\t" + f.FamilyName);
      RhinoApp.WriteLine("FaceName\t\t" + f.FaceName);
      RhinoApp.WriteLine("LogfontName\t\t" + f.LogfontName);
      RhinoApp.WriteLine("PostScriptName\t\t" + f.PostScriptName);
      RhinoApp.WriteLine("RichTextFontName\t\t" + f.RichTextFontName);
      RhinoApp.WriteLine("Bold\t\t" + (f.Bold ? "Yes" : "No"));
      RhinoApp.WriteLine("Weight\t\t" + f.Weight);
      RhinoApp.WriteLine("Italic\t\t" + (f.Italic ? "Yes" : "No"));
      RhinoApp.WriteLine("Style\t\t" + f.Style);
      RhinoApp.WriteLine("IsSymbolFont\t\t" + (f.IsSymbolFont ? "Yes" : "No"));
      RhinoApp.WriteLine("Simulated\t\t" + (f.IsSimulated ? "Yes" : "No"));
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var faceName = "Arial";
      GetString familygs = new GetString();
      familygs.SetCommandPrompt("Font family name <" + faceName + ">");
      familygs.AcceptNothing(true);
      GetResult rs = familygs.Get();
      // Any result other than a string, such as a cancel or an empty entry, keeps the default
      // name.
      if (rs == GetResult.String)
        faceName = familygs.StringResult();

      // Get all installed version of this font.
      Font[] installedFonts = Rhino.DocObjects.Font.InstalledFonts(faceName);

      // Walk all the installed fonts.
      foreach (Font fontFace in installedFonts)
      {
        // A family with no installed faces gives an empty array, so nothing is printed and the
        // command still reports Success.
        DescribeFont(fontFace);
      }

      return Result.Success;
    }
  }
}

/*
 * Prints to the command line the family, typeface, bold flag and style of every Eto typeface whose
 * family name contains "Arial". It then prints a heading for Rhino's installed fonts filtered the
 * same way.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class FontTestAcCommand : Command
  {
    public override string EnglishName => "TestFontAc";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Action<string> wl = s => RhinoApp.WriteLine(s);
      // Contains is case-sensitive, so a family spelled only in lower case would not be listed.
      var ets = Eto.Drawing.Fonts.AvailableFontFamilies.Where(ff => ff.Name.Contains("Arial")).SelectMany(ff => ff.Typefaces);

      wl("Eto:\r\n====");
      foreach (var ft in ets.Where(ff => ff.Family.Name.Contains("Arial")))
      {
        wl($"family: *{ft.Family.Name}*, typeface: *{ft.Name}*, bold:{ft.Bold}, weight: {ft.FontStyle}");
      }

      var rets = Rhino.DocObjects.Font.InstalledFonts().Where(aoeu => aoeu.FamilyName.Contains("Arial"));
  
      wl("Rhino:\r\n======");

      return Result.Success;
    }
  }
}

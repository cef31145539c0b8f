/*
 * Writes the name of each font family installed on the system to the command line, using the
 * System.Drawing installed-font collection in place of Eto.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

namespace Commands.Commands.Developer.Galrivel
{
  [CommandStyle(Style.Hidden)]
  public class EnumFontsWpfCommand : Command
  {
    public override string EnglishName { get { return "TestEnumFontsWpf"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The collection is built fresh on each run, so its families reflect the fonts installed at
      // that moment.
      var fonts = new System.Drawing.Text.InstalledFontCollection();
      var font_families = fonts.Families;

      foreach(var family in font_families)
      {
        var family_name = family.Name;
        RhinoApp.WriteLine(family_name + " \n");
      }

      return Result.Success;
    }
  }
}

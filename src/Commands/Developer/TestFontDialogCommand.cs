/*
 * Opens an Eto font dialog and prints the family, typeface and size each time the font changes.
 * Off macOS it also prints whether the dialog closed with Ok or Yes, along with the final font.
 */
using Eto.Forms;
using Rhino;
using Rhino.Commands;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class TestFontDialogCommand : Rhino.Commands.Command
  {
    static FontDialog fd;
    public override string EnglishName => "TestFontDialogAc";
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      fd = new FontDialog();
      fd.FontChanged += (s, e) => { RhinoApp.WriteLine($"fam:{fd.Font.FamilyName}, face:{fd.Font.Typeface.Name}, sz:{fd.Font.Size}"); };
      // On macOS the dialog's result is not read, so the FontChanged output is the only report.
      if (Rhino.Runtime.HostUtils.RunningOnOSX)
      {
        fd.ShowDialog(null);
      }
      else
      {
        var response = fd.ShowDialog(null);
        RhinoApp.WriteLine($"ok:{response == DialogResult.Ok || response == DialogResult.Yes}, fam:{fd.Font.FamilyName}, fac:{fd.Font.Typeface.Name}, sz:{fd.Font.Size}");
      }
      return Result.Success;    
    }
  }
}

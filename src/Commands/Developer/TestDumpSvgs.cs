/*
 * Writes the SVG text of every entry in Rhino's image resource map to a "rhino_svgs" folder on the
 * desktop. Each file is named from the map entry's file name.
 */
using System.IO;

using Rhino;
using Rhino.Commands;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestDumpSvgs : Command
  {
    public override string EnglishName => "TestDumpSvgs";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var dict = Rhino.UI.ImageResources.ImageIdMap;
      var icons_dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "rhino_svgs");
      if (!Directory.Exists(icons_dir))
        Directory.CreateDirectory(icons_dir);

      foreach (var kv in dict)
      {
        var filename = kv.Value.Item1;
        var svg = Rhino.UI.ImageResources.SvgFromResourceId(kv.Key, false);

        // WriteAllText overwrites any existing file of the same name, so running the command again
        // replaces earlier output.
        File.WriteAllText(Path.Combine(icons_dir, filename), svg);
      }

      return Result.Success;
    }
  }
}

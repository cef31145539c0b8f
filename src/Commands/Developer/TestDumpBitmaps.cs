/*
 * Asks for an icon size and writes every image in Rhino's image resource map as a square bitmap of
 * that size. The files go into a folder on the desktop named after the size.
 */
using System;
using System.IO;

using Rhino;
using Rhino.Commands;
using Rhino.Input;


namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestDumpBitmaps : Command
  {
    public override string EnglishName => "TestDumpBitmaps";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      int width = 24;
      // Enter keeps the default of 24, and the value is limited to 1 to 100. A size of 24 writes
      // to "rhino_bitmaps_24".
      var rc = RhinoGet.GetInteger("Image Width", true, ref width, 1, 100);
      if (rc != Result.Success)
        return rc;

      var dict = Rhino.UI.ImageResources.ImageIdMap;
      var icons_dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), $"rhino_bitmaps_{width}");
      if (!Directory.Exists(icons_dir))
        Directory.CreateDirectory(icons_dir);

      foreach (var kv in dict)
      {
        var filename = kv.Value.Item1;
        var id = kv.Key;
        var svg = Rhino.UI.ImageResources.SvgFromResourceId(id, false);
        // The same width is used for both dimensions, so every bitmap is square.
        var bitmap = Rhino.UI.ImageResources.CreateBitmap(id, width, width, false);

        // Resources that produce no bitmap are skipped without a message.
        if (bitmap != null)
        {
          filename = Path.Combine(icons_dir, filename);
          // The resource file name keeps its base name but gets a .bmp extension, so "x.svg" is
          // saved as "x.bmp".
          filename = filename.Replace(".svg", ".bmp");
          bitmap.Save(filename);
        }
      }

      return Result.Success;
    }
  }
}

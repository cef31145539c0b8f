/*
 * Imports application options from a file. In interactive mode the path comes from an open file
 * dialog filtered to .ini files; otherwise it is typed at the command line. The path is trimmed,
 * given the .ini extension if it has none, and passed to the native options import. A nonzero
 * return is reported as an error, by message box or on the command line depending on the mode.
 */
using System;
using System.IO;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace Commands.UI.Views
{
  /// <summary>
  /// Reads an options file written by OptionsExport back into the application's settings.
  /// </summary>
  public class OptionsImportCommand : Rhino.Commands.Command
  {
    public static string FileExtension => ".ini";
    public static string FileDescription => Localization.LocalizeString("Options files (*.ini)", 1722);

    public override string EnglishName => LOC.COMMANDNAME("OptionsImport");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      string filename;
      if (mode == RunMode.Interactive)
      {
        var openFileDialog = new Eto.Forms.OpenFileDialog { Title = Localization.LocalizeString("Import", 1723) };
        openFileDialog.Filters.Add(new FileFilter(FileDescription, new string[] { FileExtension }));
        if (openFileDialog.ShowDialog(RhinoEtoApp.MainWindow) != DialogResult.Ok)
          return Result.Cancel;
        // Trimming spaces and double quotes turns a value typed with surrounding quotes and a
        // trailing space into the bare path.
        filename = openFileDialog.FileName.Trim(new char[] { ' ', '"' });
      }
      else
      {
        var getString = new Rhino.Input.Custom.GetString();
        getString.SetCommandPrompt(Localization.LocalizeString("Options file name", 1724));
        getString.Get();
        // Cancel or any other non-success result from the prompt is returned unchanged.
        if (getString.CommandResult() != Result.Success)
          return getString.CommandResult();
        filename = getString.StringResult().Trim(new char[] { ' ', '"' });
      }

      if (String.IsNullOrEmpty(filename))
        return Result.Nothing;

      // Only a name with no extension gets one: options becomes options.ini, while options.txt is
      // kept.
      if (!Path.HasExtension(filename))
        filename = Path.ChangeExtension(filename, FileExtension);

      var rc = UnsafeNativeMethods.OptionsManager_Import(filename);
      if (rc != 0)
      {
        string error = string.Format(Localization.LocalizeString("Unable to import options from {0}.", 1725), filename);
        if (mode == RunMode.Interactive)
          MessageBox.Show(RhinoEtoApp.MainWindow, error, EnglishName, MessageBoxType.Error);
        else
          RhinoApp.WriteLine(error);
        return Result.Failure;
      }
      RhinoApp.WriteLine(string.Format(Localization.LocalizeString("Options imported from {0}.", 1726), filename));
      return Result.Success;
    }
  }
}

/*
 * Exports the application options to a file. Interactive runs pick the file from a save dialog and
 * allow overwriting. Scripted runs read the name from the command line and do not allow
 * overwriting. The name is trimmed, gets the options extension if it has none, and the native
 * exporter's return code becomes the command result.
 */
using Commands.UI.Views;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using System;
using System.IO;
using SaveFileDialog = Eto.Forms.SaveFileDialog;

namespace Commands.Commands
{
  public class OptionsExportCommand : Rhino.Commands.Command
  {
    public override string EnglishName => LOC.COMMANDNAME("OptionsExport");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      string filename;
      bool overwriteSetting = mode == RunMode.Interactive;

      if (mode == RunMode.Interactive)
      {
        var saveFileDialog = new SaveFileDialog { Title = Localization.LocalizeString("Export", 1718) };
        saveFileDialog.Filters.Add(new FileFilter(OptionsImportCommand.FileDescription, new string[] { OptionsImportCommand.FileExtension }));

        if (saveFileDialog.ShowDialog(RhinoEtoApp.MainWindow) != DialogResult.Ok)
          return Result.Cancel;
        // Removes surrounding spaces and double quotes, so a quoted path such as "C:\a b\opts" is
        // accepted.
        filename = saveFileDialog.FileName.Trim(new char[] { ' ', '"' });
      }
      else
      {
        var getString = new Rhino.Input.Custom.GetString();
        getString.SetCommandPrompt(Localization.LocalizeString("Options file name", 1719));
        getString.Get();
        // Cancel or no input returns that same result instead of exporting.
        if (getString.CommandResult() != Result.Success)
          return getString.CommandResult();
        filename = getString.StringResult().Trim(new char[] { ' ', '"' });
      }

      if (String.IsNullOrEmpty(filename))
        return Result.Nothing;

      // A bare name such as opts gets OptionsImportCommand.FileExtension added; a name that
      // already has any extension is kept as is.
      if (!Path.HasExtension(filename))
        filename = Path.ChangeExtension(filename, OptionsImportCommand.FileExtension);

      var rc = UnsafeNativeMethods.OptionsManager_Export(filename, overwriteSetting);
      if (rc != 0)
      {
        string error = Localization.LocalizeString("Unable to export options.", 1720);
        if (mode == RunMode.Interactive)
          MessageBox.Show(RhinoEtoApp.MainWindow, error, EnglishName, MessageBoxType.Error);
        else
          RhinoApp.WriteLine(error);
      }
      // The native code is cast straight to Result, so 0 maps to Result.Success and any nonzero
      // code also becomes the command's result after the error is shown.
      return (Result)rc;
    }
  }
}

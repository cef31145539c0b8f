/*
 * Saves a toolbar file chosen from a list to a .rui path picked by the user. RunCommand first
 * shows ContentPanel in a modal dialog, whose Closing handler keeps the dialog open on OK until a
 * file is selected. It then asks for the target path, appends the extension when it is missing,
 * and calls WriteRui; any exception becomes a warning and a Failure result.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.UI.Internal.TabPanels;
using Eto.Forms;
using RUID = Rhino.UI.Forms;
using Rhino.UI;
using System;
using Eto.Drawing;

namespace Commands.Commands.TabPanels
{
  public class ExportRuiFile : Rhino.Commands.Command
  {
    public override string EnglishName => LOC.COMMANDNAME("ExportRuiFile");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var rc = ContentPanel.Show(out var file);

      if (rc != Result.Success)
      {
        return rc;
      }
      // The selection's File can still be null even after the dialog accepts.
      if (file == null)
        return Result.Failure;

      var writeFileDlg = new Eto.Forms.SaveFileDialog
      {
        Title = Rhino.UI.Localization.LocalizeString("File to Write", 2340),
        Filters = { new FileFilter(Localization.LocalizeString("RUI file", this, 2341), "*.rui") }
      };

      if (writeFileDlg.ShowDialog(Rhino.UI.RhinoEtoApp.MainWindow) != DialogResult.Ok)
        return Result.Cancel;

      string filepath = writeFileDlg.FileName;
      // The check ignores case, so "Tools.RUI" is kept as is while "Tools" becomes "Tools.rui".
      if (!filepath.EndsWith(".rui", System.StringComparison.OrdinalIgnoreCase))
      {
        filepath += ".rui";
      }
      try
      {
       file.WriteRui(filepath);
       return Result.Success;
      }
      catch
      {
        var message =Rhino.UI.Localization.LocalizeString("Error writing RUI file '{0}'", 2342);
        message = string.Format(message, filepath);
       // The message box appears only for interactive runs; scripted runs get the command-line
       // message alone.
       if (Rhino.Commands.RunMode.Interactive == mode)
       {
        MessageBox.Show(message, MessageBoxType.Warning);
       }
       RhinoApp.WriteLine(message);
       return Result.Failure;
      }
    }

    class ContentPanel : Panel
    {
      public static Result Show(out ToolBarFileController file)
      {
        using (var dialog = new RUID.CommandDialog())
        {
          dialog.Title = Rhino.UI.Localization.LocalizeString("Select RUI to Write", 2343);
          dialog.Resizable = true;
          dialog.MinimumSize = new Eto.Drawing.Size(200, 200);

          var panel = new ContentPanel();
          dialog.Content = panel;
          // Cancelling closes without any check; only an accepted dialog with no selection is kept
          // open.
          dialog.Closing += (s, e) =>
          {
            if (dialog.Result == Result.Success)
            {
              if (panel.ViewModel.SelectedFile == null)
              {
                e.Cancel = true;
                MessageBox.Show(Rhino.UI.Localization.LocalizeString("You must select a file to export", 2344), MessageBoxType.Warning);
              }
            }
          };
          var rc = dialog.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
          // file is null whenever the dialog was not accepted.
          file = rc == Result.Success
            ? panel.ViewModel.SelectedFile?.File
            : null; 
          return rc; 

        }

      }

      ContentPanel()
      {
        var viewModel = new ToolBarFilesViewModel(false);
        var listbox = new ListBox
        {
          DataStore = viewModel.Files,
        };
        // Two-way binding keeps ViewModel.SelectedFile in step with the list selection, which the
        // Closing check reads.
        listbox.SelectedValueBinding.BindDataContext((ToolBarFilesViewModel m) => m.SelectedFile, Eto.Forms.DualBindingMode.TwoWay);
        Content = listbox;
        DataContext = viewModel;
      }

      /// <summary>
      /// Null if DataContext holds anything other than a ToolBarFilesViewModel.
      /// </summary>
      public ToolBarFilesViewModel ViewModel => DataContext as ToolBarFilesViewModel;
    }
  }
}

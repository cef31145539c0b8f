/*
 * Implements the SaveACopy command, which writes the active document to a new timestamped .3dm
 * file while leaving the open document as it is. RunCommand picks a starting path, and if there is
 * none it hands off to PromptToSaveFirst. It builds a default name with MassageFileName, then gets
 * the target name and version from a save dialog when interactive, or from RunScript's
 * command-line loop when scripted, before calling doc.SaveAs. The instance field version persists
 * between runs, so the last chosen format becomes the next default. _previousPath is reset by
 * document events wired up in the constructor.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.UI.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Forms;
using Rhino.FileIO;
using Rhino.Input;
using Command = Rhino.Commands.Command;

namespace Commands.Commands
{
  /// <summary>
  /// ScriptRunner style lets this command call RhinoApp.RunScript, which PromptToSaveFirst does to
  /// launch _Save.
  /// </summary>
  [System.Runtime.InteropServices.Guid("8F9A09BF-5102-4D1D-B3AA-997ED872FD52")]
  [CommandStyle(Style.ScriptRunner)]
  public class SaveACopy : Command
  {
    /// <summary>
    /// Stores the instance for Instance and hooks two document events so that a new or newly opened
    /// document clears the remembered path.
    /// </summary>
    public SaveACopy()
    {
      _instance = this;
      RhinoDoc.NewDocument += OnNewDocument;
      RhinoDoc.BeginOpenDocument += OnNewDocument;
    }

    /// <summary>
    /// Handles both NewDocument and BeginOpenDocument, so the path remembered for one document does
    /// not seed the default name for the next.
    /// </summary>
    public void OnNewDocument(object sender, DocumentEventArgs args)
    {
      // each time a new document opens clear out _previousPath so SaveACopy doesn't get confused
      _previousPath = null;
    }

    private static SaveACopy _instance;

    /// <summary>
    /// When set, this takes precedence over doc.Path as the base for the suggested file name.
    /// </summary>
    string _previousPath;

    ///<summary>The only instance of the SaveACopy command.</summary>
    public static SaveACopy Instance => _instance;

    public override string EnglishName => LOC.COMMANDNAME(nameof(SaveACopy));

    /// <summary>
    /// Inserts the current local time, formatted as yyyyMMdd_HHmmss, between the base name and the
    /// extension with no separator, so "C:\m\part.3dm" becomes "C:\m\part" plus the fourteen digits
    /// and underscore, then ".3dm". A path without an extension gets ".3dm".
    /// </summary>
    string MassageFileName(string strIn)
    {
      var ext = Path.GetExtension(strIn);
      if (ext == null || ext.Length == 0)
        ext = ".3dm";
      var newname = $"{Path.GetDirectoryName(strIn)}{Path.DirectorySeparatorChar}{Path.GetFileNameWithoutExtension(strIn)}{DateTime.Now:yyyyMMdd_HHmmss}{ext}";
      return newname;
    }

    /// <summary>
    /// Instance field that starts at the running Rhino major version. RunCommand passes it by
    /// reference and overwrites it, so it carries the last chosen format into the next run.
    /// </summary>
    int version = RhinoApp.Version.Major;
    /// <summary>
    /// Scripted prompt loop. Typing a string replaces str and re-prompts. Picking an option updates
    /// the matching ref argument and re-prompts. Enter (accepted via AcceptNothing) ends with
    /// Success, and Cancel ends with Cancel.
    /// </summary>
    Result RunScript(ref string str, ref int version, ref bool saveSmall, ref bool saveTextures, ref bool saveGeometryOnly, ref bool savePluginData)
    {
      var go = new GetString();

      go.AcceptNothing(true);
      go.SetCommandPrompt(Localization.LocalizeString("Filename to save", 1786));
      go.SetCommandPromptDefault(str);

      var new_list_values = new List<string>(RhinoApp.Version.Major);
      int current_list_option = -1;
      // Lists versions from the current major down to 2. With major 8 this gives V8…V2 (7
      // entries), and a stored version of 6 selects index 2. An unknown version falls back to
      // index 0.
      for (int i = RhinoApp.Version.Major; 1 < i; i--)
      {
        new_list_values.Add($"V{i}");
        if (version == i)
          current_list_option = new_list_values.Count - 1;
      }
      if (-1 == current_list_option)
        current_list_option = 0;
      var li_version_index = go.AddOptionList(Localization.LocalizeCommandOptionName("Version",2572), new_list_values, current_list_option);
      var go_save_yes_label = Localization.LocalizeCommandOptionValue("Yes",2588);
      var go_save_no_label = Localization.LocalizeCommandOptionValue("No",2589);
      var saveSmallOpt = new OptionToggle(saveSmall, go_save_no_label, go_save_yes_label);
      var saveSmallIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("SaveSmall", 1787), ref saveSmallOpt);

      var saveTexturesOpt = new OptionToggle(saveTextures, go_save_no_label, go_save_yes_label);
      var saveTexturesIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("SaveTextures", 1789), ref saveTexturesOpt);

      var saveGeometryOpt = new OptionToggle(saveGeometryOnly, go_save_no_label, go_save_yes_label);
      var saveGeometryIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("SaveGeometryOnly", 2580), ref saveGeometryOpt);

      var saveUserDataOpt = new OptionToggle(savePluginData, go_save_no_label, go_save_yes_label);
      var saveUserDataIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("SavePluginData", 2587), ref saveUserDataOpt);

      GetResult res = GetResult.Option;
      while (GetResult.Option == res)
      {
        res = go.Get();
        if (res == GetResult.String)
        {
          str = go.StringResult();
          go.SetCommandPromptDefault(str);
          res = GetResult.Option;
          continue;
        }
        if (res == GetResult.Option)
        {
          int option = go.OptionIndex();
          if (li_version_index == option)
          {
            var op = go.Option();
            if (op != null)
            {
              if (0 <= op.CurrentListOptionIndex && new_list_values.Count > op.CurrentListOptionIndex)
              {
                // Substring(1) drops the leading "V" before parsing. Any failed parse or
                // out-of-range index resets to the current major version.
                if (!int.TryParse(new_list_values[op.CurrentListOptionIndex].Substring(1), out version))
                  version = RhinoApp.Version.Major;
              }
              else
                version = RhinoApp.Version.Major;
            }
            else
              version = RhinoApp.Version.Major;
          }
          else if (saveSmallIndex == option)
          {
            saveSmall = saveSmallOpt.CurrentValue;
          }
          else if (saveTexturesIndex == option)
          {
            saveTextures = saveTexturesOpt.CurrentValue;
          }
          else if (saveGeometryIndex == option)
          {
            saveGeometryOnly = saveGeometryOpt.CurrentValue;
          }
          else if (saveUserDataIndex == option)
          {
            savePluginData = saveUserDataOpt.CurrentValue;
          }
        }
      }
      if (res == GetResult.Cancel)
        return Result.Cancel;
      return Result.Success;
    }

    /// <summary>
    /// Interactive runs show a dialog whose default button runs _Save. Success here means the
    /// document was saved, not that a copy was made. Scripted runs only print the message, and
    /// every path except the dialog's Save button returns Cancel.
    /// </summary>
    Result PromptToSaveFirst(RhinoDoc doc, RunMode mode)
    {
      var strMessage = Localization.LocalizeString("The current file has not yet been saved.\nPlease Save the file before using SaveACopy."
            , 2400);
      if (mode == RunMode.Interactive)
      {
        var dlgMessage = new CommandDialog
        {
          Content = new Label { Text = strMessage },
          Title = Localization.LocalizeString("SaveACopy", 2401),
          ShowHelpButton = false,
        };
        dlgMessage.DefaultButton.Text = Localization.LocalizeString("Save", 2402);
        var rc = dlgMessage.ShowModal(RhinoEtoApp.MainWindow);
        if (rc == Result.Success)
        {
          // No save a copy until you save as
          RhinoApp.RunScript(doc.RuntimeSerialNumber, "_Save", true);
          return Result.Success;
        }
      }
      else
      {
        RhinoApp.WriteLine(strMessage);
      }
      return Result.Cancel;
    }

    /// <summary>
    /// With no remembered path and an unsaved document (null doc.Path), no copy is attempted.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      string strFilename = null;
      if (_previousPath != null)
        strFilename = _previousPath;
      else if (doc.Path != null)
        strFilename = doc.Path;

      if (strFilename == null)
        return PromptToSaveFirst(doc, mode);

      string newname = MassageFileName(strFilename);
      int currentVersion = -1;

      // save options... these defaults take over what a normal .3dm file save would have. 
      // It is what the NativeFileOperations will do
      bool saveSmall = false;
      // Only the scripted branch lets the user change these four flags. The interactive dialog
      // only chooses the name and version, so these defaults are used there.
      bool saveTextures = true;
      bool saveGeometry = false;
      bool savePluginData = true;

      if (RunMode.Interactive == mode)
      {
        var dlg = new Eto.Forms.SaveFileDialog();
        dlg.FileName = newname;
        // Filters are added in the same descending order as RunScript's list, so filter index k
        // corresponds to version major − k.
        for (int i = RhinoApp.Version.Major; 1 < i; i--)
        {
          dlg.Filters.Add(new FileFilter(string.Format(Localization.LocalizeString("Rhino {0} 3D Models (*.3dm)", 2496), i), ".3dm"));
          if (version == i)
            currentVersion = dlg.Filters.Count - 1;
        }
        if (-1 == currentVersion)
          currentVersion = 0;
        dlg.CurrentFilterIndex = currentVersion;
        if (DialogResult.Ok != dlg.ShowDialog(RhinoEtoApp.MainWindow))
          return Result.Cancel;
        if (newname != dlg.FileName)
          newname = dlg.FileName;
        // Recovers the version by counting down from the current major until the selected filter's
        // name matches. With major 8 and the third filter selected, the loop decrements twice and
        // gives 6.
        version = RhinoApp.Version.Major;
        for (int i = 0; i < dlg.Filters.Count; i++)
        {
          if (dlg.Filters[i].Name == dlg.CurrentFilter.Name)
            break;
          version--;
        }
      }
      else
      {
        string wkstr = newname;
        // The ref arguments write the chosen version and flags straight back into the version
        // field and the local flags.
        if (Result.Cancel == RunScript(ref wkstr, ref version, ref saveSmall, ref saveTextures, ref saveGeometry, ref savePluginData))
          return Result.Cancel;
        if (newname != wkstr)
          newname = wkstr;
      }

      // SaveAs writes to newname only. Failure is reported as Result.Failure with no message.
      if (doc.SaveAs(newname, version, saveSmall, saveTextures, saveGeometry, savePluginData))
      {
        RhinoApp.WriteLine(string.Format(Localization.LocalizeString("File successfully saved as {0}", 2403), newname));
        return Result.Success;
      }
      return Result.Failure;
    }
  }
}

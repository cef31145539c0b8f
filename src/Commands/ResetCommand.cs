/*
 * Builds a modal dialog that resets Rhino's windows, toolbars and settings, and can also zip
 * settings files for technical support. RunCommand creates the panel, which creates the view model
 * and binds four checkboxes to it. The dialog's Closing handler applies the checked options when
 * the dialog result is Success. The Closed handler, which runs afterwards, exits Rhino if the
 * Closing handler asked for a restart. A factory reset moves the settings data folder into a
 * timestamped backup beside it, leaving license-related items in place. The support button writes
 * logs, plug-in, settings and UI files into a chosen zip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;
using Rhino.UI.Internal.TabPanels;
using Command = Rhino.Commands.Command;
using SaveFileDialog = Eto.Forms.SaveFileDialog;

namespace Commands.Commands
{
  public class ResetCommand : Command
  {
    public override string EnglishName => LOC.COMMANDNAME("Reset");

    /// <summary>
    /// The Closing handler must be attached before Closed. Closing applies the reset and sets the
    /// restart flag, which Closed then reads.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ResetContentPanel content = new ResetContentPanel(doc);
      CommandDialog dlg = new CommandDialog();
      dlg.Title = Localization.LocalizeString("Reset Rhinoceros To Defaults", 2284);
      dlg.Resizable = false;
      dlg.AutoSize = true;
      dlg.Content = content;
      // Both handlers are on the panel's view model, so the values the user checked are read when
      // the dialog closes.
      dlg.Closing += content.ViewModel.DialogClosing;
      dlg.Closed += content.ViewModel.DialogClosed;
      return dlg.ShowModal(RhinoEtoApp.MainWindow);
    }

    private class ResetContentPanel : RhinoDialogTableLayout
    {
      public ResetContentPanel(RhinoDoc doc) : base(false)
      {
        ViewModel = new ResetViewModel(doc);
        // The first three checkboxes pass true for bindEnabled, so they turn off while Factory
        // Reset is checked. Factory Reset itself always stays enabled.
        Rows.Add(NewCheckBox(
          Localization.LocalizeString("Restore default Window Layout", this, 2285), true,
          Binding.Property<ResetViewModel, bool?>(m => m.RestoreWindowLayout)));
        Rows.Add(NewCheckBox(
          Localization.LocalizeString("Delete toolbar customizations", this, 2286), true,
          Binding.Property<ResetViewModel, bool?>(m => m.DeleteToolBarCustomizations)));
        Rows.Add(NewCheckBox(
          Localization.LocalizeString("Restore default Rhino application settings", this, 2287), true,
          Binding.Property<ResetViewModel, bool?>(m => m.RestoreDefaultRhinoApplicationSettings)));
        Rows.Add(NewCheckBox(
          Localization.LocalizeString("Factory Reset, includes all of the options above", this, 2288), false,
          Binding.Property<ResetViewModel, bool?>(m => m.FactoryReset)));

        Button button = new Button
        {
          Text = Localization.LocalizeString("Save Settings for Support...", 2419),
          ToolTip = Localization.LocalizeString("Create a compressed (zipped) file to send to technical support", 2420)
        };
        button.Click += (s, e) =>
        {
          ViewModel.SaveSettingsForSupport(ParentWindow);
        };

        Rows.Add(new Label {Text = ""});
        Rows.Add(button);

        // Setting DataContext last makes every BindDataContext call above resolve against this
        // view model.
        DataContext = ViewModel;
      }

      private CheckBox NewCheckBox(string text, bool bindEnabled,
        IndirectBinding<bool?> checkedBinding)
      {
        CheckBox checkBox = new CheckBox {Text = text};
        // The binding is two-way, so clicking writes through the view model's setters, which turn
        // null into false.
        checkBox.BindDataContext(c => c.Checked, checkedBinding, DualBindingMode.TwoWay);
        if (bindEnabled)
        {
          // The binding is one-way: the checkbox only follows EnableMinorOptions and never writes
          // back.
          checkBox.BindDataContext(c => c.Enabled, (ResetViewModel m) => m.EnableMinorOptions,
            DualBindingMode.OneWay);
        }

        return checkBox;
      }

      public ResetViewModel ViewModel { get; }
    }

    /// <summary>
    /// Holds the checkbox state and does the reset work. The file helpers count the files and
    /// directories they keep back, and DoFactoryReset uses those counts to decide whether it may
    /// delete the data folder.
    /// </summary>
    private class ResetViewModel : ViewModel
    {
      /// <summary>
      /// Set only after the restart message has been shown. DialogClosed reads it to decide whether
      /// to exit the application.
      /// </summary>
      private bool _restartRequired;
      private int _filesExcluded;
      private int _directoriesExcluded;

      public ResetViewModel(RhinoDoc doc)
      {
        ContainersXml = PlacementFile.GetFileName(false);
        // Each pattern begins with a directory separator, so the EndsWith tests match only a whole
        // final path segment. For example, "x" + separator + "keypairs" matches, but "mykeypairs"
        // does not.
        LicenseCacheFile = Path.DirectorySeparatorChar + "ra_cache.txt";
        LicensesDirectory1 = Path.DirectorySeparatorChar + "License Manager";
        LicensesDirectory2 = Path.DirectorySeparatorChar + "keypairs";
        MacPlugInsDirectory = Path.DirectorySeparatorChar + "MacPlugIns";
        Document = doc;
      }

      public RhinoDoc Document { get; }

      public void DialogClosing(object sender, System.ComponentModel.CancelEventArgs e)
      {
        // Other results, such as a cancel, skip the reset entirely. The event is never cancelled,
        // so the dialog closes in every case.
        if (sender is CommandDialog dlg && dlg.Result == Result.Success)
        {
          // Changing the result to Nothing lets the command report that nothing was done when no
          // option applies.
          if (NothingIsChecked)
          {
            dlg.Result = Result.Nothing;
            return;
          }

          OnApply(dlg);
          if (RestartRequired)
          {
            MessageBox.Show(dlg, Localization.LocalizeString("You must restart rhino to finish resetting", this, 2289), Localization.LocalizeString("Reset Rhinoceros", this, 2290), MessageBoxType.Information);
            _restartRequired = true;
          }
        }
      }

      public void DialogClosed(object? sender, EventArgs e)
      {
        if (_restartRequired)
        {
          RhinoApp.Exit();
        }
      }

      private void OnApply(Control parent)
      {
        // The document's modified flag is captured first so that it can be put back if the reset
        // sets it.
        bool isModified = Document.Modified;

        // Factory reset replaces the other three options. Their checkboxes are disabled and their
        // values are ignored here.
        if (FactoryReset.GetValueOrDefault())
        {
          DoFactoryReset();
        }
        else
        {
          if (RestoreWindowLayout.GetValueOrDefault())
          {
            WindowLayouts.Default.Restore(Document, parent, true);
          }

          if (DeleteToolBarCustomizations.GetValueOrDefault())
          {
            DeleteCusomizationFiles();
          }

          if (RestoreDefaultRhinoApplicationSettings.GetValueOrDefault())
          {
            SetResetSettingsFlags();
          }
        }

        if (Document.Modified && !isModified)
        {
          // Restore document modified state when a user uses reset.
          Document.Modified = false;
        }
      }

      private void DoFactoryReset()
      {
        try
        {
          // The counters are reset here because ExcludeFile and ExcludeDirectory increment them as
          // a side effect during the move below.
          _directoriesExcluded = _filesExcluded = 0;
          SetResetSettingsFlags();
          UnsafeNativeMethods.CRhCommandsCallbacks_SetResetSettings(true);
          NamedCallbacks.SetDeleteToolBarCustomizationsFlag();
          if (HostUtils.RunningOnWindows)
            AdvancedSettings.SetDarkModeToSystemValue();
          Service.FactoryResetSettings();
          string dataFolder = RootSettingsDirectory;
          // No separator is inserted, so the backup name is joined straight onto the data folder
          // path. The backup is therefore a sibling of the data folder rather than inside it, and
          // it survives the DeleteDirectory call below.
          string name = dataFolder + CreateRestorePointName();
          // The name has one-second resolution. This loop keeps generating names until one does
          // not match an existing file or directory.
          while (Directory.Exists(name) || File.Exists(name))
            name = dataFolder + CreateRestorePointName();
          Directory.CreateDirectory(name);
          MoveDirectoryContent(dataFolder, name);

          // The plist path is empty when the native lookup fails, and then no copy is made. A
          // failed copy is ignored so that the rest of the reset still runs.
          if (!string.IsNullOrEmpty(PathToSettingsPlist))
          {
            try
            {
              File.Copy(PathToSettingsPlist, Path.Combine(name, Path.GetFileName(PathToSettingsPlist)));
            }
            catch
            {
            }
          }

          // If anything was kept back, such as license files copied instead of moved, the original
          // folder still holds them and must not be deleted.
          if (_directoriesExcluded + _filesExcluded < 1)
          {
            DeleteDirectory(dataFolder);
          }
        }
        catch (Exception e)
        {
          TabPanelUtilities.DumpException(e);
        }
      }

      /// <summary>
      /// Trailing separators are removed so that appending a name, or cutting at Length + 1, deals
      /// with exactly one separator.
      /// </summary>
      private static string RootSettingsDirectory =>
        FileSettings.GetDataFolder(true).TrimEnd( '\\', '/');

      public void SaveSettingsForSupport(Control parent)
      {
        var saveFileDialog = new SaveFileDialog
        {
          Title = Localization.LocalizeString("Settings File Location", this, 2421),
          Directory = new Uri(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)),
          FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
            Localization.LocalizeString("RhinoSettingsForSupport.zip", this, 2422))
        };
        saveFileDialog.Filters.Add(new FileFilter(Localization.LocalizeString("Compressed (zipped) Folder (.zip)", this, 2423), ".zip"));
        saveFileDialog.CurrentFilterIndex = 0;
        // The owner is the parent itself if it is a window, otherwise the window that contains it.
        Window? ownerWindow = (parent as Window) ?? parent?.ParentWindow;
        // On Mac, this dialog must not be modal, so we just ignore the owner
        if (HostUtils.RunningOnOSX)
          ownerWindow = null;
        else
          ownerWindow ??= RhinoEtoApp.MainWindow;
        var result = saveFileDialog.ShowDialog(ownerWindow);
        if (result == DialogResult.Ok)
        {
          // In case the user doesn't add the zip extension, confirm that file extension is correct
          string filename = saveFileDialog.FileName;
          // The name is checked case-insensitively, so "a.ZIP" is kept as it is, while "a" becomes
          // "a.zip".
          if (!filename.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            filename += ".zip";
          if (CreateTechSupportZipFile(filename))
          {
            RhinoApp.WriteLine(Localization.LocalizeString("Settings to compressed (zipped) file\n{0}", this, 2424), filename);
          }
          else
          {
            MessageBox.Show(ownerWindow, string.Format(Localization.LocalizeString("Error creating compressed (zipped) file\n{0}", this, 2425), filename), Localization.LocalizeString("Error Creating compressed (zipped) File", this, 2426), MessageBoxType.Information);
          }
        }
      }

      private bool CreateTechSupportZipFile(string filename)
      {
        try
        {
          // An existing file is deleted first, because ZipArchiveMode.Create cannot open a file
          // that already exists.
          if (File.Exists(filename))
            DeleteFile(filename);

          // Any exception from opening or adding entries is caught below and returned as false, so
          // the caller shows the error box.
          using var zip = ZipFile.Open(filename, ZipArchiveMode.Create);
          AddFilesToZip(zip, "logs", ".log");
          AddFilesToZip(zip, "Plug-ins", ".xml");
          AddFilesToZip(zip, "settings", ".xml");
          AddFilesToZip(zip, "UI", ".rui");

          return true;
        }
        catch (Exception e)
        {
          TabPanelUtilities.DumpException(e, true);
          return false;
        }
      }

      /// <summary>
      /// The filter is a case-insensitive substring test, not an extension test. For example,
      /// ".xml" also accepts "a.xml.bak", and an empty filter accepts every file.
      /// </summary>
      private static void AddFilesToZip(ZipArchive zipfile, string subdirectory, string allowedFilenameFilter)
      {
        string baseDir = RootSettingsDirectory;
        foreach (var fileInfo in GetFilesForDirectory(new DirectoryInfo(Path.Combine(baseDir, subdirectory))))
        {
          if (string.IsNullOrEmpty(allowedFilenameFilter) || fileInfo.Name.IndexOf(allowedFilenameFilter, StringComparison.OrdinalIgnoreCase) >= 0)
          {
            // For example, with the root "D/Rhino" and the file "D/Rhino/UI/x.rui", the entry name
            // becomes "UI/x.rui", which keeps the folder layout inside the zip.
            string entryName = fileInfo.FullName.Substring(baseDir.Length + 1);    // the relative folder: e.g. "UI\" 
            // Any relative path that contains "license" or "ra_cache" anywhere, in a folder or a
            // file name, is left out of the zip.
            if (entryName.IndexOf("license", StringComparison.OrdinalIgnoreCase) < 0
                && entryName.IndexOf("ra_cache", StringComparison.OrdinalIgnoreCase) < 0)
            {
              zipfile.CreateEntryFromFile(fileInfo.FullName, entryName);
            }
          }
        }
      }

      /// <summary>
      /// Walks the tree recursively and returns the files of this folder first, then those of each
      /// subfolder. A folder that does not exist yields an empty sequence rather than an exception.
      /// </summary>
      private static IEnumerable<FileInfo> GetFilesForDirectory(DirectoryInfo directory)
      {
        if (!directory.Exists)
          return Enumerable.Empty<FileInfo>();

        var files = new List<FileInfo>(directory.GetFiles());
        foreach (var subDirectoryInfo in directory.GetDirectories())
          files.AddRange(GetFilesForDirectory(subDirectoryInfo));

        return files;
      }

      private bool MoveDirectoryContent(string source, string destination)
      {
        try
        {
          string[] filenames = Directory.GetFiles(source);
          foreach (string fileName in filenames)
          {
            // An excluded file is copied, so the backup holds it while the original stays in
            // place. Every other file is moved.
            if (ExcludeFile(fileName, false))
              File.Copy(fileName, Path.Combine(destination, Path.GetFileName(fileName)));
            else
              MoveFile(fileName, destination);
          }
          string[] dirs = Directory.GetDirectories(source);
          foreach (string dir in dirs)
          {
            string newDestination = Path.Combine(destination, Path.GetFileName(dir));
            Directory.CreateDirectory(newDestination);
            // An excluded directory is copied and left in place. Any other directory is emptied by
            // recursion and then deleted.
            if (ExcludeDirectory(dir))
            {
              CopyDirectoryContent(dir, newDestination);
            }
            else
            {
              MoveDirectoryContent(dir, newDestination);
              DeleteDirectory(dir);
            }
          }
          // An exception partway through stops the walk, and whatever has already moved stays
          // moved. The caller ignores the return value.
          return true;
        }
        catch (Exception ex)
        {
          TabPanelUtilities.DumpException(ex);
        }
        return false;
      }

      private void CopyDirectoryContent(string dir, string destination)
      {
        try
        {
          // File.Copy without overwrite throws if the target exists. The catch then stops copying
          // the rest of this folder.
          foreach (string filename in Directory.GetFiles(dir))
          {
            File.Copy(filename, Path.Combine(destination, Path.GetFileName(filename)));
          }
          string[] dirs = Directory.GetDirectories(dir);
          foreach (string destDir in dirs)
          {
            string newDestination = Path.Combine(destination, Path.GetFileName(destDir));
            Directory.CreateDirectory(newDestination);
            CopyDirectoryContent(destDir, newDestination);
          }
        }
        catch (Exception ex)
        {
          TabPanelUtilities.DumpException(ex);
        }
      }

      private void DeleteDirectory(string path)
      {
        try
        {
          // The delete is recursive. Failures are only logged, so the reset goes on.
          Directory.Delete(path, true);
        }
        catch (Exception ex)
        {
          TabPanelUtilities.DumpException(ex);
        }
      }

      private void MoveFile(string source, string destinationDirectory)
      {
        try
        {
          // If the file already exists this does not replace the file, Move will fail.
          File.Move(source, Path.Combine(destinationDirectory, Path.GetFileName(source)));
        }
        catch (Exception ex)
        {
          TabPanelUtilities.DumpException(ex);
        }
      }

      private static void DeleteFile(string fileName)
      {
        try
        {
          File.Delete(fileName);
        }
        catch (Exception ex)
        {
          TabPanelUtilities.DumpException(ex);
        }
      }

      private string CreateRestorePointName()
      {
        // Local time is formatted as "backup" followed by a four-digit year and then month, day,
        // hour, minute and second, each zero-padded to two digits and separated by hyphens.
        DateTime now = DateTime.Now;
        string restoreBackupPathName = Localization.LocalizeString("backup", 2528);
        return string.Format("{0} {1:d4}-{2:d2}-{3:d2}-{4:d2}-{5:d2}-{6:d2}", restoreBackupPathName, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
      }

      private void SetResetSettingsFlags()
      {
        UnsafeNativeMethods.CRhCommandsCallbacks_SetResetWindowPositions(true);
        // Marking the settings as ResettingDontWrite appears to keep them from being written back
        // over the reset, which is why a restart is required afterwards.
        var plugInSettings = PlugIn.GetPluginSettings(RhinoApp.CurrentRhinoId, true, false);
        if (plugInSettings != null)
          plugInSettings.ResettingDontWrite = true;
      }

      private void DeleteCusomizationFiles()
      {
        try
        {
          // Each step runs in order inside one try block, so a failure in an earlier step skips
          // the later steps, including the file deletion.
          TabPanelSettings.Settings.DeleteChild(TabPanelSettings.SettingsKey);
          NamedCallbacks.SetDeleteToolBarCustomizationsFlag();
          AdvancedSettings.SetDarkModeToSystemValue();

          string toolbarsFolder = TabPanelUtilities.GetRoamingProfileFolder(true, false);
          if (!string.IsNullOrEmpty(toolbarsFolder) && Directory.Exists(toolbarsFolder))
          {
            string[] files = Directory.GetFiles(toolbarsFolder);
            if (files != null)
            {
              foreach (string fileName in files)
              {
                // If the window layout is not being restored, the flag is true and the containers
                // file is kept. If the layout is being restored, that file may be deleted along
                // with the others.
                bool excludeContainersXml = !RestoreWindowLayout.GetValueOrDefault(); // Only if not replacing it...
                if (!ExcludeFile(fileName, excludeContainersXml))
                  DeleteFile(fileName);
              }
            }
          }
        }
        catch (Exception ex)
        {
          TabPanelUtilities.DumpException(ex);
        }
      }

      private bool ExcludeFile(string fileName, bool includeContainersXml)
      {
        // Null or empty names count as excluded. The containers file is matched as the whole
        // string and only when the flag is set. License cache and ".lic" files are matched by
        // their ending, case-insensitively.
        bool rc = string.IsNullOrEmpty(fileName) ||
          (includeContainersXml && ContainersXml.Equals(fileName, StringComparison.OrdinalIgnoreCase)) ||
          fileName.EndsWith(LicenseCacheFile, StringComparison.OrdinalIgnoreCase) ||
          fileName.EndsWith(".lic", StringComparison.OrdinalIgnoreCase);
        if (rc)
          _filesExcluded++;
        return rc;
      }

      private string ContainersXml { get; }
      private string LicenseCacheFile { get; }

      private bool ExcludeDirectory(string path)
      {
        bool rc = string.IsNullOrEmpty(path) ||
          path.EndsWith(LicensesDirectory1, StringComparison.OrdinalIgnoreCase) ||
          path.EndsWith(LicensesDirectory2, StringComparison.OrdinalIgnoreCase) ||
          path.EndsWith(MacPlugInsDirectory, StringComparison.OrdinalIgnoreCase);
        if (rc)
          _directoriesExcluded++;
        return rc;
      }

      private string LicensesDirectory1 { get; }
      private string LicensesDirectory2 { get; }
      private string MacPlugInsDirectory { get; }

      /// <summary>
      /// True only when window layout is explicitly unchecked and none of the three options that
      /// need a restart is checked.
      /// </summary>
      private bool NothingIsChecked =>
        RestoreWindowLayout == false &&
        !RestartRequired;

      /// <summary>
      /// Window layout alone is absent from this list, so restoring only the layout does not exit
      /// Rhino.
      /// </summary>
      private bool RestartRequired =>
        DeleteToolBarCustomizations == true ||
        RestoreDefaultRhinoApplicationSettings == true ||
        FactoryReset == true;

      /// <summary>
      /// True only while Factory Reset is unchecked. It drives the Enabled state of the other three
      /// checkboxes.
      /// </summary>
      public bool EnableMinorOptions => FactoryReset == false;

      protected bool SetCheckProperty(bool? value, ref bool member, [CallerMemberName] string propertyName = null)
      {
        // Null is stored as false. EnableMinorOptions is raised whenever the value actually
        // changes.
        if (SetProperty(value ?? false, ref member, propertyName))
          RaisePropertyChanged(nameof(EnableMinorOptions));
        return true;
      }
      public bool? RestoreWindowLayout
      {
        get => _restoreWindowLayout;
        set => SetCheckProperty(value, ref _restoreWindowLayout);
      }

      public bool? DeleteToolBarCustomizations
      {
        get => _deleteToolBarCustomizations;
        set => SetCheckProperty(value, ref _deleteToolBarCustomizations);
      }

      public bool? RestoreDefaultRhinoApplicationSettings
      {
        get => _restoreDefaultRhinoApplicationSettings;
        set => SetCheckProperty(value, ref _restoreDefaultRhinoApplicationSettings);
      }

      public bool? FactoryReset
      {
        get => _factoryReset;
        set
        {
          // Null is stored as false. A change also raises EnableMinorOptions, so the bound
          // checkboxes update their enabled state.
          if (SetProperty(value ?? false, ref _factoryReset))
            RaisePropertyChanged(nameof(EnableMinorOptions));
        }
      }

      private bool _restoreWindowLayout;
      private bool _deleteToolBarCustomizations;
      private bool _restoreDefaultRhinoApplicationSettings;
      private bool _factoryReset;

      /// <summary>
      /// The field is static, so the native lookup runs at most once per process, and every later
      /// instance reuses the result.
      /// </summary>
      private static string? _pathToPlist;

      private string PathToSettingsPlist
      {
        get
        {
          if (_pathToPlist is null)
          {
            using StringHolder holder = new StringHolder();
            // A failed lookup stores an empty string, not null, so it is not retried and the
            // factory reset skips the plist copy.
            _pathToPlist = UnsafeNativeMethods.RHC_PathToSettingsPlist(holder.NonConstPointer())
              ? holder.ToString()
              : string.Empty;
          }
          return _pathToPlist;
        }
      }
    }
  }
}

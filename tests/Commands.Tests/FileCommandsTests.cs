/*
 * Exercises file-related commands end to end. Each check types a command sequence into Session,
 * then inspects the printed output and the files written under a fresh temp folder. Checks that
 * change process-wide state, such as the host data folder or the working directory, save the old
 * value and restore it in a finally block. This keeps later checks unaffected even when an
 * assertion fails. The last check reaches an internal view model by reflection instead of typed
 * input.
 */
using System;
using System.IO;
using System.Linq;
using HostSdk;
using Rhino;
using Xunit;

namespace Commands.Tests
{
  /// <summary>View capture, save a copy, reset, options files, printing and the file test commands.</summary>
  public class FileCommandsTests
  {
    /// <summary>
    /// Returns a new, empty folder under the system temp path. The GUID in "N" form (32 hex digits,
    /// no dashes) makes every call distinct, so checks never see each other's files. The folders
    /// are not deleted afterwards.
    /// </summary>
    static string TempFolder()
    {
      var dir = Path.Combine(Path.GetTempPath(), "file-commands-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }

    [Fact]
    public void ViewCaptureWritesAnImageOfTheTypedSize()
    {
      Session.NewDocument();
      var file = Path.Combine(TempFolder(), "cap.png");
      var output = Session.Run("-ViewCaptureToFile", "Width=200", "Height=100", file);
      Assert.Contains("Image successfully saved as " + file, output);
      using (var image = System.Drawing.Image.FromFile(file))
        Assert.Equal(new System.Drawing.Size(200, 100), image.Size);
      file = Path.Combine(TempFolder(), "mm.png");
      // 20 mm at 254 dpi is 20 / 25.4 × 254 = 200 pixels, and 10 mm gives 100. The expected size
      // therefore equals the pixel case above.
      Session.Run("-ViewCaptureToFile", "Unit=Millimeters", "Dpi=254", "Width=20", "Height=10", file);
      using (var image = System.Drawing.Image.FromFile(file))
        Assert.Equal(new System.Drawing.Size(200, 100), image.Size);
    }

    [Fact]
    public void SaveACopyWritesTheCopyAndKeepsTheDocumentPath()
    {
      var dir = TempFolder();
      var doc = Session.NewDocument();
      // The document has no path yet, so the copy must be refused. After saving as a.3dm, the copy
      // goes to b.3dm and the empty answer ends the command. The document must still point at
      // a.3dm.
      Assert.Contains("has not yet been saved", Session.Run("-SaveACopy"));
      var output = Session.Run("Save", Path.Combine(dir, "a.3dm"), "-SaveACopy", "Version=V6", Path.Combine(dir, "b.3dm"), "");
      Assert.Contains("File successfully saved as " + Path.Combine(dir, "b.3dm"), output);
      Assert.True(File.Exists(Path.Combine(dir, "b.3dm")));
      Assert.Equal(Path.Combine(dir, "a.3dm"), doc.Path);
    }

    [Fact]
    public void FactoryResetBacksUpTheSettingsFolderAndKeepsLicences()
    {
      // The data folder is host-wide, so it is redirected into the temp folder here and put back
      // in finally.
      var saved = StandInHost.DataFolder;
      var root = TempFolder();
      StandInHost.DataFolder = Path.Combine(root, "data");
      try
      {
        Directory.CreateDirectory(Path.Combine(StandInHost.DataFolder, "settings"));
        File.WriteAllText(Path.Combine(StandInHost.DataFolder, "settings", "settings.xml"), "s");
        File.WriteAllText(Path.Combine(StandInHost.DataFolder, "key.lic"), "l");
        Session.Run("Reset", "DialogAnswers", "Factory=Yes", "", "Reset");
        // The backup must be a single sibling of the data folder whose name starts with
        // "databackup ". Single fails if there are none or several. The settings folder must be
        // gone afterwards while the licence file stays.
        var backup = Directory.GetDirectories(root).Single(d => Path.GetFileName(d).StartsWith("databackup "));
        Assert.True(File.Exists(Path.Combine(backup, "settings", "settings.xml")));
        Assert.False(Directory.Exists(Path.Combine(StandInHost.DataFolder, "settings")));
        Assert.True(File.Exists(Path.Combine(StandInHost.DataFolder, "key.lic")));
      }
      finally
      {
        StandInHost.DataFolder = saved;
      }
    }

    [Fact]
    public void OptionsExportThenImport()
    {
      var file = Path.Combine(TempFolder(), "options");
      PersistentSettings.RhinoAppSettings.SetString("OptionsExportTest", "exported");
      Session.Run("-OptionsExport", file);
      // A second export to the same name must be refused, which leaves the first file intact. The
      // import then reads that file with .ini appended and restores the value that was overwritten
      // in between.
      Assert.Contains("Unable to export options.", Session.Run("-OptionsExport", file));
      PersistentSettings.RhinoAppSettings.SetString("OptionsExportTest", "changed");
      Assert.Contains("Options imported from " + file + ".ini", Session.Run("-OptionsImport", file));
      Assert.Equal("exported", PersistentSettings.RhinoAppSettings.GetString("OptionsExportTest"));
    }

    [Fact]
    public void PrintCallbackWritesAPdfToTheTypedPath()
    {
      var doc = Session.NewDocument();
      var file = Path.Combine(TempFolder(), "print.pdf");
      // The document is identified by its runtime serial number, and the last answer is the PDF
      // path. On success the output reports result=0. An empty path makes the same call report
      // result=1.
      var output = Session.Run("Callback", "ShowPrintDialog", "doc=" + doc.RuntimeSerialNumber, "", file);
      Assert.Contains("File saved successfully " + file, output);
      Assert.Contains("result=0", output);
      // Every PDF file starts with the %PDF signature.
      Assert.StartsWith("%PDF", File.ReadAllText(file));
      Assert.Contains("result=1", Session.Run("Callback", "ShowPrintDialog", "doc=" + doc.RuntimeSerialNumber, "", ""));
    }

    [Fact]
    public void TestPdfExportWritesAPdf()
    {
      Session.NewDocument();
      var file = Path.Combine(TempFolder(), "export.pdf");
      Assert.Contains("File saved successfully " + file, Session.Run("TestPDFExport", file));
    }

    [Fact]
    public void PrintTestCommandsRun()
    {
      var output = Session.Run("TestPrintDialog", "TestPrintDialogCallback", "TestPrintWidthDialog");
      Assert.DoesNotContain("Command failed", output);
      Assert.Contains("5" + Environment.NewLine + "-5", output);
    }

    [Fact]
    public void TestStatisticsCountsOpenedDocuments()
    {
      var file = Path.Combine(TempFolder(), "s.3dm");
      Session.NewDocument();
      // Reads the first number after "DocumentOpenCount: ". If the text is missing, the group is
      // empty and int.Parse throws.
      int Count(string output) => int.Parse(System.Text.RegularExpressions.Regex.Match(output, @"DocumentOpenCount: (\d+)").Groups[1].Value);
      var count = Count(Session.Run("Save", file, "Open", file, "TestStatistics"));
      // Two further opens must raise the counter by exactly two over the value read after the
      // first open.
      Assert.Equal(count + 2, Count(Session.Run("Open", file, "Open", file, "TestStatistics")));
    }

    [Fact]
    public void FileTestCommandsReadTheirFiles()
    {
      // The commands read fixed Windows paths, relative to the working folder here. MONO_IOMAP maps
      // the backslashes when a file is opened but not when it is looked for (nor when it is the
      // target of a move), so the document is put at both names.
      var saved = Environment.CurrentDirectory;
      // The drive-letter paths below are relative to the working folder, so they become folders
      // inside this temp folder. The working folder is restored in finally.
      Environment.CurrentDirectory = TempFolder();
      try
      {
        Directory.CreateDirectory("C:/Users/designer/Desktop");
        Directory.CreateDirectory("C:/Users/jdoe/Desktop");
        Session.NewDocument();
        // One document with a single dot is saved under two names: an .fbx for the read command
        // and a .3dm used as round-trip input.
        Session.Run("Dot", "x", "1,2,3", "Save", "C:/Users/jdoe/Desktop/untitled.fbx", "Save", "C:/Users/designer/Desktop/ONX-IN.3dm");
        // The file is copied before the move because moving the original would remove the
        // forward-slash name that a lookup still needs.
        File.Copy("C:/Users/jdoe/Desktop/untitled.fbx", "copy");
        File.Move("copy", @"C:\Users\jdoe\Desktop\untitled.fbx");
        Session.NewDocument();
        var output = Session.Run("TestScriptedReadFile", "VelnefenTestFile3dm", "TestDotNetContentSafety");
        Assert.Equal(@"C:\Users\jdoe\Desktop\untitled.fbx", RhinoDoc.ActiveDoc.Path);
        Assert.Single(RhinoDoc.ActiveDoc.Objects);
        // The round-trip output must match its input byte for byte.
        Assert.Equal(File.ReadAllBytes("C:/Users/designer/Desktop/ONX-IN.3dm"), File.ReadAllBytes("C:/Users/designer/Desktop/ONX-OUT.3dm"));
        Assert.Contains("Default content name =Renamed", output);
      }
      finally
      {
        Environment.CurrentDirectory = saved;
      }
    }

    [Fact]
    public void AdvancedSettingsListAndEditor()
    {
      Session.EnsureLoaded();
      // The view model type is not public, so it is found by name, and the true argument allows a
      // non-public constructor. LoadSynchronously is set before OnLoad is invoked.
      var type = typeof(CommandsPlugIn).Assembly.GetType("Commands.ViewModels.EditOptionsViewModel");
      var vm = Activator.CreateInstance(type, true);
      type.GetProperty("LoadSynchronously").SetValue(vm, true);
      type.GetMethod("OnLoad").Invoke(vm, null);
      var debug = CommandsPlugIn.Instance.Settings.AddChild("Debug");
      var before = debug.GetBool("DisableLayoutPanel", false);
      var settings = ((System.Collections.IEnumerable)type.GetProperty("Settings").GetValue(vm)).Cast<object>();
      // The row is found by the end of its ToString text. The first edit click must flip the
      // boolean and the second must flip it back, so the setting ends where it started.
      var setting = settings.Single(s => s.ToString().EndsWith("Debug.DisableLayoutPanel"));
      type.GetMethod("EditButtonClicked").Invoke(vm, new[] { setting });
      Assert.NotEqual(before, debug.GetBool("DisableLayoutPanel", false));
      type.GetMethod("EditButtonClicked").Invoke(vm, new[] { setting });
      Assert.Equal(before, debug.GetBool("DisableLayoutPanel", false));
    }
  }
}

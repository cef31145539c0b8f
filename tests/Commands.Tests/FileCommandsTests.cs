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
    }

    [Fact]
    public void SaveACopyWritesTheCopyAndKeepsTheDocumentPath()
    {
      var dir = TempFolder();
      var doc = Session.NewDocument();
      Assert.Contains("has not yet been saved", Session.Run("-SaveACopy"));
      var output = Session.Run("Save", Path.Combine(dir, "a.3dm"), "-SaveACopy", "Version=V6", Path.Combine(dir, "b.3dm"), "");
      Assert.Contains("File successfully saved as " + Path.Combine(dir, "b.3dm"), output);
      Assert.True(File.Exists(Path.Combine(dir, "b.3dm")));
      Assert.Equal(Path.Combine(dir, "a.3dm"), doc.Path);
    }

    [Fact]
    public void FactoryResetBacksUpTheSettingsFolderAndKeepsLicences()
    {
      var saved = StandInHost.DataFolder;
      var root = TempFolder();
      StandInHost.DataFolder = Path.Combine(root, "data");
      try
      {
        Directory.CreateDirectory(Path.Combine(StandInHost.DataFolder, "settings"));
        File.WriteAllText(Path.Combine(StandInHost.DataFolder, "settings", "settings.xml"), "s");
        File.WriteAllText(Path.Combine(StandInHost.DataFolder, "key.lic"), "l");
        Session.Run("Reset", "DialogAnswers", "Factory=Yes", "", "Reset");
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
      Session.Run("-OptionsExport", file);
      Assert.True(File.Exists(file + ".ini"));
      Assert.Contains("Unable to export options.", Session.Run("-OptionsExport", file));
      Assert.Contains("Options imported from " + file + ".ini", Session.Run("-OptionsImport", file));
    }

    [Fact]
    public void PrintCallbackWritesAPdfToTheTypedPath()
    {
      var doc = Session.NewDocument();
      var file = Path.Combine(TempFolder(), "print.pdf");
      var output = Session.Run("Callback", "ShowPrintDialog", "doc=" + doc.RuntimeSerialNumber, "", file);
      Assert.Contains("File saved successfully " + file, output);
      Assert.Contains("result=0", output);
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
      Assert.Matches(@"DocumentOpenCount: \d+", Session.Run("Save", file, "Open", file, "TestStatistics"));
    }

    [Fact]
    public void TestClipBoardFormatsListsTheClipboardsFormats()
    {
      System.Windows.Forms.Clipboard.SetText("abc");
      Assert.Contains("UnicodeText", Session.Run("TestClipBoardFormats"));
    }

    [Fact]
    public void FileTestCommandsRun()
    {
      var output = Session.Run("TestScriptedReadFile", "VelnefenTestFile3dm", "TestDotNetContentSafety");
      Assert.Contains("Default content name =Renamed", output);
      Assert.DoesNotContain("Command failed", output);
    }

    [Fact]
    public void AdvancedSettingsListAndEditor()
    {
      Session.EnsureLoaded();
      var type = typeof(CommandsPlugIn).Assembly.GetType("Commands.ViewModels.EditOptionsViewModel");
      var vm = Activator.CreateInstance(type, true);
      type.GetMethod("OnLoad").Invoke(vm, null);
      var debug = CommandsPlugIn.Instance.Settings.AddChild("Debug");
      var before = debug.GetBool("DisableLayoutPanel", false);
      var settings = ((System.Collections.IEnumerable)type.GetProperty("Settings").GetValue(vm)).Cast<object>();
      var setting = settings.Single(s => s.ToString().EndsWith("Debug.DisableLayoutPanel"));
      type.GetMethod("EditButtonClicked").Invoke(vm, new[] { setting });
      Assert.NotEqual(before, debug.GetBool("DisableLayoutPanel", false));
      type.GetMethod("EditButtonClicked").Invoke(vm, new[] { setting });
      Assert.Equal(before, debug.GetBool("DisableLayoutPanel", false));
    }
  }
}

// Stand-in for the host application's SDK: the user's settings folders (under the stand-in's data
// folder, never the real home), the reset flags and services, the options file export and import,
// saving a copy of the document, and answers typed for the next dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Commands;

public static partial class UnsafeNativeMethods
{
  internal static bool ResetSettings, ResetWindowPositions;
  public static void CRhCommandsCallbacks_SetResetSettings(bool reset) => ResetSettings = reset;
  public static void CRhCommandsCallbacks_SetResetWindowPositions(bool reset) => ResetWindowPositions = reset;
  /// <summary>The settings property list exists on macOS only.</summary>
  public static bool RHC_PathToSettingsPlist(IntPtr stringHolder) => false;

  /// <summary>Writes the application's and the plug-ins' settings to an options file: 0 on success.</summary>
  public static int OptionsManager_Export(string filename, bool overwrite)
  {
    if (File.Exists(filename) && !overwrite)
    {
      RhinoApp.WriteLine($"{filename} exists already.");
      return (int)Result.Failure;
    }
    try
    {
      var lines = new List<string> { "[Application]" };
      lines.AddRange(PersistentSettings.RhinoAppSettings.ToLines(""));
      lines.Add("[PlugIns]");
      lines.AddRange(PersistentSettings.Root.ToLines(""));
      File.WriteAllLines(filename, lines);
      return 0;
    }
    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
    {
      RhinoApp.WriteLine(ex.Message);
      return (int)Result.Failure;
    }
  }

  /// <summary>Reads an options file written by OptionsManager_Export back into the settings: 0 on success.</summary>
  public static int OptionsManager_Import(string filename)
  {
    if (!File.Exists(filename)) return (int)Result.Failure;
    PersistentSettings target = null;
    foreach (var line in File.ReadAllLines(filename))
    {
      if (line == "[Application]") target = PersistentSettings.RhinoAppSettings;
      else if (line == "[PlugIns]") target = PersistentSettings.Root;
      else if (target == null) return (int)Result.Failure;
      else target.FromLine(line);
    }
    return target == null ? (int)Result.Failure : 0;
  }
}

namespace Rhino
{
  public partial class RhinoDoc
  {
    /// <summary>Writes the document to another file; the document keeps its own path.</summary>
    public bool SaveAs(string file3dmPath, int version, bool saveSmall, bool saveTextures, bool saveGeometryOnly, bool savePluginData)
    {
      if (string.IsNullOrWhiteSpace(file3dmPath) || version < 2 || version > RhinoApp.Version.Major) return false;
      try
      {
        return HostSdk.DocumentFile.Write(this, file3dmPath, new FileIO.FileWriteOptions
        {
          RhinoDoc = this, FileVersion = version, IncludeRenderMeshes = !saveSmall, IncludeBitmapTable = saveTextures,
          WriteGeometryOnly = saveGeometryOnly, WriteUserData = savePluginData, UpdateDocumentPath = false
        });
      }
      catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
      {
        RhinoApp.WriteLine(ex.Message);
        return false;
      }
    }
  }
}

namespace Rhino.ApplicationSettings
{
  public static partial class FileSettings
  {
    /// <summary>The user's settings folder: the stand-in's data folder.</summary>
    public static string GetDataFolder(bool currentUser) => Directory.CreateDirectory(HostSdk.StandInHost.DataFolder).FullName + Path.DirectorySeparatorChar;
  }

  public static partial class AdvancedSettings
  {
    public static bool DarkModeFollowsSystem { get; private set; }
    public static void SetDarkModeToSystemValue() => DarkModeFollowsSystem = true;
  }

  /// <summary>The host's settings service.</summary>
  public static partial class Service
  {
    /// <summary>Forgets every setting kept for the run; the host's own option groups stay, empty.</summary>
    public static void FactoryResetSettings()
    {
      PersistentSettings.RhinoAppSettings.Clear();
      PersistentSettings.Root.Clear();
      PersistentSettings.RhinoAppSettings.AddChild("Options").AddChild("PackageManager");
    }
  }
}

namespace Rhino.UI.Internal.TabPanels
{
  public static partial class TabPanelUtilities
  {
    /// <summary>The user's toolbar and window layout folder.</summary>
    public static string GetRoamingProfileFolder(bool currentUser, bool create)
    {
      var dir = Path.Combine(HostSdk.StandInHost.DataFolder, "UI");
      if (create) Directory.CreateDirectory(dir);
      return dir;
    }
    public static void DumpException(Exception exception) => DumpException(exception, false);
    public static void DumpException(Exception exception, bool quiet) => RhinoApp.WriteLine($"Error: {exception.Message}");
  }

  public static partial class PlacementFile
  {
    /// <summary>The file that keeps where the panels and toolbars are placed.</summary>
    public static string GetFileName(bool create) => Path.Combine(TabPanelUtilities.GetRoamingProfileFolder(true, create), "containers.xml");
  }

  public static partial class TabPanelSettings
  {
    public const string SettingsKey = "TabPanels";
    public static PersistentSettings Settings => PersistentSettings.RhinoAppSettings;
  }

  public static partial class NamedCallbacks
  {
    internal static bool DeleteToolBarCustomizations;
    public static void SetDeleteToolBarCustomizationsFlag() => DeleteToolBarCustomizations = true;
  }
}

namespace HostSdk
{
  /// <summary>
  /// Answers for the next dialog, typed at the DialogAnswers command as "text=value": each sets the
  /// check box whose text starts with that text (Yes/No), else the field whose name starts with it
  /// (named as PanelValue names it), before the dialog's OK is pressed; a text alone presses the
  /// button whose text starts with it.
  /// </summary>
  static class DialogAnswers
  {
    static readonly List<KeyValuePair<string, string>> g_answers = new List<KeyValuePair<string, string>>();
    static string Key(string s) => new string((s ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

    internal static void Register() => StandInHost.AddHostCommand("DialogAnswers", mode => Read());

    static Result Read()
    {
      var gs = new Rhino.Input.Custom.GetString();
      gs.SetCommandPrompt("Dialog answer text=value, Enter when done");
      gs.AcceptNothing(true);
      while (gs.Get() == Rhino.Input.GetResult.String)
      {
        var kv = gs.StringResult().Split(new[] { '=' }, 2);
        g_answers.Add(new KeyValuePair<string, string>(Key(kv[0]), kv.Length == 2 ? kv[1].Trim() : null));
      }
      RhinoApp.WriteLine($"{g_answers.Count} answer(s) for the next dialog");
      return Result.Success;
    }

    internal static void Apply(Container dialog)
    {
      if (g_answers.Count == 0) return;
      foreach (var box in dialog.Children.OfType<CheckBox>())
        foreach (var a in g_answers.Where(a => a.Key.Length > 0 && a.Value != null && Key(box.Text).StartsWith(a.Key)))
          box.Checked = a.Value.StartsWith("y", StringComparison.OrdinalIgnoreCase) || a.Value.StartsWith("t", StringComparison.OrdinalIgnoreCase);
      foreach (var a in g_answers.Where(a => a.Key.Length > 0 && a.Value == null))
        PanelInput.Pick(dialog, a.Key);
      foreach (var a in g_answers.Where(a => a.Key.Length > 0 && a.Value != null && !dialog.Children.OfType<CheckBox>().Any(b => Key(b.Text).StartsWith(a.Key))))
        PanelInput.Answer(dialog, a.Key, a.Value);
      var press = g_answers.Where(a => a.Value == null).Select(a => dialog.Children.OfType<Button>().FirstOrDefault(b => Key(b.Text).StartsWith(a.Key))).ToList();
      g_answers.Clear();
      press.ForEach(b => b?.PerformClick());
    }
  }
}

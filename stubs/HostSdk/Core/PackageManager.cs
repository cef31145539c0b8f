// Stand-in for the host application's SDK: package manager settings, notifications, plug-in
// information and loading, usage statistics . Nothing goes to the network.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.PlugIns;

namespace Rhino
{
  public partial class PersistentSettings
  {
    /// <summary>The host's own settings have the options of its package manager.</summary>
    static PersistentSettings() => RhinoAppSettings.AddChild("Options").AddChild("PackageManager");
  }
}

namespace Rhino.ApplicationSettings
{
  public static partial class PackageManagerSettings
  {
    /// <summary>Semicolon-separated package sources; empty = the local repository (YAK_LOCAL_REPOSITORY).</summary>
    public static string Sources { get; set; } = "";
  }
}

namespace Rhino.Runtime.Notifications
{
  public enum ButtonType { Confirm = 0, Cancel = 1, Alternate = 2 }

  public partial class Notification
  {
    public enum Severity { Informational = 0, Warning = 1, Critical = 2 }
    public Severity SeverityLevel { get; set; }
    public string Title { get; set; }
    public string Message { get; set; }
    public string Description { get; set; }
    public string ConfirmButtonTitle { get; set; }
    public Action<ButtonType> ButtonClicked { get; set; }
    public bool IsModalShown { get; private set; }
    /// <summary>A modal notification is shown and nobody presses its buttons.</summary>
    public void ShowModal() { IsModalShown = true; RhinoApp.WriteLine($"{Title}: {Message}"); }
    public void HideModal() => IsModalShown = false;
  }

  public static partial class NotificationCenter
  {
    public static NotificationCollection Notifications { get; } = new NotificationCollection();
    static readonly System.Collections.Concurrent.ConcurrentQueue<string> g_pending = new System.Collections.Concurrent.ConcurrentQueue<string>();
    internal static void Post(string line)
    {
      // Added from a background task: shown at the next command prompt, as the host shows it when idle.
      if (System.Threading.Thread.CurrentThread.IsThreadPoolThread) g_pending.Enqueue(line);
      else RhinoApp.WriteLine(line);
    }
    public static void ShowPending() { while (g_pending.TryDequeue(out var line)) RhinoApp.WriteLine(line); }
  }

  /// <summary>The notification center: keeps what is added and prints its description on the command line.</summary>
  public partial class NotificationCollection : Collection<Notification>
  {
    protected override void InsertItem(int index, Notification item)
    {
      lock (this) base.InsertItem(index, item);
      NotificationCenter.Post($"[{item.SeverityLevel}] {item.Title}: {item.Description}");
    }
  }
}

namespace Rhino.Runtime
{
  public static partial class HostUtils
  {
    /// <summary>The folder for this runtime: a net48 (or net4x) sub-folder when there is one, else the folder itself.</summary>
    public static DirectoryInfo GetRuntimeSpecificFolder(DirectoryInfo folder, bool allowParent)
    {
      var sub = folder.Exists ? folder.GetDirectories("net4*").OrderByDescending(d => d.Name).FirstOrDefault() : null;
      return sub ?? folder;
    }
  }

  /// <summary>Usage statistics: hits are kept for the run (nothing is sent anywhere).</summary>
  public partial class Analytics
  {
    public static readonly List<string> Recorded = new List<string>();
    readonly string m_prefix;
    public Analytics(string trackingId, string appName, string platform, string channel, string version) { m_prefix = $"{appName}/{platform}/{channel}/{version}"; }
    public static string UserId { get; } = Environment.UserName;
    public void Send(string category, string action, string label, uint value)
    {
      lock (Recorded) Recorded.Add($"{m_prefix}: {category}/{action}/{label}={value}");
    }
    // The static form is called with the instance form's arguments: the unused last parameter keeps the two apart.
    public static void Send(string category, string action, string label, uint value, string channel = "") => new Analytics("", "Rhino", "", channel, RhinoApp.Version.ToString()).Send(category, action, label, value);
  }
}

namespace Rhino.PlugIns
{
  public enum PlugInType { None = 0, Render = 1, FileImport = 2, FileExport = 4, Digitizer = 8, Utility = 16, DisplayPipeline = 32, DisplayEngine = 64 }
  public enum LoadPlugInResult { Success = 0, SuccessAlreadyLoaded = 1, ErrorUnknown = 2 }

  public class UnknownUserDataEventArgs : EventArgs
  {
    public UnknownUserDataEventArgs(RhinoDoc doc, Guid plugInId) { Document = doc; PlugInId = plugInId; }
    public RhinoDoc Document { get; }
    public Guid PlugInId { get; }
  }

  public partial class PlugInInfo
  {
    public Guid Id { get; internal set; }
    public string Name { get; internal set; }
    public string FileName { get; internal set; }
    public string Version { get; internal set; } = "";
    public string Organization { get; internal set; } = "";
    public bool IsLoaded { get; internal set; }
    internal bool LoadProtected;
    internal PlugIn Instance;
    public string[] CommandNames => Instance?.GetCommands().Select(c => c.EnglishName).ToArray() ?? new string[0];
    public string[] FileTypeDescriptions => new string[0];
    public System.Drawing.Bitmap Icon(System.Drawing.Size size) => null;
    public void IsLoadProtected(out bool loadProtected) => loadProtected = LoadProtected;
  }

  public abstract partial class PlugIn
  {
    static readonly Dictionary<Guid, PlugInInfo> g_infos = new Dictionary<Guid, PlugInInfo>();

    /// <summary>Raised when an opened document holds data of a plug-in that is not loaded.</summary>
    public static event EventHandler<UnknownUserDataEventArgs> UnknownUserData;
    public static void RaiseUnknownUserData(RhinoDoc doc, Guid plugInId) => UnknownUserData?.Invoke(null, new UnknownUserDataEventArgs(doc, plugInId));

    /// <summary>The id of the plug-in class in an assembly file (its Guid attribute), or empty.</summary>
    public static Guid IdFromPath(string pluginPath)
    {
      try { return PlugInType(Assembly.LoadFrom(pluginPath))?.GUID ?? Guid.Empty; }
      catch (Exception) { return Guid.Empty; }
    }

    static Type PlugInType(Assembly a) => a.GetExportedTypes().FirstOrDefault(t => !t.IsAbstract && typeof(PlugIn).IsAssignableFrom(t));

    public static PlugInInfo GetPlugInInfo(Guid pluginId)
    {
      if (g_infos.TryGetValue(pluginId, out var info)) return info;
      var p = Find(pluginId);
      return p == null ? null : g_infos[pluginId] = new PlugInInfo { Id = p.Id, Name = p.Name, Version = p.Version, FileName = p.Assembly.Location, IsLoaded = true, Instance = p };
    }

    /// <summary>Loads a plug-in assembly: creates its plug-in class and runs its load sequence.</summary>
    public static LoadPlugInResult LoadPlugIn(string path, out Guid plugInId)
    {
      plugInId = Guid.Empty;
      try
      {
        var type = PlugInType(Assembly.LoadFrom(path));
        if (type == null) return LoadPlugInResult.ErrorUnknown;
        plugInId = type.GUID;
        if (Find(plugInId) != null) return LoadPlugInResult.SuccessAlreadyLoaded;
        var p = (PlugIn)Activator.CreateInstance(type);
        string error = null;
        if (p.CallOnLoad(ref error) != LoadReturnCode.Success) return LoadPlugInResult.ErrorUnknown;
        p.CallCreateCommands();
        g_infos[plugInId] = new PlugInInfo { Id = plugInId, Name = p.Name, Version = p.Version, FileName = path, IsLoaded = true, Instance = p };
        RhinoApp.WriteLine($"Loaded plug-in {p.Name} from {path}");
        return LoadPlugInResult.Success;
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine($"Unable to load plug-in {path}: {ex.Message}");
        return LoadPlugInResult.ErrorUnknown;
      }
    }

    public static void SetLoadProtection(Guid pluginId, bool loadSilently) { if (GetPlugInInfo(pluginId) is PlugInInfo i) i.LoadProtected = !loadSilently; }
    public static bool GetLoadProtection(Guid pluginId, out bool loadSilently) { var i = GetPlugInInfo(pluginId); loadSilently = !(i?.LoadProtected ?? false); return i != null; }
    public static bool PlugInExists(Guid id, out bool loaded, out bool loadProtected)
    {
      var i = GetPlugInInfo(id);
      loaded = i?.IsLoaded ?? false;
      loadProtected = i?.LoadProtected ?? false;
      return i != null;
    }
  }
}

namespace Rhino.UI
{
  public static partial class LocalizeStringExtensions
  {
    public static string Localize(this string english) => english;
  }
}

// Stand-in for the host application's SDK: plug-ins, their settings, the document archives and
// the stand-in's own document file. Settings keep their values for the run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.UI;

namespace Rhino
{
  public partial class PersistentSettings
  {
    // kept as the host keeps them, safe to read and write from background work
    readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> m_values = new System.Collections.Concurrent.ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    readonly System.Collections.Concurrent.ConcurrentDictionary<string, PersistentSettings> m_children = new System.Collections.Concurrent.ConcurrentDictionary<string, PersistentSettings>(StringComparer.OrdinalIgnoreCase);
    internal static readonly PersistentSettings Root = new PersistentSettings();
    public static PersistentSettings RhinoAppSettings { get; } = new PersistentSettings();
    public PersistentSettings AddChild(string key) => m_children.TryGetValue(key, out var c) ? c : m_children[key] = new PersistentSettings();
    public PersistentSettings GetChild(string key) => m_children.TryGetValue(key, out var c) ? c : throw new KeyNotFoundException(key);
    public bool TryGetChild(string key, out PersistentSettings value) => m_children.TryGetValue(key, out value);
    public bool DeleteChild(string key) => m_children.TryRemove(key, out _);
    public ICollection<string> ChildKeys => m_children.Keys;
    public ICollection<string> Keys => m_values.Keys;
    public bool ContainsKey(string key) => m_values.ContainsKey(key);
    public void DeleteItem(string key) => m_values.TryRemove(key, out _);
    /// <summary>
    /// Empty in this stub, so nothing is cleared. In RhinoCommon, it resets the flag that records
    /// that these settings have changed.
    /// </summary>
    public void ClearChangedFlag() { }

    T Get<T>(string key, T defaultValue)
    {
      m_defaults[key] = defaultValue;
      if (TryGet(key, out T t)) return t;
      if (!m_values.ContainsKey(key)) m_values[key] = defaultValue;
      return defaultValue;
    }
    // Values are kept typed; text written by SetString is read back in the asked type.
    bool TryGet<T>(string key, out T value)
    {
      if (m_values.TryGetValue(key, out var v) && (v is T t || ConvertValue(v, out t))) { value = t; return true; }
      value = default;
      return false;
    }
    void Set(string key, object value) => m_values[key] = value;

    public bool GetBool(string key) => TryGet(key, out bool v) ? v : throw new KeyNotFoundException(key);
    public bool GetBool(string key, bool defaultValue) => Get(key, defaultValue);
    public bool TryGetBool(string key, out bool value) => TryGet(key, out value);
    public void SetBool(string key, bool value) => Set(key, value);
    public int GetInteger(string key) => TryGet(key, out int v) ? v : throw new KeyNotFoundException(key);
    public int GetInteger(string key, int defaultValue) => Get(key, defaultValue);
    public int GetInteger(string key, int defaultValue, int lowerBound, int upperBound) => Math.Max(lowerBound, Math.Min(upperBound, Get(key, defaultValue)));
    public bool TryGetInteger(string key, out int value) => TryGet(key, out value);
    public void SetInteger(string key, int value) => Set(key, value);
    public double GetDouble(string key) => TryGet(key, out double v) ? v : throw new KeyNotFoundException(key);
    public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
    public double GetDouble(string key, double defaultValue, double lowerBound, double upperBound) => Math.Max(lowerBound, Math.Min(upperBound, Get(key, defaultValue)));
    public bool TryGetDouble(string key, out double value) => TryGet(key, out value);
    public void SetDouble(string key, double value) => Set(key, value);
    public string GetString(string key) => TryGet(key, out string v) ? v : throw new KeyNotFoundException(key);
    public string GetString(string key, string defaultValue) => Get(key, defaultValue);
    public bool TryGetString(string key, out string value) => TryGet(key, out value);
    public void SetString(string key, string value) => Set(key, value);
    public Guid GetGuid(string key, Guid defaultValue) => Get(key, defaultValue);
    public void SetGuid(string key, Guid value) => Set(key, value);
    public System.Drawing.Color GetColor(string key, System.Drawing.Color defaultValue) => Get(key, defaultValue);
    public void SetColor(string key, System.Drawing.Color value) => Set(key, value);
    public string[] GetStringList(string key, string[] defaultValue) => Get(key, defaultValue);
    public void SetStringList(string key, string[] value) => Set(key, value);
    public Geometry.Point3d GetPoint3d(string key, Geometry.Point3d defaultValue) => Get(key, defaultValue);
    public void SetPoint3d(string key, Geometry.Point3d value) => Set(key, value);
    public T GetEnumValue<T>(T defaultValue) where T : struct, IConvertible => GetEnumValue(typeof(T).Name, defaultValue);
    public T GetEnumValue<T>(string key, T defaultValue) where T : struct, IConvertible => Get(key, defaultValue);
    public void SetEnumValue<T>(T value) where T : struct, IConvertible => Set(typeof(T).Name, value);
    public void SetEnumValue<T>(string key, T value) where T : struct, IConvertible => Set(key, value);
  }
}

namespace Rhino.PlugIns
{
  public enum LoadReturnCode { Success = 1, ErrorShowDialog = 0, ErrorNoDialog = -1 }
  public enum PlugInLoadTime { Disabled = 0, AtStartup = 1, WhenNeeded = 2, WhenNeededIgnoreDockingBars = 6, WhenNeededOrOptionsDialog = 10, WhenNeededOrTabbedDockBar = 18 }

  public abstract partial class PlugIn
  {
    PersistentSettings m_settings;
    static readonly List<PlugIn> g_plugins = new List<PlugIn>();
    protected PlugIn() { g_plugins.Add(this); }
    /// <summary>
    /// In this stub the settings live only in memory for the run. Rhino reads plug-in settings from
    /// a settings file and saves them back to it.
    /// </summary>
    public PersistentSettings Settings => m_settings ??= PersistentSettings.Root.AddChild(GetType().FullName);
    public PersistentSettings CommandSettings(string englishCommandName) => Settings.AddChild("Commands").AddChild(englishCommandName);
    public Assembly Assembly => GetType().Assembly;
    public Guid Id => GetType().GUID;
    public string Name => Assembly.GetName().Name;
    public string Version => Assembly.GetName().Version?.ToString();
    public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;
    /// <summary>Raised when the host writes the settings, at the end of each command.</summary>
    public event EventHandler<PersistentSettingsSavedEventArgs> SettingsSaved;
    internal void RaiseSettingsSaved() => SettingsSaved?.Invoke(this, new PersistentSettingsSavedEventArgs(true));
    public static PlugIn Find(Guid plugInId) => g_plugins.FirstOrDefault(p => p.Id == plugInId);
    public static PlugIn Find(Assembly pluginAssembly) => g_plugins.FirstOrDefault(p => p.Assembly == pluginAssembly);
    public static PersistentSettings GetPluginSettings(Guid plugInId, bool load) => plugInId == RhinoApp.CurrentRhinoId ? PersistentSettings.RhinoAppSettings : Find(plugInId)?.Settings ?? PersistentSettings.Root.AddChild(plugInId.ToString());
    public Command[] GetCommands() => HostSdk.StandInHost.Commands.Where(c => c.PlugIn == this).ToArray();

    protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
    protected virtual void OnShutdown() { }
    /// <summary>Registers one instance of every public, non-abstract command class, as the host does.</summary>
    protected virtual void CreateCommands()
    {
      foreach (var type in Assembly.GetExportedTypes())
      {
        if (type.IsAbstract || !typeof(Command).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
          continue;
        if (HostSdk.StandInHost.Commands.Any(c => c.GetType() == type))
          continue;
        HostSdk.StandInHost.Register(this, (Command)Activator.CreateInstance(type));
      }
    }
    protected virtual void OptionsDialogPages(List<OptionsDialogPage> pages) { }
    protected virtual void DocumentPropertiesDialogPages(RhinoDoc doc, List<OptionsDialogPage> pages) { }
    protected virtual void ObjectPropertiesPages(ObjectPropertiesPageCollection collection) { }
    protected virtual bool ShouldCallWriteDocument(FileWriteOptions options) => false;
    protected virtual void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) { }
    protected virtual void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) { }

    internal LoadReturnCode CallOnLoad(ref string errorMessage) => OnLoad(ref errorMessage);
    internal void CallCreateCommands() => CreateCommands();
    internal void CallOptionsDialogPages(List<OptionsDialogPage> pages) => OptionsDialogPages(pages);
    internal void CallDocumentPropertiesDialogPages(RhinoDoc doc, List<OptionsDialogPage> pages) => DocumentPropertiesDialogPages(doc, pages);
    internal void CallObjectPropertiesPages(ObjectPropertiesPageCollection collection) => ObjectPropertiesPages(collection);
    internal bool CallShouldCallWriteDocument(FileWriteOptions options) => ShouldCallWriteDocument(options);
    internal void CallWriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) => WriteDocument(doc, archive, options);
    internal void CallReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) => ReadDocument(doc, archive, options);
  }
}

namespace Rhino.FileIO
{
  public partial class FileWriteOptions
  {
    public RhinoDoc RhinoDoc { get; set; }
    public bool WriteGeometryOnly { get; set; }
    public bool WriteSelectedObjectsOnly { get; set; }
    public bool IncludeRenderMeshes { get; set; } = true;
    public bool IncludePreviewImage { get; set; } = true;
    public bool IncludeHistory { get; set; } = true;
    public bool IncludeBitmapTable { get; set; } = true;
    public bool WriteUserData { get; set; } = true;
    public bool SuppressDialogBoxes { get; set; }
    public bool UpdateDocumentPath { get; set; } = true;
    public int FileVersion { get; set; } = 8;
    public bool WriteAsTemplate { get; set; }
    public Geometry.Transform Xform { get; set; } = Geometry.Transform.Identity;
  }

  public partial class FileReadOptions
  {
    public RhinoDoc RhinoDoc { get; set; }
    public bool ImportMode { get; set; }
    public bool OpenMode { get; set; } = true;
    public bool NewMode { get; set; }
    public bool InsertMode { get; set; }
    public bool ImportReferenceMode { get; set; }
    public bool BatchMode { get; set; }
    public bool UseScaleGeometry { get; set; }
    public bool ScaleGeometry { get; set; }
  }

  /// <summary>Writes a plug-in's document data: really writes the bytes.</summary>
  public partial class BinaryArchiveWriter
  {
    /// <summary>
    /// In this stub the bytes follow BinaryWriter's own layout. RhinoCommon writes plug-in data
    /// through the openNURBS 3dm archive format instead.
    /// </summary>
    internal readonly BinaryWriter Writer;
    internal BinaryArchiveWriter(Stream stream) { Writer = new BinaryWriter(stream); }
    public bool WriteErrorOccured { get; internal set; }
    /// <summary>
    /// Always 8 in this stub, whatever FileWriteOptions.FileVersion asks for. In RhinoCommon, it
    /// reports the version of the archive being written.
    /// </summary>
    public int Archive3dmVersion => 8;
    public void Write3dmChunkVersion(int major, int minor) { Writer.Write(major); Writer.Write(minor); }
    public void WriteByteArray(IEnumerable<byte> value) { var a = value?.ToArray() ?? Array.Empty<byte>(); Writer.Write(a.Length); Writer.Write(a); }
    public void WriteBool(bool value) => Writer.Write(value);
    public void WriteInt(int value) => Writer.Write(value);
    public void WriteDouble(double value) => Writer.Write(value);
    public void WriteString(string value) => Writer.Write(value ?? "");
    public void WriteGuid(Guid value) => Writer.Write(value.ToByteArray());
  }

  /// <summary>Reads what a BinaryArchiveWriter wrote.</summary>
  public partial class BinaryArchiveReader
  {
    internal readonly BinaryReader Reader;
    internal BinaryArchiveReader(Stream stream) { Reader = new BinaryReader(stream); }
    public bool ReadErrorOccured { get; set; }
    /// <summary>
    /// Always 8 in this stub. In RhinoCommon, it reports the version of the archive being read.
    /// </summary>
    public int Archive3dmVersion => 8;
    public void Read3dmChunkVersion(out int major, out int minor) { major = Reader.ReadInt32(); minor = Reader.ReadInt32(); }
    public byte[] ReadByteArray() => Reader.ReadBytes(Reader.ReadInt32());
    public bool ReadBool() => Reader.ReadBoolean();
    public int ReadInt() => Reader.ReadInt32();
    public double ReadDouble() => Reader.ReadDouble();
    public string ReadString() => Reader.ReadString();
    public Guid ReadGuid() => new Guid(Reader.ReadBytes(16));
  }
}

namespace HostSdk
{
  /// <summary>
  /// The stand-in host's own document file: a plain layout of its own. It holds the objects
  /// (id, name, layer and, for this run, their geometry) and each plug-in's document data, which
  /// the plug-in writes and reads through the archives.
  /// </summary>
  static class DocumentFile
  {
    const string Magic = "HOSTSDK-DOCUMENT-1";
    static readonly Dictionary<Guid, Rhino.Geometry.GeometryBase> g_geometry = new Dictionary<Guid, Rhino.Geometry.GeometryBase>();

    internal static bool Write(Rhino.RhinoDoc doc, string path, FileWriteOptions options)
    {
      doc.RaiseBeginSave(path, options.WriteSelectedObjectsOnly);
      using (var stream = File.Create(path))
      using (var w = new BinaryWriter(stream))
      {
        w.Write(Magic);
        var objects = doc.Objects.Where(o => !options.WriteSelectedObjectsOnly || o.IsSelected(false) > 0).ToList();
        w.Write(objects.Count);
        foreach (var o in objects)
        {
          w.Write(o.Id.ToByteArray());
          w.Write(o.Attributes.Name ?? "");
          w.Write(o.Attributes.LayerIndex);
          g_geometry[o.Id] = o.Geometry?.Duplicate();
        }
        var plugins = StandInHost.PlugIn == null ? new Rhino.PlugIns.PlugIn[0] : new[] { StandInHost.PlugIn };
        var chunks = new List<KeyValuePair<Guid, byte[]>>();
        foreach (var plugin in plugins)
        {
          if (!plugin.CallShouldCallWriteDocument(options)) continue;
          using var ms = new MemoryStream();
          var archive = new BinaryArchiveWriter(ms);
          plugin.CallWriteDocument(doc, archive, options);
          archive.Writer.Flush();
          chunks.Add(new KeyValuePair<Guid, byte[]>(plugin.Id, ms.ToArray()));
        }
        w.Write(chunks.Count);
        foreach (var c in chunks)
        {
          w.Write(c.Key.ToByteArray());
          w.Write(c.Value.Length);
          w.Write(c.Value);
        }
        LayerStatesFile.Write(doc, w);
      }
      if (options.UpdateDocumentPath && !options.WriteSelectedObjectsOnly) { doc.Path = path; doc.Modified = false; }
      doc.RaiseEndSave(path, options.WriteSelectedObjectsOnly);
      return true;
    }

    internal static bool Read(Rhino.RhinoDoc doc, string path)
    {
      if (!File.Exists(path)) return false;
      using var stream = File.OpenRead(path);
      using var r = new BinaryReader(stream);
      if (r.ReadString() != Magic) return false;
      var count = r.ReadInt32();
      for (var i = 0; i < count; i++)
      {
        var id = new Guid(r.ReadBytes(16));
        var name = r.ReadString();
        var layer = r.ReadInt32();
        g_geometry.TryGetValue(id, out var geometry);
        // Geometry saved in an earlier run is not kept: the object comes back as a point.
        var obj = Rhino.DocObjects.RhinoObject.Create(geometry?.Duplicate() ?? new Rhino.Geometry.Point(Rhino.Geometry.Point3d.Origin));
        obj.Id = id;
        doc.Objects.AddRhinoObject(obj, new Rhino.DocObjects.ObjectAttributes { Name = name.Length == 0 ? null : name, LayerIndex = layer });
      }
      var chunks = r.ReadInt32();
      for (var i = 0; i < chunks; i++)
      {
        var id = new Guid(r.ReadBytes(16));
        var bytes = r.ReadBytes(r.ReadInt32());
        var plugin = Rhino.PlugIns.PlugIn.Find(id);
        if (plugin == null) { Rhino.PlugIns.PlugIn.RaiseUnknownUserData(doc, id); continue; }
        using var ms = new MemoryStream(bytes);
        plugin.CallReadDocument(doc, new BinaryArchiveReader(ms), new FileReadOptions { RhinoDoc = doc });
      }
      if (stream.Position < stream.Length)
        doc.NamedLayerStates.States.AddRange(LayerStatesFile.Read(r));
      return true;
    }

    /// <summary>Reads past the objects and plug-in data; true when the layer states follow.</summary>
    internal static bool SkipToLayerStates(BinaryReader r)
    {
      if (r.ReadString() != Magic) return false;
      var count = r.ReadInt32();
      for (var i = 0; i < count; i++) { r.ReadBytes(16); r.ReadString(); r.ReadInt32(); }
      var chunks = r.ReadInt32();
      for (var i = 0; i < chunks; i++) { r.ReadBytes(16); r.ReadBytes(r.ReadInt32()); }
      return r.BaseStream.Position < r.BaseStream.Length;
    }
  }
}

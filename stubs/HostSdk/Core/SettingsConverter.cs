// Stand-in for the host application's SDK: the settings text converter, what the advanced settings
// page reads of a settings node, installed plug-ins, and the host's settings folders and services.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;

namespace Rhino
{
  public partial class PersistentSettings
  {
    readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> m_defaults = new System.Collections.Concurrent.ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    public bool ResettingDontWrite { get; set; }
    /// <summary>
    /// Both flags read false for every key here, unlike Rhino, which reports whether the key was
    /// marked hidden from the user interface or read-only.
    /// </summary>
    public bool GetSettingIsHiddenFromUserInterface(string key) => false;
    public bool GetSettingIsReadOnly(string key) => false;
    public Type GetSettingType(string key) => (m_values.TryGetValue(key, out var v) && v != null ? v : m_defaults.TryGetValue(key, out var d) ? d : null)?.GetType() ?? typeof(string);
    public bool TryGetDefault(string key, out string value)
    {
      value = m_defaults.TryGetValue(key, out var d) && d != null ? PersistentSettingsConverter.ToSettingString(d) : null;
      return value != null;
    }

    static bool ConvertValue<T>(object v, out T value)
    {
      value = default;
      if (v == null) return false;
      if (typeof(T) == typeof(string)) { value = (T)(object)PersistentSettingsConverter.ToSettingString(v); return true; }
      if (v is string s && PersistentSettingsConverter.TryParseValue(typeof(T), s, out var o)) { value = (T)o; return true; }
      return false;
    }

    /// <summary>Every key of this node and its children, as "child\child\key=text" lines.</summary>
    internal IEnumerable<string> ToLines(string prefix)
    {
      foreach (var kv in m_values)
        yield return prefix + kv.Key + "=" + PersistentSettingsConverter.ToSettingString(kv.Value).Replace("\n", "\\n");
      foreach (var child in m_children)
        foreach (var line in child.Value.ToLines(prefix + child.Key + "\\"))
          yield return line;
    }

    /// <summary>Sets a "child\key=text" line read back from ToLines.</summary>
    internal void FromLine(string line)
    {
      var eq = line.IndexOf('=');
      if (eq < 1) return;
      var path = line.Substring(0, eq).Split('\\');
      var node = this;
      foreach (var p in path.Take(path.Length - 1)) node = node.AddChild(p);
      node.SetString(path[path.Length - 1], line.Substring(eq + 1).Replace("\\n", "\n"));
    }

    internal void Clear() { m_values.Clear(); m_children.Clear(); }
  }

  /// <summary>Settings kept as text: lists, dictionaries, enums, colours, numbers.</summary>
  public static partial class PersistentSettingsConverter
  {
    const string ListStart = "<list>", ListEnd = "</list>", DictStart = "<dictionary>", DictEnd = "</dictionary>";
    static string Esc(string s) => SecurityElement.Escape(s ?? "");
    static string Unesc(string s) => s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");

    public static bool IsStringList(string s) => s != null && s.StartsWith(ListStart, StringComparison.Ordinal) && s.EndsWith(ListEnd, StringComparison.Ordinal);
    public static bool IsStringDictionary(string s) => s != null && s.StartsWith(DictStart, StringComparison.Ordinal) && s.EndsWith(DictEnd, StringComparison.Ordinal);
    public static string ToString(string[] list) => ListStart + string.Concat((list ?? new string[0]).Select(v => "<value>" + Esc(v) + "</value>")) + ListEnd;
    public static string ToString(KeyValuePair<string, string>[] pairs) => DictStart + string.Concat((pairs ?? new KeyValuePair<string, string>[0]).Select(p => "<entry key=\"" + Esc(p.Key) + "\">" + Esc(p.Value) + "</entry>")) + DictEnd;

    public static bool TryParseStringList(string s, out string[] list)
    {
      list = IsStringList(s) ? Regex.Matches(s, "<value>(.*?)</value>", RegexOptions.Singleline).Cast<Match>().Select(m => Unesc(m.Groups[1].Value)).ToArray() : null;
      return list != null;
    }

    public static bool TryParseStringDictionary(string s, out KeyValuePair<string, string>[] pairs)
    {
      pairs = IsStringDictionary(s)
        ? Regex.Matches(s, "<entry key=\"(.*?)\">(.*?)</entry>", RegexOptions.Singleline).Cast<Match>().Select(m => new KeyValuePair<string, string>(Unesc(m.Groups[1].Value), Unesc(m.Groups[2].Value))).ToArray()
        : null;
      return pairs != null;
    }

    /// <summary>An enum given by name or by number: its name.</summary>
    public static bool TryParseEnum(Type enumType, string value, out string name)
    {
      name = TryParseEnum(enumType, value, out int i) ? Enum.GetName(enumType, i) ?? i.ToString(CultureInfo.InvariantCulture) : null;
      return name != null;
    }

    /// <summary>An enum given by name or by number: its number.</summary>
    public static bool TryParseEnum(Type enumType, string value, out int index)
    {
      index = 0;
      if (enumType == null || !enumType.IsEnum || string.IsNullOrWhiteSpace(value)) return false;
      if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index)) return true;
      try { index = Convert.ToInt32(Enum.Parse(enumType, value.Trim(), true), CultureInfo.InvariantCulture); return true; }
      catch (ArgumentException) { return false; }
    }

    internal static string ToSettingString(object v)
    {
      switch (v)
      {
        case null: return "";
        case string s: return s;
        case string[] list: return ToString(list);
        case bool b: return b.ToString(CultureInfo.InvariantCulture);
        case System.Drawing.Color c: return $"{c.A},{c.R},{c.G},{c.B}";
        case Geometry.Point3d p: return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", p.X, p.Y, p.Z);
        case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
        default: return v.ToString();
      }
    }

    internal static bool TryParseValue(Type type, string s, out object value)
    {
      value = null;
      var inv = CultureInfo.InvariantCulture;
      if (type == typeof(bool) && bool.TryParse(s, out var b)) value = b;
      else if (type == typeof(int) && int.TryParse(s, NumberStyles.Integer, inv, out var i)) value = i;
      else if (type == typeof(double) && double.TryParse(s, NumberStyles.Float, inv, out var d)) value = d;
      else if (type == typeof(Guid) && Guid.TryParse(s, out var g)) value = g;
      else if (type == typeof(string[]) && TryParseStringList(s, out var list)) value = list;
      else if (type.IsEnum && TryParseEnum(type, s, out int e)) value = Enum.ToObject(type, e);
      else if (type == typeof(System.Drawing.Color) || type == typeof(Geometry.Point3d))
      {
        var parts = s.Split(',');
        var n = parts.Select(p => double.TryParse(p, NumberStyles.Float, inv, out var x) ? x : double.NaN).ToArray();
        if (n.Any(double.IsNaN)) return false;
        if (type == typeof(Geometry.Point3d) && n.Length == 3) value = new Geometry.Point3d(n[0], n[1], n[2]);
        else if (type == typeof(System.Drawing.Color) && n.Length == 4) value = System.Drawing.Color.FromArgb((int)n[0], (int)n[1], (int)n[2], (int)n[3]);
      }
      return value != null;
    }
  }
}

namespace Rhino.PlugIns
{
  public abstract partial class PlugIn
  {
    public static event EventHandler PlugInSettingsSaved;
    /// <summary>Settings are kept for the run only, so there is no queue to write out.</summary>
    public static void FlushSettingsSavedQueue() { }
    public static void RaiseOnPlugInSettingsSavedEvent() => PlugInSettingsSaved?.Invoke(null, EventArgs.Empty);
    /// <summary>The loaded plug-ins by id and name.</summary>
    public static Dictionary<Guid, string> GetInstalledPlugIns() => g_plugins.GroupBy(p => p.Id).ToDictionary(g => g.Key, g => g.First().Name);
    public static PersistentSettings GetPluginSettings(Guid plugInId, bool load, bool createIfMissing) => GetPluginSettings(plugInId, load);
  }
}

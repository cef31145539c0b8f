// Stand-in for the package client and the package server used by the host application's SDK.
// It works on local folders only and never goes to the network. A repository is a folder with
// one sub-folder per package name, one sub-folder per version, each version folder holding a
// manifest.json (name, version, authors, description, url, keywords, icon_url, guid, distributions)
// and the package's files. Installing copies a version folder to PackageFolder/<name>/<version>/,
// writes its manifest.json there and records the installed version in PackageFolder/<name>/manifest.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Yak.Helpers;

namespace McNeel.Network
{
  public static class Proxy
  {
    /// <summary>
    /// Stands for the proxied web client. The stand-in's repositories send nothing, so it is a plain
    /// object (typed so, so that the SDK stand-in needs no System.Net.Http reference).
    /// </summary>
    public static object CreateHttpClient() => new object();
  }
}

namespace Yak.Helpers
{
  /// <summary>Semver-ish number: numeric dot parts, an optional prerelease after '-', build after '+' ignored.</summary>
  public sealed class VersionNumber : IComparable<VersionNumber>
  {
    readonly int[] _parts;
    readonly string[] _pre;
    readonly string _text;

    VersionNumber(int[] parts, string[] pre, string text) { _parts = parts; _pre = pre; _text = text; }

    public static bool TryParse(string text, out VersionNumber version)
    {
      version = null;
      var s = text?.Trim() ?? "";
      if (s.StartsWith("v", StringComparison.OrdinalIgnoreCase)) s = s.Substring(1);
      var plus = s.IndexOf('+');
      if (plus >= 0) s = s.Substring(0, plus);
      var dash = s.IndexOf('-');
      var pre = dash >= 0 ? s.Substring(dash + 1).Split('.') : new string[0];
      var core = (dash >= 0 ? s.Substring(0, dash) : s).Split('.');
      if (pre.Any(p => p.Length == 0)) return false;
      var parts = new int[core.Length];
      for (int i = 0; i < core.Length; i++)
        if (!int.TryParse(core[i], NumberStyles.None, CultureInfo.InvariantCulture, out parts[i])) return false;
      version = new VersionNumber(parts, pre, text.Trim());
      return true;
    }

    public int CompareTo(VersionNumber other)
    {
      if (other is null) return 1;
      for (int i = 0; i < Math.Max(_parts.Length, other._parts.Length); i++)
      {
        var c = (i < _parts.Length ? _parts[i] : 0).CompareTo(i < other._parts.Length ? other._parts[i] : 0);
        if (c != 0) return c;
      }
      // A release is newer than any prerelease of the same numbers.
      if (_pre.Length == 0 || other._pre.Length == 0) return (_pre.Length == 0 ? 1 : 0) - (other._pre.Length == 0 ? 1 : 0);
      for (int i = 0; i < Math.Min(_pre.Length, other._pre.Length); i++)
      {
        bool an = int.TryParse(_pre[i], out var a), bn = int.TryParse(other._pre[i], out var b);
        var c = an && bn ? a.CompareTo(b) : an ? -1 : bn ? 1 : string.CompareOrdinal(_pre[i], other._pre[i]);
        if (c != 0) return Math.Sign(c);
      }
      return _pre.Length.CompareTo(other._pre.Length);
    }

    public override string ToString() => _text;
  }
}

namespace Yak
{
  public class ProductHeaderValue
  {
    public ProductHeaderValue(string name) { }
  }

  public class ApiException : Exception
  {
    public ApiException(int statusCode, string message) : base(message) { StatusCode = statusCode; }
    public int StatusCode { get; }
  }

  public interface IPackageRepository { }

  public static class PackageRepositoryFactory
  {
    /// <summary>A local path or file URI names the repository folder; any web address maps to the default local one.</summary>
    public static IPackageRepository Create(string source, ProductHeaderValue product) => new LocalRepository(source);
    public static IPackageRepository Create(string source, object httpClient, ProductHeaderValue product) => new LocalRepository(source);
  }

  public class Package
  {
    public string Name { get; set; }
    public string Version { get; set; }
    public string Url { get; set; }
  }

  public class Distribution
  {
    internal string Platform;

    /// <summary>The stand-in knows no host version, so only the platform is checked and strict adds nothing.</summary>
    public bool IsCompatible(bool strict = false)
    {
      var p = (Platform ?? "").Trim().ToLowerInvariant();
      var mac = Environment.OSVersion.Platform == PlatformID.MacOSX || Directory.Exists("/System/Library/CoreServices");
      return p == "" || p == "any" || p == (mac ? "mac" : "win");
    }
  }

  public class Version
  {
    public string Number { get; private set; }
    public string Description { get; private set; }
    public string Authors { get; private set; }
    public bool Prerelease => (Number ?? "").Split('+')[0].Contains("-");
    public Distribution[] Distributions { get; private set; }
    internal string PackageName, Url, Folder;
    internal string[] Keywords;
    internal JObject Manifest;

    /// <summary>Reads manifest.json (or a plain manifest.yml) in a folder; missing name/number fall back to the given ones.</summary>
    internal static Version Read(string folder, string name = null, string number = null)
    {
      var json = Path.Combine(folder, "manifest.json");
      var yml = Path.Combine(folder, "manifest.yml");
      var m = new JObject();
      if (File.Exists(json)) m = JObject.Parse(File.ReadAllText(json));
      else if (File.Exists(yml))
        foreach (var line in File.ReadAllLines(yml).Where(l => l.Length > 0 && !char.IsWhiteSpace(l[0]) && l.Contains(':')))
        {
          var i = line.IndexOf(':');
          var value = line.Substring(i + 1).Trim().Trim('"', '\'');
          if (value.Length > 0) m[line.Substring(0, i).Trim()] = value;
        }
      string[] List(string key) => m[key] is JArray a ? a.Select(t => t.Type == JTokenType.Object ? (string)t["platform"] ?? "" : (string)t).ToArray()
        : m[key] == null ? new string[0] : new[] { (string)m[key] };
      var v = new Version
      {
        PackageName = (string)m["name"] ?? name,
        Number = (string)m["version"] ?? number,
        Description = (string)m["description"] ?? "",
        Authors = string.Join(", ", List("authors")),
        Url = (string)m["url"] ?? "",
        Keywords = List("keywords"),
        Folder = folder,
        Manifest = m,
      };
      // Distributions are "platform" objects or strings such as "rh8_0-win"; none means any platform.
      var d = List("distributions").Select(s => new Distribution { Platform = s.Substring(s.LastIndexOf('-') + 1) }).ToArray();
      v.Distributions = d.Length > 0 ? d : new[] { new Distribution { Platform = "any" } };
      m["name"] = v.PackageName;
      m["version"] = v.Number;
      return v;
    }

    internal Package ToPackage() => new Package { Name = PackageName, Version = Number, Url = Url };
  }

  public class PackageInstalledEventArgs : EventArgs
  {
    public string Name { get; internal set; }
    public string Version { get; internal set; }
    public string Path { get; internal set; }
    public bool IsUpdate { get; internal set; }
  }

  /// <summary>The "server": a local folder of &lt;name&gt;/&lt;version&gt;/ sub-folders.</summary>
  internal sealed class LocalRepository : IPackageRepository
  {
    readonly string _root;

    internal LocalRepository(string source)
    {
      source = source?.Trim();
      if (string.IsNullOrEmpty(source)) _root = DefaultRoot;
      else if (Uri.TryCreate(source, UriKind.Absolute, out var uri)) _root = uri.IsFile ? uri.LocalPath : DefaultRoot;
      else _root = Path.GetFullPath(source);
    }

    static string DefaultRoot
    {
      get
      {
        var env = Environment.GetEnvironmentVariable("YAK_LOCAL_REPOSITORY");
        return !string.IsNullOrWhiteSpace(env) ? env
          : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "packages-repository");
      }
    }

    internal IEnumerable<string> Names() => Directory.Exists(_root) ? Directory.GetDirectories(_root).Select(Path.GetFileName) : new string[0];

    internal IEnumerable<Version> Versions(string name)
    {
      var dir = Names().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
      if (dir == null) return new Version[0];
      return Directory.GetDirectories(Path.Combine(_root, dir)).Select(f => Version.Read(f, dir, Path.GetFileName(f)));
    }
  }

  public class PackageClient
  {
    readonly YakClient _client;
    internal PackageClient(YakClient client) { _client = client; }

    /// <summary>Every package in the repositories, each with its latest version.</summary>
    public Task<Package[]> GetAll() => _client.Search(null);
  }

  public class VersionClient
  {
    readonly YakClient _client;
    internal VersionClient(YakClient client) { _client = client; }

    /// <summary>All versions of a package, newest first; 404 when the package is in no repository.</summary>
    public Task<Version[]> GetAll(string name) => Task.Run(() =>
    {
      var all = _client.AllVersions(name);
      return all.Length > 0 ? all : throw new ApiException(404, $"Package '{name}' not found");
    });

    public Task<Version> Get(string name, string version) => Task.Run(() => _client.Find(name, version));

    /// <summary>"Downloads" a version: returns its folder in the repository, ready for YakClient.Install(path).</summary>
    public Task<string> Download(string name, string version, bool strict = false) => Task.Run(() =>
    {
      var v = _client.Find(name, version);
      return v.Distributions.Any(d => d.IsCompatible(strict)) ? v.Folder
        : throw new ApiException(404, $"No compatible distribution of {name} ({version})");
    });
  }

  public class YakClient
  {
    readonly LocalRepository[] _repositories;

    public YakClient() : this(new IPackageRepository[0]) { }

    public YakClient(ProductHeaderValue product) : this() { }

    public YakClient(params IPackageRepository[] repositories)
    {
      var local = (repositories ?? new IPackageRepository[0]).OfType<LocalRepository>().ToArray();
      // No repository given: the package manager's sources, as the host's client uses them.
      _repositories = local.Length > 0 ? local : Rhino.ApplicationSettings.PackageManagerSettings.Sources.Split(';').Select(s => new LocalRepository(s)).ToArray();
      PackageFolder = DefaultPackageFolder();
      Package = new PackageClient(this);
      Version = new VersionClient(this);
    }

    public string PackageFolder { get; set; }
    public PackageClient Package { get; }
    public VersionClient Version { get; }
    public event EventHandler<PackageInstalledEventArgs> PackageInstalled;

    /// <summary>Packages whose name or a keyword contains the query (case-insensitive); all when it is empty.</summary>
    public Task<Package[]> Search(string query) => Task.Run(() =>
      _repositories.SelectMany(r => r.Names()).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
        .Select(n => AllVersions(n).FirstOrDefault()).Where(v => v != null && Matches(v, query))
        .Select(v => v.ToPackage()).ToArray());

    /// <summary>
    /// Installs a version (the latest when none is given) from the repositories. The folders are at
    /// hand, so the install is done when this returns, as typed input that follows expects.
    /// </summary>
    public Task Install(string name, string version, IProgress<string> progress = null)
    {
      try
      {
        progress?.Report($"Looking up {name}...");
        var v = string.IsNullOrEmpty(version) ? AllVersions(name).FirstOrDefault() ?? throw new ApiException(404, $"Package '{name}' not found")
          : Find(name, version);
        progress?.Report($"Installing {v.PackageName} ({v.Number})...");
        InstallFolder(v);
        progress?.Report($"Installed {v.PackageName} ({v.Number})");
        return Task.CompletedTask;
      }
      catch (Exception ex) { return Task.FromException(ex); }
    }

    /// <summary>Installs from a downloaded version folder or a package file (a zip archive with a manifest).</summary>
    public void Install(string path)
    {
      path = path.TrimEnd('/', '\\');
      if (Directory.Exists(path)) { InstallFolder(Yak.Version.Read(path, Path.GetFileName(Path.GetDirectoryName(path)), Path.GetFileName(path))); return; }
      if (!File.Exists(path)) throw new FileNotFoundException("Package not found", path);
      var temp = Path.Combine(Path.GetTempPath(), "yak-" + Guid.NewGuid().ToString("N"));
      try
      {
        ZipFile.ExtractToDirectory(path, temp);
        var v = Yak.Version.Read(temp);
        if (string.IsNullOrEmpty(v.PackageName) || string.IsNullOrEmpty(v.Number))
          throw new InvalidDataException($"{path} has no manifest with a name and a version");
        InstallFolder(v);
      }
      finally { if (Directory.Exists(temp)) Directory.Delete(temp, true); }
    }

    /// <summary>Installed packages: each PackageFolder/&lt;name&gt;/ with a manifest.txt naming its version.</summary>
    public Package[] List()
    {
      if (string.IsNullOrEmpty(PackageFolder) || !Directory.Exists(PackageFolder)) return new Package[0];
      return Directory.GetDirectories(PackageFolder).Where(d => File.Exists(Path.Combine(d, "manifest.txt"))).Select(d =>
      {
        var number = File.ReadAllText(Path.Combine(d, "manifest.txt")).Trim();
        return Yak.Version.Read(Path.Combine(d, number), Path.GetFileName(d), number).ToPackage();
      }).ToArray();
    }

    /// <summary>Marks a package uninstalled: its manifest.txt goes, its files stay until the next clean-up.</summary>
    public void Uninstall(string name)
    {
      var manifest = Path.Combine(PackageFolder, name, "manifest.txt");
      if (!File.Exists(manifest)) throw new ApiException(404, $"Package '{name}' is not installed");
      File.Delete(manifest);
    }

    public void Remove(string name)
    {
      var dir = Path.Combine(PackageFolder, name);
      if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    internal Version[] AllVersions(string name)
    {
      var all = _repositories.SelectMany(r => r.Versions(name)).GroupBy(v => v.Number).Select(g => g.First()).ToList();
      all.Sort((a, b) => Compare(b.Number, a.Number));
      return all.ToArray();
    }

    internal Version Find(string name, string number) =>
      AllVersions(name).FirstOrDefault(v => Compare(v.Number, number) == 0)
      ?? throw new ApiException(404, $"Package '{name}' version '{number}' not found");

    static int Compare(string a, string b)
    {
      bool pa = VersionNumber.TryParse(a, out var va), pb = VersionNumber.TryParse(b, out var vb);
      return pa && pb ? va.CompareTo(vb) : pa ? 1 : pb ? -1 : string.CompareOrdinal(a, b);
    }

    static bool Matches(Version v, string query) => string.IsNullOrWhiteSpace(query)
      || query.StartsWith("guid:", StringComparison.OrdinalIgnoreCase) && Guid.TryParse(query.Substring(5), out var id) && Guid.TryParse((string)v.Manifest["guid"], out var g) && g == id
      || v.PackageName.IndexOf(query.Trim(), StringComparison.OrdinalIgnoreCase) >= 0
      || v.Keywords.Any(k => k != null && k.IndexOf(query.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);

    void InstallFolder(Version v)
    {
      var root = Path.Combine(PackageFolder, v.PackageName);
      var manifestTxt = Path.Combine(root, "manifest.txt");
      var isUpdate = File.Exists(manifestTxt);
      var dest = Path.Combine(root, v.Number);
      if (Directory.Exists(dest)) Directory.Delete(dest, true);
      Copy(v.Folder, dest);
      File.WriteAllText(Path.Combine(dest, "manifest.json"), v.Manifest.ToString());
      File.WriteAllText(manifestTxt, v.Number);
      PackageInstalled?.Invoke(this, new PackageInstalledEventArgs { Name = v.PackageName, Version = v.Number, Path = dest, IsUpdate = isUpdate });
    }

    static void Copy(string from, string to)
    {
      Directory.CreateDirectory(to);
      foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
      foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
    }

    /// <summary>The host's package install folder when the stand-in host in this assembly has one, else a local app-data folder.</summary>
    static string DefaultPackageFolder()
    {
      try
      {
        var m = typeof(YakClient).Assembly.GetType("Rhino.Runtime.HostUtils")?.GetMethod("AutoInstallPlugInFolder", new[] { typeof(bool) });
        if (m?.Invoke(null, new object[] { true }) is string s && s.Length > 0) return s;
      }
      catch (Exception) { }
      return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "packages");
    }
  }
}

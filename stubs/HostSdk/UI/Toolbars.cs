// Stand-in for the host application's SDK: toolbar files (RUI), their toolbars, items and macros,
// the toolbar and macro browsers, the menu editor, window layouts and their dialog, and the dock
// sites of the sidebars. The host's default RUI file holds a few toolbars of standard macros;
// nothing is drawn, browsers and editors print what they list and close at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Eto.Forms;
using Rhino.Commands;
using Rhino.Input.Custom;

namespace Rhino.UI.Internal.RuiIo
{
  public static partial class RuiDefaultRui
  {
    public static Guid Id { get; } = new Guid("B3A2C0DE-0000-4000-8000-000000000001");
  }

  public static partial class XmlWriterExtension
  {
    public static XmlWriterSettings WriterSettings(Encoding encoding) => new XmlWriterSettings { Encoding = encoding, Indent = true };
  }
}

namespace Rhino.UI.Internal.TabPanels
{
  public enum ControlBarDockLocation { Hidden = 0, Left = 1, Top = 2, Right = 3, Bottom = 4, Floating = 5 }

  public partial class MacroController
  {
    public Guid Id { get; } = Guid.NewGuid();
    public string TextString { get; set; }
    public string Script { get; set; }
    public string Tooltip { get; set; }
  }

  /// <summary>A button's left or right macro: empty when the button has none.</summary>
  public partial class ToolBarItemMacro
  {
    public MacroController Macro { get; internal set; }
    public Guid Id => Macro?.Id ?? Guid.Empty;
  }

  public partial class ToolBarItemController
  {
    public Guid Id { get; } = Guid.NewGuid();
    public ToolBarController ToolBar { get; internal set; }
    public ToolBarItemMacro LeftMacro { get; } = new ToolBarItemMacro();
    public ToolBarItemMacro RightMacro { get; } = new ToolBarItemMacro();
  }

  public partial class ToolBarController
  {
    internal readonly List<ToolBarItemController> Items = new List<ToolBarItemController>();
    public Guid Id { get; } = Guid.NewGuid();
    public Guid FileId { get; internal set; }
    public string TextString { get; internal set; }
    public string NameWithAlias => (ToolBarFileController.FromId(FileId)?.File.Alias ?? "") + "." + TextString;
    public int Count => Items.Count;
    public ToolBarItemController ItemAt(int index) => Items[index];
    public void Iterate(Action<Guid, ToolBarItemController> action) { foreach (var i in Items.ToArray()) action(i.Id, i); }
    public bool Visible { get; internal set; }
  }

  public partial class ToolBarContainer
  {
    public Guid Id { get; } = Guid.NewGuid();
    public string Name { get; internal set; }
    public ControlBarDockLocation Location { get; internal set; } = ControlBarDockLocation.Floating;
  }

  public partial class RuiFile
  {
    public string Alias { get; internal set; }
    public string Path { get; internal set; }
  }

  public partial class MacroCollection
  {
    internal readonly List<MacroController> Items = new List<MacroController>();
    public int Count => Items.Count;
    public void Iterate(bool sorted, Action<Guid, MacroController> action)
    {
      foreach (var m in sorted ? Items.OrderBy(m => m.TextString, StringComparer.OrdinalIgnoreCase).ToArray() : Items.ToArray())
        action(m.Id, m);
    }
    public MacroController Find(string text) => Items.FirstOrDefault(m => string.Equals(m.TextString, text, StringComparison.OrdinalIgnoreCase));
  }

  public partial class ToolBarCollection
  {
    internal readonly List<ToolBarController> Items = new List<ToolBarController>();
    public int Count => Items.Count;
    public void IterateToolBars(bool sorted, Action<Guid, ToolBarController> action)
    {
      foreach (var t in sorted ? Items.OrderBy(t => t.TextString, StringComparer.OrdinalIgnoreCase).ToArray() : Items.ToArray())
        action(t.Id, t);
    }
    public ToolBarController Find(string name) => Items.FirstOrDefault(t => string.Equals(t.TextString, name, StringComparison.OrdinalIgnoreCase) || string.Equals(t.NameWithAlias, name, StringComparison.OrdinalIgnoreCase));
  }

  /// <summary>An open toolbar (RUI) file. The host opens its default file at start.</summary>
  public partial class ToolBarFileController
  {
    static readonly List<ToolBarFileController> g_files = new List<ToolBarFileController> { CreateDefault() };
    internal static readonly List<ToolBarContainer> Containers = new List<ToolBarContainer>();

    public Guid Id { get; internal set; } = Guid.NewGuid();
    public RuiFile File { get; } = new RuiFile();
    public MacroCollection Macros { get; } = new MacroCollection();
    public ToolBarCollection ToolBars { get; } = new ToolBarCollection();

    public static IEnumerable<ToolBarFileController> GetControllerList() => g_files.ToArray();
    public static ToolBarFileController FromFileAlias(string alias) => g_files.FirstOrDefault(f => string.Equals(f.File.Alias, alias, StringComparison.OrdinalIgnoreCase));
    public static ToolBarFileController FromId(Guid id) => g_files.FirstOrDefault(f => f.Id == id);
    public static ToolBarController FindToolBar(string name) => g_files.Select(f => f.ToolBars.Find(name)).FirstOrDefault(t => t != null);

    /// <summary>The host's default RUI file: a few toolbars of standard macros.</summary>
    static ToolBarFileController CreateDefault()
    {
      var f = new ToolBarFileController { Id = RuiIo.RuiDefaultRui.Id };
      f.File.Alias = "default";
      f.File.Path = System.IO.Path.Combine(HostSdk.StandInHost.DataFolder, "default.rui");
      foreach (var m in new[] { "Line", "Polyline", "Circle", "Move", "Copy", "Rotate", "Options", "PackageManager", "Toolbar", "WindowLayout" })
        f.Macros.Items.Add(new MacroController { TextString = m, Script = "! _" + m, Tooltip = m });
      f.AddToolBar("Standard", "Options", null, "PackageManager", null, "Toolbar", "WindowLayout");
      f.AddToolBar("Main", "Line", "Polyline", "Circle", null);
      f.AddToolBar("Transform", "Move", "Copy", "Rotate", null);
      return f;
    }

    void AddToolBar(string name, params string[] leftRight)
    {
      var tb = new ToolBarController { TextString = name, FileId = Id };
      for (var i = 0; i < leftRight.Length; i += 2)
      {
        var item = new ToolBarItemController { ToolBar = tb };
        item.LeftMacro.Macro = Macros.Find(leftRight[i]);
        item.RightMacro.Macro = i + 1 < leftRight.Length && leftRight[i + 1] != null ? Macros.Find(leftRight[i + 1]) : null;
        tb.Items.Add(item);
      }
      ToolBars.Items.Add(tb);
    }

    /// <summary>Shows a toolbar in a floating container of its own name; null when the file or toolbar is not there.</summary>
    public static ToolBarContainer ShowToolBar(RhinoDoc doc, Guid fileId, Guid toolBarId)
    {
      var tb = FromId(fileId)?.ToolBars.Items.FirstOrDefault(t => t.Id == toolBarId);
      if (tb == null) return null;
      tb.Visible = true;
      var container = Containers.FirstOrDefault(c => c.Name == tb.TextString);
      if (container == null) Containers.Add(container = new ToolBarContainer { Name = tb.TextString });
      return container;
    }

    /// <summary>Writes the file's macros and toolbars as a RUI (XML) file.</summary>
    public void WriteRui(string path)
    {
      using (var w = XmlWriter.Create(path, RuiIo.XmlWriterExtension.WriterSettings(Encoding.UTF8)))
      {
        w.WriteStartElement("RhinoUI");
        w.WriteAttributeString("guid", Id.ToString());
        w.WriteStartElement("macros");
        foreach (var m in Macros.Items)
        {
          w.WriteStartElement("macro_item");
          w.WriteAttributeString("guid", m.Id.ToString());
          w.WriteElementString("text", m.TextString);
          w.WriteElementString("tooltip", m.Tooltip);
          w.WriteElementString("script", m.Script);
          w.WriteEndElement();
        }
        w.WriteEndElement();
        w.WriteStartElement("tool_bars");
        foreach (var t in ToolBars.Items)
        {
          w.WriteStartElement("tool_bar");
          w.WriteAttributeString("guid", t.Id.ToString());
          w.WriteElementString("text", t.TextString);
          foreach (var i in t.Items)
          {
            w.WriteStartElement("tool_bar_item");
            w.WriteAttributeString("guid", i.Id.ToString());
            w.WriteElementString("left_macro_id", i.LeftMacro.Id.ToString());
            w.WriteElementString("right_macro_id", i.RightMacro.Id.ToString());
            w.WriteEndElement();
          }
          w.WriteEndElement();
        }
        w.WriteEndElement();
        w.WriteEndElement();
      }
    }

    /// <summary>The host's own callbacks and commands for toolbars, added when the host starts.</summary>
    internal static void RegisterHostParts()
    {
      Rhino.Runtime.HostUtils.RegisterNamedCallback("Rhino.UI.Internal.NamedCallbacks.PopUpToolBar", (s, e) =>
      {
        e.TryGetString("toolBarName", out var name);
        var tb = FindToolBar(name ?? "");
        RhinoApp.WriteLine(tb == null ? $"Toolbar \"{name}\" not found" : $"Toolbar \"{tb.NameWithAlias}\" popped up: {string.Join(", ", tb.Items.Select(i => i.LeftMacro.Macro?.TextString))}");
      });
      HostSdk.StandInHost.AddHostCommand("OptionsPage", mode =>
      {
        var gs = new GetString();
        gs.SetCommandPrompt("Options page");
        if (gs.Get() != Input.GetResult.String) return Result.Cancel;
        var page = gs.StringResult().TrimStart('_');
        if (!string.Equals(page, "Toolbars", StringComparison.OrdinalIgnoreCase))
          return HostSdk.StandInHost.RunLine("Options");
        RhinoApp.WriteLine("Options: Toolbars");
        foreach (var f in g_files)
          RhinoApp.WriteLine($"  {f.File.Alias}: {string.Join(", ", f.ToolBars.Items.Select(t => t.TextString + (t.Visible ? " (shown)" : "")))}");
        return Result.Success;
      });
    }
  }

  /// <summary>A toolbar button's image: the host's images are not here, so macros have none.</summary>
  public partial class PreviewImage
  {
    public PreviewImage(MacroController macro) { Macro = macro; }
    public MacroController Macro { get; }
    public Eto.Drawing.Icon CreateImage(ToolBarFileController file, int width, int height, bool darkMode) => null;
  }

  public partial class ToolBarFileItem
  {
    public ToolBarFileController File { get; internal set; }
    public override string ToString() => File.File.Alias;
  }

  public partial class ToolBarFilesViewModel : ViewModel
  {
    ToolBarFileItem m_selected;
    /// <summary>The open files; the first is selected.</summary>
    public ToolBarFilesViewModel(bool includeReadOnly)
    {
      Files = ToolBarFileController.GetControllerList().Select(f => new ToolBarFileItem { File = f }).ToList();
      m_selected = Files.FirstOrDefault();
    }
    public List<ToolBarFileItem> Files { get; }
    public ToolBarFileItem SelectedFile { get => m_selected; set => SetProperty(value, ref m_selected); }
  }

  /// <summary>A dock site of the main window; hiding it slides its panels away.</summary>
  public partial class TabPanelDockSite
  {
    bool m_auto_hide;
    public ControlBarDockLocation Location { get; internal set; }
    public bool AutoHide
    {
      get => m_auto_hide;
      // The setter only writes a line; unlike the host, no panel slides in or out.
      set { m_auto_hide = value; RhinoApp.WriteLine($"{Location} sidebar {(value ? "hidden" : "shown")}"); }
    }
  }

  public partial class TabPanelDockSites
  {
    static readonly Dictionary<uint, TabPanelDockSites> g_sites = new Dictionary<uint, TabPanelDockSites>();
    readonly Dictionary<ControlBarDockLocation, TabPanelDockSite> m_sites = new[] { ControlBarDockLocation.Left, ControlBarDockLocation.Top, ControlBarDockLocation.Right, ControlBarDockLocation.Bottom }
      .ToDictionary(l => l, l => new TabPanelDockSite { Location = l });
    public static TabPanelDockSites FromDocument(RhinoDoc doc) => doc == null ? null : g_sites.TryGetValue(doc.RuntimeSerialNumber, out var s) ? s : g_sites[doc.RuntimeSerialNumber] = new TabPanelDockSites();
    public TabPanelDockSite FromControlBarDockLocation(ControlBarDockLocation location) => m_sites.TryGetValue(location, out var s) ? s : null;
  }

  /// <summary>A saved arrangement of the main window: the views it had when written.</summary>
  public partial class WindowLayout
  {
    public Guid Id { get; } = Guid.NewGuid();
    public string Name { get; internal set; }
    public string[] ViewNames { get; internal set; } = new string[0];
    public bool WriteCurrentLayout(RhinoDoc doc)
    {
      if (doc == null) return false;
      ViewNames = doc.Views.Select(v => v.MainViewport.Name).ToArray();
      RhinoApp.WriteLine($"Window layout \"{Name}\" saved ({ViewNames.Length} view(s))");
      return true;
    }
    public bool Restore(RhinoDoc doc) => Restore(doc, null, false);
    /// <summary>
    /// parent and quiet are ignored and no view is added, moved or closed; a line is written and
    /// the result is true in every case, where the host rebuilds the saved views.
    /// </summary>
    public bool Restore(RhinoDoc doc, Control parent, bool quiet)
    {
      RhinoApp.WriteLine($"Window layout \"{Name}\" restored");
      return true;
    }
  }

  public static partial class WindowLayouts
  {
    static readonly Dictionary<Guid, WindowLayout> g_defaults = new[] { "Default", "4 Viewport", "Maximized" }.Select(n => new WindowLayout { Name = n }).ToDictionary(l => l.Id);
    static readonly Dictionary<Guid, WindowLayout> g_items = new Dictionary<Guid, WindowLayout>();
    public static IReadOnlyDictionary<Guid, WindowLayout> Defaults => g_defaults;
    public static IReadOnlyDictionary<Guid, WindowLayout> Items => g_items;
    public static WindowLayout Default => g_defaults.Values.First();
    public static WindowLayout FromName(string name) => g_items.Values.Concat(g_defaults.Values).FirstOrDefault(l => string.Equals(l.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
    public static bool IsDefaultName(Window parent, string name) => g_defaults.Values.Any(l => string.Equals(l.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
    public static bool NameInUse(Window parent, string name) => g_items.Values.Any(l => string.Equals(l.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
    public static string GetUniqueName() => GetUniqueName("Window Layout");
    public static string GetUniqueName(string name)
    {
      var candidate = name;
      for (var i = 1; FromName(candidate) != null; i++) candidate = $"{name} {i:00}";
      return candidate;
    }
    public static WindowLayout Create(RhinoDoc doc, string name)
    {
      if (string.IsNullOrWhiteSpace(name) || FromName(name) != null) return null;
      var layout = new WindowLayout { Name = name.Trim() };
      if (!layout.WriteCurrentLayout(doc)) return null;
      g_items[layout.Id] = layout;
      return layout;
    }

    /// <summary>Imports a layout file (.rhw): its first line "name=..." or else its file name names it, the rest lists views.</summary>
    public static WindowLayout Import(string path, RhinoDoc doc)
    {
      string[] lines;
      try { lines = File.ReadAllLines(path); }
      catch (Exception) { return null; }
      if (lines.Length == 0) return null;
      var name = lines[0].StartsWith("name=") ? lines[0].Substring(5).Trim() : Path.GetFileNameWithoutExtension(path);
      var layout = FromName(name) is WindowLayout old && !IsDefaultName(null, name) ? old : new WindowLayout { Name = IsDefaultName(null, name) ? GetUniqueName(name) : name };
      layout.ViewNames = lines.Skip(lines[0].StartsWith("name=") ? 1 : 0).Where(l => l.Trim().Length > 0).ToArray();
      g_items[layout.Id] = layout;
      return layout;
    }
  }
}

namespace Rhino.UI.Internal.TabPanels.Controls
{
  /// <summary>The toolbar browser: lists the toolbars; nobody picks, so it closes with nothing chosen.</summary>
  public static partial class ToolBarBrowser
  {
    public static Result Show(Window parent, string title, Guid fileId, Guid toolBarId, out ToolBarController toolBar)
    {
      toolBar = null;
      RhinoApp.WriteLine($"{title}: {string.Join(", ", ToolBarFileController.GetControllerList().SelectMany(f => f.ToolBars.Items).Select(t => t.NameWithAlias))}");
      return Result.Cancel;
    }

    /// <summary>The scripted browser: the toolbar's name (or file.name) is typed.</summary>
    public static Result RunScript(RhinoDoc doc, out ToolBarController toolBar)
    {
      toolBar = null;
      var gs = new GetString();
      gs.SetCommandPrompt("Toolbar to show");
      gs.Get();
      if (gs.CommandResult() != Result.Success) return gs.CommandResult();
      toolBar = ToolBarFileController.FindToolBar(gs.StringResult().Trim());
      if (toolBar == null) RhinoApp.WriteLine($"Toolbar \"{gs.StringResult().Trim()}\" not found");
      return Result.Success;
    }
  }

  /// <summary>The macro browser: lists the macros of the open files and closes at once.</summary>
  public static partial class MacroBrowser
  {
    /// <summary>
    /// The ids and the select and edit flags are ignored, and macro stays null although the result
    /// is Success; in the host, picking a macro in the browser is what fills it.
    /// </summary>
    public static Result Show(Window parent, Guid fileId, Guid macroId, bool selectMode, bool editMode, out MacroController macro)
    {
      macro = null;
      foreach (var f in ToolBarFileController.GetControllerList())
      {
        RhinoApp.WriteLine($"Macros in {f.File.Alias}: {f.Macros.Count}");
        f.Macros.Iterate(true, (id, m) => RhinoApp.WriteLine($"  {m.TextString}: {m.Script}"));
      }
      return Result.Success;
    }
  }

  /// <summary>The window layouts dialog: lists default and user layouts and closes at once.</summary>
  public static partial class WindowLayoutsDialog
  {
    public static Result Show(RhinoDoc doc)
    {
      RhinoApp.WriteLine("Window Layouts: " + string.Join(", ", WindowLayouts.Defaults.Values.Concat(WindowLayouts.Items.Values).Select(l => l.Name)));
      return Result.Success;
    }
  }
}

namespace Rhino.UI.Internal.TabPanels.MenuEditor
{
  /// <summary>The menu editor of a RUI file: says what it opened and closes at once.</summary>
  public static partial class RhinoMenuEditorPanel
  {
    public static Result Show(Guid fileId, Window parent)
    {
      var file = ToolBarFileController.FromId(fileId);
      if (file == null) return Result.Failure;
      RhinoApp.WriteLine($"Menu editor: {file.File.Alias}, {file.Macros.Count} macro(s)");
      return Result.Success;
    }
  }
}

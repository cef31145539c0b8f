// Stand-in for the host application's SDK: panel ids, floating tab panel collections, dock bars
// and the host's own dialog panels that the developer test commands open. Registrations and
// visibility are kept; nothing is shown.
using System;
using System.Collections.Generic;
using Eto.Forms;

namespace Rhino.UI
{
  /// <summary>The ids of the host's own panels.</summary>
  public static partial class PanelIds
  {
    public static Guid Layers => new Guid("3610BF83-047D-4F7F-93FD-163EA305B493");
    public static Guid ObjectProperties => new Guid("34FFB674-C504-49D9-9FCD-99CC811DCDA2");
    public static Guid Notes => new Guid("1D3D1785-2332-428B-A838-B2FE39EC50F4");
    public static Guid ContextHelp => new Guid("F8FB4F9C-1868-4A14-9A2D-1E1F2BFE0C58");
  }

  public enum FloatPanelMode { Show = 0, Hide = 1, Toggle = 2 }

  public static partial class Panels
  {
    static readonly Dictionary<Guid, Guid> g_dock_bars = new Dictionary<Guid, Guid>();
    /// <summary>The dock bar a panel is in: each panel gets its own until it is opened in another.</summary>
    public static Guid PanelDockBar(Guid panelId) => g_dock_bars.TryGetValue(panelId, out var id) ? id : g_dock_bars[panelId] = Guid.NewGuid();
    internal static void SetDockBar(Guid panelId, Guid dockBarId) { if (dockBarId != Guid.Empty) g_dock_bars[panelId] = dockBarId; }
    /// <summary>Shows, hides or toggles a panel in a floating window; false for a panel nobody registered.</summary>
    public static bool FloatPanel(Guid panelId, FloatPanelMode mode)
    {
      // The host's own dialog panels are always there.
      foreach (var t in new[] { typeof(DialogPanels.PlotWidth), typeof(DialogPanels.Linetype) })
        if (t.GUID == panelId && !Registered.ContainsKey(panelId)) RegisterPanel(null, t, t.Name, (System.Drawing.Icon)null, PanelType.System);
      if (!Registered.ContainsKey(panelId)) { RhinoApp.WriteLine($"Panel {panelId} is not registered."); return false; }
      if (mode == FloatPanelMode.Hide || (mode == FloatPanelMode.Toggle && IsPanelVisible(panelId))) ClosePanel(panelId);
      else OpenPanel(panelId);
      return true;
    }
  }
}

namespace Rhino.UI.DialogPanels
{
  /// <summary>The host's print width panel.</summary>
  [System.Runtime.InteropServices.Guid("4B7F3C2E-91D5-4A86-B0E3-6C2D1F8A7B54")]
  public partial class PlotWidth : Panel { }

  /// <summary>The host's linetype panel.</summary>
  [System.Runtime.InteropServices.Guid("9E2A6D41-7C3B-4F58-A1D9-2B6E5C0F3A87")]
  public partial class Linetype : Panel { }
}

namespace Rhino.UI.Internal.TabPanels
{
  public enum TabPanelCollecitonType { Tracked = 0, UnTracked = 1 }

  /// <summary>A set of panels shown together as tabs of one dock bar.</summary>
  public partial class TabPanelCollection
  {
    readonly List<Guid> m_panels = new List<Guid>();
    public TabPanelCollection(uint documentSerialNumber, TabPanelCollecitonType type) { DockBarId = Guid.NewGuid(); }
    public Guid DockBarId { get; }
    public string Name { get; set; }
    public IReadOnlyList<Guid> Panels => m_panels;
    public bool AddTabPanel(Guid panelId) { if (m_panels.Contains(panelId)) return false; m_panels.Add(panelId); return true; }
    /// <summary>Floats the collection: its panels open in its dock bar.</summary>
    public void Float(uint documentSerialNumber)
    {
      foreach (var id in m_panels)
      {
        Rhino.UI.Panels.OpenPanel(id);
        Rhino.UI.Panels.SetDockBar(id, DockBarId);
      }
      RhinoApp.WriteLine($"{Name}: {m_panels.Count} panel(s) floating");
    }
  }

  public static partial class TabPanelDockBars
  {
    static readonly HashSet<Guid> g_visible = new HashSet<Guid>();
    public static bool Show(RhinoDoc doc, Guid dockBarId, bool show) { if (show) g_visible.Add(dockBarId); else g_visible.Remove(dockBarId); return true; }
    public static bool IsVisible(Guid dockBarId) => g_visible.Contains(dockBarId);
    public static void RecalculateRhinoLayout(RhinoDoc doc) { }
  }
}

namespace Rhino.UI.Internal.DockBars
{
  /// <summary>The host's new command line dock bar.</summary>
  public static partial class CommandLine
  {
    public static Guid DockBarId { get; } = new Guid("C5E1A2B3-6D4F-4E8A-9B7C-0D1E2F3A4B5C");
    public static bool Registered { get; private set; }
    public static void Register() => Registered = true;
  }
}

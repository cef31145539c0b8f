// Stand-in for the host application's SDK: the native calls of the plug-in update commands, the
// interop arrays they fill, the check list dialog and the web browser panel. No address is loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

public static partial class UnsafeNativeMethods
{
  /// <summary>Plug-ins of an earlier version to migrate: none are installed beside the stand-in.</summary>
  internal static readonly List<Tuple<Guid, string, string>> MigrationPlugIns = new List<Tuple<Guid, string, string>>();

  public static int RHC_GetMigrationPlugins(IntPtr ids, IntPtr names, IntPtr paths)
  {
    foreach (var p in MigrationPlugIns)
    {
      Rhino.Runtime.InteropWrappers.SimpleArrayGuid.FromPointer(ids)?.Append(p.Item1);
      Rhino.Runtime.InteropWrappers.ClassArrayString.FromPointer(names)?.Items.Add(p.Item2);
      Rhino.Runtime.InteropWrappers.ClassArrayString.FromPointer(paths)?.Items.Add(p.Item3);
    }
    return MigrationPlugIns.Count;
  }

  /// <summary>The stand-in host has no render window, so there is none to close.</summary>
  public static bool RHC_CloseRenderWindow() => false;

  /// <summary>Tells the host that a toolbar took the focus during a pick: nothing to do here.</summary>
  public static void RHC_RhSetToolbarHasFocusInGet() { }
}

namespace Rhino
{
  public static partial class RhinoMath
  {
    public static int Clamp(int value, int bound1, int bound2) => Math.Max(Math.Min(bound1, bound2), Math.Min(value, Math.Max(bound1, bound2)));
  }

  public partial class RhinoDoc
  {
    /// <summary>True while a new document is being made: the stand-in makes it at once.</summary>
    public bool IsCreating { get; internal set; }
  }
}

namespace Rhino.Runtime.InteropWrappers
{
  /// <summary>An array of strings that native code fills through a pointer: the pointer is a handle to it.</summary>
  public partial class ClassArrayString : IDisposable
  {
    GCHandle m_handle;
    internal readonly List<string> Items = new List<string>();
    public ClassArrayString() { m_handle = GCHandle.Alloc(this); }
    public int Count => Items.Count;
    public string[] ToArray() => Items.ToArray();
    public IntPtr NonConstPointer() => GCHandle.ToIntPtr(m_handle);
    public IntPtr ConstPointer() => NonConstPointer();
    public static ClassArrayString FromPointer(IntPtr ptr) => ptr == IntPtr.Zero ? null : GCHandle.FromIntPtr(ptr).Target as ClassArrayString;
    public void Dispose() { if (m_handle.IsAllocated) m_handle.Free(); }
  }
}

namespace Rhino.UI
{
  public static partial class Dialogs
  {
    /// <summary>Prints the items; the dialog closes at once with every check as it was given.</summary>
    public static bool[] ShowCheckListBox(string title, string message, System.Collections.IList items, IList<bool> checkState)
    {
      RhinoApp.WriteLine($"{title}: {message}");
      for (var i = 0; i < items.Count; i++)
        RhinoApp.WriteLine($"  [{(checkState[i] ? "x" : " ")}] {items[i]}");
      return checkState.ToArray();
    }
  }
}

namespace Rhino.UI.DialogPanels
{
  /// <summary>The host's web browser panel: it keeps its address and shows nothing.</summary>
  [Guid("6C9C5C4F-2E3B-4F7C-9C1B-0B5A51B0B2E1")]
  public partial class WebBrowserPanel : Eto.Forms.Panel
  {
    public static Guid PanelId => typeof(WebBrowserPanel).GUID;
    public static void Register()
    {
      if (!Panels.Registered.ContainsKey(PanelId))
        Panels.RegisterPanel(HostSdk.StandInHost.PlugIn, typeof(WebBrowserPanel), "Web Browser", (System.Drawing.Icon)null, PanelType.System);
    }
    public WebBrowserPanel() { DataContext = WebBrowserViewModel.Instance; }
  }

  public partial class WebBrowserViewModel : ViewModel
  {
    string m_address = "about:blank";
    public static WebBrowserViewModel Instance { get; } = new WebBrowserViewModel();
    /// <summary>The address shown in the panel: kept and printed, never loaded.</summary>
    public string Address
    {
      get => m_address;
      set { if (SetProperty(value, ref m_address)) RhinoApp.WriteLine($"Web browser: {value}"); }
    }
  }
}

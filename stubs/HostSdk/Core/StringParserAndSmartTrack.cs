// Stand-in for the host application's SDK: what the developer test commands reach in the host
// (annotation view model, display pens, smart track, line getter, string parser, tab panel
// browsers, settings events, system colours). Plain: values are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Rhino
{
  public enum ActiveSpace { None = 0, ModelSpace = 1, PageSpace = 2, UVEditorSpace = 3, BlendEditorSpace = 4 }

  public partial class RhinoDoc
  {
    public ActiveSpace ActiveSpace { get; set; } = ActiveSpace.ModelSpace;
  }

  public partial class PersistentSettings
  {
    /// <summary>The host's settings service; its self test only checks that settings keep values.</summary>
    public static partial class Service
    {
      public static void TestHarness()
      {
        var child = RhinoAppSettings.AddChild("TestHarness");
        child.SetInteger("Value", child.GetInteger("Value", 0) + 1);
        RhinoApp.WriteLine($"Settings test harness: value {child.GetInteger("Value")}");
      }
    }
  }

  public partial class PersistentSettingsSavedEventArgs : EventArgs
  {
    internal PersistentSettingsSavedEventArgs(bool savedByThisRhino) { SavedByThisRhino = savedByThisRhino; }
    public bool SavedByThisRhino { get; }
  }

  public partial class StringParserSettings
  {
    public static StringParserSettings DefaultParseSettings => new StringParserSettings();
  }

  public static partial class StringParser
  {
    /// <summary>Parses a number at the start of the string; returns the characters used, 0 when none.</summary>
    public static int ParseNumber(string expression, int maxCount, StringParserSettings settingsIn, ref StringParserSettings settingsOut, out double answer)
    {
      answer = double.NaN;
      var text = expression.Length > maxCount ? expression.Substring(0, maxCount) : expression;
      var start = 0;
      while (start < text.Length && char.IsWhiteSpace(text[start])) start++;
      var end = start;
      while (end < text.Length && !char.IsWhiteSpace(text[end])) end++;
      if (end == start || !double.TryParse(text.Substring(start, end - start), NumberStyles.Float, CultureInfo.InvariantCulture, out answer))
        return 0;
      return end;
    }
  }
}

public static partial class UnsafeNativeMethods
{
  /// <summary>Parses "x,y,z" at the start of the string; returns the characters used, 0 when none.</summary>
  public static int RHC_RhinoParsePoint2(string input, ref Point3d point)
  {
    var start = 0;
    while (start < input.Length && char.IsWhiteSpace(input[start])) start++;
    var end = start;
    while (end < input.Length && !char.IsWhiteSpace(input[end])) end++;
    var parts = input.Substring(start, end - start).Split(',');
    if (parts.Length != 3) return 0;
    var v = new double[3];
    for (var i = 0; i < 3; i++)
      if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return 0;
    point = new Point3d(v[0], v[1], v[2]);
    return end;
  }

  /// <summary>The host's test hooks: the system colours callback answers with a few named colours.</summary>
  public static void RHC_RegisterTestCommandHooks()
  {
    Rhino.Runtime.HostUtils.RegisterNamedCallback("CRhDefaultColors::GetSystemColorsHook", (s, e) =>
    {
      var colors = new[] { SystemColors.Window, SystemColors.WindowText, SystemColors.Control, SystemColors.ControlText, SystemColors.Highlight, SystemColors.HighlightText };
      e.Set("colors", colors.Select(c => c.Name).ToArray());
      foreach (var c in colors) e.Set(c.Name, c);
    });
  }
}

namespace Rhino.ApplicationSettings
{
  public partial class SmartTrackSettingsState
  {
    public bool UseSmartTrack { get; set; }
  }

  public static partial class SmartTrackSettings
  {
    static bool g_use;
    public static bool UseSmartTrack { get => g_use; set => g_use = value; }
    public static Color GuideColor { get; set; } = Color.Red;
    public static SmartTrackSettingsState GetCurrentState() => new SmartTrackSettingsState { UseSmartTrack = g_use };
    public static void UpdateFromState(SmartTrackSettingsState state) => g_use = state.UseSmartTrack;
  }
}

namespace Rhino.Display
{
  public partial class DisplayPipeline
  {
    public enum InferenceLineType { Dash = 0, Infinite = 1 }
    public void DrawInferenceLine(Point3d from, Point3d to, Color color, InferenceLineType lineType) { }
  }
}

namespace Rhino.Input.Custom
{
  /// <summary>Gets a line from two typed points.</summary>
  public partial class GetLine : IDisposable
  {
    public string FirstPointPrompt { get; set; } = "Start of line";
    public string SecondPointPrompt { get; set; } = "End of line";
    public Result Get(out Line line)
    {
      line = Line.Unset;
      using var gp = new GetPoint();
      gp.SetCommandPrompt(FirstPointPrompt);
      if (gp.Get() != GetResult.Point) return gp.CommandResult() == Result.Success ? Result.Cancel : gp.CommandResult();
      var from = gp.Point();
      using var gp2 = new GetPoint();
      gp2.SetCommandPrompt(SecondPointPrompt);
      gp2.DrawLineFromPoint(from, true);
      if (gp2.Get() != GetResult.Point) return gp2.CommandResult() == Result.Success ? Result.Cancel : gp2.CommandResult();
      line = new Line(from, gp2.Point());
      return Result.Success;
    }
    public void Dispose() { }
  }
}

namespace Rhino.UI.ViewModels
{
  public enum RtfFontApplyModes { None = 0, Face = 1, Style = 2, FaceAndStyle = 3 }

  public partial class AnnotationViewModel
  {
    public static RtfFontApplyModes RtfFontApplyMode { get; set; }
  }
}

namespace Rhino.UI.Internal.TabPanels
{
  /// <summary>The host's tab panel browser: lists the registered panels.</summary>
  public static partial class TabPanelBrowser
  {
    public static void Browse(object parent)
    {
      foreach (var kv in Panels.Registered)
        RhinoApp.WriteLine($"Panel {kv.Value.Caption} {kv.Key}");
    }
  }

  /// <summary>The host's dock bar browser: lists the open panels.</summary>
  public static partial class TabPanelDockBarsBrowser
  {
    public static void Browse(object parent)
    {
      foreach (var id in Panels.GetOpenPanelIds())
        RhinoApp.WriteLine($"Open panel {id}");
    }
  }
}

namespace Rhino.Display
{
  /// <summary>How a line is drawn: colour, width, pattern, caps and joins.</summary>
  public partial class DisplayPen
  {
    public Rhino.DocObjects.LineCapStyle CapStyle { get; set; } = Rhino.DocObjects.LineCapStyle.Round;
    public Rhino.DocObjects.LineJoinStyle JoinStyle { get; set; } = Rhino.DocObjects.LineJoinStyle.Round;
    public float[] Pattern { get; private set; }
    public void SetPattern(IEnumerable<float> dashesAndGaps) => Pattern = dashesAndGaps?.ToArray();
  }

  public partial class DisplayPipeline
  {
    public void DrawLine(Line line, DisplayPen pen) { }
    public void ClearFrameBuffer(Color color) { }
  }
}

namespace Rhino.Runtime
{
  public static partial class Interop
  {
    /// <summary>The host's native object behind a managed one: here a handle to the managed object.</summary>
    public static IntPtr NativeNonConstPointer(object obj) => obj == null ? IntPtr.Zero : System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(obj));
  }
}

namespace Rhino.Runtime.InteropWrappers
{
  public partial class SimpleArrayGuid
  {
    public Guid this[int index] => m_items[index];
  }

  /// <summary>A string that the native core fills: the pointer is a handle to it.</summary>
  public partial class StringHolder : IDisposable
  {
    System.Runtime.InteropServices.GCHandle m_handle;
    public StringHolder() { m_handle = System.Runtime.InteropServices.GCHandle.Alloc(this); }
    internal string Text;
    public IntPtr NonConstPointer() => System.Runtime.InteropServices.GCHandle.ToIntPtr(m_handle);
    public IntPtr ConstPointer() => NonConstPointer();
    internal static StringHolder FromPointer(IntPtr ptr) => ptr == IntPtr.Zero ? null : System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr).Target as StringHolder;
    public override string ToString() => Text ?? string.Empty;
    public void Dispose() { if (m_handle.IsAllocated) m_handle.Free(); }
  }

  /// <summary>An array of pointers that the native core fills: the pointer is a handle to it.</summary>
  public partial class SimpleArrayIntPtr : IDisposable
  {
    readonly List<IntPtr> m_items = new List<IntPtr>();
    System.Runtime.InteropServices.GCHandle m_handle;
    public SimpleArrayIntPtr() { m_handle = System.Runtime.InteropServices.GCHandle.Alloc(this); }
    public IntPtr NonConstPointer() => System.Runtime.InteropServices.GCHandle.ToIntPtr(m_handle);
    public IntPtr[] ToArray() => m_items.ToArray();
    public void Dispose() { if (m_handle.IsAllocated) m_handle.Free(); }
  }
}

public static partial class UnsafeNativeMethods
{
  // The render window's side pane for a test back end: the stand-in has no native panes, so the
  // back end has no tabs and no extra panes.
  public static Guid RdkRenderWindowSidePaneUI_CreateTestRenderingBackEnd(uint docSerial, Guid id) => id;
  public static void RdkRenderWindowSidePaneUI_GetMainSidePaneTabIds(Guid key, IntPtr parent, IntPtr ids) { }
  public static void RdkRenderWindowSidePaneUI_GetMainSidePaneTabCaption(Guid key, Guid id, IntPtr caption) { }
  public static IntPtr RdkRenderWindowSidePaneUI_GetMainSidePanePageHandle(Guid key, Guid id, IntPtr parent) => IntPtr.Zero;
  public static void RdkRenderWindowSidePaneUI_GetExtraSidePaneHandles(Guid key, IntPtr handles) { }
  public static int RdkRenderWindowSidePaneUI_GetExtraSidePanePosition(Guid key, IntPtr handle) => 0;
  public static void CRhinoDisplayPipeline_Flush(IntPtr pipeline) { }
}

// Stand-in for the host application's SDK: a view control that holds its own viewport, and the
// host's layout helpers for dialogs, display modes, windows kept per document, image ids.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.Display;

namespace Rhino.Display
{
  public partial class DisplayModeDescription
  {
    /// <summary>
    /// The mode ids are new random Guids on each run in this stub, unlike Rhino, whose built-in
    /// display modes keep fixed ids.
    /// </summary>
    static readonly DisplayModeDescription[] g_modes = new[] { "Wireframe", "Shaded", "Rendered", "Ghosted", "X-Ray", "Technical", "Artistic", "Pen", "Arctic" }
      .Select(n => new DisplayModeDescription { EnglishName = n, Id = Guid.NewGuid() }).ToArray();
    public Guid Id { get; private set; }
    public string EnglishName { get; private set; }
    public string LocalName => EnglishName;
    public static DisplayModeDescription[] GetDisplayModes() => g_modes.ToArray();
    public static DisplayModeDescription FindByName(string englishName) => g_modes.FirstOrDefault(m => string.Equals(m.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));
    public static DisplayModeDescription GetDisplayMode(Guid id) => g_modes.FirstOrDefault(m => m.Id == id);
  }

  public partial class RhinoViewport
  {
    DisplayModeDescription m_display_mode;
    public DisplayModeDescription DisplayMode { get => m_display_mode ??= DisplayModeDescription.FindByName(IsParallelProjection ? "Wireframe" : "Shaded"); set => m_display_mode = value ?? m_display_mode; }
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class RuntimeDocumentDataTable
  {
    public object this[object key] { get => m_values.TryGetValue(key, out var v) ? v : null; set => m_values[key] = value; }
  }
}

namespace Rhino.UI
{
  public static partial class EtoExtensions
  {
    static readonly Dictionary<Window, RhinoDoc> g_windows = new Dictionary<Window, RhinoDoc>();
    /// <summary>
    /// An empty body in this stub: the window gets none of the host's styling, which Rhino applies.
    /// </summary>
    public static void UseRhinoStyle(this Window window) { }
    /// <summary>Shows a modeless form for a document: the form is kept with the document until it closes.</summary>
    public static void Show(this Form form, RhinoDoc doc)
    {
      g_windows[form] = doc;
      form.Closed += (s, e) => g_windows.Remove(form);
      form.Owner = RhinoEtoApp.MainWindowForDocument(doc);
      form.Show();
    }
    public static IEnumerable<T> WindowsFromDocument<T>(this RhinoDoc doc) where T : Window => g_windows.Where(kv => kv.Value == doc).Select(kv => kv.Key).OfType<T>().ToArray();
    public static RhinoDoc GetRhinoDoc(this Window window) => window != null && g_windows.TryGetValue(window, out var doc) ? doc : null;
    /// <summary>
    /// This stub returns a blank bitmap of the same size and copies no pixels, unlike Rhino's
    /// conversion, which carries the image over.
    /// </summary>
    public static Eto.Drawing.Bitmap ToEto(this System.Drawing.Bitmap bitmap) => new Eto.Drawing.Bitmap(bitmap.Width, bitmap.Height, Eto.Drawing.PixelFormat.Format32bppRgba);
  }
}

namespace Rhino.Resources
{
  public static partial class ResourceIds
  {
    public const string CheckmarkPng = "Checkmark.png";
    public const string PluginRenderPng = "PluginRender.png";
    public const string PluginImportPng = "PluginImport.png";
    public const string PluginExportPng = "PluginExport.png";
    public const string PluginDigitizePng = "PluginDigitize.png";
    public const string PluginUtilityPng = "PluginUtility.png";
  }

}

namespace Rhino.UI.Controls
{
  /// <summary>A control showing a viewport of a document: it keeps its own view, nothing is drawn.</summary>
  public partial class ViewControl : Eto.Forms.Drawable
  {
    public ViewControl(RhinoDoc doc) { View = new RhinoView(doc, "ViewControl", false); }
    public RhinoView View { get; }
    public RhinoViewport Viewport => View?.MainViewport;
    public void Refresh() => Invalidate();
  }

  public static partial class RhinoLayout
  {
    public enum PaddingType { None, Standard, Dialog, Edges, Form, Large, Panel, Table }
    public enum SpacingType { None, Standard, Compact, Form, Tight }
    internal static int Pixels(PaddingType p) => p == PaddingType.None ? 0 : p == PaddingType.Large ? 16 : 8;
    internal static int Pixels(SpacingType s) => s == SpacingType.None ? 0 : s == SpacingType.Tight ? 2 : 6;
    /// <summary>A row of a label and its control, the control taking the spare width when asked.</summary>
    public static TableRow LabelRow(string label, Control control, bool scaleWidth) => new TableRow(new Label { Text = label }, new TableCell(control, scaleWidth));
  }

  public partial class RhinoTableLayout : TableLayout
  {
    public RhinoTableLayout(RhinoLayout.PaddingType padding, RhinoLayout.SpacingType spacing)
    {
      Padding = RhinoLayout.Pixels(padding);
      Spacing = new Eto.Drawing.Size(RhinoLayout.Pixels(spacing), RhinoLayout.Pixels(spacing));
    }
  }
}

namespace Rhino.UI.Gumball
{
  public partial struct GumballFrame { }
}

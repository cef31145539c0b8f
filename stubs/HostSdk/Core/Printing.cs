// Stand-in for the host application's SDK: view capture, print settings and the print dialog, the
// PDF writer, print widths, and the native calls behind them. Captures are blank images of the
// asked size in the view's background (the stand-in draws nothing); PDF pages are blank pages of
// the captured media size.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI;
using Rhino.UI.Forms.ViewModels;

public static partial class UnsafeNativeMethods
{
  public enum PlotWidtConstruction { Empty = 0, Width = 1, WidthAndType = 2 }

  /// <summary>The host's print widths: type, width in millimetres, text.</summary>
  internal static readonly List<Tuple<RhinoPlotWidthType, double, string>> PlotWidths = new[] { 0.13, 0.18, 0.25, 0.35, 0.5, 0.7, 1.0, 1.4, 2.0 }
    .Select(w => Tuple.Create(RhinoPlotWidthType.Width, w, WidthText(RhinoPlotWidthType.Width, w)))
    .Concat(new[] { RhinoPlotWidthType.Default, RhinoPlotWidthType.Hairline, RhinoPlotWidthType.NoPrint }.Select(t => Tuple.Create(t, WidthOf(t), WidthText(t, 0))))
    .ToList();

  static double WidthOf(RhinoPlotWidthType t) => t == RhinoPlotWidthType.NoPrint ? -1 : t == RhinoPlotWidthType.Hairline ? 0.0001 : 0;
  static string WidthText(RhinoPlotWidthType t, double w)
  {
    switch (t)
    {
      case RhinoPlotWidthType.Width: return w.ToString("0.###", CultureInfo.InvariantCulture);
      case RhinoPlotWidthType.NoPrint: return "No Print";
      case RhinoPlotWidthType.ByLayer: return "By Layer";
      case RhinoPlotWidthType.ByParent: return "By Parent";
      default: return t.ToString();
    }
  }

  public static RhinoPlotWidthType CRhinoPlotWidth_TypeFromWidth(double width) =>
    width < 0 ? RhinoPlotWidthType.NoPrint : width == 0 ? RhinoPlotWidthType.Default : width < 0.001 ? RhinoPlotWidthType.Hairline : RhinoPlotWidthType.Width;

  public static void CRhinoPlotWidth_Construct(PlotWidtConstruction arg, ref RhinoPlotWidthType type, ref double width, IntPtr text)
  {
    if (arg == PlotWidtConstruction.Empty) { type = RhinoPlotWidthType.ByLayer; width = 0; }
    if (arg == PlotWidtConstruction.Width) type = CRhinoPlotWidth_TypeFromWidth(width);
    StringHolder.Set(text, WidthText(type, width));
  }

  public static bool CRhinoPlotWidth_FromString(string value, ref RhinoPlotWidthType type, ref double width, IntPtr text)
  {
    var s = (value ?? "").Trim();
    var named = PlotWidths.Concat(new[] { RhinoPlotWidthType.ByLayer, RhinoPlotWidthType.ByParent, RhinoPlotWidthType.Varies }.Select(t => Tuple.Create(t, 0.0, WidthText(t, 0))))
      .FirstOrDefault(w => w.Item1 != RhinoPlotWidthType.Width && string.Equals(w.Item3.Replace(" ", ""), s.Replace(" ", ""), StringComparison.OrdinalIgnoreCase));
    if (named != null) { type = named.Item1; width = named.Item2; }
    else if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var w) && w > 0) { width = w; type = CRhinoPlotWidth_TypeFromWidth(w); }
    else return false;
    StringHolder.Set(text, WidthText(type, width));
    return true;
  }

  public static RhinoGetPlotWidthArgs CRhinoPlotWidth_AllButBy() => RhinoGetPlotWidthArgs.AllButBy;

  public static bool CRhinoPlotWidth_GetTypeString(RhinoPlotWidthType type, IntPtr text)
  {
    if (type == RhinoPlotWidthType.Width) return false;
    StringHolder.Set(text, WidthText(type, 0));
    return true;
  }

  public static int CRhinoPlotWidth_GetDefaultWidthsEx(RhinoGetPlotWidthArgs args, bool quietly, IntPtr types, IntPtr values, IntPtr texts)
  {
    var list = new List<Tuple<RhinoPlotWidthType, double, string>>();
    if ((args & RhinoGetPlotWidthArgs.ByLayer) != 0) list.Add(Tuple.Create(RhinoPlotWidthType.ByLayer, 0.0, WidthText(RhinoPlotWidthType.ByLayer, 0)));
    if ((args & RhinoGetPlotWidthArgs.ByParent) != 0) list.Add(Tuple.Create(RhinoPlotWidthType.ByParent, 0.0, WidthText(RhinoPlotWidthType.ByParent, 0)));
    list.AddRange(PlotWidths.Where(w => w.Item1 == RhinoPlotWidthType.Width
      || (w.Item1 == RhinoPlotWidthType.Default && (args & RhinoGetPlotWidthArgs.Default) != 0)
      || (w.Item1 == RhinoPlotWidthType.Hairline && (args & RhinoGetPlotWidthArgs.Hairline) != 0)
      || (w.Item1 == RhinoPlotWidthType.NoPrint && (args & RhinoGetPlotWidthArgs.NoPrint) != 0)));
    Fill(list, types, values, texts);
    return list.Count;
  }

  /// <summary>Reads a print width file: one width (a number or a name) a line.</summary>
  public static bool CRhinoPlotWidth_ReadPlotWidthFile(string fileName, bool quietly, IntPtr types, IntPtr values, IntPtr texts)
  {
    if (!File.Exists(fileName))
    {
      if (!quietly) RhinoApp.WriteLine($"Unable to read {fileName}");
      return false;
    }
    var list = new List<Tuple<RhinoPlotWidthType, double, string>>();
    var ok = true;
    foreach (var line in File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0))
    {
      RhinoPlotWidthType t = RhinoPlotWidthType.Width;
      double w = 0;
      if (CRhinoPlotWidth_FromString(line, ref t, ref w, IntPtr.Zero)) list.Add(Tuple.Create(t, w, WidthText(t, w)));
      else ok = false;
    }
    Fill(list, types, values, texts);
    return ok;
  }

  static void Fill(List<Tuple<RhinoPlotWidthType, double, string>> list, IntPtr types, IntPtr values, IntPtr texts)
  {
    HandleList<int>.From(types)?.Items.AddRange(list.Select(w => (int)w.Item1));
    foreach (var w in list) SimpleArrayBase<double>.Find<SimpleArrayDouble>(values)?.Add(w.Item2);
    ClassArrayString.FromPointer(texts)?.Items.AddRange(list.Select(w => w.Item3));
  }

  /// <summary>A print info array: a handle to a list of capture settings.</summary>
  public static IntPtr CRhinoPrintInfoArray_New() => GCHandle.ToIntPtr(GCHandle.Alloc(new List<ViewCaptureSettings>()));
  public static void CRhinoPrintInfoArray_AddItem(IntPtr array, IntPtr settings)
  {
    if (GCHandle.FromIntPtr(array).Target is List<ViewCaptureSettings> list && GCHandle.FromIntPtr(settings).Target is ViewCaptureSettings vcs)
      list.Add(vcs);
  }
  public static void CRhinoPrintInfoArray_Delete(IntPtr array) => GCHandle.FromIntPtr(array).Free();

  /// <summary>No image printing plug-in is installed beside the stand-in host.</summary>
  public static bool RHC_SendPrintToImage(IntPtr printInfoArray)
  {
    var count = (GCHandle.FromIntPtr(printInfoArray).Target as List<ViewCaptureSettings>)?.Count ?? 0;
    RhinoApp.WriteLine($"No image printing plug-in is installed; {count} page(s) not printed.");
    return false;
  }

  /// <summary>Tiled captures are never autosaved by the stand-in.</summary>
  public static void RHC_RegisterAutosaveForTiledCapture(bool register) { }
}

namespace Rhino.UI
{
  public enum RhinoPlotWidthType { Width = 0, Default = 1, Hairline = 2, NoPrint = 3, ByLayer = 4, ByParent = 5, Varies = 6 }

  [Flags]
  public enum RhinoGetPlotWidthArgs { None = 0, ByLayer = 1, ByParent = 2, Default = 4, Hairline = 8, NoPrint = 16, AllButBy = Default | Hairline | NoPrint, All = AllButBy | ByLayer | ByParent }
}

namespace Rhino.Runtime.InteropWrappers
{
  public partial class StringHolder
  {
    internal static void Set(IntPtr ptr, string s) { if (FromPointer(ptr) is StringHolder h) h.Text = s; }
  }

}

namespace Rhino.Display
{
  /// <summary>What to capture for printing: the view, the media size in dots and the resolution.</summary>
  public partial class ViewCaptureSettings
  {
    GCHandle m_handle;
    public ViewCaptureSettings(RhinoView sourceView, System.Drawing.Size mediaSize, double dpi) { View = sourceView; MediaSize = mediaSize; Resolution = dpi; }
    public RhinoView View { get; }
    public System.Drawing.Size MediaSize { get; set; }
    public double Resolution { get; set; }
    public IntPtr ConstPointer()
    {
      if (!m_handle.IsAllocated) m_handle = GCHandle.Alloc(this);
      return GCHandle.ToIntPtr(m_handle);
    }
  }

  /// <summary>Captures a view to an image of the asked size.</summary>
  public partial class ViewCapture
  {
    public int Width { get; set; }
    public int Height { get; set; }
    public bool ScaleScreenItems { get; set; }
    public bool DrawAxes { get; set; }
    public bool DrawGrid { get; set; }
    public bool DrawGridAxes { get; set; }
    public bool TransparentBackground { get; set; }
    public int RealtimeRenderPasses { get; set; }
    public bool Preview { get; set; }

    /// <summary>The stand-in draws nothing: the image is the view's background, or transparent.</summary>
    public System.Drawing.Bitmap CaptureToBitmap(RhinoView sourceView)
    {
      // Only Width, Height and TransparentBackground shape the result here; the grid, axes,
      // screen-item scaling, realtime render passes and preview settings have no effect, unlike
      // Rhino, whose capture draws the view's geometry, grid and axes into the bitmap as these
      // settings ask.
      if (sourceView == null || Width < 1 || Height < 1) return null;
      var bmp = new System.Drawing.Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
      using (var g = System.Drawing.Graphics.FromImage(bmp))
        g.Clear(TransparentBackground ? System.Drawing.Color.Transparent : System.Drawing.Color.White);
      return bmp;
    }

    /// <summary>No printers are installed on these machines.</summary>
    public static bool SendToPrinter(string printerName, ViewCaptureSettings[] settings, int copies)
    {
      // Every call writes this line and fails, whatever printer name, pages or copy count is
      // given, unlike Rhino, which sends the pages to the named system printer.
      RhinoApp.WriteLine($"No printer named \"{printerName}\"; {settings?.Length ?? 0} page(s) not printed.");
      return false;
    }
  }
}

namespace Rhino.FileIO
{
  /// <summary>Writes a PDF file: one blank page of the captured media size for each added page.</summary>
  public partial class FilePdf
  {
    readonly List<ViewCaptureSettings> m_pages = new List<ViewCaptureSettings>();
    public static FilePdf Create() => new FilePdf();
    public int AddPage(ViewCaptureSettings settings)
    {
      if (settings == null) return -1;
      m_pages.Add(settings);
      return m_pages.Count - 1;
    }

    /// <summary>
    /// Each page gets a media box in points, the media size in dots divided by the resolution and
    /// times 72 (2550 by 3300 dots at 300 dpi gives 612 by 792), and no content stream, unlike
    /// Rhino, which draws each captured view onto its page.
    /// </summary>
    public void Write(string filename)
    {
      var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null };
      var kids = new List<string>();
      foreach (var p in m_pages)
      {
        var dpi = p.Resolution > 0 ? p.Resolution : 72;
        var w = (p.MediaSize.Width / dpi * 72).ToString("0.##", CultureInfo.InvariantCulture);
        var h = (p.MediaSize.Height / dpi * 72).ToString("0.##", CultureInfo.InvariantCulture);
        objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {w} {h}] >>");
        kids.Add($"{objects.Count} 0 R");
      }
      objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";
      var sb = new StringBuilder("%PDF-1.4\n");
      var offsets = new List<int>();
      for (var i = 0; i < objects.Count; i++)
      {
        offsets.Add(sb.Length);
        sb.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
      }
      var xref = sb.Length;
      sb.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
      foreach (var o in offsets) sb.Append($"{o:D10} 00000 n \n");
      sb.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
      File.WriteAllText(filename, sb.ToString(), Encoding.ASCII);
    }
  }
}

namespace Rhino.UI.Forms.ViewModels
{
  public partial class PrintFileOptions
  {
    public ViewCaptureSettings Vcs { get; set; }
    public string PageName { get; set; }
    public int PageNumber { get; set; }
    public bool IncludeFilePrefix { get; set; }
    public string PrefixString { get; set; }
    public bool UsePageName { get; set; }
    public bool UsePageNumber { get; set; }
  }

  public partial class PrinterItem
  {
    public string Name { get; set; }
    public bool OpenAfterSave { get; set; }
  }

  public partial class PageViewItem
  {
    public string PageName { get; set; }
    public int PageNumber { get; set; }
    internal RhinoPageView View;
  }

  /// <summary>
  /// The print dialog's choices for a document: output (0 the PDF writer, 1 image printing, then
  /// the system printers), the layouts to print, and how PDF files are named. Kept in settings.
  /// </summary>
  public partial class PrintDialogViewModel : ViewModel
  {
    public PrintDialogViewModel(uint documentSerialNumber, PersistentSettings settings)
    {
      DocumentSerialNumber = documentSerialNumber;
      var doc = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber);
      var pages = doc?.Views.GetPageViews() ?? new RhinoPageView[0];
      PageViewItems = pages.Select((p, i) => new PageViewItem { PageName = p.PageName, PageNumber = i + 1, View = p }).ToList();
      Printers = new[] { "PDF", "Image" }.Concat(global::Rhino.Runtime.HostUtils.GetPrinterNames()).Select(n => new PrinterItem { Name = n }).ToList();
      PrinterSelectedIndex = settings?.GetInteger("PrinterSelectedIndex", 0) ?? 0;
      Copies = settings?.GetInteger("Copies", 1) ?? 1;
      Dpi = settings?.GetDouble("Dpi", 300) ?? 300;
      MultiFileExportEnabled = settings?.GetBool("MultiFileExportEnabled", false) ?? false;
      SelectedPrinter.OpenAfterSave = settings?.GetBool("OpenAfterSave", false) ?? false;
      SelectedLayouts = Enumerable.Range(0, PageViewItems.Count).ToList();
    }

    public uint DocumentSerialNumber { get; }
    public List<PrinterItem> Printers { get; }
    public int PrinterSelectedIndex { get; set; }
    public PrinterItem SelectedPrinter => Printers[Math.Max(0, Math.Min(Printers.Count - 1, PrinterSelectedIndex))];
    public int Copies { get; set; }
    public double Dpi { get; set; }
    public bool MultiFileExportEnabled { get; set; }
    public List<PageViewItem> PageViewItems { get; }
    public List<int> SelectedLayouts { get; set; }
    public bool MultipleLayouts => SelectedLayouts.Count > 1;

    public void SaveSettings(PersistentSettings settings)
    {
      settings.SetInteger("PrinterSelectedIndex", PrinterSelectedIndex);
      settings.SetInteger("Copies", Copies);
      settings.SetDouble("Dpi", Dpi);
      settings.SetBool("MultiFileExportEnabled", MultiFileExportEnabled);
      settings.SetBool("OpenAfterSave", SelectedPrinter.OpenAfterSave);
    }

    public bool UseSingleLayoutNameForPrint(out string layoutName)
    {
      layoutName = SelectedLayouts.Count == 1 ? PageViewItems[SelectedLayouts[0]].PageName : null;
      return layoutName != null;
    }

    /// <summary>A page view prints at its page size in millimetres; a model view on a Letter sheet.</summary>
    ViewCaptureSettings Capture(RhinoView view)
    {
      var page = view as RhinoPageView;
      var w = page != null && page.PageWidth > 0 ? page.PageWidth / 25.4 : 8.5;
      var h = page != null && page.PageHeight > 0 ? page.PageHeight / 25.4 : 11;
      return new ViewCaptureSettings(view, new System.Drawing.Size((int)(w * Dpi), (int)(h * Dpi)), Dpi);
    }

    public ViewCaptureSettings BuildViewCaptureSettings()
    {
      var view = SelectedLayouts.Count > 0 ? PageViewItems[SelectedLayouts[0]].View : RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber)?.Views.ActiveView;
      return view == null ? null : Capture(view);
    }

    public IEnumerable<PrintFileOptions> GetPrintFileOptions() => SelectedLayouts.Select(i => PageViewItems[i]).Select(p => new PrintFileOptions
    {
      Vcs = Capture(p.View), PageName = p.PageName, PageNumber = p.PageNumber, UsePageName = true, UsePageNumber = true
    });
  }

  /// <summary>The print dialog's choices, kept while it is open and after it is accepted.</summary>
  public static partial class PrintInterfaceTable
  {
    public static PrintDialogViewModel ViewModel { get; set; }
  }
}

namespace Rhino.UI.Forms
{
  /// <summary>The host's print dialog: its choices come from the settings and it is accepted at once.</summary>
  public partial class PrintDialogUi : Eto.Forms.Dialog<Result>
  {
    public PrintDialogUi(uint documentSerialNumber, PersistentSettings settings)
    {
      var vm = new PrintDialogViewModel(documentSerialNumber, settings);
      DataContext = vm;
      Title = "Print";
      var printers = new Eto.Forms.DropDown { DataStore = vm.Printers.Select(p => p.Name).ToList() };
      printers.SelectedIndexBinding.BindDataContext((PrintDialogViewModel m) => m.PrinterSelectedIndex);
      var layouts = new Eto.Forms.ListBox { DataStore = vm.PageViewItems.Select(p => p.PageName).ToList() };
      Content = new Eto.Forms.TableLayout { Rows = { printers, layouts } };
      Result = Result.Success;
    }

    public static Result ShowPrintDialog(string title, uint documentSerialNumber, PersistentSettings settings, bool modeless, bool pdfOnly)
    {
      if (RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber) == null) return Result.Failure;
      var dlg = new PrintDialogUi(documentSerialNumber, settings) { Title = title };
      var rc = dlg.ShowModal(RhinoEtoApp.MainWindow);
      if (rc == Result.Success)
        PrintInterfaceTable.ViewModel = (PrintDialogViewModel)dlg.DataContext;
      return rc;
    }

    /// <summary>Exports a PDF as the host's print command does: through the plug-in's print callback.</summary>
    public static void EtoExportPdf(uint documentSerialNumber, PersistentSettings settings)
    {
      var args = new global::Rhino.Runtime.NamedParametersEventArgs();
      args.Set("doc", documentSerialNumber);
      if (!global::Rhino.Runtime.HostUtils.ExecuteNamedCallback("ShowPrintDialog", args))
        RhinoApp.WriteLine("No print dialog is registered.");
    }

    /// <summary>The file name is typed at the command line; Enter or Escape cancels.</summary>
    public static Eto.Forms.DialogResult ShowSavePdfFileDialog(string defaultName, uint documentSerialNumber, out string filename)
    {
      filename = null;
      var gs = new global::Rhino.Input.Custom.GetString();
      gs.SetCommandPrompt($"PDF file name ( {defaultName}.pdf )");
      gs.AcceptNothing(true);
      if (gs.Get() != global::Rhino.Input.GetResult.String || string.IsNullOrWhiteSpace(gs.StringResult()))
        return Eto.Forms.DialogResult.Cancel;
      filename = gs.StringResult().Trim().Trim('"');
      return Eto.Forms.DialogResult.Ok;
    }

    public static bool IsPdfInUse(string filename)
    {
      if (!File.Exists(filename)) return false;
      try { using (File.Open(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) return false; }
      catch (IOException) { return true; }
    }
  }
}

namespace Rhino.Display
{
  public enum SizeUnit { Pixels = 0, Inches = 1, Millimeters = 2, Centimeters = 3 }
  public enum Resolutions { Viewport = 0, Default = Viewport, Custom = 1, R640X480, R800X600, R1024X768, R1280X960, R1600X1200, R2048X1536, R2560X1920, R3200X2400, R852X480, R1280X720, R1366X768, R1920X1080 }

  public partial class DisplayPipelineAttributes
  {
    public enum FrameBufferFillMode { DefaultColor = 1, SolidColor = 2, Gradient2Color = 3, Gradient4Color = 4, Bitmap = 5, Renderer = 6, Transparent = 7 }
    public FrameBufferFillMode FillMode { get; set; } = FrameBufferFillMode.DefaultColor;
    /// <summary>Set for modes drawn by a realtime renderer; the stand-in's modes have none.</summary>
    public Guid RealtimeDisplayId { get; set; }
  }
}

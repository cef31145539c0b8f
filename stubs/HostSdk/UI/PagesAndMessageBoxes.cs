// Stand-in for the host application's SDK: view models, document-properties pages with Eto
// panels, command dialogs, standard layout sizes, the unit-parsing numeric box and message boxes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Eto.Forms;
using Rhino.Commands;

namespace Rhino.UI
{
  public enum ShowMessageDefaultButton { Button1 = 0, Button2 = 0x100, Button3 = 0x200 }
  [Flags] public enum ShowMessageOptions { None = 0, SetForeground = 0x10000, TopMost = 0x40000 }
  public enum ShowMessageMode { ApplicationModal = 0, SystemModal = 0x1000, TaskModal = 0x2000 }

  public static partial class Dialogs
  {
    /// <summary>Prints the message; the answer is the default button's.</summary>
    public static ShowMessageResult ShowMessage(object parent, string message, string title, ShowMessageButton buttons, ShowMessageIcon icon, ShowMessageDefaultButton defaultButton, ShowMessageOptions options, ShowMessageMode mode)
    {
      var result = ShowMessage(message, title, buttons, icon);
      if (defaultButton == ShowMessageDefaultButton.Button2)
        result = buttons == ShowMessageButton.YesNo || buttons == ShowMessageButton.YesNoCancel ? ShowMessageResult.No : buttons == ShowMessageButton.OKCancel || buttons == ShowMessageButton.RetryCancel ? ShowMessageResult.Cancel : result;
      return result;
    }
  }

  public static partial class StandardLayout
  {
    public static Eto.Drawing.Size Spacing => new Eto.Drawing.Size(5, 5);
    public static Eto.Drawing.Padding Padding => new Eto.Drawing.Padding(8);
  }

  public static partial class EtoExtensions
  {
    /// <summary>Makes the control in the host's theme (here, a plain one) and lets the caller set it up.</summary>
    public static T CreateThemedControl<T>(this Control parent, Action<T> initialize) where T : new()
    {
      var control = new T();
      initialize?.Invoke(control);
      return control;
    }
  }

  /// <summary>A document-properties or options page whose control is an Eto panel made on first use.</summary>
  public abstract partial class BaseOptionsDialogPage : OptionsDialogPage
  {
    string m_title;
    object m_data_context;
    Panel m_panel;
    protected BaseOptionsDialogPage(string englishPageTitle) : base(englishPageTitle) { m_title = englishPageTitle; }
    public override string EnglishPageTitle => m_title;
    public void SetEnglishPageTitle(string title) => m_title = title;
    public object DataContext
    {
      get => m_data_context;
      set { m_data_context = value; if (m_panel != null) m_panel.DataContext = value; }
    }
    protected abstract Panel NewEtoPanel();
    public Panel EtoPanel => m_panel ??= CreatePanel();
    Panel CreatePanel()
    {
      var panel = NewEtoPanel();
      if (panel != null && m_data_context != null) panel.DataContext = m_data_context;
      return panel;
    }
    public override object PageControl => EtoPanel;
    public new bool NavigationTextIsBold { get; set; }
    public StackedDialogPage ParentPage { get; private set; }
    public void AddChildPage(BaseOptionsDialogPage page) { page.ParentPage = this; Children.Add(page); }
    public void RemovePage() { (ParentPage as BaseOptionsDialogPage)?.Children.Remove(this); ParentPage = null; }
    /// <summary>The scripted form of the page: its data context's own RunScript(RhinoDoc, RunMode), if it has one.</summary>
    public override Result RunScript(RhinoDoc doc, RunMode mode)
    {
      var run = m_data_context?.GetType().GetMethod("RunScript", new[] { typeof(RhinoDoc), typeof(RunMode) });
      return run == null ? Result.Nothing : (Result)run.Invoke(m_data_context, new object[] { doc, mode });
    }
  }

  /// <summary>Pages handed to native code: the pointer is a handle to the page.</summary>
  public static partial class RhinoPageInterop
  {
    public static IntPtr PointerFromPage(StackedDialogPage page) => GCHandle.ToIntPtr(GCHandle.Alloc(page));
    public static StackedDialogPage StackedDialogPageFromUnmanagedPointer(IntPtr pointer) => pointer == IntPtr.Zero ? null : GCHandle.FromIntPtr(pointer).Target as StackedDialogPage;
  }
}

namespace Rhino.UI.Runtime
{
  public partial class PlatformServiceProvider
  {
    public static PlatformServiceProvider Service { get; } = new PlatformServiceProvider();
    /// <summary>Every native window handle here stands for the host's main window.</summary>
    public Window GetEtoWindow(IntPtr windowHandle) => RhinoEtoApp.MainWindow;
  }
}

namespace Rhino.UI.Forms
{
  public partial class CommandDialog
  {
    public event EventHandler HelpButtonClick;
  }
}

namespace Rhino.UI.Controls
{
  public partial class PanelWithBorder : Panel
  {
    public int BorderThickness { get; set; }
  }
}

namespace Rhino.UI.Forms
{
  /// <summary>A dialog with OK and Cancel buttons under its content; nothing waits for a user here,
  /// so when shown it is closed at once through its default button.</summary>
  public partial class BaseDialog : Dialog<bool>
  {
    readonly Panel m_content = new Panel();
    public BaseDialog()
    {
      DefaultButton = new Button { Text = "OK" };
      DefaultButton.Click += (s, e) => Close(true);
      AbortButton = new Button { Text = "Cancel" };
      AbortButton.Click += (s, e) => Close(false);
      base.Content = new TableLayout { Rows = { new TableRow(new TableCell(m_content, true)) { ScaleHeight = true }, new TableRow(null, DefaultButton, AbortButton) } };
    }
    public new Control Content { get => m_content.Content; set => m_content.Content = value; }
    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      DefaultButton?.PerformClick();
    }
  }
}

namespace Rhino.UI.Controls
{
  public enum NumericUpDownWithUnitParsingUpdateMode { OnLostFocusOrEnter = 0, Immediate = 1 }
  public class NumericUpDownWithUnitParsingEventArgs : EventArgs { }

  public partial class NumericUpDownWithUnitParsing
  {
    public NumericUpDownWithUnitParsingUpdateMode ValueUpdateMode { get; set; }
    public string AlternateText { get; set; }
    public string Prefix { get; set; }
    public bool IsAlternateTextVisible { get; set; }
    public bool HideAlternateTextWhenValueChanges { get; set; }
    public bool WantReturn { get; set; }
    public event EventHandler<NumericUpDownWithUnitParsingEventArgs> SteppingStarted;
    public event EventHandler<NumericUpDownWithUnitParsingEventArgs> SteppingDone;
    public event EventHandler<NumericUpDownWithUnitParsingEventArgs> TextChangingStarted;
    public event EventHandler<NumericUpDownWithUnitParsingEventArgs> TextChangingDone;

    /// <summary>A typed edit: the value between the text-changing events, as the host raises them.</summary>
    internal void TypeValue(double value)
    {
      TextChangingStarted?.Invoke(this, new NumericUpDownWithUnitParsingEventArgs());
      Value = value;
      TextChangingDone?.Invoke(this, new NumericUpDownWithUnitParsingEventArgs());
    }
  }
}

namespace Rhino.UI
{
  /// <summary>The host's file dialogs are prompts here: the typed line is the file name.</summary>
  public partial class SaveFileDialog
  {
    public string Title { get; set; }
    public string Filter { get; set; }
    public string DefaultExt { get; set; }
    public string FileName { get; set; }
    public bool ShowSaveDialog()
    {
      FileName = Rhino.Input.RhinoGet.GetFileName(Rhino.Input.GetFileNameMode.Save, FileName, Title ?? "File name to save", null);
      return !string.IsNullOrEmpty(FileName);
    }
  }
}

namespace Rhino.UI.Controls
{
  /// <summary>A row of image buttons.</summary>
  public partial class RhinoButtonRow : StackLayout
  {
    public RhinoButtonRow() { Orientation = Orientation.Horizontal; Spacing = 4; }
    public void AddButton(Button button) => Items.Add(button);
  }

  public partial class ImageButton
  {
    public bool UseOverlayIcon { get; set; }
  }

  public partial class OptionsList
  {
    public void AddSection(string text, int indent) => AddSection(text);
    public void AddSectionItem(string text, Control control, int indent) => AddSectionItem(text, control);
  }
}

namespace Rhino.Resources
{
  public static partial class ResourceIds
  {
    public const string Svg_SetLineTypeSvg = "SetLineType.svg";
    public const string DocumentsSvg = "Documents.svg";
    public const string ImportPng = "Import.png";
    public const string RestoreWorkspaceSvg = "RestoreWorkspace.svg";
    public const string Svg_PanelLinetypesSvg = "PanelLinetypes.svg";
  }
}

namespace Rhino.ApplicationSettings
{
  public enum PaintColor { NormalStart = 0, NormalEnd = 1, HotStart = 2, HotEnd = 3, PressedStart = 4, PressedEnd = 5, TextEnabled = 6, TextDisabled = 7, MouseOverControlStart = 8, MouseOverControlEnd = 9, ActiveViewportTitle = 10, InactiveViewportTitle = 11, DialogText = 12, TextFieldBackground = 13 }

  public static partial class AppearanceSettings
  {
    public static System.Drawing.Color GetPaintColor(PaintColor whichColor) => whichColor == PaintColor.TextDisabled ? System.Drawing.Color.Gray : whichColor == PaintColor.TextEnabled ? System.Drawing.Color.Black : System.Drawing.Color.WhiteSmoke;
  }
}

public static partial class UnsafeNativeMethods
{
  /// <summary>The host's scripted Linetypes page: lists the document's linetypes.</summary>
  public static int RHC_RhDocPropsLinetypeRunScript(uint docSerialNumber)
  {
    var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(docSerialNumber);
    if (doc == null) return (int)Result.Failure;
    foreach (var lt in doc.Linetypes)
      Rhino.RhinoApp.WriteLine($"{lt.Name}: {lt.SegmentCount} segment(s), pattern length {lt.PatternLength:0.###}");
    return (int)Result.Success;
  }

  /// <summary>The host's scripted Hatch page: lists the document's hatch patterns.</summary>
  public static int RHC_RhDocPropsHatchPatternRunScript(uint docSerialNumber)
  {
    var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(docSerialNumber);
    if (doc == null) return (int)Result.Failure;
    foreach (var hp in doc.HatchPatterns)
      Rhino.RhinoApp.WriteLine($"{hp.Name}: {hp.FillType}");
    return (int)Result.Success;
  }
}

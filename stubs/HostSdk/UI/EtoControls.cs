// Stand-in for the host application's SDK: view models, command dialogs, the host's Eto controls
// and extensions, and the appearance and history settings.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Eto.Forms;
using Rhino.Commands;

namespace Rhino.UI
{
  /// <summary>Base of the host's view models: raises PropertyChanged when a value changes.</summary>
  public abstract partial class ViewModel
  {
    protected void RaisePropertyChanged<T>(Expression<Func<T>> property) => RaisePropertyChanged((property.Body as MemberExpression)?.Member.Name);
  }

  public static partial class EtoExtensions
  {
    public static Eto.Drawing.Color ToEto(this System.Drawing.Color color) => Eto.Drawing.Color.FromArgb(color.R, color.G, color.B, color.A);
    public static System.Drawing.Color ToSystemDrawing(this Eto.Drawing.Color color) => System.Drawing.Color.FromArgb(color.Ab, color.Rb, color.Gb, color.Bb);
    public static void LocalizeAndRestore(this Window window, Type type) { }
  }
}

namespace Rhino.UI.Controls
{
  public partial class NumericUpDownWithUnitParsing
  {
    // The files also name the flags parseUnitName and snapToCursor.
    public NumericUpDownWithUnitParsing(bool parseUnitName = false, bool snapToCursor = false, bool isDistanceType = false) { }
  }
}

namespace Rhino.ApplicationSettings
{
  public static partial class AppearanceSettings
  {
    public static System.Drawing.Color SelectedObjectColor { get; set; } = System.Drawing.Color.Yellow;
    public static System.Drawing.Color TrackingColor { get; set; } = System.Drawing.Color.White;
    public static System.Drawing.Color FeedbackColor { get; set; } = System.Drawing.Color.Black;
    public static System.Drawing.Color ViewportBackgroundColor { get; set; } = System.Drawing.Color.FromArgb(190, 190, 190);
  }

  public static partial class HistorySettings
  {
    public static bool RecordingEnabled { get; set; }
  }
}

namespace Rhino.UI.Controls
{
  /// <summary>The host's slider with a typed-in value box; PropertyChanged says "Value1" on a change and "OnEndChanged" when typing ends.</summary>
  public partial class Slider : Panel, INotifyPropertyChanged
  {
    double m_value1, m_min, m_max = 1;
    public Slider(Control owner, bool vertical) { }
    public event PropertyChangedEventHandler PropertyChanged;
    void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    public double Value1 { get => m_value1; set { if (m_value1 == value) return; m_value1 = value; Raise(nameof(Value1)); } }
    public double Min => m_min;
    public double Max => m_max;
    public int Decimals { get; set; } = 2;
    public double Increment { get; set; } = 1;
    public bool DrawNumberUnderPoint { get; set; }
    public bool DrawBarColor { get; set; }
    public bool NewUIStyle { get; set; }
    public bool MultipleValues { get; set; }
    public bool ShowSettings { get; set; }
    public bool DisplayRange { get; set; }
    public bool AllowValuesToCrossMaxRangeWhenManuallyEntered { get; set; }
    public bool AllowValuesToCrossMinRangeWhenManuallyEntered { get; set; }
    public void SetMinMax(double min, double max) { m_min = Math.Min(min, max); m_max = Math.Max(min, max); }
    public void ResetMinMax(double min, double max, double value) { SetMinMax(min, max); Value1 = value; }
  }

  /// <summary>A panel drawn with a border.</summary>
  public partial class PanelWithBorder : Panel
  {
    public Eto.Drawing.Color BorderColor { get; set; }
  }

  /// <summary>A labelled horizontal separator line.</summary>
  public partial class LabelSeparator : Panel
  {
    public string Text { get; set; }
  }

  /// <summary>Rows of a label and a control.</summary>
  public partial class PropertyLayout : TableLayout
  {
    public void AddPropertyRow(string label, Control control) => Rows.Add(new TableRow(new Label { Text = label }, control));
  }

  /// <summary>A number box stepping by orders of magnitude (0.01, 0.1, 1, 10, ...).</summary>
  public partial class NumericUpDownByOrderOfMagnitude : NumericStepper
  {
    public void SetBaseValue(double value) => Value = value;
  }
}

namespace Rhino.UI
{
  public static partial class Localization
  {
    public static string LocalizeString(string english, System.Reflection.Assembly assembly, int contextId) => english;
    public static LocalizeStringPair LocalizeCommandOptionValue(string english, System.Reflection.Assembly assembly, int contextId) => new LocalizeStringPair(english, english);
  }
}

namespace Rhino.Resources
{
  /// <summary>Names of the host's images; the stand-in serves blank placeholders for them.</summary>
  public static partial class ResourceIds
  {
    public const string Tabs_TabBoxEditSvg = "Rhino.Resources.Tabs.TabBoxEdit.svg";
  }
}

namespace Rhino
{
  public static partial class RhinoApp
  {
    public static void PostEnterEvent(uint runtimeSerialNumber, bool bRepeatable) => PostEnterEvent(runtimeSerialNumber);
  }
}

namespace Rhino.Runtime
{
  public static partial class HostUtils
  {
    public static void GetCurrentProcessInfo(out string processName, out Version processVersion)
    {
      processName = "Host";
      processVersion = RhinoApp.Version;
    }
  }
}

namespace Rhino.Input.Custom
{
  public partial class GetBaseClass
  {
    static object g_custom_message;
    /// <summary>A message a form posts to end the pending prompt; nothing posts while a line is awaited here.</summary>
    public static void PostCustomMessage(object messageData) => g_custom_message = messageData;
    public object CustomMessage() => g_custom_message;
  }

  public partial class GetObject
  {
    public void ClearObjects() => m_objects.Clear();
  }

  public partial class GetOption
  {
    /// <summary>At an options prompt that accepts nothing, Enter accepts the options: the command goes on.</summary>
    public new Commands.Result CommandResult() => m_result == GetResult.Nothing && m_accept_nothing ? Commands.Result.Success : base.CommandResult();
  }
}

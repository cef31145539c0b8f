// Stand-in for the host application's SDK: view models, command dialogs, the string box dialog,
// the unit-parsing numeric control, resource ids and images, printers and unit scales.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;
using Rhino.Commands;

namespace Rhino.UI
{
  public abstract partial class ViewModel : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    protected bool SetProperty<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
    {
      if (EqualityComparer<T>.Default.Equals(field, value)) return false;
      field = value;
      RaisePropertyChanged(propertyName);
      return true;
    }
  }
}

namespace Rhino.UI.Forms
{
  /// <summary>A dialog with OK and Cancel buttons under its content. Nothing waits for a user here:
  /// when shown, it is accepted at once through its default (OK) button.</summary>
  public partial class CommandDialog : Dialog<Result>
  {
    readonly Panel m_content = new Panel();
    public CommandDialog()
    {
      Result = Result.Cancel;
      DefaultButton = new Button { Text = "OK" };
      DefaultButton.Click += (s, e) => { if (DataContext is ViewModel vm && !vm.OkToClose(this)) return; Result = Result.Success; Close(Result.Success); };
      AbortButton = new Button { Text = "Cancel" };
      AbortButton.Click += (s, e) => { Result = Result.Cancel; Close(Result.Cancel); };
      base.Content = new TableLayout { Rows = { new TableRow(new TableCell(m_content, true)) { ScaleHeight = true }, new TableRow(DefaultButton, AbortButton) } };
    }
    public new Control Content { get => m_content.Content; set => m_content.Content = value; }
    public bool ShowHelpButton { get; set; } = true;
    bool m_closed;
    protected override void OnShown(EventArgs e)
    {
      m_closed = false;
      base.OnShown(e);
      // what the answers closed stays closed with their result; else OK, and a dialog that refuses
      // to close (nobody is there to correct it) is cancelled
      HostSdk.DialogAnswers.Apply(this);
      if (!m_closed) DefaultButton?.PerformClick();
      if (!m_closed) Result = Result.Cancel;
    }
    protected override void OnClosed(EventArgs e)
    {
      m_closed = true;
      base.OnClosed(e);
    }
  }

  /// <summary>Asks for a string; accepted at once with the value it holds.</summary>
  public partial class StringBoxDialog : Dialog<bool>
  {
    readonly TextBox m_text = new TextBox();
    public StringBoxDialog(string title, string message, bool acceptEmptyString)
    {
      Title = title;
      DefaultButton = new Button { Text = "OK" };
      DefaultButton.Click += (s, e) => Close(acceptEmptyString || !string.IsNullOrEmpty(Value));
      AbortButton = new Button { Text = "Cancel" };
      AbortButton.Click += (s, e) => Close(false);
      Content = new TableLayout { Rows = { new Label { Text = message }, m_text, new TableRow(DefaultButton, AbortButton) } };
    }
    public string Value { get => m_text.Text; set => m_text.Text = value; }
    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      DefaultButton?.PerformClick();
    }
  }
}

namespace Rhino.UI.Controls
{
  /// <summary>A numeric stepper that would parse typed units; here it keeps its value.</summary>
  public partial class NumericUpDownWithUnitParsing : NumericStepper
  {
    public NumericUpDownWithUnitParsing() { }
    public NumericUpDownWithUnitParsing(bool isDistanceType) { }
    // The files name the one flag both ways; the second form only adds its name.
    public NumericUpDownWithUnitParsing(bool allowDecimals, bool unused = false) { }
  }
}

namespace Rhino.Resources
{
  public static partial class ResourceIds
  {
    public const string NamedSelectionsObjectPng = "NamedSelectionsObject.png";
    public const string Tabs_TabNamedSelectionsSvg = "Tabs_TabNamedSelections.svg";
    public const string Tabs_TabDocumentUsertextSvg = "Tabs_TabDocumentUsertext.svg";
    public const string Tabs_TabLayoutsSvg = "Tabs_TabLayouts.svg";
    public const string Tabs_TabLayerStatesSvg = "Tabs_TabLayerStates.svg";
  }

  public static partial class Assets
  {
    public static partial class Rhino
    {
      public static partial class Eto
      {
        /// <summary>The host's images are not here: a blank placeholder.</summary>
        public static partial class Bitmaps
        {
          public static global::Eto.Drawing.Bitmap TryGet(string resourceId) => new global::Eto.Drawing.Bitmap(16, 16, global::Eto.Drawing.PixelFormat.Format32bppRgba);
        }
      }
    }
  }
}

namespace Rhino
{
  public static partial class RhinoMath
  {
    static double MetersPerUnit(UnitSystem us)
    {
      switch (us)
      {
        case UnitSystem.Angstroms: return 1e-10;
        case UnitSystem.Nanometers: return 1e-9;
        case UnitSystem.Microns: return 1e-6;
        case UnitSystem.Millimeters: return 1e-3;
        case UnitSystem.Centimeters: return 1e-2;
        case UnitSystem.Decimeters: return 1e-1;
        case UnitSystem.Dekameters: return 10;
        case UnitSystem.Hectometers: return 100;
        case UnitSystem.Kilometers: return 1000;
        case UnitSystem.Microinches: return 2.54e-8;
        case UnitSystem.Mils: return 2.54e-5;
        case UnitSystem.Inches: return 0.0254;
        case UnitSystem.Feet: return 0.3048;
        case UnitSystem.Yards: return 0.9144;
        case UnitSystem.Miles: return 1609.344;
        case UnitSystem.PrinterPoints: return 0.0254 / 72;
        case UnitSystem.PrinterPicas: return 0.0254 / 6;
        case UnitSystem.NauticalMiles: return 1852;
        case UnitSystem.AstronomicalUnits: return 1.495978707e11;
        case UnitSystem.LightYears: return 9.4607304725808e15;
        case UnitSystem.Parsecs: return 3.08567758149137e16;
        default: return 1;
      }
    }
    public static double UnitScale(UnitSystem from, UnitSystem to) => from == to ? 1 : MetersPerUnit(from) / MetersPerUnit(to);
  }
}

namespace Rhino.Runtime
{
  /// <summary>No printers are installed on these machines.</summary>
  public static partial class HostUtils
  {
    public static string[] GetPrinterNames() => new string[0];
    public static string[] GetPrinterFormNames(string printerName) => new string[0];
    public static bool GetPrinterFormSize(string printerName, string formName, out double widthMillimeters, out double heightMillimeters)
    {
      widthMillimeters = heightMillimeters = 0;
      return false;
    }
  }
}

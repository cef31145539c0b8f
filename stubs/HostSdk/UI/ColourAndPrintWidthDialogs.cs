// Stand-in for the host application's SDK: floating-point colours, the colour and print-width
// dialogs, view model checks on close, Eto conversions and the window that owns dialogs.
using System;
using System.Linq.Expressions;
using Eto.Forms;
using Rhino.Display;

namespace Rhino.Display
{
  public partial struct Color4f : IEquatable<Color4f>
  {
    public Color4f(float red, float green, float blue, float alpha) { R = red; G = green; B = blue; A = alpha; }
    public Color4f(System.Drawing.Color color) : this(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f) { }
    public float R { get; set; }
    public float G { get; set; }
    public float B { get; set; }
    public float A { get; set; }
    public static Color4f Black => new Color4f(0, 0, 0, 1);
    public static Color4f White => new Color4f(1, 1, 1, 1);
    public System.Drawing.Color AsSystemColor() => System.Drawing.Color.FromArgb(Byte(A), Byte(R), Byte(G), Byte(B));
    internal static int Byte(float f) => (int)Math.Round(Math.Max(0, Math.Min(1, f)) * 255);
    public bool Equals(Color4f other) => R == other.R && G == other.G && B == other.B && A == other.A;
    public override bool Equals(object obj) => obj is Color4f c && Equals(c);
    public override int GetHashCode() => (R, G, B, A).GetHashCode();
    public static bool operator ==(Color4f a, Color4f b) => a.Equals(b);
    public static bool operator !=(Color4f a, Color4f b) => !a.Equals(b);
    public override string ToString() => FormattableString.Invariant($"{R},{G},{B},{A}");
  }

  /// <summary>View captures as image data.</summary>
  public static partial class ViewCaptureToClipboard
  {
    /// <summary>Divides each partly transparent pixel's colour by its alpha.</summary>
    public static void UndoPremultipliedAlpha(Eto.Drawing.Bitmap bitmap)
    {
      if (bitmap == null) return;
      for (var y = 0; y < bitmap.Height; y++)
        for (var x = 0; x < bitmap.Width; x++)
        {
          var c = bitmap.GetPixel(x, y);
          if (c.A > 0 && c.A < 1)
            bitmap.SetPixel(x, y, new Eto.Drawing.Color(Math.Min(1, c.R / c.A), Math.Min(1, c.G / c.A), Math.Min(1, c.B / c.A), c.A));
        }
    }
  }
}

namespace Rhino.UI
{
  public static partial class EtoExtensions
  {
    public static Eto.Drawing.Color ToEto(this Color4f color) => new Eto.Drawing.Color(color.R, color.G, color.B, color.A);
    public static Color4f ToColor4f(this Eto.Drawing.Color color) => new Color4f(color.R, color.G, color.B, color.A);
    /// <summary>An Eto bitmap of the same size; pixels without colour get the given one.</summary>
    public static Eto.Drawing.Bitmap ToEto(this System.Drawing.Bitmap bitmap, Eto.Drawing.Color emptyColor)
    {
      if (bitmap == null) return null;
      var rc = new Eto.Drawing.Bitmap(bitmap.Width, bitmap.Height, Eto.Drawing.PixelFormat.Format32bppRgba);
      using (var g = new Eto.Drawing.Graphics(rc))
        g.Clear(emptyColor);
      return rc;
    }
  }

  public static partial class Dialogs
  {
    /// <summary>Nothing waits for a pick: the dialog is accepted with the colour it opened on.</summary>
    public static bool ShowColorDialog(ref Color4f color, bool allowAlpha) => true;
    /// <summary>The print width dialog, accepted at once: the width it opened on.</summary>
    public static double ShowPrintWidths(string title, string message, double width)
    {
      var dlg = new Forms.PrintWidthDialog(title, message, width);
      return dlg.ShowModal(RhinoEtoApp.MainWindow) ? dlg.SelectedWidth : width;
    }
  }

  public static partial class RhinoEtoApp
  {
    public static Window MainWindowForOwner => MainWindow;
  }
}

namespace Rhino.UI.Forms
{
  public partial class CommandDialog
  {
    public bool SavePosition { get; set; } = true;
  }

  /// <summary>Picks a print width from the host's list; accepted at once through its OK button.</summary>
  public partial class PrintWidthDialog : Dialog<bool>
  {
    public PrintWidthDialog(string title, string message, double width)
    {
      Title = title ?? "Print Width";
      SelectedWidth = width;
      var list = new ListBox();
      foreach (var w in UnsafeNativeMethods.PlotWidths)
        list.Items.Add(w.Item3);
      DefaultButton = new Button { Text = "OK" };
      DefaultButton.Click += (s, e) => Close(true);
      AbortButton = new Button { Text = "Cancel" };
      AbortButton.Click += (s, e) => Close(false);
      Content = new TableLayout { Rows = { new Label { Text = message ?? "" }, list, new TableRow(DefaultButton, AbortButton) } };
    }
    public double SelectedWidth { get; set; }
    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      DefaultButton.PerformClick();
    }
  }
}

// Stand-in for the host application's SDK: hatch patterns, their table in the document, the
// document's hatch scale, theme colours, relay commands and the edit box.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
  public partial class RhinoDoc
  {
    HatchPatternTable m_hatch_patterns;
    public HatchPatternTable HatchPatterns => m_hatch_patterns ??= new HatchPatternTable(this);
    public double ModelSpaceHatchScale { get; set; } = 1.0;
    public bool ModelSpaceHatchScalingEnabled { get; set; } = true;
  }
}

namespace Rhino.DocObjects
{
  public enum HatchPatternFillType { Solid = 0, Gradient = 1, Lines = 2 }

  /// <summary>A hatch pattern: solid, or families of parallel lines given by angle and spacing.</summary>
  public partial class HatchPattern
  {
    List<(double angle, double spacing)> m_lines = new List<(double, double)>();
    public string Name { get; set; }
    public string Description { get; set; } = "";
    public Guid Id { get; set; }
    public int Index { get; internal set; } = -1;
    public bool IsDeleted { get; internal set; }
    public bool IsReference { get; internal set; }
    public bool IsSystemComponent { get; internal set; }
    public HatchPatternFillType FillType { get; set; }
    public bool IsValid => !string.IsNullOrWhiteSpace(Name) && (FillType != HatchPatternFillType.Lines || m_lines.Count > 0);
    public int HatchLineCount => m_lines.Count;
    public void AddHatchLine(double angleRadians, double spacing) { FillType = HatchPatternFillType.Lines; m_lines.Add((angleRadians, spacing)); }

    public HatchPattern Duplicate()
    {
      var copy = (HatchPattern)MemberwiseClone();
      copy.m_lines = new List<(double, double)>(m_lines);
      return copy;
    }

    static HatchPattern Lines(string name, params double[] angleDegreesAndSpacing)
    {
      var hp = new HatchPattern { Name = name, Id = Guid.NewGuid(), FillType = HatchPatternFillType.Lines };
      for (var i = 0; i + 1 < angleDegreesAndSpacing.Length; i += 2) hp.AddHatchLine(angleDegreesAndSpacing[i] * Math.PI / 180, angleDegreesAndSpacing[i + 1]);
      return hp;
    }

    /// <summary>The lines of the pattern clipped to a width x height box whose top-left corner is the origin (y down is negative).</summary>
    public Line[] CreatePreviewGeometry(int width, int height, double angle)
    {
      var lines = new List<Line>();
      if (FillType != HatchPatternFillType.Lines || width < 1 || height < 1) return lines.ToArray();
      foreach (var (a, spacing) in m_lines)
      {
        var step = Math.Max(4.0, spacing * 8.0);
        var dir = new Vector3d(Math.Cos(a + angle), Math.Sin(a + angle), 0);
        var normal = new Vector3d(-dir.Y, dir.X, 0);
        var reach = Math.Sqrt(width * width + height * height);
        var center = new Point3d(width / 2.0, -height / 2.0, 0);
        for (var d = -reach; d <= reach && lines.Count < 2000; d += step)
        {
          var p = center + normal * d;
          if (Clip(p - dir * reach, p + dir * reach, width, height, out var line)) lines.Add(line);
        }
      }
      return lines.ToArray();
    }

    static bool Clip(Point3d a, Point3d b, double w, double h, out Line line)
    {
      double t0 = 0, t1 = 1, dx = b.X - a.X, dy = b.Y - a.Y;
      foreach (var (p, q) in new[] { (-dx, a.X), (dx, w - a.X), (-dy, a.Y + h), (dy, -a.Y) })
      {
        if (p == 0) { if (q < 0) { line = default; return false; } continue; }
        var r = q / p;
        if (p < 0) t0 = Math.Max(t0, r); else t1 = Math.Min(t1, r);
      }
      line = new Line(new Point3d(a.X + t0 * dx, a.Y + t0 * dy, 0), new Point3d(a.X + t1 * dx, a.Y + t1 * dy, 0));
      return t0 < t1;
    }

    /// <summary>Reads the patterns of a .pat file ("*NAME, description" then "angle, x, y, dx, dy[, dashes]" lines).</summary>
    public static HatchPattern[] ReadFromFile(string filename, bool quiet)
    {
      var list = new List<HatchPattern>();
      if (!File.Exists(filename)) return list.ToArray();
      HatchPattern current = null;
      foreach (var raw in File.ReadAllLines(filename))
      {
        var line = raw.Trim();
        if (line.Length == 0 || line.StartsWith(";")) continue;
        if (line.StartsWith("*"))
        {
          var parts = line.Substring(1).Split(new[] { ',' }, 2);
          current = new HatchPattern { Name = parts[0].Trim(), Description = parts.Length > 1 ? parts[1].Trim() : "", Id = Guid.NewGuid(), FillType = HatchPatternFillType.Solid };
          list.Add(current);
          continue;
        }
        var v = line.Split(',').Select(x => double.TryParse(x.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN).ToArray();
        // Only the angle and the fifth field (dy, made positive) are kept; the x and y origin, dx
        // and any dash lengths are dropped, so a dashed pattern from a .pat file becomes
        // continuous lines. The quiet argument is unused.
        if (current != null && v.Length >= 5 && !double.IsNaN(v[0]))
          current.AddHatchLine(v[0] * Math.PI / 180, Math.Abs(v[4]));
      }
      return list.ToArray();
    }

    public static class Defaults
    {
      /// <summary>
      /// Each of these properties builds a new pattern on every get; apart from Solid, each one
      /// gets a new random Id and is not marked a system component, unlike Rhino's defaults. Dash
      /// here is the same single 45-degree line family as Hatch1, with no dashes.
      /// </summary>
      public static HatchPattern Solid => new HatchPattern { Name = "Solid", Id = new Guid("6f9b3b9b-7a31-4f43-9d0b-0d3b0e1c5a01"), FillType = HatchPatternFillType.Solid, IsSystemComponent = true };
      public static HatchPattern Hatch1 => Lines("Hatch1", 45, 0.125);
      public static HatchPattern Hatch2 => Lines("Hatch2", 45, 0.125, 135, 0.5);
      public static HatchPattern Hatch3 => Lines("Hatch3", 45, 0.125, 135, 0.125);
      public static HatchPattern Dash => Lines("Dash", 45, 0.125);
      public static HatchPattern Grid => Lines("Grid", 0, 0.25, 90, 0.25);
      public static HatchPattern Grid60 => Lines("Grid60", 60, 0.25, 120, 0.25);
      public static HatchPattern Plus => Lines("Plus", 0, 0.5, 90, 0.5);
      public static HatchPattern Squares => Lines("Squares", 0, 0.25, 90, 0.25);
    }

    public override string ToString() => Name;
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class ObjectTable
  {
    public RhinoObject[] FindByObjectType(ObjectType filter) => this.Where(o => (o.ObjectType & filter) != 0).ToArray();
  }

  public partial class HatchPatternTable : IEnumerable<HatchPattern>
  {
    readonly RhinoDoc m_doc;
    readonly List<HatchPattern> m_patterns = new List<HatchPattern>();
    internal HatchPatternTable(RhinoDoc doc) { m_doc = doc; }
    public RhinoDoc Document => m_doc;
    public int Count => m_patterns.Count;
    public HatchPattern this[int index] => m_patterns[index];
    public int CurrentHatchPatternIndex { get; set; }

    public int Add(HatchPattern pattern)
    {
      if (pattern == null || string.IsNullOrWhiteSpace(pattern.Name) || FindName(pattern.Name) != null) return -1;
      var copy = pattern.Duplicate();
      copy.Index = m_patterns.Count;
      copy.IsDeleted = false;
      if (copy.Id == Guid.Empty || FindId(copy.Id) != null) copy.Id = Guid.NewGuid();
      m_patterns.Add(copy);
      m_doc.Modified = true;
      return copy.Index;
    }
    public HatchPattern FindIndex(int index) => index >= 0 && index < m_patterns.Count && !m_patterns[index].IsDeleted ? m_patterns[index] : null;
    public HatchPattern FindId(Guid id) => m_patterns.FirstOrDefault(p => !p.IsDeleted && p.Id == id);
    public HatchPattern FindName(string name) => m_patterns.FirstOrDefault(p => !p.IsDeleted && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

    public bool Modify(HatchPattern newSettings, int index, bool quiet)
    {
      var old = FindIndex(index);
      if (old == null || newSettings == null) return false;
      var copy = newSettings.Duplicate();
      copy.Index = index; copy.Id = old.Id;
      m_patterns[index] = copy;
      m_doc.Modified = true;
      return true;
    }
    public bool Rename(HatchPattern pattern, string newName)
    {
      var p = pattern == null ? null : FindIndex(pattern.Index);
      if (p == null || string.IsNullOrWhiteSpace(newName)) return false;
      var other = FindName(newName);
      if (other != null && other != p) return false;
      p.Name = newName;
      m_doc.Modified = true;
      return true;
    }
    /// <summary>A pattern used by a hatch can't be deleted.</summary>
    public bool Delete(int index) => Delete(index, true);
    public bool Delete(int index, bool quiet)
    {
      var p = FindIndex(index);
      if (p == null || m_doc.Objects.Any(o => (o.Geometry as Hatch)?.PatternIndex == index)) return false;
      p.IsDeleted = true;
      m_doc.Modified = true;
      return true;
    }
    public IEnumerator<HatchPattern> GetEnumerator() => m_patterns.Where(p => !p.IsDeleted).ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Rhino.UI
{
  public static partial class ThemeSettings
  {
    public static Theme.ContentColors Content { get; } = new Theme.ContentColors();
  }

  public static partial class RhinoEtoApp
  {
    /// <summary>
    /// Returns the main window whatever page is passed, unlike Rhino, which gives the window
    /// showing the document properties page.
    /// </summary>
    public static Eto.Forms.Window DocumentPropertiesWindowForPage(StackedDialogPage page) => MainWindow;
  }

  public static partial class Dialogs
  {
    /// <summary>The edit box is a prompt here: the typed line is the new text, Enter keeps the default.</summary>
    public static bool ShowEditBox(string title, string message, string defaultText, bool multiline, out string text)
    {
      text = defaultText;
      // The multiline argument is not used; the prompt reads a single line either way.
      var rc = Rhino.Input.RhinoGet.GetString(string.IsNullOrEmpty(message) ? title : message, true, ref text);
      return rc == Rhino.Commands.Result.Success;
    }
  }
}

namespace Rhino.UI.Theme
{
  public partial class ContentColors
  {
    public TextColors Text { get; } = new TextColors();
  }
  public partial class TextColors
  {
    /// <summary>
    /// Fixed colours whatever the theme (black, white, gray), where Rhino's theme settings follow
    /// the chosen light or dark theme.
    /// </summary>
    public Eto.Drawing.Color Enabled => Eto.Drawing.Colors.Black;
    public Eto.Drawing.Color Highlight => Eto.Drawing.Colors.White;
    public Eto.Drawing.Color Disabled => Eto.Drawing.Colors.Gray;
  }
}

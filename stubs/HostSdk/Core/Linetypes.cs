// Stand-in for the host application's SDK: linetypes, their table in the document, and the
// linetype attributes of objects. The table keeps what is added, modified and deleted.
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
    LinetypeTable m_linetypes;
    public LinetypeTable Linetypes => m_linetypes ??= new LinetypeTable(this);
  }
}

namespace Rhino.DocObjects
{
  public enum ObjectLinetypeSource { LinetypeFromLayer = 0, LinetypeFromObject = 1, LinetypeFromParent = 3, FromLayer = 0, FromObject = 1, FromParent = 3 }
  public enum LineCapStyle { None = 0, Flat = 1, Square = 2, Round = 3 }
  public enum LineJoinStyle { None = 0, Round = 1, Miter = 2, Bevel = 3 }

  public partial class ObjectAttributes
  {
    public ObjectLinetypeSource LinetypeSource { get; set; }
    public int LinetypeIndex { get; set; } = -1;
    public double LinetypePatternScale { get; set; } = 1.0;
    public Linetype CustomLinetype { get; set; }
    public Linetype GetCustomLinetype() => CustomLinetype;
  }

  public partial class Linetype
  {
    readonly List<(double length, bool solid)> m_segments = new List<(double, bool)>();
    List<Point2d> m_taper = new List<Point2d>();

    public string Name { get; set; }
    public Guid Id { get; set; }
    public int Index { get; internal set; } = -1;
    public int LinetypeIndex => Index;
    public bool IsDeleted { get; internal set; }
    public bool IsReference { get; internal set; }
    public bool AlwaysModelDistances { get; set; }
    public double Width { get; set; }
    public UnitSystem WidthUnits { get; set; } = UnitSystem.None;
    public LineCapStyle LineCapStyle { get; set; }
    public LineJoinStyle LineJoinStyle { get; set; }
    public RhinoDoc Document { get; internal set; }
    public int SegmentCount => m_segments.Count;
    public double PatternLength => m_segments.Sum(s => s.length);

    public int AppendSegment(double length, bool isSolid) { m_segments.Add((length, isSolid)); return m_segments.Count - 1; }
    public void GetSegment(int index, out double length, out bool isSolid) { length = m_segments[index].length; isSolid = m_segments[index].solid; }
    public bool RemoveSegment(int index) { if (index < 0 || index >= m_segments.Count) return false; m_segments.RemoveAt(index); return true; }
    public void ClearPattern() => m_segments.Clear();

    public Point2d[] GetTaperPoints() => m_taper.ToArray();
    /// <summary>Start width at x=0, a width at the taper point, end width at x=1.</summary>
    public void SetTaper(double startWidth, Point2d taperPoint, double endWidth) => m_taper = new List<Point2d> { new Point2d(0, startWidth), taperPoint, new Point2d(1, endWidth) };
    public void RemoveTaper() => m_taper.Clear();

    public Linetype Duplicate()
    {
      var copy = (Linetype)MemberwiseClone();
      var segments = typeof(Linetype).GetField(nameof(m_segments), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
      segments.SetValue(copy, new List<(double, bool)>(m_segments));
      copy.m_taper = new List<Point2d>(m_taper);
      return copy;
    }

    internal void CopyFrom(Linetype other)
    {
      Name = other.Name; AlwaysModelDistances = other.AlwaysModelDistances; Width = other.Width; WidthUnits = other.WidthUnits;
      LineCapStyle = other.LineCapStyle; LineJoinStyle = other.LineJoinStyle;
      m_segments.Clear(); m_segments.AddRange(other.m_segments);
      m_taper = new List<Point2d>(other.m_taper);
    }

    public bool CommitChanges() => Document?.Linetypes.Modify(this, Index, true) ?? false;

    public static Linetype Create(string name, params double[] pattern)
    {
      var lt = new Linetype { Name = name };
      for (var i = 0; i < pattern.Length; i++) lt.AppendSegment(Math.Abs(pattern[i]), pattern[i] >= 0);
      return lt;
    }

    /// <summary>The host's default linetypes.</summary>
    public static Linetype[] DefaultLinetypes => new[]
    {
      Create("Border", 1.0, -0.5, 1.0, -0.5, 0.0, -0.5),
      Create("Center", 1.25, -0.25, 0.25, -0.25),
      Create("DashDot", 0.5, -0.25, 0.0, -0.25),
      Create("Dashed", 0.5, -0.25),
      Create("Dots", 0.0, -0.25),
      Create("Hidden", 0.25, -0.125),
    };

    /// <summary>Reads linetypes from a .lin file: "*NAME,description" lines, each followed by "A,dash,gap,...".</summary>
    public static Linetype[] ReadFromFile(string path)
    {
      var list = new List<Linetype>();
      if (!File.Exists(path)) return list.ToArray();
      Linetype current = null;
      foreach (var raw in File.ReadAllLines(path))
      {
        var line = raw.Trim();
        if (line.StartsWith("*")) { current = new Linetype { Name = line.Substring(1).Split(',')[0].Trim() }; list.Add(current); }
        else if (current != null && line.StartsWith("A,", StringComparison.OrdinalIgnoreCase))
          foreach (var v in line.Substring(2).Split(','))
            if (double.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) current.AppendSegment(Math.Abs(d), d >= 0);
      }
      return list.Where(l => !string.IsNullOrWhiteSpace(l.Name)).ToArray();
    }

    public override string ToString() => Name;
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class LinetypeTable : IEnumerable<Linetype>
  {
    readonly RhinoDoc m_doc;
    readonly List<Linetype> m_linetypes = new List<Linetype>();
    internal LinetypeTable(RhinoDoc doc)
    {
      m_doc = doc;
      foreach (var lt in Linetype.DefaultLinetypes) Add(lt);
    }
    public RhinoDoc Document => m_doc;
    public int Count => m_linetypes.Count;
    public int ActiveCount => m_linetypes.Count(l => !l.IsDeleted);
    public Linetype this[int index] => m_linetypes[index];
    /// <summary>-1 is the continuous linetype, which is not in the table.</summary>
    public int CurrentLinetypeIndex { get; set; } = -1;
    public double LinetypeScale { get; set; } = 1.0;

    public int Add(Linetype linetype)
    {
      if (linetype == null || string.IsNullOrWhiteSpace(linetype.Name) || FindName(linetype.Name) != null) return -1;
      var copy = linetype.Duplicate();
      copy.Index = m_linetypes.Count;
      copy.Document = m_doc;
      if (copy.Id == Guid.Empty || FindId(copy.Id) != null) copy.Id = Guid.NewGuid();
      m_linetypes.Add(copy);
      m_doc.Modified = true;
      return copy.Index;
    }
    public int Add(string name, IEnumerable<double> segmentLengths) => Add(Linetype.Create(name, segmentLengths.ToArray()));

    public string GetUnusedLinetypeName()
    {
      for (var i = 1; ; i++)
      {
        var name = $"Linetype {i:D2}";
        if (FindName(name) == null) return name;
      }
    }

    public Linetype FindIndex(int index) => index >= 0 && index < m_linetypes.Count && !m_linetypes[index].IsDeleted ? m_linetypes[index] : null;
    public Linetype FindId(Guid id) => m_linetypes.FirstOrDefault(l => !l.IsDeleted && l.Id == id);
    public Linetype FindName(string name) => m_linetypes.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));

    public bool Modify(Linetype newSettings, int index, bool quiet)
    {
      var lt = FindIndex(index);
      if (lt == null || newSettings == null || string.IsNullOrWhiteSpace(newSettings.Name)) return false;
      var other = FindName(newSettings.Name);
      if (other != null && other != lt) return false;
      if (!ReferenceEquals(lt, newSettings)) lt.CopyFrom(newSettings);
      m_doc.Modified = true;
      return true;
    }

    /// <summary>A linetype in use by a layer or an object can't be deleted.</summary>
    public bool Delete(int index, bool quiet)
    {
      var lt = FindIndex(index);
      if (lt == null || index == CurrentLinetypeIndex || IsInUse(index)) return false;
      lt.IsDeleted = true;
      m_doc.Modified = true;
      return true;
    }

    public bool IsInUse(int index) => m_doc.Layers.Any(l => l.LinetypeIndex == index) || m_doc.Objects.Any(o => o.Attributes.LinetypeSource == ObjectLinetypeSource.LinetypeFromObject && o.Attributes.LinetypeIndex == index);

    public IEnumerator<Linetype> GetEnumerator() => m_linetypes.Where(l => !l.IsDeleted).ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

// Stand-in for the host application's SDK: dimension (annotation) styles, their table in the
// document, and fonts. The table keeps what is added, modified and deleted.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
  public partial class RhinoDoc
  {
    DimStyleTable m_dimstyles;
    public DimStyleTable DimStyles => m_dimstyles ??= new DimStyleTable(this);
  }
}

namespace Rhino.DocObjects
{
  public partial class Font
  {
    public Font(string familyName) : this(familyName, false, false) { }
    public Font(string familyName, bool bold, bool italic) { FamilyName = familyName; Bold = bold; Italic = italic; }
    public string FamilyName { get; }
    public string QuartetName => FamilyName;
    public string FaceName => FamilyName + (Bold ? " Bold" : "") + (Italic ? " Italic" : "");
    public bool Bold { get; }
    public bool Italic { get; }
    public static Font FromQuartetProperties(string quartetName, bool bold, bool italic) => new Font(quartetName, bold, italic);
    /// <summary>
    /// Returns the same four face names whatever fonts are installed, unlike Rhino, which lists the
    /// font faces installed on the computer; InstalledFonts in this stub builds faces only for
    /// these four names.
    /// </summary>
    public static string[] AvailableFontFaceNames() => new[] { "Arial", "Courier New", "Segoe UI", "Times New Roman" };
    public override string ToString() => FaceName;
  }

  public partial class DimensionStyle : IDisposable
  {
    public enum ArrowType { None = 0, UserBlock = 1, SolidTriangle = 2, Dot = 3, Tick = 4, ShortTriangle = 5, OpenArrow = 6, Rectangle = 7, LongTriangle = 8, LongerTriangle = 9 }
    public enum LengthDisplay { ModelUnits = 0, Millmeters = 3, Centimeters = 4, Meters = 5, Kilometers = 6, InchesDecimal = 7, InchesFractional = 1, FeetDecimal = 8, FeetAndInches = 2, Miles = 9 }
    public enum AngleDisplayFormat { DecimalDegrees = 0, DegMinSec = 1, Radians = 2, Grads = 3 }
    public enum ToleranceDisplayFormat { None = 0, Symmetrical = 1, Deviation = 2, Limits = 3 }

    public string Name { get; set; }
    public Guid Id { get; set; }
    public int Index { get; internal set; } = -1;
    public bool IsDeleted { get; internal set; }
    public bool IsReference { get; internal set; }
    public Guid ParentId { get; set; }
    public Font Font { get; set; } = new Font("Arial");
    public double TextHeight { get; set; } = 1.0;
    public double TextGap { get; set; } = 0.25;
    public bool TextUnderlined { get; set; }
    public double DimensionScale { get; set; } = 1.0;
    public double ArrowLength { get; set; } = 1.0;
    public ArrowType ArrowType1 { get; set; } = ArrowType.SolidTriangle;
    public ArrowType ArrowType2 { get; set; } = ArrowType.SolidTriangle;
    public ArrowType LeaderArrowType { get; set; } = ArrowType.SolidTriangle;
    public double LeaderArrowLength { get; set; } = 1.0;
    public double ExtensionLineExtension { get; set; } = 0.5;
    public double ExtensionLineOffset { get; set; } = 0.5;
    public double DimensionLineExtension { get; set; }
    public LengthDisplay DimensionLengthDisplay { get; set; }
    public int LengthResolution { get; set; } = 2;
    public double LengthFactor { get; set; } = 1.0;
    public string Prefix { get; set; } = "";
    public string Suffix { get; set; } = "";
    public AngleDisplayFormat AngleFormat { get; set; }
    public int AngleResolution { get; set; } = 2;
    public ToleranceDisplayFormat ToleranceFormat { get; set; }
    public double ToleranceUpperValue { get; set; }
    public double ToleranceLowerValue { get; set; }

    public DimensionStyle Duplicate() => (DimensionStyle)MemberwiseClone();
    public DimensionStyle Duplicate(string newName, Guid newId, Guid newParentId)
    {
      var copy = Duplicate();
      copy.Name = newName; copy.Id = newId; copy.ParentId = newParentId;
      copy.Index = -1; copy.IsDeleted = false; copy.IsReference = false;
      return copy;
    }

    /// <summary>Multiplies every length of the style (text, gaps, arrows, extensions) by the scale.</summary>
    public void ScaleLengthValues(double scale)
    {
      TextHeight *= scale; TextGap *= scale; ArrowLength *= scale; LeaderArrowLength *= scale;
      ExtensionLineExtension *= scale; ExtensionLineOffset *= scale; DimensionLineExtension *= scale;
    }

    internal void CopyFrom(DimensionStyle other)
    {
      var index = Index; var id = Id;
      foreach (var p in typeof(DimensionStyle).GetProperties().Where(p => p.CanWrite && p.GetSetMethod(true) != null))
        p.SetValue(this, p.GetValue(other));
      Index = index; Id = id;
    }

    /// <summary>
    /// Empty in this stub, whereas Rhino's DimensionStyle wraps native memory that Dispose
    /// releases.
    /// </summary>
    public void Dispose() { }
    public override string ToString() => Name;
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class ObjectTable
  {
    public Guid AddText(TextEntity text) => Add(text?.Duplicate(), null);
    public Guid AddText(TextEntity text, ObjectAttributes attributes) => Add(text?.Duplicate(), attributes);
  }

  public partial class DimStyleTable : IEnumerable<DimensionStyle>
  {
    readonly RhinoDoc m_doc;
    readonly List<DimensionStyle> m_styles = new List<DimensionStyle>();
    internal DimStyleTable(RhinoDoc doc)
    {
      m_doc = doc;
      Add(new DimensionStyle { Name = "Default" }, false);
    }
    public RhinoDoc Document => m_doc;
    public int Count => m_styles.Count;
    public DimensionStyle this[int index] => m_styles[index];
    public int CurrentIndex { get; private set; }
    public DimensionStyle Current => m_styles[CurrentIndex];

    /// <summary>Fresh copies of the host's built-in styles, not in the document.</summary>
    public DimensionStyle[] BuiltInStyles => new[]
    {
      new DimensionStyle { Name = "Default", Id = Guid.NewGuid() },
      new DimensionStyle { Name = "Millimeter Small", Id = Guid.NewGuid(), TextHeight = 2.5, ArrowLength = 2.5, DimensionLengthDisplay = DimensionStyle.LengthDisplay.Millmeters },
      new DimensionStyle { Name = "Inch Decimal", Id = Guid.NewGuid(), TextHeight = 0.125, ArrowLength = 0.125, DimensionLengthDisplay = DimensionStyle.LengthDisplay.InchesDecimal },
    };

    public bool SetCurrent(int index, bool quiet)
    {
      if (FindIndex(index) == null) return false;
      CurrentIndex = index;
      return true;
    }

    public int Add(string name) => Add(new DimensionStyle { Name = name }, false);
    public int Add(string name, bool reference) => Add(new DimensionStyle { Name = name }, reference);
    public int Add(DimensionStyle dimstyle, bool reference)
    {
      if (dimstyle == null || string.IsNullOrWhiteSpace(dimstyle.Name) || FindName(dimstyle.Name) != null) return -1;
      var copy = dimstyle.Duplicate();
      copy.Index = m_styles.Count;
      copy.IsReference = reference;
      if (copy.Id == Guid.Empty || FindId(copy.Id) != null) copy.Id = Guid.NewGuid();
      m_styles.Add(copy);
      m_doc.Modified = true;
      return copy.Index;
    }

    public string GetUnusedStyleName() => GetUnusedStyleName("Annotation Style");
    public string GetUnusedStyleName(string rootName)
    {
      for (var i = 1; ; i++)
      {
        var name = $"{rootName} {i:D2}";
        if (FindName(name) == null) return name;
      }
    }

    public DimensionStyle FindIndex(int index) => index >= 0 && index < m_styles.Count && !m_styles[index].IsDeleted ? m_styles[index] : null;
    public DimensionStyle FindId(Guid id) => m_styles.FirstOrDefault(s => !s.IsDeleted && s.Id == id);
    public DimensionStyle FindName(string name) => m_styles.FirstOrDefault(s => !s.IsDeleted && string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    /// <summary>
    /// The ignoreDeleted argument is unused here, so a deleted style is never found whatever is
    /// passed; Rhino can return a deleted style when it is false.
    /// </summary>
    public DimensionStyle Find(string name, bool ignoreDeleted) => FindName(name);

    public bool Modify(DimensionStyle newSettings, Guid dimstyleId, bool quiet)
    {
      var style = FindId(dimstyleId);
      if (style == null || newSettings == null || string.IsNullOrWhiteSpace(newSettings.Name)) return false;
      var other = FindName(newSettings.Name);
      if (other != null && other != style) return false;
      style.CopyFrom(newSettings);
      m_doc.Modified = true;
      return true;
    }
    public bool Modify(DimensionStyle newSettings, int dimstyleIndex, bool quiet) => Modify(newSettings, FindIndex(dimstyleIndex)?.Id ?? Guid.Empty, quiet);

    /// <summary>The current style can't be deleted; objects using the style are deleted with it.</summary>
    public bool Delete(int index, bool quiet)
    {
      var style = FindIndex(index);
      if (style == null || index == CurrentIndex) return false;
      style.IsDeleted = true;
      foreach (var o in m_doc.Objects.Where(o => (o.Geometry as Rhino.Geometry.AnnotationBase)?.DimensionStyleId == style.Id).ToList())
        m_doc.Objects.Delete(o, true);
      m_doc.Modified = true;
      return true;
    }

    public IEnumerator<DimensionStyle> GetEnumerator() => m_styles.Where(s => !s.IsDeleted).ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Rhino.Geometry
{
  /// <summary>Text, dimensions and leaders: a plane, a text and the style that formats them.</summary>
  public enum AnnotationType { Unset = 0, Aligned = 1, Angular = 2, Diameter = 3, Radius = 4, Rotated = 5, Ordinate = 6, ArcLen = 7, CenterMark = 8, Text = 9, Leader = 10, Angular3pt = 11 }

  public abstract partial class AnnotationBase : GeometryBase
  {
    public virtual AnnotationType AnnotationType => AnnotationType.Unset;
    public Guid DimensionStyleId { get; set; }
    public Plane Plane { get; set; } = Plane.WorldXY;
    public string PlainText { get; set; } = "";
    public string RichText { get => RtfCompose(); set => RtfParse(value); }
    public double TextHeight { get; set; } = 1.0;
    public override ObjectType ObjectType => ObjectType.Annotation;
    internal override IEnumerable<Point3d> BoundingPoints() => new[] { Plane.Origin, Plane.Origin + Plane.XAxis * TextHeight * Math.Max(1, PlainText.Length) * 0.6 + Plane.YAxis * TextHeight };
    public override bool Transform(Transform xform)
    {
      var p = Plane;
      p.Transform(xform);
      Plane = p;
      return true;
    }
  }

  public partial class TextEntity : AnnotationBase
  {
    public TextEntity() { }
    public override AnnotationType AnnotationType => AnnotationType.Text;

    /// <summary>The outlines of the glyphs are not computed here: one closed rectangle per
    /// visible character, in the text's plane, as a plain result built from the text.</summary>
    public Curve[] CreateCurves(DimensionStyle dimstyle, bool allowOpenCurves, double smallCapsScale = 1.0, double spacing = 0.0)
    {
      var curves = new List<Curve>();
      var h = TextHeight;
      var x = 0.0;
      foreach (var c in PlainText ?? "")
      {
        if (!char.IsWhiteSpace(c))
        {
          var pts = new[] { new Point2d(x, 0), new Point2d(x + 0.6 * h, 0), new Point2d(x + 0.6 * h, h), new Point2d(x, h), new Point2d(x, 0) };
          curves.Add(new PolylineCurve(pts.Select(p => Plane.PointAt(p.X, p.Y))));
        }
        x += 0.6 * h + 0.1 * h + spacing;
      }
      return curves.ToArray();
    }
    public static TextEntity Create(string text, Plane plane, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians)
    {
      // The wrapped and rectWidth arguments are ignored in this stub, so no wrapping or box width
      // is kept on the entity.
      if (string.IsNullOrEmpty(text) || style == null) return null;
      var p = plane;
      if (rotationRadians != 0) p.Rotate(rotationRadians, p.ZAxis);
      return new TextEntity { PlainText = text, Plane = p, DimensionStyleId = style.Id, TextHeight = style.TextHeight * style.DimensionScale };
    }
  }
}

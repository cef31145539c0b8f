// Stand-in for the host application's SDK: dimensions and the document objects of text,
// leaders and dimensions.
using System;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Geometry
{
  /// <summary>A dimension: where its text and arrows go.</summary>
  public abstract partial class Dimension : AnnotationBase
  {
    public enum ForceText { Auto = 0, Inside = 1, Right = 2, Left = 3, HintRight = 4, HintLeft = 5 }
    public enum ForceArrow { Auto = 0, Inside = 1, Outside = 2 }
    public ForceText ForceTextPosition { get; set; }
    public ForceArrow ForceArrowPosition { get; set; }
  }

  /// <summary>An angular dimension between two lines through its centre.</summary>
  public partial class AngularDimension : Dimension { }
}

namespace Rhino.DocObjects
{
  public partial class AnnotationObjectBase : RhinoObject
  {
    public AnnotationBase AnnotationGeometry => Geometry as AnnotationBase;
  }
  public partial class TextObject : AnnotationObjectBase
  {
    public TextEntity TextGeometry => Geometry as TextEntity;
  }
  public partial class LeaderObject : AnnotationObjectBase { }
  public partial class DimensionObject : AnnotationObjectBase { }
  public partial class LinearDimensionObject : DimensionObject { }
  public partial class AngularDimensionObject : DimensionObject { }
}

namespace Rhino.Geometry
{
  /// <summary>Formatting kept with the text; the rich text is a small RTF made from it.</summary>
  public abstract partial class AnnotationBase
  {
    bool m_bold, m_italic, m_underline;
    string m_facename;
    DimensionStyle m_parent_style;
    public DimensionStyle ParentDimensionStyle { get => m_parent_style; set { m_parent_style = value; if (value != null) DimensionStyleId = value.Id; } }
    /// <summary>The style in effect: the parent style, or the document's style of that id.</summary>
    public DimensionStyle DimensionStyle => m_parent_style ?? RhinoDoc.ActiveDoc?.DimStyles.FindId(DimensionStyleId) ?? RhinoDoc.ActiveDoc?.DimStyles.Current;
    public Rhino.DocObjects.Font Font { get => new Rhino.DocObjects.Font(m_facename ?? DimensionStyle?.Font.FamilyName ?? "Arial", m_bold, m_italic); set { m_facename = value?.FamilyName; m_bold = value?.Bold ?? false; m_italic = value?.Italic ?? false; } }
    public bool SetBold(bool set) { m_bold = set; return true; }
    public bool SetItalic(bool set) { m_italic = set; return true; }
    public bool SetUnderline(bool set) { m_underline = set; return true; }
    public bool SetFacename(bool set, string facename) { m_facename = set ? facename : null; return true; }
    public void SetRichText(string rtfText, DimensionStyle dimstyle) { ParentDimensionStyle = dimstyle; RichText = rtfText; }

    static string Compose(string plain, bool bold, bool italic, bool underline, string face) =>
      "{\\rtf1\\deff0{\\fonttbl{\\f0 " + (face ?? "Arial") + ";}}\\f0 " + (bold ? "\\b " : "") + (italic ? "\\i " : "") + (underline ? "\\ul " : "") + plain + "}";
    string RtfCompose() => m_bold || m_italic || m_underline || m_facename != null ? Compose(PlainText, m_bold, m_italic, m_underline, m_facename) : PlainText;
    void RtfParse(string value)
    {
      if (!IsRtf(value)) { PlainText = value ?? ""; return; }
      FirstCharProperties(value, ref m_bold, ref m_italic, ref m_underline, ref m_facename);
      PlainText = PlainFromRtf(value);
    }
    static bool IsRtf(string s) => s != null && s.StartsWith("{\\rtf", StringComparison.Ordinal);
    static string PlainFromRtf(string rtf)
    {
      var body = rtf;
      var table = body.IndexOf("{\\fonttbl", StringComparison.Ordinal);
      if (table >= 0) { var end = body.IndexOf("}}", table, StringComparison.Ordinal); if (end > 0) body = body.Remove(table, end + 2 - table); }
      body = System.Text.RegularExpressions.Regex.Replace(body, @"\\[a-z]+-?\d* ?", "");
      return body.Replace("{", "").Replace("}", "");
    }

    /// <summary>Turns bold, italic, underline and the face on or off in the rich text.</summary>
    public static string FormatRtfString(string rtfString, bool clearBold, bool setBold, bool clearItalic, bool setItalic, bool clearUnderline, bool setUnderline, bool clearFacename, bool setFacename, string facename)
    {
      bool bold = false, italic = false, underline = false; string face = null;
      if (IsRtf(rtfString)) FirstCharProperties(rtfString, ref bold, ref italic, ref underline, ref face);
      if (clearBold) bold = false; if (setBold) bold = true;
      if (clearItalic) italic = false; if (setItalic) italic = true;
      if (clearUnderline) underline = false; if (setUnderline) underline = true;
      if (clearFacename) face = null; if (setFacename) face = facename;
      return Compose(IsRtf(rtfString) ? PlainFromRtf(rtfString) : rtfString ?? "", bold, italic, underline, face);
    }

    /// <summary>Reads the formatting in effect at the first character of the rich text.</summary>
    public static bool FirstCharProperties(string rtfString, ref bool bold, ref bool italic, ref bool underline, ref string facename)
    {
      if (!IsRtf(rtfString)) return false;
      var face = System.Text.RegularExpressions.Regex.Match(rtfString, @"\{\\f0 ([^;]*);\}");
      if (face.Success) facename = face.Groups[1].Value;
      bold = System.Text.RegularExpressions.Regex.IsMatch(rtfString, @"\\b(?![a-z])");
      italic = System.Text.RegularExpressions.Regex.IsMatch(rtfString, @"\\i(?![a-z])");
      underline = rtfString.Contains("\\ul ");
      return true;
    }
  }

  public abstract partial class Dimension
  {
    public string PlainUserText { get; set; } = "";
  }
}

namespace Rhino.DocObjects
{
  public partial class Font
  {
    public string Description => FaceName;
    public string LogfontName => FamilyName;
    public string PostScriptName => FaceName.Replace(" ", "-");
    public string RichTextFontName => FamilyName;
    public FontWeight Weight => Bold ? FontWeight.Bold : FontWeight.Normal;
    public FontStyle Style => Italic ? FontStyle.Italic : FontStyle.Upright;
    /// <summary>
    /// Fixed values in this stub: a font here never reports underlined, symbol or simulated,
    /// whereas Rhino reads these from the font itself.
    /// </summary>
    public bool Underlined => false;
    public bool IsSymbolFont => false;
    public bool IsSimulated => false;
    /// <summary>The faces of a family: regular, bold, italic and bold italic.</summary>
    public static Font[] InstalledFonts(string familyName) =>
      AvailableFontFaceNames().Contains(familyName, StringComparer.OrdinalIgnoreCase)
        ? new[] { new Font(familyName), new Font(familyName, true, false), new Font(familyName, false, true), new Font(familyName, true, true) }
        : new Font[0];
  }

  public enum FontWeight { Unset = 0, Thin = 1, Ultralight = 2, Light = 3, Normal = 4, Medium = 5, Semibold = 6, Bold = 7, Ultrabold = 8, Heavy = 9 }
  public enum FontStyle { Unset = 0, Upright = 1, Italic = 2, Oblique = 3 }
}

namespace Rhino.DocObjects.Tables
{
  public partial class DimStyleTable
  {
    public Guid CurrentId => Current.Id;
  }
}

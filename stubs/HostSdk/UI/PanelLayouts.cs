// Stand-in for the host application's SDK: the panel layouts, colour swatches and labels of the
// host's panels, and the closest point on a mesh.
using System;
using System.Linq;
using Eto.Forms;
using Rhino.UI.Controls;

namespace Rhino.UI.Controls
{
  public static partial class RhinoLayout
  {
    public enum WidthControlType { NumericStepper, TextBox, DropDown, Button }
    public static int FixedWidth(WidthControlType type) => type == WidthControlType.NumericStepper ? 80 : 120;
    public static Label NewLabel(string text) => new Label { Text = text };
    public static Control NewLabelSeparator(string text) => new TableLayout { Rows = { new TableRow(new Label { Text = text }, new TableCell(new Panel { Height = 1 }, true)) } };
  }

  public partial class RhinoNestedTableLayout : TableLayout
  {
    public RhinoNestedTableLayout(RhinoLayout.SpacingType spacing) { Spacing = RhinoLayout.Spacing(spacing); }
  }

  public partial class RhinoIndentedTableLayout : TableLayout
  {
    public RhinoIndentedTableLayout(RhinoLayout.SpacingType spacing) { Spacing = RhinoLayout.Spacing(spacing); Padding = new Eto.Drawing.Padding(16, 0, 0, 0); }
  }

  public partial class RhinoPanelStackLayout : StackLayout
  {
    public RhinoPanelStackLayout(Orientation orientation) { Orientation = orientation; }
  }

  public partial class RhinoPanelScrollable : Scrollable
  {
    public RhinoPanelScrollable() { Border = BorderType.None; }
  }
}

namespace Rhino.UI.Internal.TabPanels.Controls
{
  /// <summary>A colour swatch showing the colour that the data context holds under a property name.</summary>
  public partial class ColorDrawable : Drawable
  {
    public ColorDrawable(string propertyName, int width, int height)
    {
      PropertyName = propertyName;
      Size = new Eto.Drawing.Size(width, height);
    }
    public string PropertyName { get; }
    public bool DrawTopLine { get; set; }
    public bool DrawBottomLine { get; set; }
    public Eto.Drawing.Color Color
    {
      get
      {
        var v = DataContext?.GetType().GetProperty(PropertyName)?.GetValue(DataContext);
        return v is Eto.Drawing.Color c ? c : v is System.Drawing.Color d ? Eto.Drawing.Color.FromArgb(d.R, d.G, d.B, d.A) : Eto.Drawing.Colors.Transparent;
      }
    }
  }
}

namespace Rhino.Geometry
{
  public partial class Mesh
  {
    /// <summary>The closest point on the mesh's faces, each quad taken as two triangles.</summary>
    public Point3d ClosestPoint(Point3d testPoint)
    {
      var best = Point3d.Unset;
      var best_d = double.MaxValue;
      foreach (var f in Faces)
        foreach (var tri in f.IsTriangle ? new[] { new[] { f.A, f.B, f.C } } : new[] { new[] { f.A, f.B, f.C }, new[] { f.A, f.C, f.D } })
        {
          var p = OnTriangle(testPoint, Vertices.Point3dAt(tri[0]), Vertices.Point3dAt(tri[1]), Vertices.Point3dAt(tri[2]));
          var d = p.DistanceTo(testPoint);
          if (d < best_d) { best_d = d; best = p; }
        }
      return best;
    }

    static Point3d OnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
    {
      var n = Vector3d.CrossProduct(b - a, c - a);
      if (n.Length > 0)
      {
        var q = p - n * ((p - a) * n / (n * n));
        bool Inside(Point3d u, Point3d v) => Vector3d.CrossProduct(v - u, q - u) * n >= 0;
        if (Inside(a, b) && Inside(b, c) && Inside(c, a)) return q;
      }
      return new[] { new Line(a, b), new Line(b, c), new Line(c, a) }.Select(l => l.ClosestPoint(p, true)).OrderBy(x => x.DistanceTo(p)).First();
    }
  }
}

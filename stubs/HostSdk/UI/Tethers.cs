// Stand-in for the host application's SDK: tethers, the view models that keep a small form next
// to a point of the model or a viewport corner, and the forms tethered to them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.UI.Tether
{
  public abstract partial class Tether : ViewModel
  {
    bool m_visible = true;
    Eto.Drawing.Color m_back = AppearanceColor(ApplicationSettings.AppearanceSettings.ViewportBackgroundColor);
    Eto.Drawing.Color m_fore = AppearanceColor(ApplicationSettings.AppearanceSettings.TrackingColor);
    static Eto.Drawing.Color AppearanceColor(System.Drawing.Color c) => Eto.Drawing.Color.FromArgb(c.R, c.G, c.B, c.A);
    internal TetheredForm Form;
    public int FormWidth { get; set; }
    public int FormHeight { get; set; }
    public double TetherVectorScale { get; set; } = 1.0;
    /// <summary>Where the form goes, in the viewport's client coordinates.</summary>
    public Point2d Position { get; protected set; }
    public bool Visible { get => m_visible; set => SetProperty(value, ref m_visible); }
    public Eto.Drawing.Color BackgroundColor { get => m_back; set => SetProperty(value, ref m_back); }
    public Eto.Drawing.Color ForegroundColor { get => m_fore; set => SetProperty(value, ref m_fore); }
    /// <summary>The model point the form is tied to.</summary>
    protected virtual Point3d Anchor => Point3d.Origin;
    public virtual void ComputeTetherPosition(RhinoViewport viewport)
    {
      var p = viewport.WorldToClient(Anchor);
      Position = new Point2d(p.X + FormWidth * TetherVectorScale, p.Y - FormHeight * TetherVectorScale);
    }
    /// <summary>Hides the tether and closes its form.</summary>
    public virtual void Destroy()
    {
      Visible = false;
      var form = Form;
      Form = null;
      form?.Close();
    }
  }

  public partial class BrepEdgeTether : Tether
  {
    public BrepEdgeTether(BrepEdge edge) { Edge = edge; }
    public BrepEdge Edge { get; }
    protected override Point3d Anchor => Edge?.PointAt(Edge.Domain.Mid) ?? Point3d.Origin;
  }

  public partial class BrepFaceTether : Tether
  {
    readonly Point3d m_base;
    public BrepFaceTether(BrepFace face, Point3d basePoint) { Face = face; m_base = basePoint; }
    public BrepFace Face { get; }
    protected override Point3d Anchor => m_base;
  }

  /// <summary>Keeps its form at a corner of the viewport: (0,0) top left to (1,1) bottom right.</summary>
  public partial class ViewportTether : Tether
  {
    readonly Point2d m_corner;
    public ViewportTether(Point2d corner) { m_corner = corner; }
    public override void ComputeTetherPosition(RhinoViewport viewport)
    {
      var b = viewport.Bounds;
      Position = new Point2d(b.Left + m_corner.X * (b.Width - FormWidth), b.Top + m_corner.Y * (b.Height - FormHeight));
    }
  }

  /// <summary>One form for several tethers.</summary>
  public partial class MultiTether : Tether
  {
    public List<Tether> Tethers { get; } = new List<Tether>();
    protected override Point3d Anchor => Tethers.OfType<BrepEdgeTether>().FirstOrDefault() is BrepEdgeTether e && e.Edge != null ? e.Edge.PointAt(e.Edge.Domain.Mid) : Point3d.Origin;
  }

  public partial class TetherCollection : IEnumerable<Tether>
  {
    readonly List<Tether> m_items = new List<Tether>();
    public int Count => m_items.Count;
    public Tether this[int index] => m_items[index];
    public void Add(Tether tether) => m_items.Add(tether);
    public bool Remove(Tether tether) => m_items.Remove(tether);
    public void Clear() => m_items.Clear();
    /// <summary>Closes the form of every tether.</summary>
    public void CloseAll() { foreach (var t in m_items.ToList()) t.Destroy(); }
    public IEnumerator<Tether> GetEnumerator() => m_items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>A small modeless form whose data context is its tether.</summary>
  public partial class TetheredForm : Eto.Forms.Form
  {
    public TetheredForm(Tether viewModel)
    {
      DataContext = viewModel;
      if (viewModel != null) viewModel.Form = this;
      Resizable = false;
      ShowInTaskbar = false;
    }
    public Eto.Forms.DualBinding<TValue> BindDataContext<TContext, TValue>(System.Linq.Expressions.Expression<System.Func<TetheredForm, TValue>> formProperty, System.Linq.Expressions.Expression<System.Func<TContext, TValue>> contextProperty) =>
      Eto.Forms.BindableExtensions.BindDataContext(this, formProperty, contextProperty);
  }
}

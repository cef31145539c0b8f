// Stand-in for the host application's SDK: clipping plane depth, participation and section style,
// details of page views, and the clipping plane properties view model of the host's properties page.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Geometry
{
  public partial class ClippingPlaneSurface
  {
    List<Guid> m_participating_objects = new List<Guid>();
    List<int> m_participating_layers = new List<int>();
    public double PlaneDepth { get; set; }
    public bool PlaneDepthEnabled { get; set; }
    /// <summary>0 clips all objects, 1 only the listed objects and layers, 2 all but them.</summary>
    public int ParticipationMode { get; set; }
    public int LabelStyle { get; set; }
    public Guid[] ParticipatingObjectIds => m_participating_objects.ToArray();
    public int[] ParticipatingLayerIndexes => m_participating_layers.ToArray();
    internal void SetParticipation(IEnumerable<Guid> objects, IEnumerable<int> layers) { m_participating_objects = objects.Distinct().ToList(); m_participating_layers = layers.Distinct().ToList(); }
    public bool RemoveClipViewportId(Guid viewportId) => m_viewport_ids.Remove(viewportId);
    public override GeometryBase Duplicate()
    {
      var copy = (ClippingPlaneSurface)base.Duplicate();
      copy.m_viewport_ids = new List<Guid>(m_viewport_ids);
      copy.m_participating_objects = new List<Guid>(m_participating_objects);
      copy.m_participating_layers = new List<int>(m_participating_layers);
      return copy;
    }
  }
}

namespace Rhino.DocObjects
{
  public partial class DocumentProperties { }

  public partial class DetailViewObject
  {
    public string DescriptiveTitle { get; internal set; }
    public bool IsActive { get; internal set; }
    public bool IsHighlighted { get; private set; }
    public void Highlight(bool enable) => IsHighlighted = enable;
    public Guid PageViewId { get; internal set; }
  }
}

namespace Rhino.Display
{
  public partial class RhinoPageView
  {
    public DetailViewObject[] GetDetailViews() => Document.Objects.OfType<DetailViewObject>().Where(d => d.PageViewId == MainViewport.Id).ToArray();
    /// <summary>
    /// Here corner0 and corner1 are ignored, so the new detail has no place or size on the page,
    /// unlike the host, which puts the detail in the rectangle those corners span. The projection
    /// only decides whether the viewport is perspective or parallel.
    /// </summary>
    public DetailViewObject AddDetailView(string title, Point2d corner0, Point2d corner1, DefinedViewportProjection initialProjection)
    {
      var detail = new DetailViewObject { DescriptiveTitle = title, PageViewId = MainViewport.Id };
      detail.Viewport = new RhinoViewport(this, title, initialProjection != DefinedViewportProjection.Perspective);
      Document.Objects.AddRhinoObject(detail);
      return detail;
    }
  }
}

namespace Rhino.UI.ViewModels
{
  /// <summary>A view, layout or detail row of the clipping plane properties: checked when the planes clip it.</summary>
  public partial class ClippingPlaneTreeGridItem : TreeGridItem
  {
    public string ViewName { get; set; }
    public Guid ViewportId { get; set; }
    public bool? IsSelected { get; set; }
  }

  /// <summary>The host's clipping plane properties page model, acting on the selected planes.</summary>
  public partial class ClippingPlaneObjectPropertiesViewModel : ViewModel
  {
    readonly RhinoDoc m_doc;
    public string m_varies = "Varies";
    public ClippingPlaneObjectPropertiesViewModel(RhinoDoc doc, List<ClippingPlaneObject> planes)
    {
      m_doc = doc;
      m_ids = planes.Where(p => p != null).Select(p => p.Id).ToList();
      UpdateHostData();
    }
    readonly List<Guid> m_ids;
    public static List<Guid> SelectedClippingPlaneIds { get; private set; }
    public IEnumerable<ClippingPlaneObject> ClippingPlaneObjects => m_ids.Select(id => m_doc.Objects.FindId(id)).OfType<ClippingPlaneObject>().ToList();
    IEnumerable<ClippingPlaneSurface> Surfaces => ClippingPlaneObjects.Select(o => o.ClippingPlaneGeometry).Where(s => s != null);
    T? Common<T>(Func<ClippingPlaneSurface, T> get) where T : struct { var v = Surfaces.Select(get).Distinct().ToList(); return v.Count == 1 ? v[0] : (T?)null; }

    void Apply(Action<ClippingPlaneObject, ClippingPlaneSurface> change)
    {
      foreach (var o in ClippingPlaneObjects)
      {
        var s = (ClippingPlaneSurface)o.ClippingPlaneGeometry.Duplicate();
        change(o, s);
        m_doc.Objects.Replace(o.Id, s);
      }
      m_doc.Views.Redraw();
    }

    public string NameAttribute
    {
      get { var names = ClippingPlaneObjects.Select(o => o.Attributes.Name ?? "").Distinct().ToList(); return names.Count == 1 ? names[0] : m_varies; }
      set
      {
        foreach (var o in ClippingPlaneObjects) { var a = o.Attributes.Duplicate(); a.Name = value; m_doc.Objects.ModifyAttributes(o, a, true); }
        RaisePropertyChanged();
      }
    }

    public IEnumerable<string> NameLabelStyleList => new[] { "None", "Name", "Name and depth" };
    public int NameLabelStyleSelectedIndex { get => Common(s => s.LabelStyle) ?? 0; set { Apply((o, s) => s.LabelStyle = value); RaisePropertyChanged(); } }

    public bool? DepthEnabled { get => Common(s => s.PlaneDepthEnabled); set { if (value.HasValue) Apply((o, s) => s.PlaneDepthEnabled = value.Value); RaisePropertyChanged(); } }
    public double Depth { get => Surfaces.Select(s => s.PlaneDepth).FirstOrDefault(); set { Apply((o, s) => s.PlaneDepth = Math.Max(0, value)); RaisePropertyChanged(); } }
    bool? m_depth_varies;
    public bool DepthVaries { get => m_depth_varies ?? Common(s => s.PlaneDepth) == null; set => m_depth_varies = value; }

    public IEnumerable<ListItem> ClipParticipationList => new[] { "All objects", "Only these objects", "All except these objects" }.Select(t => new ListItem { Text = t });
    public int ClippingParticipationSelectedIndex { get => Common(s => s.ParticipationMode) ?? 0; set { Apply((o, s) => s.ParticipationMode = value); RaisePropertyChanged(); } }
    public bool ClippingParticipationVaries => Common(s => s.ParticipationMode) == null;
    public int ObjectCount => Surfaces.SelectMany(s => s.ParticipatingObjectIds).Distinct().Count();
    public int LayerCount => Surfaces.SelectMany(s => s.ParticipatingLayerIndexes).Distinct().Count();

    /// <summary>Asks for the objects that take part in the clipping.</summary>
    public void AddObjects()
    {
      if (Input.RhinoGet.GetMultipleObjects("Select objects to clip", false, ObjectType.AnyObject & ~ObjectType.ClipPlane, out var refs) != Commands.Result.Success) return;
      Apply((o, s) => s.SetParticipation(s.ParticipatingObjectIds.Concat(refs.Select(r => r.ObjectId)), s.ParticipatingLayerIndexes));
      RaisePropertyChanged(nameof(ObjectCount));
    }

    /// <summary>Asks for the names of the layers that take part in the clipping.</summary>
    public void AddLayers()
    {
      var name = "";
      if (Input.RhinoGet.GetString("Layer name", false, ref name) != Commands.Result.Success) return;
      var layer = m_doc.Layers.FindName(name);
      if (layer == null) { RhinoApp.WriteLine($"No layer named {name}."); return; }
      Apply((o, s) => s.SetParticipation(s.ParticipatingObjectIds, s.ParticipatingLayerIndexes.Concat(new[] { layer.Index })));
      RaisePropertyChanged(nameof(LayerCount));
    }

    public IEnumerable<ListItem> SectionSourceItems => new[] { "From layer", "From object", "From parent", "From clipping plane" }.Select(t => new ListItem { Text = t });
    int m_section_index = -1;
    public int SectionSourceSelectedIndex
    {
      get => m_section_index >= 0 ? m_section_index : ClippingPlaneObjects.Select(o => (int)o.Attributes.SectionAttributesSource).Distinct().SingleOrDefault();
      set => m_section_index = value;
    }
    public ListItem SectionSourceItem => SectionStyleVaries ? new ListItem { Text = m_varies } : SectionSourceItems.ElementAtOrDefault(SectionSourceSelectedIndex) ?? new ListItem { Text = m_varies };
    public bool SectionStyleVaries { get; set; }
    /// <summary>The section style list was closed: its choice goes to the planes.</summary>
    public void ClosedSectionDropDown()
    {
      foreach (var o in ClippingPlaneObjects) { var a = o.Attributes.Duplicate(); a.SectionAttributesSource = (ObjectSectionAttributesSource)SectionSourceSelectedIndex; m_doc.Objects.ModifyAttributes(o, a, true); }
    }

    public void FlipDirectionClick() => Apply((o, s) => { var p = s.Plane; p.Flip(); s.Plane = p; });
    public void ResetViews() { Apply((o, s) => { foreach (var id in s.ViewportIds()) s.RemoveClipViewportId(id); }); UpdateHostData(); }

    /// <summary>Asks for a clipping plane whose depth, participation and views the planes take.</summary>
    public void Match()
    {
      if (Input.RhinoGet.GetOneObject("Select clipping plane to match", false, ObjectType.ClipPlane, out var r) != Commands.Result.Success) return;
      if (!(r.Object() is ClippingPlaneObject src) || src.ClippingPlaneGeometry == null) return;
      var m = src.ClippingPlaneGeometry;
      Apply((o, s) =>
      {
        s.PlaneDepth = m.PlaneDepth; s.PlaneDepthEnabled = m.PlaneDepthEnabled; s.ParticipationMode = m.ParticipationMode;
        s.SetParticipation(m.ParticipatingObjectIds, m.ParticipatingLayerIndexes);
        foreach (var id in s.ViewportIds()) s.RemoveClipViewportId(id);
        foreach (var id in m.ViewportIds()) s.AddClipViewportId(id);
      });
      UpdateHostData();
    }

    /// <summary>The model views, then the layouts with their details, each checked when the planes clip it.</summary>
    public List<TreeGridItem> FilteredTreeGridSelections { get; } = new List<TreeGridItem>();

    bool? Clips(Guid viewportId) { var v = Surfaces.Select(s => s.ViewportIds().Contains(viewportId)).Distinct().ToList(); return v.Count == 1 ? v[0] : (bool?)null; }

    public void UpdateHostData()
    {
      SelectedClippingPlaneIds = m_ids.ToList();
      FilteredTreeGridSelections.Clear();
      var model = new TreeGridItem();
      foreach (var view in m_doc.Views.GetStandardRhinoViews())
        model.Children.Add(new ClippingPlaneTreeGridItem { ViewName = view.ActiveViewport.Name, ViewportId = view.ActiveViewportID, IsSelected = Clips(view.ActiveViewportID) });
      var pages = new TreeGridItem();
      foreach (var page in m_doc.Views.GetPageViews())
      {
        var item = new ClippingPlaneTreeGridItem { ViewName = page.PageName, ViewportId = page.MainViewport.Id, IsSelected = Clips(page.MainViewport.Id) };
        foreach (var detail in page.GetDetailViews())
          item.Children.Add(new ClippingPlaneTreeGridItem { ViewName = detail.DescriptiveTitle, ViewportId = detail.Id, IsSelected = Clips(detail.Id) });
        pages.Children.Add(item);
      }
      FilteredTreeGridSelections.Add(model);
      FilteredTreeGridSelections.Add(pages);
      RaisePropertyChanged(nameof(FilteredTreeGridSelections));
    }
  }
}

namespace Rhino.Input.Custom
{
  public partial class GetBaseClass
  {
    readonly HashSet<int> m_varies_options = new HashSet<int>();
    /// <summary>An option shown as varies stands for differing values of several objects.</summary>
    public void SetOptionVaries(int optionIndex, bool varies) { if (varies) m_varies_options.Add(optionIndex); else m_varies_options.Remove(optionIndex); }
  }
}

namespace Rhino
{
  public static partial class RhinoMath
  {
    public static bool EpsilonEquals(double x, double y, double epsilon) => Math.Abs(x - y) <= epsilon;
  }
}

namespace Rhino.Resources
{
  public static partial class ResourceIds
  {
    public const string Tabs_TabClippingPlaneSvg = "Tabs_TabClippingPlane.svg";
    public const string ViewportGridPng = "ViewportGrid.png";
    public const string ViewLayoutPng = "ViewLayout.png";
    public const string PropClippingPlaneIco = "PropClippingPlane.ico";
    public const string UsertextFullPng = "UsertextFull.png";
  }
}

// Stand-in for the host application's SDK: section styles, section behaviour of views and the
// clipping participation of objects and layers. Values are kept on the attributes and layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.DocObjects
{
  public enum ViewSectionBehavior { ClipAndSection = 0, SectionOnly = 1 }
  public enum ObjectSectionAttributesSource { FromLayer = 0, FromObject = 1, FromParent = 2, FromSectioner = 3 }
  public enum ObjectSectionFillRule { ClosedCurves = 0, SolidObjects = 1 }
  public enum ObjectClipParticipationSource { FromLayer = 0, FromObject = 1, FromParent = 2 }

  /// <summary>How cut objects show: boundary linetype, fill rule and hatch.</summary>
  public partial class SectionStyle
  {
    public string Name { get; set; } = "";
    public ObjectSectionFillRule SectionFillRule { get; set; }
    public int HatchIndex { get; set; } = -1;
    public double HatchScale { get; set; } = 1;
    public Linetype BoundaryLinetype { get; private set; }
    public void SetBoundaryLinetype(Linetype linetype) => BoundaryLinetype = linetype;
    internal SectionStyle Copy() => (SectionStyle)MemberwiseClone();
  }

  /// <summary>Which clipping planes clip a thing: all (null list, on), none (off) or a list.</summary>
  public partial class ClipParticipation
  {
    internal bool ForAll = true;
    internal Guid[] Ids;
    internal void All() { ForAll = true; Ids = null; }
    internal void None() { ForAll = false; Ids = null; }
    internal void List(IEnumerable<Guid> ids) { ForAll = false; Ids = ids.ToArray(); }
  }

  public partial class ViewInfo
  {
    public ViewSectionBehavior SectionBehavior { get; set; }
  }

  public partial class ObjectAttributes
  {
    SectionStyle m_section_style;
    ClipParticipation m_clip = new ClipParticipation();
    public ObjectSectionAttributesSource SectionAttributesSource { get; set; }
    public SectionStyle GetCustomSectionStyle() => m_section_style?.Copy();
    public void SetCustomSectionStyle(SectionStyle sectionStyle) => m_section_style = sectionStyle?.Copy();
    public void RemoveCustomSectionStyle() => m_section_style = null;
    public ObjectClipParticipationSource ClipParticipationSource { get; set; }
    public void SetClipParticipationForAll() => m_clip.All();
    public void SetClipParticipationForNone() => m_clip.None();
    public void SetClipParticipationList(IEnumerable<Guid> clippingPlaneIds) => m_clip.List(clippingPlaneIds);
    public void GetClipParticipation(out IEnumerable<Guid> clippingPlaneIds, out bool isParticipatingInAll) { clippingPlaneIds = m_clip.Ids; isParticipatingInAll = m_clip.ForAll; }
  }

  public partial class Layer
  {
    SectionStyle m_section_style;
    ClipParticipation m_clip = new ClipParticipation();
    public SectionStyle GetCustomSectionStyle() => m_section_style?.Copy();
    public void SetCustomSectionStyle(SectionStyle sectionStyle) => m_section_style = sectionStyle?.Copy();
    public void SetClipParticipationForAll() => m_clip.All();
    public void SetClipParticipationForNone() => m_clip.None();
    public void SetClipParticipationList(IEnumerable<Guid> clippingPlaneIds) => m_clip.List(clippingPlaneIds);
    public void GetClipParticipation(out IEnumerable<Guid> clippingPlaneIds, out bool isParticipatingInAll) { clippingPlaneIds = m_clip.Ids; isParticipatingInAll = m_clip.ForAll; }
  }
}

namespace Rhino.Display
{
  public partial class RhinoViewport
  {
    public Rhino.DocObjects.ViewSectionBehavior SectionBehavior { get; private set; }
    /// <summary>Takes the view info's camera and section behaviour.</summary>
    public bool PushViewInfo(Rhino.DocObjects.ViewInfo viewinfo, bool includeTraceImage)
    {
      if (viewinfo == null) return false;
      // Only the section behaviour is taken in this stub. The camera stays as it was and
      // includeTraceImage is ignored, unlike Rhino, which sets the viewport's projection from the
      // view info.
      SectionBehavior = viewinfo.SectionBehavior;
      return true;
    }
  }
}

namespace Rhino.UI
{
  public static partial class Dialogs
  {
    /// <summary>Lists the layers; the answer is the layer already chosen.</summary>
    public static bool ShowSelectLayerDialog(ref int layerIndex, string dialogTitle, bool showNewLayerButton, bool showSetCurrentButton, ref bool initialSetCurrentState)
    {
      // No dialog is shown in this stub, and layerIndex and initialSetCurrentState stay as given.
      // True comes back only when layerIndex names an existing layer, unlike Rhino, where the user
      // picks the layer.
      var doc = RhinoDoc.ActiveDoc;
      if (doc == null || doc.Layers.FindIndex(layerIndex) == null) return false;
      RhinoApp.WriteLine($"{dialogTitle}: {string.Join(", ", doc.Layers.Select(l => l.Name))}");
      return true;
    }
  }
}

namespace Rhino.DocObjects
{
  public partial class Linetype
  {
    /// <summary>Replaces the pattern: lengths alternate dash and gap, starting with a dash.</summary>
    public bool SetSegments(IEnumerable<double> segments)
    {
      m_segments.Clear();
      var solid = true;
      foreach (var s in segments) { m_segments.Add((s, solid)); solid = !solid; }
      return true;
    }
  }
}

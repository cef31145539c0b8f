// Stand-in for the host application's SDK: status bar progress meter, list box dialog, view
// infos, toolbar icons, dock sites, the properties editor panel and the viewport control that the
// developer test commands use. Values are kept and printed; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.Display;

namespace Rhino
{
  public partial class PersistentSettings
  {
    public static PersistentSettings FromPlugInId(Guid pluginId) => PlugIns.PlugIn.GetPluginSettings(pluginId, false);
  }
}

namespace Rhino.DocObjects
{
  public partial class ViewInfo : IDisposable
  {
    /// <summary>
    /// Dispose releases nothing in this stub, unlike the host's ViewInfo, which wraps native memory
    /// that Dispose frees.
    /// </summary>
    public void Dispose() { }
  }

  public partial class ViewportInfo
  {
    public bool IsReflected { get; private set; }
    public bool ChangeToParallelReflectedProjection() { IsParallelProjection = true; IsReflected = true; return true; }
  }
}

namespace Rhino.Display
{
  public partial class RhinoViewport
  {
    /// <summary>Takes the projection and the camera of a viewport info.</summary>
    public bool SetViewProjection(DocObjects.ViewportInfo projection, bool updateTargetLocation)
    {
      // Only the projection kind and the three camera vectors are copied, and updateTargetLocation
      // is ignored; the host's method takes the whole viewport projection, frustum included, and
      // can move the target location.
      IsParallelProjection = projection.IsParallelProjection;
      (CameraLocation, CameraDirection, CameraUp) = (projection.CameraLocation, projection.CameraDirection, projection.CameraUp);
      return true;
    }
  }
}

namespace Rhino.UI
{
  /// <summary>The host's status bar: the progress meter's state is kept and printed.</summary>
  public static partial class StatusBar
  {
    static int g_lower, g_upper, g_position;
    public static bool ProgressMeterShown { get; private set; }
    /// <summary>
    /// Nothing is drawn and embedLabel and showPercentComplete are ignored; the label and range go
    /// to the command line, where the host would show a meter in the status bar.
    /// </summary>
    public static int ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete)
    {
      g_lower = lowerLimit; g_upper = upperLimit; g_position = lowerLimit; ProgressMeterShown = true;
      RhinoApp.WriteLine($"Progress: {label} ({lowerLimit}-{upperLimit})");
      return 1;
    }
    public static int ShowProgressMeter(uint docSerialNumber, int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete) => ShowProgressMeter(lowerLimit, upperLimit, label, embedLabel, showPercentComplete);
    public static int UpdateProgressMeter(int position, bool absolute) { g_position = Math.Max(g_lower, Math.Min(g_upper, absolute ? position : g_position + position)); return g_position; }
    public static int UpdateProgressMeter(uint docSerialNumber, string label, int position, bool absolute) => UpdateProgressMeter(position, absolute);
    public static void HideProgressMeter() => ProgressMeterShown = false;
    public static void HideProgressMeter(uint docSerialNumber) => HideProgressMeter();
  }

  public static partial class Dialogs
  {
    /// <summary>Prints the items; the answer is the first one.</summary>
    public static object ShowListBox(string title, string message, System.Collections.IList items)
    {
      RhinoApp.WriteLine($"{title}: {message}");
      foreach (var item in items) RhinoApp.WriteLine($"  {item}");
      // No dialog opens: the first item comes back at once, or null for an empty list, where the
      // host's dialog returns the item the user picks or null on cancel.
      return items.Count > 0 ? items[0] : null;
    }
  }
}

namespace Rhino.UI.Controls
{
  public static partial class RhinoLayout
  {
    public static void DisablePanelColorStyling(Control control) { }
  }
}

namespace Rhino.UI.Internal.TabPanels
{
  public partial class TabPanelDockSites
  {
    public static TabPanelDockSites FindOrCreate(RhinoDoc doc) => FromDocument(doc);
    public TabPanelDockSite Left => FromControlBarDockLocation(ControlBarDockLocation.Left);
    public TabPanelDockSite Right => FromControlBarDockLocation(ControlBarDockLocation.Right);
    public TabPanelDockSite Bottom => FromControlBarDockLocation(ControlBarDockLocation.Bottom);
  }

  /// <summary>A toolbar icon held as vector data.</summary>
  public partial class VectorImageController
  {
    public Guid Id { get; internal set; }
  }

  public partial class VectorImageCollection
  {
    readonly Dictionary<Guid, VectorImageController> m_items = new Dictionary<Guid, VectorImageController>();
    public int Count => m_items.Count;
    public void Iterate(Action<Guid, VectorImageController> action) { foreach (var kv in m_items.ToArray()) action(kv.Key, kv.Value); }
  }

  public partial class ToolBarFileController
  {
    public VectorImageCollection Icons { get; } = new VectorImageCollection();
  }
}

namespace Rhino.UI.ObjectProperties
{
  /// <summary>The host's properties panel made of .NET pages: lists the selected objects.</summary>
  [System.Runtime.InteropServices.Guid("2F5C7A1E-3B8D-4E69-A0F4-7D1C2B3E4F50")]
  public partial class PropertiesEditorPanel : Panel
  {
    public static void Register()
    {
      if (!Panels.Registered.ContainsKey(typeof(PropertiesEditorPanel).GUID))
        Panels.RegisterPanel(null, typeof(PropertiesEditorPanel), "Properties", (System.Drawing.Icon)null, PanelType.PerDoc);
    }
    public PropertiesEditorPanel()
    {
      var doc = RhinoDoc.ActiveDoc;
      Content = new Label { Text = $"{doc?.Objects.GetSelectedObjects(false, false).Count() ?? 0} object(s) selected" };
    }
  }
}

namespace Rhino.UI.Controls
{
  /// <summary>An Eto control showing a viewport of the active document.</summary>
  public partial class ViewportControl : Drawable
  {
    public ViewportControl(string title) { Title = title; Viewport = RhinoDoc.ActiveDoc?.Views.ActiveView?.ActiveViewport; }
    public string Title { get; }
    public RhinoViewport Viewport { get; }
  }
}

namespace Rhino.Display
{
  public partial class DisplayPipelineAttributes
  {
    public enum GroundPlaneUsages { ByDocument = 0, Custom = 1 }
    public enum LinearWorkflowUsages { ByDocument = 0, Custom = 1 }
    public GroundPlaneUsages GroundPlaneUsage { get; set; }
    public LinearWorkflowUsages LinearWorkflowUsage { get; set; }
    public bool PreProcessColors { get; set; }
    public bool PreProcessTextures { get; set; }
    public float PreProcessGamma { get; set; } = 2.2f;
    public bool PostProcessFrameBuffer { get; set; }
    public bool PostProcessGamma { get; set; }
    public bool FrontFlatShaded { get; set; }
    public bool FrontOverrideObjectColor { get; set; }
    public System.Drawing.Color FrontDiffuse { get; set; } = System.Drawing.Color.White;
    public bool BakeTextures { get; set; } = true;
    public bool FrontOverrideObjectTransparency { get; set; }
    public bool FrontOverrideObjectReflectivity { get; set; }
    public bool BackOverrideObjectTransparency { get; set; }
    public bool BackOverrideObjectReflectivity { get; set; }
  }
}

namespace Rhino.UI.Controls
{
  /// <summary>A rich text area that can show another text in its place until its value changes.</summary>
  public partial class RichTextAreaWithAlternateText : Panel
  {
    bool m_read_only;
    public RichTextAreaWithAlternateText() { Content = RichTextArea; RichTextArea.TextChanged += (s, e) => { if (HideAlternateTextWhenValueChanges) ShowAlternateText = false; }; }
    public RichTextArea RichTextArea { get; } = new RichTextArea();
    public string AlternateText { get; set; } = "";
    public bool ShowAlternateText { get; set; }
    public bool HideAlternateTextWhenValueChanges { get; set; }
    public bool SelectAllOnGotFocus { get; set; }
    public bool ReadOnly { get => m_read_only; set { m_read_only = value; RichTextArea.ReadOnly = value; } }
  }
}

namespace Rhino.UI
{
  /// <summary>Eto's 2d matrices from the host's transforms.</summary>
  public static partial class Transform2d
  {
    public static Eto.Drawing.IMatrix FromTransform(Rhino.Geometry.Transform xform) => Eto.Drawing.Matrix.Create((float)xform.M00, (float)xform.M10, (float)xform.M01, (float)xform.M11, (float)xform.M03, (float)xform.M13);
  }
}

namespace Rhino.Render
{
  /// <summary>A decal: a texture projected onto an object.</summary>
  public partial class Decal
  {
    /// <summary>
    /// The value comes from the instance's hash code, so two decals with equal settings get
    /// different values; the host computes a decal's CRC from its settings.
    /// </summary>
    public uint CRC => (uint)GetHashCode();
    public DecalMapping Mapping { get; set; }
    public DecalProjection Projection { get; set; }
    public Rhino.Geometry.Point3d Origin { get; set; }
    public double Transparency { get; set; }
    public Guid TextureInstanceId { get; set; }
    public double Radius { get; set; } = 1;
    public double Height { get; set; } = 1;
    public Rhino.Geometry.Vector3d VectorUp { get; set; } = Rhino.Geometry.Vector3d.ZAxis;
    public Rhino.Geometry.Vector3d VectorAcross { get; set; } = Rhino.Geometry.Vector3d.XAxis;
    public bool MapToInside { get; set; }
    public System.Collections.Generic.List<NamedValue> CustomData() => new System.Collections.Generic.List<NamedValue>();
    /// <summary>
    /// UVBounds and the two sweeps below give fixed full ranges whatever the decal's mapping or
    /// size, where the host reports the decal's own bounds and sweeps.
    /// </summary>
    public void UVBounds(ref double minU, ref double minV, ref double maxU, ref double maxV) { minU = 0; minV = 0; maxU = 1; maxV = 1; }
    public void HorzSweep(out double start, out double end) { start = 0; end = 2 * Math.PI; }
    public void VertSweep(out double start, out double end) { start = -Math.PI / 2; end = Math.PI / 2; }
  }
  public enum DecalMapping { None = -1, Planar = 0, Cylindrical = 1, Spherical = 2, UV = 3 }
  public enum DecalProjection { None = -1, Forward = 0, Backward = 1, Both = 2 }

  /// <summary>A named value.</summary>
  public partial class NamedValue
  {
    public NamedValue(string name, object value) { Name = name; Value = value; }
    public string Name { get; }
    public object Value { get; }
  }

  public partial class Decals : System.Collections.Generic.List<Decal> { }
}

namespace Rhino.DocObjects
{
  public partial class ObjectAttributes
  {
    public Rhino.Render.Decals Decals { get; } = new Rhino.Render.Decals();
  }
}

// Stand-in for the host application's SDK: render contents (textures and materials) with their
// parameters, fields and child slots, simulated textures and materials, and the icons drawn for
// them. Contents keep what is set on them; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.Render
{
  /// <summary>
  /// Keeps render contents as plain managed state: parameters, child slots and children sit in
  /// dictionaries on each content, textures and materials hold only what their setters store, and
  /// native bitmap handles are GCHandles to managed bitmaps that the icon calls read back or swap.
  /// </summary>
  [Flags]
  public enum RenderContentStyles { None = 0, TextureSummary = 1, QuickPreview = 2, PreviewCache = 4, Progressivelyrendered = 8, LocalTextureMapping = 16, GraphDisplay = 32, Adjustment = 128, Fields = 256, ModalEditing = 512, DynamicFields = 1024 }
  public enum TextureProjectionMode { MappingChannel = 0, View = 1, Wcs = 2, Emap = 3, WcsBox = 4, Screen = 5 }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CustomRenderContentAttribute : Attribute
  {
    public CustomRenderContentAttribute(string renderEngineGuid = "", bool imageBased = false, string category = "General", bool isElevated = false, bool isBuiltIn = false, bool isPrivate = false)
    { RenderEngineId = renderEngineGuid; ImageBased = imageBased; Category = category; IsElevated = isElevated; IsBuiltIn = isBuiltIn; IsPrivate = isPrivate; }
    public string RenderEngineId { get; }
    public bool ImageBased { get; set; }
    public string Category { get; set; }
    public bool IsElevated { get; set; }
    public bool IsBuiltIn { get; set; }
    public bool IsPrivate { get; set; }
  }

  /// <summary>A texture, material or environment: named parameters, fields, child contents in slots.</summary>
  public abstract partial class RenderContent
  {
    readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
    readonly Dictionary<string, RenderContent> m_children = new Dictionary<string, RenderContent>();
    readonly Dictionary<string, (bool on, double amount)> m_slots = new Dictionary<string, (bool, double)>();
    public abstract string TypeName { get; }
    public abstract string TypeDescription { get; }
    public RenderContentStyles Styles { get; private set; }
    public Fields.FieldDictionary Fields { get; } = new Fields.FieldDictionary();
    public void ModifyRenderContentStyles(RenderContentStyles stylesToAdd, RenderContentStyles stylesToRemove) => Styles = (Styles | stylesToAdd) & ~stylesToRemove;
    public virtual object GetParameter(string parameterName) => m_parameters.TryGetValue(parameterName, out var v) ? v : Fields.GetValue(parameterName);
    public virtual bool SetParameter(string parameterName, object value) { m_parameters[parameterName] = value; return true; }
    /// <summary>
    /// Always gives a blank bitmap of the asked size, at least 1 by 1, and true, whereas the host's
    /// Icon draws the content's own icon.
    /// </summary>
    public virtual bool Icon(Size size, out Bitmap bitmap) { bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height)); return true; }
    public virtual bool VirtualIcon(Size size, out Bitmap bitmap) { bitmap = null; return false; }
    protected virtual void OnAddUserInterfaceSections() { }
    readonly List<(string caption, int id)> m_sections = new List<(string, int)>();
    public bool AddAutomaticUserInterfaceSection(string caption, int id) { m_sections.Add((caption, id)); return true; }
    public RenderContent FindChild(string childSlotName) => m_children.TryGetValue(childSlotName, out var c) ? c : null;
    public bool SetChild(RenderContent renderContent, string childSlotName) { m_children[childSlotName] = renderContent; return true; }
    public bool ChildSlotOn(string childSlotName) => !m_slots.TryGetValue(childSlotName, out var s) || s.on;
    public double ChildSlotAmount(string childSlotName) => m_slots.TryGetValue(childSlotName, out var s) ? s.amount : 100.0;
    public void SetChildSlotOn(string childSlotName, bool on, ChangeContexts cc) => m_slots[childSlotName] = (on, ChildSlotAmount(childSlotName));
    public void SetChildSlotAmount(string childSlotName, double amount, ChangeContexts cc) => m_slots[childSlotName] = (ChildSlotOn(childSlotName), amount);
    /// <summary>A copy with the same parameters, fields and children.</summary>
    public RenderContent MakeCopy()
    {
      var copy = (RenderContent)Activator.CreateInstance(GetType());
      foreach (var kv in m_parameters) copy.m_parameters[kv.Key] = kv.Value;
      // Children are shared with the original rather than copied, and the copy's Name, Styles and
      // Fields start empty, whereas the host's copy keeps all of the content but its instance id.
      foreach (var kv in m_children) copy.m_children[kv.Key] = kv.Value;
      foreach (var kv in m_slots) copy.m_slots[kv.Key] = kv.Value;
      return copy;
    }
  }

  public abstract partial class RenderTexture : RenderContent
  {
    public enum TextureGeneration { Allow = 0, Disallow = 1, Skip = 2 }
    TextureProjectionMode m_projection = TextureProjectionMode.MappingChannel;
    Vector3d m_repeat = new Vector3d(1, 1, 1), m_rotation;
    public void SetProjectionMode(TextureProjectionMode value, ChangeContexts cc) => m_projection = value;
    public TextureProjectionMode GetProjectionMode() => m_projection;
    public void SetRepeat(Vector3d value, ChangeContexts cc) => m_repeat = value;
    public Vector3d GetRepeat() => m_repeat;
    public void SetRotation(Vector3d value, ChangeContexts cc) => m_rotation = value;
    public Vector3d GetRotation() => m_rotation;
    public virtual (int width, int height, int depth)? PixelSize2 => null;
    public virtual void SimulateTexture(ref SimulatedTexture simulation, TextureGeneration tg, int size = -1, RhinoObject obj = null) { }
  }

  public static partial class RenderTextureExtensions
  {
    /// <summary>The texture as the display and the simple renderer see it, filled by SimulateTexture.
    /// (An extension here, so that the texture classes can still name the SimulatedTexture type.)</summary>
    public static SimulatedTexture SimulatedTexture(this RenderTexture texture, RenderTexture.TextureGeneration tg)
    {
      var simulation = new SimulatedTexture();
      texture.SimulateTexture(ref simulation, tg);
      return simulation;
    }
  }

  public abstract partial class RenderMaterial : RenderContent
  {
    public virtual void SimulateMaterial(ref Material simulation, RenderTexture.TextureGeneration tg) { }
  }

  public partial class SimulatedTexture
  {
    public enum EnvironmentMappingModes { Automatic = 0, Box = 1, LightProbe = 2, Spherical = 3, Cube = 4, VerticalCrossCube = 5, HorizontalCrossCube = 6, Hemispherical = 7 }
    public string Filename { get; set; }
    public Vector2d Repeat { get; set; } = new Vector2d(1, 1);
    public Vector2d Offset { get; set; }
    public double Rotation { get; set; }
    public TextureProjectionMode ProjectionMode { get; set; }
    public int MappingChannel { get; private set; }
    public EnvironmentMappingModes EnvironmentMappingMode { get; private set; }
    public void SetMappingChannelAndProjectionMode(TextureProjectionMode projectionMode, int mappingChannel, EnvironmentMappingModes environmentMappingMode)
    { ProjectionMode = projectionMode; MappingChannel = mappingChannel; EnvironmentMappingMode = environmentMappingMode; }
    public Texture Texture() => string.IsNullOrEmpty(Filename) ? null : new Texture { FileName = Filename };
  }

  public static partial class ChildSlotNames
  {
    public static partial class PhysicallyBased
    {
      public static string FromTextureType(TextureType tt) => "pbr-" + tt.ToString().ToLowerInvariant();
    }
  }
}

namespace Rhino.Render.Fields
{
  public partial class Field
  {
    public string Name { get; internal set; }
    public string Prompt { get; internal set; }
    public object Value { get; set; }
    public bool TreatAsLinear { get; internal set; }
    public double TextureAmountMin { get; set; }
    public double TextureAmountMax { get; set; } = 100;
  }

  public partial class FieldDictionary
  {
    readonly Dictionary<string, Field> m_fields = new Dictionary<string, Field>();
    Field Add(string name, object value, string prompt, bool linear) => m_fields[name] = new Field { Name = name, Value = value, Prompt = prompt, TreatAsLinear = linear };
    public Field AddTextured(string key, Color4f value, string prompt, bool treatAsLinear) => Add(key, value, prompt, treatAsLinear);
    public Field AddTextured(string key, double value, string prompt, bool treatAsLinear) => Add(key, value, prompt, treatAsLinear);
    public Field GetField(string fieldName) => m_fields.TryGetValue(fieldName, out var f) ? f : null;
    internal object GetValue(string name) => GetField(name)?.Value;
    public int Count => m_fields.Count;
  }
}

namespace Rhino.DocObjects
{
  public enum TextureType { None = 0, Bitmap = 1, Diffuse = 1, Bump = 2, Transparency = 3, Opacity = 3, Emap = 86, PBR_BaseColor = 1, PBR_Subsurface = 10, PBR_SubsurfaceScattering = 11, PBR_SubsurfaceScatteringRadius = 12, PBR_Metallic = 13, PBR_Specular = 14, PBR_SpecularTint = 15, PBR_Roughness = 16, PBR_Anisotropic = 17, PBR_Anisotropic_Rotation = 18, PBR_Sheen = 19, PBR_SheenTint = 20, PBR_Clearcoat = 21, PBR_ClearcoatRoughness = 22, PBR_OpacityIor = 23, PBR_OpacityRoughness = 24, PBR_Emission = 25, PBR_AmbientOcclusion = 26, PBR_Displacement = 28, PBR_ClearcoatBump = 29, PBR_Alpha = 30 }

  public partial class Texture
  {
    double[] m_blend = { 1, 0, 0, 0, 0 };
    public string FileName { get; set; }
    public bool Enabled { get; set; } = true;
    public void GetAlphaBlendValues(out double constant, out double a0, out double a1, out double a2, out double a3)
    { constant = m_blend[0]; a0 = m_blend[1]; a1 = m_blend[2]; a2 = m_blend[3]; a3 = m_blend[4]; }
    public void SetAlphaBlendValues(double constant, double a0, double a1, double a2, double a3) => m_blend = new[] { constant, a0, a1, a2, a3 };
  }

  public partial class Material
  {
    readonly Dictionary<TextureType, Texture> m_textures = new Dictionary<TextureType, Texture>();
    public bool SetTexture(Texture texture, TextureType which) { m_textures[which] = texture; return true; }
    public Texture GetTexture(TextureType which) => m_textures.TryGetValue(which, out var t) ? t : null;
  }
}

namespace Rhino.Runtime.InteropWrappers
{
  /// <summary>A device-independent bitmap of the host's core: here a managed bitmap behind a handle.</summary>
  public static partial class RhinoDib
  {
    public static Bitmap ToBitmap(IntPtr pRhinoDib, bool delete)
    {
      if (pRhinoDib == IntPtr.Zero) return null;
      var handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(pRhinoDib);
      var bitmap = handle.Target as Bitmap;
      if (delete) handle.Free();
      return bitmap;
    }
  }
}

namespace Rhino.UI
{
  public static partial class DrawingUtilities
  {
    /// <summary>The host's icons are not here: a blank bitmap of the asked size.</summary>
    public static Bitmap BitmapFromIconResource(string resourceName, Size bitmapSize, System.Reflection.Assembly assembly) => new Bitmap(Math.Max(1, bitmapSize.Width), Math.Max(1, bitmapSize.Height));
  }
}

public static partial class UnsafeNativeMethods
{
  public static IntPtr CRhinoDib_New() => System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(new Bitmap(1, 1)));
  /// <summary>The host's built-in icons are not here: the bitmap is resized to a blank one of the asked size.</summary>
  public static bool Rdk_Globals_RhRdkDibIcon(uint iconId, int width, int height, IntPtr pRhinoDib)
  {
    if (pRhinoDib == IntPtr.Zero) return false;
    var handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(pRhinoDib);
    handle.Target = new Bitmap(Math.Max(1, width), Math.Max(1, height));
    return true;
  }
}

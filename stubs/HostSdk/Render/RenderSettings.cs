// Stand-in for the host application's SDK: the document's render settings (ground plane,
// skylight, dithering, linear workflow, channels, sun), the render window's channels, custom
// render mesh providers and material import. Values are kept; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino
{
  public partial class RhinoDoc
  {
    Render.RenderSettings m_render_settings;
    /// <summary>The document's render settings; setting it stores a copy.</summary>
    public Render.RenderSettings RenderSettings { get => m_render_settings ??= new Render.RenderSettings(); set => m_render_settings = value?.Duplicate(); }
  }
}

namespace Rhino.Render
{
  public enum BackgroundStyle { SolidColor = 0, WallpaperImage = 1, Gradient = 2, Environment = 3 }

  public partial class RenderSettings
  {
    public enum EnvironmentUsage { Background = 0, Reflection = 1, Skylighting = 2 }
    readonly Dictionary<EnvironmentUsage, bool> m_overrides = new Dictionary<EnvironmentUsage, bool>();
    readonly Dictionary<EnvironmentUsage, Guid> m_environments = new Dictionary<EnvironmentUsage, Guid>();
    public Color BackgroundColorTop { get; set; } = Color.White;
    public Color BackgroundColorBottom { get; set; } = Color.White;
    public BackgroundStyle BackgroundStyle { get; set; }
    public bool TransparentBackground { get; set; }
    public double ImageDpi { get; set; } = 72;
    public Size ImageSize { get; set; } = new Size(640, 480);
    public GroundPlane GroundPlane { get; private set; } = new GroundPlane();
    public Skylight Skylight { get; private set; } = new Skylight();
    public Dithering Dithering { get; private set; } = new Dithering();
    public LinearWorkflow LinearWorkflow { get; private set; } = new LinearWorkflow();
    public RenderChannels RenderChannels { get; private set; } = new RenderChannels();
    public Sun Sun { get; private set; } = new Sun();
    public bool RenderEnvironmentOverride(EnvironmentUsage usage) => m_overrides.TryGetValue(usage, out var v) && v;
    public void SetRenderEnvironmentOverride(EnvironmentUsage usage, bool on) => m_overrides[usage] = on;
    public Guid RenderEnvironmentId(EnvironmentUsage usage) => m_environments.TryGetValue(usage, out var id) ? id : Guid.Empty;
    public void SetRenderEnvironmentId(EnvironmentUsage usage, Guid id) => m_environments[usage] = id;
    public RenderSettings Duplicate()
    {
      var copy = (RenderSettings)MemberwiseClone();
      copy.GroundPlane = (GroundPlane)GroundPlane.Copy();
      copy.Skylight = (Skylight)Skylight.Copy();
      copy.Dithering = (Dithering)Dithering.Copy();
      copy.LinearWorkflow = (LinearWorkflow)LinearWorkflow.Copy();
      copy.RenderChannels = (RenderChannels)RenderChannels.Copy();
      copy.Sun = (Sun)Sun.Copy();
      return copy;
    }
  }

  /// <summary>A group of render settings that the document copies as a whole.</summary>
  public abstract partial class DocumentOrFreeFloatingBase
  {
    internal object Copy() => MemberwiseClone();
    /// <summary>
    /// BeginChange is empty and EndChange always returns true in this stub, so setters take effect
    /// at once. In RhinoCommon these calls bracket a change to document-owned settings, and
    /// EndChange commits it.
    /// </summary>
    public void BeginChange(RenderContent.ChangeContexts changeContext) { }
    public bool EndChange() => true;
  }

  public partial class GroundPlane : DocumentOrFreeFloatingBase
  {
    public bool Enabled { get; set; }
    public bool ShowUnderside { get; set; }
    public bool AutoAltitude { get; set; } = true;
    public double Altitude { get; set; }
    public bool ShadowOnly { get; set; } = true;
    public bool TextureOffsetLocked { get; set; }
    public Vector2d TextureOffset { get; set; }
    public bool TextureSizeLocked { get; set; } = true;
    public Vector2d TextureSize { get; set; } = new Vector2d(1, 1);
    public double TextureRotation { get; set; }
  }

  public partial class Skylight : DocumentOrFreeFloatingBase
  {
    public bool Enabled { get; set; }
    public double ShadowIntensity { get; set; } = 1;
  }

  public partial class Dithering : DocumentOrFreeFloatingBase
  {
    public enum Methods { None = 0, FloydSteinberg = 1, SimpleNoise = 2 }
    public bool Enabled { get; set; }
    public Methods Method { get; set; } = Methods.FloydSteinberg;
  }

  public partial class LinearWorkflow : DocumentOrFreeFloatingBase
  {
    public bool PreProcessColors { get; set; }
    public bool PreProcessTextures { get; set; }
    public bool PostProcessFrameBuffer { get; set; }
    public bool PostProcessGammaOn { get; set; }
    public float PostProcessGamma { get; set; } = 2.2f;
    public float PreProcessGamma { get; set; } = 2.2f;
  }

  public partial class RenderChannels : DocumentOrFreeFloatingBase
  {
    public enum Modes { Automatic = 0, Custom = 1 }
    public Modes Mode { get; set; }
    public Guid[] CustomList { get; set; } = new Guid[0];
  }

  /// <summary>The sun: place on earth, time, and whether it lights the scene.</summary>
  public partial class Sun : DocumentOrFreeFloatingBase
  {
    public enum Accuracies { Minimum = 0, Maximum = 1 }
    DateTime m_utc = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc);
    public bool Enabled { get; set; }
    public Accuracies Accuracy { get; set; }
    public bool DaylightSavingOn { get; set; }
    public int DaylightSavingMinutes { get; set; } = 60;
    public double TimeZone { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double North { get; set; } = 90;
    public double Intensity { get; set; } = 1;
    double OffsetHours => TimeZone + (DaylightSavingOn ? DaylightSavingMinutes / 60.0 : 0);
    /// <summary>Local times are the sun's own time zone's, not the machine's.</summary>
    public void SetDateTime(DateTime time, DateTimeKind kind) => m_utc = kind == DateTimeKind.Utc ? time : time.AddHours(-OffsetHours);
    public DateTime GetDateTime(DateTimeKind kind) => kind == DateTimeKind.Utc ? m_utc : DateTime.SpecifyKind(m_utc.AddHours(OffsetHours), kind);
  }

  public partial class RenderContent
  {
    public enum ChangeContexts { UI = 0, Drop = 1, AutoUI = 2, Program = 3, Ignore = 4, Tree = 5, Undo = 6, FieldInit = 7, Serialize = 8, RealTimeUI = 9 }
    [Flags]
    public enum ContentInstanceBrowserButtons { None = 0, OK = 1, Cancel = 2, Apply = 4, Help = 8 }
    /// <summary>The host's content browser: nothing is picked, the instance stays as it was.</summary>
    public static bool ShowContentInstanceBrowser(RhinoDoc document, ref Guid instanceId, RenderContentKind kinds, ContentInstanceBrowserButtons buttons)
    {
      // This stub opens no browser: it only writes a line to the command line and returns true,
      // leaving instanceId as it was passed in. In the host, a modal content browser lets the user
      // pick content.
      RhinoApp.WriteLine($"Content browser ({kinds}; {buttons}): {instanceId}");
      return true;
    }
  }

  [Flags]
  public enum RenderContentKind { None = 0, Material = 1, Environment = 2, Texture = 4 }

  public partial class RenderMaterial
  {
    /// <summary>Imports a material file and assigns it to the layers; fails when the file is missing.</summary>
    public static bool ImportMaterialAndAssignToLayers(RhinoDoc doc, string file, IEnumerable<int> layerIndices)
    {
      // Nothing is imported or assigned in this stub. It checks only for a non-null document, an
      // existing file and that every layer index resolves, then returns true. The host imports the
      // material and assigns it to those layers.
      if (doc == null || !File.Exists(file)) return false;
      foreach (var i in layerIndices)
      {
        var layer = doc.Layers.FindIndex(i);
        if (layer == null) return false;
      }
      return true;
    }
  }

  /// <summary>The render window's channels.</summary>
  public static partial class RenderWindow
  {
    public enum StandardChannels { None = 0, Red = 1, Green = 2, Blue = 4, Alpha = 8, RGBA = 15, Z = 16, NormalX = 32, NormalY = 64, NormalZ = 128 }
    public static Guid ChannelId(StandardChannels channel) => new Guid((int)channel, 0x5C2A, 0x4E1B, 0x9D, 0x3F, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E, 0x6F);
  }
}

namespace Rhino.Render.CustomRenderMeshes
{
  /// <summary>Makes render meshes for objects; the host keeps the providers registered.</summary>
  public abstract partial class RenderMeshProvider : IDisposable
  {
    [Flags]
    public enum Flags { None = 0, Recursive = 1, Preview = 2, PreviewAndStacked = 4 }
    static readonly List<RenderMeshProvider> g_providers = new List<RenderMeshProvider>();
    public abstract string Name { get; }
    public abstract bool HasCustomRenderMeshes(Geometry.MeshType mt, DocObjects.ViewportInfo vp, RhinoDoc doc, Guid objectId, ref Flags flags, PlugIn plugin, Display.DisplayPipelineAttributes attrs);
    public abstract RenderMeshes RenderMeshes(Geometry.MeshType mt, DocObjects.ViewportInfo vp, RhinoDoc doc, Guid objectId, List<DocObjects.InstanceObject> ancestry, ref Flags flags, RenderMeshes previousPrimitives, PlugIn plugin, Display.DisplayPipelineAttributes attrs);
    /// <summary>Registers the provider once; false when it is registered already.</summary>
    public static bool RegisterProvider(RenderMeshProvider provider, PlugIn plugin)
    {
      if (provider == null || g_providers.Contains(provider)) return false;
      g_providers.Add(provider);
      return true;
    }
    public void Dispose() => g_providers.Remove(this);
  }

  /// <summary>The render meshes of one object.</summary>
  public partial class RenderMeshes
  {
    public List<Geometry.Mesh> Meshes { get; } = new List<Geometry.Mesh>();
  }
}

// Stand-in for the host application's SDK: the document's animation properties, the realtime
// display mode of a view, the sun of the document's lights and the advanced settings the
// animation recorder reads. Values are kept.
using System;
using System.IO;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  /// <summary>What the animation recorder records: camera and target points per frame, and where to.</summary>
  public partial class AnimationProperties
  {
    public enum CaptureTypes { path = 0, turntable = 1, flythrough = 2, day_animation = 3, sun_animation = 4, none = 5 }
    public CaptureTypes CaptureType { get; set; } = CaptureTypes.none;
    public string AnimationName { get; set; } = "Animation";
    public string FileExtension { get; set; } = "png";
    public string FolderName { get; set; } = "";
    public string HtmlFileName { get; set; } = "Animation.html";
    public string HtmlFullPath => Path.Combine(FolderName ?? "", HtmlFileName ?? "");
    public string ViewportName { get; set; } = "Perspective";
    public int FrameCount { get; set; }
    public int CurrentFrame { get; set; }
    public Point3d[] CameraPoints { get; set; } = new Point3d[0];
    public Point3d[] TargetPoints { get; set; } = new Point3d[0];
    public Guid CameraPathId { get; set; }
    public Guid TargetPathId { get; set; }
    public Guid DisplayMode { get; set; }
    public bool RenderFull { get; set; }
    public bool RenderPreview { get; set; }
    public string[] Images { get; set; } = new string[0];
    public string[] Dates { get; set; } = new string[0];
    public int LightIndex { get; set; } = -1;
    internal AnimationProperties Copy() => (AnimationProperties)MemberwiseClone();
  }
}

namespace Rhino
{
  public partial class RhinoDoc
  {
    DocObjects.AnimationProperties m_animation = new DocObjects.AnimationProperties();
    /// <summary>The document's animation properties; reading and writing give copies.</summary>
    public DocObjects.AnimationProperties AnimationProperties { get => m_animation.Copy(); set => m_animation = value?.Copy() ?? new DocObjects.AnimationProperties(); }
  }
}

namespace Rhino.Runtime
{
  public enum AdvancedSetting { DefaultOutputFolder = 0 }
}

namespace Rhino.Runtime.InteropWrappers
{
  public partial class StringHolder
  {
    public string ToStringSafe() => Text ?? string.Empty;
  }
}

namespace Rhino.Display
{
  /// <summary>A view's realtime display mode, which capture can pause.</summary>
  public partial class RealtimeDisplayMode
  {
    public bool Paused { get; set; }
  }

  public partial class RhinoView
  {
    public RealtimeDisplayMode RealtimeDisplayMode => null;
  }

  public partial class DisplayModeDescription
  {
    public static Guid RaytracedId => FindByName("Raytraced")?.Id ?? Guid.Empty;
    public static Guid RenderedId => FindByName("Rendered")?.Id ?? Guid.Empty;
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class LightTable
  {
    public Render.Sun Sun => m_doc.RenderSettings.Sun;
  }
}

namespace Rhino.Geometry
{
  public partial class Light
  {
    public double ShadowIntensity { get; set; } = 1;
  }
}

public static partial class UnsafeNativeMethods
{
  /// <summary>The advanced settings: the default output folder is the stand-in's data folder.</summary>
  public static void CRhAdvancedSettings_GetString(Rhino.Runtime.AdvancedSetting setting, IntPtr value)
  {
    var holder = Rhino.Runtime.InteropWrappers.StringHolder.FromPointer(value);
    if (holder != null && setting == Rhino.Runtime.AdvancedSetting.DefaultOutputFolder) holder.Text = HostSdk.StandInHost.DataFolder;
  }
}

// Stand-in for the host application's SDK: render content names, ids and parents, parameter
// variants, the default material's render material, environments, and the standalone 3dm file
// reader. The stand-in's document files hold no render contents, so a read file has none.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Display;

namespace Rhino.Render
{
  public abstract partial class RenderContent
  {
    public string Name { get; set; }
    public Guid Id { get; internal set; } = Guid.NewGuid();
    public RenderContent Parent { get; internal set; }
    public RenderContent TopLevelParent => Parent?.TopLevelParent ?? this;
  }

  public abstract partial class RenderTexture
  {
    public string Filename { get; set; }
    public DocObjects.Texture ToTexture() => string.IsNullOrEmpty(Filename) ? null : new DocObjects.Texture { FileName = Filename };
  }

  public abstract partial class RenderEnvironment : RenderContent
  {
    public DocObjects.RenderEnvironmentData ToEnvironment() => new DocObjects.RenderEnvironmentData { BackgroundColor = (GetParameter("background-color") as Variant)?.ToColor4f().AsSystemColor() ?? System.Drawing.Color.Black };
  }

  /// <summary>The render material made for a material that has none of its own.</summary>
  sealed class BasicMaterialContent : RenderMaterial
  {
    public override string TypeName => "Custom";
    public override string TypeDescription => "Basic material";
  }

  /// <summary>A parameter value of a render content.</summary>
  public partial class Variant
  {
    readonly object m_value;
    public Variant(Color4f value) { m_value = value; }
    public Color4f ToColor4f() => m_value is Color4f c ? c : Color4f.Black;
    public override string ToString() => m_value?.ToString();
  }

  public partial class SafeFrame : DocumentOrFreeFloatingBase
  {
    public bool Enabled { get; set; }
    public bool FieldsOn { get; set; }
  }

  public partial class RenderSettings
  {
    SafeFrame m_safe_frame;
    public SafeFrame SafeFrame => m_safe_frame ??= new SafeFrame();
    /// <summary>The stand-in has no post effects installed.</summary>
    public IEnumerable<PostEffects.PostEffectData> PostEffects => Enumerable.Empty<PostEffects.PostEffectData>();
  }
}

namespace Rhino.Render.PostEffects
{
  public partial class PostEffectData
  {
    public bool Shown { get; set; }
  }
}

namespace Rhino.DocObjects
{
  public partial class Material
  {
    Render.RenderMaterial m_render_material;
    public static Material DefaultMaterial { get; } = new Material();
    public Render.RenderMaterial RenderMaterial => m_render_material ??= new Render.BasicMaterialContent();
  }

  /// <summary>A document environment (named apart from System.Environment, which the files also import).</summary>
  public partial class RenderEnvironmentData
  {
    public System.Drawing.Color BackgroundColor { get; set; } = System.Drawing.Color.Black;
    public Texture BackgroundImage { get; set; }
    public enum BackgroundProjections { Planar = 0, Spherical = 1, Emap = 2, Box = 3, Automatic = 4, LightProbe = 5, CubeMap = 6, VerticalCrossCubeMap = 7, HorizontalCrossCubeMap = 8, Hemispherical = 9 }
    public BackgroundProjections BackgroundProjection { get; set; }
  }
}

namespace Rhino.FileIO
{
  /// <summary>The render contents of one kind in a 3dm file.</summary>
  public partial class File3dmRenderContents<T> : IEnumerable<T> where T : Render.RenderContent
  {
    internal readonly List<T> Items = new List<T>();
    public T Find(Guid id) => Items.FirstOrDefault(c => c.Id == id);
    public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class File3dmSettings
  {
    public Render.RenderSettings RenderSettings { get; } = new Render.RenderSettings();
  }

  /// <summary>A 3dm file read without a document: the stand-in's document file, written back as read.</summary>
  public partial class File3dm
  {
    byte[] m_bytes;
    public File3dmRenderContents<Render.RenderMaterial> RenderMaterials { get; } = new File3dmRenderContents<Render.RenderMaterial>();
    public File3dmRenderContents<Render.RenderEnvironment> RenderEnvironments { get; } = new File3dmRenderContents<Render.RenderEnvironment>();
    public File3dmRenderContents<Render.RenderTexture> RenderTextures { get; } = new File3dmRenderContents<Render.RenderTexture>();
    public File3dmSettings Settings { get; } = new File3dmSettings();

    /// <summary>Null when the file is missing or is not a document file.</summary>
    public static File3dm Read(string path)
    {
      if (!File.Exists(path)) return null;
      var bytes = File.ReadAllBytes(path);
      using (var r = new BinaryReader(new MemoryStream(bytes)))
      {
        try { if (r.ReadString() != "HOSTSDK-DOCUMENT-1") return null; }
        catch (EndOfStreamException) { return null; }
      }
      return new File3dm { m_bytes = bytes };
    }

    public bool Write(string path, int version)
    {
      if (m_bytes == null || string.IsNullOrEmpty(path)) return false;
      File.WriteAllBytes(path, m_bytes);
      return true;
    }
  }
}

// Stand-in for the host application's SDK: document materials and render materials, their tables,
// built-in render content types, texture mappings per object channel, render meshes and cached
// texture coordinates. Values are kept; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino
{
  public partial class RhinoDoc
  {
    MaterialTable m_materials;
    RenderMaterialTable m_render_materials;
    public MaterialTable Materials => m_materials ??= new MaterialTable(this);
    public RenderMaterialTable RenderMaterials => m_render_materials ??= new RenderMaterialTable();
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class MaterialTable : IEnumerable<Material>
  {
    readonly RhinoDoc m_doc;
    readonly List<Material> m_items = new List<Material>();
    internal MaterialTable(RhinoDoc doc) { m_doc = doc; }
    public int Count => m_items.Count;
    public Material this[int index] => m_items[index];
    /// <summary>Adds a copy and returns its index; the copy keeps the Id unless the table has it already.</summary>
    public int Add(Material material)
    {
      if (material == null) return -1;
      var copy = material.Duplicate();
      if (m_items.Any(m => m.Id == copy.Id)) copy.Id = Guid.NewGuid();
      m_items.Add(copy);
      m_doc.Modified = true;
      return m_items.Count - 1;
    }
    public IEnumerator<Material> GetEnumerator() => m_items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Rhino.DocObjects
{
  public enum TextureProjectionModes { ExplicitMapping = 0, Parametric = 1, Object = 2, Wcs = 3, WcsBox = 4 }

  public partial class Texture
  {
    public TextureProjectionModes ProjectionMode { get; set; }
    public bool WcsProjected => ProjectionMode == TextureProjectionModes.Wcs;
    public bool WcsBoxProjected => ProjectionMode == TextureProjectionModes.WcsBox;
    internal int MappingChannelId { get; set; } = 1;
  }

  public partial class Material
  {
    readonly List<Guid> m_channels = new List<Guid>();
    public Guid Id { get; set; } = Guid.NewGuid();
    public Color DiffuseColor { get; set; } = Color.White;
    public double Reflectivity { get; set; }
    public Texture[] GetTextures() => m_textures.Values.ToArray();
    /// <summary>The 1-based channel that refers to the material id; -1 when it has none and none is added.</summary>
    public int MaterialChannelIndexFromId(Guid materialId, bool bAddIdIfNotPresent)
    {
      var i = m_channels.IndexOf(materialId);
      if (i < 0 && bAddIdIfNotPresent) { m_channels.Add(materialId); i = m_channels.Count - 1; }
      return i < 0 ? -1 : i + 1;
    }
    internal Material Duplicate()
    {
      var copy = new Material { Id = Id, DiffuseColor = DiffuseColor, Reflectivity = Reflectivity };
      foreach (var kv in m_textures) copy.SetTexture(kv.Value, kv.Key);
      copy.m_channels.AddRange(m_channels);
      return copy;
    }
  }

  public enum ObjectMaterialSource { MaterialFromLayer, MaterialFromObject }

  public partial class ObjectAttributes
  {
    public RenderMaterial RenderMaterial { get; set; }
    /// <summary>The document material that the object uses when its source is the object.</summary>
    public int MaterialIndex { get; set; } = -1;
    public ObjectMaterialSource MaterialSource { get; set; }
  }

  public partial class RhinoObject
  {
    readonly Dictionary<int, (TextureMapping mapping, Transform xform)> m_mappings = new Dictionary<int, (TextureMapping, Transform)>();
    public RenderMaterial RenderMaterial { get => Attributes.RenderMaterial; set => Attributes.RenderMaterial = value; }
    /// <summary>The object's own document material, else the render material's simulation, or the default material when the object has none.</summary>
    public Material GetMaterial(bool frontMaterial) => Attributes.MaterialSource == ObjectMaterialSource.MaterialFromObject && Attributes.MaterialIndex >= 0
      ? Document.Materials[Attributes.MaterialIndex]
      : Attributes.RenderMaterial?.ToMaterial(RenderTexture.TextureGeneration.Allow) ?? Material.DefaultMaterial;
    /// <summary>
    /// frontMaterial is ignored in this stub, so front and back give the same render material,
    /// unlike the host, which gives the back-face material when the argument is false.
    /// </summary>
    public RenderMaterial GetRenderMaterial(bool frontMaterial) => Attributes.RenderMaterial;

    /// <summary>Copies of the render meshes. Kernel operation (meshing) done plainly: a mesh is its own
    /// render mesh, breps and extrusions give one mesh per face, a SubD its control net.</summary>
    public Mesh[] GetMeshes(MeshType meshType) => Geometry switch
    {
      Mesh m => new[] { m.DuplicateMesh() },
      Brep b => Mesh.CreateFromBrep(b) ?? new Mesh[0],
      Extrusion e => Mesh.CreateFromBrep(e.ToBrep()) ?? new Mesh[0],
      SubD s => new[] { Mesh.CreateFromSubDControlNet(s) },
      _ => new Mesh[0]
    };

    /// <summary>Channel 1 has a planar mapping on world XY until another is set; other channels have only what is set.</summary>
    public TextureMapping GetTextureMapping(int channel, out Transform objectTransform)
    {
      if (!m_mappings.ContainsKey(channel) && channel == 1) m_mappings[1] = (new TextureMapping(), Transform.Identity);
      var found = m_mappings.TryGetValue(channel, out var v);
      objectTransform = found ? v.xform : Transform.Identity;
      return found ? v.mapping : null;
    }
    public TextureMapping GetTextureMapping(int channel) => GetTextureMapping(channel, out _);
    /// <summary>A null mapping removes the channel.</summary>
    public bool SetTextureMapping(int channel, TextureMapping tm, Transform objectTransform)
    {
      if (tm == null) return m_mappings.Remove(channel);
      m_mappings[channel] = (tm, objectTransform);
      return true;
    }
  }
}

namespace Rhino.Display
{
  public partial struct Color4f
  {
    public static Color4f FromArgb(float a, float r, float g, float b) => new Color4f(r, g, b, a);
  }
}

namespace Rhino.Render
{
  public enum TextureMappingType { None = 0, SurfaceParameters = 1, PlaneMapping = 2, CylinderMapping = 3, SphereMapping = 4, BoxMapping = 5, MeshMappingPrimitive = 6, SurfaceMappingPrimitive = 7, BrepMappingPrimitive = 8 }

  public partial class TextureMapping
  {
    Mesh m_mesh;
    public Guid Id { get; } = Guid.NewGuid();
    public TextureMappingType MappingType => m_mesh != null ? TextureMappingType.MeshMappingPrimitive : TextureMappingType.PlaneMapping;
    public static TextureMapping CreateCustomMeshMapping(Mesh mesh) => mesh == null ? null : new TextureMapping { m_mesh = mesh.DuplicateMesh() };
    public bool TryGetMappingMesh(out Mesh mesh)
    {
      mesh = m_mesh?.DuplicateMesh();
      return mesh != null;
    }
  }

  public partial class CachedTextureCoordinates
  {
    readonly List<Point2d> m_points;
    internal CachedTextureCoordinates(Guid mappingId, List<Point2d> points) { MappingId = mappingId; m_points = points; }
    public Guid MappingId { get; }
    public int Count => m_points.Count;
  }

  public partial class RenderMaterialTable : IEnumerable<RenderMaterial>
  {
    readonly List<RenderMaterial> m_items = new List<RenderMaterial>();
    public int Count => m_items.Count;
    public bool Add(RenderMaterial material)
    {
      if (material == null || m_items.Contains(material)) return false;
      m_items.Add(material);
      return true;
    }
    public IEnumerator<RenderMaterial> GetEnumerator() => m_items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public abstract partial class RenderMaterial
  {
    public enum StandardChildSlots { None = 0, Diffuse = 1, Bump = 2, Opacity = 3, Environment = 4 }
    Material m_basic;

    internal static string SlotName(TextureType tt) => tt switch
    {
      TextureType.Bitmap => "bitmap-texture",
      TextureType.Bump => "bump-texture",
      TextureType.Transparency => "transparency-texture",
      TextureType.Emap => "environment-texture",
      _ => null
    };
    static string SlotName(StandardChildSlots slot) => SlotName(slot switch
    {
      StandardChildSlots.Diffuse => TextureType.Bitmap,
      StandardChildSlots.Bump => TextureType.Bump,
      StandardChildSlots.Opacity => TextureType.Transparency,
      StandardChildSlots.Environment => TextureType.Emap,
      _ => TextureType.None
    }) ?? "";

    /// <summary>A basic material holding a copy of the material; its textures become bitmap textures in the child slots.</summary>
    public static RenderMaterial CreateBasicMaterial(Material material, RhinoDoc doc)
    {
      var m = material?.Duplicate() ?? new Material();
      var rm = new BasicMaterialContent { m_basic = m };
      foreach (TextureType tt in new[] { TextureType.Bitmap, TextureType.Bump, TextureType.Transparency, TextureType.Emap })
        if (m.GetTexture(tt) is Texture t)
          rm.SetChild(new BitmapTextureContent(t), SlotName(tt));
      return rm;
    }

    public Material ToMaterial(RenderTexture.TextureGeneration tg)
    {
      var m = m_basic?.Duplicate() ?? new Material();
      SimulateMaterial(ref m, tg);
      return m;
    }

    public bool GetTextureOnFromUsage(StandardChildSlots slot) => FindChild(SlotName(slot)) != null && ChildSlotOn(SlotName(slot));
    public RenderTexture GetTextureFromUsage(StandardChildSlots slot) => FindChild(SlotName(slot)) as RenderTexture;
  }

  public abstract partial class RenderTexture
  {
    internal int m_mapping_channel = 1;
    public int GetMappingChannel() => m_mapping_channel;
  }

  /// <summary>The built-in bitmap texture, made from a document texture.</summary>
  sealed class BitmapTextureContent : RenderTexture
  {
    public BitmapTextureContent() { }
    internal BitmapTextureContent(Texture t) { Filename = t.FileName; m_mapping_channel = t.MappingChannelId; }
    public override string TypeName => "Bitmap Texture";
    public override string TypeDescription => "Bitmap texture";
  }

  /// <summary>The built-in physically based material: its base colour is the simulation's diffuse colour.</summary>
  sealed class PhysicallyBasedMaterialContent : RenderMaterial
  {
    public override string TypeName => "Physically Based";
    public override string TypeDescription => "Physically based material";
    public override void SimulateMaterial(ref Material simulation, RenderTexture.TextureGeneration tg)
    {
      if (Fields.GetField(ParameterNames.PhysicallyBased.BaseColor)?.Value is Color4f c) simulation.DiffuseColor = c.AsSystemColor();
    }
  }

  public static partial class ContentUuids
  {
    public static Guid PhysicallyBasedMaterialType { get; } = new Guid("5A8D7B9B-CDC9-49DE-8C16-2EF64FB097AB");
  }

  public static partial class ParameterNames
  {
    public static partial class PhysicallyBased
    {
      public const string BaseColor = "pbr-base-color";
    }
  }

  public static partial class RenderContentType
  {
    /// <summary>A new content of a built-in type or of a registered plug-in type; null for an unknown id.</summary>
    public static RenderContent NewContentFromTypeId(Guid typeId, RhinoDoc doc)
    {
      // Of the built-in content types, this stub can create only the physically based material.
      // Any other type id is looked up among the registered plug-in types, so a built-in type such
      // as a bitmap texture gives null here, unlike the host, which creates its built-in contents
      // too.
      if (typeId == ContentUuids.PhysicallyBasedMaterialType) return new PhysicallyBasedMaterialContent();
      var t = RenderContent.RegisteredContentTypes.FirstOrDefault(x => x.GUID == typeId);
      return t == null ? null : (RenderContent)Activator.CreateInstance(t);
    }
  }
}

namespace Rhino.Render.Fields
{
  public partial class FieldDictionary
  {
    public void Set(string key, Color4f value)
    {
      if (GetField(key) is Field f) f.Value = value;
      else Add(key, value, key, false);
    }
  }
}

namespace Rhino.Geometry
{
  public partial class Mesh
  {
    readonly Dictionary<Guid, CachedTextureCoordinates> m_cached_tcs = new Dictionary<Guid, CachedTextureCoordinates>();

    /// <summary>Caches, per mapping, the coordinates that the object's mapping of each texture's channel gives.</summary>
    public void SetCachedTextureCoordinatesFromMaterial(RhinoObject rhinoObject, Material material)
    {
      foreach (var t in material.GetTextures())
      {
        var tm = rhinoObject.GetTextureMapping(t.MappingChannelId, out var xform);
        if (tm == null) continue;
        var copy = DuplicateMesh();
        copy.SetTextureCoordinates(tm, xform, false);
        m_cached_tcs[tm.Id] = new CachedTextureCoordinates(tm.Id, copy.m_texture_coordinates);
      }
    }

    public CachedTextureCoordinates GetCachedTextureCoordinates(RhinoObject rhinoObject, Texture texture)
    {
      var tm = rhinoObject?.GetTextureMapping(texture.MappingChannelId);
      return tm != null && m_cached_tcs.TryGetValue(tm.Id, out var c) ? c : null;
    }
  }
}

// Stand-in for the host application's SDK: block definitions and their placements, block
// attribute fields, file import, the earth anchor point, viewport user strings and native string
// arrays. The tables keep what is added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
  public partial class RhinoDoc
  {
    InstanceDefinitionTable m_idefs;
    public InstanceDefinitionTable InstanceDefinitions => m_idefs ??= new InstanceDefinitionTable(this);
    public EarthAnchorPoint EarthAnchorPoint { get; set; } = new EarthAnchorPoint();
    /// <summary>Adds the objects of a document file to this document.</summary>
    public bool Import(string filePath) => HostSdk.DocumentFile.Read(this, filePath);
  }
}

namespace Rhino.DocObjects
{
  public partial class EarthAnchorPoint
  {
    public double EarthBasepointLatitude { get; set; }
    public double EarthBasepointLongitude { get; set; }
    public double EarthBasepointElevation { get; set; }
    public string Name { get; set; } = "";
  }

  public partial class InstanceDefinition
  {
    internal readonly List<RhinoObject> Objects = new List<RhinoObject>();
    internal InstanceDefinition(RhinoDoc doc, int index) { Document = doc; Index = index; }
    public RhinoDoc Document { get; }
    public int Index { get; }
    public Guid Id { get; } = Guid.NewGuid();
    public string Name { get; internal set; }
    public string Description { get; internal set; }
    public string Url { get; internal set; }
    public string UrlDescription { get; internal set; }
    public bool IsDeleted { get; internal set; }
    public int ObjectCount => Objects.Count;
    public RhinoObject[] GetObjects() => Objects.ToArray();
    public RhinoObject Object(int index) => Objects[index];
    /// <summary>
    /// The wheretoLook argument is ignored here, so the result is always the instance objects in
    /// the document whose reference points straight at this definition. In RhinoCommon the argument
    /// chooses whether nested references and references from other definitions count too.
    /// </summary>
    public InstanceObject[] GetReferences(int wheretoLook) => Document.Objects.OfType<InstanceObject>().Where(o => o.InstanceDefinition == this).ToArray();
  }

  public partial class InstanceObject : RhinoObject
  {
    public InstanceReferenceGeometry InstanceReferenceGeometry => Geometry as InstanceReferenceGeometry;
    public InstanceDefinition InstanceDefinition => Document?.InstanceDefinitions.FindId(InstanceReferenceGeometry?.ParentIdefId ?? Guid.Empty);
    public Transform InstanceXform => InstanceReferenceGeometry?.Xform ?? Transform.Identity;
    /// <summary>
    /// Here the insertion point is the minimum corner of the reference's bounding box, unlike
    /// RhinoCommon, where it is the definition's base point carried into world coordinates by the
    /// instance transform. The two differ whenever the geometry does not start at the base point or
    /// the block is rotated.
    /// </summary>
    public Point3d InsertionPoint => InstanceReferenceGeometry?.GetBoundingBox(true).Min ?? Point3d.Origin;
  }

  public partial class RhinoObject
  {
    static partial void CreateMoreCore(GeometryBase geometry, ref RhinoObject obj)
    {
      if (geometry is InstanceReferenceGeometry) obj = new InstanceObject();
    }
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
  {
    readonly RhinoDoc m_doc;
    readonly List<InstanceDefinition> m_items = new List<InstanceDefinition>();
    internal InstanceDefinitionTable(RhinoDoc doc) { m_doc = doc; }
    public int Count => m_items.Count;
    public InstanceDefinition this[int index] => index >= 0 && index < m_items.Count ? m_items[index] : null;
    public IEnumerator<InstanceDefinition> GetEnumerator() => m_items.Where(d => !d.IsDeleted).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public InstanceDefinition Find(string instanceDefinitionName) => this.FirstOrDefault(d => string.Equals(d.Name, instanceDefinitionName, StringComparison.OrdinalIgnoreCase));
    public InstanceDefinition FindId(Guid id) => this.FirstOrDefault(d => d.Id == id);
    public InstanceDefinition[] GetList(bool ignoreDeleted) => m_items.Where(d => !ignoreDeleted || !d.IsDeleted).ToArray();

    /// <summary>Adds a definition holding the geometry, moved so that the base point is its origin.</summary>
    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
    {
      if (string.IsNullOrWhiteSpace(name) || Find(name) != null) return -1;
      var idef = new InstanceDefinition(m_doc, m_items.Count) { Name = name, Description = description };
      var attrs = attributes?.ToList() ?? new List<ObjectAttributes>();
      var i = 0;
      foreach (var g in geometry ?? Enumerable.Empty<GeometryBase>())
      {
        var copy = g.Duplicate();
        copy.Transform(Transform.Translation(Point3d.Origin - basePoint));
        var obj = RhinoObject.Create(copy);
        obj.m_doc = m_doc;
        obj.Id = Guid.NewGuid();
        obj.Attributes = (i < attrs.Count ? attrs[i]?.Duplicate() : null) ?? new ObjectAttributes();
        obj.Attributes.Mode = ObjectMode.InstanceDefinitionObject;
        idef.Objects.Add(obj);
        i++;
      }
      m_items.Add(idef);
      m_doc.Modified = true;
      return idef.Index;
    }
    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry) => Add(name, description, basePoint, geometry, null);

    public bool Modify(int idefIndex, string newName, string newDescription, bool quiet)
    {
      var idef = this[idefIndex];
      if (idef == null || string.IsNullOrWhiteSpace(newName)) return false;
      var other = Find(newName);
      if (other != null && other != idef) return false;
      idef.Name = newName;
      idef.Description = newDescription;
      m_doc.Modified = true;
      return true;
    }
    public bool Modify(InstanceDefinition idef, string newName, string newDescription, bool quiet) => Modify(idef?.Index ?? -1, newName, newDescription, quiet);
    public bool ModifyUrl(int idefIndex, string url, string urlDescription)
    {
      var idef = this[idefIndex];
      if (idef == null) return false;
      idef.Url = url;
      idef.UrlDescription = urlDescription;
      return true;
    }
  }

  public partial class ObjectTable
  {
    public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform) => AddInstanceObject(instanceDefinitionIndex, instanceXform, null);
    public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
    {
      var idef = m_doc.InstanceDefinitions[instanceDefinitionIndex];
      return idef == null ? Guid.Empty : Add(new InstanceReferenceGeometry(idef.Id, instanceXform), attributes);
    }
  }
}

namespace Rhino.Display
{
  public partial class RhinoViewport
  {
    readonly System.Collections.Specialized.NameValueCollection m_user_strings = new System.Collections.Specialized.NameValueCollection();
    public bool SetUserString(string key, string value)
    {
      if (string.IsNullOrEmpty(key)) return false;
      if (value == null) m_user_strings.Remove(key); else m_user_strings[key] = value;
      return true;
    }
    public string GetUserString(string key) => m_user_strings[key];
    public System.Collections.Specialized.NameValueCollection GetUserStrings() => new System.Collections.Specialized.NameValueCollection(m_user_strings);
  }
}

namespace Rhino.Runtime
{
  /// <summary>Text fields: formulas %&lt;Function("arg", ...)&gt;% in text.</summary>
  public static partial class TextFields
  {
    public partial class InstanceAttributeField
    {
      public InstanceAttributeField(string key, string prompt, string defaultValue) { Key = key; Prompt = prompt; DefaultValue = defaultValue; }
      public string Key { get; }
      public string Prompt { get; }
      public string DefaultValue { get; }
    }

    static readonly Regex g_attribute = new Regex(@"%<\s*BlockAttributeText\(\s*""([^""]*)""\s*(?:,\s*""([^""]*)""\s*)?(?:,\s*""([^""]*)""\s*)?\)\s*>%");

    /// <summary>The block attribute fields in the texts of the definition's objects, in order.</summary>
    public static InstanceAttributeField[] GetInstanceAttributeFields(InstanceDefinition instanceDefinition)
    {
      var fields = new List<InstanceAttributeField>();
      foreach (var obj in instanceDefinition?.GetObjects() ?? new RhinoObject[0])
      {
        var text = (obj.Geometry as TextDot)?.Text;
        if (text == null) continue;
        foreach (Match m in g_attribute.Matches(text))
          fields.Add(new InstanceAttributeField(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value));
      }
      return fields.ToArray();
    }
  }
}

namespace Rhino.Runtime.InteropWrappers
{
  public partial class ClassArrayString
  {
    public void Add(string s) => Items.Add(s);
  }
}

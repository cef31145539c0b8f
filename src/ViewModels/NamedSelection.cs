using System;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Commands.ViewModels
{
  /// <summary>
  /// A saved selection: its standard objects grouped by type, its grips and its sub-objects.
  /// Serialized with BinaryFormatter into NamedSelectionsViewModel.ArchiveBytes.
  /// </summary>
  [Serializable]
  public class NamedSelection
  {
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>Id of the selection this one was copied from.</summary>
    public Guid ParentId { get; set; }
    public string Name { get; set; } = string.Empty;
    public int ItemCount { get; set; }
    public int TreeIndex { get; set; }
    public bool IsDeleted { get; set; }
    public List<NsStandardObject> StandardObjectTypes { get; set; } = new List<NsStandardObject>();
    public NsGrips Grips { get; set; } = new NsGrips();
    public List<NsSubObject> SubObjects { get; set; } = new List<NsSubObject>();
  }

  /// <summary>The objects of one type in a named selection.</summary>
  [Serializable]
  public class NsStandardObject
  {
    public string LocalName { get; set; } = string.Empty;
    public ObjectType ObjectType { get; set; }
    public List<NsGridChildObject> Objects { get; } = new List<NsGridChildObject>();
  }

  /// <summary>The grips of a named selection.</summary>
  [Serializable]
  public class NsGrips
  {
    public string LocalName { get; set; } = "Grips";
    public List<NsGridChildObject> GripList { get; } = new List<NsGridChildObject>();
  }

  /// <summary>The sub-objects of one component type in a named selection.</summary>
  [Serializable]
  public class NsSubObject
  {
    public string LocalName { get; set; } = string.Empty;
    public ComponentIndexType ComponentIndexType { get; set; }
    public List<NsGridChildObject> SubObjectChildren { get; } = new List<NsGridChildObject>();
  }

  /// <summary>One member of a named selection: an object, a grip of an object or a component of an object.</summary>
  [Serializable]
  public class NsGridChildObject
  {
    public NsGridChildObject() { }

    public NsGridChildObject(Guid id)
    {
      Id = id;
    }

    public NsGridChildObject(Guid id, ComponentIndex componentIndex)
    {
      Id = id;
      ComponentIndex = componentIndex;
      ComponentIndexType = componentIndex.ComponentIndexType;
    }

    /// <summary>A grip: Id is the owner object's id.</summary>
    public NsGridChildObject(Guid ownerId, int gripIndex, GripType gripType, Guid gripId)
    {
      Id = ownerId;
      GripIndex = gripIndex;
      GripType = gripType;
      GripId = gripId;
      ObjectType = ObjectType.Grip;
    }

    public Guid Id { get; set; }
    public ObjectType ObjectType { get; set; }
    public bool IsDeleted { get; set; }
    public ComponentIndex ComponentIndex { get; set; } = ComponentIndex.Unset;
    public ComponentIndexType ComponentIndexType { get; set; }
    public int GripIndex { get; set; } = -1;
    public GripType GripType { get; set; }
    public Guid GripId { get; set; }
  }

  /// <summary>
  /// Lets the binary formatter build only the types that a saved list of named selections holds, so
  /// that the bytes read from a document file make no other object.
  /// </summary>
  sealed class NamedSelectionsBinder : System.Runtime.Serialization.SerializationBinder
  {
    static readonly Type[] g_types =
    {
      typeof(List<NamedSelection>), typeof(NamedSelection), typeof(List<NsStandardObject>), typeof(NsStandardObject), typeof(NsGrips),
      typeof(List<NsSubObject>), typeof(NsSubObject), typeof(List<NsGridChildObject>), typeof(NsGridChildObject),
      typeof(Guid), typeof(ObjectType), typeof(ComponentIndex), typeof(ComponentIndexType), typeof(GripType)
    };

    public override Type BindToType(string assemblyName, string typeName)
    {
      foreach (var type in g_types)
      {
        if (type.FullName == typeName)
          return type;
      }
      throw new System.Runtime.Serialization.SerializationException(typeName);
    }
  }

  /// <summary>A row of the named selections tree: a named selection or one of its parts.</summary>
  public class NsGridItem : Eto.Forms.TreeGridItem
  {
    public NamedSelection NamedSelection { get; set; }
    public Eto.Drawing.Image Bitmap { get; set; }
    public string Name => NamedSelection?.Name;
    public string Count => NamedSelection?.ItemCount.ToString();
  }

  /// <summary>
  /// Kept on an object that belongs to named selections, so that copies of the object can be
  /// added to copies of those selections.
  /// </summary>
  [System.Runtime.InteropServices.Guid("7A3F5C2E-1B64-4E0A-9D0B-6C1E2F3A4B5D")]
  public class NamedSelectionsUserData : Rhino.DocObjects.Custom.UserData
  {
    public Guid NamedSelectionObjectId { get; set; }
    public IEnumerable<Guid> NamedSelectionReferences { get; set; } = new List<Guid>();

    public override string Description => "Named selections";
    public override bool ShouldWrite => true;

    protected override void OnDuplicate(Rhino.DocObjects.Custom.UserData source)
    {
      if (source is NamedSelectionsUserData src)
      {
        NamedSelectionObjectId = src.NamedSelectionObjectId;
        NamedSelectionReferences = new List<Guid>(src.NamedSelectionReferences);
      }
    }

    protected override bool Write(Rhino.FileIO.BinaryArchiveWriter archive)
    {
      archive.WriteGuid(NamedSelectionObjectId);
      var ids = new List<Guid>(NamedSelectionReferences);
      archive.WriteInt(ids.Count);
      foreach (var id in ids)
        archive.WriteGuid(id);
      return true;
    }

    protected override bool Read(Rhino.FileIO.BinaryArchiveReader archive)
    {
      NamedSelectionObjectId = archive.ReadGuid();
      var ids = new List<Guid>();
      var count = archive.ReadInt();
      for (var i = 0; i < count; i++)
        ids.Add(archive.ReadGuid());
      NamedSelectionReferences = ids;
      return true;
    }
  }

  public enum NsDialogResult
  {
    Cancel,
    Append,
    Replace
  }
}

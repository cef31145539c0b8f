using System;
using System.IO;
using System.Linq;
using Commands.Commands.Insert;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI;

namespace Commands.Commands
{
  /// <summary>
  /// The plug-in's part of inserting blocks: a document file dropped on a view becomes a block
  /// placed where it was dropped, and a block's attribute values are asked for and set on a
  /// placed block.
  /// </summary>
  static class InsertCommand
  {
    /// <summary>
    /// Reads the file's objects into a new block named after the file and places one at the drop
    /// point; its attribute values are asked for in the dialog.
    /// </summary>
    public static bool DropFileOnRhino(uint docSerialNumber, IntPtr fileName, double x, double y, double z)
    {
      var doc = RhinoDoc.FromRuntimeSerialNumber(docSerialNumber);
      var path = StringWrapper.GetStringFromPointer(fileName);
      if (doc == null || string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        return false;

      var name = Path.GetFileNameWithoutExtension(path);
      var idef = doc.InstanceDefinitions.Find(name);
      if (idef == null)
      {
        var before = doc.Objects.Select(o => o.Id).ToList();
        if (!doc.Import(path))
          return false;
        var imported = doc.Objects.Where(o => !before.Contains(o.Id)).ToList();
        var index = doc.InstanceDefinitions.Add(name, path, Point3d.Origin, imported.Select(o => o.Geometry), imported.Select(o => o.Attributes));
        foreach (var obj in imported)
          doc.Objects.Delete(obj, true);
        idef = doc.InstanceDefinitions[index];
        if (idef == null)
          return false;
      }

      var id = doc.Objects.AddInstanceObject(idef.Index, Transform.Translation(x, y, z));
      var rc = BlockAttributesPanel.GetAttributeValues(true, idef, out var values);
      if (rc == Result.Success)
        SetValues(doc.Objects.FindId(id) as InstanceObject, values.ToArray());
      RhinoApp.WriteLine(Localization.LocalizeString("Block \"{0}\" inserted.", 1559), idef.Name);
      doc.Views.Redraw();
      return id != Guid.Empty;
    }

    /// <summary>
    /// Asks for the values of the block's attribute fields, in the dialog or at the command line,
    /// and adds them in field order to the string array. Returns the Result as an int.
    /// </summary>
    public static int GetBlockAttributeValues(uint docSerialNumber, int instanceDefinitionIndex, bool useDialog, IntPtr values)
    {
      var idef = RhinoDoc.FromRuntimeSerialNumber(docSerialNumber)?.InstanceDefinitions[instanceDefinitionIndex];
      var list = ClassArrayString.FromPointer(values);
      if (idef == null || list == null)
        return (int)Result.Failure;
      var rc = BlockAttributesPanel.GetAttributeValues(useDialog, idef, out var answers);
      foreach (var answer in answers)
        list.Add(answer);
      return (int)rc;
    }

    /// <summary>
    /// Stores the values on the placed block, each as user text under its field's key.
    /// </summary>
    public static bool SetBlockAttributeValues(uint docSerialNumber, Guid instanceObjectId, IntPtr values)
    {
      var obj = RhinoDoc.FromRuntimeSerialNumber(docSerialNumber)?.Objects.FindId(instanceObjectId) as InstanceObject;
      var list = ClassArrayString.FromPointer(values);
      return list != null && SetValues(obj, list.ToArray());
    }

    static bool SetValues(InstanceObject obj, string[] values)
    {
      var fields = TextFields.GetInstanceAttributeFields(obj?.InstanceDefinition);
      if (obj == null || fields.Length == 0)
        return false;
      for (var i = 0; i < fields.Length && i < values.Length; i++)
        obj.Attributes.SetUserString(fields[i].Key, values[i] ?? string.Empty);
      return obj.CommitChanges();
    }
  }
}

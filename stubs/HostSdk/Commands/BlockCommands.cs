// Stand-in for the host application's SDK: the host's own commands SelAll and Dot, and its block commands (Block, Insert,
// BlockProperties, DropFile), which call the block hooks that the plug-in hands to the host's core.
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Runtime.InteropWrappers;

namespace HostSdk
{
  static class BlockCommands
  {
    static Delegate Hook(int i) => CommandsUnsafeNativeMethods.Hooks.ElementAtOrDefault(i);

    internal static void Register()
    {
      StandInHost.AddHostCommand("Dot", mode => Dot());
      StandInHost.AddHostCommand("SelAll", mode => SelAll());
      StandInHost.AddHostCommand("Block", mode => Block());
      StandInHost.AddHostCommand("Insert", Insert);
      StandInHost.AddHostCommand("BlockProperties", mode => BlockProperties());
      StandInHost.AddHostCommand("DropFile", mode => DropFile());
    }

    static Result SelAll()
    {
      var objects = RhinoDoc.ActiveDoc.Objects.Where(o => o.IsSelectable()).ToList();
      foreach (var o in objects) o.Select(true);
      RhinoApp.WriteLine($"{objects.Count} object(s) selected.");
      return Result.Success;
    }

    static Result Dot()
    {
      string text = null;
      var rc = RhinoGet.GetString("Dot text", false, ref text);
      if (rc != Result.Success) return rc;
      rc = RhinoGet.GetPoint("Location of dot", false, out var point);
      if (rc != Result.Success) return rc;
      RhinoDoc.ActiveDoc.Objects.AddTextDot(text, point);
      return Result.Success;
    }

    /// <summary>Makes a block definition of the chosen objects and puts one placement in their stead.</summary>
    static Result Block()
    {
      var doc = RhinoDoc.ActiveDoc;
      // The name is asked on the command line and the description is left empty; the host's Block
      // asks for both in its block definition dialog.
      var rc = RhinoGet.GetMultipleObjects("Select objects to define block", false, ObjectType.AnyObject, out var refs);
      if (rc != Result.Success) return rc;
      rc = RhinoGet.GetPoint("Block base point", false, out var basePoint);
      if (rc != Result.Success) return rc;
      string name = null;
      rc = RhinoGet.GetString("Block definition name", false, ref name);
      if (rc != Result.Success) return rc;
      var objects = refs.Select(r => r.Object()).Where(o => o != null).ToList();
      var index = doc.InstanceDefinitions.Add(name, "", basePoint, objects.Select(o => o.Geometry), objects.Select(o => o.Attributes));
      if (index < 0) { RhinoApp.WriteLine($"Unable to define block \"{name}\"."); return Result.Failure; }
      foreach (var o in objects) doc.Objects.Delete(o, true);
      doc.Objects.AddInstanceObject(index, Transform.Translation(basePoint - Point3d.Origin));
      RhinoApp.WriteLine($"Block definition \"{name}\" defined with {objects.Count} object(s).");
      return Result.Success;
    }

    static InstanceDefinition GetBlock(string prompt)
    {
      string name = null;
      if (RhinoGet.GetString(prompt, false, ref name) != Result.Success) return null;
      var idef = RhinoDoc.ActiveDoc.InstanceDefinitions.Find(name);
      if (idef == null) RhinoApp.WriteLine($"Block definition \"{name}\" not found.");
      return idef;
    }

    /// <summary>Places a block; its attribute values are asked for by the plug-in's hook (a dialog, or prompts when scripted).</summary>
    static Result Insert(RunMode mode)
    {
      var doc = RhinoDoc.ActiveDoc;
      var idef = GetBlock("Name of block to insert");
      if (idef == null) return Result.Cancel;
      // Only the name and an insertion point are asked here; the host's Insert also takes scale
      // and rotation and can place the file as a group or as individual objects.
      var rc = RhinoGet.GetPoint("Insertion point", false, out var point);
      if (rc != Result.Success) return rc;
      using var values = new ClassArrayString();
      if (Hook(2) != null)
      {
        rc = (Result)(int)Hook(2).DynamicInvoke(doc.RuntimeSerialNumber, idef.Index, mode == RunMode.Interactive, values.NonConstPointer());
        if (rc != Result.Success && rc != Result.Nothing) return rc;
      }
      var id = doc.Objects.AddInstanceObject(idef.Index, Transform.Translation(point - Point3d.Origin));
      if (values.Count > 0) Hook(3)?.DynamicInvoke(doc.RuntimeSerialNumber, id, values.NonConstPointer());
      var attributes = doc.Objects.FindId(id).Attributes.GetUserStrings();
      RhinoApp.WriteLine($"Block \"{idef.Name}\" inserted" + string.Concat(attributes.AllKeys.Select(k => $", {k}={attributes[k]}")) + ".");
      return Result.Success;
    }

    static Result BlockProperties()
    {
      var idef = GetBlock("Name of block");
      if (idef == null || Hook(0) == null) return Result.Cancel;
      return (bool)Hook(0).DynamicInvoke(RhinoDoc.ActiveDoc.RuntimeSerialNumber, idef.Index) ? Result.Success : Result.Failure;
    }

    /// <summary>A file dropped on a view at the typed point.</summary>
    static Result DropFile()
    {
      string path = null;
      var rc = RhinoGet.GetString("File to drop", false, ref path);
      if (rc != Result.Success) return rc;
      rc = RhinoGet.GetPoint("Drop point", false, out var point);
      if (rc != Result.Success || Hook(1) == null) return Result.Cancel;
      using var name = new StringWrapper(path.Trim('"'));
      return (bool)Hook(1).DynamicInvoke(RhinoDoc.ActiveDoc.RuntimeSerialNumber, name.NonConstPointer, point.X, point.Y, point.Z) ? Result.Success : Result.Failure;
    }
  }
}

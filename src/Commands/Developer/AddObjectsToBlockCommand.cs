/*
 * Lets the user pick one block instance and then more objects, merges copies of those objects into
 * that instance's block definition, and deletes the originals from the document. RunCommand clears
 * m_rejectedBlockInstances and then adds the chosen instance to it. GetObjectFilter is handed to
 * GetMultipleObjects and reads that list, so the chosen instance cannot be picked again. New
 * geometry is duplicated and mapped through the inverse of the instance transform, so it keeps its
 * place when drawn through that instance. Every instance of the definition changes, so a toast
 * reports when there is more than one reference.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  public class AddObjectsToBlockCommand : Rhino.Commands.Command
  {
    #region Private Members

    /// <summary>
    /// Instance ids kept out of the second pick; RunCommand refills it on each run and
    /// GetObjectFilter reads it.
    /// </summary>
    readonly List<Guid> m_rejectedBlockInstances = new List<Guid>();

    #endregion

    public override string EnglishName
    {
      get { return LOC.COMMANDNAME("AddObjectsToBlock"); }
    }

    /// <summary>
    /// GetMultiple(1, 0) requires at least one object and sets no upper limit. Preselection is
    /// disabled, so the prompt is always shown. rhObjects stays null unless the pick succeeds with
    /// at least one object.
    /// </summary>
    private Result GetMultipleObjects(string prompt, GetObjectGeometryFilter filter, out Rhino.DocObjects.ObjRef[] rhObjects)
    {
      rhObjects = null;
      var getObject = new Rhino.Input.Custom.GetObject();

      getObject.SetCommandPrompt(prompt);
      getObject.AcceptNothing(false);
      getObject.SetCustomGeometryFilter(filter);
      getObject.GroupSelect = true;
      getObject.DisablePreSelect();
      getObject.GetMultiple(1, 0);

      var result = getObject.CommandResult();
      if (result == Result.Success && getObject.ObjectCount > 0)
        rhObjects = getObject.Objects();

      getObject.Dispose();
      return result;
    }

    /// <summary>
    /// Rejects an object only when it is an instance object whose id is in
    /// m_rejectedBlockInstances; all other objects pass, including other block instances.
    /// </summary>
    private bool GetObjectFilter(Rhino.DocObjects.RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex)
    {
      return !((rhObject is Rhino.DocObjects.InstanceObject) && m_rejectedBlockInstances.Contains(rhObject.Id));
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The list is a field and survives between runs of the same command object, so it is emptied
      // first.
      if (m_rejectedBlockInstances.Count != 0)
        m_rejectedBlockInstances.Clear();

      //  Ask for a block instance
      Result result;
      Rhino.DocObjects.ObjRef objref;

      result = Rhino.Input.RhinoGet.GetOneObject(Localization.LocalizeString("Select block instance", 2267), false, Rhino.DocObjects.ObjectType.InstanceReference, out objref);
      if (result != Result.Success)
        return result;

      var instance = objref.Object() as Rhino.DocObjects.InstanceObject;
      if (instance == null)
        return Result.Failure;

      var blkdef = instance.InstanceDefinition;
      if (instance == null)
        return Result.Failure;
      // Definitions whose update type is Linked or LinkedAndEmbedded are refused here; only other
      // update types reach the geometry edit.
      if (blkdef.UpdateType == Rhino.DocObjects.InstanceDefinitionUpdateType.Linked || blkdef.UpdateType == Rhino.DocObjects.InstanceDefinitionUpdateType.LinkedAndEmbedded)
      {
        RhinoApp.WriteLine(Localization.LocalizeString("Cannot add objects to embedded and linked block definitions.", 2526));
        return Result.Failure;
      }

      var instanceTransform = instance.InstanceXform;
      Transform invTransform;
      // The inverse carries picked geometry into block space. A singular transform, such as one
      // with zero scale on an axis, has no inverse, so the command fails.
      if (!instanceTransform.TryGetInverse(out invTransform))
        return Result.Failure;

      // Added just before the second pick, so the filter keeps the edited block from being added
      // to its own contents.
      m_rejectedBlockInstances.Add(instance.Id);
      Rhino.DocObjects.ObjRef[] newObjrefs;
      result = GetMultipleObjects(Localization.LocalizeString("Objects to add to block", 2268), GetObjectFilter, out newObjrefs);
      // Any unsuccessful pick, including a failure, is reported as Cancel.
      if (result != Result.Success)
        return Result.Cancel;

      // Parallel lists where geom[i] pairs with attributes[i]; the definition's existing objects
      // come first, then the new ones.
      var geom = new List<GeometryBase>();
      var attributes = new List<Rhino.DocObjects.ObjectAttributes>();
      var rhobjects = instance.InstanceDefinition.GetObjects();
      foreach (var rhobject in rhobjects)
      {
        geom.Add(rhobject.Geometry);
        attributes.Add(rhobject.Attributes);
      }

      foreach (var newobjref in newObjrefs)
      {
        var newgeom = newobjref.Geometry();
        // Duplicated so the transform does not touch the document object's geometry. For example,
        // with an instance translated by (10,0,0), a point picked at (12,0,0) is stored at (2,0,0)
        // and still draws at (12,0,0).
        newgeom = newgeom.Duplicate();
        newgeom.Transform(invTransform);
        geom.Add(newgeom);
        attributes.Add(newobjref.Object().Attributes);
      }

      // Replaces the definition's whole content with the combined lists, which is why the existing
      // objects were copied in first.
      doc.InstanceDefinitions.ModifyGeometry(instance.InstanceDefinition.Index, geom, attributes);
      doc.Objects.UnselectAll();
      // The originals are removed because their copies now live inside the definition.
      foreach (var newobjref in newObjrefs)
        doc.Objects.Delete(newobjref, false);

      var references = instance.InstanceDefinition.GetReferences(0);
      // More than one reference means other instances changed too; with 3 references the toast
      // reads "Geometry added to 3 blocks".
      if (references.Length > 1)
      {
        string label = $"Geometry added to {references.Length} blocks";
        doc.Views.ActiveView.ShowToast(label);
      }
      doc.Objects.Select(new Rhino.DocObjects.ObjRef(instance));
      doc.Views.Redraw();

      return Result.Success;
    }
  }
}

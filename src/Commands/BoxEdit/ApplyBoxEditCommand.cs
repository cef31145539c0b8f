/*
 * Applies transforms staged in public fields to document objects, then resets the fields for the
 * next run. Callers reach the command through the static Instance and fill Objects. They then fill
 * either Xforms, one per object when BLocal is true, or the single Xform, set the copy flags, and
 * run the command. When copying with selection, the run records the next runtime serial number
 * before transforming, so that the objects created afterwards can be found and selected as the
 * copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Commands.Commands.BoxEdit
{
  [CommandStyle(Style.Hidden | Style.ScriptRunner)]
  public class ApplyBoxEditCommand : TransformCommand
  {
    public List<Guid> Objects;
    public List<Transform> Xforms;
    public Transform Xform;
    public bool BLocal;
    public bool BCopy;
    public bool BSelectCopy;

    public ApplyBoxEditCommand()
    {
      Instance = this;

      Objects = new List<Guid>(16);
      Xforms = new List<Transform>(16);
      Xform = Transform.Identity;
      BLocal = true;
      BCopy = false;
      BSelectCopy = false;
    }

    ///<summary>The only instance of the ApplyBoxEditCommand command.</summary>
    public static ApplyBoxEditCommand Instance { get; private set; }

    public override string EnglishName => LOC.COMMANDNAME("ApplyBoxEdit");

    RhinoObject GetObjectAt(RhinoDoc doc, int index)
    {
      if (doc == null)
        return null;
      return doc.Objects.Find(Objects[index]);
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      uint serialNumber = 0;
      if (BCopy && BSelectCopy)
        serialNumber = Rhino.DocObjects.RhinoObject.NextRuntimeSerialNumber;

      int numberOfObjects = Objects.Count;

      if (BLocal)
      {
        // Local mode pairs Objects[i] with Xforms[i]; mismatched counts return Nothing before the
        // reset at the end, so the staged fields stay as they were.
        if (numberOfObjects != Xforms.Count)
          return Result.Nothing;

        for (int i = 0; i < numberOfObjects; ++i)
        {
          // Invalid or identity transforms are skipped, so those objects are neither moved nor
          // copied.
          if (Xforms[i].IsValid && !Xforms[i].IsIdentity)
          {
            var rhino_object = GetObjectAt(doc, i);
            if (null != rhino_object)
            {
              var tol = new TransformObjectList();
              tol.Add(rhino_object);
              TransformObjects(tol, Xforms[i], BCopy, true);
            }
          }
        }
      }
      else
      {
        if (0 == numberOfObjects || !Xform.IsValid || Xform.IsIdentity)
          return Result.Nothing;

        TransformObjectList objList = new TransformObjectList();

        for (int i = 0; i < numberOfObjects; i++)
        {
          var rhino_object = GetObjectAt(doc, i);
          if (null != rhino_object)
            objList.Add(rhino_object);
        }
        TransformObjects(objList, Xform, BCopy, true);
      }

      if (BCopy && BSelectCopy)
      {
        // unselect original geometry
        for (int i = 0; i < numberOfObjects; i++)
        {
          GetObjectAt(doc, i)?.Select(false);
        }

        // select transformed duplicates
        uint end_sn = Rhino.DocObjects.RhinoObject.NextRuntimeSerialNumber;
        // Every serial number in the range from serialNumber up to end_sn belongs to an object
        // created during this run: a start of 100 and an end of 103 selects 100, 101 and 102.
        for (uint i = serialNumber; i < end_sn; ++i)
        {
          var rhino_object = doc.Objects.Find(i);
          if (rhino_object != null && rhino_object.IsSelectable())
            rhino_object.Select();
        }
      }

      // Restores the constructor defaults so a later run does not reuse this run's objects,
      // transforms or flags.
      Objects.Clear();
      Xforms.Clear();
      Xform = Transform.Identity;
      BLocal = true;
      BCopy = false;
      BSelectCopy = false;

      return Result.Success;
    }
  }
}

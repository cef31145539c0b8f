/*
 * Pairs a document object id with a transform and nine points, starting from the identity
 * transform and nine origin points; GetObject returns null for a null document.
 */
using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Collections;

namespace Commands.Commands.BoxEdit
{
  class BoxEditObject
  {
    public Guid Uuid { get; private set; }
    public Transform Xform { get; set; }
    public Point3dList Points { get; set; }

    public RhinoObject GetObject(RhinoDoc doc)
    {
      return doc?.Objects.Find(Uuid);
    }

    public BoxEditObject(Guid id)
    {
      Uuid = id;
      Points = new Point3dList(9);
      Xform = Transform.Identity;
      for (int i = 0; i < 9; i++)
      {
        Points.Add(new Rhino.Geometry.Point3d(0, 0, 0));
      }
    }
  }
}

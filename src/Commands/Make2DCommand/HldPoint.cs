using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
namespace Commands.Commands.Make2DCommand
{
  /// <summary>
  /// This class connects a PointObject to its layer index with
  /// a transform for the object
  /// </summary>
  class HldPoint
  {
    public PointObject Point { get; private set; }
    public uint LayerIndex { get; private set; }
    public Transform Xform { get; private set; }

    /// <summary>
    /// Uses the identity transform when the point needs no extra placement.
    /// </summary>
    public HldPoint(PointObject point, uint layerIndex) : this(point, layerIndex, Transform.Identity) { }
    public HldPoint(PointObject point, uint layerIndex, Transform xform) 
    {
      Point = point;
      LayerIndex = layerIndex;
      Xform = xform;
    }
  }
}

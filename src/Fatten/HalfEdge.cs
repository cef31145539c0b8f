/*
 * Represents one directed side of an edge; it stores only its start node and its twin, so the end
 * node, points, line and direction are all read through the twin's start node, and Twin and
 * StartNode must be set before any getter runs.
 */
using Rhino.Geometry;

namespace Fatten
{
    /// <summary>
    /// HalfEdge provides interface to easily query all related half-edges, end node, etc.
    /// </summary>
    class HalfEdge
    {
        //solution attributes
        public Node StartNode;
        public HalfEdge Twin;
        public int Index;


        public HalfEdge()
        {
        }
        //solution methods
        public Node GetEnd()
        {
            // The end node is never stored; it is the twin's start node.
            return Twin.StartNode;
        }

        public Point3d GetStartPoint()
        {
            return StartNode.Position;
        }

        public Point3d GetEndPoint()
        {
            return GetEnd().Position;
        }

        public Line GetLine()
        {
            return new Line(GetStartPoint(), GetEndPoint());
        }

        public Vector3d GetDirection(bool unitize)
        {
            Vector3d L = GetEndPoint() - GetStartPoint();
            if (unitize)
                L.Unitize();

            return L;
        }

        public int GetIndexInStartOutgoing()
        {

            // Gives -1 if this half-edge is not in its start node's outgoing list.
            return StartNode.OutgoingHalfEdges.IndexOf(this);
        }
    }
}

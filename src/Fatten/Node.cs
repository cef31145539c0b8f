using System.Collections.Generic;
using Rhino.Geometry;

namespace Fatten
{
    /// <summary>
    /// Node is constructed by its xyz coordinate.
    /// </summary>
    class Node
    {
        //solution attribute
        public Point3d Position;
        public List<HalfEdge> OutgoingHalfEdges;
        public Vector3d Normal;
        public int Index;

        public Node(Point3d P, int i)
        {
            Position = P;
            Index = i;
            // Filled by HalfEdgeGraph.AddEdge, one half-edge per connected neighbour.
            OutgoingHalfEdges = new List<HalfEdge>();
            Normal = Vector3d.Zero;
        }

        /// <summary>
        /// Solution: get the ending nodel of all outgoing halfedges
        /// </summary>
        public List<Node> GetNeighbours()
        {
            List<Node> E = new List<Node>();
            // Neighbours come back in the order their edges were added; AddEdge rejects repeated
            // pairs, so each neighbour appears once.
            foreach (HalfEdge L in OutgoingHalfEdges)
            {
                E.Add(L.GetEnd());
            }
            return E;
        }

        /// <summary>
        /// Solution: get the point position of all outgoing halfedges.
        /// </summary>
        public List<Point3d> GetNeighbourPositions()
        {
            List<Node> Vertex = GetNeighbours();
            List<Point3d> Positions = new List<Point3d>();

            foreach (Node V in Vertex)
            {
                Positions.Add(V.Position);
            }
            return Positions;
        }

        /// <summary>
        /// Solution: get the vectors of all outgoing halfedges, unitize to true if needed.
        /// </summary>
        public List<Vector3d> GetNeighbourVectors(bool unitize)
        {
            List<Vector3d> Vectors = new List<Vector3d>();
            List<Point3d> Positions = GetNeighbourPositions();

            foreach (Point3d P in Positions)
            {
                // Points from this node toward the neighbour, with the full edge length unless
                // unitized.
                Vector3d vector = P - Position;
                if (unitize)
                    vector.Unitize();
                Vectors.Add(vector);
            }

            return Vectors;
        }

        /// <summary>
        /// Solution: get the valency of the outgoing halfedgs.
        /// </summary>
        public int GetValence()
        {
            // Equals the neighbour count, since each outgoing half-edge leads to a different node.
            return OutgoingHalfEdges.Count;
        }
    }
}

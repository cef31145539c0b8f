using Rhino.Geometry;
using System.Collections.Generic;

namespace Fatten
{
    /// <summary>
    /// HalfEdgeGraph contains
    /// - a list of nodes.
    /// - a list of half-edges.
    /// Each line is a half-edge and each node is the vertex of half-edges.
    /// </summary>
    class HalfEdgeGraph
    {
        //solution
        public List<Node> Nodes;//construct
        public List<HalfEdge> HalfEdges;//construct

        public HalfEdgeGraph()
        {
            //solution
            Nodes = new List<Node>();
            HalfEdges = new List<HalfEdge>();
        }

        /// <summary>
        /// Return the node lying within tolerance of the point, adding a new node if there is none.
        /// </summary>
        public Node AddNode(Point3d P, double tolerance)
        {
            int localNodeIndex = -1;

            //compare the node by computing its distance to already-created vertices
            for (int i = 0; i < Nodes.Count; i++)
            {
                // The first node found within tolerance wins. The test is strict, so a point
                // exactly tolerance away gets a new node. Each call scans every node.
                if (Nodes[i].Position.DistanceTo(P) < tolerance)
                {
                    localNodeIndex = i;
                    break;
                }
            }

            //if the node is not found, a new node is added
            if (localNodeIndex == -1)
            {
                // A node's Index equals its position in Nodes as long as nodes are only appended
                // here.
                localNodeIndex = Nodes.Count;
                Nodes.Add(new Node(P, localNodeIndex));
            }

            return Nodes[localNodeIndex];
        }

        /// <summary>
        /// Uses the same search as AddNode, but never adds a node and returns -1 when none lies
        /// within tolerance.
        /// </summary>
        public int GetNodeIndex(Point3d P, double tolerance)
        {
            int localNodeIndex = -1;

            //compare the node by computing its distance to already-created vertices
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (Nodes[i].Position.DistanceTo(P) < tolerance)
                {
                    localNodeIndex = i;
                    break;
                }
            }

            return localNodeIndex;
        }

        /// <summary>
        /// add an edge by decoding the the first and last point of the input line to integer as its index, 
        /// and add a new half-edge twin to this half-edge
        /// </summary>
        public void AddEdge(Line L, double tolerance)
        {
            //solution
            Node V = AddNode(L.From, tolerance);
            // Both endpoints become nodes before the checks below, so a repeated or degenerate
            // line can still add nodes while adding no edge.
            Node U = AddNode(L.To, tolerance);

            //if V and U are neighbours, return
            if (V.GetNeighbours().Contains(U))
                return;
            //avoid self-looped edge
            if (V.Index == U.Index)
                return;

            //encode the paired half-edges
            HalfEdge VU = new HalfEdge();
            HalfEdge UV = new HalfEdge();

            // A half-edge stores only its start; its end is read through the twin, so both links
            // must be set together.
            VU.StartNode = V;
            UV.StartNode = U;

            VU.Twin = UV;
            UV.Twin = VU;

            // The twins take consecutive indices, e.g. 4 and 5, as long as half-edges are only
            // added here.
            VU.Index = HalfEdges.Count;
            HalfEdges.Add(VU);

            UV.Index = HalfEdges.Count;
            HalfEdges.Add(UV);

            V.OutgoingHalfEdges.Add(VU);
            U.OutgoingHalfEdges.Add(UV);
        }

        /// <summary>
        /// Get all positions of the graph nodes.
        /// </summary>
        public List<Point3d> GetPositions()
        {
            //solution
            List<Point3d> Positions = new List<Point3d>();
            // Positions come out in node index order, so list index i matches Nodes[i].
            foreach (Node vertex in Nodes)
            {
                Positions.Add(vertex.Position);
            }

            return Positions;
        }

        /// <summary>
        /// get all normals of the graph nodes.
        /// </summary>
        public List<Vector3d> GetNormals()
        {
            //solution
            List<Vector3d> Normals = new List<Vector3d>();
            // Normals stay Vector3d.Zero unless assigned after the node is created.
            foreach (Node vertex in Nodes)
            {
                Normals.Add(vertex.Normal);
            }

            return Normals;

        }

    }
}

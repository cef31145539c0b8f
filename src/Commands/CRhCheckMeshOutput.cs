/*
 * Exposes a settings-and-results object for mesh checking as flat properties. Each CheckFor*
 * property reads and writes a flag on the shared MeshCheckParameters field. Each Total*Ct property
 * reads a count from that same field, so the counts always reflect whatever parameters object the
 * field holds at the time of reading. DistanceToCheck is the only value kept outside the
 * parameters object.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime.InteropWrappers;

namespace Commands.Commands
{
  /// <summary>
  /// Holds no logic of its own beyond forwarding, so every toggle and count depends on the current
  /// MeshCheckParameters value.
  /// </summary>
  public class CRhCheckMeshOutput
  {
    public bool AbbreviatedVersion { get; set; }
    /// <summary>
    /// Public and reassignable: replacing it redirects every CheckFor* and Total*Ct property to the
    /// new parameters at once. It starts from MeshCheckParameters.Defaults() unless the
    /// parameterized constructor replaces it.
    /// </summary>
    public MeshCheckParameters MeshCheckParameters = MeshCheckParameters.Defaults();
    /// <summary>
    /// The outward name differs from the underlying flag: it maps to CheckForBadNormals.
    /// </summary>
    public bool CheckForBogusNormals { get { return MeshCheckParameters.CheckForBadNormals; } set { MeshCheckParameters.CheckForBadNormals = value; } }
    public bool CheckForDegenerateFaces { get { return MeshCheckParameters.CheckForDegenerateFaces; } set { MeshCheckParameters.CheckForDegenerateFaces = value; } }
    /// <summary>
    /// Maps to CheckForInvalidNgons, so the ngon toggle and TotalInvalidNgonCt refer to the same
    /// check.
    /// </summary>
    public bool CheckForDegenerateNgons { get { return MeshCheckParameters.CheckForInvalidNgons; } set { MeshCheckParameters.CheckForInvalidNgons = value; } }
    public bool CheckForDisjointMeshes { get { return MeshCheckParameters.CheckForDisjointMeshes; } set { MeshCheckParameters.CheckForDisjointMeshes = value; } }
    public bool CheckForDuplicateFaces { get { return MeshCheckParameters.CheckForDuplicateFaces; } set { MeshCheckParameters.CheckForDuplicateFaces = value; } }
    public bool CheckForExtremelyShortEdges { get { return MeshCheckParameters.CheckForExtremelyShortEdges; } set { MeshCheckParameters.CheckForExtremelyShortEdges = value; } }
    public bool CheckForNakedEdges { get { return MeshCheckParameters.CheckForNakedEdges; } set { MeshCheckParameters.CheckForNakedEdges = value; } }
    public bool CheckForNonManifoldEdges { get { return MeshCheckParameters.CheckForNonManifoldEdges; } set { MeshCheckParameters.CheckForNonManifoldEdges = value; } }
    public bool CheckForRandomFaceNormals { get { return MeshCheckParameters.CheckForRandomFaceNormals; } set { MeshCheckParameters.CheckForRandomFaceNormals = value; } }
    public bool CheckForSelfIntersection { get { return MeshCheckParameters.CheckForSelfIntersection; } set { MeshCheckParameters.CheckForSelfIntersection = value; } }
    public bool CheckForUnusedVertices { get { return MeshCheckParameters.CheckForUnusedVertices; } set { MeshCheckParameters.CheckForUnusedVertices = value; } }
    /// <summary>
    /// The count properties are read-only here; nothing in this class sets them. They only return
    /// what the parameters object already holds.
    /// </summary>
    public int TotalClashingPairsCt { get { return MeshCheckParameters.SelfIntersectingPairsCount; } }
    public int TotalDegenerateFaceCt { get { return MeshCheckParameters.DegenerateFaceCount; } }
    public int TotalDisjointMeshCt { get { return MeshCheckParameters.DisjointMeshCount; } }
    public int TotalDuplicateFaceCt { get { return MeshCheckParameters.DuplicateFaceCount; } }
    public int TotalExtremelyShortEdgesCt { get { return MeshCheckParameters.ExtremelyShortEdgeCount; } }
    public int TotalInvalidNgonCt { get { return MeshCheckParameters.InvalidNgonCount; } }
    public int TotalNakedEdgeCt { get { return MeshCheckParameters.NakedEdgeCount; } }
    public int TotalNonManifoldEdgeCt { get { return MeshCheckParameters.NonManifoldEdgeCount; } }
    /// <summary>
    /// There is no CheckFor* toggle with a matching name for this count or for the two other
    /// normal-related counts below.
    /// </summary>
    public int TotalNotUnitVectorNormalCt { get { return MeshCheckParameters.NonUnitVectorNormalCount; } }
    public int TotalRandomFaceNormalCt { get { return MeshCheckParameters.RandomFaceNormalCount; } }
    public int TotalUnusedVertexCt { get { return MeshCheckParameters.UnusedVertexCount; } }
    public int TotalVertexFaceNormalDifferCt { get { return MeshCheckParameters.VertexFaceNormalsDifferCount; } }
    public int TotalZeroLengthNormalCt { get { return MeshCheckParameters.ZeroLengthNormalCount; } }
    /// <summary>
    /// A plain auto-property, not stored in MeshCheckParameters. Assigning a new parameters object
    /// leaves this value unchanged.
    /// </summary>
    public double DistanceToCheck { get; set; } = 0.00000000023283064365386962890625;

    /// <summary>
    /// Keeps the default parameters from the field initializer.
    /// </summary>
    public CRhCheckMeshOutput() { }

    /// <summary>
    /// Uses the caller's parameters in place of the defaults, so the toggles and counts come from
    /// mcp.
    /// </summary>
    public CRhCheckMeshOutput(MeshCheckParameters mcp)
    {
      MeshCheckParameters = mcp;
    }
  }
}

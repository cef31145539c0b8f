// Stand-in for the host application's SDK: breps hold their topology (surfaces, 3d and 2d
// curves, vertices, edges, faces, loops, trims) and evaluate it; kernel operations (booleans,
// fillets, joins, splits) return plain results built from their input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public enum BlendType { Fillet = 0, Chamfer = 1, Blend = 2 }
  public enum RailType { DistanceFromEdge = 0, RollingBall = 1, DistanceBetweenRails = 2 }
  public enum BrepTrimType { Unknown = 0, Boundary = 1, Mated = 2, Seam = 3, Singular = 4, CurveOnSurface = 5, PointOnSurface = 6, Slit = 7 }
  public enum BrepLoopType { Unknown = 0, Outer = 1, Inner = 2, Slit = 3, CurveOnSurface = 4, PointOnSurface = 5 }

  /// <summary>A boundary representation: faces on surfaces, bounded by loops of trims, whose
  /// edges meet at vertices.</summary>
  public partial class Brep : GeometryBase
  {
    internal readonly List<Surface> m_surfaces = new List<Surface>();
    internal readonly List<Curve> m_curves3d = new List<Curve>();
    internal readonly List<Curve> m_curves2d = new List<Curve>();
    internal readonly List<BrepVertex> m_vertices = new List<BrepVertex>();
    internal readonly List<BrepEdge> m_edges = new List<BrepEdge>();
    internal readonly List<BrepFace> m_faces = new List<BrepFace>();
    internal readonly List<BrepLoop> m_loops = new List<BrepLoop>();
    internal readonly List<BrepTrim> m_trims = new List<BrepTrim>();

    public Brep() { }

    public override ObjectType ObjectType => ObjectType.Brep;

    public BrepFaceList Faces => new BrepFaceList(this);
    public BrepEdgeList Edges => new BrepEdgeList(this);
    public BrepVertexList Vertices => new BrepVertexList(this);
    public BrepLoopList Loops => new BrepLoopList(m_loops);
    public BrepTrimList Trims => new BrepTrimList(m_trims);

    /// <summary>
    /// A brep counts as valid here whenever it has at least one face, whereas Rhino's IsValid runs
    /// a full check of topology and geometry, so a brep with broken parts but some faces still
    /// passes in this stub.
    /// </summary>
    public override bool IsValid => m_faces.Count > 0;

    /// <summary>True when every edge has two faces.</summary>
    public bool IsSolid => m_edges.Count > 0 && m_edges.All(e => e.m_trims.Count == 2);

    /// <summary>
    /// Only the face count is checked here; Rhino's IsSurface also requires the single face to have
    /// trivial trimming, geometrically the same as its underlying surface.
    /// </summary>
    public bool IsSurface => m_faces.Count == 1;

    // ---- building --------------------------------------------------------------------------

    public int AddSurface(Surface surface)
    {
      m_surfaces.Add(surface);
      return m_surfaces.Count - 1;
    }

    public int AddEdgeCurve(Curve curve)
    {
      m_curves3d.Add(curve);
      return m_curves3d.Count - 1;
    }

    public int AddTrimCurve(Curve curve)
    {
      m_curves2d.Add(curve);
      return m_curves2d.Count - 1;
    }

    internal BrepVertex AddVertex(Point3d p)
    {
      var v = new BrepVertex(this, m_vertices.Count, p);
      m_vertices.Add(v);
      return v;
    }

    internal BrepEdge AddEdge(int curveIndex, int v0, int v1)
    {
      var e = new BrepEdge(this, m_edges.Count, curveIndex, v0, v1);
      m_edges.Add(e);
      m_vertices[v0].m_edges.Add(e.EdgeIndex);
      if (v1 != v0) m_vertices[v1].m_edges.Add(e.EdgeIndex);
      return e;
    }

    internal BrepFace AddFace(int surfaceIndex)
    {
      var f = new BrepFace(this, m_faces.Count, surfaceIndex);
      m_faces.Add(f);
      return f;
    }

    internal BrepLoop AddLoop(BrepFace face, BrepLoopType type)
    {
      var l = new BrepLoop(this, m_loops.Count, face.FaceIndex, type);
      m_loops.Add(l);
      face.m_loops.Add(l.LoopIndex);
      return l;
    }

    internal BrepTrim AddTrim(BrepLoop loop, BrepEdge edge, int curve2d, IsoStatus iso, bool reversed)
    {
      var t = new BrepTrim(this, m_trims.Count, loop.LoopIndex, edge?.EdgeIndex ?? -1, curve2d, iso, reversed);
      m_trims.Add(t);
      loop.m_trims.Add(t.TrimIndex);
      edge?.m_trims.Add(t.TrimIndex);
      return t;
    }

    /// <summary>Adds a face on the surface, bounded by its four sides. Edges given in
    /// sharedEdges (south, east, north, west; null for a new one) are used instead of new edges,
    /// and their trims become mated.</summary>
    internal BrepFace AddSurfaceFace(Surface srf, BrepEdge[] sharedEdges = null, int[] cornerVertices = null)
    {
      int si = AddSurface(srf);
      var face = AddFace(si);
      var loop = AddLoop(face, BrepLoopType.Outer);
      var du = srf.Domain(0);
      var dv = srf.Domain(1);
      var uv = new[] { new Point3d(du.T0, dv.T0, 0), new Point3d(du.T1, dv.T0, 0), new Point3d(du.T1, dv.T1, 0), new Point3d(du.T0, dv.T1, 0) };
      var verts = new int[4];
      for (int i = 0; i < 4; i++)
        verts[i] = cornerVertices != null && cornerVertices[i] >= 0 ? cornerVertices[i] : AddVertex(srf.PointAt(uv[i].X, uv[i].Y)).VertexIndex;
      var isos = new[] { IsoStatus.South, IsoStatus.East, IsoStatus.North, IsoStatus.West };
      for (int side = 0; side < 4; side++)
      {
        int a = side, b = (side + 1) % 4;
        var c2 = new LineCurve(uv[a], uv[b]);
        BrepEdge edge = sharedEdges?[side];
        bool reversed = false;
        if (edge == null)
        {
          Curve c3 = side == 0 ? srf.IsoCurve(0, dv.T0) : side == 1 ? srf.IsoCurve(1, du.T1) : side == 2 ? srf.IsoCurve(0, dv.T1) : srf.IsoCurve(1, du.T0);
          if (side >= 2 && c3 != null) c3 = new ReversedCurve(c3);
          c3 = c3 ?? new LineCurve(m_vertices[verts[a]].Location, m_vertices[verts[b]].Location);
          edge = AddEdge(AddEdgeCurve(c3), verts[a], verts[b]);
        }
        else
        {
          reversed = edge.m_v0 != verts[a];
        }
        var trim = AddTrim(loop, edge, AddTrimCurve(c2), isos[side], reversed);
        bool singular = m_vertices[verts[a]].Location.DistanceTo(m_vertices[verts[b]].Location) <= 1e-12 && edge.GetLength() <= 1e-12;
        trim.m_type = singular ? BrepTrimType.Singular : BrepTrimType.Boundary;
      }
      UpdateTrimTypes();
      return face;
    }

    internal void UpdateTrimTypes()
    {
      foreach (var e in m_edges)
      {
        if (e.m_trims.Count < 2) continue;
        var faces = e.m_trims.Select(t => m_trims[t].Face.FaceIndex).ToList();
        foreach (var t in e.m_trims)
          m_trims[t].m_type = faces.Distinct().Count() < faces.Count ? BrepTrimType.Seam : BrepTrimType.Mated;
      }
    }

    // ---- creation --------------------------------------------------------------------------

    /// <summary>A one-face brep on (a copy of) the surface.</summary>
    public static Brep CreateFromSurface(Surface surface)
    {
      if (surface == null) return null;
      var src = surface is BrepFace bf ? bf.UnderlyingSurface() : surface;
      var brep = new Brep();
      brep.AddSurfaceFace((Surface)src.Duplicate());
      return brep;
    }

    /// <summary>A six-face box brep from its eight corners (bottom counter-clockwise, then
    /// top).</summary>
    public static Brep CreateFromBox(IEnumerable<Point3d> corners)
    {
      var c = corners?.ToArray();
      if (c == null || c.Length != 8) return null;
      var brep = new Brep();
      var v = c.Select(p => brep.AddVertex(p).VertexIndex).ToArray();
      // Faces as corner index quads, outward normals (counter-clockwise seen from outside).
      var quads = new[]
      {
        new[] { 0, 3, 2, 1 }, // bottom
        new[] { 4, 5, 6, 7 }, // top
        new[] { 0, 1, 5, 4 }, // front
        new[] { 1, 2, 6, 5 }, // right
        new[] { 2, 3, 7, 6 }, // back
        new[] { 3, 0, 4, 7 }, // left
      };
      var edges = new Dictionary<(int, int), BrepEdge>();
      foreach (var q in quads)
      {
        var srf = NurbsSurface.CreateFromCorners(c[q[0]], c[q[1]], c[q[2]], c[q[3]]);
        var shared = new BrepEdge[4];
        for (int s = 0; s < 4; s++)
        {
          int a = q[s], b = q[(s + 1) % 4];
          edges.TryGetValue((Math.Min(a, b), Math.Max(a, b)), out shared[s]);
        }
        var face = brep.AddSurfaceFace(srf, shared, q.Select(i => v[i]).ToArray());
        var loop = brep.m_loops[face.m_loops[0]];
        for (int s = 0; s < 4; s++)
        {
          int a = q[s], b = q[(s + 1) % 4];
          var key = (Math.Min(a, b), Math.Max(a, b));
          if (!edges.ContainsKey(key)) edges[key] = brep.m_trims[loop.m_trims[s]].Edge;
        }
      }
      brep.UpdateTrimTypes();
      return brep;
    }

    public static Brep CreateFromBox(Box box)
    {
      if (!box.IsValid) return null;
      var pl = box.Plane;
      Point3d P(double x, double y, double z) => pl.Origin + pl.XAxis * x + pl.YAxis * y + pl.ZAxis * z;
      double x0 = box.X.T0, x1 = box.X.T1, y0 = box.Y.T0, y1 = box.Y.T1, z0 = box.Z.T0, z1 = box.Z.T1;
      return CreateFromBox(new[]
      {
        P(x0, y0, z0), P(x1, y0, z0), P(x1, y1, z0), P(x0, y1, z0),
        P(x0, y0, z1), P(x1, y0, z1), P(x1, y1, z1), P(x0, y1, z1),
      });
    }

    public static Brep CreateFromBox(BoundingBox box)
    {
      if (!box.IsValid) return null;
      var a = box.Min;
      var b = box.Max;
      return CreateFromBox(new[]
      {
        new Point3d(a.X, a.Y, a.Z), new Point3d(b.X, a.Y, a.Z), new Point3d(b.X, b.Y, a.Z), new Point3d(a.X, b.Y, a.Z),
        new Point3d(a.X, a.Y, b.Z), new Point3d(b.X, a.Y, b.Z), new Point3d(b.X, b.Y, b.Z), new Point3d(a.X, b.Y, b.Z),
      });
    }

    /// <summary>Kernel operation (boolean union): not computed by the stand-in; the result is
    /// one brep holding copies of all the inputs' faces.</summary>
    public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance) => JoinBreps(breps, tolerance);

    /// <summary>Kernel operation (planar union): not computed by the stand-in; the result is
    /// one brep holding copies of all the inputs' faces.</summary>
    public static Brep[] CreatePlanarUnion(IEnumerable<Brep> breps, Plane plane, double tolerance) => JoinBreps(breps, tolerance);

    /// <summary>Kernel operation (join): not computed by the stand-in; the result is one brep
    /// holding copies of all the inputs' faces, edges not merged.</summary>
    public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
    {
      var list = brepsToJoin?.Where(b => b != null).ToList();
      if (list == null || list.Count == 0) return new Brep[0];
      var result = list[0].DuplicateBrep();
      for (int i = 1; i < list.Count; i++) result.Append(list[i]);
      return new[] { result };
    }

    /// <summary>Kernel operation (edge fillets): not computed by the stand-in; the result is a
    /// copy of the brep.</summary>
    public static Brep[] CreateFilletEdges(Brep brep, IEnumerable<int> edgeIndices, IEnumerable<double> startRadii, IEnumerable<double> endRadii,
      BlendType blendType, RailType railType, bool setbackFillets, double tolerance, double angleTolerance)
    {
      if (brep == null) return new Brep[0];
      return new[] { brep.DuplicateBrep() };
    }

    public static Brep[] CreateFilletEdges(Brep brep, IEnumerable<int> edgeIndices, IEnumerable<double> startRadii, IEnumerable<double> endRadii,
      BlendType blendType, RailType railType, double tolerance) =>
      CreateFilletEdges(brep, edgeIndices, startRadii, endRadii, blendType, railType, false, tolerance, 0.0);

    public static bool GeometryReferenceEquals(Brep a, Brep b) => ReferenceEquals(a, b);

    // ---- copies ----------------------------------------------------------------------------

    public Brep DuplicateBrep()
    {
      var b = new Brep();
      b.Append(this);
      return b;
    }

    public override GeometryBase Duplicate() => DuplicateBrep();

    /// <summary>Adds copies of the other brep's parts to this one.</summary>
    public void Append(Brep other)
    {
      int s0 = m_surfaces.Count, c30 = m_curves3d.Count, c20 = m_curves2d.Count;
      int v0 = m_vertices.Count, e0 = m_edges.Count, f0 = m_faces.Count, l0 = m_loops.Count, t0 = m_trims.Count;
      foreach (var s in other.m_surfaces) m_surfaces.Add((Surface)s.Duplicate());
      foreach (var c in other.m_curves3d) m_curves3d.Add(c.DuplicateCurve());
      foreach (var c in other.m_curves2d) m_curves2d.Add(c.DuplicateCurve());
      foreach (var v in other.m_vertices)
      {
        var nv = AddVertex(v.Location);
        nv.m_edges.AddRange(v.m_edges.Select(i => i + e0));
      }
      foreach (var e in other.m_edges)
      {
        var ne = new BrepEdge(this, m_edges.Count, e.EdgeCurveIndex + c30, e.m_v0 + v0, e.m_v1 + v0);
        ne.m_trims.AddRange(e.m_trims.Select(i => i + t0));
        m_edges.Add(ne);
      }
      foreach (var f in other.m_faces)
      {
        var nf = new BrepFace(this, m_faces.Count, f.SurfaceIndex + s0)
        {
          OrientationIsReversed = f.OrientationIsReversed,
          MaterialChannelIndex = f.MaterialChannelIndex,
          PerFaceColor = f.PerFaceColor,
        };
        nf.m_loops.AddRange(f.m_loops.Select(i => i + l0));
        m_faces.Add(nf);
      }
      foreach (var l in other.m_loops)
      {
        var nl = new BrepLoop(this, m_loops.Count, l.m_face + f0, l.LoopType);
        nl.m_trims.AddRange(l.m_trims.Select(i => i + t0));
        m_loops.Add(nl);
      }
      foreach (var t in other.m_trims)
      {
        var nt = new BrepTrim(this, m_trims.Count, t.m_loop + l0, t.m_edge < 0 ? -1 : t.m_edge + e0, t.TrimCurveIndex + c20, t.IsoStatus, t.m_reversed);
        nt.m_type = t.m_type;
        m_trims.Add(nt);
      }
    }

    /// <summary>Drops surfaces and curves that no face, edge or trim uses.</summary>
    public bool Compact()
    {
      // Only surfaces are dropped and renumbered in this stub; 3d and 2d curves, vertices, edges,
      // loops and trims stay as they are, unlike Rhino's Compact, which removes every unreferenced
      // part and reindexes the rest.
      var usedS = m_faces.Select(f => f.SurfaceIndex).Distinct().OrderBy(i => i).ToList();
      var mapS = new Dictionary<int, int>();
      var surfaces = new List<Surface>();
      foreach (var i in usedS) { mapS[i] = surfaces.Count; surfaces.Add(m_surfaces[i]); }
      m_surfaces.Clear();
      m_surfaces.AddRange(surfaces);
      foreach (var f in m_faces) f.SurfaceIndex = mapS[f.SurfaceIndex];
      return true;
    }

    // ---- queries ---------------------------------------------------------------------------

    internal override IEnumerable<Point3d> BoundingPoints() =>
      m_faces.SelectMany(f => f.UnderlyingSurface().BoundingPoints()).Concat(m_vertices.Select(v => v.Location));

    public override bool Transform(Transform xform)
    {
      foreach (var s in m_surfaces) s.Transform(xform);
      foreach (var c in m_curves3d) c.Transform(xform);
      foreach (var v in m_vertices) v.Location = GeometryMath.Xform(v.Location, xform);
      return true;
    }

    /// <summary>Closest point over the faces (sampling per face).</summary>
    public Point3d ClosestPoint(Point3d testPoint)
    {
      ClosestPoint(testPoint, out var p, out _, out _, out _, 0.0, out _);
      return p;
    }

    /// <summary>
    /// The component index here is always a face, and s, t are that face's surface parameters from
    /// per-face sampling; Rhino's version can also report a vertex or an edge (with s the edge
    /// parameter) when the nearest point lies on one.
    /// </summary>
    public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
    {
      closestPoint = Point3d.Unset;
      ci = Geometry.ComponentIndex.Unset;
      s = t = 0;
      normal = Vector3d.Zero;
      double best = double.MaxValue;
      foreach (var f in m_faces)
      {
        f.ClosestPoint(testPoint, out var u, out var v);
        var p = f.PointAt(u, v);
        var d = p.DistanceTo(testPoint);
        if (d < best)
        {
          best = d;
          closestPoint = p;
          s = u;
          t = v;
          ci = new ComponentIndex(ComponentIndexType.BrepFace, f.FaceIndex);
          normal = f.NormalAt(u, v);
        }
      }
      if (best == double.MaxValue) return false;
      return maximumDistance <= 0 || best <= maximumDistance;
    }
  }

  /// <summary>A curve that runs another curve backwards (domain kept).</summary>
  internal sealed partial class ReversedCurve : Curve
  {
    readonly Curve m_curve;
    public ReversedCurve(Curve curve) { m_curve = curve; }
    public override Interval Domain => m_curve.Domain;
    public override Point3d PointAt(double t) => m_curve.PointAt(m_curve.Domain.T0 + m_curve.Domain.T1 - t);
    public override NurbsCurve ToNurbsCurve()
    {
      var nc = m_curve.ToNurbsCurve();
      if (nc == null) return null;
      Array.Reverse(nc.m_cvs);
      var k = nc.m_knots;
      double a = k[0], b = k[k.Length - 1];
      var r = new double[k.Length];
      for (int i = 0; i < k.Length; i++) r[i] = a + b - k[k.Length - 1 - i];
      nc.m_knots = r;
      return nc;
    }
    public override GeometryBase Duplicate() => new ReversedCurve(m_curve.DuplicateCurve());
    internal override int SampleCount => m_curve.SampleCount;
    internal override IEnumerable<Point3d> BoundingPoints() => m_curve.BoundingPoints();
    public override bool Transform(Transform xform) => m_curve.Transform(xform);
  }

  /// <summary>A face of a brep: its surface, bounded by its loops.</summary>
  public partial class BrepFace : Surface
  {
    readonly Brep m_brep;
    internal readonly List<int> m_loops = new List<int>();
    readonly Dictionary<MeshType, Mesh> m_meshes = new Dictionary<MeshType, Mesh>();

    internal BrepFace(Brep brep, int index, int surfaceIndex)
    {
      m_brep = brep;
      FaceIndex = index;
      SurfaceIndex = surfaceIndex;
      MaterialChannelIndex = 0;
      PerFaceColor = System.Drawing.Color.Empty;
    }

    public Brep Brep => m_brep;
    public int FaceIndex { get; }
    public int SurfaceIndex { get; internal set; }
    public bool OrientationIsReversed { get; set; }
    public int MaterialChannelIndex { get; set; }
    public void ClearMaterialChannelIndex() => MaterialChannelIndex = 0;
    public System.Drawing.Color PerFaceColor { get; set; }

    public BrepLoopList Loops => new BrepLoopList(m_loops.Select(i => m_brep.m_loops[i]).ToList());
    public BrepLoop OuterLoop => m_loops.Select(i => m_brep.m_loops[i]).FirstOrDefault(l => l.LoopType == BrepLoopType.Outer);

    public int[] AdjacentEdges() =>
      m_loops.SelectMany(l => m_brep.m_loops[l].m_trims).Select(t => m_brep.m_trims[t].m_edge).Where(e => e >= 0).Distinct().ToArray();

    public int[] AdjacentFaces() =>
      AdjacentEdges().SelectMany(e => m_brep.m_edges[e].AdjacentFaces()).Where(f => f != FaceIndex).Distinct().ToArray();

    public override ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepFace, FaceIndex);

    public Surface UnderlyingSurface() => m_brep.m_surfaces[SurfaceIndex];

    public bool ChangeSurface(int surfaceIndex)
    {
      if (surfaceIndex < 0 || surfaceIndex >= m_brep.m_surfaces.Count) return false;
      SurfaceIndex = surfaceIndex;
      return true;
    }

    public bool HasBrepForm => true;

    /// <summary>A new brep holding a copy of this face, its surface and its boundary.</summary>
    public Brep DuplicateFace(bool duplicateMeshes)
    {
      // The copy is built from the whole underlying surface with four new untrimmed sides, so this
      // face's own loops and trims are not carried over; Rhino's DuplicateFace keeps the face's
      // trimming.
      var b = Brep.CreateFromSurface(UnderlyingSurface());
      var f = b.m_faces[0];
      f.OrientationIsReversed = OrientationIsReversed;
      f.MaterialChannelIndex = MaterialChannelIndex;
      f.PerFaceColor = PerFaceColor;
      if (duplicateMeshes)
        foreach (var kv in m_meshes) f.m_meshes[kv.Key] = kv.Value?.DuplicateMesh();
      return b;
    }

    public Surface DuplicateSurface() => (Surface)UnderlyingSurface().Duplicate();

    /// <summary>Kernel operation (split by curves): not computed by the stand-in; the result is
    /// a brep holding a copy of the face.</summary>
    public Brep Split(IEnumerable<Curve> curves, double tolerance) => DuplicateFace(false);

    public bool SetMesh(MeshType meshType, Mesh mesh)
    {
      m_meshes[meshType] = mesh;
      return true;
    }

    public Mesh GetMesh(MeshType meshType) => m_meshes.TryGetValue(meshType, out var m) ? m : null;

    public override Interval Domain(int direction) => UnderlyingSurface().Domain(direction);
    public override Point3d PointAt(double u, double v) => UnderlyingSurface().PointAt(u, v);

    public override Vector3d NormalAt(double u, double v)
    {
      var n = UnderlyingSurface().NormalAt(u, v);
      return OrientationIsReversed ? -n : n;
    }

    public override NurbsSurface ToNurbsSurface() => UnderlyingSurface().ToNurbsSurface();
    public override int HasNurbsForm() => UnderlyingSurface().HasNurbsForm();
    public override int Degree(int direction) => UnderlyingSurface().Degree(direction);
    public override int SpanCount(int direction) => UnderlyingSurface().SpanCount(direction);
    public override double[] GetSpanVector(int direction) => UnderlyingSurface().GetSpanVector(direction);
    public override Curve IsoCurve(int direction, double constantParameter) => UnderlyingSurface().IsoCurve(direction, constantParameter);
    public override bool TryGetPlane(out Plane plane, double tolerance) => UnderlyingSurface().TryGetPlane(out plane, tolerance);
    public override Brep ToBrep() => DuplicateFace(false);
    public override GeometryBase Duplicate() => DuplicateFace(false).m_faces[0];
    internal override IEnumerable<Point3d> BoundingPoints() => UnderlyingSurface().BoundingPoints();
    public override bool Transform(Transform xform) => UnderlyingSurface().Transform(xform);
  }

  /// <summary>An edge of a brep: its 3d curve, from one vertex to another, used by trims.</summary>
  public partial class BrepEdge : Curve
  {
    readonly Brep m_brep;
    internal readonly int m_v0, m_v1;
    internal readonly List<int> m_trims = new List<int>();

    internal BrepEdge(Brep brep, int index, int curveIndex, int v0, int v1)
    {
      m_brep = brep;
      EdgeIndex = index;
      EdgeCurveIndex = curveIndex;
      m_v0 = v0;
      m_v1 = v1;
    }

    public Brep Brep => m_brep;
    public int EdgeIndex { get; }
    public int EdgeCurveIndex { get; internal set; }
    public Curve EdgeCurve => m_brep.m_curves3d[EdgeCurveIndex];
    public BrepVertex StartVertex => m_brep.m_vertices[m_v0];
    public BrepVertex EndVertex => m_brep.m_vertices[m_v1];
    /// <summary>
    /// Here the plain number of trims as an int; Rhino's Valence is an EdgeAdjacency value (naked,
    /// interior or non-manifold).
    /// </summary>
    public int Valence => m_trims.Count;
    public int[] TrimIndices() => m_trims.ToArray();
    public int[] AdjacentFaces() => m_trims.Select(t => m_brep.m_trims[t].Face.FaceIndex).ToArray();

    public override ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepEdge, EdgeIndex);

    public override Interval Domain => EdgeCurve.Domain;
    public override Point3d PointAt(double t) => EdgeCurve.PointAt(t);
    public override NurbsCurve ToNurbsCurve() => EdgeCurve.ToNurbsCurve();
    public override int HasNurbsForm() => EdgeCurve.HasNurbsForm();
    public override Curve DuplicateCurve() => EdgeCurve.DuplicateCurve();
    public override GeometryBase Duplicate() => EdgeCurve.DuplicateCurve();
    public override bool TryGetPolyline(out Polyline polyline) => EdgeCurve.TryGetPolyline(out polyline);
    internal override int SampleCount => EdgeCurve.SampleCount;
    internal override IEnumerable<Point3d> BoundingPoints() => EdgeCurve.BoundingPoints();
    public override bool Transform(Transform xform) => EdgeCurve.Transform(xform);
  }

  /// <summary>A vertex of a brep.</summary>
  public partial class BrepVertex : Point
  {
    readonly Brep m_brep;
    internal readonly List<int> m_edges = new List<int>();

    internal BrepVertex(Brep brep, int index, Point3d location) : base(location)
    {
      m_brep = brep;
      VertexIndex = index;
    }

    public Brep Brep => m_brep;
    public int VertexIndex { get; }
    public int[] EdgeIndices() => m_edges.ToArray();

    public override ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepVertex, VertexIndex);
  }

  /// <summary>A loop of trims bounding a face.</summary>
  public partial class BrepLoop : GeometryBase
  {
    readonly Brep m_brep;
    internal readonly int m_face;
    internal readonly List<int> m_trims = new List<int>();

    internal BrepLoop(Brep brep, int index, int face, BrepLoopType type)
    {
      m_brep = brep;
      LoopIndex = index;
      m_face = face;
      LoopType = type;
    }

    public Brep Brep => m_brep;
    public int LoopIndex { get; }
    public BrepLoopType LoopType { get; }
    public BrepFace Face => m_brep.m_faces[m_face];
    public BrepTrimList Trims => new BrepTrimList(m_trims.Select(i => m_brep.m_trims[i]).ToList());

    public override ObjectType ObjectType => ObjectType.BrepLoop;
    public override ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepLoop, LoopIndex);

    /// <summary>The loop's edges joined as one curve.</summary>
    public Curve To3dCurve()
    {
      var pc = new PolyCurve();
      foreach (var t in m_trims.Select(i => m_brep.m_trims[i]))
        if (t.Edge != null) pc.Append(t.m_reversed ? new ReversedCurve(t.Edge.EdgeCurve) : t.Edge.EdgeCurve);
      return pc;
    }

    internal override IEnumerable<Point3d> BoundingPoints() =>
      m_trims.Select(i => m_brep.m_trims[i].Edge).Where(e => e != null).SelectMany(e => e.BoundingPoints());
  }

  /// <summary>A trim: the 2d curve of an edge in its face's parameter space (z = 0).</summary>
  public partial class BrepTrim : Curve
  {
    readonly Brep m_brep;
    internal readonly int m_loop;
    internal readonly int m_edge;
    internal readonly bool m_reversed;
    internal BrepTrimType m_type = BrepTrimType.Boundary;

    internal BrepTrim(Brep brep, int index, int loop, int edge, int curve2d, IsoStatus iso, bool reversed)
    {
      m_brep = brep;
      TrimIndex = index;
      m_loop = loop;
      m_edge = edge;
      TrimCurveIndex = curve2d;
      IsoStatus = iso;
      m_reversed = reversed;
    }

    public Brep Brep => m_brep;
    public int TrimIndex { get; }
    public int TrimCurveIndex { get; }
    public IsoStatus IsoStatus { get; }
    public BrepTrimType TrimType => m_type;
    public bool IsReversed() => m_reversed;
    public BrepLoop Loop => m_brep.m_loops[m_loop];
    public BrepFace Face => Loop.Face;
    public BrepEdge Edge => m_edge >= 0 ? m_brep.m_edges[m_edge] : null;
    public BrepVertex StartVertex => Edge == null ? null : (m_reversed ? Edge.EndVertex : Edge.StartVertex);
    public BrepVertex EndVertex => Edge == null ? null : (m_reversed ? Edge.StartVertex : Edge.EndVertex);

    Curve Curve2d => m_brep.m_curves2d[TrimCurveIndex];

    public override int Dimension => 2;
    public override ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepTrim, TrimIndex);
    public override Interval Domain => Curve2d.Domain;
    public override Point3d PointAt(double t) => Curve2d.PointAt(t);
    public override NurbsCurve ToNurbsCurve() => Curve2d.ToNurbsCurve();
    public override GeometryBase Duplicate() => Curve2d.DuplicateCurve();
    internal override IEnumerable<Point3d> BoundingPoints() => Curve2d.BoundingPoints();
  }
}

namespace Rhino.Geometry.Collections
{
  /// <summary>Read-only list of brep parts.</summary>
  public abstract partial class BrepComponentList<T> : IEnumerable<T>
  {
    internal abstract IList<T> Items { get; }
    public int Count => Items.Count;
    /// <summary>
    /// An index out of range gives null in this stub, unlike Rhino's brep component lists, which
    /// throw IndexOutOfRangeException.
    /// </summary>
    public T this[int index] => index >= 0 && index < Items.Count ? Items[index] : default(T);
    public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class BrepFaceList : BrepComponentList<BrepFace>
  {
    readonly Brep m_brep;
    internal BrepFaceList(Brep brep) { m_brep = brep; }
    internal override IList<BrepFace> Items => m_brep.m_faces;
  }

  public partial class BrepEdgeList : BrepComponentList<BrepEdge>
  {
    readonly Brep m_brep;
    internal BrepEdgeList(Brep brep) { m_brep = brep; }
    internal override IList<BrepEdge> Items => m_brep.m_edges;
  }

  public partial class BrepVertexList : BrepComponentList<BrepVertex>
  {
    readonly Brep m_brep;
    internal BrepVertexList(Brep brep) { m_brep = brep; }
    internal override IList<BrepVertex> Items => m_brep.m_vertices;
  }

  public partial class BrepLoopList : BrepComponentList<BrepLoop>
  {
    readonly IList<BrepLoop> m_items;
    internal BrepLoopList(IList<BrepLoop> items) { m_items = items; }
    internal override IList<BrepLoop> Items => m_items;
  }

  public partial class BrepTrimList : BrepComponentList<BrepTrim>
  {
    readonly IList<BrepTrim> m_items;
    internal BrepTrimList(IList<BrepTrim> items) { m_items = items; }
    internal override IList<BrepTrim> Items => m_items;
  }
}

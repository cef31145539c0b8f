// Stand-in for the host application's SDK: meshes hold their data (vertices, faces, normals,
// ngons) and compute from it; kernel operations (meshing of breps, shrink wrap, hulls,
// unwrapping) return plain results built from their input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public enum MeshType { Default = 0, Render = 1, Analysis = 2, Preview = 3, Any = 4 }
  public enum MeshUnwrapMethod { ARAP = 0, LSCM = 1 }

  /// <summary>A polygon mesh: vertices and triangle or quad faces, with optional normals and
  /// ngons.</summary>
  public partial class Mesh : GeometryBase
  {
    internal readonly List<Point3f> m_vertices = new List<Point3f>();
    internal readonly List<MeshFace> m_faces = new List<MeshFace>();
    internal readonly List<Vector3f> m_normals = new List<Vector3f>();
    internal readonly List<Vector3f> m_faceNormals = new List<Vector3f>();
    internal readonly List<MeshNgon> m_ngons = new List<MeshNgon>();

    public Mesh() { }

    public override ObjectType ObjectType => ObjectType.Mesh;

    public MeshVertexList Vertices => new MeshVertexList(this);
    public MeshFaceList Faces => new MeshFaceList(this);
    public MeshVertexNormalList Normals => new MeshVertexNormalList(this);
    public MeshFaceNormalList FaceNormals => new MeshFaceNormalList(this);
    public MeshNgonList Ngons => new MeshNgonList(this);
    public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(this);

    public override bool IsValid =>
      m_vertices.Count > 0 && m_faces.Count > 0 &&
      m_faces.All(f => f.A >= 0 && f.B >= 0 && f.C >= 0 && f.D >= 0 && f.A < m_vertices.Count && f.B < m_vertices.Count && f.C < m_vertices.Count && f.D < m_vertices.Count);

    public bool IsValidWithLog(out string log)
    {
      var ok = IsValid;
      log = ok ? string.Empty : (m_faces.Count == 0 ? "Mesh has no faces." : "Mesh has a face with a bad vertex index.");
      return ok;
    }

    internal override IEnumerable<Point3d> BoundingPoints() => m_vertices.Select(p => new Point3d(p.X, p.Y, p.Z));

    /// <summary>
    /// Normals are recomputed from the moved vertices in this stub, so any normals set by hand
    /// through Normals are replaced; Rhino instead transforms the stored vertex and face normals
    /// with the matrix, so custom normals survive a transform there.
    /// </summary>
    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < m_vertices.Count; i++)
      {
        var p = GeometryMath.Xform(new Point3d(m_vertices[i].X, m_vertices[i].Y, m_vertices[i].Z), xform);
        m_vertices[i] = new Point3f((float)p.X, (float)p.Y, (float)p.Z);
      }
      if (m_normals.Count > 0) Normals.ComputeNormals();
      if (m_faceNormals.Count > 0) FaceNormals.ComputeFaceNormals();
      return true;
    }

    /// <summary>
    /// The copy is built through Append, which clears face normals, so a duplicate here never has
    /// face normals even when this mesh has them; Rhino's duplicate copies face normals along with
    /// the vertices, faces, normals and ngons.
    /// </summary>
    public Mesh DuplicateMesh()
    {
      var m = new Mesh();
      m.Append(this);
      return m;
    }

    public override GeometryBase Duplicate() => DuplicateMesh();

    /// <summary>Adds a copy of the other mesh's vertices, faces, normals, texture coordinates and ngons.</summary>
    public void Append(Mesh other)
    {
      if (other == null) return;
      int v0 = m_vertices.Count, f0 = m_faces.Count;
      bool normals = m_normals.Count == m_vertices.Count && other.m_normals.Count == other.m_vertices.Count;
      bool tcs = m_texture_coordinates.Count == m_vertices.Count && other.m_texture_coordinates.Count == other.m_vertices.Count;
      m_vertices.AddRange(other.m_vertices);
      if (tcs) m_texture_coordinates.AddRange(other.m_texture_coordinates); else m_texture_coordinates.Clear();
      foreach (var f in other.m_faces) m_faces.Add(new MeshFace(f.A + v0, f.B + v0, f.C + v0, f.D + v0));
      if (normals) m_normals.AddRange(other.m_normals); else m_normals.Clear();
      m_faceNormals.Clear();
      foreach (var n in other.m_ngons)
        m_ngons.Add(MeshNgon.Create(n.BoundaryVertexIndexList().Select(i => (int)i + v0).ToList(), n.FaceIndexList().Select(i => (int)i + f0).ToList()));
    }

    public void Append(IEnumerable<Mesh> meshes)
    {
      foreach (var m in meshes) Append(m);
    }

    /// <summary>Removes vertices that no face uses.</summary>
    public bool Compact()
    {
      var used = new bool[m_vertices.Count];
      foreach (var f in m_faces) { used[f.A] = used[f.B] = used[f.C] = used[f.D] = true; }
      var map = new int[m_vertices.Count];
      var verts = new List<Point3f>();
      var normals = new List<Vector3f>();
      for (int i = 0; i < used.Length; i++)
      {
        map[i] = -1;
        if (!used[i]) continue;
        map[i] = verts.Count;
        verts.Add(m_vertices[i]);
        if (m_normals.Count == m_vertices.Count) normals.Add(m_normals[i]);
      }
      m_vertices.Clear(); m_vertices.AddRange(verts);
      m_normals.Clear(); m_normals.AddRange(normals);
      for (int i = 0; i < m_faces.Count; i++)
      {
        var f = m_faces[i];
        m_faces[i] = new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D]);
      }
      return true;
    }

    /// <summary>Texture coordinates and surface parameters are not kept by the stand-in: nothing
    /// to set.</summary>
    public bool SetSurfaceParametersFromTextureCoordinates() => true;

    /// <summary>Cached texture coordinates are not kept by the stand-in: nothing to drop.</summary>
    public void InvalidateCachedTextureCoordinates(bool bOnlyInvalidateCachedSurfaceParameterMapping) { }

    /// <summary>Texture coordinates and surface parameters are not kept by the stand-in: nothing
    /// to drop.</summary>
    public void ClearSurfaceData() { }

    /// <summary>A checksum of the vertices and faces.</summary>
    public uint DataCRC(uint currentRemainder)
    {
      // The value mixes the floats' hash codes and the face indices in this stub's own way, so it
      // will not match Rhino's CRC for the same mesh; it is only good for comparing meshes within
      // this stub, where equal data gives equal values.
      unchecked
      {
        uint h = currentRemainder ^ 2166136261;
        foreach (var v in m_vertices) { h = (h ^ (uint)v.X.GetHashCode()) * 16777619; h = (h ^ (uint)v.Y.GetHashCode()) * 16777619; h = (h ^ (uint)v.Z.GetHashCode()) * 16777619; }
        foreach (var f in m_faces) { h = (h ^ (uint)f.A) * 16777619; h = (h ^ (uint)f.B) * 16777619; h = (h ^ (uint)f.C) * 16777619; h = (h ^ (uint)f.D) * 16777619; }
        return h;
      }
    }

    /// <summary>Splits the mesh into the pieces connected through shared vertices.</summary>
    public Mesh[] ExplodeAtUnweldedEdges()
    {
      var parent = Enumerable.Range(0, m_vertices.Count).ToArray();
      int Find(int x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; }
      foreach (var f in m_faces)
      {
        parent[Find(f.B)] = Find(f.A);
        parent[Find(f.C)] = Find(f.A);
        parent[Find(f.D)] = Find(f.A);
      }
      var groups = new Dictionary<int, List<MeshFace>>();
      foreach (var f in m_faces)
      {
        var r = Find(f.A);
        if (!groups.TryGetValue(r, out var l)) groups[r] = l = new List<MeshFace>();
        l.Add(f);
      }
      var result = new List<Mesh>();
      foreach (var g in groups.Values)
      {
        var m = new Mesh();
        m.m_vertices.AddRange(m_vertices);
        if (m_normals.Count == m_vertices.Count) m.m_normals.AddRange(m_normals);
        m.m_faces.AddRange(g);
        m.Compact();
        result.Add(m);
      }
      return result.ToArray();
    }

    /// <summary>Makes each face's vertices its own (the stand-in unwelds every edge).</summary>
    public void Unweld(double angleToleranceRadians, bool modifyNormals)
    {
      var verts = new List<Point3f>();
      for (int i = 0; i < m_faces.Count; i++)
      {
        var f = m_faces[i];
        var idx = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
        var n = new int[idx.Length];
        for (int k = 0; k < idx.Length; k++)
        {
          n[k] = verts.Count;
          verts.Add(m_vertices[idx[k]]);
        }
        m_faces[i] = f.IsQuad ? new MeshFace(n[0], n[1], n[2], n[3]) : new MeshFace(n[0], n[1], n[2]);
      }
      m_vertices.Clear(); m_vertices.AddRange(verts);
      m_ngons.Clear();
      m_normals.Clear();
      if (modifyNormals) Normals.ComputeNormals();
    }

    /// <summary>Orients faces consistently with their neighbours (across edges shared by
    /// position, as topology vertices are); returns the number of faces flipped.</summary>
    public int UnifyNormals()
    {
      int flipped = 0;
      // each vertex stands for the first vertex at its position
      var first = new Dictionary<Point3f, int>();
      var topo = m_vertices.Select((p, i) => first.TryGetValue(p, out var t) ? t : first[p] = i).ToArray();
      IEnumerable<(int, int)> Edges(MeshFace f) => f.Edges().Select(e => (topo[e.Item1], topo[e.Item2]));
      var edgeFaces = new Dictionary<(int, int), List<int>>();
      for (int i = 0; i < m_faces.Count; i++)
        foreach (var (a, b) in Edges(m_faces[i]))
        {
          var key = (Math.Min(a, b), Math.Max(a, b));
          if (!edgeFaces.TryGetValue(key, out var l)) edgeFaces[key] = l = new List<int>();
          l.Add(i);
        }
      var done = new bool[m_faces.Count];
      for (int s = 0; s < m_faces.Count; s++)
      {
        if (done[s]) continue;
        done[s] = true;
        var queue = new Queue<int>();
        queue.Enqueue(s);
        while (queue.Count > 0)
        {
          int fi = queue.Dequeue();
          foreach (var (a, b) in Edges(m_faces[fi]))
          {
            foreach (var nj in edgeFaces[(Math.Min(a, b), Math.Max(a, b))])
            {
              if (done[nj]) continue;
              // A consistently oriented neighbour runs the shared edge the other way.
              if (Edges(m_faces[nj]).Any(e => e.Item1 == a && e.Item2 == b))
              {
                m_faces[nj] = m_faces[nj].Flip();
                flipped++;
              }
              done[nj] = true;
              queue.Enqueue(nj);
            }
          }
        }
      }
      if (flipped > 0 && m_faceNormals.Count > 0) FaceNormals.ComputeFaceNormals();
      return flipped;
    }

    internal Point3d V(int i) => new Point3d(m_vertices[i].X, m_vertices[i].Y, m_vertices[i].Z);

    internal Vector3d FaceNormal(MeshFace f)
    {
      var a = V(f.A); var b = V(f.B); var c = V(f.C); var d = V(f.D);
      var n = GeometryMath.Cross(c - a, d - b);
      return GeometryMath.Unit(n);
    }

    // ---- creation --------------------------------------------------------------------------

    /// <summary>Grid mesh of a box from its eight corners (bottom counter-clockwise, then top),
    /// with the given number of faces along x, y and z; faces point outwards.</summary>
    public static Mesh CreateFromBox(IEnumerable<Point3d> boxCorners, int xCount, int yCount, int zCount)
    {
      var c = boxCorners?.ToArray();
      if (c == null || c.Length != 8) return null;
      xCount = Math.Max(1, xCount); yCount = Math.Max(1, yCount); zCount = Math.Max(1, zCount);
      Point3d P(double x, double y, double z)
      {
        var bottom = Bilinear(c[0], c[1], c[2], c[3], x, y);
        var top = Bilinear(c[4], c[5], c[6], c[7], x, y);
        return GeometryMath.Lerp(bottom, top, z);
      }
      var mesh = new Mesh();
      var index = new Dictionary<(int, int, int), int>();
      int Vert(int i, int j, int k)
      {
        if (!index.TryGetValue((i, j, k), out var vi))
        {
          index[(i, j, k)] = vi = mesh.m_vertices.Count;
          var p = P((double)i / xCount, (double)j / yCount, (double)k / zCount);
          mesh.m_vertices.Add(new Point3f((float)p.X, (float)p.Y, (float)p.Z));
        }
        return vi;
      }
      // Each side: a grid over two axes at a fixed third; quads ordered so they face outwards.
      for (int i = 0; i < xCount; i++)
        for (int j = 0; j < yCount; j++)
        {
          mesh.Faces.AddFace(Vert(i, j, 0), Vert(i, j + 1, 0), Vert(i + 1, j + 1, 0), Vert(i + 1, j, 0));
          mesh.Faces.AddFace(Vert(i, j, zCount), Vert(i + 1, j, zCount), Vert(i + 1, j + 1, zCount), Vert(i, j + 1, zCount));
        }
      for (int i = 0; i < xCount; i++)
        for (int k = 0; k < zCount; k++)
        {
          mesh.Faces.AddFace(Vert(i, 0, k), Vert(i + 1, 0, k), Vert(i + 1, 0, k + 1), Vert(i, 0, k + 1));
          mesh.Faces.AddFace(Vert(i, yCount, k), Vert(i, yCount, k + 1), Vert(i + 1, yCount, k + 1), Vert(i + 1, yCount, k));
        }
      for (int j = 0; j < yCount; j++)
        for (int k = 0; k < zCount; k++)
        {
          mesh.Faces.AddFace(Vert(0, j, k), Vert(0, j, k + 1), Vert(0, j + 1, k + 1), Vert(0, j + 1, k));
          mesh.Faces.AddFace(Vert(xCount, j, k), Vert(xCount, j + 1, k), Vert(xCount, j + 1, k + 1), Vert(xCount, j, k + 1));
        }
      mesh.Normals.ComputeNormals();
      return mesh;
    }

    public static Mesh CreateFromBox(BoundingBox box, int xCount, int yCount, int zCount)
    {
      var a = box.Min; var b = box.Max;
      return CreateFromBox(new[]
      {
        new Point3d(a.X, a.Y, a.Z), new Point3d(b.X, a.Y, a.Z), new Point3d(b.X, b.Y, a.Z), new Point3d(a.X, b.Y, a.Z),
        new Point3d(a.X, a.Y, b.Z), new Point3d(b.X, a.Y, b.Z), new Point3d(b.X, b.Y, b.Z), new Point3d(a.X, b.Y, b.Z),
      }, xCount, yCount, zCount);
    }

    static Point3d Bilinear(Point3d p00, Point3d p10, Point3d p11, Point3d p01, double u, double v) =>
      GeometryMath.Lerp(GeometryMath.Lerp(p00, p10, u), GeometryMath.Lerp(p01, p11, u), v);

    /// <summary>Grid mesh of a rectangle on the plane.</summary>
    public static Mesh CreateFromPlane(Plane plane, Interval xInterval, Interval yInterval, int xCount, int yCount)
    {
      xCount = Math.Max(1, xCount); yCount = Math.Max(1, yCount);
      return Grid(xCount, yCount, (i, j) => plane.Origin + plane.XAxis * xInterval.ParameterAt((double)i / xCount) + plane.YAxis * yInterval.ParameterAt((double)j / yCount));
    }

    static Mesh Grid(int nu, int nv, Func<int, int, Point3d> point)
    {
      var mesh = new Mesh();
      for (int j = 0; j <= nv; j++)
        for (int i = 0; i <= nu; i++)
        {
          var p = point(i, j);
          mesh.m_vertices.Add(new Point3f((float)p.X, (float)p.Y, (float)p.Z));
        }
      for (int j = 0; j < nv; j++)
        for (int i = 0; i < nu; i++)
        {
          int a = j * (nu + 1) + i;
          mesh.m_faces.Add(new MeshFace(a, a + 1, a + nu + 2, a + nu + 1));
        }
      mesh.Normals.ComputeNormals();
      return mesh;
    }

    /// <summary>Grid mesh of the surface over its domain (the stand-in meshes by evaluation;
    /// trims are not followed).</summary>
    public static Mesh CreateFromSurface(Surface surface, MeshingParameters parameters)
    {
      if (surface == null) return null;
      var du = surface.Domain(0);
      var dv = surface.Domain(1);
      // The meshing parameters are ignored here: the grid count per direction is span count times
      // degree times four, clamped to 1..64, so one cubic span gives 12 quads across, and a single
      // linear span gives 1; Rhino sets the density from the parameters instead.
      int nu = Math.Max(1, Math.Min(64, surface.SpanCount(0) * Math.Max(1, surface.Degree(0)) * 4));
      int nv = Math.Max(1, Math.Min(64, surface.SpanCount(1) * Math.Max(1, surface.Degree(1)) * 4));
      if (surface.Degree(0) == 1 && surface.SpanCount(0) == 1) nu = 1;
      if (surface.Degree(1) == 1 && surface.SpanCount(1) == 1) nv = 1;
      var m = Grid(nu, nv, (i, j) => surface.PointAt(du.ParameterAt((double)i / nu), dv.ParameterAt((double)j / nv)));
      if (surface is BrepFace f && f.OrientationIsReversed)
      {
        for (int i = 0; i < m.m_faces.Count; i++) m.m_faces[i] = m.m_faces[i].Flip();
        m.Normals.ComputeNormals();
      }
      return m;
    }

    public static Mesh CreateFromSurface(Surface surface) => CreateFromSurface(surface, MeshingParameters.Default);

    /// <summary>One mesh per face of the brep, by evaluation of each face's surface.</summary>
    public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters) =>
      brep?.m_faces.Select(f => CreateFromSurface(f, meshingParameters)).ToArray();

    public static Mesh[] CreateFromBrep(Brep brep) => CreateFromBrep(brep, MeshingParameters.Default);

    /// <summary>The SubD's control net as a mesh: quads and triangles as faces, larger faces as
    /// fans grouped in an ngon.</summary>
    public static Mesh CreateFromSubDControlNet(SubD subd)
    {
      if (subd == null) return null;
      var mesh = new Mesh();
      var index = new Dictionary<SubDVertex, int>();
      foreach (var v in subd.m_vertices)
      {
        index[v] = mesh.m_vertices.Count;
        mesh.m_vertices.Add(new Point3f((float)v.ControlNetPoint.X, (float)v.ControlNetPoint.Y, (float)v.ControlNetPoint.Z));
      }
      foreach (var f in subd.m_faces)
      {
        var vi = f.m_vertices.Select(v => index[v]).ToList();
        if (vi.Count == 3) mesh.m_faces.Add(new MeshFace(vi[0], vi[1], vi[2]));
        else if (vi.Count == 4) mesh.m_faces.Add(new MeshFace(vi[0], vi[1], vi[2], vi[3]));
        else if (vi.Count > 4)
        {
          var faces = new List<int>();
          for (int k = 1; k + 1 < vi.Count; k++)
          {
            faces.Add(mesh.m_faces.Count);
            mesh.m_faces.Add(new MeshFace(vi[0], vi[k], vi[k + 1]));
          }
          mesh.m_ngons.Add(MeshNgon.Create(vi, faces));
        }
      }
      mesh.Normals.ComputeNormals();
      return mesh;
    }

    /// <summary>Kernel operation (convex hull): not computed by the stand-in; the result is the
    /// mesh of the points' bounding box.</summary>
    public static Mesh CreateConvexHull3D(IEnumerable<Point3d> points, out int[] hullFacets, double tolerance, double angleTolerance)
    {
      hullFacets = new int[0];
      var box = GeometryMath.BoxOf(points ?? Enumerable.Empty<Point3d>());
      return box.IsValid ? CreateFromBox(box, 1, 1, 1) : null;
    }

    /// <summary>Kernel operation (patch): not computed by the stand-in; the result is a fan of
    /// triangles over the outer boundary, the points or the boundary curves.</summary>
    public static Mesh CreatePatch(Polyline outerBoundary, double angleToleranceRadians, Surface pullbackSurface, IEnumerable<Curve> innerBoundaryCurves,
      IEnumerable<Curve> innerBothSideCurves, IEnumerable<Point3d> innerPoints, bool trimback, int divisions)
    {
      var pts = new List<Point3d>();
      if (outerBoundary != null) pts.AddRange(outerBoundary);
      else if (innerPoints != null) pts.AddRange(innerPoints);
      if (pts.Count == 0 && innerBothSideCurves != null)
        foreach (var c in innerBothSideCurves) pts.AddRange(c.Samples(c.Domain, 16));
      return Fan(pts);
    }

    static Mesh Fan(IList<Point3d> pts)
    {
      if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= 1e-12) pts = pts.Take(pts.Count - 1).ToList();
      if (pts.Count < 3) return null;
      var mesh = new Mesh();
      foreach (var p in pts) mesh.m_vertices.Add(new Point3f((float)p.X, (float)p.Y, (float)p.Z));
      for (int k = 1; k + 1 < pts.Count; k++) mesh.m_faces.Add(new MeshFace(0, k, k + 1));
      mesh.Normals.ComputeNormals();
      return mesh;
    }

    /// <summary>Kernel operation (constrained triangulation of closed 2d loops): not computed
    /// by the stand-in; the result is a fan of triangles over the first loop.</summary>
    public static Mesh CreateFromClosedPolylinesAndPoints(Point2d[] points, int[][] loops, bool trimOutside, bool hasHoles, double tolerance, out MeshCreationFailures failures)
    {
      failures = new MeshCreationFailures();
      if (points == null || loops == null || loops.Length == 0 || loops[0] == null)
      {
        failures.Add("No closed loop.");
        return null;
      }
      return Fan(loops[0].Select(i => new Point3d(points[i].X, points[i].Y, 0)).ToList());
    }

    /// <summary>Kernel operation (shrink wrap): not computed by the stand-in; the result is the
    /// mesh of the input's bounding box.</summary>
    public Mesh ShrinkWrap(ShrinkWrapParameters parameters) => ShrinkWrap(parameters, CancellationToken.None);

    public Mesh ShrinkWrap(ShrinkWrapParameters parameters, CancellationToken token)
    {
      // The token is never checked and the parameters are ignored, so this call cannot be
      // cancelled and always returns the bounding-box mesh; Rhino's shrink wrap honours
      // cancellation through the token.
      var box = GetBoundingBox(true);
      return box.IsValid ? CreateFromBox(box, 1, 1, 1) : null;
    }

    /// <summary>Kernel operation (shrink wrap): the mesh of the inputs' bounding box.</summary>
    public static Mesh ShrinkWrap(IEnumerable<Mesh> meshes, ShrinkWrapParameters parameters) =>
      ShrinkWrap(meshes?.Cast<GeometryBase>(), parameters, MeshingParameters.Default, CancellationToken.None);

    public static Mesh ShrinkWrap(IEnumerable<Mesh> meshes, ShrinkWrapParameters parameters, CancellationToken token) =>
      ShrinkWrap(meshes?.Cast<GeometryBase>(), parameters, MeshingParameters.Default, token);

    public static Mesh ShrinkWrap(PointCloud pointCloud, ShrinkWrapParameters parameters, CancellationToken token) =>
      pointCloud?.ShrinkWrap(parameters, token);

    public static Mesh ShrinkWrap(IEnumerable<GeometryBase> geometries, ShrinkWrapParameters parameters, MeshingParameters meshingParameters, CancellationToken token)
    {
      var box = BoundingBox.Empty;
      bool any = false;
      foreach (var g in geometries ?? Enumerable.Empty<GeometryBase>())
      {
        if (g == null) continue;
        var b = g.GetBoundingBox(true);
        if (!b.IsValid) continue;
        box = any ? GeometryMath.BoxOf(new[] { box.Min, box.Max, b.Min, b.Max }) : b;
        any = true;
      }
      return any ? CreateFromBox(box, 1, 1, 1) : null;
    }
  }

  /// <summary>What went wrong while a mesh was created.</summary>
  public partial class MeshCreationFailures : IEnumerable<string>
  {
    readonly List<string> m_items = new List<string>();
    internal void Add(string what) => m_items.Add(what);
    public string What => string.Join(Environment.NewLine, m_items);
    public IEnumerator<string> GetEnumerator() => m_items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>A triangle (C == D) or quad face of a mesh.</summary>
  public partial struct MeshFace : IEquatable<MeshFace>
  {
    public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
    public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }

    public int A { get; set; }
    public int B { get; set; }
    public int C { get; set; }
    public int D { get; set; }

    public bool IsTriangle => C == D;
    public bool IsQuad => C != D;
    public bool IsValid() => A >= 0 && B >= 0 && C >= 0 && D >= 0 && A != B && B != C && A != C && (IsTriangle || (D != A && D != B));
    public static MeshFace Unset => new MeshFace(-1, -1, -1, -1);

    public int this[int index]
    {
      get => index == 0 ? A : index == 1 ? B : index == 2 ? C : D;
      set { if (index == 0) A = value; else if (index == 1) B = value; else if (index == 2) C = value; else D = value; }
    }

    public MeshFace Flip() => IsTriangle ? new MeshFace(A, C, B) : new MeshFace(A, D, C, B);

    internal IEnumerable<(int, int)> Edges()
    {
      if (IsTriangle) { yield return (A, B); yield return (B, C); yield return (C, A); }
      else { yield return (A, B); yield return (B, C); yield return (C, D); yield return (D, A); }
    }

    public bool Equals(MeshFace o) => A == o.A && B == o.B && C == o.C && D == o.D;
    public override bool Equals(object obj) => obj is MeshFace f && Equals(f);
    public override int GetHashCode() => ((A * 31 + B) * 31 + C) * 31 + D;
    public override string ToString() => IsTriangle ? $"T({A}, {B}, {C})" : $"Q({A}, {B}, {C}, {D})";
  }

  /// <summary>A polygon of a mesh made of several faces.</summary>
  public partial class MeshNgon
  {
    uint[] m_vertices = new uint[0];
    uint[] m_faces = new uint[0];

    public static MeshNgon Create(IList<int> meshVertexIndexList, IList<int> meshFaceIndexList) =>
      new MeshNgon
      {
        m_vertices = meshVertexIndexList.Select(i => (uint)i).ToArray(),
        m_faces = meshFaceIndexList.Select(i => (uint)i).ToArray(),
      };

    public int BoundaryVertexCount => m_vertices.Length;
    public int FaceCount => m_faces.Length;
    public uint[] BoundaryVertexIndexList() => (uint[])m_vertices.Clone();
    public uint[] FaceIndexList() => (uint[])m_faces.Clone();
  }

  /// <summary>How breps and surfaces are meshed.</summary>
  public partial class MeshingParameters
  {
    public MeshingParameters() { }
    /// <summary>
    /// Only RelativeTolerance takes the density here; Rhino's density constructor derives several
    /// meshing settings from that one number, so other properties keep their defaults in this stub.
    /// </summary>
    public MeshingParameters(double density) { RelativeTolerance = density; }

    public static MeshingParameters Default => new MeshingParameters();
    public static MeshingParameters FastRenderMesh => new MeshingParameters { JaggedSeams = false, SimplePlanes = true };
    public static MeshingParameters QualityRenderMesh => new MeshingParameters { GridAngle = 0.34906585, RefineGrid = true };
    public static MeshingParameters Minimal => new MeshingParameters { SimplePlanes = true };

    public double GridAngle { get; set; } = 0.3490658503988659;
    public int GridMinCount { get; set; }
    public int GridMaxCount { get; set; }
    public double MaximumEdgeLength { get; set; }
    public double MinimumEdgeLength { get; set; } = 0.0001;
    public double RelativeTolerance { get; set; }
    public double Tolerance { get; set; }
    public bool JaggedSeams { get; set; }
    public bool RefineGrid { get; set; } = true;
    public bool SimplePlanes { get; set; }
  }

  /// <summary>Settings of a shrink wrap.</summary>
  public partial class ShrinkWrapParameters
  {
    public double TargetEdgeLength { get; set; }
    public double Offset { get; set; }
    public int SmoothingIterations { get; set; }
    public bool InflateVerticesAndPoints { get; set; }
    public bool FillHolesInInputObjects { get; set; }
    public int PolygonOptimization { get; set; }
  }

  /// <summary>What a mesh check looks for, and what it found.</summary>
  public partial struct MeshCheckParameters
  {
    public static MeshCheckParameters Defaults() => new MeshCheckParameters
    {
      CheckForBadNormals = true,
      CheckForDegenerateFaces = true,
      CheckForInvalidNgons = true,
      CheckForDisjointMeshes = true,
      CheckForDuplicateFaces = true,
      CheckForExtremelyShortEdges = true,
      CheckForNakedEdges = true,
      CheckForNonManifoldEdges = true,
      CheckForRandomFaceNormals = true,
      CheckForSelfIntersection = true,
      CheckForUnusedVertices = true,
    };

    public bool CheckForBadNormals;
    public bool CheckForDegenerateFaces;
    public bool CheckForInvalidNgons;
    public bool CheckForDisjointMeshes;
    public bool CheckForDuplicateFaces;
    public bool CheckForExtremelyShortEdges;
    public bool CheckForNakedEdges;
    public bool CheckForNonManifoldEdges;
    public bool CheckForRandomFaceNormals;
    public bool CheckForSelfIntersection;
    public bool CheckForUnusedVertices;

    public int DegenerateFaceCount;
    public int DisjointMeshCount;
    public int DuplicateFaceCount;
    public int ExtremelyShortEdgeCount;
    public int InvalidNgonCount;
    public int NakedEdgeCount;
    public int NonManifoldEdgeCount;
    public int NonUnitVectorNormalCount;
    public int RandomFaceNormalCount;
    public int SelfIntersectingPairsCount;
    public int UnusedVertexCount;
    public int VertexFaceNormalsDifferCount;
    public int ZeroLengthNormalCount;
  }

  /// <summary>Flattens meshes into texture space.</summary>
  public partial class MeshUnwrapper
  {
    readonly List<Mesh> m_meshes;

    public MeshUnwrapper(IEnumerable<Mesh> meshes) { m_meshes = meshes?.ToList() ?? new List<Mesh>(); }

    /// <summary>Kernel operation (unwrap): not computed by the stand-in; the meshes are left as
    /// they are (the stand-in keeps no texture coordinates).</summary>
    public bool Unwrap(MeshUnwrapMethod method) => m_meshes.Count > 0;
  }
}

namespace Rhino.Geometry.Collections
{
  /// <summary>The vertices of a mesh.</summary>
  public partial class MeshVertexList : IEnumerable<Point3f>
  {
    readonly Mesh m_mesh;
    internal MeshVertexList(Mesh mesh) { m_mesh = mesh; }

    public int Count => m_mesh.m_vertices.Count;

    public Point3f this[int index]
    {
      get => m_mesh.m_vertices[index];
      set => m_mesh.m_vertices[index] = value;
    }

    public int Add(float x, float y, float z) { m_mesh.m_vertices.Add(new Point3f(x, y, z)); return Count - 1; }
    public int Add(double x, double y, double z) => Add((float)x, (float)y, (float)z);
    public int Add(Point3d vertex) => Add(vertex.X, vertex.Y, vertex.Z);
    public int Add(Point3f vertex) { m_mesh.m_vertices.Add(vertex); return Count - 1; }
    public void AddVertices(IEnumerable<Point3d> vertices) { foreach (var v in vertices) Add(v); }
    public void AddVertices(IEnumerable<Point3f> vertices) { foreach (var v in vertices) Add(v); }
    public bool SetVertex(int index, Point3d vertex) { m_mesh.m_vertices[index] = new Point3f((float)vertex.X, (float)vertex.Y, (float)vertex.Z); return true; }
    public bool SetVertex(int index, double x, double y, double z) => SetVertex(index, new Point3d(x, y, z));
    public Point3d Point3dAt(int index) => m_mesh.V(index);
    public Point3d[] ToPoint3dArray() => Enumerable.Range(0, Count).Select(m_mesh.V).ToArray();
    public Point3f[] ToPoint3fArray() => m_mesh.m_vertices.ToArray();
    public void Clear() => m_mesh.m_vertices.Clear();

    public IEnumerator<Point3f> GetEnumerator() => m_mesh.m_vertices.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>The faces of a mesh.</summary>
  public partial class MeshFaceList : IEnumerable<MeshFace>
  {
    readonly Mesh m_mesh;
    internal MeshFaceList(Mesh mesh) { m_mesh = mesh; }

    public int Count => m_mesh.m_faces.Count;
    public int TriangleCount => m_mesh.m_faces.Count(f => f.IsTriangle);
    public int QuadCount => m_mesh.m_faces.Count(f => f.IsQuad);

    public MeshFace this[int index]
    {
      get => m_mesh.m_faces[index];
      set => m_mesh.m_faces[index] = value;
    }

    public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new MeshFace(vertex1, vertex2, vertex3));
    public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));

    public int AddFace(MeshFace face)
    {
      m_mesh.m_faces.Add(face);
      m_mesh.m_faceNormals.Clear();
      return Count - 1;
    }

    public int[] AddFaces(IEnumerable<MeshFace> faces) => faces.Select(AddFace).ToArray();

    public MeshFace GetFace(int index) => m_mesh.m_faces[index];

    /// <summary>Average of the face's distinct vertices.</summary>
    public Point3d GetFaceCenter(int faceIndex)
    {
      var f = m_mesh.m_faces[faceIndex];
      var a = m_mesh.V(f.A); var b = m_mesh.V(f.B); var c = m_mesh.V(f.C);
      if (f.IsTriangle) return new Point3d((a.X + b.X + c.X) / 3, (a.Y + b.Y + c.Y) / 3, (a.Z + b.Z + c.Z) / 3);
      var d = m_mesh.V(f.D);
      return new Point3d((a.X + b.X + c.X + d.X) / 4, (a.Y + b.Y + c.Y + d.Y) / 4, (a.Z + b.Z + c.Z + d.Z) / 4);
    }

    public int DeleteFaces(IEnumerable<int> faceIndexes) => DeleteFaces(faceIndexes, true);

    public int DeleteFaces(IEnumerable<int> faceIndexes, bool compact)
    {
      var set = new HashSet<int>(faceIndexes);
      int before = Count;
      var keep = m_mesh.m_faces.Where((f, i) => !set.Contains(i)).ToList();
      m_mesh.m_faces.Clear();
      m_mesh.m_faces.AddRange(keep);
      m_mesh.m_faceNormals.Clear();
      m_mesh.m_ngons.Clear();
      if (compact) m_mesh.Compact();
      return before - Count;
    }

    /// <summary>Splits each quad into two triangles.</summary>
    public bool ConvertQuadsToTriangles()
    {
      // Every quad is split along its A–C diagonal in this stub, whatever its shape; Rhino splits
      // each quad along its shorter diagonal, so the triangles here can differ from Rhino's for
      // quads that are not symmetric.
      var list = new List<MeshFace>();
      foreach (var f in m_mesh.m_faces)
      {
        if (f.IsTriangle) list.Add(f);
        else { list.Add(new MeshFace(f.A, f.B, f.C)); list.Add(new MeshFace(f.A, f.C, f.D)); }
      }
      bool changed = list.Count != m_mesh.m_faces.Count;
      m_mesh.m_faces.Clear();
      m_mesh.m_faces.AddRange(list);
      m_mesh.m_faceNormals.Clear();
      return changed;
    }

    public void Clear() => m_mesh.m_faces.Clear();

    public IEnumerator<MeshFace> GetEnumerator() => m_mesh.m_faces.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>The vertex normals of a mesh.</summary>
  public partial class MeshVertexNormalList : IEnumerable<Vector3f>
  {
    readonly Mesh m_mesh;
    internal MeshVertexNormalList(Mesh mesh) { m_mesh = mesh; }

    public int Count => m_mesh.m_normals.Count;
    public Vector3f this[int index] { get => m_mesh.m_normals[index]; set => m_mesh.m_normals[index] = value; }

    /// <summary>Each vertex normal is the unit average of the normals of its faces.</summary>
    public bool ComputeNormals()
    {
      var sums = new Vector3d[m_mesh.m_vertices.Count];
      foreach (var f in m_mesh.m_faces)
      {
        var n = m_mesh.FaceNormal(f);
        sums[f.A] = sums[f.A] + n; sums[f.B] = sums[f.B] + n; sums[f.C] = sums[f.C] + n;
        if (f.IsQuad) sums[f.D] = sums[f.D] + n;
      }
      m_mesh.m_normals.Clear();
      foreach (var s in sums)
      {
        var u = GeometryMath.Unit(s);
        m_mesh.m_normals.Add(new Vector3f((float)u.X, (float)u.Y, (float)u.Z));
      }
      return m_mesh.m_faces.Count > 0;
    }

    public IEnumerator<Vector3f> GetEnumerator() => m_mesh.m_normals.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>The face normals of a mesh.</summary>
  public partial class MeshFaceNormalList : IEnumerable<Vector3f>
  {
    readonly Mesh m_mesh;
    internal MeshFaceNormalList(Mesh mesh) { m_mesh = mesh; }

    public int Count => m_mesh.m_faceNormals.Count;
    public Vector3f this[int index] { get => m_mesh.m_faceNormals[index]; set => m_mesh.m_faceNormals[index] = value; }

    public bool ComputeFaceNormals()
    {
      m_mesh.m_faceNormals.Clear();
      foreach (var f in m_mesh.m_faces)
      {
        var n = m_mesh.FaceNormal(f);
        m_mesh.m_faceNormals.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
      }
      return m_mesh.m_faces.Count > 0;
    }

    public IEnumerator<Vector3f> GetEnumerator() => m_mesh.m_faceNormals.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>The ngons of a mesh.</summary>
  public partial class MeshNgonList : IEnumerable<MeshNgon>
  {
    readonly Mesh m_mesh;
    internal MeshNgonList(Mesh mesh) { m_mesh = mesh; }

    public int Count => m_mesh.m_ngons.Count;
    public MeshNgon this[int index] => m_mesh.m_ngons[index];
    public int AddNgon(MeshNgon ngon) { m_mesh.m_ngons.Add(ngon); return Count - 1; }

    public int NgonIndexFromFaceIndex(int meshFaceIndex)
    {
      for (int i = 0; i < m_mesh.m_ngons.Count; i++)
        if (m_mesh.m_ngons[i].FaceIndexList().Contains((uint)meshFaceIndex)) return i;
      return -1;
    }

    public IEnumerator<MeshNgon> GetEnumerator() => m_mesh.m_ngons.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>The edges of a mesh between welded vertices (vertices at the same location count
  /// as one).</summary>
  public partial class MeshTopologyEdgeList
  {
    readonly Mesh m_mesh;
    List<(Point3d, Point3d)> m_edges;
    internal MeshTopologyEdgeList(Mesh mesh) { m_mesh = mesh; }

    List<(Point3d, Point3d)> Edges()
    {
      if (m_edges != null) return m_edges;
      m_edges = new List<(Point3d, Point3d)>();
      var seen = new HashSet<(float, float, float, float, float, float)>();
      foreach (var f in m_mesh.m_faces)
        foreach (var (a, b) in f.Edges())
        {
          var pa = m_mesh.m_vertices[a];
          var pb = m_mesh.m_vertices[b];
          var ka = (pa.X, pa.Y, pa.Z);
          var kb = (pb.X, pb.Y, pb.Z);
          var key = ka.CompareTo(kb) <= 0 ? (ka.Item1, ka.Item2, ka.Item3, kb.Item1, kb.Item2, kb.Item3) : (kb.Item1, kb.Item2, kb.Item3, ka.Item1, ka.Item2, ka.Item3);
          if (seen.Add(key)) m_edges.Add((m_mesh.V(a), m_mesh.V(b)));
        }
      return m_edges;
    }

    public int Count => Edges().Count;
    public Line EdgeLine(int topologyEdgeIndex)
    {
      var e = Edges()[topologyEdgeIndex];
      return new Line(e.Item1, e.Item2);
    }
  }
}

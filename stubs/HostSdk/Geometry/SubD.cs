// Stand-in for the host application's SDK: SubDs hold their control net (vertices, edges,
// faces); the limit surface is not computed, so surface queries use the control net.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public enum SubDComponentLocation { Unset = 0, ControlNet = 1, Surface = 2 }

  /// <summary>A subdivision object, kept as its control net.</summary>
  public partial class SubD : GeometryBase
  {
    internal readonly List<SubDVertex> m_vertices = new List<SubDVertex>();
    internal readonly List<SubDEdge> m_edges = new List<SubDEdge>();
    internal readonly List<SubDFace> m_faces = new List<SubDFace>();
    uint m_nextId = 1;

    public SubD() { }

    public override ObjectType ObjectType => ObjectType.SubD;
    public override bool IsValid => m_faces.Count > 0;

    public SubDFaceList Faces => new SubDFaceList(this);
    public SubDVertexList Vertices => new SubDVertexList(this);
    public SubDEdgeList Edges => new SubDEdgeList(this);

    internal SubDVertex AddVertex(Point3d p)
    {
      var v = new SubDVertex(this, m_nextId++, p);
      m_vertices.Add(v);
      return v;
    }

    readonly Dictionary<(uint, uint), SubDEdge> m_edgeIndex = new Dictionary<(uint, uint), SubDEdge>();

    internal SubDEdge FindOrAddEdge(SubDVertex a, SubDVertex b)
    {
      var key = (Math.Min(a.Id, b.Id), Math.Max(a.Id, b.Id));
      if (m_edgeIndex.TryGetValue(key, out var e)) return e;
      e = new SubDEdge(this, m_nextId++, a, b);
      m_edges.Add(e);
      m_edgeIndex[key] = e;
      return e;
    }

    internal SubDFace AddFace(IList<SubDVertex> verts)
    {
      var f = new SubDFace(this, m_nextId++, verts);
      for (int i = 0; i < verts.Count; i++)
        f.m_edges.Add(FindOrAddEdge(verts[i], verts[(i + 1) % verts.Count]));
      m_faces.Add(f);
      return f;
    }

    /// <summary>A SubD whose control net is the mesh (its vertices and faces; an ngon becomes
    /// one face).</summary>
    public static SubD CreateFromMesh(Mesh mesh) => CreateFromMesh(mesh, null);

    /// <summary>
    /// The options argument is not read here, so the result is the same as CreateFromMesh(mesh);
    /// the host SDK uses these options, for example to choose creases and corners.
    /// </summary>
    public static SubD CreateFromMesh(Mesh mesh, SubDCreationOptions options)
    {
      if (mesh == null || mesh.m_faces.Count == 0) return null;
      var subd = new SubD();
      var verts = mesh.m_vertices.Select(p => subd.AddVertex(new Point3d(p.X, p.Y, p.Z))).ToList();
      var inNgon = new HashSet<int>();
      foreach (var ngon in mesh.m_ngons)
      {
        subd.AddFace(ngon.BoundaryVertexIndexList().Select(i => verts[(int)i]).ToList());
        foreach (var f in ngon.FaceIndexList()) inNgon.Add((int)f);
      }
      for (int i = 0; i < mesh.m_faces.Count; i++)
      {
        if (inNgon.Contains(i)) continue;
        var f = mesh.m_faces[i];
        subd.AddFace(f.IsTriangle ? new[] { verts[f.A], verts[f.B], verts[f.C] } : new[] { verts[f.A], verts[f.B], verts[f.C], verts[f.D] });
      }
      // Vertices no face uses are dropped.
      var used = new HashSet<SubDVertex>(subd.m_faces.SelectMany(f => f.m_vertices));
      subd.m_vertices.RemoveAll(v => !used.Contains(v));
      return subd;
    }

    /// <summary>The component that the index names (its type and id), or null.</summary>
    public SubDComponent ComponentFromComponentIndex(ComponentIndex componentIndex)
    {
      switch (componentIndex.ComponentIndexType)
      {
        case ComponentIndexType.SubdVertex: return Vertices.Find(componentIndex.Index);
        case ComponentIndexType.SubdEdge: return Edges.Find(componentIndex.Index);
        case ComponentIndexType.SubdFace: return Faces.Find(componentIndex.Index);
        default: return null;
      }
    }

    /// <summary>The limit surface is not computed by the stand-in: the brep has one face per
    /// control net face (bilinear; a triangle as a quad with a collapsed side, a larger face as a
    /// fan of those).</summary>
    public Brep ToBrep() => ToBrep(SubDToBrepOptions.Default);

    /// <summary>
    /// The options argument is not read here, so PackFaces makes no difference; in the host SDK it
    /// chooses whether the brep's faces are packed.
    /// </summary>
    public Brep ToBrep(SubDToBrepOptions options)
    {
      var brep = new Brep();
      foreach (var f in m_faces)
      {
        var p = f.m_vertices.Select(v => v.ControlNetPoint).ToList();
        if (p.Count == 4) brep.AddSurfaceFace(NurbsSurface.CreateFromCorners(p[0], p[1], p[2], p[3]));
        else
          for (int k = 1; k + 1 < p.Count; k++)
            brep.AddSurfaceFace(NurbsSurface.CreateFromCorners(p[0], p[k], p[k + 1], p[k + 1]));
      }
      return brep;
    }

    public override GeometryBase Duplicate()
    {
      var s = new SubD();
      var map = new Dictionary<SubDVertex, SubDVertex>();
      foreach (var v in m_vertices) map[v] = s.AddVertex(v.ControlNetPoint);
      foreach (var f in m_faces) s.AddFace(f.m_vertices.Select(v => map[v]).ToList()).PerFaceColor = f.PerFaceColor;
      return s;
    }

    internal override IEnumerable<Point3d> BoundingPoints() => m_vertices.Select(v => v.ControlNetPoint);

    public override bool Transform(Transform xform)
    {
      foreach (var v in m_vertices) v.ControlNetPoint = GeometryMath.Xform(v.ControlNetPoint, xform);
      return true;
    }
  }

  /// <summary>Options for making a SubD from a mesh.</summary>
  public partial class SubDCreationOptions
  {
    public static SubDCreationOptions Smooth => new SubDCreationOptions();
  }

  /// <summary>Options for making a brep from a SubD.</summary>
  public partial class SubDToBrepOptions
  {
    public static SubDToBrepOptions Default => new SubDToBrepOptions();
    public static SubDToBrepOptions DefaultPacked => new SubDToBrepOptions { PackFaces = true };
    public static SubDToBrepOptions DefaultUnpacked => new SubDToBrepOptions { PackFaces = false };
    public bool PackFaces { get; set; }
  }

  /// <summary>Base of SubD vertices, edges and faces.</summary>
  public abstract partial class SubDComponent
  {
    internal SubDComponent(SubD parent, uint id) { ParentSubD = parent; Id = id; }

    public SubD ParentSubD { get; }
    public uint Id { get; }
    public bool IsDeleted { get; internal set; }
    public abstract ComponentIndex ComponentIndex();
  }

  public partial class SubDVertex : SubDComponent
  {
    internal SubDVertex(SubD parent, uint id, Point3d p) : base(parent, id) { ControlNetPoint = p; }
    public Point3d ControlNetPoint { get; set; }
    public override ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.SubdVertex, (int)Id);
  }

  public partial class SubDEdge : SubDComponent
  {
    internal SubDEdge(SubD parent, uint id, SubDVertex from, SubDVertex to) : base(parent, id) { VertexFrom = from; VertexTo = to; }
    public SubDVertex VertexFrom { get; }
    public SubDVertex VertexTo { get; }
    public Line ControlNetLine => new Line(VertexFrom.ControlNetPoint, VertexTo.ControlNetPoint);
    public override ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.SubdEdge, (int)Id);
  }

  public partial class SubDFace : SubDComponent
  {
    internal readonly List<SubDVertex> m_vertices;
    internal readonly List<SubDEdge> m_edges = new List<SubDEdge>();

    internal SubDFace(SubD parent, uint id, IEnumerable<SubDVertex> vertices) : base(parent, id)
    {
      m_vertices = vertices.ToList();
      PerFaceColor = System.Drawing.Color.Empty;
    }

    public int VertexCount => m_vertices.Count;
    public int EdgeCount => m_edges.Count;
    public SubDVertex VertexAt(int index) => m_vertices[index];
    public SubDEdge EdgeAt(int index) => m_edges[index];
    public System.Drawing.Color PerFaceColor { get; set; }
    public override ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.SubdFace, (int)Id);

    /// <summary>Frame at the average of the face's control points, normal from the polygon's
    /// area vector, x toward the first vertex.</summary>
    public Plane ControlNetCenterFrame
    {
      get
      {
        var p = m_vertices.Select(v => v.ControlNetPoint).ToList();
        var c = new Point3d(p.Average(q => q.X), p.Average(q => q.Y), p.Average(q => q.Z));
        var n = Vector3d.Zero;
        for (int i = 0; i < p.Count; i++) n = n + GeometryMath.Cross(p[i] - c, p[(i + 1) % p.Count] - c);
        n = GeometryMath.Unit(n);
        var x = p[0] - c;
        x = GeometryMath.Unit(x - n * GeometryMath.Dot(x, n));
        return new Plane(c, x, GeometryMath.Cross(n, x));
      }
    }

    /// <summary>The limit surface is not computed: the control net frame.</summary>
    public Plane SurfaceCenterFrame => ControlNetCenterFrame;
  }
}

namespace Rhino.Geometry.Collections
{
  public partial class SubDFaceList : IEnumerable<SubDFace>
  {
    readonly SubD m_subd;
    internal SubDFaceList(SubD subd) { m_subd = subd; }
    public int Count => m_subd.m_faces.Count;
    public SubDFace First => m_subd.m_faces.FirstOrDefault();
    public SubDFace Find(int id) => m_subd.m_faces.FirstOrDefault(f => f.Id == (uint)id);
    public SubDFace Find(uint id) => Find((int)id);
    public IEnumerator<SubDFace> GetEnumerator() => m_subd.m_faces.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class SubDVertexList : IEnumerable<SubDVertex>
  {
    readonly SubD m_subd;
    internal SubDVertexList(SubD subd) { m_subd = subd; }
    public int Count => m_subd.m_vertices.Count;
    public SubDVertex First => m_subd.m_vertices.FirstOrDefault();
    public SubDVertex Find(int id) => m_subd.m_vertices.FirstOrDefault(v => v.Id == (uint)id);
    public SubDVertex Find(uint id) => Find((int)id);
    public IEnumerator<SubDVertex> GetEnumerator() => m_subd.m_vertices.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class SubDEdgeList : IEnumerable<SubDEdge>
  {
    readonly SubD m_subd;
    internal SubDEdgeList(SubD subd) { m_subd = subd; }
    public int Count => m_subd.m_edges.Count;
    public SubDEdge First => m_subd.m_edges.FirstOrDefault();
    public SubDEdge Find(int id) => m_subd.m_edges.FirstOrDefault(e => e.Id == (uint)id);
    public SubDEdge Find(uint id) => Find((int)id);
    public IEnumerator<SubDEdge> GetEnumerator() => m_subd.m_edges.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

/*
 * Holds the options of a mesh sphere command. GetSetting loads them from the command's settings
 * and SetSetting saves them. AddGetOptions puts them on a getter, and UpdateGetOptions reads back
 * the style after an option is picked. Only the current style's options are added, so the other
 * style's options appear only after AddGetOptions runs again. Mesh then builds a unit sphere at
 * the origin, from latitude rings or from a subdivided cube pushed onto the sphere.
 */
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;

namespace Commands.Commands.TestCommands
{
  /// <summary>
  /// The options of TestMeshSphere: a UV sphere with vertical and around face counts, or a quad
  /// sphere (a subdivided cube pushed onto the sphere) with a density. Mesh is a unit sphere
  /// centred at the world origin, built from the current options.
  /// </summary>
  class MeshSphereOptions
  {
    static readonly string[] g_styles = { "UV", "Quad" };
    int m_style;
    OptionInteger m_vertical = new OptionInteger(8, 2, 1000);
    OptionInteger m_around = new OptionInteger(16, 3, 1000);
    OptionInteger m_density = new OptionInteger(4, 1, 100);
    /// <summary>
    /// Stays -1 until AddGetOptions has run, so before then no picked option matches the style
    /// list.
    /// </summary>
    int m_style_index = -1;

    public void GetSetting(Command command)
    {
      // Stored values are clamped to the same ranges the options allow; style 0 is UV and 1 is
      // Quad.
      m_style = command.Settings.GetInteger("Style", 0, 0, g_styles.Length - 1);
      m_vertical.CurrentValue = command.Settings.GetInteger("VerticalFaces", 8, 2, 1000);
      m_around.CurrentValue = command.Settings.GetInteger("AroundFaces", 16, 3, 1000);
      m_density.CurrentValue = command.Settings.GetInteger("Density", 4, 1, 100);
    }

    public void SetSetting(Command command)
    {
      command.Settings.SetInteger("Style", m_style);
      command.Settings.SetInteger("VerticalFaces", m_vertical.CurrentValue);
      command.Settings.SetInteger("AroundFaces", m_around.CurrentValue);
      command.Settings.SetInteger("Density", m_density.CurrentValue);
    }

    public void AddGetOptions(GetBaseClass getter)
    {
      // The returned index is kept so UpdateGetOptions can tell a style pick from other options.
      m_style_index = getter.AddOptionList("Style", g_styles, m_style);
      if (m_style == 0)
      {
        getter.AddOptionInteger("VerticalFaces", ref m_vertical);
        getter.AddOptionInteger("AroundFaces", ref m_around);
      }
      else
      {
        getter.AddOptionInteger("Density", ref m_density);
      }
    }

    /// <summary>Integer options keep their new values themselves; only the style list is read here.</summary>
    public void UpdateGetOptions(GetBaseClass getter)
    {
      var option = getter.Option();
      if (option != null && option.Index == m_style_index)
        m_style = option.CurrentListOptionIndex;
    }

    public Mesh Mesh => m_style == 0 ? UVSphere(m_vertical.CurrentValue, m_around.CurrentValue) : QuadSphere(m_density.CurrentValue);

    static Mesh UVSphere(int vertical, int around)
    {
      var mesh = new Mesh();
      // Vertex 0 is the south pole, rings 1 to vertical-1 follow with around vertices each, then
      // the north pole. For example, 8 and 16 give 1 + 7·16 + 1 = 114 vertices.
      mesh.Vertices.Add(0, 0, -1);
      for (int i = 1; i < vertical; i++)
      {
        double phi = Math.PI * i / vertical - Math.PI / 2;
        for (int j = 0; j < around; j++)
        {
          double theta = 2 * Math.PI * j / around;
          mesh.Vertices.Add(Math.Cos(phi) * Math.Cos(theta), Math.Cos(phi) * Math.Sin(theta), Math.Sin(phi));
        }
      }
      int top = mesh.Vertices.Add(0, 0, 1);
      // Maps ring i and column j to a vertex index; j % around wraps the last column back to the
      // first so the seam closes.
      int Ring(int i, int j) => 1 + (i - 1) * around + (j % around);
      for (int j = 0; j < around; j++)
      {
        // Triangles fan out from each pole, and quads fill the gaps between neighbouring rings.
        // For example, 8 and 16 give 16 + 16 + 6·16 = 128 faces.
        mesh.Faces.AddFace(0, Ring(1, j + 1), Ring(1, j));
        mesh.Faces.AddFace(top, Ring(vertical - 1, j), Ring(vertical - 1, j + 1));
        for (int i = 1; i < vertical - 1; i++)
          mesh.Faces.AddFace(Ring(i, j), Ring(i, j + 1), Ring(i + 1, j + 1), Ring(i + 1, j));
      }
      mesh.Normals.ComputeNormals();
      return mesh;
    }

    static Mesh QuadSphere(int density)
    {
      var corners = new[]
      {
        new Point3d(-1, -1, -1), new Point3d(1, -1, -1), new Point3d(1, 1, -1), new Point3d(-1, 1, -1),
        new Point3d(-1, -1, 1), new Point3d(1, -1, 1), new Point3d(1, 1, 1), new Point3d(-1, 1, 1)
      };
      // A cube from -1 to 1 on each axis, with density divisions along each edge.
      var mesh = Mesh.CreateFromBox(corners, density, density, density);
      for (int i = 0; i < mesh.Vertices.Count; i++)
      {
        var v = new Vector3d(mesh.Vertices[i].X, mesh.Vertices[i].Y, mesh.Vertices[i].Z);
        // Scaling each vertex to unit length moves it onto the sphere; cube surface points are
        // never at the origin.
        v.Unitize();
        mesh.Vertices.SetVertex(i, new Point3d(v.X, v.Y, v.Z));
      }
      mesh.Normals.ComputeNormals();
      return mesh;
    }
  }
}

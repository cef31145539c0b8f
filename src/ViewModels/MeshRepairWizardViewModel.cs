/*
 * Drives a three-page mesh repair wizard for one document, which is held by its runtime serial
 * number and looked up again on each use. CheckMesh picks a mesh and builds a MeshReport listing
 * the faces behind each kind of problem. RepairMesh edits a duplicate of the mesh from that
 * report, writes it back in one undo record and checks the result again; Undo swaps in the copy
 * taken before the last repair. Every change to the report goes through Report, which raises
 * change notices for the properties derived from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Commands.ViewModels
{
  /// <summary>
  /// State of the mesh repair wizard of one document: the mesh being repaired, what its check
  /// found, and the page the wizard shows.
  /// </summary>
  public class MeshRepairWizardViewModel : ViewModel
  {
    public const int PageCount = 3;
    readonly uint m_doc_serial;
    Guid m_mesh_id = Guid.Empty;
    /// <summary>
    /// Copy of the mesh as it was before the last repair; it is null when there is nothing to put
    /// back, which also turns the Undo button off.
    /// </summary>
    Mesh m_undo_mesh;
    MeshReport m_report;

    public MeshRepairWizardViewModel(uint documentRuntimeSerialNumber)
    {
      m_doc_serial = documentRuntimeSerialNumber;
      CheckMeshCommand = new Command((s, e) => CheckMesh());
      RepairMeshCommand = new Command((s, e) => RepairMesh());
      UndoCommand = new Command((s, e) => Undo());
      NextCommand = new Command((s, e) => CurrentPanelIndex++);
      BackCommand = new Command((s, e) => CurrentPanelIndex--);
      m_text = Localization.LocalizeString("Check a mesh for problems, then repair it.", 1221);
    }

    RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(m_doc_serial);

    public Command CheckMeshCommand { get; }
    public Command RepairMeshCommand { get; }
    public Command UndoCommand { get; }
    public Command NextCommand { get; }
    public Command BackCommand { get; }

    public event EventHandler CurrentPanelIndexChanged;
    int m_panel_index;
    public int CurrentPanelIndex
    {
      get => m_panel_index;
      set
      {
        // The value is clamped to pages 0 to PageCount - 1, so Next on the last page (2 + 1 = 3)
        // stays at 2 and Back on the first page stays at 0.
        var index = Math.Max(0, Math.Min(PageCount - 1, value));
        if (!SetProperty(index, ref m_panel_index)) return;
        RaisePropertyChanged(nameof(NextButtonEnabled));
        RaisePropertyChanged(nameof(BackButtonEnabled));
        CurrentPanelIndexChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    string m_text;
    public string TextAreaText { get => m_text; private set => SetProperty(value, ref m_text); }

    public bool CheckButtonEnabled => true;
    public bool RepairMeshBtnEnabled => m_report != null && m_report.ProblemCount > 0;
    public bool UndoButtonEnabled => m_undo_mesh != null;
    public bool NextButtonEnabled => m_report != null && CurrentPanelIndex < PageCount - 1;
    public bool BackButtonEnabled => CurrentPanelIndex > 0;

    public string DegenerateFacesText => ProblemText(Localization.LocalizeString("Degenerate faces", 1222), m_report?.DegenerateFaces);
    public bool DegererateFacesChecked => m_report?.DegenerateFaces.Count > 0;
    public string ZeroLengthEdgesText => ProblemText(Localization.LocalizeString("Zero length edges", 1223), m_report?.ShortEdgeFaces);
    public bool ZeroLengthEdgesChecked => m_report?.ShortEdgeFaces.Count > 0;
    public string DuplicateFacesText => ProblemText(Localization.LocalizeString("Duplicate faces", 1224), m_report?.DuplicateFaces);
    public bool DuplicateFacesChecked => m_report?.DuplicateFaces.Count > 0;
    public string NonManifoldEdgesText => ProblemText(Localization.LocalizeString("Non-manifold edges", 1225), m_report?.NonManifoldFaces);
    public bool NonManifoldEdgesChecked => m_report?.NonManifoldFaces.Count > 0;
    public string InconsistentNormalsText => $"{Localization.LocalizeString("Inconsistent normals", 1226)}: {m_report?.FlippedEdgeCount ?? 0}";
    public bool InconsistentNormalsChecked => m_report?.FlippedEdgeCount > 0;
    public string DisjointPiecesText => $"{Localization.LocalizeString("Disjoint pieces", 1227)}: {m_report?.PieceCount ?? 0}";
    public bool DisjointChecked => m_report?.PieceCount > 1;

    static string ProblemText(string name, ICollection<int> faces) => $"{name}: {faces?.Count ?? 0}";

    /// <summary>Asks for a mesh and checks it.</summary>
    public void CheckMesh()
    {
      var rc = Rhino.Input.RhinoGet.GetOneObject(Localization.LocalizeString("Select mesh to check", 1228), false, ObjectType.Mesh, out var objref);
      if (rc != Rhino.Commands.Result.Success || objref?.Mesh() == null)
        return;
      m_mesh_id = objref.ObjectId;
      m_undo_mesh = null;
      Report(objref.Mesh());
    }

    Mesh CurrentMesh => Document?.Objects.FindId(m_mesh_id)?.Geometry as Mesh;

    void Report(Mesh mesh)
    {
      // Faces are judged against the model's absolute tolerance, or against
      // RhinoMath.ZeroTolerance when there is no document. A null mesh clears the report, and the
      // text then says the mesh is gone.
      m_report = mesh == null ? null : new MeshReport(mesh, Document?.ModelAbsoluteTolerance ?? RhinoMath.ZeroTolerance);
      TextAreaText = m_report?.ToString() ?? Localization.LocalizeString("The mesh is gone.", 1229);
      // Every property computed from m_report is named here, and one added later must be listed
      // too or its control keeps the old value.
      foreach (var name in new[] { nameof(RepairMeshBtnEnabled), nameof(UndoButtonEnabled), nameof(NextButtonEnabled),
        nameof(DegenerateFacesText), nameof(DegererateFacesChecked), nameof(ZeroLengthEdgesText), nameof(ZeroLengthEdgesChecked),
        nameof(DuplicateFacesText), nameof(DuplicateFacesChecked), nameof(NonManifoldEdgesText), nameof(NonManifoldEdgesChecked),
        nameof(InconsistentNormalsText), nameof(InconsistentNormalsChecked), nameof(DisjointPiecesText), nameof(DisjointChecked) })
        RaisePropertyChanged(name);
      RhinoApp.WriteLine(TextAreaText);
    }

    /// <summary>Removes the bad faces, unifies the normals and splits off disjoint pieces, then checks again.</summary>
    public void RepairMesh()
    {
      var doc = Document;
      var mesh = CurrentMesh;
      // Nothing happens before a check. A mesh deleted since the check clears the report instead
      // of being repaired.
      if (doc == null || m_report == null)
        return;
      if (mesh == null)
      {
        Report(null);
        return;
      }
      var repaired = mesh.DuplicateMesh();
      // Distinct lists a face once even when it has several problems, such as a duplicate face
      // with a short edge, so the removed count printed below counts faces.
      var bad_faces = m_report.DegenerateFaces.Concat(m_report.ShortEdgeFaces).Concat(m_report.DuplicateFaces).Concat(m_report.NonManifoldFaces).Distinct().ToList();
      if (bad_faces.Count > 0)
        repaired.Faces.DeleteFaces(bad_faces, true);
      if (m_report.FlippedEdgeCount > 0)
        repaired.UnifyNormals();
      // The mesh is split at unwelded edges only when the check found more than one piece;
      // otherwise the whole repaired mesh is the single piece.
      var pieces = m_report.PieceCount > 1 ? repaired.ExplodeAtUnweldedEdges() : new[] { repaired };
      using (new RhinoDocUndoRecord(doc, Localization.LocalizeString("Mesh Repair", 1230)))
      {
        m_undo_mesh = mesh.DuplicateMesh();
        doc.Objects.Replace(m_mesh_id, pieces[0]);
        foreach (var piece in pieces.Skip(1))
          doc.Objects.AddMesh(piece, doc.Objects.FindId(m_mesh_id)?.Attributes);
      }
      doc.Views.Redraw();
      RhinoApp.WriteLine(Localization.LocalizeString("Mesh repaired: {0} face(s) removed, {1} piece(s).", 1231), bad_faces.Count, pieces.Length);
      Report(CurrentMesh);
    }

    /// <summary>Puts back the mesh as it was before the last repair.</summary>
    public void Undo()
    {
      var doc = Document;
      if (doc == null || m_undo_mesh == null)
        return;
      doc.Objects.Replace(m_mesh_id, m_undo_mesh);
      m_undo_mesh = null;
      doc.Views.Redraw();
      Report(CurrentMesh);
    }

    /// <summary>What the check found: the faces to remove for each problem.</summary>
    class MeshReport
    {
      public readonly List<int> DegenerateFaces = new List<int>();
      public readonly List<int> ShortEdgeFaces = new List<int>();
      public readonly List<int> DuplicateFaces = new List<int>();
      public readonly List<int> NonManifoldFaces = new List<int>();
      public readonly int FlippedEdgeCount;
      public readonly int PieceCount;
      readonly int m_face_count;

      /// <summary>
      /// One pass over the faces puts each face into the problem lists and records its edges. A
      /// face that fails the validity, index or area test goes only into DegenerateFaces and skips
      /// every other test.
      /// </summary>
      public MeshReport(Mesh mesh, double tolerance)
      {
        m_face_count = mesh.Faces.Count;
        // Holds each face's corners as a sorted list such as "1,2,5", so a face with the same
        // corners in any order or winding counts as a duplicate from its second occurrence on.
        var seen = new HashSet<string>();
        // Each edge (lower vertex index first) with the faces using it and the direction they run it.
        var edges = new Dictionary<(int, int), List<(int face, bool forward)>>();
        // Union-find over vertex indices: every face edge joins its two vertices, and the roots
        // left at the end count the connected pieces.
        var parent = Enumerable.Range(0, mesh.Vertices.Count).ToArray();
        // Find walks to the root and points each visited entry at its grandparent on the way,
        // which shortens later lookups.
        int Find(int x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; }
        for (var fi = 0; fi < mesh.Faces.Count; fi++)
        {
          var f = mesh.Faces[fi];
          var corners = (f.IsTriangle ? new[] { f.A, f.B, f.C } : new[] { f.A, f.B, f.C, f.D });
          // Area is compared with tolerance squared, so with a tolerance of 0.01 a face must cover
          // more than 0.0001 square units.
          if (!f.IsValid() || corners.Any(v => v < 0 || v >= mesh.Vertices.Count) || Area(mesh, corners) <= tolerance * tolerance)
          {
            DegenerateFaces.Add(fi);
            continue;
          }
          if (!seen.Add(string.Join(",", corners.OrderBy(v => v))))
            DuplicateFaces.Add(fi);
          for (var i = 0; i < corners.Length; i++)
          {
            int a = corners[i], b = corners[(i + 1) % corners.Length];
            if (mesh.Vertices.Point3dAt(a).DistanceTo(mesh.Vertices.Point3dAt(b)) <= tolerance && !ShortEdgeFaces.Contains(fi))
              ShortEdgeFaces.Add(fi);
            // Putting the lower index first lets both faces of an edge find the same list; forward
            // records whether the face runs the edge from low to high.
            var key = a < b ? (a, b) : (b, a);
            if (!edges.TryGetValue(key, out var list))
              edges[key] = list = new List<(int, bool)>();
            list.Add((fi, a < b));
            parent[Find(a)] = Find(b);
          }
        }
        // Consistently oriented neighbours run a shared edge in opposite directions, so two
        // distinct faces running it the same way count as one flipped edge.
        foreach (var list in edges.Values)
        {
          // Two faces on an edge is manifold; with more, every face after the first two is marked,
          // so an edge shared by 4 faces marks 2.
          if (list.Count > 2)
            NonManifoldFaces.AddRange(list.Skip(2).Select(e => e.face).Where(fi => !NonManifoldFaces.Contains(fi)));
          else if (list.Count == 2 && list[0].forward == list[1].forward && list[0].face != list[1].face)
            FlippedEdgeCount++;
        }
        // Only vertices of non-degenerate faces count; for a triangle D repeats C, so taking all
        // four corners adds nothing.
        var used = mesh.Faces.Where((f, fi) => !DegenerateFaces.Contains(fi)).SelectMany(f => new[] { f.A, f.B, f.C, f.D }).Where(v => v >= 0 && v < parent.Length).Distinct();
        // Pieces are the distinct roots: two separate triangles give 2, and one connected patch
        // gives 1.
        PieceCount = used.Select(Find).Distinct().Count();
      }

      static double Area(Mesh mesh, int[] corners)
      {
        var p0 = mesh.Vertices.Point3dAt(corners[0]);
        var area = 0.0;
        // The polygon is split into a fan from the first corner, so a unit square gives two
        // triangles of 0.5 each, for an area of 1.
        for (var i = 1; i + 1 < corners.Length; i++)
          area += Vector3d.CrossProduct(mesh.Vertices.Point3dAt(corners[i]) - p0, mesh.Vertices.Point3dAt(corners[i + 1]) - p0).Length / 2;
        return area;
      }

      /// <summary>
      /// Disjoint pieces add just 1 to the count however many there are, so a split alone is enough
      /// to enable Repair.
      /// </summary>
      public int ProblemCount => DegenerateFaces.Count + ShortEdgeFaces.Count + DuplicateFaces.Count + NonManifoldFaces.Count + FlippedEdgeCount + (PieceCount > 1 ? 1 : 0);

      public override string ToString()
      {
        var sb = new StringBuilder();
        sb.AppendLine(string.Format(Localization.LocalizeString("The mesh has {0} face(s) in {1} piece(s).", 1232), m_face_count, PieceCount));
        if (ProblemCount == 0)
          sb.Append(Localization.LocalizeString("No problems were found.", 1233));
        else
          sb.Append(string.Format(Localization.LocalizeString("Degenerate faces: {0}, zero length edges: {1}, duplicate faces: {2}, non-manifold edges: {3}, inconsistent normals: {4}.", 1234),
            DegenerateFaces.Count, ShortEdgeFaces.Count, DuplicateFaces.Count, NonManifoldFaces.Count, FlippedEdgeCount));
        return sb.ToString();
      }
    }
  }
}

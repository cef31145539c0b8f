/*
 * Drives analysis, mesh repair, point deviation and clipping plane commands through Session.Run,
 * which takes a command name followed by its typed inputs, and then checks the document's objects
 * or the text the commands printed. Each test starts from Session.NewDocument, so tests share no
 * objects. Panels are worked by typed tokens: "PanelButton" or "PanelValue", then the panel's
 * name, then a button label or name=value pairs. Added reads the id of a newly created object from
 * the output, so one command's result can be fed to the next.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace Commands.Tests
{
  /// <summary>Analysis panels, mesh repair wizard, point deviation and clipping planes, from typed input.</summary>
  public class AnalysisTests
  {
    /// <summary>
    /// The pattern takes "Added ", an optional single word and a space, then 36 hex digits and
    /// dashes. The last match is used, so the object added last wins. When nothing matches, Last
    /// throws and the test fails there.
    /// </summary>
    static Guid Added(string output) => Guid.Parse(Regex.Matches(output, @"Added (?:\w+ )?([0-9a-f-]{36})").Cast<Match>().Last().Groups[1].Value);
    static VisualAnalysisMode Mode(Guid id) => VisualAnalysisMode.Find(id);

    /// <summary>
    /// Creates a clipping plane from two typed corner points and returns its id from the "Added"
    /// line.
    /// </summary>
    static Guid ClippingPlane(RhinoDoc doc) => Added(Session.Run("ClippingPlane", "0,0,0", "10,10"));

    [Fact]
    public void DraftAngleAnalysisTurnsModeOnAndShowsPanel()
    {
      var doc = Session.NewDocument();
      var id = Added(Session.Run("Box", "0,0,0", "10,10,10"));
      var output = Session.Run("DraftAngleAnalysis", id.ToString());
      Assert.Contains("DraftAngleAnalysisPanel shown", output);
      Assert.True(doc.Objects.FindId(id).InVisualAnalysisMode(Mode(VisualAnalysisMode.RhinoDraftAngleAnalysisModeId)));
      // Escape at the object prompt ends the command before the panel opens, so no "shown" text
      // appears.
      Assert.DoesNotContain("shown", Session.Run("DraftAngleAnalysis", "Escape"));
    }

    [Fact]
    public void DraftAnglePanelAddsPartingCurves()
    {
      var doc = Session.NewDocument();
      var id = Added(Session.Run("Box", "0,0,0", "10,10,10"));
      // Both panel buttons are pressed while the command is still running, and Add curves makes
      // exactly one parting curve for this box.
      Session.Run("DraftAngleAnalysis", id.ToString(),
        "PanelButton", "DraftAngleAnalysisPanel", "Parting curves",
        "PanelButton", "DraftAngleAnalysisPanel", "Add curves");
      Assert.Single(doc.Objects, o => o.ObjectType == ObjectType.Curve);
    }

    [Fact]
    public void EdgeContinuityPanelAddsAndRemovesPairs()
    {
      var doc = Session.NewDocument();
      var id = Added(Session.Run("Box", "0,0,0", "10,10,10"));
      var mode = Mode(VisualAnalysisMode.RhinoEdgeContinuityAlalysisModeId);
      Assert.Contains("1 object(s) added", Session.Run("EdgeContinuity", id.ToString()));
      Assert.True(doc.Objects.FindId(id).InVisualAnalysisMode(mode));
      // Removing every edge pair also takes the box out of the edge continuity mode.
      Session.Run("PanelButton", "EdgeContinuityPanel", "Remove all edge pairs");
      Assert.False(doc.Objects.FindId(id).InVisualAnalysisMode(mode));
    }

    [Fact]
    public void MeshRepairWizardFindsAndRemovesDuplicateFace()
    {
      var doc = Session.NewDocument();
      var mesh = Mesh.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(1, 1, 1)), 1, 1, 1);
      // Re-adding face 0 gives the six-face box a seventh face that duplicates the first, so check
      // reports 1 duplicate, repair leaves 6 faces and undo brings back 7.
      mesh.Faces.AddFace(mesh.Faces[0]);
      var id = doc.Objects.AddMesh(mesh);
      // Check and repair run in one chain, so the output holds both the duplicate count and the
      // repair's clean result.
      var output = Session.Run("MeshRepair", "PanelButton", "MeshRepairPanel", "CheckMeshCommand", id.ToString(),
        "PanelButton", "MeshRepairPanel", "RepairMeshCommand");
      Assert.Contains("duplicate faces: 1", output);
      Assert.Contains("No problems were found.", output);
      Assert.Equal(6, ((Mesh)doc.Objects.FindId(id).Geometry).Faces.Count);
      Session.Run("PanelButton", "MeshRepairPanel", "UndoCommand");
      Assert.Equal(7, ((Mesh)doc.Objects.FindId(id).Geometry).Faces.Count);
    }

    [Fact]
    public void MeshRepairOfDeletedMeshSaysSo()
    {
      var doc = Session.NewDocument();
      var mesh = Mesh.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(1, 1, 1)), 1, 1, 1);
      mesh.Faces.AddFace(mesh.Faces[0]);
      var id = doc.Objects.AddMesh(mesh);
      Session.Run("MeshRepair", "PanelButton", "MeshRepairPanel", "CheckMeshCommand", id.ToString());
      // Deleting the mesh after the check leaves the panel holding an id that no longer resolves,
      // which the repair button reports.
      doc.Objects.Delete(id, true);
      Assert.Contains("The mesh is gone.", Session.Run("PanelButton", "MeshRepairPanel", "RepairMeshCommand"));
    }

    [Fact]
    public void PointDeviationMeasuresPointsAndMakesHairs()
    {
      var doc = Session.NewDocument();
      var mesh = Added(Session.Run("MeshBox", "0,0,0", "10,10,10"));
      var p1 = Added(Session.Run("Point", "5,5,12"));
      // The box top is at z=10, so p1 is 2 units off the mesh and p2 is 0.2 units off.
      var p2 = Added(Session.Run("Point", "5,5,10.2"));
      var output = Session.Run("PointDeviation", mesh.ToString(), p1 + "," + p2);
      // The count of 1 and the average of 0.2 show that only p2 is measured at first and p1 lies
      // beyond the starting ignore limit.
      Assert.Contains("Point count: 1", output);
      Assert.Contains("Average distance: 0.2", output);
      // Ignore=3 brings p1 in, and a hair scale of 2 doubles each deviation into a hair: 0.2*2 =
      // 0.4 and 2*2 = 4.
      Session.Run("PanelValue", "PointDeviationPanel", "Ignore=3", "Hair scale=2", "",
        "PanelButton", "PointDeviationPanel", "Make hair permanent", "PanelButton", "PointDeviationPanel", "End");
      // Lengths are rounded to 6 places so floating error does not break the exact comparison.
      var hairs = doc.Objects.Where(o => o.ObjectType == ObjectType.Curve).Select(o => Math.Round(((Curve)o.Geometry).GetLength(), 6));
      Assert.Equal(new[] { 0.4, 4 }, hairs.OrderBy(l => l));
    }

    [Fact]
    public void ClippingPlanePropertiesEditsNameDepthAndViews()
    {
      var doc = Session.NewDocument();
      var id = ClippingPlane(doc);
      // The empty last input ends the command. Removing Perspective leaves the plane with no
      // views, and ListViews then prints that view as No.
      var output = Session.Run("ClippingPlaneProperties", id.ToString(), "Name", "Front", "ClipDepthEnabled", "ClipDepth", "5", "RemoveView", "Perspective", "ListViews", "");
      var cp = (ClippingPlaneObject)doc.Objects.FindId(id);
      Assert.Equal("Front", cp.Attributes.Name);
      Assert.True(cp.ClippingPlaneGeometry.PlaneDepthEnabled);
      Assert.Equal(5, cp.ClippingPlaneGeometry.PlaneDepth);
      Assert.Empty(cp.ClippingPlaneGeometry.ViewportIds());
      Assert.Contains("Perspective : No", output);
    }

    [Fact]
    public void ClippingPlaneDepthSetsDepth()
    {
      var doc = Session.NewDocument();
      var id = ClippingPlane(doc);
      // "Depth=3" sets the option in one token, DepthEnabled toggles clipping depth on, and the
      // empty input finishes.
      Session.Run("ClippingPlaneDepth", id.ToString(), "Depth=3", "DepthEnabled", "");
      var cp = (ClippingPlaneObject)doc.Objects.FindId(id);
      Assert.Equal(3, cp.ClippingPlaneGeometry.PlaneDepth);
      Assert.True(cp.ClippingPlaneGeometry.PlaneDepthEnabled);
    }

    [Fact]
    public void ClippingPlaneManagerOpensFilledAndHides()
    {
      var doc = Session.NewDocument();
      ClippingPlane(doc);
      Session.Run("TestClippingPlaneManager");
      var panel = (UI.ClippingPlaneManagerPanel)Rhino.UI.Panels.GetPanel(UI.ClippingPlaneManagerPanel.PanelId);
      // Single requires exactly one TreeGridView among the content's direct children, and its
      // items come from the plane created above.
      var tree = ((Eto.Forms.Container)panel.Content).Children.OfType<Eto.Forms.TreeGridView>().Single();
      Assert.NotEmpty((Eto.Forms.TreeGridItemCollection)tree.DataStore);
      Session.Run("-TestClippingPlaneManager", "Hide");
      Assert.False(Rhino.UI.Panels.IsPanelVisible(UI.ClippingPlaneManagerPanel.PanelId));
    }

    [Fact]
    public void ResetAttributesRemovesClippedViews()
    {
      var doc = Session.NewDocument();
      var id = ClippingPlane(doc);
      // Escape cancels, so the plane keeps its viewports. The empty input at 643 accepts the
      // reset, which clears them.
      Session.Run("TestClippingPlaneResetAttributes", id.ToString(), "Escape");
      Assert.NotEmpty(((ClippingPlaneObject)doc.Objects.FindId(id)).ClippingPlaneGeometry.ViewportIds());
      Session.Run("TestClippingPlaneResetAttributes", id.ToString(), "");
      Assert.Empty(((ClippingPlaneObject)doc.Objects.FindId(id)).ClippingPlaneGeometry.ViewportIds());
    }
  }
}

/*
 * Tests for box editing, edge and surface fillets, surface matching and Make2D, driven through
 * Session.Run: each test types a command and its answers, then checks the document geometry or the
 * returned output text. Ids and Box turn that output and the document back into bounding boxes
 * that can be compared. FloorAndWall builds the shared fixture: a 10 by 10 floor at z = 0 and a 10
 * by 10 wall standing in the plane x = 10.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Commands.Commands.BoxEdit;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace Commands.Tests
{
  /// <summary>Box edit, edge and surface fillets, multi-match and Make2D, typed at the command line.</summary>
  public class EditCommandsTests
  {
    /// <summary>
    /// Collects the object ids from every "Added &lt;kind&gt; &lt;guid&gt;" line, in the order the
    /// objects were added, so ids[0] is the first object the run created.
    /// </summary>
    static string[] Ids(string output) => Regex.Matches(output, @"Added \w+ ([0-9a-f-]{36})").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

    // A floor and a wall meeting along x = 10.
    static string[] FloorAndWall(out RhinoDoc doc)
    {
      doc = Session.NewDocument();
      // The floor is added first, so callers get ids[0] = floor and ids[1] = wall.
      return Ids(Session.Run("SrfPt", "0,0,0", "10,0,0", "10,10,0", "0,10,0", "SrfPt", "10,0,0", "10,10,0", "10,10,10", "10,0,10"));
    }

    /// <summary>
    /// The true flag asks for a tight box, so the exact coordinates in the asserts below match to
    /// six decimals.
    /// </summary>
    static BoundingBox Box(RhinoDoc doc, string id) => doc.Objects.FindId(new Guid(id)).Geometry.GetBoundingBox(true);

    [Fact]
    public void BoxEditPanelResizesTheSelection()
    {
      var doc = Session.NewDocument();
      var ids = Ids(Session.Run("Box", "0,0,0", "2,4,6", "Box", "10,0,0", "11,1,1"));
      // SelAll edits the two boxes as one selection spanning x 0..11 and z 0..6; the empty answer
      // closes the value input before Apply is pressed.
      Session.Run("SelAll", "BoxEdit", "PanelValue", "BoxEditPanel", "SizeX=5", "PositionZ=5", "", "PanelButton", "BoxEditPanel", "Apply");
      // SizeX=5 scales about the selection's x centre 5.5 by 5/11: box 0's min x 0 maps to 5.5 -
      // 5.5*5/11 = 3.
      Assert.Equal(3.0, Box(doc, ids[0]).Min.X, 6);
      // Box 1's max x 11 maps to 5.5 + 5.5*5/11 = 8.
      Assert.Equal(8.0, Box(doc, ids[1]).Max.X, 6);
      // PositionZ=5 moves the selection's z centre from 3 to 5, a shift of +2, so both boxes' min
      // z goes from 0 to 2.
      Assert.Equal(2.0, Box(doc, ids[0]).Min.Z, 6);
      Assert.Equal(2.0, Box(doc, ids[1]).Min.Z, 6);
      // The prompt still reports Visible=Yes because it is printed before Visible=No takes effect;
      // the next line checks that the panel is then hidden.
      Assert.Contains("Visible=Yes", Session.Run("-BoxEdit", "Visible=No"));
      Assert.False(Rhino.UI.Panels.IsPanelVisible(Type.GetType("Commands.Commands.BoxEdit.BoxEditPanel, Commands").GUID));
    }

    [Fact]
    public void ApplyBoxEditMovesTheObjectsItIsGiven()
    {
      var doc = Session.NewDocument();
      var id = Ids(Session.Run("Box", "0,0,0", "1,1,1"))[0];
      var cmd = ApplyBoxEditCommand.Instance;
      cmd.Objects.Add(new Guid(id));
      cmd.BLocal = false;
      cmd.Xform = Transform.Translation(3, 0, 0);
      Session.Run("ApplyBoxEdit");
      Assert.Equal(3.0, Box(doc, id).Min.X, 6);
      // The command empties its Objects list after applying, so a later run does not move the same
      // objects again.
      Assert.Empty(cmd.Objects);
    }

    [Fact]
    public void BoxEditNumericControlBindsItsValue() =>
      Assert.Contains("Value.set(2.5)", Session.Run("DialogAnswers", "BoxEdit NumericUpDown=2.5", "", "TestBoxEditNumericControl"));

    [Fact]
    public void FilletEdgeTetherFilletsTheEdgesOfAPickedFace()
    {
      var doc = Session.NewDocument();
      var id = Ids(Session.Run("Box", "0,0,0", "2,2,2"))[0];
      // The runtime serial number changes only when the document object is replaced, so comparing
      // it shows that the fillet replaced the box.
      var before = doc.Objects.FindId(new Guid(id)).RuntimeSerialNumber;
      // The ":f0" suffix picks face 0 of the box as a subobject; the empty answer ends face
      // picking.
      var output = Session.Run("TestFilletEdgeTether", "NextRadius=0.5", id + ":f0", "");
      Assert.Contains("Selected 1 Objects", output);
      Assert.NotEqual(before, doc.Objects.FindId(new Guid(id)).RuntimeSerialNumber);
    }

    [Fact]
    public void MultiMatchReplacesTheSurfaceWithTheMatchedOne()
    {
      var ids = FloorAndWall(out var doc);
      // The wall's edge 0 is the match target; an unchanged object count shows that the floor was
      // replaced rather than a copy added.
      var output = Session.Run("TestMultiMatch", ids[0], ids[1] + ":e0", "");
      Assert.Contains("Command Ending Successfully", output);
      Assert.Equal(2, doc.Objects.Count);
    }

    [Fact]
    public void FilletSrfTrimsBothSurfacesAndAddsTheFillet()
    {
      var ids = FloorAndWall(out var doc);
      Session.Run("-FilletSrf", "Trim=Yes", "Radius=1", ids[0], ids[1], "");
      Assert.Equal(3, doc.Objects.Count);
      var boxes = doc.Objects.Select(o => o.Geometry.GetBoundingBox(true)).ToList();
      // A radius 1 fillet in the corner spans x 9..10 and z 0..1; the message lists every box when
      // no box matches.
      Assert.True(boxes.Any(b => Math.Abs(b.Min.X - 9) < 1e-6 && Math.Abs(b.Max.Z - 1) < 1e-6), string.Join(" | ", boxes.Select(b => b.Min + " " + b.Max)));
      // Trimming cuts the floor back to x = 9 and the wall up to z = 1.
      Assert.Contains(boxes, b => Math.Abs(b.Max.X - 9) < 1e-6);
      Assert.Contains(boxes, b => Math.Abs(b.Min.Z - 1) < 1e-6);
    }

    [Fact]
    public void FilletSrfRejectsARadiusOfZero() =>
      Assert.Contains("Radius must be greater than zero.", Session.Run("FilletSrf", "0", "Escape"));

    [Fact]
    public void FilletSrfCrvFilletsFromTheSurfaceToTheCurve()
    {
      var doc = Session.NewDocument();
      var ids = Ids(Session.Run("SrfPt", "0,0,0", "10,0,0", "10,10,0", "0,10,0", "Line", "10,0,1", "10,10,1"));
      Session.Run("-FilletSrfCrv", "Trim=No", "Radius=1", ids[0], ids[1], "");
      // The fillet is the last object added; with Trim=No the surface and the line stay, so there
      // are 3 objects.
      var fillet = doc.Objects.Last().Geometry.GetBoundingBox(true);
      Assert.Equal(3, doc.Objects.Count);
      Assert.Equal(9.0, fillet.Min.X, 6);
      Assert.Equal(1.0, fillet.Max.Z, 6);
    }

    [Fact]
    public void FilletSrfToRailRollsFromTheRailToTheSecondSurface()
    {
      var doc = Session.NewDocument();
      var ids = Ids(Session.Run("SrfPt", "0,0,0", "10,0,0", "10,10,0", "0,10,0", "SrfPt", "10,0,0", "10,10,0", "10,10,10", "10,0,10", "Line", "8,0,0", "8,10,0"));
      // The arguments go rail first, then floor, then wall; the rail at x = 8 lies 2 from the
      // wall, so the fillet spans x 8..10 and rises to z = 2.
      Session.Run("FilletSrfToRail", ids[2], ids[0], ids[1], "");
      var boxes = doc.Objects.Select(o => o.Geometry.GetBoundingBox(true)).ToList();
      Assert.True(boxes.Any(b => Math.Abs(b.Min.X - 8) < 1e-6 && Math.Abs(b.Max.X - 10) < 1e-6 && Math.Abs(b.Max.Z - 2) < 1e-6), string.Join(" | ", boxes.Select(b => b.Min + " " + b.Max)));
    }

    [Fact]
    public void FilletSrfHistoryReplaysWhenAnInputMoves()
    {
      var ids = FloorAndWall(out var doc);
      Session.Run("History", "Record=Yes", "");
      Session.Run("-FilletSrf", "Trim=No", "Radius=1", ids[0], ids[1], "");
      var fillet = doc.Objects.Last().Id;
      // Moving the wall by -2 puts it at x = 8, so the replayed fillet's min x goes from 9 to 7.
      var output = Session.Run("Move", ids[1], "0,0,0", "-2,0,0");
      // Recording is switched off again before the asserts run.
      Session.Run("History", "Record=No", "");
      Assert.True(output.Contains("History: FilletSrf replayed, 1 object(s) updated."), output);
      Assert.Equal(7.0, doc.Objects.FindId(fillet).Geometry.GetBoundingBox(true).Min.X, 6);
    }

    [Fact]
    public void Make2DDrawsTheSelectionOnItsLayer()
    {
      var doc = Session.NewDocument();
      var id = Ids(Session.Run("Box", "0,0,0", "1,2,3"))[0];
      var made = Session.Run("-Make2D", id, "LayerName", "Drawing", "");
      var layer = doc.Layers.FindName("Drawing");
      Assert.True(layer != null, made);
      // The 1×2×3 box has 12 edges, and each edge is drawn as one object on the Drawing layer.
      Assert.Equal(12, doc.Objects.Count(o => o.Attributes.LayerIndex == layer.Index));
      // A plain Make2D run with the same input reports its timing line.
      Assert.Contains("Time to Make2D", Session.Run("Make2D", id));
    }

    [Fact]
    public void Make2DMarksTheDrawingOfABlockWithItsName()
    {
      var doc = Session.NewDocument();
      var id = Ids(Session.Run("Box", "0,0,0", "1,1,1"))[0];
      // The box becomes block "Cube" with its base at 0,0,0, and -Make2D then draws every object.
      Session.Run("Block", id, "0,0,0", "Cube", "-Make2D", "All", "");
      var data = doc.Objects.Select(o => o.Attributes.UserData.Find(typeof(Commands.Make2DCommand.Make2DBlockData))).OfType<Commands.Make2DCommand.Make2DBlockData>().ToList();
      // Each of the cube's 12 drawn edges carries its own block data.
      Assert.Equal(12, data.Count);
      Assert.Equal("Cube", data[0].BlockName);
    }
  }
}

/*
 * Runs four regression checks through the shared Session. Each types a command sequence and then
 * asserts on the document, a stored setting, panel visibility or printed output. The drag strength
 * check is the only one that does not start a new document first.
 */
using System.Linq;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.Ui.Internal.DockBars;
using Xunit;

namespace Commands.Tests
{
  /// <summary>Jobs that once went wrong on typed input: the text edit page, SetFont, the drag strength panel, mesh repair.</summary>
  public class FaultTests
  {
    [Fact]
    public void ShowingTheTextEditPageChangesNoDot()
    {
      var doc = Session.NewDocument();
      // Two dots are placed and both are selected before the properties page opens. The check then
      // requires both texts to be unchanged and in creation order.
      Session.Run("TestShowTestPropertiesPanels", "Show", "Dot", "tag", "0,0,0", "Dot", "rev", "1,0,0", "SelAll", "Properties");
      Assert.Equal(new[] { "tag", "rev" }, doc.Objects.Select(o => ((TextDot)o.Geometry).Text));
    }

    [Fact]
    public void SetFontTakesThePickedFace()
    {
      Session.NewDocument();
      Session.Run("Text", "0,0,0", "hello", "");
      // An unknown family must not fail the command. The next call picks a face inside a family,
      // and the first character's report must then show both bold and italic.
      Assert.DoesNotContain("Command failed", Session.Run("TestSetFont", "All", "NoSuchFamily"));
      Session.Run("TestSetFont", "All", "Courier New", "Facename", "Courier New Bold Italic");
      var output = Session.Run("TestFirstChar", "All");
      Assert.Contains("Bold: yes", output);
      Assert.Contains("Italic: yes", output);
    }

    [Fact]
    public void DragStrengthPanelShowsTogglesHidesAndStoresItsSlider()
    {
      // 100 is only the fallback GetInteger returns when nothing is stored, so reading 40 proves
      // the typed slider value was persisted.
      Session.Run("TestETODragStrength", "Show", "PanelValue", "DragStrengthPanel", "Drag strength=40", "");
      Assert.True(Panels.IsPanelVisible(DragStrengthPanel.DockBarId));
      Assert.Equal(40, global::Commands.Commands.Developer.TestDragStrength.Instance.Settings.GetInteger("DragStrength", 100));
      // Toggle on a shown panel hides it. Hide is then run on a panel that is already hidden, and
      // it must stay hidden.
      Session.Run("TestETODragStrength", "Toggle");
      Assert.False(Panels.IsPanelVisible(DragStrengthPanel.DockBarId));
      Session.Run("TestETODragStrength", "Hide");
      Assert.False(Panels.IsPanelVisible(DragStrengthPanel.DockBarId));
    }

    [Fact]
    public void MeshRepairCountsAPatchWithZeroAreaFacesAsOnePiece()
    {
      Session.NewDocument();
      // The polyline returns to its start point, and the patch it builds must be reported as three
      // faces in one piece.
      Session.Run("TestQuasarenMeshPolyline", "0,0,0", "2,0,0", "2,2,0", "1,1,0", "0,0,0");
      Assert.Contains("3 face(s) in 1 piece(s)", Session.Run("MeshRepair", "PanelButton", "MeshRepairPanel", "CheckMeshCommand", "All"));
    }
  }
}

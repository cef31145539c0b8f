/*
 * Runs point deviation from the command line. It makes sure the panel is registered and open, asks
 * for the test objects and then the points, and passes both to the document's shared view model,
 * which the panel and display also read. Cancelling either selection returns that result before
 * anything is measured.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Commands.Commands.PointDeviationCommand
{
  /// <summary>
  /// Opens the point deviation panel, then measures the chosen points against the chosen test
  /// objects; the panel's Start button runs it too.
  /// </summary>
  public class PointDeviationCommand : Command
  {
    public override string EnglishName => "PointDeviation";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Panels.RegisterPanel(PlugIn, typeof(PointDeviationPanel), Localization.LocalizeString("Point Deviation", 271), (System.Drawing.Icon)null);
      if (!Panels.IsPanelVisible(PointDeviationPanel.PanelId))
        Panels.OpenPanel(PointDeviationPanel.PanelId);

      var go = new GetObject();
      go.SetCommandPrompt(Localization.LocalizeString("Select curves, surfaces, polysurfaces or meshes to test", 272));
      go.GeometryFilter = ObjectType.Curve | ObjectType.Surface | ObjectType.Brep | ObjectType.Extrusion | ObjectType.Mesh;
      // Asks for at least one object, with no upper limit (0).
      go.GetMultiple(1, 0);
      if (go.CommandResult() != Result.Success)
        return go.CommandResult();
      var tests = go.Objects().Select(o => o.Geometry()).ToList();

      var gp = new GetObject();
      gp.SetCommandPrompt(Localization.LocalizeString("Select points to compare", 273));
      gp.GeometryFilter = ObjectType.Point | ObjectType.PointSet;
      gp.GetMultiple(1, 0);
      if (gp.CommandResult() != Result.Success)
        return gp.CommandResult();
      // A point object contributes its location and a point cloud contributes all of its points;
      // any other object contributes none.
      var points = gp.Objects().SelectMany(o => o.Point() != null ? new[] { o.Point().Location } : (o.Geometry() as Rhino.Geometry.PointCloud)?.ToArray() ?? new Rhino.Geometry.Point3d[0]).ToList();

      // One view model per document is kept in the document's runtime data and created on first
      // use, so the panel for this document shows these same results.
      var view_model = doc.RuntimeData.GetValue(typeof(PointDeviationViewModel), rhinoDoc => new PointDeviationViewModel(rhinoDoc.RuntimeSerialNumber)) as PointDeviationViewModel;
      view_model.Measure(tests, points);
      PointDeviationPanel.FromDocument(doc.RuntimeSerialNumber)?.SetMode(false, true);
      doc.Objects.UnselectAll();
      doc.Views.Redraw();
      RhinoApp.WriteLine(view_model.FormatResults());
      return Result.Success;
    }
  }
}

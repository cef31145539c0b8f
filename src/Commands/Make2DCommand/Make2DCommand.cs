/*
 * Selects geometry, lets the user adjust a shared Make2DProperties model, and lays out one or more
 * projected drawings of that geometry through Make2DHelper. RunCommand collects the objects, an
 * ordered view list, the clipping planes active in the current view and the current view's
 * near-plane rectangle, then builds the helper. RunInteractive (a dialog) or RunScript
 * (command-line options) edits the model by reference. Afterwards RunCommand resolves the chosen
 * view, decides which stored rectangle to register against, and for the chosen layout calls
 * ComputeHld and then Draw2D once per projected view. The static helpers find matching document
 * viewports, fit their frustums to the selection's bounding box, check layer names and compare
 * rectangle orientations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Forms;
using Commands.Commands.Make2DCommand;

namespace Commands.Commands.Make2DCommand
{
  /// <summary>
  /// Command class. The only static field is g_assembly, and every helper below is static, so no
  /// state is kept in the class between runs; persistent choices travel through Settings and the
  /// model.
  /// </summary>
  public class Make2DCommand : Command
  {
    /// <summary>
    /// Assembly handed to the Localization overloads that accept one; it is read once for the whole
    /// class.
    /// </summary>
    static readonly Assembly g_assembly = typeof(Make2DCommand).Assembly;
    public override string EnglishName => LOC.COMMANDNAME("Make2D");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The GetObject is disposed when this block ends, and every early return inside the command
      // leaves through it.
      using (var go = new GetObject())
      {
        var view = doc.Views.ActiveView;
        // Without an active viewport there is no projection or near plane to work from, so the
        // command fails before it prompts.
        if (view?.ActiveViewport == null)
          return Result.Failure;

        // Reorder the views list so that the current view is first
        var views = new List<RhinoView>();
        // Views that have no active viewport are skipped. The starting view is inserted at index 0
        // and the rest keep their list order, so a model ViewIndex of 0 means the view the command
        // started in.
        foreach (var v in doc.Views.GetViewList(ViewTypeFilter.All))
        {
          if (v.ActiveViewport == null)
            continue;
          if (v.Equals(view))
            views.Insert(0, v);
          else
            views.Add(v);
        }

        go.SetCommandPrompt(Localization.LocalizeString("Select objects to draw", g_assembly, 758));
        // Limits picking to these geometry kinds; GroupSelect makes picking one member select its
        // whole group.
        go.GeometryFilter = Rhino.DocObjects.ObjectType.Point
          | Rhino.DocObjects.ObjectType.PointSet
          | Rhino.DocObjects.ObjectType.Curve
          | Rhino.DocObjects.ObjectType.Surface
          | Rhino.DocObjects.ObjectType.Mesh
          | Rhino.DocObjects.ObjectType.Annotation
          | Rhino.DocObjects.ObjectType.InstanceReference
          | Rhino.DocObjects.ObjectType.TextDot
          | Rhino.DocObjects.ObjectType.SubD
          | Rhino.DocObjects.ObjectType.PolysrfFilter;
        go.GroupSelect = true;
        // At least one object and no upper limit (0). A cancelled or failed pick returns that
        // result unchanged.
        go.GetMultiple(1, 0);
        if (go.CommandResult() != Result.Success)
          return go.CommandResult();

        var objects = go.Objects();

        if (objects.Length < 1)
        {
          RhinoApp.WriteLine(Localization.LocalizeString("No valid geometry was selected. Nothing done", 1902));
          return Result.Failure;
        }

        // Projection
        var parallel = view.ActiveViewport.IsParallelProjection;

        // Construct an outline from the ActiveView's near clipping plane

        // A “Near plane” is a rectangular plane that is perpendicular to View Direction (called also camera optical axis), that comes immediately before View Frustum. Those elements which are located within the view cone, but in front of the Near plane, will not be displayed (clipped).

        RhinoViewport focused_viewport = view.ActiveViewport;
        // GetNearRect gives the corners in row order (bottom-left, bottom-right, top-left,
        // top-right), so adding 0, 1, 3, 2 and then 0 again walks the rectangle's edges as a
        // closed five-point loop. Indices 0 to 3 of pline are then consecutive corners, which the
        // Rect00, 10, 11 and 01 slots below rely on.
        Point3d[] points = focused_viewport.GetNearRect();
        // Stays null when the viewport does not return exactly four corners.
        Polyline pline = null;
        if (points.Length == 4)
        {
          pline = new Polyline();
          pline.Add(points[0]);
          pline.Add(points[1]);
          pline.Add(points[3]);
          pline.Add(points[2]);
          pline.Add(points[0]);
        }

        // The reordered view array is passed in, so model.ViewIndex later indexes this same list.
        var model = Make2DProperties.FromSettings(Settings, views.ToArray());

          // Hidden and locked clipping planes are found as well. Only planes that act in the
          // active viewport go to the helper, while the count of all planes found decides the flag
          // given to the dialog.
          var enumSettings = new Rhino.DocObjects.ObjectEnumeratorSettings();
          enumSettings.ActiveObjects = true;
          enumSettings.HiddenObjects = true;
          enumSettings.LockedObjects = true;
          var clippingPlanes = doc.Objects.GetObjectsByType<Rhino.DocObjects.ClippingPlaneObject>(enumSettings).ToArray();
          var visibleClippers = new List<Rhino.DocObjects.ClippingPlaneObject>();
          foreach (var clip in clippingPlanes)
          {
            // ViewportIds lists the viewports a clipping plane acts in; a plane is kept only when
            // the active viewport is among them.
            var ids = clip.ClippingPlaneGeometry.ViewportIds();
            if (ids.Contains(view.ActiveViewport.Id))
              visibleClippers.Add(clip);
          }

          var showIntersections = view.DisplayPipeline.DisplayPipelineAttributes.ShowClipIntersectionSurfaces;
          // Page views pass Guid.Empty; any other view passes its active viewport id.
          Guid excludeViewportIds = view is RhinoPageView ? Guid.Empty : view.ActiveViewportID;
          // The helper is built before the options are edited. UpdateProperties, called just
          // before drawing, hands it the final model, projection flag and rectangle.
          var make2d = new Make2DHelper(doc, objects, visibleClippers.ToArray(), model, pline, parallel, showIntersections, excludeViewportIds);

          // True when the document holds any clipping plane at all, even one not active in this
          // view.
          var saveClipPlanes = clippingPlanes.Length > 0;

          // Both branches edit the model in place through ref. Any result other than Success, such
          // as Nothing or Cancel, stops the command before anything is drawn.
          var result = mode == RunMode.Scripted
            ? RunScript(ref model)
            : RunInteractive(ref model, saveClipPlanes);

          if (result != Result.Success)
            return result;

          // The selection is read after the options step; these objects are deselected once the
          // drawing is finished.
          var selected_objects = doc.Objects.GetSelectedObjects(includeLights: true, includeGrips: true);

        // Use the maybe new projection settings
        var true_view = views[model.ViewIndex];
        if (true_view?.ActiveViewport == null)
        {
          // fall back to the input view
          true_view = view;
        }
        // When another view was chosen, the projection type and near rectangle are rebuilt from
        // it. If that view does not return four corners, the rectangle from the starting view
        // stays in use.
        if (!true_view.Equals(view))  // projection settings chaned
        {
          parallel = true_view.ActiveViewport.IsParallelProjection;

          // Construct an outline from the ActiveView's near clipping plane
          points = true_view.ActiveViewport.GetNearRect();
          if (points.Length == 4)
          {
            if (pline != null)
            {
              pline.Clear();
            }
            else
            {
              pline = new Polyline();
            }
            pline.Add(points[0]);
            pline.Add(points[1]);
            pline.Add(points[3]);
            pline.Add(points[2]);
            pline.Add(points[0]);
          }
        }
        var proj = true_view.ActiveViewport.ViewportType;

          // Without registration the current rectangle is simply stored in the slot for its
          // direction: Top for a camera along Z, Front along Y, Side along X, Pers for any
          // perspective view. IsParallelTo returns nonzero for either sense, so opposite views
          // share a slot, and parallel views along any other direction store nothing here.
          if (!model.RegisterWithPrevious)
          {
            if (parallel)
            {
              if (true_view.ActiveViewport.CameraZ.IsParallelTo(Vector3d.ZAxis) != 0)
              {
                // Slot order 00, 10, 11, 01 matches pline indices 0 to 3 of the walked loop.
                model.TopRect00 = pline[0];
                model.TopRect10 = pline[1];
                model.TopRect11 = pline[2];
                model.TopRect01 = pline[3];
              }
              else if (true_view.ActiveViewport.CameraZ.IsParallelTo(Vector3d.YAxis) != 0)
              {
                model.FrontRect00 = pline[0];
                model.FrontRect10 = pline[1];
                model.FrontRect11 = pline[2];
                model.FrontRect01 = pline[3];
              }
              else if (true_view.ActiveViewport.CameraZ.IsParallelTo(Vector3d.XAxis) != 0)
              {
                model.SideRect00 = pline[0];
                model.SideRect10 = pline[1];
                model.SideRect11 = pline[2];
                model.SideRect01 = pline[3];
              }
            }
            else
            {
              model.PersRect00 = pline[0];
              model.PersRect10 = pline[1];
              model.PersRect11 = pline[2];
              model.PersRect01 = pline[3];
            }
          }
          else
          {
            // With registration, a named view whose name equals the chosen viewport's name is
            // tried first. Its near-plane corners are walked in the same 0, 1, 3, 2 order as the
            // current rectangle.
            int index = EqualsNamedView(doc, true_view);

            bool assignNamed = false;

            if (index >= 0)
            {
              var points_named = doc.NamedViews[index].Viewport.GetNearPlaneCorners();
              var pline_named = new Polyline();
              pline_named.Add(points_named[0]);
              pline_named.Add(points_named[1]);
              pline_named.Add(points_named[3]);
              pline_named.Add(points_named[2]);
              pline_named.Add(points_named[0]);

              // The named rectangle replaces the current one only when every edge is parallel or
              // anti-parallel to the matching edge of the current rectangle; size and position are
              // not compared, so a differently sized rectangle with the same orientation still
              // wins.
              if (ParallelPolylines(pline_named, pline))
              {
                assignNamed = true;
                pline = pline_named;
              }
            }

            // Otherwise the stored rectangle for this direction is rebuilt as a closed loop and
            // tested the same way. On a match the stored rectangle is used, so output registers to
            // the earlier placement; on a mismatch the slot is overwritten with the current
            // rectangle for the next run.
            if (!assignNamed)
            {
              var pline_view = new Polyline();

              if (parallel)
              {
                // Slots by camera axis, either sense: Top for Z, Front for Y, Side for X, NE for
                // (-1,-1,-1), NW for (1,-1,-1), SE for (-1,1,-1), SW for (1,1,-1). IsParallelTo
                // compares directions only, so the diagonal test vectors need not be unit length.
                if (true_view.ActiveViewport.CameraZ.IsParallelTo(Vector3d.ZAxis) != 0)
                {
                  pline_view.Add(model.TopRect00);
                  pline_view.Add(model.TopRect10);
                  pline_view.Add(model.TopRect11);
                  pline_view.Add(model.TopRect01);
                  pline_view.Add(model.TopRect00);

                  if (ParallelPolylines(pline_view, pline))
                  {
                    pline = pline_view;
                  }
                  else
                  {
                    model.TopRect00 = pline[0];
                    model.TopRect10 = pline[1];
                    model.TopRect11 = pline[2];
                    model.TopRect01 = pline[3];
                  }
                }
                else if (true_view.ActiveViewport.CameraZ.IsParallelTo(Vector3d.YAxis) != 0)
                {
                  pline_view.Add(model.FrontRect00);
                  pline_view.Add(model.FrontRect10);
                  pline_view.Add(model.FrontRect11);
                  pline_view.Add(model.FrontRect01);
                  pline_view.Add(model.FrontRect00);

                  if (ParallelPolylines(pline_view, pline))
                  {
                    pline = pline_view;
                  }
                  else
                  {
                    model.FrontRect00 = pline[0];
                    model.FrontRect10 = pline[1];
                    model.FrontRect11 = pline[2];
                    model.FrontRect01 = pline[3];
                  }
                }
                else if (true_view.ActiveViewport.CameraZ.IsParallelTo(Vector3d.XAxis) != 0)
                {
                  pline_view.Add(model.SideRect00);
                  pline_view.Add(model.SideRect10);
                  pline_view.Add(model.SideRect11);
                  pline_view.Add(model.SideRect01);
                  pline_view.Add(model.SideRect00);

                  if (ParallelPolylines(pline_view, pline))
                  {
                    pline = pline_view;
                  }
                  else
                  {
                    model.SideRect00 = pline[0];
                    model.SideRect10 = pline[1];
                    model.SideRect11 = pline[2];
                    model.SideRect01 = pline[3];
                  }
                }
                else if (true_view.ActiveViewport.CameraZ.IsParallelTo(new Vector3d(-1, -1, -1)) != 0)
                {
                  pline_view.Add(model.NE00);
                  pline_view.Add(model.NE10);
                  pline_view.Add(model.NE11);
                  pline_view.Add(model.NE01);
                  pline_view.Add(model.NE00);

                  if (ParallelPolylines(pline_view, pline))
                  {
                    pline = pline_view;
                  }
                  else
                  {
                    model.NE00 = pline[0];
                    model.NE10 = pline[1];
                    model.NE11 = pline[2];
                    model.NE01 = pline[3];
                  }
                }
                else if (true_view.ActiveViewport.CameraZ.IsParallelTo(new Vector3d(1, -1, -1)) != 0)
                {
                  pline_view.Add(model.NW00);
                  pline_view.Add(model.NW10);
                  pline_view.Add(model.NW11);
                  pline_view.Add(model.NW01);
                  pline_view.Add(model.NW00);

                  if (ParallelPolylines(pline_view, pline))
                  {
                    pline = pline_view;
                  }
                  else
                  {
                    model.NW00 = pline[0];
                    model.NW10 = pline[1];
                    model.NW11 = pline[2];
                    model.NW01 = pline[3];
                  }
                }
                else if (true_view.ActiveViewport.CameraZ.IsParallelTo(new Vector3d(-1, 1, -1)) != 0)
                {
                  pline_view.Add(model.SE00);
                  pline_view.Add(model.SE10);
                  pline_view.Add(model.SE11);
                  pline_view.Add(model.SE01);
                  pline_view.Add(model.SE00);

                  if (ParallelPolylines(pline_view, pline))
                  {
                    pline = pline_view;
                  }
                  else
                  {
                    model.SE00 = pline[0];
                    model.SE10 = pline[1];
                    model.SE11 = pline[2];
                    model.SE01 = pline[3];
                  }
                }
                else if (true_view.ActiveViewport.CameraZ.IsParallelTo(new Vector3d(1, 1, -1)) != 0)
                {
                  pline_view.Add(model.SW00);
                  pline_view.Add(model.SW10);
                  pline_view.Add(model.SW11);
                  pline_view.Add(model.SW01);
                  pline_view.Add(model.SW00);

                  if (ParallelPolylines(pline_view, pline))
                  {
                    pline = pline_view;
                  }
                  else
                  {
                    model.SW00 = pline[0];
                    model.SW10 = pline[1];
                    model.SW11 = pline[2];
                    model.SW01 = pline[3];
                  }
                }
                else
                {
                  // Every parallel direction not matched above shares this single Odd slot, so two
                  // different odd directions overwrite each other's stored rectangle in turn.
                  pline_view.Add(model.OddRect00);
                  pline_view.Add(model.OddRect10);
                  pline_view.Add(model.OddRect11);
                  pline_view.Add(model.OddRect01);
                  pline_view.Add(model.OddRect00);

                  if (ParallelPolylines(pline_view, pline))
                  {
                    pline = pline_view;
                  }
                  else
                  {
                    model.OddRect00 = pline[0];
                    model.OddRect10 = pline[1];
                    model.OddRect11 = pline[2];
                    model.OddRect01 = pline[3];
                  }
                }
              }
              else  // perspective
              {
                // Perspective views have two slots. The current rectangle is checked against Pers
                // and then against Pers2; if neither matches, PersIndex picks the slot to
                // overwrite and flips, so the two most recent distinct perspective rectangles are
                // kept. Example: PersIndex 0 writes Pers and becomes 1; the next mismatch writes
                // Pers2 and sets it back to 0.
                pline_view.Clear();


                // Just load the previous perspective rect and see if it fits
                pline_view.Add(model.PersRect00);
                pline_view.Add(model.PersRect10);
                pline_view.Add(model.PersRect11);
                pline_view.Add(model.PersRect01);
                pline_view.Add(model.PersRect00);

                if (ParallelPolylines(pline_view, pline))
                {
                  pline = pline_view;
                }
                else
                {
                  pline_view.Clear();

                  // Just load the other perspective rect and see if it fits
                  pline_view.Add(model.Pers2Rect00);
                  pline_view.Add(model.Pers2Rect10);
                  pline_view.Add(model.Pers2Rect11);
                  pline_view.Add(model.Pers2Rect01);
                  pline_view.Add(model.Pers2Rect00);

                  if (ParallelPolylines(pline_view, pline))
                  {
                    pline = pline_view;
                  }
                  else
                  {

                    // Save the different perspective rect and replace the current one

                    if (model.PersIndex == 0)
                    {
                      model.PersRect00 = pline[0];
                      model.PersRect10 = pline[1];
                      model.PersRect11 = pline[2];
                      model.PersRect01 = pline[3];
                      model.PersIndex = 1;
                    }
                    else
                    {
                      model.Pers2Rect00 = pline[0];
                      model.Pers2Rect10 = pline[1];
                      model.Pers2Rect11 = pline[2];
                      model.Pers2Rect01 = pline[3];
                      model.PersIndex = 0;
                    }
                  }

                }

              }
            }

          }


          // An empty layer name falls back to the localized default.
          if (model.LayerName.Length < 1)
          {
            model.LayerName = Localization.LocalizeString("Make2D", g_assembly, 1323);
          }

          // Used for all layouts

          make2d.UpdateProperties(model, parallel, pline);

          // Make the 2D drawing

          var sw = Stopwatch.StartNew();
          // The stopwatch started just above times only the projection and drawing. The rough box
          // is the union of the selection's fast bounding boxes and is used to place and size
          // every projected view below.
          var rhinoObjectTest = RoughBoundingBox(objects);

          // CPlane layout: one projection along the chosen view's construction plane, drawn on
          // that plane with centered justification.
          if (model.LayoutStyle == LayoutStyle.CPlane)
          {
            var constructionPlane = true_view.ActiveViewport.ConstructionPlane();
            // Use same CPlane for alignment and projection
            var plan1 = Make2DHelper.GetPlanView(true_view.ActiveViewport, constructionPlane, rhinoObjectTest);

            // ComputeHld reports failure through its out error; the message is printed and the
            // command returns Cancel. Every layout below follows this same pattern, and a Cancel
            // also skips saving the model.
            if(make2d.ComputeHld(plan1, Localization.LocalizeString("CPlane projection... ", g_assembly, 760), out var error))
            {
              // After the projection succeeds, the plane's origin moves to the point on it nearest
              // the selection's centre, so the drawing lands beside the geometry rather than at
              // the original plane origin.
              constructionPlane.Origin = constructionPlane.ClosestPoint(rhinoObjectTest.Center);
              make2d.Draw2D(new Point2d(0, 0), constructionPlane, JustificationStyle.Centered, 1.0, false);
            }
            else
            {
              RhinoApp.WriteLine(error);
              return Result.Cancel;
            }

          }
          else if (model.LayoutStyle == LayoutStyle.ThreeView)
          {
            // This branch draws a single projection of the chosen view on the world XY plane.
            var active_viewport_tmp = new ViewportInfo(true_view.ActiveViewport);
            // A parallel view is refitted around the selection; a perspective view is used as it
            // is. Example: a camera-space box of size (10, 4, 6) puts the camera 6 units along
            // CameraZ from the box centre, with left/right ±5.5, bottom/top ±2.2, near 2.7 and far
            // 9.9, so the box depth, from 3 to 9 in front of the camera, fits with a 10% margin.
            if (active_viewport_tmp.IsParallelProjection)
            {
              Transform vXform = active_viewport_tmp.GetXform(CoordinateSystem.World, CoordinateSystem.Camera);
              Point3d[] rBox = rhinoObjectTest.GetCorners();
              Point3d rCenter = rhinoObjectTest.Center;
              var rhinoTransformedBox = new BoundingBox(rBox, vXform);
              // A box with no volume, such as planar curves seen face-on, would give zero depth
              // and thus near and far both 0. Inflating each side by 1% of the diagonal keeps the
              // frustum usable.
              if (rhinoTransformedBox.Volume < doc.ModelAbsoluteTolerance)
                rhinoTransformedBox.Inflate(0.01 * rhinoTransformedBox.Diagonal.Length);
              Vector3d size = rhinoTransformedBox.Diagonal;
              active_viewport_tmp.SetCameraLocation(rCenter + size.Z * active_viewport_tmp.CameraZ);
              active_viewport_tmp.SetFrustum(-1.1 * size.X / 2.0, 1.1 * size.X / 2.0, -1.1 * size.Y / 2.0, 1.1 * size.Y / 2.0, 0.9 * size.Z / 2.0, 1.1 * size.Z * 3.0 / 2.0);
            }

            if (make2d.ComputeHld(active_viewport_tmp, Localization.LocalizeString("View projection ", g_assembly, 761), out string error))
            {
              // This is the only layout that passes true as Draw2D's last argument.
              make2d.Draw2D(new Point2d(0, 0), Plane.WorldXY, JustificationStyle.LeftJustified, 1.0, true);
            }
            else
            {
              RhinoApp.WriteLine(error);
              return Result.Cancel;
            }
          }
          else if (model.LayoutStyle == LayoutStyle.Us4View)
          {
            // Front view

            var constructionRightFront = new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.ZAxis);
            // Third-angle layout: front at the origin, right view to its right, top view above the
            // front, and perspective at the top right. The front plane uses world X and Z as its
            // axes, the top uses WorldXY and the right uses WorldYZ.
            var constructionTop = Plane.WorldXY;
            var constructionRight = Plane.WorldYZ;

            // The annotation box is computed once and set on the helper before any of the axis
            // views is projected.
            BoundingBox world_box = make2d.AnnotationBoxWorldAxisViews();

            make2d.SetWorldAnnotationBoundingBox(world_box);

            var plan1 = Make2DHelper.GetPlanView(constructionRightFront, rhinoObjectTest);
            // A document viewport already looking the same way replaces the generated plan view,
            // with its frustum refitted to the selection. When several match, the one named like
            // the localized view name wins; if none qualifies the generated view is kept.
            var plan1Test = GetParallelViewport(doc, plan1.CameraDirection, Localization.LocalizeString("Front", 1809), rhinoObjectTest);
            if (plan1Test != null)
            {
              plan1 = new ViewportInfo(plan1Test);
            }
            if (make2d.ComputeHld(plan1, Localization.LocalizeString("Front view ", g_assembly, 762), out string error))
            {
              make2d.Draw2D(new Point2d(0, 0), Plane.WorldXY, JustificationStyle.LeftJustified, 1.0, false);
            }
            else
            {
              RhinoApp.WriteLine(error);
              return Result.Cancel;
            }

            // Right view

            Vector3d offsetXY = make2d.Make2DBoundingBox().Diagonal;
            // Offsets come from the diagonal of make2d's bounding box after the front view is
            // drawn, flattened to XY and padded by a fifth of the diagonal's length. Example: a
            // diagonal of (10, 6, 0) has length about 11.66, so epsilon is about 2.33 and the
            // offset about (12.33, 8.33); the right view starts at x 12.33 and the top view at y
            // 8.33.
            double epsilon = offsetXY.Length / 5.0;
            offsetXY.Z = 0.0;
            offsetXY.X += epsilon;
            offsetXY.Y += epsilon;

            var view2 = Make2DHelper.GetPlanView(constructionRight, rhinoObjectTest);
            var view2Test = GetParallelViewport(doc, view2.CameraDirection, Localization.LocalizeString("Right", 1810), rhinoObjectTest);
            if (view2Test != null)
            {
              view2 = view2Test;
            }
            if (make2d.ComputeHld(view2, Localization.LocalizeString("Right view ", g_assembly, 763), out error))
            {
              make2d.Draw2D(new Point2d(offsetXY.X, 0), Plane.WorldXY, JustificationStyle.LeftJustified, 1.0, false);
            }
            else
            {
              RhinoApp.WriteLine(error);
              return Result.Cancel;
            }

            // Top view

            Vector3d maxXY = make2d.Make2DBoundingBox().Diagonal;
            // maxXY is read after the front and right views; maxXYZ below is read after the top
            // view as well. The perspective size takes its X from the first and its Y from the
            // second.
            maxXY.Z = 0.0;

            var view3 = Make2DHelper.GetPlanView(constructionTop, rhinoObjectTest);
            var view3Test = GetParallelViewport(doc, view3.CameraDirection, Localization.LocalizeString("Top", 1817), rhinoObjectTest);
            if (view3Test != null)
            {
              view3 = view3Test;
            }
            if (make2d.ComputeHld(view3, Localization.LocalizeString("Top view ", g_assembly, 764), out error))
            {
              make2d.Draw2D(new Point2d(0, offsetXY.Y), Plane.WorldXY, JustificationStyle.LeftJustified, 1.0, false);
            }
            else
            {
              RhinoApp.WriteLine(error);
              return Result.Cancel;
            }

            // Discover the maximum size
            Vector3d maxXYZ = make2d.Make2DBoundingBox().Diagonal;
            maxXYZ.Z = 0.0;
            var offsetForPerspective = new Vector2d(maxXY.X, maxXYZ.Y);

            // Perspective view

            var perspectiveTest = GetPerspectiveViewport(doc, true_view, Localization.LocalizeString("Perspective", 1818));
            // A perspective viewport from the document is used when one is found; if it is in fact
            // parallel it is drawn with the numeric 1.0 argument like the axis views, otherwise
            // with offsetForPerspective. Without one, Make2DHelper builds a perspective view
            // around the selection box.
            if (perspectiveTest != null)
            {
              var view4 = new ViewportInfo(perspectiveTest);
              if (make2d.ComputeHld(view4, Localization.LocalizeString("Perspective view ", g_assembly, 765), out error))
              {
                if (perspectiveTest.IsParallelProjection)
                {
                  make2d.Draw2D(new Point2d(offsetXY.X, offsetXY.Y), Plane.WorldXY, JustificationStyle.LeftJustified, 1.0, false);
                }
                else
                {
                  make2d.Draw2D(new Point2d(offsetXY.X, offsetXY.Y), Plane.WorldXY, JustificationStyle.LeftJustified, offsetForPerspective, false);
                }
              }
              else
              {
                RhinoApp.WriteLine(error);
                return Result.Cancel;
              }
            }
            else
            {
              var view4 = Make2DHelper.GetPerspectiveView(rhinoObjectTest);
              if (make2d.ComputeHld(view4, Localization.LocalizeString("Perspective view ", g_assembly, 766), out error))
              {
                make2d.Draw2D(new Point2d(offsetXY.X, offsetXY.Y), Plane.WorldXY, JustificationStyle.LeftJustified, offsetForPerspective, false);
              }
              else
              {
                RhinoApp.WriteLine(error);
                return Result.Cancel;
              }
            }
          }
          else if (model.LayoutStyle == LayoutStyle.Eu4View)
          {
            // First-angle layout: top at the origin, front view above it, left view to the right
            // of the front, perspective to the right of the top. constructionFront starts as
            // WorldYZ, whose normal is +X; half a turn about its Y axis (world Z) flips that
            // normal to -X for the opposite side.
            var constructionFrontRight = new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.ZAxis);
            var constructionTop = Plane.WorldXY;
            var constructionFront = Plane.WorldYZ;
            constructionFront.Rotate(Math.PI, constructionFront.YAxis);

            BoundingBox world_box = make2d.AnnotationBoxWorldAxisViews();

            make2d.SetWorldAnnotationBoundingBox(world_box);

            // Top view

            var plan2 = Make2DHelper.GetPlanView(constructionTop, rhinoObjectTest);
            var plan2Test = GetParallelViewport(doc, plan2.CameraDirection, Localization.LocalizeString("Top", 1830), rhinoObjectTest);
            if (plan2Test != null)
            {
              plan2 = plan2Test;
            }
            if (make2d.ComputeHld(plan2, Localization.LocalizeString("Top view ", g_assembly, 768), out string error))
            {
              make2d.Draw2D(new Point2d(0, 0), Plane.WorldXY, JustificationStyle.LeftJustified, 1.0, false);
            }
            else
            {
              RhinoApp.WriteLine(error);
              return Result.Cancel;
            }

            // Padded offsets derived from the top view, exactly as in the third-angle layout.
            Vector3d offsetXY = make2d.Make2DBoundingBox().Diagonal;
            double epsilon = offsetXY.Length / 5.0;
            offsetXY.Z = 0.0;
            offsetXY.X += epsilon;
            offsetXY.Y += epsilon;

            // Perspective view

            var perspectiveTest = GetPerspectiveViewport(doc, true_view, Localization.LocalizeString("Perspective", 1856));
            // A parallel viewport found as the perspective is drawn right away, to the right of
            // the top view. If its padded height exceeds offsetXY.Y it raises the row holding the
            // front and left views. A true perspective viewport waits until those two are drawn.
            if (perspectiveTest != null)
            {
              var view4 = new ViewportInfo(perspectiveTest);
              if (view4.IsParallelProjection)
              {
                if (make2d.ComputeHld(view4, Localization.LocalizeString("Perspective view ", g_assembly, 770), out error))
                {
                  make2d.Draw2D(new Point2d(offsetXY.X, 0), Plane.WorldXY, JustificationStyle.LeftJustified, 1.0, false);

                  Vector3d maxXY = make2d.Make2DBoundingBox().Diagonal;
                  maxXY.Z = 0.0;
                  maxXY.X += epsilon;
                  maxXY.Y += epsilon;
                  // Example: offsetXY.Y of 8.33 and a padded maxXY.Y of 12 move the front and left
                  // views up to y 12.
                  if (maxXY.Y > offsetXY.Y)
                    offsetXY.Y = maxXY.Y;
                }
                else
                {
                  RhinoApp.WriteLine(error);
                  return Result.Cancel;
                }
              }
            }

            // Front view

            var plan = Make2DHelper.GetPlanView(constructionFrontRight, rhinoObjectTest);
            var planTest = GetParallelViewport(doc, plan.CameraDirection, Localization.LocalizeString("Front", 1854), rhinoObjectTest);
            if (planTest != null)
            {
              plan = planTest;
            }
            if (make2d.ComputeHld(plan, Localization.LocalizeString("Front view ", g_assembly, 769), out error))
            {
              make2d.Draw2D(new Point2d(0, offsetXY.Y), Plane.WorldXY, JustificationStyle.LeftJustified, 1.0, false);
            }
            else
            {
              RhinoApp.WriteLine(error);
              return Result.Cancel;
            }

            // Left view

            var view3 = Make2DHelper.GetPlanView(constructionFront, rhinoObjectTest);
            var view3Test = GetParallelViewport(doc, view3.CameraDirection, Localization.LocalizeString("Left", 767), rhinoObjectTest);
            if (view3Test != null)
            {
              view3 = view3Test;
            }
            if (make2d.ComputeHld(view3, Localization.LocalizeString("Left view", 1819), out error))
            {
              make2d.Draw2D(new Point2d(offsetXY.X, offsetXY.Y), Plane.WorldXY, JustificationStyle.LeftJustified, 1.0, false);
            }
            else
            {
              RhinoApp.WriteLine(error);
              return Result.Cancel;
            }

            // Perspective view

            var offsetForPerspective = new Vector2d(offsetXY.Y - epsilon, offsetXY.Y - epsilon);
            // offsetForPerspective, built just above, uses the row height without padding for both
            // components, e.g. 8.33 minus 2.33 gives (6, 6). This branch handles a true
            // perspective viewport; the null case below builds one from the box, and a parallel
            // one was already drawn above.
            if (perspectiveTest != null && !perspectiveTest.IsParallelProjection)
            {
              var view4 = new ViewportInfo(perspectiveTest);
              if (make2d.ComputeHld(view4, Localization.LocalizeString("Perspective view ", g_assembly, 770), out error))
              {
                make2d.Draw2D(new Point2d(offsetXY.X, 0), Plane.WorldXY, JustificationStyle.LeftJustified, offsetForPerspective, false);
              }
              else
              {
                RhinoApp.WriteLine(error);
                return Result.Cancel;
              }
            }

            if (perspectiveTest == null)
            {
              var view4 = Make2DHelper.GetPerspectiveView(rhinoObjectTest);
              if (make2d.ComputeHld(view4, Localization.LocalizeString("Perspective view ", g_assembly, 771), out error))
              {
                make2d.Draw2D(new Point2d(offsetXY.X, 0), Plane.WorldXY, JustificationStyle.LeftJustified, offsetForPerspective, false);
              }
              else
              {
                RhinoApp.WriteLine(error);
                return Result.Cancel;
              }
            }
          }

          // Reached only when every projection of the layout succeeded.
          model.SaveToSettings(Settings);

          // Objects selected when the options were accepted are deselected; null entries are
          // skipped.
          foreach (var obj in selected_objects)
          {
            if (obj != null)
            {
              obj.Select(false);
            }
          }
          doc.Views.Redraw();

          sw.Stop();
          // Elapsed milliseconds divided by 1000 give seconds shown with two decimals; 1234 ms
          // prints as 1.23.
          RhinoApp.WriteLine(string.Format(Localization.LocalizeString("Time to Make2D was {0:0.00} seconds", g_assembly, 805), sw.Elapsed.TotalMilliseconds / 1000.0));
      }
      return Result.Success;
    }

    /// <summary>
    /// Shows the options dialog with the model as its DataContext, so edits reach the model through
    /// data binding and the ref parameter is never reassigned here. The dialog's Result starts as
    /// Nothing, and RunCommand draws only when ShowModal returns Success.
    /// </summary>
    static Result RunInteractive(ref Make2DProperties model, bool isClippingPlanes)
    {
      var dialog = new CommandDialog();

      dialog.Title = Localization.LocalizeString("2-D Drawing Options", g_assembly, 772);

      dialog.DataContext = model;

      dialog.Content = new Make2DPanel(isClippingPlanes);

      dialog.Result = Result.Nothing; // Set the default an escape
      dialog.ShowHelpButton = true;
      dialog.HelpButtonClick += WinOnHelpButtonClick;

      return dialog.ShowModal(RhinoEtoApp.MainWindow);
    }

    /// <summary>
    /// Walks both loops edge by edge and returns false at the first pair that is neither parallel
    /// nor anti-parallel. Only the shorter point count is compared, so two five-point closed
    /// rectangles check four edges, and loops with fewer than two points count as matching. Lengths
    /// and positions never affect the result.
    /// </summary>
    static bool ParallelPolylines(Polyline register_pline, Polyline rect_pline)
    {
      for (int i = 1; i < register_pline.Count && i < rect_pline.Count; i++)
      {
        var register_edge = register_pline[i] - register_pline[i - 1];
        var rect_edge = rect_pline[i] - rect_pline[i - 1];
        if (register_edge.IsParallelTo(rect_edge) == 0)
          return false;
      }

      return true;
    }

    /// <summary>
    /// Opens the command's help page when the dialog's help button is pressed.
    /// </summary>
    static void WinOnHelpButtonClick(object sender, EventArgs eventArgs)
    {
      RhinoHelp.Show("commands/make2d.htm");
    }

    /// <summary>
    /// Command-line counterpart of the dialog: each pass shows every option with its current value
    /// and writes a picked value straight into the model, until Enter, Escape or another
    /// non-Success result ends the loop.
    /// </summary>
    static Result RunScript(ref Make2DProperties model)
    {
      var rc = Result.Success;
      var layout = model.LayoutStyle;

      // The chosen list index is cast straight to LayoutStyle, so this array's order must follow
      // that enum's numbering; the same holds for the output-properties list and OutputProperties.
      var layoutOptions = new[]{
        Localization.LocalizeCommandOptionValue("View", g_assembly, 108),
        Localization.LocalizeCommandOptionValue("CPlane", g_assembly, 536),
        Localization.LocalizeCommandOptionValue("ThirdAngleProjection", g_assembly, 537),
        Localization.LocalizeCommandOptionValue("FirstAngleProjection", g_assembly, 538)
      };

      var outputProperties = model.OutputProperties;
      var outputLayersStyleOptions = new[]
      {
        Localization.LocalizeCommandOptionValue("FromInputObjects", g_assembly, 794),
        Localization.LocalizeCommandOptionValue("ByOutputLayers", g_assembly, 2612),
        Localization.LocalizeCommandOptionValue("MaintainSourceLayers", g_assembly, 2613)
      };

      var go = new GetOption();

      while (rc == Result.Success)
      {
        go.SetCommandPrompt(Localization.LocalizeString("Change option or press Enter to accept", g_assembly, 773));
        go.AcceptNothing(true);
        // Options are cleared and added again on each pass, so toggles start from the model's
        // current values and the option indices are captured afresh.
        go.ClearCommandOptions();

        int layoutIndex = go.AddOptionList(Localization.LocalizeCommandOptionName("Layout", 787), layoutOptions, (int)layout);
        int outputPropsIndex = go.AddOptionList(Localization.LocalizeCommandOptionName("Properties", 808), outputLayersStyleOptions, (int)outputProperties);
        var createHiddenToggle = new OptionToggle(model.CreateHidden, Localization.LocalizeCommandOptionValue("No", 797), Localization.LocalizeCommandOptionValue("Yes", 798));
        int createHiddenIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("CreateHiddenLines", 784), ref createHiddenToggle);
        var showTangentsToggle = new OptionToggle(model.ShowTangents, Localization.LocalizeCommandOptionValue("No", 795), Localization.LocalizeCommandOptionValue("Yes", 796));
        int showTangentsIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("ShowTangents", 783), ref showTangentsToggle);
        var sceneSilhouetteToggle = new OptionToggle(model.CreateSceneSilhouette, Localization.LocalizeCommandOptionValue("No", 828), Localization.LocalizeCommandOptionValue("Yes", 829));
        int sceneSilhouetteIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("CreateSceneSilhouette", 825), ref sceneSilhouetteToggle);
        var clippingIntersectionsToggle = new OptionToggle(model.CreateClippingPlaneIntersections, Localization.LocalizeCommandOptionValue("No", 830), Localization.LocalizeCommandOptionValue("Yes", 831));
        int clippingIntersectionsIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("CreateClippingPlaneIntersections", 809), ref clippingIntersectionsToggle);
        var showViewRectToggle = new OptionToggle(model.ShowViewRectangle, Localization.LocalizeCommandOptionValue("No", 799), Localization.LocalizeCommandOptionValue("Yes", 800));
        int showViewRectIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("ShowViewRectangle", 785), ref showViewRectToggle);
        var groupOutputToggle = new OptionToggle(model.CreateGroup, Localization.LocalizeCommandOptionValue("No", 400), Localization.LocalizeCommandOptionValue("Yes", 401));
        int groupOutputIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("GroupOutput", 396), ref groupOutputToggle);
        int layerNameIndex = go.AddOption((string)Localization.LocalizeCommandOptionName("LayerName", 827), model.LayerName);

        var getResult = go.Get();
        // Escape or any other non-Success command result leaves the loop and is returned, which
        // stops RunCommand.
        rc = go.CommandResult();
        if (rc != Result.Success)
        {
          break;
        }

        // A picked option is matched by index, copied into the model, and the prompt repeats.
        if (getResult == GetResult.Option && go.Option() != null)
        {
          if (layoutIndex == go.Option().Index)
          {
            model.LayoutStyle = (LayoutStyle)(go.Option().CurrentListOptionIndex);
            layout = model.LayoutStyle;
          }
          else if (outputPropsIndex == go.Option().Index)
          {
            model.OutputProperties = (OutputProperties)(go.Option().CurrentListOptionIndex);
            outputProperties = model.OutputProperties;
          }
          else if (showTangentsIndex == go.Option().Index)
          {
            model.ShowTangents = showTangentsToggle.CurrentValue;
          }
          else if (createHiddenIndex == go.Option().Index)
          {
            model.CreateHidden = createHiddenToggle.CurrentValue;
          }
          else if (showViewRectIndex == go.Option().Index)
          {
            model.ShowViewRectangle = showViewRectToggle.CurrentValue;
          }
          else if (sceneSilhouetteIndex == go.Option().Index)
          {
            model.CreateSceneSilhouette = sceneSilhouetteToggle.CurrentValue;
          }
          else if (clippingIntersectionsIndex == go.Option().Index)
          {
            model.CreateClippingPlaneIntersections = clippingIntersectionsToggle.CurrentValue;
          }
          else if (groupOutputIndex == go.Option().Index)
          {
            model.CreateGroup = groupOutputToggle.CurrentValue;
          }
          else if (layerNameIndex == go.Option().Index)
          {
            // GetLayerName returns the old name on Enter and null on cancel; a null or blank
            // answer leaves the model's layer name unchanged.
            string layerName = GetLayerName(Localization.LocalizeString("Layer", g_assembly, 824), model.LayerName);

            if (!string.IsNullOrWhiteSpace(layerName))
            {
              model.LayerName = layerName;
            }
          }

          continue;
        }

        // Enter with no option yields Nothing while the command result is still Success, so the
        // loop ends and Success is returned.
        if ((getResult == GetResult.Cancel || getResult == GetResult.Nothing))
        {
          break;
        }
      }

      return rc;
    }

    // From the doc.NamedViews, return its index if it does equal the assumed RhinoView name
    static int EqualsNamedView(RhinoDoc doc, RhinoView view)
    {
      // Counts every named view in enumeration order and returns the first whose name equals the
      // viewport's name. A view without an active viewport never matches, giving -1.
      int i = -1;
      foreach (var view_tmp in doc.NamedViews)
      {
        i++;

        if (view.ActiveViewport != null && view_tmp.Name == view.ActiveViewport.Name)
          return i;
      }

      return -1;
    }

    /// <summary>
    /// Prompts until a usable name is typed. Enter keeps oldName, cancel returns null, and blank or
    /// invalid names reprompt with an explanation.
    /// </summary>
    static string GetLayerName(string prompt, string oldName)
    {
      string name = oldName;
      while (true)
      {
        // Reset on each retry so the default offered is always the old name, not the rejected
        // input.
        name = oldName;
        Result rc = RhinoGet.GetString(prompt, true, ref name);
        if (rc == Result.Nothing)
          return oldName;
        if (rc != Result.Success)
          return null;
        // Surrounding spaces are trimmed before checking, so "  A  " is stored as "A".
        name = name.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
          RhinoApp.SetCommandPrompt(Localization.LocalizeString("Layer name cannot be blank.", 781));
          continue;
        }
        if (!ModelComponent.IsValidComponentName(name))
        {
          RhinoApp.SetCommandPrompt(Localization.LocalizeString("Layer name is invalid", 782));
          continue;
        }
        return name;
      }
    }

    /// <summary>
    /// Unions the fast, non-accurate bounding box of each selected object. Null geometry is
    /// skipped; an empty array gives BoundingBox.Empty.
    /// </summary>
    public static BoundingBox RoughBoundingBox(ObjRef[] objrefs)
    {
      var box = BoundingBox.Empty;

      foreach (var objref in objrefs)
      {
        var obj = objref.Geometry();
        if (obj != null)
        {
          box.Union(obj.GetBoundingBox(false));
        }
      }

      return box;
    }

    /// <summary>
    /// First pass returns at once a viewport whose name equals name; otherwise it collects every
    /// perspective viewport. The active view's viewport is preferred among several candidates, else
    /// the first one; null when none qualify.
    /// </summary>
    public static RhinoViewport GetPerspectiveViewport(RhinoDoc doc, RhinoView activeView, string name)
    {
      var vps = new List<RhinoViewport>();

      foreach (var view_tmp in doc.Views)
      {
        var vp_tmp = view_tmp.ActiveViewport;

        if (vp_tmp == null)
          continue;

        if (vp_tmp.Name == name)
          return vp_tmp;
        else if (!vp_tmp.IsParallelProjection)
          vps.Add(view_tmp.ActiveViewport);
      }

      // Without any perspective viewport, parallel viewports whose camera looks down along one of
      // the four diagonals are accepted instead.
      if (vps.Count == 0)
      {
        foreach (var view_tmp in doc.Views)
        {
          var viewport = view_tmp.ActiveViewport;
          if (viewport != null)
          {
            var CD = viewport.CameraDirection;
            // The unitized direction must equal a unitized diagonal exactly, so a viewport that is
            // only close to a diagonal is not accepted.
            CD.Unitize();

            var TRUAngled1 = new Vector3d(1, 1, -1);
            TRUAngled1.Unitize();
            var TRUAngled2 = new Vector3d(1, -1, -1);
            TRUAngled2.Unitize();
            var TRUAngled3 = new Vector3d(-1, 1, -1);
            TRUAngled3.Unitize();
            var TRUAngled4 = new Vector3d(-1, -1, -1);
            TRUAngled4.Unitize();

            // If there is, for example, an active Left, Right or Axonometric Viewport
            if (CD.Equals(TRUAngled1) || CD.Equals(TRUAngled2) || CD.Equals(TRUAngled3) || CD.Equals(TRUAngled4))
              vps.Add(view_tmp.ActiveViewport);
          }
        }
      }

      if (vps.Count == 1)
      {
        return vps[0];
      }
      else if (vps.Count > 1)
      {
        foreach (var vp_tmp in vps)
        {
          if (vp_tmp == activeView.ActiveViewport)
            return vp_tmp;
        }

        return vps[0];
      }

      return null;
    }

    // Search for an active viewport for the right projection direction, from the actual viewports combinations (not from the previously saved ones)
    public static ViewportInfo GetParallelViewport(RhinoDoc doc, Vector3d inDir, string name, BoundingBox bbox)
    {
      // Finds a parallel document viewport looking exactly along inDir and returns a copy fitted
      // around bbox, or null when none is found.
      var vps = new List<RhinoViewport>();
      RhinoViewport vp = null;

      foreach (var view_tmp in doc.Views)
      {
        var vp_tmp = view_tmp.ActiveViewport;

        if (vp_tmp == null)
          continue;
        
        if (vp_tmp.IsParallelProjection)
        {
          var cdir = vp_tmp.CameraDirection;
          // A result of 1 means the same direction; anti-parallel viewports, returning -1, are
          // excluded.
          if (cdir.IsParallelTo(inDir) == 1)
          {
            vps.Add(vp_tmp);
          }
        }
      }

      // A single candidate is taken as is; among several, only one whose name equals name is used,
      // the last such match winning, and with several but no name match the result is null.
      if (vps.Count == 1)
      {
        vp = vps[0];
      }

      foreach (var vp_tmp in vps)
      {
        if (vp_tmp.Name == name)
          vp = vp_tmp;
      }

      if (vp != null)
      {
        var viewPortInfo = new ViewportInfo(vp);

        // Same fitting as the single-view layout: the box is measured in camera space, the camera
        // is moved back along CameraZ by the box depth, and the frustum spans 110% of the width
        // and height, with near at 0.45 and far at 1.65 of the depth.
        Transform vXform = viewPortInfo.GetXform(CoordinateSystem.World, CoordinateSystem.Camera);
        Point3d[] rBox = bbox.GetCorners();
        Point3d rCenter = bbox.Center;
        var rhinoTransformedBox = new BoundingBox(rBox, vXform);
        if (rhinoTransformedBox.Volume < doc.ModelAbsoluteTolerance)
          rhinoTransformedBox.Inflate(0.01 * rhinoTransformedBox.Diagonal.Length);
        Vector3d size = rhinoTransformedBox.Diagonal;
        viewPortInfo.SetCameraLocation(rCenter + size.Z * viewPortInfo.CameraZ);
        viewPortInfo.SetFrustum(-1.1 * size.X / 2.0, 1.1 * size.X / 2.0, -1.1 * size.Y / 2.0, 1.1 * size.Y / 2.0, 0.9 * size.Z / 2.0, 1.1 * size.Z * 3.0 / 2.0);

        return viewPortInfo;
      }

      return null;
    }
  }
}

/*
 * Lets the user adjust one picked surface so that it matches any number of picked Brep edges, with
 * a live preview. RunCommand clears the shared state, shows a small form tethered to the corner of
 * the active viewport, and then loops asking for edges. Each picked edge becomes a
 * MultiMatchEdgeTether in Tethers, and ComputePreviewSurface re-solves a NurbsMultiMatcher from
 * every edge tether. A change to an edge's continuity triggers the same re-solve.
 * MultiMatchPreviewConduit receives this command and draws while enabled. On success the preview
 * replaces the picked object, and cleanup always closes the tethers and disposes the preview.
 */
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.UI;
using System.Collections.Generic;
using System;
using Rhino.UI.Tether;
using Eto.Forms;
using Rhino;
using System.ComponentModel;

namespace Commands.Commands.MultiMatch
{
  [CommandStyle(Style.Hidden)]
  public class MultiMatchCommand : Rhino.Commands.Command
  {
    /// <summary>
    /// Holds the viewport-corner tether and one tether per picked edge. ComputePreviewSurface skips
    /// non-edge tethers, so the edges reach the matcher in the order they were picked.
    /// </summary>
    internal TetherCollection Tethers = new TetherCollection();

    ViewportTether ViewCornerTether;

    public static MultiMatchCommand Instance { get; private set; }
    public MultiMatchCommand()
    {
      Instance = this;
    }
    public override string EnglishName => "TestMultiMatch";
    internal NurbsSurface previewSurface = null;
    internal ObjRef inputObjRef = null;
    public List<int> UnselectedEdgeIndices = new List<int>();
    bool appendSelection = false;
    private NurbsSurface surfaceToAdjust = null;

    private void RhinoApp_KeyboardEvent(int key)
    {
      if (key == 16)
        appendSelection = !appendSelection;
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // These fields live on the command object and persist between runs, so each run first clears
      // whatever the previous run left behind.
      surfaceToAdjust = null;
      Tethers.Clear();
      Result rc = Result.Success;
      MultiMatchPreviewConduit previewConduit = new MultiMatchPreviewConduit(this);
      previewConduit.Enabled = true;
      previewSurface = null;
      inputObjRef = null;
      appendSelection = false;
      ViewCornerTether = new ViewportTether(new Point2d(1.0, 1.0));
      MultiMatchCommandForm form = new MultiMatchCommandForm(ViewCornerTether)
      {
        Owner = RhinoEtoApp.MainWindow,
        Width = 170,
        Height = 60
      };
      ViewCornerTether.FormWidth = form.Width;
      ViewCornerTether.FormHeight = form.Height;
      Tethers.Add(ViewCornerTether);
      ViewCornerTether.ComputeTetherPosition(doc.Views.ActiveView.MainViewport);
      form.Show();
      
      GetObject goGetEdgesToMatch = new GetObject();
      goGetEdgesToMatch.GeometryFilter = ObjectType.Surface;
      goGetEdgesToMatch.SetCommandPrompt("Select surface to adjust");
      if (goGetEdgesToMatch.Get() == GetResult.Object)
      {
        inputObjRef = goGetEdgesToMatch.Object(0);
        surfaceToAdjust = inputObjRef.Surface().ToNurbsSurface();
        GetResult getMatchEdgeListResult;
        // The loop runs until the prompt returns Nothing, either from Enter or from the form's OK
        // button. A Cancel, from the prompt or the form's Cancel button, breaks out with
        // Result.Cancel.
        do
        { 
          GetObject goGetEdgesToMatch2 = new GetObject();
          goGetEdgesToMatch2.GeometryFilter = ObjectType.Curve;
          goGetEdgesToMatch2.GeometryAttributeFilter = GeometryAttributeFilter.EdgeCurve;
          goGetEdgesToMatch2.SetCommandPrompt("Select edge to match");
          goGetEdgesToMatch2.AcceptNothing(true);
          goGetEdgesToMatch2.DisablePreSelect();
          goGetEdgesToMatch2.Get();

          getMatchEdgeListResult = goGetEdgesToMatch2.Result();
          if (getMatchEdgeListResult == GetResult.Object)
          {
            var ObjRef = goGetEdgesToMatch2.Object(0); 
            MultiMatchEdgeTether activeOperandTether = new MultiMatchEdgeTether(ObjRef.Edge());
            activeOperandTether.PropertyChanged += Tether_PropertyChanged;
            new MultiMatchTetheredForm(activeOperandTether);
            activeOperandTether.Visible = true;
            Tethers.Add(activeOperandTether);
            ComputePreviewSurface();
          }

          if (getMatchEdgeListResult == GetResult.Cancel)
          {
            RhinoApp.WriteLine("Command Canceled");
            rc = Result.Cancel;
            break;
          }

        } while (getMatchEdgeListResult != GetResult.Nothing);
        RhinoApp.WriteLine("Command Ending Successfully");
      }
      else
        rc = Result.Nothing;
      if (rc == Result.Success && previewSurface != null)
      {
        // For a Brep input, a single-face Brep is built from the preview, and the first face's
        // orientation flag is copied so the replacement keeps the original face direction.
        if (inputObjRef.Brep() != null)
        {
          Brep newBrep = Brep.CreateFromSurface(previewSurface);
          newBrep.Faces[0].OrientationIsReversed = inputObjRef.Brep().Faces[0].OrientationIsReversed;
          doc.Objects.Replace(inputObjRef, newBrep);
        }
        else
          doc.Objects.Replace(inputObjRef, previewSurface);
      }
      // Every path reaches this cleanup, including cancel and an empty pick. The preview surface
      // is disposed only after the conduit is disabled and the view redrawn.
      Tethers.CloseAll();
      Tethers.Clear();
      UnselectedEdgeIndices.Clear();
      previewConduit.Enabled = false;
      RhinoDoc.ActiveDoc.Views.ActiveView.Redraw();
      DisposePreviewGeometry();
      return rc;
    }

    private void Tether_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(MultiMatchEdgeTether.Continuity))
      {
        ComputePreviewSurface();
        RhinoDoc.ActiveDoc.Views.ActiveView.Redraw();
      }
    }

    void DisposePreviewGeometry()
    {
      if (previewSurface != null)
        previewSurface.Dispose();
      previewSurface = null;
    }

    /// <summary>
    /// Rebuilds the matcher from scratch on every call. It collects the edges of all edge tethers,
    /// applies each tether's continuity as a constraint on that edge, and then solves. If the solve
    /// yields no surface, the previous preview stays in place.
    /// </summary>
    void ComputePreviewSurface()
    {
      List<BrepEdge> brepEdges = new List<BrepEdge>();
      foreach (var tether in Tethers)
      {
        var meTether = tether as MultiMatchEdgeTether;
        if (meTether != null)
        {
          brepEdges.Add(meTether.Edge);
        }
      }
      Matcher = new NurbsMultiMatcher(surfaceToAdjust, brepEdges); 
      foreach (var tether in Tethers)
      {
        var meTether = tether as MultiMatchEdgeTether;
        if (meTether != null)
          Matcher.EditConstraint(meTether.Edge.ToNurbsCurve(), meTether.Continuity);
      }
      Matcher.Solve();
      var curResult = Matcher.LastResultSurface;
      if (curResult != null)
        previewSurface = curResult;
    }
    NurbsMultiMatcher Matcher;
  }
}

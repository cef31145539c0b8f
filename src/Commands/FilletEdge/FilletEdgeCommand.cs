/*
 * Runs an interactive edge-fillet command in Rhino. Picked edges and faces become tethers: small
 * on-screen radius forms that are kept in a shared collection. Whenever a selection or radius
 * changes, the command collects the edge indices and radii from all tethers and computes preview
 * breps with Brep.CreateFilletEdges. A display conduit draws those previews and the selection
 * highlights, and hides the input object while the command runs. The command finishes when the
 * user presses Enter, presses Escape, or clicks OK or Cancel on the corner form; OK and Enter
 * replace the input object with the preview.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Collections;
using System;
using System.ComponentModel;
using System.Drawing;
using Rhino.Geometry.Intersect;
using Rhino.Display;
using Rhino.DocObjects.Custom;
using System.Linq;
using Rhino.UI;
using Eto.Forms;
using Eto.Drawing;
using Rhino.UI.Tether;
using Color = System.Drawing.Color;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.FilletEdge;

[CommandStyle(Rhino.Commands.Style.Hidden)]
public class FilletEdgeCommand : Command
{
  /// <summary>
  /// Tether for the OK/Cancel form pinned to a viewport corner. It is created fresh on every run
  /// and is the first entry added to Tethers.
  /// </summary>
  private ViewportTether m_viewCornerTether;

  /// <summary>
  /// Shared with the preview conduit, which draws edge highlights from these entries. CloseAll and
  /// Clear empty it at the end of each run.
  /// </summary>
  internal TetherCollection Tethers = new();

  /// <summary>
  /// Edge indices that are excluded from face tethers. They are skipped both when building fillet
  /// input and when the conduit draws highlights.
  /// </summary>
  public List<int> UnselectedEdgeIndices = new();
  /// <summary>
  /// Owned by the command: DisposePreviewGeometry disposes these breps before they are replaced or
  /// the command ends.
  /// </summary>
  internal Brep[] m_previewBreps;
  /// <summary>
  /// First object of the most recent pick. Its id is replaced on commit, and the conduit hides it
  /// while the preview shows.
  /// </summary>
  internal ObjRef m_inputObjRef;
  /// <summary>
  /// Default radius given to each new tether. A typed number or an edited tether radius updates it,
  /// so later picks reuse the last value.
  /// </summary>
  private double m_nextRadius = 1.0;

  /// <summary>
  /// The flag flips on each key event rather than tracking whether the key is held. Face picks also
  /// set it briefly to group a face's edges.
  /// </summary>
  private bool m_appendSelection = false; // I want to hold down shift and continue selecting edges or faces to add them to the edge selection


  public FilletEdgeCommand()
  {
    // Rhino only creates one instance of each command class defined in a
    // plug-in, so it is safe to store a refence in a static property.
    Instance = this;
  }

  private void RhinoApp_KeyboardEvent(int key)
  {
    // when the user presses the shift key toggle the append selection flag
    if(key == 16) {
      // Each press inverts the flag, so a second press turns appending off again.
      m_appendSelection = !m_appendSelection;
    }
  }

  ///<summary>The only instance of this command.</summary>
  public static FilletEdgeCommand Instance { get; private set; }

  ///<returns>The command name as it appears on the Rhino command line.</returns>
  public override string EnglishName => "TestFilletEdgeTether";

  /// <summary>
  /// Refines a mouse pick on a brep into a component index and a world point. Vertices and edges
  /// within 10 pixels of the pick win over the face found by closest point.
  /// </summary>
  private void GetBetterBrepPickPoint(GetObject go, int objIndex, out ComponentIndex bestPickComponentIndex, out Point3d bestPickPoint) {
    var objRef = go.Object(objIndex);

    var viewport = go.View().MainViewport;
    // The default index is returned unchanged when the object is not a brep.
    bestPickComponentIndex = new ComponentIndex();


    var selectionptr = objRef.SelectionPoint();
    bestPickPoint = selectionptr;

    var brep = objRef.Brep();

    if (brep != null)
    {
      // In shaded modes the selection point may lie on a hidden surface, so the point is replaced
      // by the ray hit nearest the camera.
      if (viewport.DisplayMode.EnglishName != "Wireframe" && viewport.DisplayMode.EnglishName != "Ghosted")
      {
        //do a little raytrace to get a better pick point if shaded
        var lineCurve = new LineCurve(selectionptr, viewport.CameraLocation);
        // Tracks the smallest camera distance, so among several hits the front-most surface wins.
        double closestDist = double.MaxValue;
        var closestIntersectionPoint = Point3d.Unset;
        if (Intersection.CurveBrep(lineCurve, brep, 0.01, out var crvs, out var intersectionPoints))
        {
          foreach (var intersectionPoint in intersectionPoints)
          {
            if (intersectionPoint.DistanceTo(viewport.CameraLocation) < closestDist)
            {
              closestIntersectionPoint = intersectionPoint;
              closestDist = intersectionPoint.DistanceTo(viewport.CameraLocation);
            }
          }
        }

        // If the segment misses the brep, the original selection point is kept.
        if(closestIntersectionPoint != Point3d.Unset) {
          selectionptr = closestIntersectionPoint;
          bestPickPoint = selectionptr;
        }
      }

      // Pixel distances below are measured from this screen position, so the 10-pixel thresholds
      // do not depend on zoom.
      var bestPickPoint2d = go.View().MainViewport.WorldToClient(selectionptr);

      // Its component index is the fallback when no vertex or edge is close enough on screen.
      brep.ClosestPoint(selectionptr, out var closestPoint, out var closestComponentIndex, out var u, out var v, 0.01, out var srfNormal);

      //Check closest point from wireframe edges and vertices
      var curveDist = double.MaxValue;
      // The pixel distance is recorded only for the edge nearest in 3D, not for the edge nearest
      // on screen.
      var curveDistPx = double.MaxValue;
      BrepEdge closestEdge = null;
      foreach (BrepEdge brepEdge in brep.Edges)
      {
        var brepEdgeCurve = brepEdge.ToNurbsCurve() as Curve;
        brepEdgeCurve.ClosestPoint(selectionptr, out var closestCurveParam);
        var closestEdgePoint3d = brepEdgeCurve.PointAt(closestCurveParam);
        var thisDist = closestEdgePoint3d.DistanceTo(selectionptr);
        if(curveDist > thisDist) {
          closestEdge = brepEdge;
          curveDist = thisDist;
          var closestEdgePoint2d = viewport.WorldToClient(closestEdgePoint3d);
          curveDistPx = closestEdgePoint2d.DistanceTo(bestPickPoint2d);
        }
      }

      var vertexDist = double.MaxValue;
      var vertexDistPx = double.MaxValue;
      BrepVertex closestVertex = null;
      foreach (var vertex in brep.Vertices)
      {
        if (selectionptr.DistanceTo(vertex.Location) < vertexDist)
        {
          vertexDist = selectionptr.DistanceTo(vertex.Location);
          closestVertex = vertex;
          vertexDistPx = viewport.WorldToClient(vertex.Location).DistanceTo(bestPickPoint2d);
        }
      }

      // Vertices are checked first. For example, a vertex 6 px away beats an edge 3 px away; the
      // vertex pick is later ignored by RunCommand.
      if(vertexDistPx < 10) {
        bestPickComponentIndex = new ComponentIndex(ComponentIndexType.BrepVertex, closestVertex.VertexIndex);
      }
      else if(curveDistPx < 10) {
        bestPickComponentIndex = new ComponentIndex(ComponentIndexType.BrepEdge, closestEdge.EdgeIndex);
      }
      else {
        bestPickComponentIndex = closestComponentIndex;
      }
    }
  }

  /// <summary>
  /// Handles edges picked without the mouse. The edge may be reselected if a face had excluded it,
  /// removed if it already has its own tether, excluded if it borders a tethered face, or given a
  /// new radius tether.
  /// </summary>
  private void ToggleEdgeTether(BrepEdge edge) {
    //Check if clicked on a pre-existing tether
    for (int i = 0; i < Tethers.Count; i++)
    {
      var tether = Tethers[i];

      //Reselect the edge if it was unselected
      if(UnselectedEdgeIndices.Contains(edge.EdgeIndex)) {
        UnselectedEdgeIndices.Remove(edge.EdgeIndex);
        break;
      }

      //Destroy the tether if the same edge is clicked
      if (tether is BrepEdgeTether)
      {
        var etether = tether as BrepEdgeTether;
        if (etether.Edge.EdgeIndex == edge.EdgeIndex)
        {
          tether.Destroy();
          // The method returns right away, so removing an item from the list being indexed does
          // not skip later entries.
          Tethers.Remove(tether);
          return;
        }
      }

      //Unselect the edge if it belongs to a selected face
      if (tether is BrepFaceTether)
      {
        var ftether = tether as BrepFaceTether;
        foreach(var edgeIndex in ftether.Face.AdjacentEdges()) {
          if(edge.EdgeIndex == edgeIndex) {
            // The face tether stays, and this edge is dropped from its fillet set.
            UnselectedEdgeIndices.Add(edgeIndex);
            return;
          }
        }
      }
    }


    var newTether = new EdgeRadiusTether(edge);
    newTether.FormWidth = 60;
    newTether.FormHeight = 20;

    var form = new FilletEdgeTetheredForm(newTether);
    form.Owner = RhinoEtoApp.MainWindow;

    // The radius is assigned after the form is built and before the handler is attached, so this
    // first assignment does not trigger a preview recompute.
    newTether.Radius = m_nextRadius;

    form.Show();
    Tethers.Add(newTether);
    newTether.PropertyChanged += ViewModel_PropertyChanged;
  }

  /// <summary>
  /// Clicking an already tethered face removes its tether; otherwise a new face tether hitched at
  /// the given point is added.
  /// </summary>
  private void ToggleFaceTether(BrepFace face, Point3d hitchPoint) {
    //Check if clicked on a pre-existing tether
    for (int i = 0; i < Tethers.Count; i++)
    {
      var tether = Tethers[i];

      //Destroy the tether if the same face is clicked
      if (tether is BrepFaceTether)
      {
        var ftether = tether as BrepFaceTether;
        if (ftether.Face.FaceIndex == face.FaceIndex)
        {
          tether.Destroy();
          Tethers.Remove(tether);
          return;
        }
      }
    }

    var newTether = new FaceRadiusTether(face, hitchPoint);
    newTether.FormWidth = 60;
    newTether.FormHeight = 20;

    var form = new FilletEdgeTetheredForm(newTether);
    form.Owner = RhinoEtoApp.MainWindow;

    newTether.Radius = m_nextRadius;

    form.Show();
    Tethers.Add(newTether);
    newTether.PropertyChanged += ViewModel_PropertyChanged;
  }

  /// <summary>
  /// Wraps a single edge in a multi-edge tether, so later appended picks can be toggled into the
  /// same radius form.
  /// </summary>
  private void AddNewEdgeTether(BrepEdge edge) {
    var etherP = new BrepEdgeTether(edge);
    // Scale factor for the edge's tether vector, applied to the inner edge tether.
    etherP.TetherVectorScale = 0.1;
    var tether = new MultiEdgeRadiusTether();
    tether.Tethers.Add(etherP);

    var form = new FilletEdgeTetheredForm(tether);
    form.Owner = RhinoEtoApp.MainWindow;
    tether.Radius = m_nextRadius;


    form.Show();
    Tethers.Add(tether);
    tether.PropertyChanged += ViewModel_PropertyChanged;
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    var res = Result.Success;

    // The conduit reads m_previewBreps, m_inputObjRef, Tethers and UnselectedEdgeIndices on every
    // redraw, so those are reset before the loop.
    var previewConduit = new FilletEdgePreviewConduit(this);
    previewConduit.Enabled = true;

    m_previewBreps = null;
    m_inputObjRef = null;
    m_appendSelection = false;

    m_viewCornerTether = new ViewportTether(new Point2d(1, 1));
    var viewCornerForm = new FilletEdgeCommandForm(m_viewCornerTether);
    viewCornerForm.Owner = RhinoEtoApp.MainWindow;
    viewCornerForm.Width = 170;
    viewCornerForm.Height = 30;
    // The tether receives the form's size so ComputeTetherPosition can place the form within the
    // viewport.
    m_viewCornerTether.FormWidth = viewCornerForm.Width;
    m_viewCornerTether.FormHeight = viewCornerForm.Height;
    Tethers.Add(m_viewCornerTether);
    
    m_viewCornerTether.ComputeTetherPosition(doc.Views.ActiveView.MainViewport);

    viewCornerForm.Show();

    GetResult rc = GetResult.Nothing;
    var nextRadiusOption = new OptionDouble(m_nextRadius);
    while (true) {
      var go = new GetObject();
      go.GeometryFilter = Rhino.DocObjects.ObjectType.Curve | Rhino.DocObjects.ObjectType.Surface;
      // Restricts picks to brep edge curves, including mated edges, alongside surfaces.
      go.GeometryAttributeFilter = GeometryAttributeFilter.EdgeCurve | GeometryAttributeFilter.MatedEdge;
      go.SetCommandPrompt("Select edge, face, or vertex to fillet");
      go.AcceptNothing(true);
      go.AcceptNumber(true, true);
      go.AddOptionDouble("NextRadius", ref nextRadiusOption);
      go.AcceptCustomMessage(true);
      go.DisablePreSelect();
      go.EnableHighlight(false);
      go.ChooseOneQuestion = false;
      go.BottomObjectPreference = true;
      // Requires at least one object, with no upper limit. Enter with nothing selected returns
      // Nothing and ends the loop as a commit.
      rc = go.GetMultiple(1, -1);



      //If user presses escape or enter
      if (rc == GetResult.Cancel || rc == GetResult.Nothing)
      {
        break;
      }

      if (rc == GetResult.Number)
      {
        // Typing a number changes only the default for future tethers; existing tethers keep their
        // radii.
        nextRadiusOption.CurrentValue = go.Number();
        m_nextRadius = go.Number();
        continue;
      }

      if (rc == GetResult.CustomMessage)
      {
        object customMessage = go.CustomMessage();
        if (customMessage != null)
        {
          // The corner form posts GetResult.Nothing for OK and Cancel for Cancel. The cast carries
          // that choice to the commit check after the loop.
          rc = (GetResult)customMessage;
          break;
        }
        else
        {
          rc = GetResult.Cancel;
          break;
        }
        
      }


      if (rc == GetResult.Object)
      {
        RhinoApp.WriteLine("Selected {0} Objects", go.ObjectCount);



        var objRefs = go.Objects();
        foreach (var objRef in objRefs)
        {
          var brep = objRef.Brep();

          //Refine the picked component when the object was picked with the mouse
          if (objRef.SelectionMethod() == SelectionMethod.MousePick)
          {
            // The refined pick uses the object of the selection that the loop is on.
            GetBetterBrepPickPoint(go, Array.IndexOf(objRefs, objRef), out var componentIndex, out var pickPoint);



            // Vertex picks are ignored.
            if (componentIndex.ComponentIndexType == ComponentIndexType.BrepVertex) {
              continue;
            }


            if (componentIndex.ComponentIndexType == ComponentIndexType.BrepEdge) {
              // Tethers always holds the corner tether here, so the last index is in range.
              // Appending only applies when the newest tether is a multi-edge one.
              if(m_appendSelection && Tethers[Tethers.Count - 1] is MultiEdgeRadiusTether) {
                (Tethers[Tethers.Count - 1] as MultiEdgeRadiusTether).Toggle(brep.Edges[componentIndex.Index]);
                continue;
              } else {
                AddNewEdgeTether(brep.Edges[componentIndex.Index]);
              }
              continue;
            }

            //If the surface or closest point cmponent index is a face
            if (componentIndex.ComponentIndexType == ComponentIndexType.BrepFace) {
              var face = brep.Faces[componentIndex.Index];
              // Saves the flag so the forced grouping below does not leak into later picks.
              bool b = m_appendSelection;
              foreach(var edgeIndex in face.AdjacentEdges()) {
                if(m_appendSelection && Tethers[Tethers.Count - 1] is MultiEdgeRadiusTether) {
                  (Tethers[Tethers.Count - 1] as MultiEdgeRadiusTether).Toggle(brep.Edges[edgeIndex]);
                  continue;
                }
                else {
                AddNewEdgeTether(brep.Edges[edgeIndex]);
                // After the first edge creates a new multi-edge tether, forcing append makes the
                // remaining edges join it. For example, a four-edge face yields one tether with
                // four edges.
                m_appendSelection = true;
                }
              }
              m_appendSelection = b;
              continue;
            }
            continue;
          }

          // Non-mouse picks, such as window selection, fall through to face and edge toggling.
          var objFace = objRef.Face();
          if(objFace != null) {
            ToggleFaceTether(objFace, new Point3d(0, 0, 0));
            continue;
          }


          var objEdge = objRef.Edge();
          if(objEdge != null) {
            ToggleEdgeTether(objEdge);
            continue;
          }
        }

        // All previewed edges are assumed to belong to this one object, which the commit replaces.
        m_inputObjRef = go.Object(0);
        ComputePreviewBreps();
        doc.Views.Redraw();
      }
    }

    // Both Enter and OK commit. Only Escape or the Cancel button discard the preview.
    if (rc != GetResult.Cancel)
    {
      if (m_previewBreps != null)
        foreach(var brep in m_previewBreps)
        {
          doc.Objects.Replace(m_inputObjRef.ObjectId, brep);
          // The loop stops after the first preview brep, so only that brep replaces the input
          // object.
          break;
        }
    }

    // CloseAll runs before Clear so each tether's form is closed while it is still listed.
    Tethers.CloseAll();
    Tethers.Clear();
    UnselectedEdgeIndices.Clear();

    previewConduit.Enabled = false;
    RhinoDoc.ActiveDoc.Views.ActiveView.Redraw();

    viewCornerForm.Close();

    DisposePreviewGeometry();

    return res;
  }

  /// <summary>
  /// Nulling the array after disposal keeps the conduit and ComputePreviewBreps from using disposed
  /// breps.
  /// </summary>
  void DisposePreviewGeometry()
  {
    if(m_previewBreps != null) {
      foreach(var brep in m_previewBreps) {
        brep.Dispose();
      }
    }
    m_previewBreps = null;
  }

  /// <summary>
  /// Gathers parallel lists of edge indices and radii from all tethers. The fillet is built on the
  /// brep of the last matching tether visited.
  /// </summary>
  void ComputePreviewBreps() {
    Brep breps = null;
    List<int> edgeList = new List<int>();
    List<double> radiusList = new List<double>();
    //Get edges and radii for breps
    foreach (var tether in Tethers)
    {
      if (tether is FaceRadiusTether)
      {
        var ft = tether as FaceRadiusTether;
        breps = ft.Face.Brep;
        foreach(var edgeIndex in ft.Face.AdjacentEdges()) {
          if(UnselectedEdgeIndices.Contains(edgeIndex)) {
            continue;
          }
          edgeList.Add(edgeIndex); 
        // One radius is added per included edge, keeping both lists the same length.
        radiusList.Add(ft.Radius);
        }
      }
      if (tether is EdgeRadiusTether) {
        var et = tether as EdgeRadiusTether;
        if(UnselectedEdgeIndices.Contains(et.Edge.EdgeIndex)) {
          continue;
        }
        breps = et.Edge.Brep;
        edgeList.Add(et.Edge.EdgeIndex);
        radiusList.Add(et.Radius);
      }
      if(tether is MultiEdgeRadiusTether) {
        var met = tether as MultiEdgeRadiusTether;
        foreach(var sTether in met.Tethers) {
          if(sTether is BrepEdgeTether) {
            var smet = sTether as BrepEdgeTether;
            breps = smet.Edge.Brep;
            edgeList.Add(smet.Edge.EdgeIndex);
            radiusList.Add(met.Radius);
          }
        }
      }
    }

    //If no breps, return
    if(breps == null) {
      // With no fillet input left, the old preview is removed so the input object is drawn again.
      DisposePreviewGeometry();
      return;
    }

    //Create preview breps, assign to m_previewBreps
    var results = Brep.CreateFilletEdges(breps, edgeList, radiusList, radiusList, BlendType.Fillet, RailType.RollingBall, false, 0.01, RhinoMath.ToRadians(1.0));
    if(results is null || results.Length == 0) {
      // On failure the previous preview is kept rather than cleared.
      return;
    }
    DisposePreviewGeometry();
    m_previewBreps = results;
  }

  /// <summary>
  /// Runs when a tether's radius changes: the new value becomes the default for later picks, and
  /// the preview is rebuilt and redrawn.
  /// </summary>
  void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    //If the value of the form changes, we want to update the tether position and preview geometry
    if(e.PropertyName == "Radius") {
      var edgeTether = sender as EdgeRadiusTether;
      if (edgeTether != null) {
        m_nextRadius = edgeTether.Radius;
      }
      var faceTether = sender as FaceRadiusTether;
      if (faceTether != null) {
        m_nextRadius = faceTether.Radius;
      }

      var multiTether = sender as MultiEdgeRadiusTether;
      if (multiTether != null) {
        m_nextRadius = multiTether.Radius;
      }
      ComputePreviewBreps();
      RhinoDoc.ActiveDoc.Views.Redraw();
    }
  }
}

/// <summary>
/// Exception type with no message or data of its own.
/// </summary>
internal class OkClickedException : Exception
{
  public OkClickedException() : base()
  {
  }
}

/// <summary>
/// Corner form whose buttons end the command's selection loop by posting a custom message to the
/// running GetObject.
/// </summary>
internal class FilletEdgeCommandForm : TetheredForm
{
  public FilletEdgeCommandForm(Tether viewModel) : base(viewModel)
  {
    Rhino.Runtime.HostUtils.GetCurrentProcessInfo(out string name, out System.Version version);

    Button okButton = new Button() { Text = "OK" };
    Button cancelButton = new Button() { Text = "Cancel" };

    okButton.Click += OkButton_Click;
    cancelButton.Click += CancelButton_Click;

    this.Content = new StackLayout(new StackLayoutItem[] { okButton, cancelButton }) {
      Orientation = Orientation.Horizontal,
      Padding = new Padding(3, 3)
    };
  }

  private void CancelButton_Click(object sender, EventArgs e)
  {
    // Received by RunCommand as a cancel, which skips the replace.
    GetBaseClass.PostCustomMessage(GetResult.Cancel);
  }

  private void OkButton_Click(object sender, EventArgs e)
  {
    // Nothing is treated like pressing Enter, so the preview is committed.
    GetBaseClass.PostCustomMessage(GetResult.Nothing);
  }
}

internal class FilletEdgePreviewConduit : DisplayConduit
{
  private FilletEdgeCommand m_command;

  public FilletEdgePreviewConduit(FilletEdgeCommand command)
  {
    m_command = command;
  }

  /// <summary>
  /// Adds the input brep's bounding box to the display bounds while a pick is active.
  /// </summary>
  protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
  {
    if(m_command.m_inputObjRef != null) {
      e.IncludeBoundingBox(m_command.m_inputObjRef.Brep().GetBoundingBox(false));
    }
  }

  /// <summary>
  /// Draws the fillet preview and the selection highlights, and suppresses normal drawing of the
  /// input object.
  /// </summary>
  protected override void PreDrawObject(DrawObjectEventArgs e)
  {
    if (m_command.m_previewBreps == null) return;
    foreach(var brep in m_command.m_previewBreps) {
      e.Display.DrawBrepWires(brep, Color.Black);
      // In these two modes only wires are drawn, matching the pick test in GetBetterBrepPickPoint.
      if (e.Display.DisplayPipelineAttributes.EnglishName == "Wireframe" || e.Display.DisplayPipelineAttributes.EnglishName == "Ghosted")
      {
        continue; //skip shading in wireframe or ghosted mode
      }
      var material = new DisplayMaterial(Color.LightGray, Color.White, Color.White, Color.Black, 30.0, 0.0);
      e.Display.DrawBrepShaded(brep, material);
    }

    var edgeSelectionPen = new DisplayPen();
    // An alpha of 64 out of 255 makes the highlight about one quarter opaque over the selection
    // colour.
    edgeSelectionPen.Color = Color.FromArgb(64, Rhino.ApplicationSettings.AppearanceSettings.SelectedObjectColor);
    edgeSelectionPen.Thickness = 3;
    foreach (var tether in m_command.Tethers)
    {
      if (tether is BrepEdgeTether)
      {
        var etherEdge = tether as BrepEdgeTether;

        e.Display.DrawCurve(etherEdge.Edge.ToNurbsCurve() as Curve, edgeSelectionPen);
      }
      if (tether is BrepFaceTether) {
        var faceTether = tether as BrepFaceTether;
        foreach(var edgeIndex in faceTether.Face.AdjacentEdges()) {
          // Edges excluded from a face tether are not highlighted, matching their omission from
          // the fillet input.
          if(!m_command.UnselectedEdgeIndices.Contains(edgeIndex)) {
            e.Display.DrawCurve(faceTether.Face.Brep.Edges[edgeIndex].ToNurbsCurve() as Curve, edgeSelectionPen);
          }
        }
      }
    }




    if(m_command.m_inputObjRef == null) return;
    // The original object is hidden so only the preview shows in its place.
    if(e.RhinoObject.RuntimeSerialNumber == m_command.m_inputObjRef.RuntimeSerialNumber)
      e.DrawObject = false;
  }

  protected override void PostDrawObjects(DrawEventArgs e)
  {
    base.PostDrawObjects(e);
  }
  protected override void ObjectCulling(CullObjectEventArgs e)
  {
  }
}

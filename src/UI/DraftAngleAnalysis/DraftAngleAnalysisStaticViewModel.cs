/*
 * Provides one shared settings model for the draft angle analysis panel, mostly reading and
 * writing values kept in DraftAngleAnalysisSettings rather than in its own fields. The angle
 * range, iso curve toggle and up direction are settings properties whose setters write back, raise
 * change notifications and request redraws. Picking a projection option by index leads into
 * SetViewProjectionClick, which works out a direction vector from the construction plane, world Z,
 * the camera, two picked points, a picked curve or edge, or a named construction plane. While the
 * user picks points or curves, draft analysis is turned off on the affected objects and turned
 * back on afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;
using static Rhino.UI.Localization;

namespace Commands.UI.DraftAngleAnalysis
{
   public class DraftAngleAnalysisStaticViewModel : ViewModel
   {
      /// <summary>
      /// Created on the first read of Instance and then reused, so every caller shares one object.
      /// </summary>
      static DraftAngleAnalysisStaticViewModel g_instance;
      public static DraftAngleAnalysisStaticViewModel Instance => g_instance ?? (g_instance = new DraftAngleAnalysisStaticViewModel());

      DraftAngleAnalysisStaticViewModel()
      {
      }

      /// <summary>
      /// Follows whichever document is active at the time of each read, and gives 0 when there is
      /// no active document.
      /// </summary>
      public uint DocumentSerialNumber => RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0;

      public double MaxRange
      {
         get => DraftAngleAnalysisSettings.AngleRange.T1;
         set
         {
            var current = MaxRange;
            // SetProperty compares against a local copy, so the value that lasts is the one
            // written to the settings below.
            if (SetProperty(value, ref current))
            {
               // The range is stored as one Interval, so the new upper bound is paired with the
               // current lower bound.
               DraftAngleAnalysisSettings.AngleRange = new Interval(MinRange, value);
               RaisePropertyChanged(nameof(MaxRange));
               // MidRange is derived from both bounds, so it is refreshed as well.
               RaisePropertyChanged(nameof(MidRange));
            }
         }
      }

      /// <summary>
      /// Average of the two bounds shown with two decimals; for example min -2 and max 5 give
      /// "1.50".
      /// </summary>
      public string MidRange => ((MaxRange + MinRange) / 2).ToString("N2");

      public double MinRange
      {
         get => DraftAngleAnalysisSettings.AngleRange.T0;
         set
         {
            var current = MinRange;
            if (SetProperty(value, ref current))
            {
               // Pairs the new lower bound with the current upper bound.
               DraftAngleAnalysisSettings.AngleRange = new Interval(value, MaxRange);
               RaisePropertyChanged(nameof(MinRange));
               RaisePropertyChanged(nameof(MidRange));
            }
         }
      }

      public bool ShowIsoCurve
      {
         get => DraftAngleAnalysisSettings.ShowIsoCurves;
         set
         {
            var current = ShowIsoCurve;
            if (SetProperty(value, ref current))
            {
               DraftAngleAnalysisSettings.ShowIsoCurves = value;
               RaisePropertyChanged(nameof(ShowIsoCurve));
               // Iso curve display affects every open document, so all of them are redrawn.
               AnalysisDisplayPanel.RedrawAllDocuments();
            }
         }
      }

      /// <summary>
      /// These three flags live only in this shared instance and are not written to the settings.
      /// </summary>
      bool m_add_min_draft_curves;
      public bool AddMinDraftCurves
      {
         get
         {
            return m_add_min_draft_curves;
         }
         set
         {
            SetProperty(value, ref m_add_min_draft_curves);
         }
      }

      bool m_add_max_draft_curves;
      public bool AddMaxDraftCurves
      {
         get
         {
            return m_add_max_draft_curves;
         }
         set
         {
            SetProperty(value, ref m_add_max_draft_curves);
         }
      }

      bool m_add_parting_curves;
      public bool AddPartingCurves
      {
         get
         {
            return m_add_parting_curves;
         }
         set
         {
            SetProperty(value, ref m_add_parting_curves);
         }
      }

      /// <summary>
      /// Rebuilt on every read: indices 0 to 4 are the fixed options in the order
      /// SetViewProjectionClick switches on, and any named construction planes follow from index 5.
      /// </summary>
      public List<string> ViewProjectionsOptionList
      {
         get
         {
            var viewProjections = new List<string>
            {
               LocalizeString("CPlane Z", 2033),
               LocalizeString("World Z", 2032),
               LocalizeString("View based", 2034),
               LocalizeString("Two points", 2035),
               LocalizeString("Curve or edge",2036)
            };

            using (var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber))
            {
               if (doc == null)
                  return viewProjections;

               var namedViewNames = doc.NamedConstructionPlanes.Select(c => c.Name).ToList();
               if (namedViewNames.Any())
                  viewProjections.AddRange(namedViewNames);
            }

            return viewProjections;
         }
      }

      int m_selected_projection_option_index;
      public int SelectedProjectionOptionIndex
      {
         get
         {
            return m_selected_projection_option_index;
         }
         set
         {
            // -1 means nothing is selected; it is treated as the first option, CPlane Z.
            if (-1 == value)
               value = 0;
            // Nothing happens when the index is unchanged, so picking the same option again does
            // not run the picker again.
            if (!SetProperty(value, ref m_selected_projection_option_index))
               return;

            var showPicker = true;
            switch (value)
            {
               // Two points and Curve or edge need interactive picking, so choosing them does not
               // start it here; the direction only changes when SetViewProjectionClick is called.
               case 3:
               case 4:
                  showPicker = false;
                  break;
            }

            if( showPicker)
              SetViewProjectionClick();
         }
      }

      public bool SetButtonEnabled { get; set; }

      /// <summary>
      /// Works out a direction for the selected option, keeps the previous direction when the
      /// result is Vector3d.Unset (a cancelled pick or a missing plane), then stores it as the up
      /// direction and redraws.
      /// </summary>
      public void SetViewProjectionClick()
      {
         var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);
         if (null == doc)
            return;

         // Moves focus to the main window so the point and object prompts below get mouse and
         // keyboard input.
         RhinoApp.SetFocusToMainWindow();

         switch (SelectedProjectionOptionIndex)
         {
            case 0:
               var v1 = GetDirectionFromCPlane();
               if (v1 != Vector3d.Unset)
                  DirectionVector = v1;
               break;
            case 1:
               DirectionVector = Vector3d.ZAxis;
               break;
            case 2:
               var v2 = GetDirectionFromCameraView();
               if (v2 != Vector3d.Unset)
                  DirectionVector = v2;
               break;
            case 3:
               var v3 = GetDirectionFromLine();
               if (v3 != Vector3d.Unset)
                  DirectionVector = v3;
               break;
            case 4:
               var v4 = GetDirectionFromCurve();
               if (v4 != Vector3d.Unset)
                  DirectionVector = v4;
               break;
            default:
               // Indices from 5 up match named construction planes in ViewProjectionsOptionList;
               // an index past the end of the list leaves the direction unchanged.
               var options = ViewProjectionsOptionList;
               var viewName = SelectedProjectionOptionIndex < options.Count ? options[SelectedProjectionOptionIndex] : null;
               var v = viewName == null ? Vector3d.Unset : GetDirectionFromNamedView(viewName);
               if (v != Vector3d.Unset)
                     DirectionVector = v;
               break;
         }

         // Writes the direction again even when no new one was set, so the settings always hold
         // the current DirectionVector.
         DraftAngleAnalysisSettings.UpDirection = DirectionVector;
         doc.Views.Redraw();
      }

      /// <summary>
      /// Gives the Z axis of the active viewport's construction plane, or Unset when the document
      /// is gone.
      /// </summary>
      Vector3d GetDirectionFromCPlane()
      {
         using (var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber))
         {
            if (doc == null)
               return Vector3d.Unset;

            var plane = doc.Views.ActiveView.ActiveViewport.ConstructionPlane();
            return plane.ZAxis;
         }
      }

      /// <summary>
      /// Does nothing for a null or empty list, so callers can pass GetAnalysisObjects' result
      /// directly.
      /// </summary>
      void SetAnalysisState(List<ObjRef> analysisObjRefs, bool enabled)
      {
         if(analysisObjRefs!=null && analysisObjRefs.Any())
            AnalysisDisplayPanel.EnableAnalysisMode(analysisObjRefs, Rhino.Display.VisualAnalysisMode.RhinoDraftAngleAnalysisModeId, enabled);
      }

      /// <summary>
      /// Collects references to every object that currently shows draft angle analysis, returning
      /// null when the document cannot be found.
      /// </summary>
      List<ObjRef> GetAnalysisObjects()
      {
         using (var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber))
         {
            if (doc == null)
               return null;

            var draft_mode = Rhino.Display.VisualAnalysisMode.Find(Rhino.Display.VisualAnalysisMode.RhinoDraftAngleAnalysisModeId);
            var draft_objects = doc.Objects.Where(c => c.InVisualAnalysisMode(draft_mode));
            return draft_objects.Select(c => new ObjRef(doc, c.Id)).ToList();
         }
      }

      /// <summary>
      /// Takes the vector from the first picked point to the second. It is not unitized, so (0,0,0)
      /// to (0,0,5) gives (0,0,5).
      /// </summary>
      Vector3d GetDirectionFromLine()
      {
         //Turn draft angle analysis off so that the user can see what they are doing
         var draft_objects = GetAnalysisObjects();
         SetAnalysisState(draft_objects, false);

         var gp = new Rhino.Input.Custom.GetPoint();
         gp.SetCommandPrompt(LocalizeString("Select first point for direction line", 2217));
         gp.Get();

         // Analysis is switched back on for the collected objects before returning here.
         if (gp.Result() != Rhino.Input.GetResult.Point)
         {
            // Cancelling the first pick ends here, before the second prompt is shown.
            SetAnalysisState(draft_objects, true);
            return Vector3d.Unset;
         }

         var gp2 = new Rhino.Input.Custom.GetPoint();
         gp2.SetCommandPrompt(LocalizeString("Select second point for direction line", 2218));
         // The first point becomes the base point and a rubber-band line is drawn from it, so the
         // user can see the direction while picking the second point.
         gp2.SetBasePoint(gp.Point(), true);
         gp2.DrawLineFromPoint(gp.Point(), true);
         gp2.Get();

         Vector3d dir;
         if (gp2.Result() == Rhino.Input.GetResult.Point)
            dir = new Line(gp.Point(), gp2.Point()).Direction;
         else
            dir = Vector3d.Unset;

         // Analysis is restored whether or not the second pick succeeded.
         SetAnalysisState(draft_objects, true);

         return dir;

      }

      /// <summary>
      /// Lets the user pick a curve, a mesh edge or a brep edge and returns the tangent or
      /// direction at its start; any other result gives Unset.
      /// </summary>
      Vector3d GetDirectionFromCurve()
      {
         var draft_objects = GetAnalysisObjects();

         //Turn draft angle analysis off so that the user can see what they are doing
         SetAnalysisState(draft_objects, false);

         var gc = new Rhino.Input.Custom.GetObject();
         gc.SetCommandPrompt(LocalizeString("Select curve or edge for direction",2219));
         // Accepts whole curves and sub-object edges, which is why the Mesh and Brep cases below
         // can occur.
         gc.GeometryFilter = ObjectType.Curve | ObjectType.MeshEdge | ObjectType.EdgeFilter;
         gc.Get();

         if (gc.Result() != Rhino.Input.GetResult.Object)
         {
            SetAnalysisState(draft_objects, true);
            return Vector3d.Unset;
         }

         var rhobj = gc.Object(0).Object();
         // Analysis is switched back on before the geometry is examined, so every return below
         // leaves it restored.
         SetAnalysisState(draft_objects, true);

         switch (rhobj.ObjectType)
         {
            case ObjectType.Curve:
               var crv = rhobj.Geometry as Curve;
               if (crv == null)
                  return Vector3d.Unset;

               return crv.TangentAtStart;

            case ObjectType.Mesh:
               // A mesh only counts when the picked component is a topology edge; otherwise
               // control falls through to Unset.
               if (1 > gc.Objects().Length || ComponentIndexType.MeshTopologyEdge != gc.Objects()[0].GeometryComponentIndex.ComponentIndexType)
                  break;
               var mesh = gc.Objects()[0].Mesh();
               if (null == mesh)
                  break;
               var v = mesh.TopologyEdges.EdgeLine(gc.Objects()[0].GeometryComponentIndex.Index).Direction;

               if(!v.IsValid)
                  break;

               return v;

            case ObjectType.Brep:
               // A brep only counts when the picked component is an edge; other components fall
               // through to Unset.
               if (1 > gc.Objects().Length || ComponentIndexType.BrepEdge != gc.Objects()[0].GeometryComponentIndex.ComponentIndexType)
                  break;
               var edgeref = gc.Objects()[0].Edge();
               if (!edgeref.IsValid)
                  break;

               return edgeref.TangentAtStart;

         }

         return Vector3d.Unset;
      }

      Vector3d GetDirectionFromCameraView()
      {
         using (var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber))
         {
            if (doc == null)
               return Vector3d.Unset;

            // The camera direction points away from the viewer, so it is negated to point back
            // toward the camera.
            return doc.Views.ActiveView.ActiveViewport.CameraDirection * -1;
         }
      }

      /// <summary>
      /// Matches on the first named construction plane with this exact name and returns its Z axis,
      /// or Unset if none matches.
      /// </summary>
      Vector3d GetDirectionFromNamedView(string planeName)
      {
         using (var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber))
         {
            if (doc == null)
               return Vector3d.Unset;

            var namedModelView = doc.NamedConstructionPlanes.FirstOrDefault(c => c.Name==planeName);
            return namedModelView == null ? Vector3d.Unset : namedModelView.Plane.ZAxis;
         }
      }

      /// <summary>
      /// Reads and writes DraftAngleAnalysisSettings.UpDirection directly; a changed value redraws
      /// all documents so the analysis colours update.
      /// </summary>
      public Vector3d DirectionVector
      {
         get
         {
            return DraftAngleAnalysisSettings.UpDirection;
         }
         set
         {
            var current = DraftAngleAnalysisSettings.UpDirection;
            if (SetProperty(value, ref current))
            {
               DraftAngleAnalysisSettings.UpDirection = value;
               RaisePropertyChanged(nameof(DirectionVector));
               AnalysisDisplayPanel.RedrawAllDocuments();
            }
         }
      }
   }
}

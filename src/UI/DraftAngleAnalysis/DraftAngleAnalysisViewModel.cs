/*
 * Makes draft curves and manages analysis meshes for objects shown in draft angle analysis, with
 * one view model per document. The three Add flags decide which draft angles to compute and also
 * decide whether the parting line button is enabled. AddPartingLine stores the angle range and
 * calls RunSilhouette, which starts one background task per object and chosen angle and waits on
 * them under a cancellable prompt. Finished task results are gathered in a shared list by
 * OnTaskCompleted, then added to the document as curves inside one undo record and selected.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Rhino.UI.Localization;
using Silhouette = Rhino.Geometry.Silhouette;

namespace Commands.UI.DraftAngleAnalysis
{
   public class DraftAngleAnalysisViewModel : ViewModel
   {
      /// <summary>
      /// Caches one view model per document in its runtime data, so repeated calls for the same
      /// document give the same object; a null document gives null.
      /// </summary>
      public static DraftAngleAnalysisViewModel FromDoc(RhinoDoc doc)
      {
         return doc?.RuntimeData.GetValue(typeof(DraftAngleAnalysisViewModel), rhinoDoc => new DraftAngleAnalysisViewModel(rhinoDoc));
      }

      DraftAngleAnalysisViewModel(RhinoDoc doc)
      {
         DocumentSerialNumber = doc.RuntimeSerialNumber;
      }

      /// <summary>
      /// Leaves DocumentSerialNumber at 0, so document lookups in this instance fall back to the
      /// shared static view model's active document.
      /// </summary>
      public DraftAngleAnalysisViewModel()
      {
      }

      public uint DocumentSerialNumber { get; }

      /// <summary>
      /// Filled by OnTaskCompleted while RunSilhouette waits, and emptied before and after each run
      /// so curves never carry over between runs.
      /// </summary>
      readonly List<Curve> m_list_draft_curves = new List<Curve>();

      /// <summary>
      /// Rebuilds the draft angle analysis meshes of the document so they follow current mesh
      /// settings.
      /// </summary>
      public void AdjustMesh()
      {
         var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber) ?? RhinoDoc.FromRuntimeSerialNumber(DraftAngleAnalysisStaticViewModel.Instance.DocumentSerialNumber);
         if (null == doc)
            return;

         var mode = Rhino.Display.VisualAnalysisMode.RhinoDraftAngleAnalysisModeId;
         Rhino.Display.VisualAnalysisMode.AdjustAnalysisMeshes(doc, mode);
      }

      bool m_add_min_draft_curve;
      public bool AddMinDraftCurve
      {
         get { return m_add_min_draft_curve; }
         set
         {
            SetProperty(value, ref m_add_min_draft_curve);
            // The button state depends on all three flags, so each setter reports it as changed.
            RaisePropertyChanged("EnablePartingLineButton");
         }
      }

      bool m_add_max_draft_curve;
      public bool AddMaxDraftCurve
      {
         get { return m_add_max_draft_curve; }
         set
         {
            SetProperty(value, ref m_add_max_draft_curve);
            RaisePropertyChanged("EnablePartingLineButton");
         }
      }

      bool m_add_parting_curves;
      public bool AddPartingCurves
      {
         get { return m_add_parting_curves; }
         set
         {
            SetProperty(value, ref m_add_parting_curves);
            RaisePropertyChanged("EnablePartingLineButton");
         }
      }

      bool m_enable_parting_line_button;
      public bool EnablePartingLineButton
      {
         get
         {
            // Recomputed from the three flags on every read, so a value assigned through the
            // setter is replaced on the next read.
            if (AddMinDraftCurve || AddMaxDraftCurve || AddPartingCurves)
               m_enable_parting_line_button = true;
            else
               m_enable_parting_line_button = false;
            return m_enable_parting_line_button;
         }
         set
         {
            SetProperty(value, ref m_enable_parting_line_button);
         }
      }
      
      double m_max_range;
      double m_min_range;

      /// <summary>
      /// The range is kept in fields so RunSilhouette can read it while it starts its tasks.
      /// </summary>
      public void AddPartingLine(Vector3d direction, double maxRange, double minRange)
      {
         m_max_range = maxRange;
         m_min_range = minRange;

         RunSilhouette(0, direction);
      }

      void RunSilhouette(double draftAngle, Vector3d directionVector3D)
      {

         var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber) ?? RhinoDoc.FromRuntimeSerialNumber(DraftAngleAnalysisStaticViewModel.Instance.DocumentSerialNumber);
         if (null == doc)
            return;

        var draft_mode = Rhino.Display.VisualAnalysisMode.Find(Rhino.Display.VisualAnalysisMode.RhinoDraftAngleAnalysisModeId);

         var draft_objects = doc.Objects.Where(c => c.InVisualAnalysisMode(draft_mode)).ToList();
         // With no objects in draft analysis there is nothing to compute, and no undo record or
         // redraw happens.
         if (!draft_objects.Any())
            return;

         var        tol          = doc.ModelAbsoluteTolerance;
         var        angle_tol    = doc.ModelAngleToleranceRadians;
         var        tasks        = new List<Task<IEnumerable<Silhouette>>>();
         var        gc           = new GetCancel();
         gc.SetCommandPrompt(LocalizeString("Creating silhouettes... Press Esc to cancel", 11));
         // Each object can get up to three tasks, one per chosen angle, and all of them share the
         // prompt's cancellation token.
         foreach (var draft_object in draft_objects)
         {
            var objref = new ObjRef(draft_object);
            if (AddPartingCurves)
            {
               // The parting line uses the middle of the range; for example 0 and 10 degrees give
               // 5 degrees, passed on as about 0.0873 radians.
               var mid = (m_max_range + m_min_range) / 2;
               var task1 = Task.Run(() => CreateSilhouettes(objref, RhinoMath.ToRadians(mid), directionVector3D, tol, angle_tol, gc.Token), gc.Token);
               tasks.Add(task1);
            }

            if (AddMinDraftCurve)
            {
               var task2 = Task.Run(() => CreateSilhouettes(objref, RhinoMath.ToRadians(m_min_range), directionVector3D, tol, angle_tol, gc.Token), gc.Token);
               tasks.Add(task2);
            }

            if (AddMaxDraftCurve)
            {
               var task3 = Task.Run(() => CreateSilhouettes(objref, RhinoMath.ToRadians(m_max_range), directionVector3D, tol, angle_tol, gc.Token), gc.Token);
               tasks.Add(task3);
            }
         }
         
         m_list_draft_curves.Clear();

         // The handler is attached before waiting so that it receives the results of each finished
         // task.
         gc.TaskCompleted += OnTaskCompleted;
         gc.WaitAll(tasks, doc);

         // Adding all curves inside one undo record lets a single undo remove them together.
         using (new RhinoDocUndoRecord(doc, LocalizeString("Silhouette Draft", 2632)))
         {
            var selected_curves = new List<Guid>();
            if (m_list_draft_curves.Any())
            {
               foreach (var curve in m_list_draft_curves)
                  selected_curves.Add(doc.Objects.AddCurve(curve));
            }

            // The new curves are left selected.
            doc.Objects.Select(selected_curves, true);
         }
         doc.Views.Redraw();

         m_list_draft_curves.Clear();
      }

      /// <summary>
      /// Runs on a worker thread and returns the draft curves for one object at one angle in
      /// radians, or null when the object or its geometry is missing.
      /// </summary>
      static IEnumerable<Silhouette> CreateSilhouettes(ObjRef objref, double draftAngle, Vector3d directionVector3D, double tolerance,  double angleTolerance, CancellationToken cancelToken)
      {
         var rhobj = objref.Object();
         if (null == rhobj)
            return null;

         GeometryBase geometry;

         if (rhobj is InstanceObject inst)
         {
            if (null == inst.InstanceDefinition)
               return null;

            // Set mesh, extrusion, surface, or brep.
            var curve_list = new List<Silhouette>();
            Rhino.Geometry.Transform[] transforms;
            // Block instances are exploded, including nested ones, into their parts with the
            // transforms that place each part in the model.
            inst.Explode(true, out var explode_array, out var attribute_array, out transforms);
            for (var i = 0; i < explode_array.Length; i++)
            {
               if (!explode_array[i].Visible)
                  continue;

               geometry = explode_array[i].Geometry;
               // Only meshes, extrusions, surfaces and breps are passed on; hidden parts and other
               // geometry are skipped.
               if (!(geometry is Mesh || geometry is Extrusion || geometry is Surface || geometry is Brep))
                  continue;

               // Each part's transform is applied before the curves are computed, so the curves
               // come out in model space.
               geometry.Transform(transforms[i]);
               curve_list.AddRange(Silhouette.ComputeDraftCurve(geometry, draftAngle, directionVector3D, tolerance, angleTolerance, cancelToken));
            }
            return curve_list;
         }

         geometry = objref.Geometry();
         // A SubD is converted to a brep before the draft curves are computed.
         if (objref.Object().ObjectType == ObjectType.SubD)
         {
            var subD = geometry as SubD;
            if (subD != null)
               geometry = subD.ToBrep(SubDToBrepOptions.DefaultUnpacked);
         }

         if (null == geometry)
            return null;

         return Silhouette.ComputeDraftCurve(geometry, draftAngle, directionVector3D, tolerance, angleTolerance, cancelToken);

      }

      /// <summary>
      /// Only tasks that ran to completion with a non-null result add curves; cancelled or failed
      /// tasks add nothing.
      /// </summary>
      void OnTaskCompleted(object sender, TaskCompleteEventArgs e)
      {
         var task = e.Task as Task<IEnumerable<Silhouette>>;
         if (task?.Status != TaskStatus.RanToCompletion)
            return;
         var result = task.Result;
         if (result == null)
            return;
         foreach (var i in result)
            m_list_draft_curves.Add(i.Curve);
      }
   }
}

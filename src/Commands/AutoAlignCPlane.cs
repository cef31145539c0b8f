/*
 * Keeps the active view's construction plane aligned to whatever single object or sub-object the
 * user selects, and puts the earlier CPlane back when that selection goes away. Document selection
 * events feed a per-document SelectionManager. When a selection grows from zero to one entry
 * outside a command, an AutoCPlane is built from the geometry, aligned by the Object, World or
 * View mode, checked with AutoCPlaneIsUsable and then applied. Each document holds at most one
 * AutoCPlane, and it remembers the CPlane it replaced. Deselection, object replacement and command
 * end all call TryResoreOldCplane, which applies the sticky, locked and replaced-object rules
 * before restoring. Begin and end command events set inCommand so that selection changes inside
 * commands are only recorded, while RunCommand and the named callbacks let users and scripts
 * change settings and the lock state.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Commands;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Rhino.DocObjects;
using Rhino.Runtime;
using Rhino.Display;
using ApplicationSettings = Rhino.ApplicationSettings;

namespace Commands.Commands
{
    /// <summary>
    /// Transparent style lets the command run while another command is active, and DoNotRepeat
    /// keeps it from being repeated by pressing Enter again.
    /// </summary>
    [CommandStyle(Style.Transparent | Style.DoNotRepeat)]
    [Guid("16447b6e-7c84-46ea-ba70-d9d5fc0f114d")]
    public class AutoAlignCPlane : Command
    {
        /// <summary>
        /// Runs once when Rhino creates the command. The static Instance set here is how the static
        /// named-callback handlers reach the per-document state, so those handlers depend on this
        /// constructor having run.
        /// </summary>
        public AutoAlignCPlane()
        {
            Instance = this;

            // Changes to the model aid settings reach RhinoApp_AppSettingsChanged, which re-syncs
            // event subscriptions, the alignment mode and the sticky behavior.
            RhinoApp.AppSettingsChanged += RhinoApp_AppSettingsChanged;

            // Subscribes to the selection, replace, add and command events only when auto
            // alignment is already on at load time. Otherwise they stay detached until the setting
            // changes.
            EnableEvents(ApplicationSettings.ModelAidSettings.AutoAlignCPlane);    //event subscription

            //Register Script HostUtils callbacks
            HostUtils.RegisterNamedCallback("Rhino.AutoCPlane.DocumentHasAutoCPlane", DocumentHasAutoCPlane);
            // Scripts look up each callback by name. The handlers read a uint "docSerial" argument
            // and write their results back into the same argument set.
            HostUtils.RegisterNamedCallback("Rhino.AutoCPlane.DocumentAutoCPlaneIsLocked", DocumentAutoCPlaneIsLocked);
            HostUtils.RegisterNamedCallback("Rhino.AutoCPlane.EnableAutoAlignCPlane", EnableAutoAlignCPlane);
            HostUtils.RegisterNamedCallback("Rhino.AutoCPlane.ToggleAutoAlignCPlaneLock", ToggleAutoAlignCPlaneLock);
        }

        /// <summary>
        /// Read by the static named-callback handlers to reach documentAutoCplanes and
        /// docSelections.
        /// </summary>
        public static AutoAlignCPlane Instance { get; private set; }

        public override string EnglishName => LOC.COMMANDNAME("AutoAlignCPlane");

        #region Auto CPlane alignment enumeration.

        /// <summary>
        /// The values 0, 1 and 2 are stored in ModelAidSettings.AutoCPlaneAlignment. They also
        /// match the first three entries of the Mode option list in RunCommand, where the chosen
        /// index is cast straight to this enum, so their order must not change.
        /// </summary>
        enum AutoCPlaneAlignmentMode
        {
            Object,         // Object alignment
            World,          // World XY or 90 deg alignment
            View            // View alignment (Camera)
        }

        /// <summary>
        /// Maps the stored integer setting to a mode. Any value outside 0..2, for example 7 or -1,
        /// falls back to Object.
        /// </summary>
        private static AutoCPlaneAlignmentMode ToAlignmentMode(int value)
        {
            switch (value)
            {
                case 0:
                    return AutoCPlaneAlignmentMode.Object;
                case 1:
                    return AutoCPlaneAlignmentMode.World;
                case 2:
                    return AutoCPlaneAlignmentMode.View;
                default:
                    return AutoCPlaneAlignmentMode.Object;
            }
        }

        /// <summary>
        /// Read from application settings on each access, so it always reflects a change made
        /// elsewhere.
        /// </summary>
        private AutoCPlaneAlignmentMode CurrentAlignment => ToAlignmentMode(ApplicationSettings.ModelAidSettings.AutoCPlaneAlignment);

        #endregion

        #region SelectionManager types and members.

        /// <summary>
        /// Per-document record of which objects are selected, either whole or by sub-object, kept
        /// in step with the selection events. Its count drives the exactly-one-selection decisions
        /// in OnSelect, Command_EndCommand and TryResoreOldCplane.
        /// </summary>
        private class SelectionManager
        {
            /// <summary>
            /// Keyed by object id. There is one entry per object, however many of its components
            /// are selected.
            /// </summary>
            readonly Dictionary<Guid, ObjectSelection> objectSelections = new Dictionary<Guid, ObjectSelection>();

            public SelectionManager(uint docSerial)
            {
                this.docSerial = docSerial;
            }
            /// <summary>
            /// Only the runtime serial is stored. Document resolves it on each access and returns
            /// null once that document is gone.
            /// </summary>
            readonly uint docSerial;
            public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(docSerial);

            /// <summary>
            /// Counts objects with an entry, not components, so two selected faces of one brep
            /// count as 1.
            /// </summary>
            public int CountSelections => objectSelections.Count;

            /// <summary>
            /// Rebuilds one object's entry from its live selection state, so the same call serves
            /// select, deselect and replace events. An IsSelected(true) value of 2 stores a
            /// whole-object entry and 3 stores the selected components. Any other value leaves the
            /// object without an entry, which is how a deselected object drops out.
            /// </summary>
            public void UpdateObjectSelection(RhinoObject rhObject)
            {
                // Always remove the old selection details for the rhObject
                objectSelections.Remove(rhObject.Id);

                // Now add possibly updated selection details.
                var sel = rhObject.IsSelected(true);
                if (sel == 2)
                {
                    var objSel = new ObjectSelection()
                    {
                        ObjectId = rhObject.Id,
                        CompletelySelected = true
                    };
                    objectSelections.Add(rhObject.Id, objSel);
                }
                else if (sel == 3)
                {
                    var objSel = new ObjectSelection()
                    {
                        ObjectId = rhObject.Id
                    };
                    // Mesh faces that together form a complete ngon are replaced by that ngon, so
                    // plane generation later treats the ngon as one unit.
                    ComponentIndex[] indices = rhObject.GetSelectedSubObjects();
                    if (rhObject is MeshObject mesh && mesh.MeshGeometry != null)
                    {
                        indices = GetNgonCorrectedIndices(mesh.MeshGeometry, indices);
                    }
                    objSel.SelectedComponents.AddRange(indices);
                    objectSelections.Add(rhObject.Id, objSel);
                }
            }

            /// <summary>
            /// Tells whether a reference matches the recorded state. A whole-object reference needs
            /// a complete selection, and a component reference needs that exact component in the
            /// list. A whole-object reference to an object with only sub-objects selected returns
            /// false.
            /// </summary>
            public bool IsSelected(ObjRef objRef)
            {
                if (!objectSelections.TryGetValue(objRef.ObjectId, out ObjectSelection objSel))
                    return false;

                if (objRef.GeometryComponentIndex == ComponentIndex.Unset && objSel.CompletelySelected)
                {
                    return true;
                }
                if (objRef.GeometryComponentIndex != ComponentIndex.Unset && objSel.SelectedComponents.Contains(objRef.GeometryComponentIndex))
                {
                    return true;
                }

                return false;
            }

            public void Clear()
            {
                objectSelections.Clear();
            }

            /// <summary>
            /// Order follows the dictionary enumeration, so callers depend on the contents only
            /// when there is a single entry.
            /// </summary>
            public ObjectSelection[] GetSelection()
            {
                return objectSelections.Select(x => x.Value).ToArray();
            }

            /// <summary>
            /// Rewrites a mesh sub-selection so that each ngon whose faces are all selected appears
            /// as one MeshNgon index and its faces are dropped. Example: selected faces {4,5,9},
            /// with ngon 0 made of faces 4 and 5, give [MeshNgon 0, MeshFace 9]. Non-face
            /// components such as vertices pass through unchanged.
            /// </summary>
            private ComponentIndex[] GetNgonCorrectedIndices(Mesh m, ComponentIndex[] selectedIndices)
            {
                // Non-face components keep their original order at the front of the result.
                List<ComponentIndex> aggregate = new List<ComponentIndex>(selectedIndices.Where(x => x.ComponentIndexType != ComponentIndexType.MeshFace));
                // A set makes the membership checks and removals cheap and collapses duplicate
                // face indices.
                HashSet<int> faceIndicies = new HashSet<int>(selectedIndices.Where(x => x.ComponentIndexType == ComponentIndexType.MeshFace).Select(x => x.Index));

                for (int i = 0; i < m.Ngons.Count; i++)
                {
                    MeshNgon ng = m.Ngons[i];
                    // Assumed complete until one of the ngon's faces turns out to be missing from
                    // the selection.
                    bool ngonCompleteSelected = true;
                    uint[] faceIndices = ng.FaceIndexList();
                    for (int j = 0; j < faceIndices.Length; j++)
                    {
                        if (faceIndicies.Contains((int)faceIndices[j]) == false)
                        {
                            ngonCompleteSelected = false;
                            break;
                        }
                    }
                    if (ngonCompleteSelected == true)
                    {
                        aggregate.Add(new ComponentIndex(ComponentIndexType.MeshNgon, i));
                        // Removing the claimed faces means a later ngon that reuses any of them
                        // cannot match as well, and the leftover loop below does not emit them
                        // again.
                        for (int j = 0; j < faceIndices.Length; j++)
                        {
                            faceIndicies.Remove((int)faceIndices[j]);
                        }
                    }
                }
                // Faces not claimed by a complete ngon are appended as plain mesh face indices,
                // after all the ngons.
                foreach (int index in faceIndicies)
                {
                    aggregate.Add(new ComponentIndex(ComponentIndexType.MeshFace, index));
                }
                return aggregate.ToArray();
            }
        }

        /// <summary>
        /// Selection state of one object as recorded by SelectionManager: either CompletelySelected
        /// or a list of selected components.
        /// </summary>
        private class ObjectSelection
        {
            public Guid ObjectId;
            public bool CompletelySelected;
            public List<ComponentIndex> SelectedComponents = new List<ComponentIndex>();

            /// <summary>
            /// Builds a reference to the object for plane generation. The reference points at a
            /// component only when exactly one is selected, so two selected faces produce a
            /// whole-object reference.
            /// </summary>
            public ObjRef GetRef(RhinoDoc doc)
            {
                ObjRef objRef = new ObjRef(doc, ObjectId);
                if (SelectedComponents.Count == 1)
                {
                    objRef.SetSelectionComponent(SelectedComponents.Single());
                }
                return objRef;
            }
        }

        /// <summary>
        /// Collects the ids of objects replaced while the current command runs. It is created in
        /// Command_BeginCommand and set to null in Command_EndCommand, and TryResoreOldCplane reads
        /// it to tell an edited source object from an untouched one.
        /// </summary>
        private class CommandChanges
        {
            readonly HashSet<Guid> replacedObjects = new HashSet<Guid>();

            public bool ObjectWasReplaced(Guid objectId)
            {
                return replacedObjects.Contains(objectId);
            }

            public void AddReplacedObject(Guid objectId)
            {
                replacedObjects.Add(objectId);
            }
        }

        #endregion

        //Members
        private Dictionary<uint, SelectionManager> docSelections = new Dictionary<uint, SelectionManager>();

        /// <summary>
        /// Holds one AutoCPlane per document runtime serial. An entry exists only while an
        /// automatic CPlane is applied in that document and is removed when the old CPlane is
        /// restored. docSelections above holds each document's SelectionManager, created on first
        /// use by GetManager.
        /// </summary>
        private Dictionary<uint, AutoCPlane> documentAutoCplanes = new Dictionary<uint, AutoCPlane>();

        /// <summary>
        /// True between BeginCommand and EndCommand. While it is set, selection events only update
        /// the SelectionManager and never create or restore a CPlane.
        /// </summary>
        private bool inCommand = false;
        /// <summary>
        /// Records whether the handlers are attached, so EnableEvents never subscribes twice or
        /// removes handlers that were never added.
        /// </summary>
        private bool eventsEnabled = false;
        private CommandChanges commandChanges = null;
        /// <summary>
        /// Holds ids from ReplaceRhinoObject that are waiting for the matching AddRhinoObject
        /// event. Unlike commandChanges it lives across commands, and each id is removed when its
        /// add event arrives.
        /// </summary>
        private HashSet<Guid> replacedObjects = new HashSet<Guid>();

        /// <summary>
        /// Returns the document's SelectionManager, creating and storing an empty one the first
        /// time a document is seen.
        /// </summary>
        private SelectionManager GetManager(RhinoDoc doc)
        {
            if (!docSelections.TryGetValue(doc.RuntimeSerialNumber, out SelectionManager manager))
            {
                manager = new SelectionManager(doc.RuntimeSerialNumber);
                docSelections.Add(doc.RuntimeSerialNumber, manager);
            }
            return manager;
        }

        /// <summary>
        /// Prompts for the Enabled, Mode, Locked and Sticky options and applies them only when the
        /// prompt ends with Enter or with the Cycle mode choice. Cancel returns before anything is
        /// written, so every option change made in the prompt is discarded.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var optionNo = Localization.LocalizeCommandOptionValue("No", 723);
            var optionYes = Localization.LocalizeCommandOptionValue("Yes", 880);

            bool enabled = ApplicationSettings.ModelAidSettings.AutoAlignCPlane;
            AutoCPlaneAlignmentMode alignment = CurrentAlignment;
            var enabledToggle = new OptionToggle(enabled, optionNo, optionYes);

            var go = new GetOption();
            go.SetCommandPrompt(Localization.LocalizeString("Auto Align CPlane", 611));
            int enabledIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("Enabled", 612), ref enabledToggle);

            // Index 3 is the extra Cycle entry. Indices 0..2 must match the enum values because a
            // chosen index is cast straight to AutoCPlaneAlignmentMode.
            string[] modeNames = new string[]
            {
                (string)Localization.LocalizeCommandOptionValue("Object", 881),
                (string)Localization.LocalizeCommandOptionValue("World", 883),
                (string)Localization.LocalizeCommandOptionValue("View", 884),
                (string)Localization.LocalizeCommandOptionValue("Cycle", 885)
            };
            int modeIndex = go.AddOptionList((string)Localization.LocalizeCommandOptionName("Mode", 694), modeNames, (int)alignment);

            // Locked only means something for an AutoCPlane already applied in this document. With
            // none applied, the toggle starts at No.
            bool hasAutoCPlane = false;
            bool locked = false;
            if (documentAutoCplanes.TryGetValue(doc.RuntimeSerialNumber, out AutoCPlane autoCPlane))
            {
                hasAutoCPlane = true;
                locked = autoCPlane.Locked;
            }
            var lockedToggle = new OptionToggle(locked, optionNo, optionYes);
            int lockedIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("Locked", 695), ref lockedToggle);

            bool sticky = ApplicationSettings.ModelAidSettings.StickyAutoCPlane;
            var stickyToggle = new OptionToggle(sticky, optionNo, optionYes);
            int stickyIndex = go.AddOptionToggle(Localization.LocalizeCommandOptionName("Sticky", 698), ref stickyToggle);

            // Pressing Enter returns GetResult.Nothing, which ends the loop and applies the
            // choices.
            go.AcceptNothing(true);

            while (true)
            {
                GetResult res = go.Get();
                if (res == GetResult.Nothing)
                    break;
                if (res == GetResult.Cancel)
                    return Result.Cancel;
                if (res == GetResult.Option)
                {
                    CommandLineOption option = go.Option();
                    if (option.Index == enabledIndex)
                    {
                        enabled = option.CurrentToggleValue ?? enabled;
                    }
                    else if (option.Index == modeIndex)
                    {
                        // Cycle advances from the current choice, including a mode picked earlier
                        // in the same prompt: Object goes to World, World to View, and View back
                        // to Object.
                        if (option.CurrentListOptionIndex == 3)
                        {
                            // Cycle to the next alignment and finish the command
                            switch (alignment)
                            {
                                case AutoCPlaneAlignmentMode.Object:
                                    alignment = AutoCPlaneAlignmentMode.World;
                                    break;
                                case AutoCPlaneAlignmentMode.World:
                                    alignment = AutoCPlaneAlignmentMode.View;
                                    break;
                                case AutoCPlaneAlignmentMode.View:
                                    alignment = AutoCPlaneAlignmentMode.Object;
                                    break;
                            }
                            // This break leaves the while loop, not just the switch, so choosing
                            // Cycle finishes the prompt and applies the new mode at once.
                            break;
                        }
                        alignment = (AutoCPlaneAlignmentMode)option.CurrentListOptionIndex;
                    }
                    else if (option.Index == lockedIndex)
                    {
                        // The message is only informational. The value is still tracked, but it is
                        // applied later only if an AutoCPlane exists.
                        if (!hasAutoCPlane)
                        {
                            RhinoApp.WriteLine(Localization.LocalizeString("No Auto CPlane to lock.", 2608));
                        }
                        locked = option.CurrentToggleValue ?? locked;
                    }
                    else if (option.Index == stickyIndex)
                    {
                        sticky = option.CurrentToggleValue ?? sticky;
                    }
                }
            }

            // Written only when it differs. The settings-changed handler is where existing
            // AutoCPlanes pick up a new mode.
            if (alignment != CurrentAlignment)
            {
                ApplicationSettings.ModelAidSettings.AutoCPlaneAlignment = (int)alignment;
            }

            // Covers both directions: turning the feature on adopts the current selection, and
            // turning it off restores every document's old CPlane. Nothing happens if the value is
            // unchanged.
            EnableAutoCPlane(enabled, doc);

            if (autoCPlane != null && locked != autoCPlane.Locked)
            {
                autoCPlane.Locked = locked;
                // Unlocking re-runs the restore rules at once, so a plane that was held only by
                // the lock goes back to the old CPlane when the selection no longer supports it.
                if (!locked && docSelections.TryGetValue(doc.RuntimeSerialNumber, out SelectionManager selManager))
                {
                    TryResoreOldCplane(doc, selManager);
                }
            }

            if (sticky != ApplicationSettings.ModelAidSettings.StickyAutoCPlane)
            {
                ApplicationSettings.ModelAidSettings.StickyAutoCPlane = sticky;
            }

            doc.Views.Redraw();
            return Result.Success;
        }

        #region AutoCPlane helper class.

        /// <summary>
        /// One automatic CPlane for one document. It stores the source object and component, the
        /// view it was made in, the plane it applies and the CPlane it displaced. TryGeneratePlane
        /// must run before SetNewCplane, because NewCPlane stays Unset until a plane is generated.
        /// RestoreOldCplane undoes SetNewCplane, including the temporary pan setting.
        /// </summary>
        private class AutoCPlane
        {
            /// <summary>
            /// OldCPlane is captured from the active viewport at construction, so the object must
            /// be built before its plane is applied. OnSelect overwrites it with the predecessor's
            /// OldCPlane when one automatic plane replaces another.
            /// </summary>
            public AutoCPlane(ObjRef objectRef, RhinoView view, AutoCPlaneAlignmentMode mode)
            {
                this.idObject = objectRef.ObjectId;
                this.componentIdx = objectRef.GeometryComponentIndex;
                ActiveViewId = view.ActiveViewport.Id;
                MainViewId = view.MainViewport.Id;
                AlignmentMode = mode;
                OldCPlane = view.ActiveViewport.ConstructionPlane();
            }

            readonly Guid idObject = Guid.Empty;
            public Guid ObjectId => idObject;
            readonly ComponentIndex componentIdx = ComponentIndex.Unset;
            public Guid ActiveViewId { get; private set; } = Guid.Empty;
            /// <summary>
            /// Looked up through doc.Views.Find when applying, restoring and orienting. If that
            /// view is closed, those steps do nothing or report failure.
            /// </summary>
            public Guid MainViewId { get; private set; } = Guid.Empty;
            public AutoCPlaneAlignmentMode AlignmentMode { get; private set; }
            /// <summary>
            /// While true, TryResoreOldCplane keeps this plane in place and Command_EndCommand does
            /// not regenerate it.
            /// </summary>
            public bool Locked { get; set; } = false;

            /// <summary>
            /// UpdatePanSetting records that SetNewCplane forced AlwaysPanParallelViews on.
            /// OriginalPanSetting keeps the value to put back; it is captured only on the first
            /// forcing, so repeated calls do not overwrite it with true.
            /// </summary>
            public bool UpdatePanSetting { get; private set; } = false;
            public bool OriginalPanSetting { get; private set; } = false;

            /// <summary>
            /// Checksum of the source brep's face, edge and vertex counts. It is set only when the
            /// plane came from the surface-frame branch of TryGetFacePlane and is 0 otherwise.
            /// Comparing it before and after regeneration shows whether an edit changed those
            /// counts.
            /// </summary>
            public uint SelectionTopologyCrc { get; private set; } = 0;

            /// <summary>
            /// Recreates a reference to the source object and component. With ComponentIndex.Unset
            /// the reference is to the whole object.
            /// </summary>
            public Rhino.DocObjects.ObjRef GetObjectRef(RhinoDoc doc)
            {
                var objRef = new Rhino.DocObjects.ObjRef(doc, idObject);
                objRef.SetSelectionComponent(this.componentIdx);
                return objRef;
            }

            #region AutoCPlane planes

            /// <summary>
            /// Plane taken directly from the geometry, before mode alignment. SetPlaneAlignment
            /// derives NewCPlane from it, so a mode switch can reuse it without reading the
            /// geometry again.
            /// </summary>
            Plane basePlane = Plane.Unset;
            public Plane NewCPlane { get; private set; } = Plane.Unset;
            /// <summary>
            /// Settable so that a chain of automatic CPlanes can carry the user's original CPlane
            /// forward.
            /// </summary>
            public Plane OldCPlane { get; set; } = Plane.Unset;
            #endregion

            /// <summary>
            /// Applies NewCPlane to the main view's active viewport. Returns false if the view is
            /// gone or no valid plane has been generated.
            /// </summary>
            public bool SetNewCplane(RhinoDoc doc)
            {
                var mainView = doc.Views.Find(this.MainViewId);
                if (mainView != null)
                {
                    Plane newPlane = NewCPlane;
                    if (newPlane.IsValid)
                    {
                        // In a parallel plan view, AlwaysPanParallelViews is switched on while the
                        // automatic plane is active, and RestoreOldCplane puts the saved value
                        // back.
                        if (mainView.ActiveViewport.IsPlanView && mainView.ActiveViewport.IsParallelProjection)
                        {
                            if (!UpdatePanSetting)
                                OriginalPanSetting = ApplicationSettings.ViewSettings.AlwaysPanParallelViews;
                            UpdatePanSetting = true;
                            ApplicationSettings.ViewSettings.AlwaysPanParallelViews = true;
                        }

                        // In universal CPlane mode the native helper receives the new plane first
                        // and the old plane second. RestoreOldCplane passes the same two planes in
                        // the opposite order.
                        if (ApplicationSettings.ModelAidSettings.UniversalConstructionPlaneMode)
                        {
                            Plane oldPlane = OldCPlane;
                            Plane cplane = NewCPlane;
                            UnsafeNativeMethods.CRhUPlaneHelper_SetViewportPlanes(doc.RuntimeSerialNumber, ref cplane, ref oldPlane, true, true);
                        }
                        else
                        {
                            mainView.ActiveViewport.SetConstructionPlane(NewCPlane);
                        }
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Reverses SetNewCplane, restoring the pan setting first and then the CPlane. It does
            /// not check Locked; callers decide whether restoring is allowed.
            /// </summary>
            public void RestoreOldCplane(RhinoDoc doc)
            {
                var mainView = doc.Views.Find(this.MainViewId);
                if (mainView != null)
                {
                    // Restored only when this plane changed it, so a setting this object never
                    // touched is left as the user has it.
                    if (UpdatePanSetting)
                    {
                        ApplicationSettings.ViewSettings.AlwaysPanParallelViews = OriginalPanSetting;
                        UpdatePanSetting = false;
                    }

                    if (ApplicationSettings.ModelAidSettings.UniversalConstructionPlaneMode)
                    {
                        Plane oldPlane = OldCPlane;
                        Plane cplane = NewCPlane;
                        UnsafeNativeMethods.CRhUPlaneHelper_SetViewportPlanes(doc.RuntimeSerialNumber, ref oldPlane, ref cplane, true, true);
                    }
                    else
                    {
                        mainView.ActiveViewport.SetConstructionPlane(OldCPlane);
                    }
                }
            }

            /// <summary>
            /// Regenerates basePlane from the current geometry and then NewCPlane through the
            /// stored alignment mode. The checksum is cleared first, so a stale value never
            /// survives a path that does not compute one.
            /// </summary>
            public bool TryGeneratePlane(RhinoDoc doc)
            {
                SelectionTopologyCrc = 0;
                ObjRef objRef = this.GetObjectRef(doc);
                if (objRef is null)
                    return false;

                ComponentIndex idx = objRef.GeometryComponentIndex;
                bool succuss = false;
                // An unset component index means the whole object was selected.
                if (idx.IsUnset())
                {
                    succuss = GetWholeObjectCPlane(objRef, out basePlane);
                }
                else
                {
                    succuss = GetSubobjectCPlane(objRef, out basePlane);
                }
                if (!succuss)
                {
                    return false;
                }

                return SetPlaneAlignment(AlignmentMode, doc);
            }

            /// <summary>
            /// Stores the mode and recomputes NewCPlane from basePlane. On failure NewCPlane keeps
            /// its previous value and false is returned, but AlignmentMode has already changed.
            /// </summary>
            public bool SetPlaneAlignment(AutoCPlaneAlignmentMode mode, RhinoDoc doc)
            {
                AlignmentMode = mode;

                Plane calc_plane = Plane.Unset;
                bool success = false;
                switch (AlignmentMode)
                {
                    case AutoCPlaneAlignmentMode.Object:
                        calc_plane = basePlane;
                        success = true;
                        break;
                    case AutoCPlaneAlignmentMode.World:
                        success = GenerateWorldPlane(out calc_plane);
                        break;
                    case AutoCPlaneAlignmentMode.View:
                        success = GenerateViewPlane(doc, out calc_plane);
                        break;
                    default:
                        success = false;
                        break;
                }

                // Plane.Unset is compared as a value, which catches a helper that reports success
                // without producing a plane.
                if (!success || calc_plane == Plane.Unset)
                {
                    return false;
                }

                // Clipping plane sources keep the orientation GetWholeObjectCPlane gave them, even
                // when orienting toward the view is turned on.
                if (!IsSetFromClippingPlane(doc)
                 && ApplicationSettings.ModelAidSettings.OrientAutoCPlaneToView)
                {
                    NewCPlane = OrientPlaneTowardView(calc_plane, doc);
                }
                else
                {
                    NewCPlane = calc_plane;
                }

                return true;
            }

            /// <summary>
            /// Turns the plane so it faces the viewer and reads upright, using two half-turns that
            /// keep the frame right-handed. Example: a normal of (0,0,1) with a camera direction of
            /// (0,0,1) gives a positive dot product, so the plane turns 180 degrees about its Y
            /// axis and the normal becomes (0,0,-1).
            /// </summary>
            private Plane OrientPlaneTowardView(Plane alignedPlane, RhinoDoc doc)
            {
                RhinoView mainView = doc.Views.Find(this.MainViewId);
                if (mainView != null)
                {
                    //Rule 1: The plane normal should face the camera
                    Vector3d vN = alignedPlane.Normal, vCD = mainView.ActiveViewport.CameraDirection;

                    // Unitize fails on a zero-length vector, and the rule is then skipped.
                    if (vN.Unitize() && vCD.Unitize())
                        if (vN * vCD > 0.0)
                        {
                            // A half-turn about the Y axis reverses both the normal and the X axis
                            // while keeping Y.
                            Transform xform = Transform.Rotation(Math.PI, alignedPlane.YAxis, alignedPlane.Origin);
                            alignedPlane.Transform(xform);
                        }

                    //Rule 2: The plane Y axis should point up in the view
                    Vector3d vY = alignedPlane.YAxis, vCU = mainView.ActiveViewport.CameraUp;

                    if (vY.Unitize() && vCU.Unitize())
                        if (vY * vCU < 0.0)
                        {
                            // A half-turn about the normal reverses X and Y together and keeps the
                            // normal that rule 1 settled.
                            Transform xform = Transform.Rotation(Math.PI, alignedPlane.Normal, alignedPlane.Origin);
                            alignedPlane.Transform(xform);
                        }
                }
                return alignedPlane;
            }

            /// <summary>
            /// Spins basePlane about its own normal so its Y axis points along the camera up vector
            /// projected onto the plane. ClosestParameter gives that projection as plane
            /// coordinates (u,v), and the angle from (0,1) to (u,v) measured in XY is the rotation.
            /// Example: (u,v) = (1,0) gives 3π/2, which makes the old X axis the new Y axis.
            /// </summary>
            private bool GenerateViewPlane(RhinoDoc doc, out Plane viewAlignedPlane)
            {
                RhinoView mainView = doc.Views.Find(this.MainViewId);
                if (mainView != null)
                {
                    Plane temp = basePlane;
                    // Fails when the view no longer exists or the projection cannot be computed.
                    if (temp.ClosestParameter(temp.Origin + mainView.ActiveViewport.CameraUp, out double u, out double v))
                    {
                        Vector3d uVector = new Vector3d(u, v, 0.0);
                        double angle = Vector3d.VectorAngle(Vector3d.YAxis, uVector, Plane.WorldXY);
                        temp.Rotate(angle, temp.Normal);
                        viewAlignedPlane = temp;
                        return true;
                    }
                }
                viewAlignedPlane = Plane.Unset;
                return false;
            }

            /// <summary>
            /// Aligns basePlane to the nearest of three world planes. The normal is flipped to
            /// agree with that world plane's normal, then the plane is spun so its Y axis follows
            /// the world plane's Y axis projected onto it, using the same angle method as
            /// GenerateViewPlane. Position and tilt still come from the geometry.
            /// </summary>
            private bool GenerateWorldPlane(out Plane worldAlignedPlane)
            {
                Plane closestPlane = ClosestWorldPlane(basePlane);
                if (closestPlane == Plane.Unset)
                {
                    worldAlignedPlane = Plane.Unset;
                    return false;
                }

                Plane temp = basePlane;
                // A negative dot product means the normals point away from each other. Flip swaps
                // X and Y, which reverses the normal.
                if ((temp.Normal * closestPlane.Normal) < 0.0)
                {
                    temp.Flip();
                }


                if (temp.ClosestParameter(temp.Origin + closestPlane.YAxis, out double u, out double v))
                {
                    Vector3d uVector = new Vector3d(u, v, 0.0);
                    double angle = Vector3d.VectorAngle(Vector3d.YAxis, uVector, Plane.WorldXY);
                    temp.Rotate(angle, temp.Normal);
                    worldAlignedPlane = temp;
                    return true;
                }
                worldAlignedPlane = Plane.Unset;
                return false;
            }

            /// <summary>
            /// Picks the world plane whose normal is most nearly parallel or antiparallel to the
            /// plane's normal, scored as 1 - |n·N|. Example: a normal of (0, 0.28, 0.96) scores
            /// 0.04 against XY, 0.72 against XZ and 1.0 against YZ, so WorldXY wins. A tie keeps
            /// the earlier plane.
            /// </summary>
            private Plane ClosestWorldPlane(Plane plane)
            {
                // The second and third planes have normals -Y and +X, and both use world Z as
                // their Y axis, so World mode keeps vertical faces upright.
                Plane[] worldPlanes = new Plane[]
                {
                     Plane.WorldXY,
                     new Plane(Point3d.Origin,Vector3d.XAxis, Vector3d.ZAxis),
                     new Plane(Point3d.Origin,Vector3d.YAxis, Vector3d.ZAxis)
                };
                int i = -1;
                double minDist = Double.MaxValue;
                for (int j = 0; j < worldPlanes.Length; j++)
                {
                    double cTest = 1.0 - Math.Abs(plane.Normal * worldPlanes[j].Normal);
                    if (cTest < minDist)
                    {
                        i = j;
                        minDist = cTest;
                    }
                }
                if (i >= 0 && i < worldPlanes.Length)
                {
                    return worldPlanes[i];
                }
                return Plane.Unset;
            }

            #region AutoPlane Geometry based plane generation.

            /// <summary>
            /// Finds a plane for a whole-object selection: a single-face brep or extrusion, a
            /// planar curve that is not a line, a clipping plane or a block instance. Anything
            /// else, including a brep with several faces, yields false, and then no AutoCPlane is
            /// made.
            /// </summary>
            private bool GetWholeObjectCPlane(ObjRef objRef, out Plane plane)
            {
                plane = Plane.Unset;
                var geometry = objRef.Geometry();
                var brep = SafeGetBrep(geometry);
                if ((brep != null) && (brep.Faces.Count == 1))
                {
                    return TryGetFacePlane(brep.Faces[0], out plane);
                }
                if (geometry is Curve curve)
                {
                    return TryGetCurvePlane(curve, out plane);
                }

                if (geometry is ClippingPlaneSurface clipPlaneSurface)
                {
                    plane = clipPlaneSurface.Plane;
                    // Negating Z and Y together keeps the frame right-handed with X unchanged. The
                    // origin then moves to the middle of the clipping plane surface's domain.
                    plane.ZAxis = -plane.ZAxis;
                    plane.YAxis = -plane.YAxis;
                    plane.Origin = clipPlaneSurface.PointAt(
                        clipPlaneSurface.Domain(0).Mid,
                        clipPlaneSurface.Domain(1).Mid);
                    plane.UpdateEquation();
                    return true;
                }
                if (geometry is InstanceReferenceGeometry insRef)
                {
                    // A block instance contributes its placement, which is world XY moved by the
                    // instance transform.
                    plane = Plane.WorldXY;
                    plane.Transform(insRef.Xform);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Tries each sub-object kind in turn: brep face, curve or polycurve segment, SubD
            /// face, mesh face and mesh ngon. The first kind that applies decides the result.
            /// </summary>
            private bool GetSubobjectCPlane(ObjRef objRef, out Plane plane)
            {
                plane = Plane.Unset;
                var face = objRef.Face();
                if (face != null)
                {
                    return TryGetFacePlane(face, out plane);
                }
                if (TryGetSubobjectCurve(objRef, out Curve curve))
                {
                    return TryGetCurvePlane(curve, out plane);
                }
                var componentIndex = objRef.GeometryComponentIndex;
                if (componentIndex.ComponentIndexType == ComponentIndexType.SubdFace)
                {
                    return TryGetSubDFacePlane(objRef, out plane);
                }
                if (componentIndex.ComponentIndexType == ComponentIndexType.MeshFace)
                {
                    return TryGetMeshFacePlane(objRef, out plane);
                }
                if(componentIndex.ComponentIndexType == ComponentIndexType.MeshNgon)
                {
                    return TryGetMeshNgonPlane(objRef, out plane);
                }

                return false;
            }

            /// <summary>
            /// Extrusions are converted to a brep so they go through the same single-face test.
            /// Other geometry returns null.
            /// </summary>
            private Brep SafeGetBrep(GeometryBase geometry)
            {
                if (geometry is Brep brep)
                {
                    return brep;
                }
                if (geometry is Extrusion extrusion)
                {
                    return extrusion.ToBrep();
                }
                return null;
            }

            /// <summary>
            /// A face with any seam trim is asked for an exact plane through TryGetPlane, and its
            /// origin is moved to the center of the face's bounding box measured in that plane;
            /// failure gives false. Every other face uses the surface frame at the middle of its
            /// domain and also records the owning brep's topology checksum.
            /// </summary>
            private bool TryGetFacePlane(BrepFace face, out Plane plane)
            {
                bool planeFace = false;
                foreach (var loop in face.Loops)
                {
                    foreach (var trim in loop.Trims)
                    {
                        if (trim.TrimType == BrepTrimType.Seam)
                        {
                            planeFace = true;
                            break;
                        }
                    }
                    if (planeFace)
                    {
                        break;
                    }
                }
                if (planeFace)
                {
                    if (face.TryGetPlane(out Plane facePlane))
                    {
                        // GetBoundingBox(plane) measures the box in plane coordinates, so its
                        // center X and Y serve as plane parameters for PointAt.
                        BoundingBox bbox = face.GetBoundingBox(facePlane);
                        Point3d o = facePlane.PointAt(bbox.Center.X, bbox.Center.Y);
                        facePlane.Origin = o;
                        plane = facePlane;
                        return true;
                    }
                    else
                    {
                        plane = Plane.Unset;
                        return false;
                    }
                }
                else
                {
                    double u = face.Domain(0).Mid;
                    double v = face.Domain(1).Mid;
                    if (face.FrameAt(u, v, out plane))
                    {
                        if (face.Brep != null)
                        {
                            this.SelectionTopologyCrc = GetBrepTopologyCrc(face.Brep);
                        }
                        return true;
                    }
                    plane = Plane.Unset;
                    return false;
                }
            }

            /// <summary>
            /// Linear curves are refused, and any other curve must lie in a plane.
            /// </summary>
            private bool TryGetCurvePlane(Curve curve, out Plane plane)
            {
                if (!curve.IsLinear() && curve.TryGetPlane(out plane))
                    return true;

                plane = Plane.Unset;
                return false;
            }

            /// <summary>
            /// For curve objects, the segment is found by index in a flattened copy made by
            /// UnnestedPolyCurveForm, and only a PolycurveSegment component qualifies. For any
            /// other object type, the curve comes from ObjRef.Curve.
            /// </summary>
            private bool TryGetSubobjectCurve(ObjRef objRef, out Curve subobjectCurveOut)
            {
                subobjectCurveOut = null;
                RhinoObject obj = objRef.Object();
                if (obj is null)
                    return false;

                if (obj.Geometry is not Curve crv)
                {
                    //Deal with nested curves in the ObjRef
                    subobjectCurveOut = objRef.Curve();
                    return subobjectCurveOut is not null;
                }

                var pcrv = UnnestedPolyCurveForm(crv);
                if (pcrv is null)
                    return false;

                var ci = objRef.GeometryComponentIndex;
                if (ci.ComponentIndexType != ComponentIndexType.PolycurveSegment)
                {
                    return false;
                }
                // ci.Index is applied to the flattened copy, not to the object's own nesting.
                subobjectCurveOut = pcrv.SegmentCurve(ci.Index);
                return subobjectCurveOut is not null;

            }

            //
            // Just to be safe make sure we didn't get a PolyCurve that has multiple nestings or 
            // PolyCurves that contain exploding to only PolyCurves
            //
            private PolyCurve UnnestedPolyCurveForm(Curve crv)
            {
                // Builds a new one-level polycurve and returns null when flattening produced no
                // segments.
                PolyCurve pcrv = new PolyCurve();
                UnnestCurve(crv, pcrv);
                if (pcrv.SegmentCount <= 0)
                {
                    return null;
                }
                return pcrv;
            }

            /// <summary>
            /// Appends leaf curves to pc recursively. Nested polycurves are walked segment by
            /// segment, and any piece that converts to a polyline is appended as its individual
            /// line segments. Example: a polycurve of an arc and a polyline becomes the arc
            /// followed by the polyline's line segments.
            /// </summary>
            private void UnnestCurve(Curve crv, PolyCurve pc)
            {
                const bool tryConvertSegmentWithPolylineToPolylineCurve = true;
                if (crv is PolyCurve polyCurve)
                {
                    for (int i = 0; i < polyCurve.SegmentCount; i++)
                    {
                        UnnestCurve(polyCurve.SegmentCurve(i), pc);
                    }
                }
                else if(tryConvertSegmentWithPolylineToPolylineCurve && crv.TryGetPolyline(out Polyline polyline))
                {
                    for (int i = 0; i < polyline.Count; i++)
                    {
                        pc.Append(polyline.SegmentAt(i));
                    }
                }
                else
                {
                    pc.Append(crv);
                }
            }

            /// <summary>
            /// Chooses the frame from the document's SubD appearance setting: the surface center
            /// frame when that setting is Surface, and the control-net center frame otherwise.
            /// </summary>
            private bool TryGetSubDFacePlane(ObjRef objRef, out Plane plane)
            {
                plane = Plane.Unset;
                RhinoObject rhObj = objRef.Object();
                if (rhObj is null)
                {
                    return false;
                }
                if (!(rhObj.Geometry is SubD subD))
                {
                    return false;
                }
                var subdIndex = objRef.GeometryComponentIndex.Index;
                // Find looks up the face by the component's index, and no match returns false.
                var subdFace = subD.Faces.Find(subdIndex);
                if (subdFace is null)
                {
                    return false;
                }
                var doc = rhObj.Document;
                if (doc is null)
                {
                    return false;
                }
                if (doc.SubDAppearance == SubDComponentLocation.Surface)
                {
                    plane = subdFace.SurfaceCenterFrame;
                }
                else
                {
                    plane = subdFace.ControlNetCenterFrame;
                }
                return true;
            }

            /// <summary>
            /// Places the plane at the face center with the stored face normal. Normals are
            /// computed on demand when the mesh has none.
            /// </summary>
            private bool TryGetMeshFacePlane(ObjRef objRef, out Plane plane)
            {
                plane = Plane.Unset;
                RhinoObject rhObj = objRef.Object();
                if (rhObj is null)
                {
                    return false;
                }
                if (!(rhObj.Geometry is Mesh mesh))
                {
                    return false;
                }
                var faceIndex = objRef.GeometryComponentIndex.Index;
                if (mesh.FaceNormals.Count == 0 && !mesh.FaceNormals.ComputeFaceNormals())
                {
                    return false;
                }
                Point3d o = mesh.Faces.GetFaceCenter(faceIndex);
                Vector3d n = mesh.FaceNormals[faceIndex];
                plane = new Plane(o, n);
                return true;
            }

            /// <summary>
            /// True when the source object is a clipping plane. SetPlaneAlignment uses this to skip
            /// orienting toward the view.
            /// </summary>
            private bool IsSetFromClippingPlane(RhinoDoc doc)
            {
                ObjRef objRef = this.GetObjectRef(doc);
                return objRef.ClippingPlaneSurface() != null;
            }

            #endregion

            /// <summary>
            /// Averages the normals and centers of the ngon's faces. Example: two faces with
            /// centers (0,0,0) and (2,0,0) and normal (0,0,1) give a plane at (1,0,0) with normal
            /// (0,0,1). Dividing by the count only rescales the normal, which the Plane constructor
            /// treats as a direction.
            /// </summary>
            private bool TryGetMeshNgonPlane(ObjRef objRef, out Plane plane)
            {
                plane = Plane.Unset;
                RhinoObject rhObj = objRef.Object();
                if (rhObj is null)
                {
                    return false;
                }
                if (!(rhObj.Geometry is Mesh mesh))
                {
                    return false;
                }

                var ngonIndex = objRef.GeometryComponentIndex.Index;
                if (mesh.FaceNormals.Count == 0 && !mesh.FaceNormals.ComputeFaceNormals())
                {
                    return false;
                }
                MeshNgon ngon = mesh.Ngons[ngonIndex];
                Vector3d normal = Vector3d.Zero;
                Point3d center = Point3d.Origin;

                foreach (var faceIndex in ngon.FaceIndexList())
                {
                    normal += mesh.FaceNormals[(int)faceIndex];
                    center += mesh.Faces.GetFaceCenter((int)faceIndex);
                }
                double count = ngon.FaceCount;
                plane = new Plane(center / count, normal / count);
                return true;
            }


            /// <summary>
            /// Chains three CRC32 steps over the face, edge and vertex counts, so an edit that
            /// keeps all three counts gives the same value.
            /// </summary>
            private uint GetBrepTopologyCrc(Brep brep)
            {
                return RhinoMath.CRC32(
                   RhinoMath.CRC32(
                       RhinoMath.CRC32(0, brep.Faces.Count), brep.Edges.Count), brep.Vertices.Count);
            }
        }

        #endregion

        #region Enabling and settings updates.
        /// <summary>
        /// Writes the enabled setting and acts only when the value actually changes.
        /// </summary>
        private void EnableAutoCPlane(bool enable, RhinoDoc doc)
        {
            if (enable != ApplicationSettings.ModelAidSettings.AutoAlignCPlane)
            {
                ApplicationSettings.ModelAidSettings.AutoAlignCPlane = enable;

                if (enable)
                {
                    // Handle the current selection as if it was just made outside of a command.
                    bool inCmdTemp = inCommand;
                    // OnSelect ignores selections while inCommand is set, and this runs from
                    // inside a command, so the flag is cleared for the call and then put back.
                    inCommand = false;
                    OnSelect(doc, GetSelectedObjects(doc));
                    inCommand = inCmdTemp;
                }
                else
                {
                    // First clear everything in the Selection-State manager dictionary
                    docSelections.Clear();
                    // Restore the Auto CPlanes even without selection
                    foreach (var pair in documentAutoCplanes)
                    {
                        var doc_restore = RhinoDoc.FromRuntimeSerialNumber(pair.Key);
                        if (doc_restore != null)
                        {
                            // RestoreOldCplane is called directly here, so locked and sticky
                            // planes are restored too when the feature is switched off.
                            pair.Value.RestoreOldCplane(doc_restore);
                        }
                    }
                    documentAutoCplanes.Clear();
                }
                doc.Views.Redraw();
            }
        }

        /// <summary>
        /// Attaches or detaches every handler as a group. The eventsEnabled guard makes a repeated
        /// call with the same value do nothing.
        /// </summary>
        private void EnableEvents(bool enable)
        {
            if (!eventsEnabled && enable)
            {
                RhinoApp.WriteLine(Localization.LocalizeString("Enabled automatic CPlane alignment", 1755));

                RhinoDoc.SelectObjects += RhinoDoc_SelectObjects;
                RhinoDoc.DeselectObjects += RhinoDoc_DeselectObjects;
                RhinoDoc.DeselectAllObjects += RhinoDoc_DeselectAllObjects;
                RhinoDoc.ReplaceRhinoObject += RhinoDoc_ReplaceRhinoObject;
                RhinoDoc.AddRhinoObject += RhinoDoc_AddRhinoObject;
                Command.BeginCommand += Command_BeginCommand;
                Command.EndCommand += Command_EndCommand;

                this.eventsEnabled = enable;
            }
            else if (eventsEnabled && !enable)
            {
                RhinoApp.WriteLine(Localization.LocalizeString("Disabled automatic CPlane alignment", 1995));

                RhinoDoc.SelectObjects -= RhinoDoc_SelectObjects;
                RhinoDoc.DeselectObjects -= RhinoDoc_DeselectObjects;
                RhinoDoc.DeselectAllObjects -= RhinoDoc_DeselectAllObjects;
                RhinoDoc.ReplaceRhinoObject -= RhinoDoc_ReplaceRhinoObject;
                RhinoDoc.AddRhinoObject -= RhinoDoc_AddRhinoObject;
                Command.BeginCommand -= Command_BeginCommand;
                Command.EndCommand -= Command_EndCommand;

                this.eventsEnabled = enable;
            }
        }

        /// <summary>
        /// Realigns each document's AutoCPlane whose mode differs, reusing its stored basePlane.
        /// The viewport is updated and redrawn only when the alignment succeeds.
        /// </summary>
        private void UpdateAlignment(AutoCPlaneAlignmentMode mode)
        {
            foreach (var pairAuto in documentAutoCplanes)
            {
                if (pairAuto.Value.AlignmentMode != mode)
                {
                    RhinoDoc doc = RhinoDoc.FromRuntimeSerialNumber(pairAuto.Key);
                    if (doc != null)
                    {
                        if (pairAuto.Value.SetPlaneAlignment(mode, doc))
                        {
                            pairAuto.Value.SetNewCplane(doc);
                            doc.Views.Redraw();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only switching sticky off has an effect: each document's restore rules run at once, so
        /// planes held only by stickiness go back. Switching it on changes nothing until the next
        /// selection event.
        /// </summary>
        private void UpdateSticky(bool sticky)
        {
            if (!sticky)
            {
                foreach (var pair in docSelections)
                {
                    var doc = RhinoDoc.FromRuntimeSerialNumber(pair.Key);
                    if (doc != null)
                    {
                        TryResoreOldCplane(doc, pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on any settings change. EnableEvents and UpdateAlignment act only on a difference,
        /// while UpdateSticky re-runs the restore rules every time if sticky is off.
        /// </summary>
        private void RhinoApp_AppSettingsChanged(object sender, EventArgs e)
        {
            EnableEvents(ApplicationSettings.ModelAidSettings.AutoAlignCPlane);
            UpdateAlignment(CurrentAlignment);
            UpdateSticky(ApplicationSettings.ModelAidSettings.StickyAutoCPlane);
        }

        #endregion

        #region Document Manipulation
        /// <summary>
        /// Records newly selected objects and, outside commands, creates an AutoCPlane when the
        /// selection grows from zero to exactly one object.
        /// </summary>
        private void OnSelect(RhinoDoc doc, RhinoObject[] objects)
        {
            //Filter out duplicateds
            Dictionary<uint, RhinoObject> uniqueObjects = new Dictionary<uint, RhinoObject>();
            // RuntimeSerialNumber keys drop any object reported more than once in the same event.
            foreach (var rhobj in objects)
            {
                if (!uniqueObjects.ContainsKey(rhobj.RuntimeSerialNumber))
                {
                    uniqueObjects.Add(rhobj.RuntimeSerialNumber, rhobj);
                }
            }

            SelectionManager selManager = GetManager(doc);
            int countSelectionsBefore = selManager.CountSelections;

            //Update dictionary selections.
            foreach (var pair in uniqueObjects)
            {
                selManager.UpdateObjectSelection(pair.Value);
            }
            if (!inCommand)
            {
                // Only the first selection triggers a new plane. Adding a second object, or
                // selecting while an entry is already recorded, leaves the current plane alone.
                if (countSelectionsBefore == 0 && selManager.CountSelections == 1)
                {
                    // GetRef points at the component when exactly one is selected and at the whole
                    // object otherwise.
                    var autoCPlane = new AutoCPlane(selManager.GetSelection().Single().GetRef(doc), doc.Views.ActiveView, CurrentAlignment);
                    // AutoCPlaneIsUsable rejects a plane that matches the current CPlane or is
                    // seen nearly edge-on in a plan view.
                    bool success = autoCPlane.TryGeneratePlane(doc) && AutoCPlaneIsUsable(doc.Views.ActiveView, autoCPlane.NewCPlane, doc);
                    if (documentAutoCplanes.TryGetValue(doc.RuntimeSerialNumber, out AutoCPlane previousAutoPlane) && success)
                    {
                        // Inheriting the previous OldCPlane means a later restore returns to the
                        // CPlane the user had before the first automatic plane, not to an
                        // automatic one.
                        autoCPlane.OldCPlane = previousAutoPlane.OldCPlane;
                        if (selManager.IsSelected(previousAutoPlane.GetObjectRef(doc)))
                        {
                            success = true;
                        }
                        else
                        {
                            // If the previous source is no longer selected, it must be restored
                            // first. A refusal from the locked or sticky rules keeps the previous
                            // plane and discards the new one.
                            success = TryResoreOldCplane(doc, selManager);
                        }
                    }
                    if (success)
                    {
                        // Removed before Add because Dictionary.Add throws on an existing key.
                        documentAutoCplanes.Remove(doc.RuntimeSerialNumber);
                        autoCPlane.SetNewCplane(doc);
                        documentAutoCplanes.Add(doc.RuntimeSerialNumber, autoCPlane);
                    }
                }
            }
        }

        private void RhinoDoc_SelectObjects(object sender, RhinoObjectSelectionEventArgs e)
        {
            OnSelect(e.Document, e.RhinoObjects);
        }

        /// <summary>
        /// Refreshes each deselected object's entry. Outside commands, it then lets
        /// TryResoreOldCplane decide whether the automatic plane should go.
        /// </summary>
        private void RhinoDoc_DeselectObjects(object sender, RhinoObjectSelectionEventArgs e)
        {
            var selManager = GetManager(e.Document);
            foreach (var rhObj in e.RhinoObjects)
            {
                selManager.UpdateObjectSelection(rhObj);
            }
            if (!inCommand)
            {
                TryResoreOldCplane(e.Document, selManager);
            }
        }

        /// <summary>
        /// Clears the document's whole record without querying the objects, then applies the
        /// restore rules when outside a command.
        /// </summary>
        private void RhinoDoc_DeselectAllObjects(object sender, RhinoDeselectAllObjectsEventArgs e)
        {
            var selManager = GetManager(e.Document);
            selManager.Clear();

            if (!inCommand)
            {
                TryResoreOldCplane(e.Document, selManager);
            }
        }

        /// <summary>
        /// The id is remembered for the AddRhinoObject event that follows. During a command it is
        /// also remembered for TryResoreOldCplane.
        /// </summary>
        private void RhinoDoc_ReplaceRhinoObject(object sender, RhinoReplaceObjectEventArgs e)
        {
            replacedObjects.Add(e.ObjectId);
            if (commandChanges != null)
            {
                commandChanges.AddReplacedObject(e.ObjectId);
            }
        }

        /// <summary>
        /// Handles only adds that complete a replacement. The new object's selection state is
        /// re-read under the same id, and the id is forgotten afterwards whether or not the object
        /// and document were available.
        /// </summary>
        private void RhinoDoc_AddRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            if (replacedObjects.Contains(e.ObjectId))
            {
                var rhObj = e.TheObject;
                var doc = rhObj?.Document;
                if(rhObj != null && doc != null)
                {
                    var selManager = GetManager(doc);
                    selManager.UpdateObjectSelection(rhObj);
                    if (!inCommand)
                    {
                        TryResoreOldCplane(doc, selManager);
                    }
                }
                
                replacedObjects.Remove(e.ObjectId);
            }
        }

        #endregion

        #region Command events and aux logic
        /// <summary>
        /// Fires for every command, this one included, and a fresh CommandChanges starts recording
        /// replacements.
        /// </summary>
        private void Command_BeginCommand(object sender, CommandEventArgs e)
        {
            inCommand = true;
            commandChanges = new CommandChanges();
        }

        /// <summary>
        /// Clears inCommand, then reconciles the automatic plane with what the command left behind.
        /// It restores if the rules allow; otherwise an unlocked plane follows its edited object.
        /// After a restore with exactly one object selected, it makes a plane for that object.
        /// </summary>
        private void Command_EndCommand(object sender, CommandEventArgs e)
        {
            inCommand = false;

            var doc = e.Document;
            if (doc == null)
                return;

            var selManager = GetManager(doc);
            // When no AutoCPlane exists yet, nothing is created here even if one object is
            // selected.
            if (documentAutoCplanes.TryGetValue(doc.RuntimeSerialNumber, out AutoCPlane autoCPlane))
            {
                if (!TryResoreOldCplane(doc, selManager))
                {
                    if (autoCPlane.Locked == false)
                    {
                        // Snapshot of the applied plane and its checksum, taken before
                        // TryGeneratePlane overwrites both.
                        Plane oldCPlane = autoCPlane.NewCPlane;
                        uint selCRC = autoCPlane.SelectionTopologyCrc;
                        // The regenerated plane is applied only if it moved beyond the model
                        // tolerances and the checksum is unchanged. For sources that record no
                        // checksum, both values are 0, so only the movement test matters.
                        if (autoCPlane.TryGeneratePlane(doc) &&
                            !PlanesAreEqual(oldCPlane, autoCPlane.NewCPlane, doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians)
                            && selCRC == autoCPlane.SelectionTopologyCrc)
                        {
                            autoCPlane.SetNewCplane(doc);
                        }
                    }
                }
                else if (selManager.CountSelections == 1)
                {
                    //Make the new one
                    autoCPlane = new AutoCPlane(selManager.GetSelection().Single().GetRef(doc), doc.Views.ActiveView, CurrentAlignment);
                    if (autoCPlane.TryGeneratePlane(doc) && AutoCPlaneIsUsable(doc.Views.ActiveView, autoCPlane.NewCPlane, doc))
                    {
                        documentAutoCplanes.Remove(doc.RuntimeSerialNumber);
                        autoCPlane.SetNewCplane(doc);
                        documentAutoCplanes.Add(doc.RuntimeSerialNumber, autoCPlane);
                    }
                }
            }
            commandChanges = null;
        }

        /// <summary>
        /// Treats the planes as coplanar when the second origin lies within tolerance of the first
        /// plane and the normals point the same way. IsParallelTo returns -1 for opposite normals,
        /// so flipped planes do not count.
        /// </summary>
        private bool Coplanar(Plane planeOne, Plane planeTwo, double tolerance, double angleToleranceRadians)
        {
            if (Math.Abs(planeOne.DistanceTo(planeTwo.Origin)) > tolerance)
            {
                return false;
            }
            return planeOne.Normal.IsParallelTo(planeTwo.Normal, angleToleranceRadians) == 1;
        }

        /// <summary>
        /// Like Coplanar, except that the origins themselves must lie within tolerance. Rotation
        /// about the normal is ignored, so a plane spun 90 degrees in place still counts as equal.
        /// </summary>
        private bool PlanesAreEqual(Plane planeOne, Plane planeTwo, double tolerance, double angleToleranceRadians)
        {
            if (Math.Abs(planeOne.Origin.DistanceTo(planeTwo.Origin)) > tolerance)
            {
                return false;
            }
            return planeOne.Normal.IsParallelTo(planeTwo.Normal, angleToleranceRadians) == 1;
        }

        /// <summary>
        /// Rejects a candidate plane in two cases. The first is a plane coplanar with the active
        /// CPlane, unless the active viewport belongs to a detail. The second, in a plan view, is a
        /// plane whose normal is within 15 degrees of perpendicular to the camera direction.
        /// Example: a face with normal (1,0,0) seen in a view looking along (0,0,-1) is exactly
        /// perpendicular and rejected.
        /// </summary>
        private bool AutoCPlaneIsUsable(RhinoView view, Plane autoCPlane, RhinoDoc doc, bool coplanarCheck = true)
        {
            bool isDetailed = false;
            // Scans every document object to find whether the active viewport is a detail's
            // viewport.
            foreach (var item in doc.Objects)
            {
                if (item is DetailViewObject detailObj)
                {
                    if (detailObj.Viewport.Id == view.ActiveViewport.Id)
                    {
                        isDetailed = true;
                        break;
                    }
                }
            }
            if (coplanarCheck && Coplanar(autoCPlane, view.ActiveViewport.ConstructionPlane(), doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians) && !isDetailed)
                return false;

            if (view.ActiveViewport.IsPlanView) //Avoid generating planes that are perpendicular to the view normal
            {
                if (view.ActiveViewport.CameraDirection.IsPerpendicularTo(autoCPlane.Normal, RhinoMath.ToRadians(15)))
                    return false;
            }

            return true;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Collects every object whose IsSelected(true) is non-zero, whether selected whole or by
        /// sub-object.
        /// </summary>
        private RhinoObject[] GetSelectedObjects(RhinoDoc doc)
        {
            List<RhinoObject> objects = new List<RhinoObject>();
            foreach (var rhObj in doc.Objects)
            {
                if (rhObj.IsSelected(true) != 0)
                {
                    objects.Add(rhObj);
                }
            }
            return objects.ToArray();
        }

        /// <summary>
        /// Try to retore the overwritten CPlane for a given document.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>True if CPlane restored. Otherwise false.</returns>
        private bool TryResoreOldCplane(RhinoDoc doc, SelectionManager manager)
        {
            // Rules, in order: keep the plane while its source is still selected, unless it was
            // replaced in this command and now yields a different plane. With sticky on, also keep
            // it when nothing or several objects are selected, or when the single other selection
            // cannot produce a usable plane. Keep it when locked. Otherwise restore the old CPlane
            // and drop the entry.
            if(!documentAutoCplanes.TryGetValue(doc.RuntimeSerialNumber, out AutoCPlane previousAutoPlane))
            {
                return false;
            }

            var objRef = previousAutoPlane.GetObjectRef(doc);
            bool isSelected = manager.IsSelected(objRef);
            // A fresh AutoCPlane from the same source is built only to compare regenerated results
            // and is never applied.
            var autoCPlane = new AutoCPlane(objRef, doc.Views.ActiveView, previousAutoPlane.AlignmentMode);
            bool success = autoCPlane.TryGeneratePlane(doc);
            if (isSelected)
            {
                // commandChanges is null outside commands, so outside a command a still-selected
                // source always keeps its plane.
                if (commandChanges != null && commandChanges.ObjectWasReplaced(previousAutoPlane.ObjectId))
                {
                    if (success)
                    {
                        //Check last selection state.
                        if (PlanesAreEqual(autoCPlane.NewCPlane, previousAutoPlane.NewCPlane, doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians))
                        {
                            // The edit left the plane where it was, so nothing needs to change.
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            if (ApplicationSettings.ModelAidSettings.StickyAutoCPlane)
            {
                //Check for extra selections.
                if (manager.CountSelections == 0)
                {
                    // Nothing selected - keep the sticky CPlane
                    return false;
                }
                else
                {
                    //Single or extra selection
                    var objs = manager.GetSelection();
                    if (objs.Length > 1)
                    {
                        //Do not retore cplane with more selections
                        return false;
                    }
                    else if (objs.Length == 1 && !isSelected)
                    {
                        //Try to generata another autocplane
                        var otherAutoCPlane = new AutoCPlane(objs[0].GetRef(doc), doc.Views.ActiveView, previousAutoPlane.AlignmentMode);
                        // The coplanar test in AutoCPlaneIsUsable runs only when the source's
                        // topology checksum is unchanged.
                        bool sameSelectionTopologyCRC = previousAutoPlane.SelectionTopologyCrc == autoCPlane.SelectionTopologyCrc;
                        if (!(otherAutoCPlane.TryGeneratePlane(doc) && AutoCPlaneIsUsable(doc.Views.ActiveView, otherAutoCPlane.NewCPlane, doc, sameSelectionTopologyCRC)))
                        {
                            //Do not restore cplane.
                            return false;
                        }
                    }
                }
            }
            if (previousAutoPlane.Locked)
            {
                return false;
            }

            // Reached only when no rule keeps the plane.
            previousAutoPlane.RestoreOldCplane(doc);
            documentAutoCplanes.Remove(doc.RuntimeSerialNumber);
            return true;
        }
        #endregion

        #region Named callbacks
        /// <summary>
        /// Returns hasAutoCPlane and the applied plane for the given docSerial. When the argument
        /// is missing or the document has no automatic plane, the outputs are false and
        /// Plane.Unset.
        /// </summary>
        private static void DocumentHasAutoCPlane(object sender, NamedParametersEventArgs args)
        {
            bool hasAutoCPlane = false;
            Plane autoPlane = Plane.Unset;
            if (args.TryGetUnsignedInt("docSerial", out uint docSerial))
            {
                if (Instance.documentAutoCplanes.TryGetValue(docSerial, out AutoCPlane autoCPlane))
                {
                    if (autoCPlane != null)
                    {
                        hasAutoCPlane = true;
                        autoPlane = autoCPlane.NewCPlane;
                    }
                }
            }
            args.Set("hasAutoCPlane", hasAutoCPlane);
            args.Set("plane", autoPlane);
        }

        /// <summary>
        /// Reports the lock state, which is false when there is no automatic plane.
        /// </summary>
        private static void DocumentAutoCPlaneIsLocked(object sender, NamedParametersEventArgs args)
        {
            bool autoCPlaneLocked = false;
            if (args.TryGetUnsignedInt("docSerial", out uint docSerial))
            {
                if (Instance.documentAutoCplanes.TryGetValue(docSerial, out AutoCPlane autoCPlane))
                {
                    if (autoCPlane != null)
                    {
                        autoCPlaneLocked = autoCPlane.Locked;
                    }
                }
            }
            args.Set("autoCPlaneLocked", autoCPlaneLocked);
        }

        /// <summary>
        /// Requires both enable and docSerial. If either is missing or the document cannot be
        /// found, nothing changes.
        /// </summary>
        private static void EnableAutoAlignCPlane(object sender, NamedParametersEventArgs args)
        {
            if (args.TryGetBool("enable", out bool enable) && args.TryGetUnsignedInt("docSerial", out uint docSerial))
            {
                var doc = RhinoDoc.FromRuntimeSerialNumber(docSerial);
                if (doc != null)
                {
                    Instance.EnableAutoCPlane(enable, doc);
                }
            }
        }

        /// <summary>
        /// Flips the lock. Unlocking re-applies the restore rules at once when the document has a
        /// selection record.
        /// </summary>
        private static void ToggleAutoAlignCPlaneLock(object sender, NamedParametersEventArgs args)
        {
            if (args.TryGetUnsignedInt("docSerial", out uint docSerial))
            {
                var doc = RhinoDoc.FromRuntimeSerialNumber(docSerial);
                if (doc != null && Instance.documentAutoCplanes.TryGetValue(docSerial, out AutoCPlane autoCPlane))
                {
                    bool shouldLock = !autoCPlane.Locked;
                    autoCPlane.Locked = shouldLock;
                    if (!shouldLock)
                    {
                        if (Instance.docSelections.TryGetValue(docSerial, out SelectionManager selMac))
                        {
                            Instance.TryResoreOldCplane(doc, selMac);
                        }
                    }
                }
            }
        }

        #endregion
    }
}

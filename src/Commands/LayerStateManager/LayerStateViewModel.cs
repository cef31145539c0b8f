/*
 * Backs the Layer States panel: it lists the named layer states of one Rhino document, and lets
 * the user save, update, restore, delete, rename and import them. The list is a filtered, sorted
 * collection that is rebuilt from the document's NamedLayerStates table. The panel's checkbox
 * settings are stored in the document through LayerStateHelpers and read back through property
 * getters. Static Rhino event handlers find the view model in the document's RuntimeData and
 * refresh the list or the enablement state. The ActiveLayerStateEvent value marks the operation in
 * progress, so that the handlers and RenameLayerState can ignore changes caused by the view
 * model's own edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;

using Eto.Forms;

using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.UI;
using Rhino.Display;

namespace Commands.Commands.LayerStateManager
{
    /// <summary>
    /// One instance serves one document, identified by its runtime serial number rather than by a
    /// held RhinoDoc reference.
    /// </summary>
    internal class LayerStateViewModel : ViewModel
    {
        /// <summary>
        /// Static, so they are shared by all instances; a non-null field means its handler is
        /// already subscribed, which keeps each handler subscribed at most once per process.
        /// </summary>
        private static EventHandler<DocumentEventArgs> _onCloseDocument;
        private static EventHandler<DocumentEventArgs> _onDocumentPropertiesChanged;
        private static EventHandler<ViewEventArgs> _onSetActiveView;
        private static EventHandler<PageViewSpaceChangeEventArgs> _onPageViewSpaceChange;

        /// <summary>
        /// The collection and the selection must exist before FillCollection runs, because filling
        /// adds to LayerStates and later enablement checks read SelectedItems.
        /// </summary>
        public LayerStateViewModel(uint documentSerialNumber)
        {
            DocumentSerialNumber = documentSerialNumber;
            LayerStates = new FilterCollection<LayerState>
            {
                Sort = SortProc,
            };
            SelectedItems = new ObservableCollection<LayerState>();
            FillCollection();
            HookEvents();
        }

        public string Title => Localization.LocalizeString("Layer States", 1689);

        public uint DocumentSerialNumber { get; }

        /// <summary>
        /// Looked up on every access, so it is null once the document is gone; each caller checks
        /// for null before using it.
        /// </summary>
        public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);

        public FilterCollection<LayerState> LayerStates { get; }

        private bool m_sort_ascending = true;

        /// <summary>
        /// SortProc reads this flag, so a changed value only takes effect after the Refresh that
        /// re-sorts the list.
        /// </summary>
        public bool SortAscending
        {
            get
            {
                return m_sort_ascending;
            }
            set
            {
                if (SetProperty(value, ref m_sort_ascending))
                    LayerStates.Refresh();
            }
        }

        private string m_filter_text = string.Empty;

        /// <summary>
        /// Setting a new value immediately re-applies the filter; setting it to null clears the
        /// filter, which SaveLayerState relies on.
        /// </summary>
        public string FilterText
        {
            get
            {
                return m_filter_text;
            }
            set
            {
                if (SetProperty(value, ref m_filter_text))
                    Filter();
            }
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on the trimmed text. For example, "  plan
        /// " becomes "plan" and matches "Ground Plan". Empty or whitespace-only text removes the
        /// filter.
        /// </summary>
        public void Filter()
        {
            if (null != m_filter_text)
                m_filter_text = m_filter_text.Trim();

            if (string.IsNullOrEmpty(m_filter_text))
                LayerStates.Filter = null;
            else
                LayerStates.Filter = (filter) => filter.Name.ToLower(CultureInfo.InvariantCulture).Contains(m_filter_text.ToLower(CultureInfo.InvariantCulture));

            LayerStates.Refresh();
        }

        private ObservableCollection<LayerState> SelectedItems { get; }

        /// <summary>
        /// The setter keeps only LayerState items from the incoming objects and ignores anything
        /// else. It then re-raises every enablement property, because restore, delete and the
        /// property groups all depend on how many items are selected.
        /// </summary>
        public IEnumerable<object> SelectedObjects
        {
            get
            {
                return SelectedItems;
            }
            set
            {
                SelectedItems.Clear();
                try
                {
                    if (null != value)
                        foreach (var item in value.OfType<LayerState>())
                            SelectedItems.Add(item);
                }
                catch { }

                RaiseControlPropertyChanged();
            }
        }

        /// <summary>
        /// True only when the model group is ticked and at least one model-level restore flag is
        /// set; viewport flags are ignored here.
        /// </summary>
        private bool AreModelPropertiesEnabled
        {
            get
            {
                if (ModelPropertiesChecked)
                {
                    var restore_props = RestoreLayerProperties;
                    if (restore_props.HasFlag(RestoreLayerProperties.CurrentLayer))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.Visibility))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.Locked))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.Color))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.Material))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.LinetypeIndex))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.PlotColor))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.PlotWeight))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.SectionStyle))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.NewDetailVisible))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.Expanded))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same test as AreModelPropertiesEnabled, but it applies to the viewport group and its
        /// four Vp flags.
        /// </summary>
        private bool AreViewportPropertiesEnabled
        {
            get
            {
                if (ViewportPropertiesChecked)
                {
                    var restore_props = RestoreLayerProperties;
                    if (restore_props.HasFlag(RestoreLayerProperties.VpVisibility))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.VpColor))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.VpPlotColor))
                        return true;
                    if (restore_props.HasFlag(RestoreLayerProperties.VpPlotWeight))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Needs exactly one selected state and a nonzero flag set. In model view only model flags
        /// count, so with the flags set to VpColor alone, restoring stays disabled until a layout
        /// or detail is active and the viewport group is ticked.
        /// </summary>
        private bool CanRestore
        {
            get
            {
                var rc = false;

                if (1 == SelectedItems.Count &&
                    RestoreLayerProperties != 0)
                {
                    if (ModelViewActive)
                        rc = AreModelPropertiesEnabled;
                    else
                        rc = AreModelPropertiesEnabled || AreViewportPropertiesEnabled;
                }

                return rc;
            }
        }

        /// <summary>
        /// An empty active viewport id is treated as meaning the model view is active, and
        /// ActiveViewportId below reads the same helper.
        /// </summary>
        private bool ModelViewActive => Guid.Empty == LayerStateHelpers.ActiveViewportId(Document);

        private Guid ActiveViewportId => LayerStateHelpers.ActiveViewportId(Document);

        /// <summary>
        /// Collects the viewport ids of the selected detail objects, skipping locked, hidden and
        /// reference objects. It returns an empty array rather than null when there is no document
        /// or no detail is selected.
        /// </summary>
        private Guid[] SelectedViewportIds
        {
            get
            {
                var doc = Document;
                if (null != doc)
                {
                    var settings = new ObjectEnumeratorSettings
                    {
                        NormalObjects = true,
                        LockedObjects = false,
                        HiddenObjects = false,
                        ActiveObjects = true,
                        ReferenceObjects = false,
                        SelectedObjectsFilter = true,
                        ObjectTypeFilter = ObjectType.DetailView,
                    };

                    var objects = doc.Objects.FindByFilter(settings);
                    if (null != objects && 0 < objects.Length)
                    {
                        var ids = new List<Guid>();

                        foreach (var obj in objects)
                        {
                            if (null != obj)
                            {
                                var detail_view = obj as DetailViewObject;
                                if (null != detail_view)
                                    ids.Add(detail_view.Viewport.Id);
                            }
                        }

                        if (0 < ids.Count)
                            return ids.ToArray();
                    }
                }

                return new Guid[0];
            }
        }

        /// <summary>
        /// Rebuilds the whole list from the document's state names, so earlier LayerState objects
        /// (and any selection holding them) are replaced by new instances.
        /// </summary>
        private void FillCollection()
        {
            LayerStates.Clear();

            var doc = Document;
            if (null != doc && doc.NamedLayerStates.Count != LayerStates.Count)
            {
                foreach (var name in doc.NamedLayerStates.Names)
                {
                    var state = new LayerState(name);
                    LayerStates.Add(state);
                }
            }

            LayerStates.Refresh();
        }

        /// <summary>
        /// Descending order is produced by swapping the arguments to LayerState.Compare, not by
        /// negating its result.
        /// </summary>
        private int SortProc(LayerState a, LayerState b)
        {
            if(!SortAscending) 
                return LayerState.Compare(b, a);

            return LayerState.Compare(a, b);
        }

        /// <summary>
        /// Used when the document closes, so the panel shows no stale states.
        /// </summary>
        private void ClearCollection()
        {
            LayerStates.Clear();
            LayerStates.Refresh();
        }

        /// <summary>
        /// These values derive from the selection, the checkboxes and the active view, so any of
        /// those changes must re-announce all of them together.
        /// </summary>
        private void RaiseControlPropertyChanged()
        {
            RaisePropertyChanged(nameof(RestoreEnabled));
            RaisePropertyChanged(nameof(DeleteEnabled));

            RaisePropertyChanged(nameof(ModelPropertiesEnabled));
            RaisePropertyChanged(nameof(ModelPropertiesLayoutEnabled));

            RaisePropertyChanged(nameof(ViewportPropertiesEnabled));
            RaisePropertyChanged(nameof(ViewportPropertiesLayoutEnabled));
        }

        /// <summary>
        /// Raised after the document's properties change, because the checkbox states are read from
        /// the document and may have been changed outside the panel.
        /// </summary>
        private void RaiseCheckBoxControlPropertyChange()
        {
            RaisePropertyChanged(nameof(CurrentChecked));
            RaisePropertyChanged(nameof(VisibleChecked));
            RaisePropertyChanged(nameof(LockedChecked));
            RaisePropertyChanged(nameof(ColorChecked));
            RaisePropertyChanged(nameof(MaterialChecked));
            RaisePropertyChanged(nameof(LinetypeChecked));
            RaisePropertyChanged(nameof(PrintColorChecked));
            RaisePropertyChanged(nameof(PrintWidthChecked));
            RaisePropertyChanged(nameof(SectionStyleChecked));
            RaisePropertyChanged(nameof(NewDetailOnChecked));
            RaisePropertyChanged(nameof(ExpandedChecked));

            RaisePropertyChanged(nameof(ViewportVisibleChecked));
            RaisePropertyChanged(nameof(ViewportColorChecked));
            RaisePropertyChanged(nameof(ViewportPrintColorChecked));
            RaisePropertyChanged(nameof(ViewportPrintWidthChecked));
        }

        /// <summary>
        /// Only showing the panel does anything. Hooking again is harmless, because HookEvents
        /// checks the static handler fields.
        /// </summary>
        public void OnShowHidePanel(bool show)
        {
            if (show)
            {
                FillCollection();
                HookEvents();
            }
        }

        /// <summary>
        /// None when idle; each operation sets its value for its duration and resets it to None at
        /// the end.
        /// </summary>
        LayerStateEvent ActiveLayerStateEvent { get; set; }

        // Returns index of the saved item in the collection; -1 if saving item fails.
        public int SaveLayerState()
        {
            var rc = -1;
            ActiveLayerStateEvent = LayerStateEvent.Save;
            var doc = Document;
            if (null != doc)
            {
                // The generated name is saved against the active viewport id, which is empty in
                // model view.
                string name = LayerStateHelpers.GetUnusedLayerStateName(doc);
                int index = doc.NamedLayerStates.Save(name, ActiveViewportId);
                if (index >= 0)
                {
                    // Name comparison is case-insensitive here. Save is not among the events
                    // OnDocumentPropertiesChanged ignores, so a refill during saving can put the
                    // new name in the list; if it is absent, rc stays -1.
                    var state = LayerStates.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (null != state)
                    {
                        index = LayerStates.IndexOf(state);
                        if (0 <= index)
                            rc = index;
                    }

                    // After saving we need to clear the filter text
                    FilterText = null;
                }
            }

            ActiveLayerStateEvent = LayerStateEvent.None;

            return rc;
        }

        /// <summary>
        /// Overwrites the first selected state by saving the current layers under its name, so
        /// callers must ensure at least one item is selected.
        /// </summary>
        public void UpdateLayerState()
        {
            // Marked Update so OnDocumentPropertiesChanged does not rebuild the list, which would
            // replace the selected objects while the update runs.
            ActiveLayerStateEvent = LayerStateEvent.Update;
            var doc = Document;
            if(null != doc &&
                doc.NamedLayerStates.Save(SelectedItems[0].Name, ActiveViewportId) >= 0)
            {
                RhinoApp.WriteLine(string.Format(Localization.LocalizeString("Layer state \"{0}\" updated.", 2014), SelectedItems[0].Name));
            }

            ActiveLayerStateEvent = LayerStateEvent.None;
        }

        /// <summary>
        /// Nothing happens unless CanRestore holds, so at most one state (the single selected one)
        /// is restored.
        /// </summary>
        public void RestoreLayerState()
        {
            ActiveLayerStateEvent = LayerStateEvent.Restore;
            var doc = Document;
            if (null != doc && CanRestore)
            {
                // Each enabled group contributes only its own flags. For example, with
                // Color|VpColor set, model ticked and viewport unticked, layer_props becomes Color
                // alone.
                var restore_layer_props = RestoreLayerProperties;
                var layer_props = (RestoreLayerProperties)0;

                if (ModelPropertiesChecked)
                {
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.CurrentLayer))
                        layer_props |= RestoreLayerProperties.CurrentLayer;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.Visibility))
                        layer_props |= RestoreLayerProperties.Visibility;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.Locked))
                        layer_props |= RestoreLayerProperties.Locked;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.Color))
                        layer_props |= RestoreLayerProperties.Color;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.Material))
                        layer_props |= RestoreLayerProperties.Material;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.LinetypeIndex))
                        layer_props |= RestoreLayerProperties.LinetypeIndex;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.PlotColor))
                        layer_props |= RestoreLayerProperties.PlotColor;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.PlotWeight))
                        layer_props |= RestoreLayerProperties.PlotWeight;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.SectionStyle))
                        layer_props |= RestoreLayerProperties.SectionStyle;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.NewDetailVisible))
                        layer_props |= RestoreLayerProperties.NewDetailVisible;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.Expanded))
                        layer_props |= RestoreLayerProperties.Expanded;
                }

                if (ViewportPropertiesChecked)
                {
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.VpVisibility))
                        layer_props |= RestoreLayerProperties.VpVisibility;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.VpColor))
                        layer_props |= RestoreLayerProperties.VpColor;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.VpPlotColor))
                        layer_props |= RestoreLayerProperties.VpPlotColor;
                    if (restore_layer_props.HasFlag(RestoreLayerProperties.VpPlotWeight))
                        layer_props |= RestoreLayerProperties.VpPlotWeight;
                }

                // The command is configured through its shared instance before it runs. Clear
                // comes first because the viewport ids below are appended with AddRange.
                LayerStateManager.RestoreLayerStateCommand.Instance.Clear();
                LayerStateManager.RestoreLayerStateCommand.Instance.Name = SelectedItems[0].Name;
                LayerStateManager.RestoreLayerStateCommand.Instance.Properties = layer_props;
                // Selected details take precedence; only when none are selected does the restore
                // target the active viewport.
                var viewport_ids = SelectedViewportIds;
                if (null != viewport_ids && 0 < viewport_ids.Length)
                    LayerStateManager.RestoreLayerStateCommand.Instance.ViewportIds.AddRange(viewport_ids);
                else
                    LayerStateManager.RestoreLayerStateCommand.Instance.ActiveViewportId = ActiveViewportId;

                // Call the RestoreLayerState command directly, because we need to avoid data
                // being changed by calling back. OnDocumentPropertyChanged also needs to
                // ignore changes while this command is running.
                RhinoApp.RunScript("! _NoEcho _RestoreLayerState", false);
            }

            ActiveLayerStateEvent = LayerStateEvent.None;
        }

        /// <summary>
        /// Deletes every selected state, not just the first, and requires at least one selection.
        /// </summary>
        public void DeleteLayerState()
        {
            ActiveLayerStateEvent = LayerStateEvent.Delete;
            var doc = Document;
            if (null != doc && DeleteEnabled)
            {
                foreach (var state in SelectedItems)
                    doc.NamedLayerStates.Delete(state.Name);

                // The list is rebuilt here explicitly, because OnDocumentPropertiesChanged ignores
                // changes while the Delete event is active.
                FillCollection();
            }

            ActiveLayerStateEvent = LayerStateEvent.None;
        }

        // Returns index of the saved item in the collection; -1 if saving item fails.
        public int RenameLayerState(string oldName, string name, out string message)
        {
            message = null;
            // Refuses without a message while another operation is in progress, so a rename cannot
            // start during a save, restore or delete.
            if (LayerStateEvent.None != ActiveLayerStateEvent)
                return -1;

            ActiveLayerStateEvent = LayerStateEvent.Rename;
            var doc = Document;
            // The checks run in order and stop at the first failure; only the later ones set a
            // message. Renaming "Plan" to "plan" fails the case-insensitive equality test and
            // returns -1 with message still null.
            var result = null != doc;
            if (result)
                result = !string.IsNullOrEmpty(oldName) &&
                         !string.IsNullOrEmpty(name);

            if (result)
                result = !string.Equals(oldName, name, StringComparison.OrdinalIgnoreCase);

            if (result)
            {
                // The old name must already be in the document's table.
                result = 0 <= doc.NamedLayerStates.FindName(oldName);
                if(!result)
                    message = Localization.LocalizeString("The layer state name you specified does not exist.", 1690);
            }

            if (result)
            {
                // The new name must pass the component-name validity check before the table is
                // searched for duplicates.
                result = ModelComponent.IsValidComponentName(name);
                if (!result)
                    message = Localization.LocalizeString("The layer state name you specified is not valid.", 1691); ;
            }

            if (result)
            {
                // FindName returns a negative index when the name is not found, so a nonnegative
                // result means the new name is taken.
                result = 0 > doc.NamedLayerStates.FindName(name);
                if (!result)
                    message = Localization.LocalizeString("The layer state name you specified already exists.", 1692);
            }

            if (result)
                result = doc.NamedLayerStates.Rename(oldName, name);

            // We need the index of the new item in the collection after renaming 
            var rc = -1;
            if (result)
            {
                // Looks the renamed state up by its new name, case-insensitively; rc stays -1 when
                // it is absent from the list.
                var state = LayerStates.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                if (null != state)
                {
                    var index = LayerStates.IndexOf(state);
                    if (0 <= index)
                        rc = index;
                }
            }
            else 
            {
                // We need to reset our text back to the initial values if renaming fails,
                // and we don't empty the Text field until OnLostFocus
                var state = LayerStates.FirstOrDefault(s => string.Equals(s.Name, oldName, StringComparison.OrdinalIgnoreCase));
                // Restores the edited text to the stored name and refreshes, so the failed entry
                // shows its old name again.
                if (null != state)
                {
                    state.Text = state.Name;
                    LayerStates.Refresh();
                }
            }

            ActiveLayerStateEvent = LayerStateEvent.None;

            return rc;
        }

        /// <summary>
        /// Returns Import's result, or -1 with no import when there is no document, the filename is
        /// empty, or the file is missing. A message is set only in the missing-file case.
        /// </summary>
        public int ImportLayerStates(string filename, out string message)
        {
            message = null;
            var doc = Document;
            var result = null != doc;
            if (result)
                result = !string.IsNullOrEmpty(filename);
            if (result)
            {
                result = File.Exists(filename);
                if (!result)
                    message = Localization.LocalizeString("The specified file does not exist.", 1693);
            }
            var rc = -1;
            if (result)
                rc = doc.NamedLayerStates.Import(filename);

            return rc;
        }

        public void ShowRhinoHelpUrl()
        {
            RhinoHelp.Show("Commands/LayerStateManager.htm");
        }

        /// <summary>
        /// Re-announced through RaiseControlPropertyChanged, because it is computed and has no
        /// setter of its own.
        /// </summary>
        public bool RestoreEnabled => CanRestore;

        public bool DeleteEnabled => 0 < SelectedItems.Count;

        public string SaveTooltip => Localization.LocalizeString("Save", 1694);

        public string UpdateTooltip => Localization.LocalizeString("Update", 1695);

        public string RestoreTooltip => Localization.LocalizeString("Restore", 1696);

        public string DeleteTooltip => Localization.LocalizeString("Delete", 1697);

        public string RenameTooltip => Localization.LocalizeString("Rename", 1698);

        public string ImportTooltip => Localization.LocalizeString("Import...", 1699);

        public string HelpTooltip => Localization.LocalizeString("Help", 1700);

        public string SearchPlaceholder => Localization.LocalizeString("Search", 1387);

        /// <summary>
        /// The model group is available whenever exactly one state is selected, regardless of the
        /// active view.
        /// </summary>
        public bool ModelPropertiesEnabled => 1 == SelectedItems.Count;

        public bool ModelPropertiesLayoutEnabled => ModelPropertiesEnabled && ModelPropertiesChecked;

        /// <summary>
        /// The viewport group additionally needs a layout or detail view, that is, a non-empty
        /// active viewport id.
        /// </summary>
        public bool ViewportPropertiesEnabled => 1 == SelectedItems.Count && !ModelViewActive;

        public bool ViewportPropertiesLayoutEnabled => ViewportPropertiesEnabled && ViewportPropertiesChecked;

        /// <summary>
        /// Stored in the document through LayerStateHelpers, not in a field, so its value follows
        /// the document and is re-read on every get.
        /// </summary>
        public bool ModelPropertiesChecked 
        { 
            get=> GetBoolProperty(nameof(ModelPropertiesChecked));
            set => SetBoolProperty(nameof(ModelPropertiesChecked), value);
        }

        public bool ViewportPropertiesChecked
        {
            get => GetBoolProperty(nameof(ViewportPropertiesChecked));
            set => SetBoolProperty(nameof(ViewportPropertiesChecked), value);
        }

        /// <summary>
        /// Each checkbox maps to one bit of RestoreLayerProperties, and setting it rewrites the
        /// whole flag set in the document.
        /// </summary>
        public bool CurrentChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.CurrentLayer);
            set => SetRestoreLayerProperty(RestoreLayerProperties.CurrentLayer, value);
        }

        public bool VisibleChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.Visibility);
            set => SetRestoreLayerProperty(RestoreLayerProperties.Visibility, value);
        }

        public bool LockedChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.Locked);
            set => SetRestoreLayerProperty(RestoreLayerProperties.Locked, value);
        }

        public bool ColorChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.Color);
            set => SetRestoreLayerProperty(RestoreLayerProperties.Color, value);
        }

        public bool LinetypeChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.LinetypeIndex);
            set => SetRestoreLayerProperty(RestoreLayerProperties.LinetypeIndex, value);
        }

        public bool PrintColorChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.PlotColor);
            set => SetRestoreLayerProperty(RestoreLayerProperties.PlotColor, value);
        }

        public bool PrintWidthChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.PlotWeight);
            set => SetRestoreLayerProperty(RestoreLayerProperties.PlotWeight, value);
        }

        public bool MaterialChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.Material);
            set => SetRestoreLayerProperty(RestoreLayerProperties.Material, value);
        }

        public bool SectionStyleChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.SectionStyle);
            set => SetRestoreLayerProperty(RestoreLayerProperties.SectionStyle, value);
        }

        public bool NewDetailOnChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.NewDetailVisible);
            set => SetRestoreLayerProperty(RestoreLayerProperties.NewDetailVisible, value);
        }

        public bool ExpandedChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.Expanded);
            set => SetRestoreLayerProperty(RestoreLayerProperties.Expanded, value);
        }

        public bool ViewportVisibleChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.VpVisibility);
            set => SetRestoreLayerProperty(RestoreLayerProperties.VpVisibility, value);
        }

        public bool ViewportColorChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.VpColor);
            set => SetRestoreLayerProperty(RestoreLayerProperties.VpColor, value);
        }

        public bool ViewportPrintColorChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.VpPlotColor);
            set => SetRestoreLayerProperty(RestoreLayerProperties.VpPlotColor, value);
        }

        public bool ViewportPrintWidthChecked
        {
            get => GetRestoreLayerProperty(RestoreLayerProperties.VpPlotWeight);
            set => SetRestoreLayerProperty(RestoreLayerProperties.VpPlotWeight, value);
        }

        public string ModelSettingsLabel => Localization.LocalizeString("Layer settings to restore", 1701);

        public string CurrentLabel => Localization.LocalizeString("Current", 1702);

        public string VisibleLabel => Localization.LocalizeString("On / Off", 1703);

        public string LockedLabel => Localization.LocalizeString("Locked / Unlocked", 1704);

        public string ColorLabel => Localization.LocalizeString("Color", 1705);

        public string LinetypeLabel => Localization.LocalizeString("Linetype", 1706);

        public string PrintColorLabel => Localization.LocalizeString("Print color", 1707);

        public string PrintWidthLabel => Localization.LocalizeString("Print width", 1708);

        public string MaterialLabel => Localization.LocalizeString("Material", 1712);

        public string SectionStyleLabel => Localization.LocalizeString("Section Style", 2567);

        public string NewDetailOnLabel => Localization.LocalizeString("New Detail On", 2568);

        public string ExpandedLabel => Localization.LocalizeString("Expanded", 1842);

        public string ViewportSettingsLabel => Localization.LocalizeString("Layout or Detail Layer settings to restore", 1713);

        public string VpVisibleLabel => Localization.LocalizeString("On / Off", 1714);

        public string VpColorLabel => Localization.LocalizeString("Color", 1715);

        public string VpPrintColorLabel => Localization.LocalizeString("Print color", 1716);

        public string VpPrintWidthLabel => Localization.LocalizeString("Print width", 1717);

        /// <summary>
        /// True when all bits of property are set in the document's current flags.
        /// </summary>
        private bool GetRestoreLayerProperty(RestoreLayerProperties property)
        {
            return RestoreLayerProperties.HasFlag(property);
        }

        /// <summary>
        /// Sets or clears one bit and leaves the rest. For example, Color|Locked with Color cleared
        /// gives Locked.
        /// </summary>
        private void SetRestoreLayerProperty(RestoreLayerProperties property, bool value)
        {
            if (value)
                RestoreLayerProperties |= property;
            else
                RestoreLayerProperties &= ~property;
        }

        /// <summary>
        /// Each read and write goes through the document, so two reads in one method, as in
        /// RestoreLayerState, may differ if the document changed in between.
        /// </summary>
        public RestoreLayerProperties RestoreLayerProperties
        {
            get => GetLayerProperties(nameof(RestoreLayerProperties));
            set => SetLayerProperties(nameof(RestoreLayerProperties), value);
        }

        #region Rhino event helpers
        // Because this class can't implement IDispose, we'll hook these in ShowPanel
        // and never unhook them.
        private void HookEvents()
        {
            // The assignment inside the subscription stores the delegate, so the next call sees a
            // non-null field and skips subscribing again.
            if (null == _onCloseDocument)
                RhinoDoc.CloseDocument += _onCloseDocument = new EventHandler<DocumentEventArgs>(OnCloseDocument);

            if (null == _onDocumentPropertiesChanged)
                RhinoDoc.DocumentPropertiesChanged += _onDocumentPropertiesChanged = new EventHandler<DocumentEventArgs>(OnDocumentPropertiesChanged);

            if (null == _onSetActiveView)
                RhinoView.SetActive += _onSetActiveView = new EventHandler<ViewEventArgs>(OnSetActiveView);

            if (null == _onPageViewSpaceChange)
                RhinoPageView.PageViewSpaceChange += _onPageViewSpaceChange = new EventHandler<PageViewSpaceChangeEventArgs>(OnPageViewSpaceChange);
        }

        /// <summary>
        /// Finds the view model stored in the document's RuntimeData under this type. It returns
        /// null when there is no document or nothing is stored, which makes every handler a no-op.
        /// </summary>
        private static LayerStateViewModel TryGetFromDocument(RhinoDoc document)
        {
            object obj = null;
            if (null != document)
            {
                document.RuntimeData.TryGetValue(typeof(LayerStateViewModel), out obj);
            }
            return obj as LayerStateViewModel;
        }

        /// <summary>
        /// Only clears the list; the handlers stay subscribed.
        /// </summary>
        private static void OnCloseDocument(object sender, DocumentEventArgs args)
        {
            TryGetFromDocument(args?.Document)?.ClearCollection();
        }

        private static void OnDocumentPropertiesChanged(object sender, DocumentEventArgs args)
        {
            // Ignores notifications raised off the main thread, so collection and UI updates only
            // happen on the main thread.
            if (!RhinoApp.IsOnMainThread)
                return;

            var self = TryGetFromDocument(args?.Document);
            if (null == self)
                return;

            // Don't update data when we raise an event by deleting stuff from the collection directly.
            if (LayerStateEvent.Delete == self.ActiveLayerStateEvent ||
                LayerStateEvent.Properties == self.ActiveLayerStateEvent ||
                LayerStateEvent.Update == self.ActiveLayerStateEvent)
            {
                return;
            }

            // Rebuilding the list and re-raising the checkboxes picks up state names and settings
            // changed outside this panel.
            self.FillCollection();
            self.RaiseCheckBoxControlPropertyChange();
        }

        /// <summary>
        /// Switching views can flip ModelViewActive, which changes whether restore and the viewport
        /// group are enabled.
        /// </summary>
        private static void OnSetActiveView(object sender, ViewEventArgs args)
        {
            TryGetFromDocument(args.View?.Document)?.RaiseControlPropertyChanged();
        }

        /// <summary>
        /// A change between page and detail space also changes the active viewport id, so
        /// enablement is re-announced.
        /// </summary>
        void OnPageViewSpaceChange(object sender, PageViewSpaceChangeEventArgs e)
        {
            TryGetFromDocument(e.PageView?.Document)?.RaiseControlPropertyChanged();
        }
        #endregion

        #region Properties related methods
        /// <summary>
        /// Reads the named setting from the document each time it is called.
        /// </summary>
        public bool GetBoolProperty(string property)
        {
            return LayerStateHelpers.GetBoolProperty(Document, property);
        }

        public RestoreLayerProperties GetLayerProperties(string property)
        {
            return LayerStateHelpers.GetLayerProperties(Document, property);
        }

        /// <summary>
        /// Marked Properties so that, if writing the setting raises DocumentPropertiesChanged, the
        /// handler returns without rebuilding the list. Change notifications are raised only when
        /// the helper reports success.
        /// </summary>
        public void SetBoolProperty(string property, bool value)
        {
            ActiveLayerStateEvent = LayerStateEvent.Properties;

            if(LayerStateHelpers.SetBoolProperty(Document, property, value))
            {
                RaisePropertyChanged(property);
                RaiseControlPropertyChanged();
            }

            ActiveLayerStateEvent = LayerStateEvent.None;
        }

        /// <summary>
        /// Works like SetBoolProperty for the flag set. A successful write also re-announces
        /// enablement, because CanRestore depends on these flags.
        /// </summary>
        public void SetLayerProperties(string property, RestoreLayerProperties value)
        {
            ActiveLayerStateEvent = LayerStateEvent.Properties;

            if(LayerStateHelpers.SetLayerProperties(Document, property, value))
            {
                RaisePropertyChanged(property);
                RaiseControlPropertyChanged();
            }

            ActiveLayerStateEvent = LayerStateEvent.None;
        }
        #endregion

        /// <summary>
        /// The operation currently in progress. OnDocumentPropertiesChanged ignores changes during
        /// Delete, Properties and Update, and RenameLayerState runs only when the value is None.
        /// </summary>
        enum LayerStateEvent
        {
            None,
            Save,
            Update,
            Restore,
            Delete,
            Rename,
            Properties,
        }
    }
}

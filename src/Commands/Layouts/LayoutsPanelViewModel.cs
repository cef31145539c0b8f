/*
 * Maintains the Layouts panel's list of page layouts for one Rhino document. It holds one Layout
 * row per page view, sorts the rows by page number, filters them by name text, and tracks the
 * selection as row indices. Static handlers subscribe to Rhino document, view and page-view
 * events. Each handler finds its view model in the document's RuntimeData, then refills, updates
 * or removes rows, and re-posts itself to the UI thread when EnsureUIThread throws. Sorting and
 * moving save a snapshot of page numbers and register a custom undo event, so Rhino's Undo and
 * Redo can restore the order. Most context-menu actions first make a layout active and then run a
 * Rhino command by script.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Render;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Forms.ViewModels;

#pragma warning disable CA1416

namespace Commands.Commands.Layouts
{
    class LayoutsPanelViewModel : ViewModel
    {
        /// <summary>
        /// The value -1 means no copy is pending. CreatePageLayout and CopyPageLayout set it to the
        /// source page's number. OnCreateView then places the new page right after that page and
        /// resets this to -1.
        /// </summary>
        public int PageNumberBeingCopied { get; set; } = -1;

        public LayoutsPanelViewModel(uint documentSerialNumber)
        {
            DocumentSerialNumber = documentSerialNumber;
            // SortProc compares page numbers, so each Refresh puts the rows in page-number order.
            Layouts = new LayoutCollection { Sort = SortProc };
            m_undo = new Stack<UndoRedoRecord>();
            m_redo = new Stack<UndoRedoRecord>();
            // OnSetActiveView and OnDestroyView act only while this is true. DeletePageViews and
            // RenamePageView lower it while they work so those handlers leave the rows alone.
            ProcessEvents = true;

            // The handlers are kept in static fields, so only the first view model built in the
            // process subscribes. Later instances are reached through the document's RuntimeData
            // lookup in TryGetFromDocument.
            HookRhinoEvents();
            FillCollection();
        }

        public string Title => Localization.LocalizeString("Layouts", 1493/*Layouts*/);

        public uint DocumentSerialNumber { get; private set; }

        /// <summary>
        /// This is null when the serial number no longer maps to an open document, which is why
        /// most users of this property test for null.
        /// </summary>
        public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);

        public bool DocumentIsAvailable
        {
            get
            {
                var doc = Document;
                return (doc != null && doc.IsAvailable);
            }
        }

        public bool ProcessEvents { get; set; }

        /// <summary>
        /// Rhino calls this when a sort or move registered by RecordUndo or RecordRedo is undone or
        /// redone. A redo pops the redo stack and an undo pops the undo stack. The current order is
        /// then recorded onto the opposite stack before the popped page numbers are applied, so the
        /// next undo or redo can reverse this one.
        /// </summary>
        public void OnCustomUndo(object sender, CustomUndoEventArgs e)
        {
            if (e.Document != null)
            {
                var record = e.CreatedByRedo ? m_redo.Pop() : m_undo.Pop();
                if (record != null)
                {
                    // This must run before the loop below, because it snapshots the page numbers
                    // as they are now. It also registers a fresh custom undo event for the reverse
                    // step.
                    if (e.CreatedByRedo)
                        RecordUndo(e.Document);
                    else
                        RecordRedo(e.Document);

                    foreach (var lay in Layouts)
                    {
                        var page_view = lay.PageView;
                        // A row whose serial number is not in the record keeps its present page
                        // number.
                        if (page_view != null && record.TryGetValue(lay.PageViewSerialNumber, out int page_number))
                            page_view.PageNumber = page_number;
                    }
                    Layouts.Refresh();
                }
            }
        }

        /// <summary>
        /// The snapshot maps each page view's runtime serial number to its current page number. It
        /// returns null when there is no document or fewer than two layouts, because one page has
        /// no order to restore. In that case the callers push nothing and register no undo event.
        /// </summary>
        private UndoRedoRecord CreateUndoRedoRecord(RhinoDoc doc)
        {
            UndoRedoRecord rc = null;
            if (doc != null && Layouts.Count > 1)
            {
                rc = new UndoRedoRecord();
                var page_views = Layouts.Select(x => x.PageView).OrderBy(y => y.PageName).ToList();
                foreach (var page in page_views)
                    rc[((RhinoView)page).RuntimeSerialNumber] = page.PageNumber;
            }
            return rc;
        }

        /// <summary>
        /// This pushes the snapshot and registers OnCustomUndo as a custom undo event inside a
        /// RhinoDocUndoRecord, so Rhino's Undo calls back into this view model. Sorts and moves
        /// call it before changing any page numbers.
        /// </summary>
        private void RecordUndo(RhinoDoc doc)
        {
            if (doc != null)
            {
                var undo_record = CreateUndoRedoRecord(doc);
                if (undo_record != null)
                {
                    m_undo.Push(undo_record);

                    string description = Localization.LocalizeString("Layouts - sort", 733/*Layouts - sort*/);
                    // The using declaration keeps the undo record open until the method returns,
                    // which is after the custom event has been added.
                    using var undo = new RhinoDocUndoRecord(doc, description);
                    _ = doc.AddCustomUndoEvent(description, OnCustomUndo);
                }
            }
        }

        /// <summary>
        /// This is the redo-side twin of RecordUndo. OnCustomUndo calls it while undoing, so that
        /// the following Redo finds the order as it stood before the undo.
        /// </summary>
        private void RecordRedo(RhinoDoc doc)
        {
            if (doc != null)
            {
                var redo_record = CreateUndoRedoRecord(doc);
                if (redo_record != null)
                {
                    m_redo.Push(redo_record);

                    string description = Localization.LocalizeString("Layouts - sort", 735/*Layouts - sort*/);
                    using var undo = new RhinoDocUndoRecord(doc, description);
                    _ = doc.AddCustomUndoEvent(description, OnCustomUndo);
                }
            }
        }

        /// <summary>
        /// This renumbers the pages 0, 1, 2 and so on in ascending order of name or PageSize. For
        /// example, names C, A, B get A=0, B=1, C=2. The numbers are written to the page views
        /// themselves, and Refresh then re-sorts the rows through SortProc.
        /// </summary>
        public void SortAscending(bool nameColumn)
        {
            RecordUndo(Document);
            List<RhinoPageView> list;
            if (nameColumn)
                list = Layouts.OrderBy(layout => layout.PageName).Select(layout => layout.PageView).ToList();
            else
                list = Layouts.OrderBy(layout => layout.PageSize).Select(layout => layout.PageView).ToList();
            int i = 0;
            foreach (var page in list)
                page.PageNumber = i++;
            Layouts.Refresh();
        }

        /// <summary>
        /// This mirrors SortAscending in descending order. Names C, A, B get C=0, B=1, A=2.
        /// </summary>
        public void SortDescending(bool nameColumn)
        {
            RecordUndo(Document);
            List<RhinoPageView> list;
            if (nameColumn)
                list = Layouts.OrderByDescending(layout => layout.PageName).Select(layout => layout.PageView).ToList();
            else
                list = Layouts.OrderByDescending(layout => layout.PageSize).Select(layout => layout.PageView).ToList();
            int i = 0;
            foreach (var page in list)
                page.PageNumber = i++;
            Layouts.Refresh();
        }

        public string FilterText
        {
            get => m_filter_text;
            set
            {
                // Filter reruns only when SetProperty reports that the value actually changed.
                if (SetProperty(value, ref m_filter_text))
                    Filter();
            }
        }

        public bool IsFiltering
        {
            // This tests the stored text, which Filter trims. Whitespace-only input therefore
            // counts as not filtering once Filter has run.
            get => !string.IsNullOrEmpty(m_filter_text);
        }

        public LayoutCollection Layouts { get; }

        /// <summary>
        /// Each read rebuilds the list from the current SelectedRows. It always returns the same
        /// shared list instance, so a reference kept across a selection change will see the list
        /// refilled.
        /// </summary>
        List<Layout> SelectedLayouts
        {
            get
            {
                SaveSelectedLayouts();
                return m_selected_layouts;
            }
        }

        /// <summary>
        /// Each selected row index is mapped to its row in Layouts. Any exception is swallowed,
        /// which leaves whatever rows were added before the failure.
        /// </summary>
        void SaveSelectedLayouts()
        {
            try
            {
                m_selected_layouts.Clear();
                foreach (var row in SelectedRows)
                    m_selected_layouts.Add(Layouts[row]);
            }
            catch { }
        }

        /// <summary>
        /// This reads SelectedLayouts, which is rebuilt from the current rows, and assigns their
        /// IndexOf positions back through the SelectedRows setter. That assignment raises the
        /// change notifications.
        /// </summary>
        void RestoreSelectedLayouts()
        {
            try
            {
                var list = new List<int>();
                foreach (var item in SelectedLayouts)
                    list.Add(Layouts.IndexOf(item));
                SelectedRows = list;
            }
            catch { }
        }



        /// <summary>
        /// These stacks hold page-number snapshots for sorts and moves. OnCustomUndo pops from one
        /// stack and pushes onto the other.
        /// </summary>
        readonly Stack<UndoRedoRecord> m_undo;
        readonly Stack<UndoRedoRecord> m_redo;
        /// <summary>
        /// This is a reusable buffer that SaveSelectedLayouts refills on every read of
        /// SelectedLayouts.
        /// </summary>
        List<Layout> m_selected_layouts = new List<Layout>();
        IEnumerable<int> m_selected_rows = Enumerable.Empty<int>();
        IEnumerable<object> m_selected_items = Enumerable.Empty<object>();
        string m_filter_text = string.Empty;

        /// <summary>
        /// Besides SelectedRows itself, the setter raises ItemsSelected and OneItemSelected so that
        /// bound buttons update.
        /// </summary>
        public IEnumerable<int> SelectedRows
        {
            get => m_selected_rows;
            set
            {
                m_selected_rows = value;
                RaisePropertyChanged();
                RaiseControlPropertyChanged();
            }
        }

        public void SetSelectedRows(IEnumerable<int> rows)
        {
            // This is a less intrusive method to set SelectedRows 
            // because this method will not cause events to fire.
            m_selected_rows = rows;
        }

        public IEnumerable<object> SelectedItems
        {
            get => m_selected_items;
            set
            {
                m_selected_items = value;
                RaisePropertyChanged();
                RaiseControlPropertyChanged();
            }
        }

        public void SetSelectedItems(IEnumerable<object> items)
        {
            // This is a less intrusive method to set SelectedItems 
            // because this method will not cause events to fire.
            m_selected_items = items;
        }

        /// <summary>
        /// This is 0 when there is no document or when the active view is not a page view.
        /// </summary>
        public uint ActiveLayoutSerialNumber
        {
            get => Document?.Views.ActiveView is RhinoPageView page ? page.RuntimeSerialNumber : 0;
        }

        /// <summary>
        /// This rebuilds every row from the document's page views, then selects the active layout's
        /// row. Any earlier selection is dropped. With no document the collection stays empty.
        /// </summary>
        public void FillCollection()
        {
            Layouts.Clear();
            var doc = Document;
            if (doc != null)
            {
                foreach (var page_view in doc.Views.GetPageViews())
                {
                    var layout = new Layout(page_view);
                    Layouts.Add(layout);
                }
            }

            Layouts.Refresh();
            SelectActiveLayout();
        }

        /// <summary>
        /// This works like FillCollection but keeps the selection. The selection is stored as
        /// page-view serial numbers, because row indices change when rows are rebuilt. It does not
        /// select the active layout.
        /// </summary>
        public void RefillCollection()
        {
            // The selection must be read before Clear below, because SelectedLayouts resolves row
            // indices against the current rows.
            uint[] selected_uids = SelectedLayouts.Select(x => x.PageViewSerialNumber).ToArray();

            Layouts.Clear();
            var doc = Document;
            if (doc != null)
            {
                foreach (var page_view in doc.Views.GetPageViews())
                {
                    var layout = new Layout(page_view);
                    Layouts.Add(layout);
                }
            }

            Layouts.Refresh();
            // Restore selections
            if (selected_uids.Length > 0)
            {
                var indices = new List<int>();
                foreach (var id in selected_uids)
                {
                    var item = Layouts.Where(x => x.PageViewSerialNumber == id).FirstOrDefault();
                    if (item != null)
                    {
                        var ii = Layouts.IndexOf(item);
                        if (ii >= 0 && ii < Layouts.Count)
                        { 
                            indices.Add(ii);
                        }
                    }
                }
                if (indices.Count > 0)
                {
                    // The indices are sorted so SelectedLayouts lists rows top to bottom.
                    // MovePagesUp and MovePagesDown rely on that order when they check the first
                    // and last selected page numbers.
                    indices.Sort();
                    SelectedRows = indices;
                }
            }
        }    

        int SortProc(Layout a, Layout b)
        {
            return Layout.ComparePageNumbers(a, b);
        }

        /// <summary>
        /// This trims the stored text; null stays null because of the ?. operator. Empty text
        /// removes the filter and shows all rows. Otherwise a row is kept when its PageName
        /// contains the text, ignoring case through invariant lowercasing. For example, "sheet"
        /// matches "Sheet 2".
        /// </summary>
        public void Filter()
        {
            m_filter_text = m_filter_text?.Trim();
            if (string.IsNullOrEmpty(m_filter_text))
            {
                Layouts.Filter = null;
            }
            else
            {
                // The lambda reads m_filter_text each time it runs, so it always uses the field's
                // current value.
                Layouts.Filter = filter => filter.PageName.ToLower(CultureInfo.InvariantCulture).Contains(m_filter_text.ToLower(CultureInfo.InvariantCulture));
            }
            Layouts.Refresh();
        }

        public void SelectLayout(Layout layout)
        {
            if (layout != null)
            {
                // This writes the field directly and raises the same notifications as the
                // SelectedRows setter, naming the property explicitly.
                m_selected_rows = new List<int> { Layouts.IndexOf(layout) };
                RaisePropertyChanged("SelectedRows");
                RaiseControlPropertyChanged();
            }
        }

        public void SelectActiveLayout()
        {
            var item = Layouts.FirstOrDefault(s => s.PageViewSerialNumber == ActiveLayoutSerialNumber);
            if (item != null)
                SelectLayout(item);
        }

        /// <summary>
        /// Each static handler field also serves as a flag, so repeated calls subscribe only once.
        /// </summary>
        void HookRhinoEvents()
        {
            if (g_new_document == null)
                RhinoDoc.NewDocument += g_new_document = OnNewDocument;
            if (g_open_document == null)
                RhinoDoc.EndOpenDocument += g_open_document = OnOpenDocument;

            if (g_create_view == null)
                RhinoView.Create += g_create_view = OnCreateView;
            if (g_rename_view == null)
                RhinoView.Rename += g_rename_view = OnRenameView;
            if (g_setactive_view == null)
                RhinoView.SetActive += g_setactive_view = OnSetActiveView;
            if (g_destroy_view == null)
                RhinoView.Destroy += g_destroy_view = OnDestroyView;

            if (g_pageview_properties == null)
                RhinoPageView.PageViewPropertiesChange += g_pageview_properties = OnPageViewPropertiesChange;
        }

        /// <summary>
        /// The delegate is bound to this instance but stored in a static field. While one view
        /// model waits for idle, a second call from another instance is skipped.
        /// </summary>
        void HookRhinoIdle()
        {
            if (g_rhino_idle == null)
                RhinoApp.Idle += g_rhino_idle = OnRhinoIdle;
        }

        void UnhookRhinoIdle()
        {
            if (g_rhino_idle != null)
            {
                RhinoApp.Idle -= g_rhino_idle;
                g_rhino_idle = null;
            }
        }

        /// <summary>
        /// The lookup is keyed by this type. It returns null for a null document, when nothing is
        /// stored, or when the stored value is not a LayoutsPanelViewModel.
        /// </summary>
        static LayoutsPanelViewModel TryGetFromDocument(RhinoDoc document)
        {
            object val = null;
            if (document != null)
                _ = document.RuntimeData.TryGetValue(typeof(LayoutsPanelViewModel), out val);
            return val as LayoutsPanelViewModel;
        }

        /// <summary>
        /// These static fields hold the subscriptions shared by all instances. A non-null field
        /// means that event is already hooked.
        /// </summary>
        private static EventHandler<DocumentEventArgs> g_new_document;
        private static EventHandler<DocumentOpenEventArgs> g_open_document;
        private static EventHandler<ViewEventArgs> g_create_view;
        private static EventHandler<ViewEventArgs> g_rename_view;
        private static EventHandler<ViewEventArgs> g_setactive_view;
        private static EventHandler<ViewEventArgs> g_destroy_view;
        private static EventHandler<PageViewPropertiesChangeEventArgs> g_pageview_properties;
        private static EventHandler g_rhino_idle;

        /// <summary>
        /// This does not rebuild rows during the event. It hooks idle, and OnRhinoIdle refills the
        /// list once the document reports it is available.
        /// </summary>
        private static void OnNewDocument(object sender, DocumentEventArgs args)
        {
            var vm = TryGetFromDocument(args?.Document);
            vm?.HookRhinoIdle();
        }

        private static void OnOpenDocument(object sender, DocumentOpenEventArgs args)
        {
            var vm = TryGetFromDocument(args?.Document);
            vm?.HookRhinoIdle();
        }

        // <summary>
        // Make sure all methods where all processing happens are called on the UI thread.
        // </summary>
        private static void OnCreateView(object sender, ViewEventArgs args)
        {
            // Off the UI thread EnsureUIThread throws. The catch then re-posts the same call
            // through InvokeOnUiThread and returns. When no Eto application exists, the ?. skips
            // the check and the body runs on the calling thread.
            try
            {
                Eto.Forms.Application.Instance?.EnsureUIThread();
            }
            catch
            {
                RhinoApp.InvokeOnUiThread(new Action(() => { OnCreateView(sender, args); }));
                return;
            }
            try
            {
                if (args?.View != null && args.View is RhinoPageView page_view)
                {
                    var vm = TryGetFromDocument(args.View.Document);
                    if (vm != null && vm.DocumentIsAvailable)
                    {
                        // A new page view means a new row, so the whole list is rebuilt and the
                        // active layout is selected.
                        vm.FillCollection();
                        // When the panel asked for a new layout or a copy, the new page is
                        // numbered one after the source page. For example, copying page 3 gives
                        // the new page number 4. The pending value is reset only once the new
                        // view's row is found.
                        if (vm.PageNumberBeingCopied >= 0)
                        {
                            var item = vm.Layouts.FirstOrDefault(s => s.PageViewSerialNumber == page_view.RuntimeSerialNumber);
                            if (item != null)
                            {
                                page_view.PageNumber = vm.PageNumberBeingCopied + 1;
                                vm.PageNumberBeingCopied = -1;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        // <summary>
        // Make sure all methods where all processing happens are called on the UI thread
        // as described above in <see cref="OnCreateView(object, ViewEventArgs)"/> method.
        // </summary>
        private static void OnRenameView(object sender, ViewEventArgs args)
        {
            try
            {
                Eto.Forms.Application.Instance?.EnsureUIThread();
            }
            catch
            {
                RhinoApp.InvokeOnUiThread(new Action(() => { OnRenameView(sender, args); }));
                return;
            }
            try
            {
                if (args?.View != null && args.View is RhinoPageView page_view)
                {
                    var vm = TryGetFromDocument(args.View.Document);
                    if (vm != null && vm.DocumentIsAvailable)
                    {
                        // A known row is updated in place. An unknown page view means the rows are
                        // stale, so RefillCollection rebuilds them and keeps the selection.
                        var item = vm.Layouts.FirstOrDefault(s => s.PageViewSerialNumber == page_view.RuntimeSerialNumber);
                        if (item != null)
                        {
                            item.Update(page_view);
                            vm.Layouts.Refresh();
                        }
                        else
                            vm.RefillCollection();
                    }
                }
            }
            catch { }
        }

        // <summary>
        // Make sure all methods where all processing happens are called on the UI thread
        // as described above in <see cref="OnCreateView(object, ViewEventArgs)"/> method.
        // </summary>
        private static void OnSetActiveView(object sender, ViewEventArgs args)
        {
            try
            {
                Eto.Forms.Application.Instance?.EnsureUIThread();
            }
            catch
            {
                RhinoApp.InvokeOnUiThread(new Action(() => { OnSetActiveView(sender, args); }));
                return;
            }
            try
            {
                if (args?.View != null && args.View is RhinoPageView page_view)
                {
                    var vm = TryGetFromDocument(args.View.Document);
                    // This checks ProcessEvents rather than DocumentIsAvailable. Activations made
                    // while deleting or renaming, when ProcessEvents is false, do not change the
                    // selection.
                    if (vm != null && vm.ProcessEvents)
                    {
                        var item = vm.Layouts.FirstOrDefault(s => s.PageViewSerialNumber == page_view.RuntimeSerialNumber);
                        if (item != null)
                        {
                            vm.SelectLayout(item);
                            vm.Layouts.SetCollectionChanged();
                        }
                    }
                }
            }
            catch { }
        }

        // <summary>
        // Make sure all methods where all processing happens are called on the UI thread
        // as described above in <see cref="OnCreateView(object, ViewEventArgs)"/> method.
        // </summary>
        private static void OnDestroyView(object sender, ViewEventArgs args)
        {
            try
            {
                Eto.Forms.Application.Instance?.EnsureUIThread();
            }
            catch
            {
                RhinoApp.InvokeOnUiThread(new Action(() => { OnDestroyView(sender, args); }));
                return;
            }
            try
            {
                if (args?.View != null && args.View is RhinoPageView page_view)
                {
                    var vm = TryGetFromDocument(args.View.Document);
                    // While DeletePageViews has ProcessEvents lowered, rows are not removed here.
                    // That method rebuilds the list itself after closing the views.
                    if (vm != null && vm.ProcessEvents)
                    {
                        var item = vm.Layouts.FirstOrDefault(s => s.PageViewSerialNumber == page_view.RuntimeSerialNumber);
                        if (item != null)
                        {
                            vm.Layouts.Remove(item);
                            vm.Layouts.Refresh();
                        }
                        // The destroyed layout may have been the selected one, so the selection
                        // moves to whatever layout is now active.
                        vm.SelectActiveLayout();
                    }
                }
            }
            catch { }
        }

        private static void OnPageViewPropertiesChange(object sender, PageViewPropertiesChangeEventArgs args)
        {
            try
            {
                Eto.Forms.Application.Instance?.EnsureUIThread();
            }
            catch
            {
                RhinoApp.InvokeOnUiThread(new Action(() => { OnPageViewPropertiesChange(sender, args); }));
                return;
            }
            try
            {
                if (args != null)
                {
                    var page_view = args.PageView;
                    if (page_view != null)
                    {
                        // This looks up the view model from the document carried in the event
                        // arguments, not from the view's document as the view handlers do.
                        var vm = TryGetFromDocument(args.Document);
                        if (vm != null && vm.DocumentIsAvailable)
                        {
                            var item = vm.Layouts.FirstOrDefault(s => s.PageViewSerialNumber == page_view.RuntimeSerialNumber);
                            if (item != null)
                            {
                                item.Update(page_view);
                                vm.Layouts.Refresh();
                            }
                            else
                                vm.RefillCollection();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// This runs on every idle until the document is available. It unhooks first so the refill
        /// happens only once.
        /// </summary>
        void OnRhinoIdle(object sender, EventArgs e)
        {
            if (DocumentIsAvailable)
            {
                UnhookRhinoIdle();
                RefillCollection();
            }
        }


        #region Context menu

        public bool SetActivePageView()
        {
            // An action is taken only when exactly one layout is selected.
            if (1 != SelectedLayouts.Count) return false;
            return SetActivePageView(SelectedLayouts[0].PageViewSerialNumber);
        }

        /// <summary>
        /// The serial number is handed to the SetActiveLayout command through its static instance
        /// before the script runs. The result is RunScript's return value.
        /// </summary>
        public bool SetActivePageView(uint serialNumber)
        {
            SetActiveLayoutCommand.Instance.PageViewRuntimeSerialNumber = serialNumber;
            return RhinoApp.RunScript("! _NoEcho _SetActiveLayout", false); 
        }

        /// <summary>
        /// With exactly one layout selected, that layout is made active and its page number stored,
        /// so OnCreateView numbers the new layout right after it. With any other selection, the
        /// Layout command still runs but no copy is pending.
        /// </summary>
        public void CreatePageLayout()
        {
            if (1 == SelectedLayouts.Count)
            {
                var layout = SelectedLayouts[0];
                if (layout != null)
                {
                    SetActivePageView(layout.PageViewSerialNumber);
                    PageNumberBeingCopied = layout.PageNumber;
                }
            }
            RhinoApp.RunScript("! _NoEcho _Layout", false);
            // Setting null clears the filter. Filter keeps null as null, and IsNullOrEmpty then
            // removes the filter so the new layout is visible.
            FilterText = null;
        }

        /// <summary>
        /// Unlike CreatePageLayout, the copy command runs only when exactly one layout is selected.
        /// </summary>
        public void CopyPageLayout()
        {
            if (1 == SelectedLayouts.Count)
            {
                var layout = SelectedLayouts[0];
                if (layout != null)
                {
                    SetActivePageView(layout.PageViewSerialNumber);
                    PageNumberBeingCopied = layout.PageNumber;
                    RhinoApp.RunScript("! _NoEcho _CopyLayout", false);
                }
            }
        }

        /// <summary>
        /// After a Yes/No confirmation, whose wording depends on the count, each selected page view
        /// is closed. The list is rebuilt at the end. With nothing selected it returns before
        /// asking.
        /// </summary>
        public void DeletePageViews()
        {
            int count = SelectedLayouts.Count;
            if (count == 0)
                return;

            string message = (1 == count) ? Localization.LocalizeString("Permanently delete the selected layout?", 1494/*Permanently delete the selected layout?*/) :
                                             Localization.LocalizeString("Permanently delete the selected layouts?", 1495/*Permanently delete the selected layouts?*/);
            string caption = (1 == count) ? Localization.LocalizeString("Delete Layout", 1497/*Delete Layout*/) :
                                            Localization.LocalizeString("Delete Layouts", 1498/*Delete Layouts*/);

            if (ShowMessageResult.No == Dialogs.ShowMessage(message, caption, ShowMessageButton.YesNo, ShowMessageIcon.Warning))
                return;

            // With this lowered, OnSetActiveView and OnDestroyView leave the rows and selection
            // unchanged while the views close one by one.
            ProcessEvents = false;

            // The page views are captured once, so the loop does not re-read the selection as
            // views close.
            var list = SelectedLayouts.Select(x => x.PageView).ToArray();
            foreach (var item in list)
            {
                if (item != null)
                {
                    // On Windows the view is closed directly. Elsewhere the view is made active
                    // and closed with the -CloseViewport script, with RhinoApp.Wait before and
                    // after each step.
                    if (HostUtils.RunningOnWindows)
                    {
                        item.Close();
                    }
                    else
                    {
                        SetActivePageView(item.RuntimeSerialNumber);
                        RhinoApp.Wait();
                        RhinoApp.RunScript("! _NoEcho _-CloseViewport _Yes", false);
                        RhinoApp.Wait();
                    }
                }
            }

            ProcessEvents = true;
            FillCollection();
        }

        /// <summary>
        /// This is true only when exactly one layout is selected and that layout is the active one.
        /// </summary>
        public bool NewDetailEnabled
        {
            get
            {
                if (1 == SelectedLayouts.Count)
                {
                    var layout = SelectedLayouts[0];
                    if (layout != null && layout.IsActiveLayout)
                        return true;
                }
                return false;
            }
        }

        public void CreateNewDetail()
        {
            if (NewDetailEnabled)
                RhinoApp.RunScript("! _NoEcho _Detail _Add", false);
        }

        /// <summary>
        /// Each selected page's number is lowered by one, in selection order. For example, selected
        /// pages 2 and 3 are set to 1 and 2.
        /// </summary>
        public void MovePagesUp()
        {
            int count = SelectedLayouts.Count;
            if (count == 0) return;

            var page_views = SelectedLayouts.Select(x => x.PageView).ToList();
            var page_numbers = SelectedLayouts.Select(x => x.PageNumber).ToList();
            if (page_views.Count != page_numbers.Count) return;
            // If the first selected page is already page 0, nothing moves and no undo is recorded.
            if (page_numbers.First() == 0) return;

            RecordUndo(Document);
            for (int i = 0; i < page_views.Count; i++)
            {
                var page_view = page_views[i];
                if (page_view != null)
                    page_view.PageNumber = page_numbers[i] - 1;
            }
        }

        /// <summary>
        /// Each selected page's number is raised by one, starting from the last selected page. For
        /// example, with five layouts and pages 1 and 2 selected, page 2 is set to 3 first and then
        /// page 1 to 2.
        /// </summary>
        public void MovePagesDown()
        {
            int count = SelectedLayouts.Count;
            if (count == 0)
                return;

            var page_views = SelectedLayouts.Select(x => x.PageView).ToList();
            var page_numbers = SelectedLayouts.Select(x => x.PageNumber).ToList();
            if (page_views.Count != page_numbers.Count) return;
            // If the last selected page is already the final page, number Count - 1, nothing moves
            // and no undo is recorded.
            if (Layouts.Count - 1 == page_numbers.Last()) return;

            RecordUndo(Document);
            for (int i = page_numbers.Count - 1; i >= 0; i--)
            {
                var page_view = page_views[i];
                if (page_view != null)
                    page_view.PageNumber = page_numbers[i] + 1;
            }
        }

        /// <summary>
        /// The selected pages are placed one after another starting at index, and index is advanced
        /// after each placement. For example, moving page 4 to index 1 sets it to 1.
        /// </summary>
        public void MovePagesToIndex(int index)
        {
            int count = SelectedLayouts.Count;
            if (count == 0)
                return;

            var page_views = SelectedLayouts.Select(x => x.PageView).ToList();

            RecordUndo(Document);

            foreach (var page_view in page_views)
            {
                if (page_view != null)
                {
                    // A page currently above the target is being taken out of the range before it,
                    // so the target drops by one. For example, moving page 1 to index 4 sets it to
                    // 3.
                    if (index > page_view.PageNumber)
                        index--;
                    page_view.PageNumber = index;
                    index++;
                }
            }

            Layouts.Refresh();
        }

        #endregion


        // <summary>
        // This method returns a layout index if invoked
        // as a result of the rename in-place action.
        // The method also sets its output paramater to an error message
        // if something went wrong and rename fails.
        // </summary>
        public int RenamePageView(uint serialNumber, string name, out string message)
        {
            message = null;

            if (serialNumber == 0)
                return -1;

            // ProcessEvents also guards against re-entry here: a call made while a rename is in
            // progress returns -1 without doing anything.
            if (!ProcessEvents) return -1;
            ProcessEvents = false;

            bool renamed = false;
            var page_view = Document.Views.GetPageViews().FirstOrDefault(s => s.RuntimeSerialNumber == serialNumber);
            // An empty or unchanged name does nothing. An invalid name sets the message and leaves
            // the page name as it was.
            if (page_view != null && !string.IsNullOrEmpty(name) && !string.Equals(page_view.PageName, name, StringComparison.Ordinal))
            {
                if (!ModelComponent.IsValidComponentName(name))
                    message = Localization.LocalizeString("The layout name you specified is not valid.", 1499/*The layout name you specified is not valid.*/);
                else
                {
                    page_view.PageName = name;
                    renamed = true;
                }
            }

            // In-place rename editing has finished.
            // Set item's index so that it remains selected if
            // the list got sorted under the Rhino's hood.
            int index = -1;
            if (renamed)
            {
                var item = Layouts.FirstOrDefault(s => s.PageViewSerialNumber == serialNumber);
                if (item != null)
                {
                    int temp = Layouts.IndexOf(item);
                    if (temp >= 0) index = temp;
                }
            }
            else
            {
                // When nothing was renamed, the row's text is reset to the page name, which
                // discards the text edited in place.
                var item = Layouts.FirstOrDefault(s => s.PageViewSerialNumber == serialNumber);
                if (item != null)
                {
                    item.Text = item.PageName;
                    Layouts.Refresh();
                }
            }

            ProcessEvents = true;
            return index;
        }

        /// <summary>
        /// A layout that is not active is made active first, and RhinoApp.Wait runs before
        /// LayoutProperties so the properties command opens on the selected layout.
        /// </summary>
        public void PageViewProperties()
        {
            if (1 == SelectedLayouts.Count)
            {
                var layout = SelectedLayouts[0];
                if (layout != null)
                {
                    if (!layout.IsActiveLayout)
                    {
                        SetActivePageView(layout.PageViewSerialNumber);
                        RhinoApp.Wait();
                    }
                    RhinoApp.RunScript("! _NoEcho _LayoutProperties", false);
                }
            }
        }

        /// <summary>
        /// Refresh only re-sorts and re-filters the rows already in the collection.
        /// </summary>
        public void ImportPageViews()
        {
            RhinoApp.RunScript("! _NoEcho _ImportLayout", false);
            Layouts.Refresh();
        }

        /// <summary>
        /// The selected serial numbers are passed to PrintOptionsViewModel through its static
        /// property before Print runs. When nothing is selected an empty list is passed.
        /// </summary>
        public void Print()
        {
            if (SelectedLayouts != null && SelectedLayouts.Any())
                PrintOptionsViewModel.LayoutsPanelSelectedPages = SelectedLayouts.Select(s => s.PageViewSerialNumber).ToList();
            else
                PrintOptionsViewModel.LayoutsPanelSelectedPages = new List<uint>();
            RhinoApp.RunScript("! _Print", false);
        }

        public void Help()
        {
            RhinoHelp.Show("Commands/Layouts.htm");
        }

        #region Properties

        /// <summary>
        /// These two properties are derived from the selection, so they are raised whenever
        /// SelectedRows or SelectedItems changes.
        /// </summary>
        void RaiseControlPropertyChanged()
        {
            RaisePropertyChanged(nameof(ItemsSelected));
            RaisePropertyChanged(nameof(OneItemSelected));
        }

        /// <summary>
        /// Each read goes through SelectedLayouts, which rebuilds the selected list from the
        /// current rows.
        /// </summary>
        public bool ItemsSelected => SelectedLayouts.Count > 0;

        public bool OneItemSelected => SelectedLayouts.Count == 1;

        #endregion

        #region Tooltips

        /// <summary>
        /// Each getter returns the localized text for its English string. The getters are
        /// re-evaluated on every read.
        /// </summary>
        public string NewTooltip => Localization.LocalizeString("New Layout...", 1500/*New Layout...*/);

        public string CopyTooltip => Localization.LocalizeString("Duplicate Layout", 1543/*Duplicate Layout*/);

        public string DeleteTooltip => Localization.LocalizeString("Delete", 1544/*Delete*/);

        public string MoveUpTooltip => Localization.LocalizeString("Move Up", 1585/*Move Up*/);

        public string MoveDownTooltip => Localization.LocalizeString("Move Down", 1749/*Move Down*/);

        public string PropertiesTooltip => Localization.LocalizeString("Properties...", 1750/*Properties...*/);

        public string ImportTooltip => Localization.LocalizeString("Import...", 1751/*Import...*/);

        public string HelpTooltip => Localization.LocalizeString("Help", 1752/*Help*/);

        public string PrintTooltip => Localization.LocalizeString("Print", 725/*"Print"*/);

        #endregion

        #region Placeholders

        public string SearchPlaceholder => Localization.LocalizeString("Search", 1753/*Search*/);

        #endregion

        #region Menus

        public string SetCurrentMenu => Localization.LocalizeString("Set Current", 1754/*Set Current*/);

        public string CopyMenu => Localization.LocalizeString("Duplicate Layout", 1996/*Duplicate Layout*/);

        public string DeleteMenu => Localization.LocalizeString("Delete", 1756/*Delete*/);

        public string RenameMenu => Localization.LocalizeString("Rename", 1757/*Rename*/);

        public string NewDetailMenu => Localization.LocalizeString("New Detail", 2347/*New Detail*/);

        public string PrintMenu => Localization.LocalizeString("Print...", 2348/*Print...*/);

        public string PropertiesMenu => Localization.LocalizeString("Properties...", 1758/*Properties...*/);

        public string CreateMenu => Localization.LocalizeString("New Layout...", 1759/*New Layout...*/);

        public string SortMenu => Localization.LocalizeString("Sort", 1855/*Sort*/);

        public string SortAscendingMenu => Localization.LocalizeString("Sort Ascending", 1857/*Sort Ascending*/);

        public string SortDecendingMenu => Localization.LocalizeString("Sort Descending", 1896/*Sort Descending*/);

        public string ListViewMenu => Localization.LocalizeString("List", 1898/*List*/);

        public string ThumbViewMenu => Localization.LocalizeString("Thumbnail", 1899/*Thumbnail*/);

        public string NameColumnHeaderText => Localization.LocalizeString("Layout", 1900/*Layout*/);

        public string SizeColumnHeaderText => Localization.LocalizeString("Size", 1901/*Size*/);

        #endregion

        #region Settings

        static string Key => "Layouts";

        /// <summary>
        /// This reads a bool from the child section named by Key. A null property name is read as
        /// the empty string.
        /// </summary>
        static bool GetSetting(string property, bool defaultValue)
        {
            var plugin = CommandsPlugIn.Instance;
            var child = plugin.Settings.AddChild(Key);
            return child.GetBool(property ?? "", defaultValue);
        }

        /// <summary>
        /// The value is written only when it differs from the stored one, with true as the default
        /// when nothing is stored. It returns whether a write happened. For example, with nothing
        /// stored, setting true writes nothing and returns false.
        /// </summary>
        public static bool SetSetting(string property, bool value)
        {
            bool changed = false;
            if (GetSetting(property, true) != value)
            {
                var plugin = CommandsPlugIn.Instance;
                var child = plugin.Settings.AddChild(Key);
                child.SetBool(property ?? "", value);
                changed = true;
            }
            return changed;
        }

        #endregion
    }
}

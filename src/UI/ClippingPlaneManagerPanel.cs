/*
 * Implements a Rhino dockable panel that lists clipping planes and views in a tree and lets the
 * user jump to views, select planes and highlight details. The panel gets its view model from the
 * document's runtime data and binds the Eto controls to it. Rhino selection and document events
 * update the view model: selection handlers record which clipping planes are selected, then queue
 * a one-shot Idle callback that lets the view model process the change. Watchers are attached when
 * the panel is shown and detached when it closes.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.UI;

using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;

namespace Commands.UI
{
    [Guid("3D1DFAE0-8786-46A3-94DC-130C6A6E78BF")]
    public class ClippingPlaneManagerPanel : Panel, Rhino.UI.IPanel, IHelp
    {
        /// <summary>
        /// If the document is null, the view model stays null and no content is built; the panel is
        /// then empty.
        /// </summary>
        public ClippingPlaneManagerPanel(RhinoDoc doc)
        {
            var rtdictionary = doc?.RuntimeData;
            // RuntimeData.GetValue returns the view model already stored for this document, or
            // creates one with the factory. Panels opened for the same document therefore share
            // one view model.
            ViewModel = rtdictionary?.GetValue(typeof(ClippingPlaneManagerViewModel), (v) => new ClippingPlaneManagerViewModel(v.RuntimeSerialNumber));

            if (ViewModel == null)
                return; //bail out if it's not there

            DataContext = ViewModel;
            Content = CreateUi();
        }

        private ClippingPlaneManagerViewModel ViewModel { get; set; }

        public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
        {
            // The serial number is unsigned, so this only rejects zero, which refers to no
            // document.
            if (documentSerialNumber <= 0)
                return;
            ViewModel.DocumentSerialNumber = documentSerialNumber;
            ViewModel.Document = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber);
            // Watchers stay attached while the panel is hidden; only PanelClosing detaches them.
            StartEventWatchers();
        }
        public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
        {
        }
        public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
        {
            StopEventWatchers();
        }
        #region form and event handling
        private TableLayout CreateUi()
        {
            TableLayout ui = new TableLayout()
            {
                Padding = new Padding(2),
                Spacing = new Size(8, 8),
            };

            DropDown viewFilterDropddown = new DropDown();
            viewFilterDropddown.Items.Add(Localization.LocalizeString("By Clipping Plane", 2376));
            viewFilterDropddown.Items.Add(Localization.LocalizeString("By View", 2377));

            // The sort choice is a two-way binding to the view model's index: 0 is "By Clipping
            // Plane" and 1 is "By View", in the order the items are added.
            viewFilterDropddown.BindDataContext(
                c => c.SelectedIndex,
                (ClippingPlaneManagerViewModel m) => m.ViewFilterSelectedIndex);

            TableLayout viewAndFilterOptionsTable = new TableLayout()
            {
                Spacing = new Size(8, 8)
            };
            viewAndFilterOptionsTable.Rows.Add(new TableRow(new Label() { Text = Localization.LocalizeString("Sort Order:", 2378) }, viewFilterDropddown));

            SearchBox filterTextbox = new SearchBox()
            {
                PlaceholderText = Localization.LocalizeString("Search", 2389)
            };
            filterTextbox.BindDataContext(
                c => c.Text,
                (ClippingPlaneManagerViewModel m) => m.SearchFilter
                );

            TableLayout filterBoxTextTable = new TableLayout()
            {
                Spacing = new Size(8, 8)
            };
            filterBoxTextTable.Rows.Add(new TableRow(new TableCell(filterTextbox, true)));

            var tree_grid = new TreeGridView();
            tree_grid.ShowHeader = false;
            tree_grid.AllowMultipleSelection = false;
            // The tree's data store is bound to the ViewModel instance directly, not through
            // DataContext. It still follows the view model when the collection property is
            // replaced.
            tree_grid.Bind<TreeGridView, ClippingPlaneManagerViewModel, ITreeGridStore<ITreeGridItem>>(
                c => c.DataStore,
                ViewModel,
                m => m.TreeGridItemCollection);

            // A single editable column with a custom cell draws each row. Editable is needed so
            // the row's checkbox can be toggled.
            tree_grid.Columns.Add(new GridColumn
            {
                DataCell = CustomCell.Create<ClippingPlaneGridTable>(),
                Editable = true,
                Expand = true,
                AutoSize = true
            });


            ui.Rows.Add(new TableRow(new TableCell(viewAndFilterOptionsTable)));
            ui.Rows.Add(new TableRow(new TableCell(filterBoxTextTable)));
            // Only the tree row has ScaleHeight set, so it takes all extra vertical space and the
            // filter rows keep their natural height.
            ui.Rows.Add(new TableRow(new TableCell(tree_grid)) { ScaleHeight = true }); ;


            tree_grid.CellDoubleClick += (sender, args) =>
            {
                var treeItem = tree_grid.GetCellAt(args.Location)?.Item as ClippingPlaneManagerItem;
                if (treeItem is null)
                    return;

                // A layout view returns early. The checks below are not exclusive, so one item
                // that matches several flags runs each matching action in order.
                if (treeItem.IsLayoutView)
                {
                    ViewModel.SetActivePageView(treeItem.LayoutPageSerialNumber);
                    return;
                }

                if (treeItem.IsModelSpaceView)
                    ViewModel.SetActiveModelView(treeItem.ParentViewId);

                // The guard tests ClippingPlaneId, but it is the item's Id that is passed to the
                // selection call.
                if (treeItem.IsClippingPlane && treeItem.ClippingPlaneId != Guid.Empty)
                    ViewModel.SelectClippingPlaneObject(treeItem.Id);

                // After the view model handles the header's state, the item is forced open, so a
                // double-click never leaves a header collapsed.
                if (treeItem.IsLayoutStateHeader)
                {
                    ViewModel.HandleLayoutDoubleClickExpanderState(treeItem);
                    treeItem.Expanded = true;
                }
            };
            // Runs on every mouse move over a detail row. Its parent page view is looked up, only
            // the hovered detail is highlighted, every other detail on that page is unhighlighted,
            // and all views are then redrawn.
            tree_grid.MouseMove += (sender, args) =>
            {
                var treeItem = tree_grid.GetCellAt(args.Location)?.Item as ClippingPlaneManagerItem;
                if (treeItem is null)
                    return;

                if (treeItem.IsDetail == false)
                    return;
                if (!(ViewModel.Document.Views.Find(treeItem.ParentViewId) is RhinoPageView detailsPage))
                    return;
                var detailviews = detailsPage.GetDetailViews();
                foreach (var detailview in detailviews)
                {
                    var isSelected = detailview.Id == treeItem.Id;
                    detailview.Highlight(isSelected);
                }
                ViewModel.Document.Views.Redraw();
            };

            return ui;
        }

        /// <summary>
        /// Cell content for one tree row, bound to a ClippingPlaneManagerItem: a checkbox, an icon
        /// and a non-wrapping name label that takes the remaining width.
        /// </summary>
        private class ClippingPlaneGridTable : TableLayout
        {
            public ClippingPlaneGridTable()
            {
                this.Spacing = new Size(4, 8);
                #region Detail Views Controls
                CheckBox tree_grid_checkbox = new CheckBox();
                tree_grid_checkbox.BindDataContext(
                    c => c.Checked,
                    (ClippingPlaneManagerItem m) => m.IsSelected
                    );
                // Parent rows hide the checkbox, so only leaf items can be checked.
                tree_grid_checkbox.BindDataContext(
                    c => c.Visible,
                    (ClippingPlaneManagerItem m) => !m.IsParent
                    );

                ImageView tree_grid_image = new ImageView();
                tree_grid_image.BindDataContext(
                    c => c.Image,
                    (ClippingPlaneManagerItem m) => m.Image
                    );

                Label tree_grid_text_label = new Label() { Wrap = WrapMode.None };
                tree_grid_text_label.BindDataContext(
                    c => c.Text,
                    (ClippingPlaneManagerItem m) => m.ViewName);

                ImageView tree_grid_image_detail_is_active = new ImageView();
                tree_grid_image_detail_is_active.BindDataContext(
                    c => c.Image,
                    (ClippingPlaneManagerItem m) => m.ActiveImage
                    );
                tree_grid_image_detail_is_active.BindDataContext(
                    c => c.Visible,
                    (ClippingPlaneManagerItem m) => m.DetailIsActive
                    );
                #endregion
                Rows.Add(new TableRow(new TableCell(tree_grid_checkbox), new TableCell(tree_grid_image), new TableCell(tree_grid_text_label, true)));
            }

        }
        #endregion

        #region event watchers

        public void StartEventWatchers()
        {
            // Detaching first stops repeated PanelShown calls from adding duplicate handlers.
            // Removing a handler that is not attached has no effect.
            StopEventWatchers();
            RhinoDoc.SelectObjects += RhinoDoc_SelectObjects;
            RhinoDoc.DeselectObjects += RhinoDoc_DeselectObjects;
            RhinoDoc.DeselectAllObjects += RhinoDoc_DeselectAllObjects;
            RhinoDoc.ActiveDocumentChanged += RhinoDoc_ActiveDocumentChanged;
            RhinoDoc.NewDocument += RhinoDoc_NewDocument; ;
            RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
            // This subscription makes the view model run one idle pass as soon as the panel is
            // shown.
            RhinoApp.Idle += RhinoApp_Idle;
        }

        private void RhinoDoc_EndOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            // Opening, creating or switching documents each clears the view model's clipping data
            // for that document's serial number.
            ViewModel.ResetClippingData(e.DocumentSerialNumber);
        }
        private void RhinoDoc_NewDocument(object sender, DocumentEventArgs e)
        {
            ViewModel.ResetClippingData(e.DocumentSerialNumber);
        }
        private void RhinoDoc_ActiveDocumentChanged(object sender, DocumentEventArgs e)
        {
            ViewModel.ResetClippingData(e.DocumentSerialNumber);
        }

        public void StopEventWatchers()
        {
            RhinoDoc.SelectObjects -= RhinoDoc_SelectObjects;
            RhinoDoc.DeselectObjects -= RhinoDoc_DeselectObjects;
            RhinoDoc.DeselectAllObjects -= RhinoDoc_DeselectAllObjects;
            RhinoDoc.ActiveDocumentChanged -= RhinoDoc_ActiveDocumentChanged;
            RhinoDoc.NewDocument -= RhinoDoc_NewDocument;
            RhinoDoc.EndOpenDocument -= RhinoDoc_EndOpenDocument;
            RhinoApp.Idle -= RhinoApp_Idle;
        }

        /// <summary>
        /// The handler removes one subscription of itself, so processing follows a queued selection
        /// change instead of running on every idle cycle.
        /// </summary>
        private void RhinoApp_Idle(object sender, EventArgs e)
        {
            ViewModel.IdleEventProcessor();
            RhinoApp.Idle -= RhinoApp_Idle;
        }

        private void RhinoDoc_SelectObjects(object sender, RhinoObjectSelectionEventArgs e)
        {
            // All document objects are scanned and the ids of selected clipping planes are stored.
            // IsSelected(false) returns 0 when the object is not selected, so any value above 0
            // counts. The processing itself is put off to Idle.
            ViewModel.SelectedClippingPlanes = e.Document.Objects.Where(c => c.ObjectType is ObjectType.ClippingPlane && c.IsSelected(false) > 0).Select(c => c.Id).ToList();
            RhinoApp.Idle += RhinoApp_Idle;
        }
        private void RhinoDoc_DeselectAllObjects(object sender, RhinoDeselectAllObjectsEventArgs e)
        {
            // Recomputes the selected clipping planes from the document before queuing the
            // refresh, so the idle processor sees the current selection.
            ViewModel.SelectedClippingPlanes = e.Document.Objects.Where(c => c.ObjectType is ObjectType.ClippingPlane && c.IsSelected(false) > 0).Select(c => c.Id).ToList();
            RhinoApp.Idle += RhinoApp_Idle;
        }
        private void RhinoDoc_DeselectObjects(object sender, RhinoObjectSelectionEventArgs e)
        {
            // Uses the same recomputation as the select handler, so after a deselection the list
            // holds only the planes that are still selected.
            ViewModel.SelectedClippingPlanes = e.Document.Objects.Where(c => c.ObjectType is ObjectType.ClippingPlane && c.IsSelected(false) > 0).Select(c => c.Id).ToList();
            RhinoApp.Idle += RhinoApp_Idle;
        }
        #endregion

        public string HelpUrl { get; }

        /// <summary>
        /// Returns the Guid declared in the class attribute, which is the identifier of this panel
        /// type.
        /// </summary>
        public static Guid PanelId => typeof(ClippingPlaneManagerPanel).GUID;
    }

    /// <summary>
    /// Pairs a display name with a clipping plane object.
    /// </summary>
    class ClippingPlaneObjectInfo
    {
        public string Name { get; set; }
        public ClippingPlaneObject ClippingPlaneObject { get; set; }
    }
}

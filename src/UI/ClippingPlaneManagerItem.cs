/*
 * Represents one row in a clipping-plane manager tree and links that row's selection to a clipping
 * plane in a Rhino document. When IsSelected changes, the row looks up its document and clipping
 * plane by serial number and id. It then adds or removes ViewId in the plane's list of clipped
 * viewports, as one undo step, and redraws the views. Setup turns this off so the tree can be
 * filled without editing the document.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.UI.ObjectProperties;
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

namespace Commands.UI
{
    class ClippingPlaneManagerItem : TreeGridItem
    {
        public bool FilterMatch { get; set; }
        public Guid Id { get; set; } = Guid.Empty;
        public bool IsLayoutStateHeader { get; set; }
        public bool IsDetail { get; set; }
        public bool IsModelSpaceView { get; set; }
        public string Text { get; set; }
        public Guid ClippingPlaneId { get; set; }
        public bool DetailIsActive { get; set; }
        public Guid ParentViewId { get; set; }
        public uint LayoutPageSerialNumber { get; set; }
        public Image Image { get; set; }
        public Image ActiveImage { get; set; }
        public ObjectPropertiesPageHost Host { get; set; }
        public bool IsParent { get; set; }
        public uint DocumentSerialNumber { get; set; }
        public string ViewName { get; set; }
        public Guid ViewId { get; set; }
        public bool IsLayoutView { get; set; }
        public bool IsClippingPlane { get; set; }
        public List<Guid> ClippingPlaneObjectIds { get; set; } = new List<Guid>();
        public bool DetailsInUseExpandedState { get; set; } = true;

        /// <summary>
        /// Backing field for IsSelected, kept separate so the document is only touched when the
        /// value actually changes.
        /// </summary>
        bool m_is_selected;
        public bool IsSelected
        {
            get => m_is_selected;
            set
            {
                // Assigning the same value again returns here, so it creates no undo record and no
                // redraw.
                if (m_is_selected == value) return;
                m_is_selected = value;
                UpdateClippingPlaneView(m_is_selected);
            }
        }
        
        /// <summary>
        /// While true, selection changes only update the field and leave the document alone.
        /// </summary>
        public bool Setup { get; set; }

        void UpdateClippingPlaneView(bool selected)
        {
            if (Setup) return;
            // Rows with an empty Id, such as header rows left at the default, never edit a
            // clipping plane.
            if (Id == Guid.Empty) return;
            var doc = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);
            if (doc == null) return;

            // Groups the show, the viewport change and the re-hide into a single undo step named
            // "Apply Clipping Plane".
            using (new RhinoDocUndoRecord(doc, Rhino.UI.Localization.LocalizeString("Apply Clipping Plane", 2617)))
            {
                var cp = doc.Objects.Find(ClippingPlaneId) as ClippingPlaneObject;
                if (cp == null) return;
                
                bool changed = true;
                // A hidden plane is shown before it is edited; changed becomes false to record
                // that it must be hidden again at the end.
                if (!cp.Attributes.Visible)
                {
                    changed = false;

                    doc.Objects.Show(cp.Id, true);
                }

                if (selected)
                {
                    // The Contains check keeps the same viewport id from being added twice.
                    if (!cp.ClippingPlaneGeometry.ViewportIds().Contains(ViewId))
                    {
                        cp.ClippingPlaneGeometry.AddClipViewportId(ViewId);
                        cp.CommitChanges();
                    }
                }
                else
                {
                    if(cp.ClippingPlaneGeometry.ViewportIds().Contains(ViewId))
                    {
                        // Remove this viewport.
                        cp.ClippingPlaneGeometry.RemoveClipViewportId(ViewId);
                        cp.CommitChanges();
                    }
                }

                // Hides the plane again if it had to be shown above, so its visibility ends as it
                // started.
                if (!changed)
                {
                    doc.Objects.Hide(cp, true);
                }
            }

            // Runs after the undo record closes; the early return when the plane isn't found skips
            // this redraw.
            doc.Views.Redraw();
        }
    }
}

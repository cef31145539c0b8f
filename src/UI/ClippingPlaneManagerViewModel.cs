/*
 * Builds the tree of clipping planes and views that a clipping plane manager grid shows for one
 * Rhino document, in one of two shapes chosen by ViewFilterSelectedIndex. Index 0 gives one row
 * per plane, holding Model Views and Layout Views headers with view, page and detail rows; any
 * other index gives the two headers at the top, with views, pages and details beneath and a row
 * for every plane under each view or detail. ResetClippingData resolves the document and calls
 * GetClippingPlanes, which fills ClippingPlanes, then builds FilteredTreeGridCollection and calls
 * ApplyFilter, which copies or filters rows into the bound TreeGridItemCollection. Changing
 * SearchFilter or ViewFilterSelectedIndex repeats the filter or the whole rebuild, and the idle
 * handler swaps plane icons to match the current selection.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Commands.UI
{
  class ClippingPlaneManagerViewModel : ViewModel
  {
    // View filter combobox selected index
    int m_view_filter_selected_index;

    // Clipping plane objects found in document
    List<ClippingPlaneObjectInfo> ClippingPlanes { get; set; } = new List<ClippingPlaneObjectInfo>();

    // Information for the tree view
    public RhinoDoc Document { get; set; }
    // Document serial number, used to identify selected clipping planes
    public uint DocumentSerialNumber { get; set; }

    /// <summary>
    /// Loaded once per view model at 16x16 and shared by all rows; the active dot icon stands in
    /// for the plane or detail icon to mark a selected plane or an active detail.
    /// </summary>
    readonly Icon viewport_grid_icon = Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.ViewportGridPng, new Size(16, 16));
    readonly Icon layout_icon = Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.ViewLayoutPng, new Size(16, 16));
    readonly Icon clipping_plane_icon = Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.PropClippingPlaneIco, new Size(16, 16));
    readonly Icon active_dot_icon = Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.UsertextFullPng, new Size(16, 16));

    /// <summary>
    /// Holds the full, unfiltered tree; builders fill this collection and ApplyFilter copies from
    /// it into TreeGridItemCollection.
    /// </summary>
    FilterCollection<ClippingPlaneManagerItem> m_filtered_tree_grid_collection = new FilterCollection<ClippingPlaneManagerItem>();
    public FilterCollection<ClippingPlaneManagerItem> FilteredTreeGridCollection
    {
      get => m_filtered_tree_grid_collection;
      set => SetProperty(value, ref m_filtered_tree_grid_collection);
    }

    /// <summary>
    /// Applies a filter to the tree grid item collection based on the search filter.
    /// </summary>
    public void ApplyFilter()
    {
      // With no search text the whole built tree is copied across unchanged, which is also how a
      // freshly built tree first reaches the grid.
      if (string.IsNullOrEmpty(SearchFilter))
      {
        TreeGridItemCollection.Clear();
        TreeGridItemCollection.AddRange(FilteredTreeGridCollection);
        RaisePropertyChanged(nameof(TreeGridItemCollection));
        return;
      }

      // Cleared before matches are gathered so no stale rows remain when nothing matches; the
      // change is still raised below so the grid empties.
      TreeGridItemCollection.Clear();

      List<ClippingPlaneManagerItem> clippingPlaneManagerItems;

      //Filter By Plane
      if (ViewFilterSelectedIndex == 0)
      {
        clippingPlaneManagerItems = ApplyByPlaneFilter();
      }
      //Filter By View
      else
      {
        clippingPlaneManagerItems = ApplyByViewFilter();
      }
      
      if (clippingPlaneManagerItems.Any())
      {
        TreeGridItemCollection.AddRange(clippingPlaneManagerItems);
      }

      RaisePropertyChanged(nameof(TreeGridItemCollection));
    }

    /// <summary>
    /// Tests only top-level rows; in the per-plane shape these are plane rows whose ViewName is the
    /// generated plane name, so searching "01" matches "Clipping Plane 01".
    /// </summary>
    List<ClippingPlaneManagerItem> ApplyByPlaneFilter()
    {
      List<ClippingPlaneManagerItem> matches = new List<ClippingPlaneManagerItem>();
      foreach (ClippingPlaneManagerItem item in FilteredTreeGridCollection)
      {
        if (item.ViewName.ToLower().Contains(SearchFilter.ToLower(CultureInfo.InvariantCulture)))
        {
          matches.Add(item);
        }
      }

      return matches;
    }

    /// <summary>
    /// In the per-view shape, walks header, layout page, detail and plane levels; matching pages
    /// and planes come back as one flat list, and FilterMatch and Expanded are also set on the
    /// original rows.
    /// </summary>
    List<ClippingPlaneManagerItem> ApplyByViewFilter()
    {
      List<ClippingPlaneManagerItem> matches = new List<ClippingPlaneManagerItem>();
      foreach (ClippingPlaneManagerItem item in FilteredTreeGridCollection)
      {
        // A null entry ends the whole scan, not just this entry.
        if (item == null)
        {
          break;
        }

        IEnumerable<ClippingPlaneManagerItem> clippingPlaneManagerItems = item.Children.OfType<ClippingPlaneManagerItem>();
        foreach (ClippingPlaneManagerItem clippingItem in clippingPlaneManagerItems)
        {
          // The property pattern keeps only layout page rows, so model view rows under the Model
          // Views header are never tested here.
          if (clippingItem is { IsParent: true, IsLayoutView: true })
          {
            if (clippingItem.ViewName.ToLower().Contains(SearchFilter.ToLower(CultureInfo.InvariantCulture)))
            {
              matches.Add(clippingItem);
              clippingItem.FilterMatch = true;
              clippingItem.Expanded = true;
            }
            else
            {
              //Makes ViewHeader Invisible during search
              clippingItem.FilterMatch = false;
              clippingItem.Expanded = false;
            }

            // Flattens two levels, the page's detail rows and then each detail's plane rows, so a
            // plane under any detail of this page is tested.
            IEnumerable<ClippingPlaneManagerItem> clippingPlanes = clippingItem.Children.OfType<ClippingPlaneManagerItem>()
              .SelectMany(detail => detail.Children.OfType<ClippingPlaneManagerItem>());
            foreach (ClippingPlaneManagerItem plane in clippingPlanes)
            {
              if (plane.ViewName.ToLower().Contains(SearchFilter.ToLower(CultureInfo.InvariantCulture)))
              {
                matches.Add(plane);
                plane.FilterMatch = true;
                clippingItem.Expanded = true;
              }
              else
              {
                clippingItem.Expanded = false;
              }

              plane.Expanded = false;
            }
          }
        }
      }

      return matches;
    }

    /// <summary>
    /// Bound collection the grid shows; in this class it is filled only by ApplyFilter.
    /// </summary>
    public TreeGridItemCollection TreeGridItemCollection
    {
      get { return m_tree_grid_item_collection; }
      set { SetProperty(value, ref m_tree_grid_item_collection); }
    }

    TreeGridItemCollection m_tree_grid_item_collection = new TreeGridItemCollection();

    /// <summary>
    /// Manages clipping plane state
    /// </summary>
    /// <param name="documentSerial"></param>
    public ClippingPlaneManagerViewModel(uint documentSerial)
    {
      // The tree is built at construction, so Document is resolved before the view first reads any
      // collection.
      ResetClippingData(documentSerial);
    }

    string m_search_filter = string.Empty;
    public string SearchFilter
    {
      get => m_search_filter;
      set
      {
        // SetProperty returns false when the value is unchanged, so setting the same search text
        // again does not refilter.
        if (!SetProperty(value, ref m_search_filter))
          return;

        ApplyFilter();
      }
    }

    /// <summary>
    /// Resets internal state for clipping planes when new document opens
    /// </summary>
    /// <param name="documentSerial"></param>
    public void ResetClippingData(uint documentSerial)
    {
      // All three collections are cleared before the new document is resolved, so no rows from the
      // previous document survive even when GetClippingPlanes returns early.
      ClippingPlanes.Clear();
      TreeGridItemCollection.Clear();
      FilteredTreeGridCollection.Clear();
      DocumentSerialNumber = documentSerial;
      // A null result leaves the tree empty, because GetClippingPlanes returns at once when
      // Document is null.
      Document = RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);
      
      // gets associated clipping plane objects
      GetClippingPlanes();
    }

    /// <summary>
    /// Gets relevant ClippingPlaneObject data from the document
    /// </summary>
    private void GetDocumentClippingPlaneInfo()
    {
      // Reset before the null check so a missing document empties the list instead of leaving
      // stale planes.
      ClippingPlanes = new List<ClippingPlaneObjectInfo>();
      
      List<ClippingPlaneObjectInfo> clippingObjectInfo = new List<ClippingPlaneObjectInfo>();
      
      if (Document == null)
        return;

      // Hidden objects are included so hidden planes are listed too; the type filter limits the
      // list to clip planes, which later code relies on when it reads ClippingPlaneObject without
      // a null check.
      ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings
      {
        HiddenObjects = true,
        ObjectTypeFilter = ObjectType.ClipPlane
      };

      List<RhinoObject> clippingPlaneObjects = Document.Objects.GetObjectList(settings).ToList();
      string objNamePrefix = Localization.LocalizeString(@"Clipping Plane", 2379);
      for (int i = 0; i < clippingPlaneObjects.Count(); i++)
      {
        string name = clippingPlaneObjects[i].Name;
        // The number follows enumeration position: i = 0 gives "Clipping Plane 01", i = 9 gives
        // "Clipping Plane 10"; an object named "Front" at i = 0 becomes "Clipping Plane 01 :
        // Front". Adding or deleting planes can therefore renumber the others.
        string nameDefault = $@"{objNamePrefix} {(i + 1):D2}";
        if (!string.IsNullOrEmpty(name))
          nameDefault += $@" : {name}";

        ClippingPlaneObjectInfo info = new ClippingPlaneObjectInfo
        {
          ClippingPlaneObject = clippingPlaneObjects[i] as ClippingPlaneObject,
          Name = nameDefault
        };

        clippingObjectInfo.Add(info);
      }

      ClippingPlanes = clippingObjectInfo;
    }

    /// <summary>
    /// Checks Document again because the ViewFilterSelectedIndex setter calls this directly.
    /// </summary>
    private void GetClippingPlanes()
    {
      if (Document == null)
        return;

      GetDocumentClippingPlaneInfo();

      // Both builders end with ApplyFilter, so the current search text is reapplied to the new
      // tree.
      if (ViewFilterSelectedIndex == 0)
      {
        GetByClippingPlaneData();
      }
      else
      {
        GetByViewData();
      }
    }

    /// <summary>
    /// Joins the viewport ids of every plane into one list; a viewport clipped by two planes
    /// appears twice, which does not change the Contains tests that use it.
    /// </summary>
    private List<Guid> GetActiveCPlaneViewIds()
    {
      List<Guid> allClippingPlaneViewIds = new List<Guid>();
      foreach (var objectInfo in ClippingPlanes)
      {
        Guid[] temp_guids = objectInfo.ClippingPlaneObject.ClippingPlaneGeometry.ViewportIds();
        if (temp_guids.Any())
        {
          allClippingPlaneViewIds.AddRange(temp_guids);
        }
      }

      return allClippingPlaneViewIds;
    }

    /// <summary>
    /// Per-plane shape. View and detail rows test IsSelected against the viewport ids of all planes
    /// together, while the plane's own id goes into ClippingPlaneId.
    /// </summary>
    void GetByClippingPlaneData()
    {
      FilteredTreeGridCollection.Clear();

      var allClippingPlaneViewIds = GetActiveCPlaneViewIds();

      foreach (var objectInfo in ClippingPlanes)
      {
        ClippingPlaneManagerItem item = new ClippingPlaneManagerItem
        {
          IsClippingPlane = true,
          ViewName = objectInfo.Name,
          ClippingPlaneId = objectInfo.ClippingPlaneObject.Id,
          Id = objectInfo.ClippingPlaneObject.Id,
          IsParent = true,
          Image = clipping_plane_icon,
          Expanded = false
        };

        ClippingPlaneManagerItem modelHeader = new ClippingPlaneManagerItem
        {
          ViewName = Localization.LocalizeString(@"Model Views", 2380),
          Image = viewport_grid_icon,
          IsParent = true
        };

        ClippingPlaneManagerItem layoutHeader = new ClippingPlaneManagerItem
        {
          IsLayoutStateHeader = true,
          ViewName = Localization.LocalizeString(@"Layout Views", 2381),
          Image = layout_icon,
          IsParent = true
        };

        // Views are queried again for each plane, so every plane row gets its own row objects for
        // the same views.
        RhinoView[] viewport_info = Document.Views.GetStandardRhinoViews();
        RhinoPageView[] page_views = Document.Views.GetPageViews();
        
        if (viewport_info.Any())
        {
          foreach (var view in viewport_info)
          {
            ClippingPlaneManagerItem viewTreeItem = GetModelSpaceView(view, allClippingPlaneViewIds, objectInfo.ClippingPlaneObject.Id);
            // Puts the plane id into the view row's Id; the view itself is identified by ViewId.
            viewTreeItem.Id = objectInfo.ClippingPlaneObject.Id;
            modelHeader.Children.Add(viewTreeItem);
          }
        }

        if (page_views.Any())
        {
          foreach (var layout in page_views)
          {
            ClippingPlaneManagerItem viewTreeItem = GetLayoutSpaceView(layout, allClippingPlaneViewIds, objectInfo.ClippingPlaneObject.Id);
            viewTreeItem.Id = objectInfo.ClippingPlaneObject.Id;
            layoutHeader.Children.Add(viewTreeItem);
          }
        }
        
        item.Children.Add(modelHeader);
        item.Children.Add(layoutHeader);

        // A null find result makes the lifted comparison false, so only a plane found and selected
        // gets the active dot icon.
        RhinoObject obj = Document.Objects.Find(objectInfo.ClippingPlaneObject.Id);
        if (obj?.IsSelected(false) > 0)
        {
          item.Image = active_dot_icon;
          item.ActiveImage = active_dot_icon;
        }

        FilteredTreeGridCollection.Add(item);
      }

      ApplyFilter();
    }

    /// <summary>
    /// Per-view shape: a plane row under a view or detail is checked when that plane clips that
    /// view, so selection lives on plane rows rather than view rows.
    /// </summary>
    void GetByViewData()
    {
      FilteredTreeGridCollection.Clear();

      List<Guid> allClippingPlaneViewIds = GetActiveCPlaneViewIds();

      ClippingPlaneManagerItem modelHeader = new ClippingPlaneManagerItem
      {
        ViewName = Localization.LocalizeString(@"Model Views", 2382),
        Image = viewport_grid_icon,
        IsParent = true
      };

      ClippingPlaneManagerItem layoutHeader = new ClippingPlaneManagerItem
      {
        IsLayoutStateHeader = true,
        ViewName = Localization.LocalizeString(@"Layout Views", 2383),
        Image = layout_icon,
        IsParent = true
      };
      
      RhinoView[] viewport_info = Document.Views.GetStandardRhinoViews();
      RhinoPageView[] page_views = Document.Views.GetPageViews();

      if (viewport_info.Any())
      {
        foreach (var view in viewport_info)
        {
          ClippingPlaneManagerItem viewTreeItem = GetModelSpaceViewWithClippingPlanes(view, allClippingPlaneViewIds);
          modelHeader.Children.Add(viewTreeItem);
        }
      }

      if (page_views.Any())
      {
        foreach (RhinoPageView layout in page_views)
        {
          ClippingPlaneManagerItem viewTreeItem = GetLayoutsWithClippingPlanes(layout, allClippingPlaneViewIds);
          layoutHeader.Children.Add(viewTreeItem);
        }
      }

      FilteredTreeGridCollection.Add(modelHeader);
      FilteredTreeGridCollection.Add(layoutHeader);

      ApplyFilter();
    }

    ClippingPlaneManagerItem GetModelSpaceViewWithClippingPlanes(RhinoView v, List<Guid> guids)
    {
      // Guid.Empty because a view row here belongs to no single plane; IsSelected is cleared after
      // creation since selection is carried by the plane rows below it.
      ClippingPlaneManagerItem modelSpaceView = GetModelSpaceView(v, guids, Guid.Empty);
      modelSpaceView.IsParent = true;
      modelSpaceView.IsSelected = false;

      foreach (var objectInfo in ClippingPlanes)
      {
        // Setup is raised while the row is filled and lowered at the end, bracketing the property
        // assignments.
        ClippingPlaneManagerItem clippingPlaneChild = new ClippingPlaneManagerItem
        {
          Setup = true,
          IsClippingPlane = true,
          ViewName = objectInfo.Name,
          ClippingPlaneId = objectInfo.ClippingPlaneObject.Id,
          IsParent = false,
          Image = clipping_plane_icon
        };

        RhinoObject obj = Document.Objects.Find(clippingPlaneChild.ClippingPlaneId);
        if (obj?.IsSelected(false) > 0)
        {
          clippingPlaneChild.Image = active_dot_icon;
          clippingPlaneChild.ActiveImage = active_dot_icon;
        }

        // For example, a plane that clips the Top viewport lists Top's ActiveViewportID among its
        // ViewportIds, so its row under Top is checked.
        bool value = objectInfo.ClippingPlaneObject.ClippingPlaneGeometry.ViewportIds().Contains(v.ActiveViewportID);
        clippingPlaneChild.IsSelected = value;
        clippingPlaneChild.DocumentSerialNumber = v.Document.RuntimeSerialNumber;
        clippingPlaneChild.Id = objectInfo.ClippingPlaneObject.Id;
        clippingPlaneChild.ViewId = v.ActiveViewportID;
        
        clippingPlaneChild.Setup = false;
        modelSpaceView.Children.Add(clippingPlaneChild);
      }

      // A view row starts expanded only when at least one plane clips that view.
      modelSpaceView.Expanded = modelSpaceView.Children.OfType<ClippingPlaneManagerItem>().Any(c => c.IsSelected);
      
      return modelSpaceView;
    }
    
    /// <summary>
    /// Shared by both shapes; ParentViewId is the view's own viewport id, and IsSelected comes from
    /// CreateTreeViewItemData.
    /// </summary>
    ClippingPlaneManagerItem GetModelSpaceView(RhinoView view, List<Guid> guids, Guid clippingPlaneId)
    {
      ClippingPlaneManagerItem item = CreateTreeViewItemData(view.ActiveViewport.Name, view.ActiveViewportID, guids, clippingPlaneId);
      item.ParentViewId = view.ActiveViewportID;
      item.Image = viewport_grid_icon;
      item.DocumentSerialNumber = view.Document.RuntimeSerialNumber;
      item.IsModelSpaceView = true;
      return item;
    }

    ClippingPlaneManagerItem GetLayoutsWithClippingPlanes(RhinoPageView v, List<Guid> guids)
    {
      ClippingPlaneManagerItem layout_view = new ClippingPlaneManagerItem
      {
        LayoutPageSerialNumber = v.RuntimeSerialNumber,
        IsLayoutView = true,
        ViewName = v.PageName,
        IsParent = true,
        Image = layout_icon
      };
      
      // Perspective details come first because false sorts before true, then titles in order; a
      // perspective detail therefore precedes a parallel "Top" detail.
      foreach (var detail in v.GetDetailViews().OrderBy(c => c.Viewport.IsParallelProjection).ThenBy(c => c.DescriptiveTitle))
      {
        ClippingPlaneManagerItem item = new ClippingPlaneManagerItem
        {
          Setup = true,
          IsParent = true,
          Id = detail.Id,
          IsLayoutView = true,
          DetailIsActive = detail.IsActive,
          ActiveImage = active_dot_icon,
          ViewName = detail.DescriptiveTitle,
          ViewId = detail.Viewport.Id,
          Image = detail.IsActive ? active_dot_icon : viewport_grid_icon,
          ParentViewId = v.ActiveViewportID,
          IsDetail = true
        };

        foreach (ClippingPlaneObjectInfo objectInfo in ClippingPlanes)
        {
          ClippingPlaneManagerItem clippingPlaneChild = new ClippingPlaneManagerItem
          {
            IsClippingPlane = true,
            ViewName = objectInfo.Name,
            Id = objectInfo.ClippingPlaneObject.Id,
            ClippingPlaneId = objectInfo.ClippingPlaneObject.Id,
            IsParent = false,
            Image = clipping_plane_icon
          };

          clippingPlaneChild.Setup = true;

          RhinoObject obj = Document.Objects.Find(clippingPlaneChild.ClippingPlaneId);
          if (obj?.IsSelected(false) > 0)
          {
            clippingPlaneChild.Image = active_dot_icon;
            clippingPlaneChild.ActiveImage = active_dot_icon;
          }

          Guid[] activeViewIds = objectInfo.ClippingPlaneObject.ClippingPlaneGeometry.ViewportIds();
          clippingPlaneChild.DocumentSerialNumber = v.Document.RuntimeSerialNumber;
          clippingPlaneChild.Id = objectInfo.ClippingPlaneObject.Id;
          clippingPlaneChild.ViewId = item.ViewId;

          // Tests the detail object's Id against the plane's viewport ids, while ViewId on the row
          // holds the detail's viewport id.
          clippingPlaneChild.IsSelected = activeViewIds.Contains(detail.Id);
          clippingPlaneChild.Setup = false;
          item.Children.Add(clippingPlaneChild);

          item.Setup = false;
        }
        layout_view.Children.Add(item);
      }

      // The page row's expansion follows its detail rows' Expanded values rather than plane
      // selection.
      layout_view.Expanded = layout_view.Children.OfType<ClippingPlaneManagerItem>().Any(c => c.Expanded);
      
      return layout_view;
    }

    /// <summary>
    /// Per-plane page row: each detail row's IsSelected is tested with the detail object's Id,
    /// while Id and ViewId are then set to the detail's viewport id.
    /// </summary>
    ClippingPlaneManagerItem GetLayoutSpaceView(RhinoPageView v, List<Guid> guids, Guid clippingPlaneId)
    {
      ClippingPlaneManagerItem layout_view = new ClippingPlaneManagerItem
      {
        LayoutPageSerialNumber = v.RuntimeSerialNumber,
        IsLayoutView = true,
        ViewName = v.PageName,
        IsParent = true,
        Image = layout_icon,
        ClippingPlaneId = clippingPlaneId
      };

      foreach (DetailViewObject detail in v.GetDetailViews().OrderBy(c => c.Viewport.IsParallelProjection).ThenBy(c => c.DescriptiveTitle))
      {
        ClippingPlaneManagerItem item = CreateTreeViewItemData(v.ActiveViewport.Name, detail.Id, guids, clippingPlaneId);
        item.IsLayoutView = true;
        item.DetailIsActive = detail.IsActive;
        item.Id = detail.Viewport.Id;
        item.ViewId = detail.Viewport.Id;
        item.ClippingPlaneId = clippingPlaneId;
        item.ActiveImage = active_dot_icon;
        // Replaces the page viewport name that CreateTreeViewItemData was given with the detail's
        // title.
        item.ViewName = detail.DescriptiveTitle;
        item.Image = detail.IsActive ? active_dot_icon : viewport_grid_icon;
        item.ParentViewId = v.ActiveViewportID;
        item.DocumentSerialNumber = Document.RuntimeSerialNumber;
        item.IsDetail = true;
        layout_view.Children.Add(item);
      }

      // The page row starts expanded when any of its details is clipped.
      layout_view.Expanded = layout_view.Children.OfType<ClippingPlaneManagerItem>().Any(c => c.IsSelected);
      
      return layout_view;
    }

    ClippingPlaneManagerItem CreateTreeViewItemData(string viewName, Guid viewId, List<Guid> clippingPlaneViewGuids, Guid clippingPlaneParentId)
    {
      ClippingPlaneManagerItem item = new ClippingPlaneManagerItem
      {
        Setup = true,
        ViewName = viewName,
        ViewId = viewId,
        DocumentSerialNumber = Document.RuntimeSerialNumber,
        IsSelected = clippingPlaneViewGuids.Contains(viewId)
      };
          
      // Lists every plane in the document, in ClippingPlanes order, regardless of which plane this
      // row belongs to.
      item.ClippingPlaneObjectIds =  ClippingPlanes.Select(c => c.ClippingPlaneObject.Id).ToList();
      item.ClippingPlaneId = clippingPlaneParentId;
      
      item.Setup = false;
          
      return item;
    }

    /// <summary>
    /// Alternates, for a Layout Views header, between expanding each page that holds a selected row
    /// and collapsing every page that has children; DetailsInUseExpandedState records which step
    /// ran last so successive double clicks toggle.
    /// </summary>
    public void HandleLayoutDoubleClickExpanderState(ClippingPlaneManagerItem layoutsHeader)
    {
      if (layoutsHeader == null)
      {
        return;
      }

      if (!layoutsHeader.DetailsInUseExpandedState)
      {
        foreach (ITreeGridItem item in layoutsHeader.Children)
        {
          ClippingPlaneManagerItem parent = item as ClippingPlaneManagerItem;
          if (parent == null)
          {
            continue;
          }

          foreach (ITreeGridItem child in parent.Children)
          {
            ClippingPlaneManagerItem layout = child as ClippingPlaneManagerItem;
            if (layout == null)
            {
              continue;
            }
            if (layout.IsSelected)
            {
              parent.Expanded = true;
              break;
            }
          }
        }
        layoutsHeader.DetailsInUseExpandedState = true;
      }
      else
      {
        foreach (ITreeGridItem item in layoutsHeader.Children)
        {
          ClippingPlaneManagerItem parent = item as ClippingPlaneManagerItem;
          if (parent == null)
          {
            continue;
          }
          foreach (ITreeGridItem child in parent.Children)
          {
            // Any child row at all is enough to collapse the page; pages with no children are left
            // as they are.
            if (child is ClippingPlaneManagerItem)
            {
              parent.Expanded = false;
              break;
            }
          }
        }
        layoutsHeader.DetailsInUseExpandedState = false;
      }

      // The rows are changed in place, so the bound collection is announced again for the grid to
      // redraw their expansion.
      RaisePropertyChanged(nameof(TreeGridItemCollection));
    }

    public bool SetActivePageView(uint serialNumber)
    {
      // The target page is handed over through the command's shared instance, so it must be set
      // before the script runs; the result is whether the script ran.
      Commands.Layouts.SetActiveLayoutCommand.Instance.PageViewRuntimeSerialNumber = serialNumber;
      return RhinoApp.RunScript(@"! _NoEcho _SetActiveLayout", false);
    }

    public void SetActiveModelView(Guid viewId)
    {
      // An id with no matching view leaves the active view unchanged.
      RhinoView view = Document.Views.Find(viewId);
      if (view == null)
      {
        return;
      }
      Document.Views.ActiveView = view;
    }

    public void SelectClippingPlaneObject(Guid id)
    {
      // Selects the object by running the dash form of SelId with the id as text.
      RhinoApp.RunScript($"-_SelId {id}", false);
    }

    public bool DocumentChanged { get; set; }

    public void IdleEventProcessor()
    {
      HighlightSelectedClippingPlanes();
    }

    public bool RefreshCollection { get; set; }

    public List<Guid> SelectedClippingPlanes { get; set; } = new List<Guid>();

    public void HighlightSelectedClippingPlanes()
    {
      try
      {
        // Refills from the document only when empty; because the list is cleared at the end, each
        // call reads the current selection unless a caller fills the list beforehand.
        if (!SelectedClippingPlanes.Any() && Document != null)
        {
          SelectedClippingPlanes = Document.Objects
            .Where(c => c.ObjectType == ObjectType.ClipPlane && c.IsSelected(false) > 0).Select(c => c.Id)
            .ToList();
        }
        // Visits up to four levels, so plane rows are found at the top in the per-plane shape,
        // under views in the per-view model header and under details in the per-view layout
        // header, whichever shape is active.
        foreach (ClippingPlaneManagerItem item in TreeGridItemCollection.OfType<ClippingPlaneManagerItem>())
        {
          if (item.IsClippingPlane)
          {
            SetClippingPlaneHighlightIcon(item);
            continue;
          }
          var modelViewHeader = item.Children.OfType<ClippingPlaneManagerItem>();
          foreach (ClippingPlaneManagerItem modelViewParent in modelViewHeader)
          {
            if (modelViewParent.IsClippingPlane)
            {
              SetClippingPlaneHighlightIcon(modelViewParent);
              continue;
            }
            
            foreach (var layoutDetailsParent in modelViewParent.Children.OfType<ClippingPlaneManagerItem>())
            {
              if (layoutDetailsParent.IsClippingPlane)
              {
                SetClippingPlaneHighlightIcon(layoutDetailsParent);
                continue;
              }

              foreach (var layoutDetailsClippingPlane in layoutDetailsParent.Children.OfType<ClippingPlaneManagerItem>())
              {
                if (layoutDetailsClippingPlane.IsClippingPlane)
                {
                  SetClippingPlaneHighlightIcon(layoutDetailsClippingPlane);
                }
              }
            }
          }
        }
        
        RaisePropertyChanged(nameof(TreeGridItemCollection));

        // Emptied so the next idle pass queries the document selection again.
        SelectedClippingPlanes.Clear();
      }
      catch (Exception)
      {
        throw;
      }
    }

    public void SetClippingPlaneHighlightIcon(ClippingPlaneManagerItem cpmi)
    {
      try
      {
        // Rows that are not planes keep their icon, so the active dot on an active detail is left
        // untouched.
        if (!cpmi.IsClippingPlane)
        {
          return;
        }
        // A plane row shows the dot while its plane id is among the selected planes and the plane
        // icon otherwise.
        cpmi.Image = SelectedClippingPlanes.Contains(cpmi.ClippingPlaneId) ? active_dot_icon : clipping_plane_icon;
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Switching shape rebuilds the whole tree from the document; setting the same index again does
    /// nothing.
    /// </summary>
    public int ViewFilterSelectedIndex
    {
      get => m_view_filter_selected_index;
      set
      {
        if (!SetProperty(value, ref m_view_filter_selected_index))
          return;

        GetClippingPlanes();
      }
    }
  }
}

/*
 * Keeps a tree of named selections for one Rhino document. Each top-level NsGridItem wraps a
 * NamedSelection, and its child rows (one per object type, grip set or sub-object component type)
 * are rebuilt from that data by CreateChildObjects. Document add, delete, undelete and replace
 * events only record object ids and attach RhinoApp_Idle once. The idle pass then copies
 * membership to new objects through NamedSelectionsUserData, re-flags deleted members, moves
 * emptied selections into DeletedTreeItems and refreshes the view. Live top-level selections are
 * serialized into ArchiveBytes with BinaryFormatter when a document is saved and after most edits,
 * and NewDoc_Idle reads them back after an open. UI entry points create, delete, rename and select
 * selections; selecting hands a temporary NamedSelection to the select commands and runs them as
 * scripts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Commands.Commands;
using Commands.Commands.TestCommands;

namespace Commands.ViewModels
{
  /// <summary>
  /// Bound to a single document through DocumentRuntimeSerial. Most document lookups pass it to
  /// RhinoDoc.FromRuntimeSerialNumber, and the delete, undelete, replace and open handlers ignore
  /// events whose document serial differs.
  /// </summary>
  public class NamedSelectionsViewModel : Rhino.UI.ViewModel
  {
    /// <summary>
    /// Stores the serial that later lookups and event filters compare against. The parameterless
    /// constructor leaves it at zero, which CreateNamedSectionButtonClick treats as a request to
    /// use the active document.
    /// </summary>
    public NamedSelectionsViewModel(uint documentRuntimeSerial)
    {
      DocumentRuntimeSerial = documentRuntimeSerial;
    }

    /// Patch for crash when duplicating
    public NamedSelectionsViewModel()
    {
    }

    /// <summary>
    /// WatchDocumentObjects sets this to the requested state at its end, and reads it to skip a
    /// second subscription. Without that check each handler would be attached twice, and each event
    /// would record its id twice.
    /// </summary>
    private bool IsDocumentEventWatchingEnabled { get; set; }

    /// <summary>
    /// Rebuilds the child rows of one top-level item from its NamedSelection and recomputes its
    /// ItemCount as the sum of non-deleted members. Example: a Curve type holding three objects,
    /// one deleted, plus grips with two live grips gives children Curve (2) and Grips (2) and a
    /// parent ItemCount of 4. A result of 0 is what ValidateSelections uses to move the item out of
    /// the tree, so callers run this after changing any IsDeleted flag.
    /// </summary>
    internal void CreateChildObjects(NsGridItem nsParent)
    {
      // Children are rebuilt from scratch on each call, so clearing first keeps repeated calls
      // from stacking duplicate rows.
      nsParent.Children.Clear();

      // for every parent, count the number of object types in each object type list and create a NamedSelection to contain the list
      nsParent.NamedSelection.ItemCount = 0;
      if (nsParent.NamedSelection.StandardObjectTypes.Any())
      {
        // Types whose objects are all flagged deleted get no row and add nothing to the count.
        // This is how a fully deleted member type disappears from the tree while its data stays in
        // the parent.
        foreach (var c in nsParent.NamedSelection.StandardObjectTypes.Where(c => c.Objects.Any(j => !j.IsDeleted)))
        {
          // The child's list holds the same NsStandardObject instance as the parent. Flags set
          // through either are seen by both, and DeleteNamedSelectionButtonClick can remove that
          // instance from the parent's list by reference.
          var local_list = new List<NsStandardObject> { c };

          nsParent.Children.Add(new NsGridItem
          {
            NamedSelection = new NamedSelection
            {
              Name = c.LocalName,
              ItemCount = c.Objects.Count(k => !k.IsDeleted),
              StandardObjectTypes = local_list
            }
          });

          nsParent.NamedSelection.ItemCount += c.Objects.Count(k => !k.IsDeleted);
        }
      }

      // add a grips child to each parent
      if (nsParent.NamedSelection.Grips.GripList.Any(c => !c.IsDeleted))
      {
        // The grips child points at the parent's own Grips object, while the per-type children get
        // a new one-item list holding the parent's instance.
        nsParent.Children.Add(new NsGridItem
        {
          NamedSelection = new NamedSelection
          {
            Name = nsParent.NamedSelection.Grips.LocalName,
            Grips = nsParent.NamedSelection.Grips,
            ItemCount = nsParent.NamedSelection.Grips.GripList.Count(c => !c.IsDeleted)
          }
        });

        nsParent.NamedSelection.ItemCount += nsParent.NamedSelection.Grips.GripList.Count(c => !c.IsDeleted);
      }

      // do the same for sub object types
      if (nsParent.NamedSelection.SubObjects.Any())
      {
        // Sub-object types follow the same rule as standard types: one row per component type that
        // still has a live child, each sharing the parent's NsSubObject instance.
        foreach (var c in nsParent.NamedSelection.SubObjects.Where(c => c.SubObjectChildren.Any(j => !j.IsDeleted)))
        {
          var local_list = new List<NsSubObject> { c };

          nsParent.Children.Add(new NsGridItem
          {
            NamedSelection = new NamedSelection
            {
              Name = c.LocalName,
              SubObjects = local_list,
              ItemCount = c.SubObjectChildren.Count(k => !k.IsDeleted)
            }
          });

          nsParent.NamedSelection.ItemCount += c.SubObjectChildren.Count(k => !k.IsDeleted);
        }
      }

      // When DrawingEnabled is false this notifies nothing, so the rebuilt children only show
      // after a later refresh.
      RefreshCollection();
    }

    #region Properties

    /// <summary>
    /// Holds the top-level NsGridItem rows. Several resets assign a fresh empty collection here
    /// rather than clearing the old one, and the setter goes through the base SetProperty.
    /// </summary>
    public Eto.Forms.TreeGridItemCollection TreeGridCollection
    {
      get => m_tree_grid_collection;
        set => SetProperty(value, ref m_tree_grid_collection);
    }

    /// <summary>
    /// Byte array of serialilzed named selection data 
    /// </summary>
    public byte[] ArchiveBytes { get; set; } = null;

    /// <summary>
    /// 204 style - data store for added, modified and deleted objects
    /// </summary>
    readonly List<Guid> m_modified_objects_list = new List<Guid>();
    /// <summary>
    /// Ids from ReplaceRhinoObject events. ProcessAddedObjects checks membership here to decide
    /// whether an added or modified id is a replacement to re-evaluate, rather than an object whose
    /// user data extends copy selections.
    /// </summary>
    readonly List<Guid> m_replaced_objects_list = new List<Guid>();
    /// <summary>
    /// Ids from AddRhinoObject events raised outside file reading. The list may hold duplicates,
    /// which ProcessAddedObjects removes with Distinct, and like the other two lists it is emptied
    /// at the end of each idle pass.
    /// </summary>
    readonly List<Guid> m_added_objects_list = new List<Guid>();

    /// <summary>
    /// 204 Style - data store for deleted objects
    /// </summary>
    private List<NsGridItem> DeletedTreeItems { get; } = new List<NsGridItem>();

    /// <summary>
    /// Enable this to globally allow teh panel to draw
    /// </summary>
    public bool DrawingEnabled { get; set; } = true;
    /// <summary>
    /// Zero when the parameterless constructor was used and nothing assigned it afterwards.
    /// </summary>
    public uint DocumentRuntimeSerial { get; set; }

    /// <summary>
    /// Used for undo - you're welcome
    /// </summary>
    List<Eto.Forms.TreeGridItemCollection> TreeGridUndoList = new List<Eto.Forms.TreeGridItemCollection>();

    /// <summary>
    /// Backing store for tree gride collection
    /// </summary>
    Eto.Forms.TreeGridItemCollection m_tree_grid_collection = new Eto.Forms.TreeGridItemCollection();


    #endregion

    #region Methods

    /// <summary>
    /// Watch document objects being add, updated and deleted, and select different types of object groupings
    /// </summary>
    /// <param name="enabled"></param>
    public void WatchDocumentObjects(bool enabled)
    {
      if (enabled)
      {
        // Re-enabling while already watching returns here, before any subscription, so handlers
        // are not attached twice.
        if (IsDocumentEventWatchingEnabled)
        {
          return;
        }

        // These are static RhinoDoc events, so they fire for every open document. Several handlers
        // compare the event's serial with DocumentRuntimeSerial before acting.
        Rhino.RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;
        Rhino.RhinoDoc.UndeleteRhinoObject += RhinoDoc_UndeleteRhinoObject;
        Rhino.RhinoDoc.BeginSaveDocument += RhinoDoc_BeginSaveDocument;
        Rhino.RhinoDoc.NewDocument += RhinoDoc_NewDocument;
        Rhino.RhinoDoc.AddRhinoObject += RhinoDoc_AddRhinoObject;
        Rhino.RhinoDoc.ReplaceRhinoObject += RhinoDoc_ReplaceRhinoObject;
        Rhino.RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
        Rhino.RhinoDoc.BeginOpenDocument += RhinoDoc_BeginOpenDocument;

        // m_idle records that RhinoApp_Idle is attached, and the object event handlers check the
        // same flag before attaching it. Attaching here also means an idle pass runs soon after
        // enabling, which can load ArchiveBytes into an empty tree.
        if(!m_idle)
        {
          m_idle = true;
          Rhino.RhinoApp.Idle += RhinoApp_Idle;
        }
      }
      else
      {
        Rhino.RhinoDoc.DeleteRhinoObject -= RhinoDoc_DeleteRhinoObject;
        Rhino.RhinoDoc.UndeleteRhinoObject -= RhinoDoc_UndeleteRhinoObject;
        Rhino.RhinoDoc.BeginOpenDocument -= RhinoDoc_BeginOpenDocument;
        Rhino.RhinoDoc.BeginSaveDocument -= RhinoDoc_BeginSaveDocument;
        Rhino.RhinoDoc.NewDocument -= RhinoDoc_NewDocument;
        Rhino.RhinoDoc.AddRhinoObject -= RhinoDoc_AddRhinoObject;
        Rhino.RhinoDoc.ReplaceRhinoObject -= RhinoDoc_ReplaceRhinoObject;
        Rhino.RhinoDoc.EndOpenDocument -= RhinoDoc_EndOpenDocument;
        // The idle handler is removed and the flag cleared whatever their state, so a later enable
        // or object event attaches it afresh.
        Rhino.RhinoApp.Idle -= RhinoApp_Idle;
        m_idle = false;
      }

      IsDocumentEventWatchingEnabled = enabled;
    }

    private void RhinoDoc_NewDocument(object sender, Rhino.DocumentEventArgs e)
    {
      // On macOS the tree is left as it is. On other platforms a new document discards all
      // selections and the deleted-item store.
      if (Rhino.Runtime.HostUtils.RunningOnOSX) // not on Mac
        return;

      TreeGridCollection = new Eto.Forms.TreeGridItemCollection();
      DeletedTreeItems.Clear();
      RefreshCollection();
    }

    private void RhinoDoc_BeginOpenDocument(object sender, Rhino.DocumentOpenEventArgs e)
    {
      // Opens of other documents are ignored.
      if (e.DocumentSerialNumber != DocumentRuntimeSerial)
      {
        return;
      }

      // A plain open replaces the tree. A merge keeps the current selections, so imported ones are
      // added beside them.
      if (!e.Merge)
      {
        TreeGridCollection = new Eto.Forms.TreeGridItemCollection();
        DeletedTreeItems.Clear();
        RefreshCollection();
      }

      // g_imported_objects is static and shared by every instance. From here until NewDoc_Idle
      // runs, m_reading_doc routes each added object id into it instead of m_added_objects_list.
      g_imported_objects.Clear();
      m_reading_doc = true;
    }

    private void RhinoDoc_EndOpenDocument(object sender, Rhino.DocumentOpenEventArgs e)
    {
      if (e.DocumentSerialNumber != DocumentRuntimeSerial)
      {
        return;
      }

      //Filter for referenced model
      if (!e.Reference && !e.Merge)
      {
        var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerial);
        if (doc != null)
        {
          var all_objects = doc.Objects.GetObjectList(new Rhino.DocObjects.ObjectEnumeratorSettings
          {
            NormalObjects = true,
            IncludeGrips = true,
            ReferenceObjects = true
          });

          // IsSelected(true) > 0 accepts any selection state, including partial sub-object
          // selection.
          var selected_objects = all_objects.Where(i => i.IsSelected(true) > 0)
            .ToList();

          // The tree, the deleted store and all three pending id lists are reset only when no
          // object is selected after a plain open.
          if (!selected_objects.Any())
          {
            TreeGridCollection = new Eto.Forms.TreeGridItemCollection();
            DeletedTreeItems.Clear();

            m_added_objects_list.Clear();
            m_modified_objects_list.Clear();
            m_replaced_objects_list.Clear();
            RefreshCollection();
          }
        }
      }

      // Reading is deferred to the next idle. NewDoc_Idle detaches itself after running, so it
      // runs once per attachment, for merges and reference opens as well.
      Rhino.RhinoApp.Idle += NewDoc_Idle;
    }

    private void RhinoDoc_BeginSaveDocument(object sender, Rhino.DocumentSaveEventArgs e)
    {
      // Temporary .tmp saves and saves with an empty file name skip the archive update.
      if (e.FileName.EndsWith(".tmp") || string.IsNullOrEmpty(e.FileName))
      {
        return;
      }

      //Process all named selection indexes from m_all_parent_selection_list and store in UserString array
      SaveSelections();
    }

    /// <summary>
    /// Handler for read operations, such as Import and Replace
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void NewDoc_Idle(object sender, EventArgs e)
    {
      // Reads ArchiveBytes, or the imported objects' user data when there is no archive. It then
      // ends reading mode, so later added objects go back to m_added_objects_list.
      ReadSavedNamedSelectionArray();
      RefreshCollection();
      Rhino.RhinoApp.Idle -= NewDoc_Idle;
      m_reading_doc = false;
    }

    private void RhinoDoc_ReplaceRhinoObject(object sender, Rhino.DocObjects.RhinoReplaceObjectEventArgs e)
    {
      //Check if event is for current document
      if (e.Document.RuntimeSerialNumber != DocumentRuntimeSerial)
      {
        return;
      }

      // Replacement ids are only recorded here. ProcessAddedObjects acts on them when the same id
      // also appears in the added or modified list.
      m_replaced_objects_list.Add(e.ObjectId);
      // The flag check keeps a burst of events from attaching the idle handler more than once.
      if (m_idle) return;
      m_idle = true;
      Rhino.RhinoApp.Idle += RhinoApp_Idle;
    }

    private void RhinoDoc_AddRhinoObject(object sender, Rhino.DocObjects.RhinoObjectEventArgs e)
    {
      // While a file is being read, ids are collected once each for ReadSavedNamedSelectionArray;
      // otherwise they are queued for ProcessAddedObjects.
      if (m_reading_doc)
      {
        if (!g_imported_objects.Contains(e.ObjectId))
          g_imported_objects.Add(e.ObjectId);
      }
      else
      {
        m_added_objects_list.Add(e.ObjectId);
      }

      if (m_idle) return;
      m_idle = true;
      Rhino.RhinoApp.Idle += RhinoApp_Idle;
    }

    private void RhinoDoc_UndeleteRhinoObject(object sender, Rhino.DocObjects.RhinoObjectEventArgs e)
    {
      //Check if event is for current document
      if (e.TheObject.Document.RuntimeSerialNumber != DocumentRuntimeSerial)
      {
        return;
      }

      // Undeleted objects are handled as modifications, and ProcessDocumentUpdates first tries to
      // restore deleted parents that reference the id.
      m_modified_objects_list.Add(e.ObjectId);
      if (m_idle) return;
      m_idle = true;
      Rhino.RhinoApp.Idle += RhinoApp_Idle;
    }

    private void RhinoDoc_DeleteRhinoObject(object sender, Rhino.DocObjects.RhinoObjectEventArgs e)
    {
      //Check if event is for current document
      if (e.TheObject.Document.RuntimeSerialNumber != DocumentRuntimeSerial)
      {
        return;
      }

      //This should not happen, but protect against it anyway
      if (!TreeGridCollection.Any())
      {
        return;
      }

      // With an empty tree, deletions are not queued at all. Otherwise the id goes to the modified
      // list, where RemovePortionOfSelection will flag its entries as deleted.
      m_modified_objects_list.Add(e.ObjectId);
      if (m_idle) return;
      m_idle = true;
      Rhino.RhinoApp.Idle += RhinoApp_Idle;
    }

    public void RunStartupEvent()
    {
      // Loads the stored archive only into an empty tree; after a successful load ArchiveBytes is
      // null, so calling this again adds nothing.
      if (!TreeGridCollection.Any())
      {
        if (ArchiveBytes != null)
        {
          ReadSavedNamedSelectionArray();
        }
      }
    }

    /// <summary>
    /// Perform an add/modify/delete operation on named selections
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RhinoApp_Idle(object sender, EventArgs e)
    {
      // Runs once per attachment and detaches itself on each exit path. The name of the last
      // command decides how the pending ids are handled, and ToLower makes those checks
      // case-insensitive.
      m_idle = true;
      var last_command = Rhino.Commands.Command.LookupCommandName(Rhino.Commands.Command.LastCommandId, true);

      // Any command whose name contains make2d discards added and modified ids and only moves
      // emptied selections out of the tree. The objects it creates therefore do not extend copy
      // selections through their user data.
      if (last_command!=null && last_command.ToLower().Contains("make2d"))
      {
          m_added_objects_list.Clear();
          m_modified_objects_list.Clear();
          ValidateSelections();
          Rhino.RhinoApp.Idle -= RhinoApp_Idle;
          m_idle = false;
          return;
      }

      // Same handling for any command whose name contains blockedit.
      if (last_command!=null && last_command.ToLower().Contains("blockedit"))
      {
        m_added_objects_list.Clear();
        m_modified_objects_list.Clear();
        ValidateSelections();
        Rhino.RhinoApp.Idle -= RhinoApp_Idle;
        m_idle = false;
        return;
      }

      // For a command named exactly block, only modifications are processed. Added objects are
      // dropped, so no copy selections are made for them.
      if (last_command!=null && last_command.ToLower().Equals("block"))
      {
        ProcessDocumentUpdates();

        ReadNamedSelectionsBool = false;
        RefreshCollection();
        m_added_objects_list.Clear();
        m_modified_objects_list.Clear();
        m_replaced_objects_list.Clear();
        Rhino.RhinoApp.Idle -= RhinoApp_Idle;
        m_idle = false;
        return;
      }

      // Order matters here. ProcessAddedObjects also consumes the modified ids and clears all
      // three lists when it completes, so after added objects are handled the modified branch
      // below normally finds nothing left.
      if (m_added_objects_list.Any())
      {
        ProcessAddedObjects();
      }

      // Imported ids still pending are matched to selections through their user data.
      if (g_imported_objects.Any())
      {
        ReadSavedNamedSelectionArray();
      }

      if (m_modified_objects_list.Any())
      {
        ProcessDocumentUpdates();
      }

      // An empty tree with archive data still present gets its selections loaded.
      if (!TreeGridCollection.Any())
      {
        if (ArchiveBytes != null)
        {
          ReadSavedNamedSelectionArray();
        }
      }

      // Final reset for the ordinary path: notify the view, drop all pending ids and detach, so
      // the next document event can queue a new pass.
      ReadNamedSelectionsBool = false;
      RefreshCollection();
      m_added_objects_list.Clear();
      m_modified_objects_list.Clear();
      m_replaced_objects_list.Clear();
      Rhino.RhinoApp.Idle -= RhinoApp_Idle;
      m_idle = false;
    }

    /// <summary>
    /// Writes the top-level named selections into ArchiveBytes with BinaryFormatter. Child rows are
    /// not written: they share their lists with the parents and are regenerated by
    /// CreateChildObjects on read.
    /// </summary>
    public void SaveSelections()
    {
      //Protect against calling before the UI is generated
      if (!DrawingEnabled)
        return;

      // An empty tree clears the archive, so a later read restores nothing.
      if (!TreeGridCollection.Any())
      {
        ArchiveBytes = null;
        return;
      }

      using var stream = new MemoryStream();
      var selection_list = new List<NamedSelection>();

      // add each GridItem to list<NamedSelection>
      foreach (var o in TreeGridCollection)
      {
        // Only top-level items whose NamedSelection is not flagged deleted are kept.
        if (o is NsGridItem { NamedSelection: { IsDeleted: false } } c)
        {
          selection_list.Add(c.NamedSelection);
        }
      }

      // abort if no selections are available
      if (!selection_list.Any())
      {
        // If every top-level item is flagged deleted, ArchiveBytes keeps its previous value rather
        // than being cleared.
        return;
      }

      var bf = new BinaryFormatter();
      // Everything reachable from the list must be serializable for this call to succeed.
      bf.Serialize(stream, selection_list);
      ArchiveBytes = stream.ToArray();
    }

    public bool ReadNamedSelectionsBool { get; set; }

    /// <summary>
    /// Restores named selections from ArchiveBytes, or, when there is no archive, copies selection
    /// membership onto imported objects. In the archive path, each stored selection whose Id is not
    /// already in the tree gets its child rows built and is appended. For the first stored
    /// selection that already exists, the imported objects go through SetSelectionCopy and the
    /// imported list is emptied. The archive is then set to null so the same bytes are not applied
    /// twice.
    /// </summary>
    public void ReadSavedNamedSelectionArray()
    {
      var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerial);
      if (doc == null)
      {
        return;
      }
      // if a byte array exists from ArchiveBytes
      if (ArchiveBytes != null && ArchiveBytes.Any())
      {
        // The binder is assigned before Deserialize, so type resolution during the read goes
        // through NamedSelectionsBinder.
        var bf = new BinaryFormatter { Binder = new NamedSelectionsBinder() };
        var ms = new MemoryStream(ArchiveBytes);
        var selection_list = bf.Deserialize(ms) as List<NamedSelection>;
        // A payload that is not a List<NamedSelection> returns here, leaving ArchiveBytes set and
        // event watching unchanged.
        if (selection_list == null)
        {
          return;
        }

        // One bitmap is looked up and shared by all restored parents.
        var small_named_selection_bitmap = Rhino.Resources.Assets.Rhino.Eto.Bitmaps.TryGet(Rhino.Resources.ResourceIds.NamedSelectionsObjectPng);
        // note - ForEach(i => ...) causes all kinds of 'record access errors'
        // select each named selection object
        foreach (var ns in selection_list)
        {
          // Reconstruct NsGridItem
          var grid_item = new NsGridItem
          {
            NamedSelection = ns,
            Bitmap = small_named_selection_bitmap
          };

          // Check if existing grid item
          var match = TreeGridCollection.OfType<NsGridItem>()
            .FirstOrDefault(c => c.NamedSelection.Id == ns.Id);

          // Id matching keeps repeated reads from duplicating selections. Example: the archive
          // holds A and B and the tree already holds A; only B is added, and A's turn handles the
          // imported ids.
          if (match == null)
          {
            CreateChildObjects(grid_item);
            TreeGridCollection.Add(grid_item);
          }
          else
          {
            // We've processed selection data from add,replace,modify and delete events before 
            // click, so only imported objects need processing
            foreach (var guid in g_imported_objects)
            {
              // FindId can return null. HasUserData returns false for null, so such ids are
              // skipped.
              var ro = doc.Objects.FindId(guid);

              if (!HasUserData(ro))
              {
                continue;
              }

              var user_data = ro.Attributes.UserData.Find(typeof(NamedSelectionsUserData)) as NamedSelectionsUserData;

              if (user_data != null)
              {
                SetSelectionCopy(ro, user_data);
              }
            }

            g_imported_objects.Clear();
          }
        }

        // done adding named selection info to gridview
        g_imported_objects.Clear();
        // Cleared so that RunStartupEvent and the idle pass do not load the same archive again.
        ArchiveBytes = null;
      }
      else
      {
        // In a file that does not already have named selection data, Import or reference will still allow us
        // to copy selection info over
        foreach (var guid in g_imported_objects)
        {
          // Without archive data, imported objects still carry their selection references.
          // SetSelectionCopy creates copy selections for those whose source is in the tree or the
          // deleted store.
          var ro = doc.Objects.FindId(guid);

          if (!HasUserData(ro))
          {
            continue;
          }

          NamedSelectionsUserData user_data = ro.Attributes.UserData.Find(typeof(NamedSelectionsUserData)) as NamedSelectionsUserData;

          // user data found
          if (user_data != null)
          {
            SetSelectionCopy(ro, user_data);
          }
        }

        g_imported_objects.Clear();
      }

      // Watching is switched on after every completed read; if it is already on,
      // WatchDocumentObjects returns without resubscribing.
      WatchDocumentObjects(true);
      ReadNamedSelectionsBool = false;
    }

    /// <summary>
    /// Update named selection portions of parent named selection that have changed as a result of add/modify events
    /// </summary>
    private void ProcessAddedObjects()
    {
      // Handles one batch of added and modified ids. Replaced ids have their entries re-flagged
      // against the current object and their parents rebuilt. Other ids that carry
      // NamedSelectionsUserData extend copy selections through SetSelectionCopy. Afterwards every
      // top-level ParentId is reset, emptied selections leave the tree, all pending lists are
      // cleared and the archive is rewritten.
      var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerial);
      if (doc == null)
      {
        return;
      }

      var all_objects = new List<Guid>();
      all_objects.AddRange(m_added_objects_list.Distinct());
      all_objects.AddRange(m_modified_objects_list.Distinct());

      foreach (var guid in all_objects)
      {
        var ro = doc.Objects.FindId(guid);

        if (ro != null)
        {
          NamedSelectionsUserData user_data;

          // object has been replaced
          if (m_replaced_objects_list.Contains(guid))
          {
            // A parent appears once for each place it holds the id, so it may be processed more
            // than once.
            var parent_items = NamedSelectionContainsGuid(guid);

            foreach (var parent in parent_items)
            {
              RemovePortionOfSelection(parent, guid);
              // add modified contribution back in if applicable
              CreateChildObjects(parent);
            }
          }
          // test for user data, which would indicate selections should be updated
          else if (HasUserData(ro))
          {
            user_data = ro.Attributes.UserData.Find(typeof(NamedSelectionsUserData)) as NamedSelectionsUserData;
            if (user_data != null)
            {
              SetSelectionCopy(ro, user_data);
            }
          }
        }
      }

      // SetSelectionCopy finds an existing copy target by a ParentId equal to the source
      // selection's Id. Giving every item a fresh Guid after the batch means copies made in this
      // batch gathered into one new selection, while the next batch of copies starts another.
      foreach (var item in TreeGridCollection.OfType<NsGridItem>())
      {
        // Cancel any 'copy' operations from another selection
        item.NamedSelection.ParentId = Guid.NewGuid();
      }

      // Removes selections whose counts dropped to zero; the archive is then rewritten from what
      // remains.
      ValidateSelections();
      m_added_objects_list.Clear();
      m_replaced_objects_list.Clear();
      m_modified_objects_list.Clear();
      SaveSelections();
    }

    /// <summary>
    ///   Returns the NsGridItem that contains the named selection object
    /// </summary>
    /// <param name="guid"></param>
    /// <returns></returns>
    private List<NsGridItem> NamedSelectionContainsGuid(Guid guid)
    {
      // Although the result is a list of parents, a parent is added once for a standard-object
      // match, once more for a grip match and once per sub-object type holding the id. Example: an
      // id held in the Curve type and in two sub-object types of selection A yields A three times.
      var parents = new List<NsGridItem>();

      foreach (var ns in TreeGridCollection.OfType<NsGridItem>().ToList())
      {
        var any_object_types = ns.NamedSelection.StandardObjectTypes.Select(s => s.Objects.Where(c => c.Id == guid))
          .Any(matches => matches.Any());

        if (any_object_types)
        {
          parents.Add(ns);
        }

        if (ns.NamedSelection.Grips.GripList.Any(g => g.Id == guid))
        {
          parents.Add(ns);
        }

        var test = ns.NamedSelection.SubObjects;

        parents.AddRange(test.Where(soo => soo.SubObjectChildren.Any(s => s.Id == guid))
          .Select(soo => ns));
      }
      return parents;
    }

    /// <summary>
    ///   Use previously defined selection as object selection criteria
    /// </summary>
    private void SetSelectionCopy(Rhino.DocObjects.RhinoObject ro, NamedSelectionsUserData userData)
    {
      // userData names the selections the original object belonged to and that object's id; ro is
      // the new object carrying the user data. For each referenced selection, the entries that
      // held the original id are duplicated for ro into a copy selection. The copy selection's
      // ParentId is the source Id, and it is created the first time it is needed.
      var named_selections = userData.NamedSelectionReferences;
      var original_object_id = userData.NamedSelectionObjectId;

      // test turning this back on using _InsertIntoBlock to change subobject selections of copies
      bool show_subd_message = false;


      foreach (var id in named_selections)
      {

        // The source is searched among live top-level items first and then among DeletedTreeItems.
        // An object copied from a selection that was emptied can therefore still recreate
        // membership.
        var source_selection = TreeGridCollection.OfType<NsGridItem>()
          .FirstOrDefault(c => c.NamedSelection.Id == id);

        // source selection not in the tree gridview, look in deleted selection types for the id
        if (source_selection == null && DeletedTreeItems.Any())
        {
          var deleted_selection = DeletedTreeItems.FirstOrDefault(c => c.NamedSelection.Id == id);

          if (deleted_selection != null)
            source_selection = deleted_selection;
        }

        if (source_selection != null)
        {
          var created_new_selection = false;
          // find copy_of parent, if not found create one
          var existing_selection_parent = TreeGridCollection.OfType<NsGridItem>()
            .FirstOrDefault(c => c.NamedSelection.ParentId == id);

          // existing_selection_parent stays null when a new copy parent is built below, which is
          // how the code later knows to add it to the tree.
          var new_selection_parent = existing_selection_parent;

          if (new_selection_parent == null)
          {
            // Example: copying from "Chairs" while "Chairs" is in the tree gives "Chairs - Copy",
            // or "Chairs - Copy (2)" if that name is taken too. A source found only in the deleted
            // store, with no live item of its name, gives the copy the name unchanged.
            var new_name = AutoGenerateSelectionName(source_selection.NamedSelection.Name);

            new_selection_parent = new NsGridItem
            {
              Bitmap = source_selection.Bitmap,
              NamedSelection = new NamedSelection
              {
                Name = new_name,
                ParentId = source_selection.NamedSelection.Id
              }
            };
          }

          var standard_object_list = new_selection_parent.NamedSelection.StandardObjectTypes;

          foreach (var soo in source_selection.NamedSelection.StandardObjectTypes)
          {
            // Each type that held the original object gets its own new NsStandardObject on the
            // copy, with the same LocalName and ObjectType, holding only ro.
            var has_match = soo.Objects.FirstOrDefault(c => c.Id == original_object_id);

            if (has_match != null)
            {
              var so = new NsGridChildObject
              {
                Id = ro.Id,
                ObjectType = ro.ObjectType,
                IsDeleted = ro.IsDeleted
              };

              var standard_object = new NsStandardObject
              {
                LocalName = soo.LocalName,
                ObjectType = soo.ObjectType
              };

              standard_object.Objects.Add(so);
              standard_object_list.Add(standard_object);
              created_new_selection = true;
            }
          }

          foreach (var soo in source_selection.NamedSelection.SubObjects)
          {
            // find all components of this sub-object types collection with a matching name
            var sub_object_references = soo.SubObjectChildren.Where(c => c.Id == original_object_id).ToList();

            if (sub_object_references.Any())
            {
              // Sub-object members are copied only when ro is a SubD. For any other type nothing
              // is copied for that entry, and the flag makes one warning print after all
              // selections are handled.
              if (ro.ObjectType != Rhino.DocObjects.ObjectType.SubD)
              {
                show_subd_message = true;
              }
              else
              {
                var so = new NsSubObject
                {
                  LocalName = soo.LocalName,
                  ComponentIndexType = soo.ComponentIndexType
                };

                // Each component index that referenced the original object is recreated for ro
                // with the same index and type.
                foreach (var sub_object_id in sub_object_references)
                {
                  var new_item = new NsGridChildObject
                  {
                    Id = ro.Id,
                    ObjectType = ro.ObjectType,
                    IsDeleted = ro.IsDeleted,
                    ComponentIndex = sub_object_id.ComponentIndex,
                    ComponentIndexType = sub_object_id.ComponentIndexType
                  };

                  switch (new_item.ComponentIndex.ComponentIndexType)
                  {
                    case Rhino.Geometry.ComponentIndexType.SubdVertex:
                    case Rhino.Geometry.ComponentIndexType.SubdEdge:
                    case Rhino.Geometry.ComponentIndexType.SubdFace:
                      {
                        // The component is marked deleted when the index no longer resolves on
                        // ro's SubD. If the geometry is not a SubD, continue skips this component
                        // and it is not added.
                        using (var subd = ro.Geometry as Rhino.Geometry.SubD)
                        {
                          if (subd == null)
                            continue;

                          var component = subd.ComponentFromComponentIndex(new_item.ComponentIndex);

                          new_item.IsDeleted = component == null || component.IsDeleted;
                        }
                        break;
                      }
                  }

                  // A copy parent that already has an entry for this component type receives the
                  // child there instead of in so.
                  var existing_type = new_selection_parent.NamedSelection.SubObjects
                    .FirstOrDefault(c => c.ComponentIndexType == sub_object_id.ComponentIndex.ComponentIndexType);

                  if (existing_type == null)
                  {
                    so.SubObjectChildren.Add(new_item);
                  }
                  else
                  {
                    existing_type.SubObjectChildren.Add(new_item);
                  }
                }


                new_selection_parent.NamedSelection.SubObjects.Add(so);
                created_new_selection = true;
              }
            }
          }

          // Only selections that actually received members are rebuilt and tagged on ro, and a
          // newly created one is appended to the tree.
          if (created_new_selection)
          {
            CreateChildObjects(new_selection_parent);
            // Records on ro which selections now include it, so copying ro later repeats the
            // process from this copy.
            SetNamedSelectionUserDataOnObject(ro, ref new_selection_parent);

            if (existing_selection_parent == null)
            {
              TreeGridCollection.Add(new_selection_parent);
            }
          }
        }
      }

      // Runs once after all references and removes any top-level selection whose count is zero.
      ValidateSelections();

      if (show_subd_message)
      {
        Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("Named Selection sub object copy not supported by one or more selected object types",2117));
      }
    }

    /// <summary>
    /// Builds the default name for a new selection: the localized word, a space, and a two-digit
    /// number equal to the count of items whose name starts with it, plus one. Example: with
    /// "Selection 01" and "Selection 02" present the result is "Selection 03"; an item renamed
    /// "Selection X" also counts.
    /// </summary>
    private string AutoGenerateSelectionName()
    {
      var name_str = Rhino.UI.Localization.LocalizeString("Selection",2101);
      var count = TreeGridCollection.OfType<NsGridItem>()
                    .Count(i => i.NamedSelection.Name.StartsWith(name_str)) + 1;

      return string.Format("{0} {1:D2}", name_str, count);
    }

    /// <summary>
    /// Returns originalName itself when no top-level item is named exactly that. Otherwise it
    /// returns the first free name among "&lt;name&gt; - Copy", "&lt;name&gt; - Copy (2)", "(3)"
    /// and so on, with Copy localized. Filtering by StartsWith first is enough, because every
    /// candidate begins with originalName.
    /// </summary>
    private string AutoGenerateSelectionName(string originalName)
    {
      var items = TreeGridCollection.OfType<NsGridItem>()
        .Where(c => c.NamedSelection.Name.StartsWith(originalName));

      // Materializes the query once, so the repeated counts below do not re-enumerate the tree.
      var grid_items = items as NsGridItem[] ?? items.ToArray();

      if (!grid_items.Any(c => c.NamedSelection.Name == originalName))
      {
        return originalName;

      }

      var copy_str = Rhino.UI.Localization.LocalizeString("Copy",2128);
      var next_available = originalName + " - " + copy_str;
      if (grid_items.Count(c => c.NamedSelection.Name == next_available) == 0)
      {
        return next_available;
      }

      // The numbered suffixes start at 2, after the plain copy name.
      var count = 2;

      while (true)
      {
        next_available = string.Format("{0} - {1} ({2})", originalName, copy_str, count);

        if (grid_items.Count(c => c.NamedSelection.Name == next_available) > 0)
        {
          count++;
        }
        else
        {
          break;
        }
      }

      return next_available;
    }

    /// <summary>
    /// True only when the object exists, has user data, and that user data includes a
    /// NamedSelectionsUserData entry. Callers that need the entry look it up again with Find.
    /// </summary>
    private static bool HasUserData(Rhino.DocObjects.RhinoObject ro)
    {
      if (ro == null)
      {
        return false;
      }

      if (!ro.Attributes.HasUserData)
      {
        return false;
      }

      using (var user_data = ro.Attributes.UserData.Find(typeof(NamedSelectionsUserData)) as NamedSelectionsUserData)
      {
        if (user_data == null)
        {
          return false;
        }

      }

      return true;
    }

    /// <summary>
    /// Stand in for refresh on add, delete and modify object events (not replace object)
    /// </summary>
    private void ProcessDocumentUpdates()
    {
      // Re-evaluates every top-level selection against each modified id. Example: deleting the
      // only member of selection A flags it deleted, CreateChildObjects gives A an ItemCount of 0,
      // and ValidateSelections moves A to DeletedTreeItems. Undoing the delete queues the same id;
      // RestoreDeletedParentItems puts A back, and the loop below recounts it to 1 in the same
      // pass.
      var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerial);
      if (doc == null)
      {
        return;
      }

      foreach (var guid in m_modified_objects_list)
      {
        // Restoring comes first, so a reinstated item is included in the loop over the tree that
        // follows.
        RestoreDeletedParentItems(guid);

        foreach (var grid_item in TreeGridCollection.OfType<NsGridItem>())
        {
          // Every top-level item is checked, not only those holding the id;
          // RemovePortionOfSelection leaves items without a reference unchanged.
          RemovePortionOfSelection(grid_item, guid);
          CreateChildObjects(grid_item);
        }
      }

      ValidateSelections();
      m_modified_objects_list.Clear();
      SaveSelections();
    }

    /// <summary>
    /// 204 - work around for eto gridview limitation, which doesn't provide a way to remove individual items
    /// </summary>
    private void ValidateSelections()
    {
      // Moves top-level items whose ItemCount is zero from the tree into DeletedTreeItems, where
      // RestoreDeletedParentItems and SetSelectionCopy can still find them. Items are collected
      // first and removed afterwards, because removing from the collection while enumerating it
      // would break the enumeration.
      var deleted_items = new List<NsGridItem>();

      foreach (var o in TreeGridCollection)
      {
        if (o is NsGridItem { NamedSelection.ItemCount: 0 } c)
        {
          deleted_items.Add(c);
        }
      }

      foreach (var gi in deleted_items)
      {
        DeletedTreeItems.Add(gi);
        TreeGridCollection.Remove(gi);
      }

      if (TreeGridCollection.Any())
      {
        TreeGridCollection.Move(0, 0);
      }
      RefreshCollection();
    }

    /// <summary>
    /// Brings items back from DeletedTreeItems when id is referenced again. Deleted items are
    /// grouped by name: the standard-object and grip checks test the first item of each name, and
    /// the sub-object check tests the last item of each name if it has sub-objects. A sub-object
    /// child matches when its Id equals id or the Id of one of the object's sub-objects, and
    /// matched children are unflagged.
    /// </summary>
    private void RestoreDeletedParentItems(Guid id)
    {
      if (!DeletedTreeItems.Any())
      {
        return;
      }

      var restore_item = new List<NsGridItem>();
      // check for deleted standard objects, change is_deleted property to false and try to add back to list
      foreach (var gi in DeletedTreeItems.GroupBy(c => c.NamedSelection.Name)
                 .Select(c => c.FirstOrDefault())
                 .ToList()
                 .Where(c => c.NamedSelection.StandardObjectTypes.Exists(i => i.Objects.Any(j => j.Id == id))))
      {
        // Only the item's own flag is cleared here; its member flags are reset when the caller
        // then runs RemovePortionOfSelection.
        gi.NamedSelection.IsDeleted = false;

        restore_item.Add(gi);
      }

      // Restore items if this id is only referenced by a sub object
      var test = DeletedTreeItems.GroupBy(c => c.NamedSelection.Name)
        .Select(c => c.LastOrDefault())
        .Where(c => c.NamedSelection.SubObjects.Any()).ToList();

      if (test.Any())
      {
        // sub_objects stays null when the object is not found, so only direct id matches can
        // restore in that case.
        Rhino.DocObjects.RhinoObject[] sub_objects = null;
        var ro = Rhino.RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerial).Objects.FindId(id);
        if (ro != null)
        {
          sub_objects = ro.GetSubObjects();
        }
        foreach (var c in test)
        {
          var add_to_tree_view = false;

          foreach (var soo in c.NamedSelection.SubObjects)
          {
            // if test class for sub object child id is explicit
            foreach (var child in soo.SubObjectChildren)
            {
              if (child.Id == id)
              {
                child.IsDeleted = false;
                add_to_tree_view = true;
              }

              if (sub_objects != null && sub_objects.Any(i => i.Id == child.Id))
              {
                child.IsDeleted = false;
                add_to_tree_view = true;
              }
            }
          }

          if (add_to_tree_view)
          {
            c.NamedSelection.IsDeleted = false;
            restore_item.Add(c);
          }
        }
      }


      foreach (var grid_item in DeletedTreeItems.GroupBy(c => c.NamedSelection.Name)
                 .Select(c => c.FirstOrDefault())
                 .ToList()
                 .Where(c => c.NamedSelection.Grips.GripList.Exists(i => i.Id.Equals(id))))
      {
        grid_item.NamedSelection.IsDeleted = false;

        restore_item.Add(grid_item);
      }

      // restore items from tree view and reset is_deleted property
      foreach (var gridItem in restore_item)
      {
        // An item matched by more than one check is in restore_item twice; the Contains tests make
        // the second pass a no-op.
        if (DeletedTreeItems.Contains(gridItem))
        {
          DeletedTreeItems.Remove(gridItem);
        }

        if (!TreeGridCollection.Contains(gridItem))
        {
          // TreeIndex is clamped to the current count. Example: TreeIndex 5 with two items in the
          // tree inserts at index 2, the end.
          TreeGridCollection.Insert(Math.Min(gridItem.NamedSelection.TreeIndex, TreeGridCollection.Count), gridItem);
        }
      }
    }

    /// <summary>
    ///   Decouple changed and deleted objects from parent named selection object
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="id"></param>
    private void RemovePortionOfSelection(NsGridItem parent, Guid id)
    {
      // Sets the IsDeleted flags of the parent's members that refer to id, based on the object's
      // current state. Counts change only when the caller runs CreateChildObjects afterwards. A
      // missing or deleted object flags every matching member deleted. Any exception is reported
      // and swallowed, which can leave the flags partly updated.
      try
      {
        var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerial);
        if (doc == null)
        {
          return;
        }
        var ro = doc.Objects.FindId(id);
        // Test if object doesn't exist anymore
        var deleted = ro == null || ro.IsDeleted;

        if (parent == null)
        {
          return;
        }

        if (parent.NamedSelection.StandardObjectTypes != null && parent.NamedSelection.StandardObjectTypes.Any())
        {
          if (parent.NamedSelection.StandardObjectTypes.Any())
          {
            // Assumption being made ... the standard object can be either MATCHED or it can't.  MATCHING is currently one to one
            // this could be an issue down the road.  Using SelectMany to generate a list from where the object guid = id
            // where previously it generated a NsStandardObject for each matching guid
            var found_standard_objects = parent.NamedSelection.StandardObjectTypes.SelectMany(c => c.Objects.Where(i => i.Id == id))
              .ToList();

            if (found_standard_objects.Any())
            {
              foreach (var so in found_standard_objects)
              {
                if (so.Id == id)
                {
                  // Standard members simply mirror whether the object is gone.
                  so.IsDeleted = deleted;
                }
              }
            }
          }
        }

        if (parent.NamedSelection.Grips?.GripList != null)
        {
          if (parent.NamedSelection.Grips.GripList.Any())
          {
            var matches = parent.NamedSelection.Grips.GripList
              .Where(i => i.Id.Equals(id))
              .ToList();

            if (matches.Any())
            {
              // Get the count of grips
              var grip_count = 0;
              // For a live object, grips are compared by index with the number of grips it has
              // now. Example: 8 recorded grips on an object now showing 4 flags indexes 4 to 7
              // deleted and 0 to 3 live; a null result from GetGrips counts as 0.
              if (!deleted)
              {
                // if it's deleted, it doesn't have any children
                grip_count = ro.GetGrips()?.Length ?? 0;
              }


              foreach (var c in matches)
              {
                if (deleted)
                {
                  c.IsDeleted = true;
                }
                else
                {
                  c.IsDeleted = c.GripIndex >= grip_count;
                }
              }
            }
          }
        }
        
        if (parent.NamedSelection.SubObjects != null)
        {
          if (parent.NamedSelection.SubObjects.Any())
          {
            var subDOlist = ro?.GetSubObjects();
            var cp_list = parent.NamedSelection.SubObjects
              .Where(i => i.SubObjectChildren.Exists(c => c.Id.Equals(id))).ToArray();


            if (cp_list.Any())
            {

              foreach (var cp in cp_list)
              {
                foreach (var c in cp.SubObjectChildren.Where(i => i.Id.Equals(id)).ToArray())
                {
                  if (deleted)
                  {
                    c.IsDeleted = true;
                  }
                  else
                  {
                    // For a live object the flag is cleared first, and some component types then
                    // get a closer check.
                    if (c.IsDeleted)
                      c.IsDeleted = false;

                    // For certain component types, double check to see if this item is really deleted even though the parent guid is valid
                    switch (c.ComponentIndex.ComponentIndexType)
                    {
                      case Rhino.Geometry.ComponentIndexType.SubdVertex:
                      case Rhino.Geometry.ComponentIndexType.SubdEdge:
                      case Rhino.Geometry.ComponentIndexType.SubdFace:
                        {
                          using (var subd = ro.Geometry as Rhino.Geometry.SubD)
                          {
                            // continue moves on to the next child when the geometry is not a SubD,
                            // leaving the flag cleared.
                            if (subd == null)
                              continue;

                            var component = subd.ComponentFromComponentIndex(c.ComponentIndex);
                            // Example: a SubD face whose index no longer resolves, or resolves to
                            // a deleted component, stays flagged.
                            c.IsDeleted = component == null || component.IsDeleted;
                          }
                          break;
                        }

                      case Rhino.Geometry.ComponentIndexType.BrepFace:
                        if (subDOlist == null)
                        {
                          c.IsDeleted = true;
                        }
                        else
                        {
                          // Brep faces are judged by count: face index 3 with three sub-objects is
                          // flagged, while index 2 is not.
                          c.IsDeleted = c.ComponentIndex.Index >= subDOlist.Length;
                        }
                        break;
                    }
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        Rhino.Runtime.HostUtils.DebugString("Exception caught during NamedSelectionViewModel RemovePortionOfSelection");
        Rhino.Runtime.HostUtils.ExceptionReport(e);
      }
    }

    /// <summary>
    /// Group NsGrid object selection by type
    /// </summary>
    /// <param name="nsParent"></param>
    private void SortStandardObjectsByType(NamedSelection nsParent)
    {
      var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerial);
      if (doc == null)
      {
        return;
      }

      // get all objects for this named selection group
      var object_type_list = nsParent.StandardObjectTypes.SelectMany(object_type => object_type.Objects, (object_type, obj) => obj.Id).ToList();

      nsParent.StandardObjectTypes.Clear();
      foreach (var guid in object_type_list)
      {
        var ro = doc.Objects.FindId(guid);
        if (ro != null)
        {
          var object_type_local = nsParent.StandardObjectTypes.FirstOrDefault(i => i.ObjectType == ro.ObjectType);
          if (object_type_local == null)
          {
            // didn't find this object type, make a new one
            var new_object_type = new NsStandardObject
            {
              LocalName = ro.ShortDescription(false),
              ObjectType = ro.ObjectType
            };

            new_object_type.Objects.Add(new NsGridChildObject(ro.Id));

            nsParent.StandardObjectTypes.Add(new_object_type);
          }
          else
          {
            // found this object type
            object_type_local.Objects.Add(new NsGridChildObject(ro.Id));
          }
        }
      }
    }

    /// <summary>
    /// Force refresh of TreeGridItemCollection - not sure how to call this without giving property a new value
    /// </summary>
    public void RefreshCollection()
    {
      //Protect against calling before the UI is generated
      if (!DrawingEnabled)
        return;

      // The string must match the TreeGridCollection property name exactly for bound views to
      // re-read the collection.
      RaisePropertyChanged("TreeGridCollection");
    }

    /// <summary>
    /// Called by 'copy' method
    /// </summary>
    /// <param name="ro"></param>
    /// <param name="nsGridItem"></param>
    void SetNamedSelectionUserDataOnObject(Rhino.DocObjects.RhinoObject ro, ref NsGridItem nsGridItem)
    {
      // Replaces ro's NamedSelectionsUserData with a new entry. The entry holds ro's own id as
      // NamedSelectionObjectId, and as references every top-level selection that already holds the
      // object plus nsGridItem's selection. Example: an object in A and B added to new selection C
      // stores {A, B, C}. Distinct drops repeats, such as C being found in the tree and added
      // again.
      var object_id = ro.Id;
      // Create user data
      var user_data = new NamedSelectionsUserData
      {
        NamedSelectionObjectId = object_id
      };

      // Only the tree is searched, so a selection not yet added to it is included only through the
      // explicit Add below.
      var named_selection_refs = GetNamedSelectionObjectReferences(object_id);

      named_selection_refs.Add(nsGridItem.NamedSelection.Id);

      var named_selection_ids = named_selection_refs.Distinct();

      user_data.NamedSelectionReferences = named_selection_ids;

      NamedSelectionsUserData old_user_data = ro.Attributes.UserData.Find(typeof(NamedSelectionsUserData)) as NamedSelectionsUserData;
      if (old_user_data != null)
      {
        ro.Attributes.UserData.Remove(old_user_data);
        ro.CommitChanges();
      }

      ro.Attributes.UserData.Add(user_data);
    }

    public void CreateNamedSectionButtonClick(string selectionName, Rhino.Commands.RunMode mode, bool replaceExisting, Eto.Forms.Control parent = null)
    {
      // Use the doc being watched
      var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerial);

      // If null, 'create named selection' ui was invoked from a model sidebar
      if (DocumentRuntimeSerial == 0)
        doc = Rhino.RhinoDoc.ActiveDoc;

      if (doc == null)
      {
        return;
      }

      // Lights are included here, unlike the enumeration done after opening a file, so selected
      // lights can be recorded.
      var all_objects = doc.Objects.GetObjectList(new Rhino.DocObjects.ObjectEnumeratorSettings
      {
        NormalObjects = true,
        IncludeGrips = true,
        ReferenceObjects = true,
        IncludeLights = true
      });

      var normalObjects = all_objects.Where(i => i.IsSelected(true) > 0)
        .ToList();

      if (!normalObjects.Any())
      {
        Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("No selected objects found", 2156));
        return;
      }

      // don't allow selections to be created while in block edit mode
      if (normalObjects.Select(ro => ro.Attributes.GetUserStrings().AllKeys.Where(c => c.Contains("$temp_object$")))
        .Any(strings => strings.Any()))
      {
        // Recording is refused if any selected object has a user string key containing
        // $temp_object$.
        Rhino.RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("Please exit Block Edit before recording selections", 2216));
        return;
      }


      if (string.IsNullOrEmpty(selectionName))
      {
        var default_text = AutoGenerateSelectionName();

        // With exactly one selected row, the default becomes that row's name for a top-level row,
        // or its parent's name for a child row. Saving again then targets the existing selection.
        if (SelectedRows != null && SelectedRows.Count() == 1 && SelectedItem != null)
        {
          if (SelectedItem is NsGridItem single_selection)
          {
            if (single_selection.Parent == null)
            {
              default_text = single_selection.NamedSelection.Name;
            }
            else
            {
              if (single_selection.Parent is NsGridItem parent_named_selection)
              {
                default_text = parent_named_selection.NamedSelection.Name;
              }
            }
          }
        }

        var string_box = new Rhino.UI.Forms.StringBoxDialog(Rhino.UI.Localization.LocalizeString("Save Named Selection",2102),
         Rhino.UI.Localization.LocalizeString("Save named selection as:",2103), false)
        { Value = default_text };

        // Labels in the dialog's first TableLayout are left-aligned before it is shown.
        var table = string_box.Controls.OfType<Eto.Forms.TableLayout>()
            .FirstOrDefault();

        if (table != null)
        {
          foreach (var c in table.Controls.OfType<Eto.Forms.Label>().ToList())
          {
            c.TextAlignment = Eto.Forms.TextAlignment.Left;
          }
        }

        // Cancelling the dialog ends the call without changes, and an empty entry falls back to
        // the default text.
        if (!string_box.ShowModal(parent ?? Rhino.UI.RhinoEtoApp.MainWindow))
          return;

        if (string.IsNullOrEmpty(string_box.Value))
          string_box.Value = default_text;

        selectionName = string_box.Value;
      }

      //Configure replace dialog - if it will be used.
      var replace_dialog = new ViewModels.ReplaceSelectionDialog(selectionName);

      //Check if selection group with name already exists
      var existing_group = TreeGridCollection.OfType<NsGridItem>()
      .FirstOrDefault(c => string.Equals(c.NamedSelection.Name, selectionName, StringComparison.InvariantCultureIgnoreCase));

      if (existing_group != null)
      {
        NsDialogResult replace_dialog_result;
        // Scripted runs do not show the dialog. replaceExisting set picks Replace and unset picks
        // Append, so Cancel only comes from the dialog.
        if (mode == Rhino.Commands.RunMode.Interactive)
        {
          replace_dialog.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
          replace_dialog_result = replace_dialog.Result;
        }
        else
        {
          replace_dialog_result = replaceExisting 
              ? NsDialogResult.Replace 
              : NsDialogResult.Append;
        }

        switch (replace_dialog_result)
        {
          case ViewModels.NsDialogResult.Cancel:
            return;
          case ViewModels.NsDialogResult.Append: //Append
            AddObjectsToNamedSelection(normalObjects, ref existing_group);
            CreateChildObjects(existing_group);
            break;
          case ViewModels.NsDialogResult.Replace: //Replace
            // Replace empties all three member lists before adding, so the selection ends with
            // only the current objects.
            existing_group.NamedSelection.StandardObjectTypes.Clear();
            existing_group.NamedSelection.Grips.GripList.Clear();
            existing_group.NamedSelection.SubObjects.Clear();
            AddObjectsToNamedSelection(normalObjects, ref existing_group);
            CreateChildObjects(existing_group);
            break;
        }
      }
      else
      {
        var new_named_selection = new NsGridItem
        {
          NamedSelection = new NamedSelection { Name = selectionName },
          Bitmap = Rhino.Resources.Assets.Rhino.Eto.Bitmaps.TryGet(Rhino.Resources.ResourceIds.NamedSelectionsObjectPng)
        };

        AddObjectsToNamedSelection(normalObjects, ref new_named_selection);
        CreateChildObjects(new_named_selection);
        TreeGridCollection.Add(new_named_selection);
        // TreeIndex records the position that RestoreDeletedParentItems uses when the item is
        // later reinserted.
        new_named_selection.NamedSelection.TreeIndex = TreeGridCollection.IndexOf(new_named_selection);
      }

      RefreshCollection();
      // The document is flagged modified so the change counts as unsaved.
      doc.Modified = true;
    }

    /// <summary>
    ///   now with a 204 twist
    /// </summary>
    /// <param name="normalObjects">   </param>
    /// <param name="nsGridItem">      </param>
    private void AddObjectsToNamedSelection(List<Rhino.DocObjects.RhinoObject> normalObjects, ref NsGridItem nsGridItem)
    {
      // Normal Objects
      for (var i = 0; i < normalObjects.ToArray().Length; i++)
      {
        var ro = normalObjects.ToArray()[i];
        // The list was filtered to selected objects, so state 0 does not reach here.
        var select_type = ro.IsSelected(true);

        // 202 : object type, short name, list<guid>
        if (select_type == 1 || select_type == 2)
        {
          // 'Normal select'
          // --- SelectType ---
          // 0:  Not selected
          // 1:  Normal select
          // 2:  Object has some subobjects selected
          // 3:  Object has all subobjects selected

          if (ro.ObjectType == Rhino.DocObjects.ObjectType.Grip)
          {
            // The NS tool will allow Grip objects to influence selection.
            // GripObject implements CommonObject, so we can associate NamedSelectionsUserData
            var grip = ro as Rhino.DocObjects.GripObject;
            // A grip that is not a GripObject is skipped entirely, including the user data update
            // at the end of the loop.
            if (grip == null)
            {
              continue;
            }

            // ensure grip hasn't been added to existing group
            if (!nsGridItem.NamedSelection.Grips.GripList.Any(c => c.Id == grip.OwnerId && c.GripIndex == grip.Index))
            {
              // Grips are keyed by owner id and grip index, so the same grip picked twice is
              // stored once.
              nsGridItem.NamedSelection.Grips.LocalName = Rhino.UI.Localization.LocalizeString("Grips",2180);
              nsGridItem.NamedSelection.Grips.GripList.Add(new NsGridChildObject(grip.OwnerId, grip.Index, grip.GetGripType(), grip.Id));
            }
          }
          else
          {
            // 204 - check for existing selection type before adding new one
            var object_type = nsGridItem.NamedSelection.StandardObjectTypes.FirstOrDefault(i => i.ObjectType == ro.ObjectType && i.LocalName == ro.ShortDescription(false));

            // Standard members are grouped by object type together with the short description,
            // which becomes the child row name.
            if (object_type == null)
            {
              // create new type
              var reference = new NsStandardObject
              {
                LocalName = ro.ShortDescription(false),
                ObjectType = ro.ObjectType
              };

              reference.Objects.Add(new NsGridChildObject(ro.Id));

              nsGridItem.NamedSelection.StandardObjectTypes.Add(reference);
            }
            else
            {
              if (!object_type.Objects.Where(c => c.Id == ro.Id).Any(c => c.Id == ro.Id))
              {
                object_type.Objects.Add(new NsGridChildObject(ro.Id));
              }
            }
          }
        }
        else if (select_type == 3)
        {
          // 'Object + Sub Object select'
          // --- SelectType ---
          // 0:  Not selected
          // 1:  Normal select
          // 2:  Object has some subobjects selected
          // 3:  Object has all subobjects selected

          var component_index_list = ro.GetSelectedSubObjects();
          // Objects that report no selected components are skipped, without a user data update.
          if (component_index_list == null)
          {
            continue;
          }
          foreach (var component_index in component_index_list)
          {
            // test if sub object type has been added before
            var sub_object_local = nsGridItem.NamedSelection.SubObjects.FirstOrDefault(i => i.ComponentIndexType == component_index.ComponentIndexType);

            // Component entries are grouped by component index type, and the enum name becomes the
            // row name.
            if (sub_object_local == null)
            {
              var new_sub_object = new NsSubObject
              {
                ComponentIndexType = component_index.ComponentIndexType,
                LocalName = component_index.ComponentIndexType.ToString()
              };

              new_sub_object.SubObjectChildren.Add(new NsGridChildObject(ro.Id, component_index));
              nsGridItem.NamedSelection.SubObjects.Add(new_sub_object);
            }
            else
            {
              // 204 - check for existing selection member before adding new one
              if (!sub_object_local.SubObjectChildren.Where(c => c.Id == ro.Id).Any(c => c.Id == ro.Id && c.ComponentIndex.ComponentIndexType == component_index.ComponentIndexType && c.ComponentIndex.Index == component_index.Index))
              {
                sub_object_local.SubObjectChildren.Add(new NsGridChildObject(ro.Id, component_index));
              }
            }
          }
        }

        // Runs for every object that reaches this point, so the archive is rewritten once per
        // object rather than once per call.
        SetNamedSelectionUserDataOnObject(ro, ref nsGridItem);
        SaveSelections();
      }
    }

    /// <summary>
    /// Get Named Selection Parent guid for existing geometry - this set of data will be stored in user data
    /// </summary>
    /// <param name="objectId"></param>
    /// <returns></returns>
    private List<Guid> GetNamedSelectionObjectReferences(Guid objectId)
    {
      // Lists the Ids of top-level selections that contain objectId, checking standard members,
      // then grips, then sub-objects. The sub-object branch adds the Id once per matching child,
      // so a selection can appear several times; SetNamedSelectionUserDataOnObject removes repeats
      // with Distinct.
      var parent_list = new List<Guid>();

      // find the parent named selection of this guid, which doesn't need to be unique for the object
      foreach (var ns in TreeGridCollection.OfType<NsGridItem>())
      {
        var standard_match = ns.NamedSelection.StandardObjectTypes.Select(p => p.Objects.FirstOrDefault(c => c.Id == objectId)).Any(c => c != null);

        if (standard_match)
        {
          parent_list.Add(ns.NamedSelection.Id);
        }
        else if (ns.NamedSelection.Grips.GripList.Any(grip => grip.Id == objectId))
        {
          parent_list.Add(ns.NamedSelection.Id);
        }
        else
        {
          // check subobject types
          foreach (var so in ns.NamedSelection.SubObjects)
          {
            var sso_match = so.SubObjectChildren.Where(sso => sso.Id == objectId);

            foreach (var s in sso_match)
            {
              parent_list.Add(ns.NamedSelection.Id);
            }
          }
        }
      }

      return parent_list;
    }

    /// <summary>
    ///   Delete the selected named selections or the selected parts of them.
    /// </summary>
    public void DeleteNamedSelectionButtonClick()
    {
      // Works on a snapshot of SelectedItems inside one undo record. A top-level row is flagged
      // deleted and removed from the tree without going to DeletedTreeItems, so
      // RestoreDeletedParentItems cannot bring it back. A child row removes its shared type lists
      // or grips from the parent, the parent's children are rebuilt, and a parent left with no
      // children is removed too.
      if (SelectedItems == null) return;

      var list = new List<object>();
      list.AddRange(SelectedItems);

      if (!list.Any())
        return;

      var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerial);

      if (doc == null)
      {
        return;
      }

      // Enable recording of undo list: allow selection undo
      doc.UndoRecordingEnabled = true;
      using (new Rhino.RhinoDocUndoRecord(doc, Rhino.UI.Localization.LocalizeString("Named Selection Delete",2633)))
      {
        TreeGridUndoList.Add(TreeGridCollection);

        foreach (var item in list)
        {
          if (item is not NsGridItem tgi)
          {
            continue;
          }

          // 'Delete' a NamedSelection object by setting IsDeleted = true
          // Parent item
          if (tgi.Parent == null)
          {
            tgi.NamedSelection.IsDeleted = true;
            TreeGridCollection.Remove(tgi);
          }
          else
          {
            // Falls back to the row itself when the lookup in the parent's children finds nothing.
            var parent_item = (tgi.Parent as NsGridItem)?.Children.FirstOrDefault(i => i.Equals(tgi)) ?? tgi;

            if (parent_item != null)
            {
              if (parent_item is not NsGridItem ns_grid_item)
              {
                continue;
              }

              ns_grid_item.NamedSelection.IsDeleted = true;

              if (ns_grid_item.NamedSelection.SubObjects.Any())
              {
                // The child's NsSubObject is the same instance the parent holds, so Remove on the
                // parent's list finds it after its children are flagged.
                foreach (var c in ns_grid_item.NamedSelection.SubObjects.ToList())
                {
                  foreach (var ce in c.SubObjectChildren)
                  {
                    ce.IsDeleted = true;
                  }

                  (tgi.Parent as NsGridItem)?.NamedSelection.SubObjects.Remove(c);
                }
              }

              if (ns_grid_item.NamedSelection.StandardObjectTypes.Any())
              {
                foreach (var c in ns_grid_item.NamedSelection.StandardObjectTypes.ToList())
                {
                  (tgi.Parent as NsGridItem)?.NamedSelection.StandardObjectTypes.Remove(c);
                }
              }

              if (ns_grid_item.NamedSelection.Grips.GripList.Any())
              {
                foreach (var c in ns_grid_item.NamedSelection.Grips.GripList.ToList())
                {
                  c.IsDeleted = true;
                  (tgi.Parent as NsGridItem)?.NamedSelection.Grips.GripList.Remove(c);
                }
              }
              ((NsGridItem)tgi.Parent).Children.Remove(parent_item);
            }

            // Recounts after removal. Example: a parent with Curve and Grips rows that loses Curve
            // is rebuilt with only Grips; losing the last row leaves no children, and the parent
            // is removed.
            CreateChildObjects((NsGridItem)tgi.Parent);
            if (((NsGridItem)tgi.Parent)?.Children.Count == 0)
            {
              ((NsGridItem)tgi.Parent).NamedSelection.IsDeleted = true;
              TreeGridCollection.Remove((NsGridItem)tgi.Parent);
            }
          }
        }

        if (TreeGridCollection.Any())
        {
          RefreshCollection();
          TreeGridCollection.Move(0, 0);
        }
        // The archive is rewritten from the remaining top-level items.
        SaveSelections();
      }

      RefreshCollection();
    }

    /// <summary>
    /// Groups top-level items by lower-cased invariant name. Each value is a list, because several
    /// items can share a name.
    /// </summary>
    void BuildSelectionLookup()
    {
      SelectionLookup = TreeGridCollection.OfType<NsGridItem>()
        .GroupBy(c => c.NamedSelection.Name.ToLowerInvariant())
        .ToDictionary(g => g.Key, g => g.ToList());
    }

    /// <summary>
    /// Remove named selection from tree grid
    /// </summary>
    /// <param name="selectionName"></param>
    public void DeleteNamedSelection(string selectionName)
    {
      // Removes every top-level item whose name matches case-insensitively. Example: items named
      // "Parts" and "parts" with input "PARTS" are both removed, and the printed count is 2.
      BuildSelectionLookup();

      if (SelectionLookup == null)
        return;

      string selection_name = selectionName.ToLowerInvariant();
      if (!SelectionLookup.TryGetValue(selection_name, out List<NsGridItem> grid_item_list))
        return;

      foreach (var ns in grid_item_list)
      {
        TreeGridCollection.Remove(ns);
      }

      SelectionLookup.Remove(selection_name);

      var selection_string = Rhino.UI.Localization.LocalizeString("selections were removed",2157);
      Rhino.RhinoApp.WriteLine($"({grid_item_list.Count}) {selection_string}");

      // Force refresh
      RefreshCollection();
    }

    /// <summary>
    /// Turns the selected rows into one temporary NamedSelection and selects it in the document by
    /// running commands. A parent row contributes all its members. A child row contributes the
    /// standard types whose LocalName equals its name, or else the grips, or else the matching
    /// sub-object types. The SelectedRows setter calls this, so assigning SelectedRows changes the
    /// document selection.
    /// </summary>
    public void SelectNamedSelectionButtonClick()
    {
      if (SelectedItems == null)
        return;
      // create temp named selection set item, use a sub object item if it's available
      var test_instance = TestSelectNamedSelectionSet.Instance;
      var name_selection = SelNamedSelection.Instance;
      var temp_named_selection = new NamedSelection();
      foreach (var i in SelectedItems)
      {
        if (i is NsGridItem ns_grid_item)
        {
          // Select all NamedSelection children

          // User could select an NsGridItem that doesn't have a parent.  These object are covered.
          if (ns_grid_item.Expandable)
          {
            // Expandable rows are the parents, and they contribute every member list.
            temp_named_selection.StandardObjectTypes.AddRange(ns_grid_item.NamedSelection.StandardObjectTypes);
            temp_named_selection.Grips.GripList.AddRange(ns_grid_item.NamedSelection.Grips.GripList);
            temp_named_selection.SubObjects.AddRange(ns_grid_item.NamedSelection.SubObjects);
          }
          else if (ns_grid_item.Parent is NsGridItem)
          {
            var standard_objects = ns_grid_item.NamedSelection.StandardObjectTypes.Where(i => i.LocalName.Equals(ns_grid_item.NamedSelection.Name))
              .ToArray();

            if (standard_objects.Any())
            {
              temp_named_selection.StandardObjectTypes.AddRange(standard_objects);
            }
            else if (ns_grid_item.NamedSelection.Grips.GripList.Any())
            {
              temp_named_selection.Grips.GripList.AddRange(ns_grid_item.NamedSelection.Grips.GripList);
            }
            else
            {
              var sub_objects = ns_grid_item.NamedSelection.SubObjects.Where(i => i.LocalName.Equals(ns_grid_item.NamedSelection.Name))
                .ToArray();
              if (sub_objects.Any())
              {
                temp_named_selection.SubObjects.AddRange(sub_objects);
              }
            }
          }
        }
      }

      // Select
      //
      // 202 - do this for all objects in list
      var rhino_doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerial);
      // While a command is running, the selection is cleared by script; otherwise it is cleared
      // directly through the object table.
      if (Rhino.RhinoApp.InCommand >= 1)
      {
        Rhino.RhinoApp.RunScript("-_SelNone", false);
      }
      else
      {
        rhino_doc?.Objects?.UnselectAll();
      }
      rhino_doc?.Views?.Redraw();

      // select sub objects first - if grips are involved - they will fail silenty if they're selected before something else
      if (temp_named_selection.Grips.GripList.Any())
      {
        // The temporary selection is handed to the command through SelectionSetItem before the
        // script runs it by its English name. A second run is issued if a command is still active
        // after the first.
        test_instance.SelectionSetItem = temp_named_selection;
        Rhino.RhinoApp.RunScript(test_instance.EnglishName, false);
        if (Rhino.RhinoApp.InCommand >= 1)
        {
          Rhino.RhinoApp.RunScript(test_instance.EnglishName, false);
        }
      }
      // select standard objects
      name_selection.SelectionSetItem = temp_named_selection;
      Rhino.RhinoApp.RunScript(name_selection.EnglishName, false);

      if (Rhino.RhinoApp.InCommand >= 1)
      {
        Rhino.RhinoApp.RunScript(name_selection.EnglishName, false);
      }
    }

    /// <summary>
    /// Renames every top-level item whose name equals existingName, ignoring case, and prints how
    /// many were renamed. Example: "Parts" and "PARTS" with existingName "parts" both become
    /// newName, and 2 is printed.
    /// </summary>
    public void RenamedNamedSelection(string existingName, string newName)
    {
      if (!TreeGridCollection.Any())
      {
        return;
      }

      var named_selections = TreeGridCollection.OfType<NsGridItem>().Where(c => c.NamedSelection.Name.ToLowerInvariant().Equals(existingName.ToLowerInvariant()))
          .ToList();

      foreach (var ns in named_selections)
      {
        ns.NamedSelection.Name = newName;
      }

      RefreshCollection();

      var selection_string = Rhino.UI.Localization.LocalizeString("named selections were renamed",2158);
      Rhino.RhinoApp.WriteLine($"({named_selections.Count}) {selection_string}");
    }

    /// <summary>
    /// A plain name selects the matching top-level rows, which selects their objects through the
    /// SelectedRows setter. A name containing :: selects only the matching kind of member across
    /// all parents with the given name.
    /// </summary>
    public void SelectNamedSelections(string selectionName)
    {
      // If a named selection doesn't contain a '::' separator, it's selected entirely, including any sub objects.
      // Sub object selection is programatically selected by using /TestSelectNamedSelectionSet, which works on the subobject portion of a named selection
      if (!selectionName.Contains("::"))
      {
        var selection_parents = TreeGridCollection.OfType<NsGridItem>()
          .Where(c => c.NamedSelection.Name.ToLowerInvariant().Equals(selectionName.ToLowerInvariant()))
          .ToList();

        // Indexes are positions among the NsGridItem entries of the tree, in the same order as
        // selection_parents.
        var index_list = selection_parents.Select(ns => TreeGridCollection.OfType<NsGridItem>()
          .ToList()
          .IndexOf(ns)).Where(index => index >= 0).ToList();

        if (!index_list.Any())
          return;

        // SelectedItems must be set before SelectedRows, because the SelectedRows setter
        // immediately runs SelectNamedSelectionButtonClick on SelectedItems.
        SelectedItems = selection_parents;
        SelectedRows = index_list;

        var selection_string = Rhino.UI.Localization.LocalizeString("named selections were selected",2159);
        Rhino.RhinoApp.WriteLine($"({index_list.Count}) {selection_string}");

        return;
      }

      {
        // full toolbar test - expand the code
        /* example:
         * input string: parent::child
         * array 0 = parent string
         * array 1 = child string
         */

        // 'floating selection' event
        var split_args = selectionName.Split(new[] { "::" }, StringSplitOptions.None);

        if (!split_args.Any())
        {
          return;
        }

        // Example: "Chairs::Curve" gives parent "Chairs" and child "Curve"; "A::B::C" gives parent
        // A and child C; "Chairs::" has an empty last part and returns.
        var parent_selection = split_args.FirstOrDefault();

        var selection_parents = TreeGridCollection.OfType<NsGridItem>()
          .Where(c => c.NamedSelection.Name.ToLowerInvariant().Equals(parent_selection
            ?.ToLowerInvariant()));

        var child_selection = split_args.LastOrDefault();

        if (string.IsNullOrEmpty(child_selection))
        {
          return;
        }

        var temp_nsgs_item = new NsGridItem { NamedSelection = new NamedSelection() };

        foreach (var ns in selection_parents)
        {
          // Standard types, grips and sub-object types whose LocalName matches the child part,
          // ignoring case, are all collected. One child name can therefore pick members of several
          // kinds and from several parents.
          var so = ns.NamedSelection.StandardObjectTypes.Where(c => string.Equals(c.LocalName, child_selection, StringComparison.InvariantCultureIgnoreCase))
            .ToList();

          if (so.Any())
          {
            temp_nsgs_item.NamedSelection.StandardObjectTypes ??= new List<NsStandardObject>();

            temp_nsgs_item.NamedSelection.StandardObjectTypes.AddRange(so);
          }

          if (string.Equals(ns.NamedSelection.Grips.LocalName, child_selection, StringComparison.InvariantCultureIgnoreCase))
          {
            temp_nsgs_item.NamedSelection.Grips.GripList.AddRange(ns.NamedSelection.Grips.GripList);
          }

          var so_names = ns.NamedSelection.SubObjects.Where(c => string.Equals(c.LocalName, child_selection, StringComparison.InvariantCultureIgnoreCase))
            .ToList();

          if (so_names.Any())
          {
            temp_nsgs_item.NamedSelection.SubObjects ??= new List<NsSubObject>();

            temp_nsgs_item.NamedSelection.SubObjects.AddRange(so_names);
          }
        }

        // Make selection
        // this ... using rhinoapp is a bummer, but NG has a better solution.  At least we're warning users in the parent command line about object count changes
        var rhino_doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerial);
        // Clear selection
        rhino_doc?.Objects?.UnselectAll();

        rhino_doc?.Views?.Redraw();

        // This needs to be first because of modal commands that could be running
        if (temp_nsgs_item.NamedSelection.Grips.GripList.Any())
        {
          // Grips are handed over and selected first; the standard select command then runs on the
          // same temporary selection.
          TestSelectNamedSelectionSet.Instance.SelectionSetItem = temp_nsgs_item.NamedSelection;
          Rhino.RhinoApp.RunScript(TestSelectNamedSelectionSet.Instance.EnglishName, false);
        }


        SelNamedSelection.Instance.SelectionSetItem = temp_nsgs_item.NamedSelection;
        Rhino.RhinoApp.RunScript(SelNamedSelection.Instance.EnglishName, false);
      }
    }
    #endregion

    #region Properties & Backing Stores
    /// <summary>
    /// Plain storage; unlike SelectedRows, assigning it has no side effect.
    /// </summary>
    public IEnumerable<object> SelectedItems
    {
      get => m_selected_items;
        set => m_selected_items = value;
    }

    /// <summary>
    /// The getter is private, and every assignment triggers SelectNamedSelectionButtonClick, so
    /// callers set SelectedItems first.
    /// </summary>
    public IEnumerable<int> SelectedRows
    {
      private get => m_selected_rows;
        set
      {
        m_selected_rows = value;
        SelectNamedSelectionButtonClick();
      }
    }

    /// <summary>
    /// Stored through the base SetProperty. CreateNamedSectionButtonClick reads it for the default
    /// name, and NameEditable reads it for the editable check.
    /// </summary>
    public object SelectedItem
    {
      get => m_selected_item;
        set => SetProperty(value, ref m_selected_item);
    }

    // The 'Name' field can only be edited for named selection root elements
    public bool NameEditable
    {
      // Example: a top-level NsGridItem gives true; a child row, a non-NsGridItem object or null
      // gives false.
      get
      {
        if (SelectedItem == null)
        {
          return false;
        }

        if (SelectedItem is not NsGridItem { Parent: null })
        {
          return false;
        }
        return true;
      }
    }

    private IEnumerable<int> m_selected_rows;
    private object m_selected_item;
    /// <summary>
    /// True from BeginOpenDocument until NewDoc_Idle runs; while it is set, AddRhinoObject sends
    /// ids to g_imported_objects.
    /// </summary>
    private bool m_reading_doc;
    /// <summary>
    /// True while RhinoApp_Idle is attached, and checked before attaching it again.
    /// </summary>
    bool m_idle;
    IEnumerable<object> m_selected_items;
    /// <summary>
    /// Static, so all view model instances share one list of imported ids.
    /// </summary>
    static readonly List<Guid> g_imported_objects = new List<Guid>();
    /// <summary>
    /// BuildSelectionLookup rebuilds it at the start of each DeleteNamedSelection call.
    /// </summary>
    public Dictionary<string, List<NsGridItem>> SelectionLookup;

    #endregion

  }
}

/*
 * Mirrors the document's hatch pattern table into an observable list of HatchItem rows for a
 * document-properties page, and drives delete, import and rename from it. Construction stores the
 * page, loads the list (which first seeds any missing default patterns into the document) and then
 * wires the three commands. SelectedRow indexes HatchCollection and is shared by the enable flags
 * and every command; changing it raises change notices for CanDelete and CanRename. Delete and
 * rename write to the document at once, while imported rows wait in the list until OnApply matches
 * them to the table by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.UI.DialogPanels;
using Rhino.UI.Forms;
using Rhino.Runtime;

using System.Linq.Expressions;
using static Rhino.UI.Localization;
#pragma warning disable 1591

namespace Commands.UI.DocumentProperties
{
  class HatchViewModel : ViewModel
  {
    // Initiate members for the hatch view model
    bool m_can_delete;
    /// <summary>
    /// Starts at 0, so the flags and commands act on the first row until the view sets a selection.
    /// </summary>
    int m_selected_row;

    /// <summary>
    /// Page is set before loading so ParentWindow can resolve while dialogs are open; doc must not
    /// be null, because loading dereferences Document straight away. The commands ignore their
    /// parameter and always act on SelectedRow.
    /// </summary>
    public HatchViewModel(RhinoDoc doc, OptionsDialogPage page)
    {
      Page = page;
      // LoadHatchCollection replaces this instance, so rows are never added to this first
      // collection.
      HatchCollection = new ObservableCollection<HatchItem>();
      LoadViewModel(doc);

      DeleteCommand = new RelayCommand<object>(obj => DeleteButtonCommand());
      ImportCommand = new RelayCommand<object>(obj => ImportButtonCommand());
      RenameCommand = new RelayCommand<object>(obj => RenameButtonCommand());
    }

    /// <summary>
    /// Static, so every instance shares it and ParentWindow resolves from the page passed to the
    /// most recently constructed view model.
    /// </summary>
    static OptionsDialogPage Page { get; set; }
    static Window ParentWindow => RhinoEtoApp.DocumentPropertiesWindowForPage(Page);

    /// <summary>
    /// Also the reload path for OnActivate; each call rebuilds HatchCollection and resyncs the
    /// scale settings from the document.
    /// </summary>
    void LoadViewModel(RhinoDoc doc)
    {
      Document = doc;
      LoadHatchCollection();
    }

    #region Implemented Properties for Code Behind in Hatch Table

    bool m_can_rename;
    /// <summary>
    /// The getter recomputes the flag on every read and stores it without raising a notice. An
    /// out-of-range row needs no upper bound check: with 3 rows and SelectedRow 5, IsHatchInUse
    /// finds no row and returns false, then ElementAtOrDefault returns null and the flag is false.
    /// </summary>
    public bool CanRename
    {
      get
      {
        if (SelectedRow < 0)
        {
          m_can_rename = false;
          return m_can_rename;
        }

        if (HatchCollection.Count == 0)
        {
          m_can_rename = false;
          return m_can_rename;
        }

        if (IsHatchInUse())
        {
          m_can_rename = false;
          return m_can_rename;
        }

        var this_hatch = HatchCollection.ElementAtOrDefault(SelectedRow);
        if (this_hatch == null)
        {
          m_can_rename = false;
          return m_can_rename;
        }

        m_can_rename = this_hatch.CanRename;
        return m_can_rename;
      }
      set
      {
        // The row's own flag is updated only when SetProperty reports a change and the selected
        // row exists.
        if (!SetProperty(value, ref m_can_rename)) return;
        if (HatchCollection.ElementAtOrDefault(SelectedRow) == null) return;
        HatchCollection[SelectedRow].CanRename = value;
      }
    }

    /// <summary>
    /// Deletion requires a valid row whose own flag allows it and whose pattern no hatch object in
    /// the document uses.
    /// </summary>
    public bool CanDelete
    {
      get
      {
        if (SelectedRow < 0)
        {
          m_can_delete = false;
          return m_can_delete;
        }

        if (SelectedRow > HatchCollection.Count - 1)
        {
          m_can_delete = false;
          return m_can_delete;
        }

        if (HatchCollection.Count == 0)
        {
          m_can_delete = false;
          return m_can_delete;
        }

        var this_hatch = HatchCollection.ElementAtOrDefault(SelectedRow);
        if (this_hatch == null)
        {
          m_can_delete = false;
          return m_can_delete;
        }
        
        if (!this_hatch.CanDelete)
        {
          m_can_delete = false;
          return m_can_delete;
        }

        if (IsHatchInUse())
        {
          m_can_delete = false;
          return m_can_delete;
        }

        m_can_delete = true;
        return m_can_delete;
      }
      set
      {
        if (!SetProperty(value, ref m_can_delete)) return;
        if (HatchCollection.ElementAtOrDefault(SelectedRow) == null) return;
        HatchCollection[SelectedRow].CanDelete = value;
      }
    }

    bool m_enable_hatch_scaling = true;
    public bool EnableHatchScaling
    {
      // Reads the document when there is one; the backing field is used only without a document.
      get => Document?.ModelSpaceHatchScalingEnabled ?? m_enable_hatch_scaling;
      set
      {
        // The document is written and the notice raised even when SetProperty finds the value
        // unchanged.
        SetProperty(value, ref m_enable_hatch_scaling);
        if (Document == null) return;
        Document.ModelSpaceHatchScalingEnabled = m_enable_hatch_scaling;
        RaisePropertyChanged();
      }
    }
    
    double m_model_space_hatch_scale;
    public double ModelSpaceHatchScale
    {
      get => Document?.ModelSpaceHatchScale ?? m_model_space_hatch_scale;
      set
      {
        // The early return compares against the backing field, not the document value that the
        // getter reports.
        if (!SetProperty(value, ref m_model_space_hatch_scale)) return;
        if (Document != null)
          Document.ModelSpaceHatchScale = value;
      }
    }

    public int SelectedRow
    {
      get => m_selected_row;
      set
      {
        // Both enable flags are computed from the selection, so the view is told to re-read them
        // whenever it changes.
        if (!SetProperty(value, ref m_selected_row)) return;
        RaisePropertyChanged(nameof(CanDelete));
        RaisePropertyChanged(nameof(CanRename));
      }
    }

    RhinoDoc Document { get; set; }
    public ObservableCollection<HatchItem> HatchCollection { get; set; }

    /// <summary>
    /// Scans every hatch object and returns true as soon as one uses the selected row's pattern
    /// index. Hatches whose pattern index matches no row are skipped first. With no valid
    /// selection, ElementAtOrDefault yields null and the result is false.
    /// </summary>
    bool IsHatchInUse()
    {
      var objects_with_hatches = Document.Objects.FindByObjectType(ObjectType.Hatch);
      foreach (var hatch_object in objects_with_hatches)
      {
        if (!(hatch_object.Geometry is Rhino.Geometry.Hatch hatch))
          continue;

        // Check if hatch is using this hatch pattern
        if (HatchCollection.FirstOrDefault(c => c.HatchPattern.Index == hatch.PatternIndex) == null)
          continue;

        var hatch_item = HatchCollection.ElementAtOrDefault(SelectedRow);
        if (hatch_item != null)
          if (hatch.PatternIndex == hatch_item.HatchPattern.Index)
            return true;
      }
      return false;
    }

    /// <summary>
    /// Looks up each of the nine built-in defaults by name and adds only the missing ones. Load and
    /// apply both call it, so a deleted default comes back the next time either runs.
    /// </summary>
    void AddDefaultHatchesToHatchTable()
    {
   
      // Add the default hatch pattern solid in if it is not already added
      var default_solid = Document.HatchPatterns.FindName(HatchPattern.Defaults.Solid.Name);
      if (default_solid == null)
        Document.HatchPatterns.Add(HatchPattern.Defaults.Solid);

      // Add the default hatch pattern hatch1 in if it is not already added
      var default_hatch1 = Document.HatchPatterns.FindName(HatchPattern.Defaults.Hatch1.Name);
      if (default_hatch1 == null)
        Document.HatchPatterns.Add(HatchPattern.Defaults.Hatch1);

      // Add the default hatch pattern hatch2 in if it is not already added
      var default_hatch2 = Document.HatchPatterns.FindName(HatchPattern.Defaults.Hatch2.Name);
      if (default_hatch2 == null)
        Document.HatchPatterns.Add(HatchPattern.Defaults.Hatch2);

      // Add the default hatch pattern hatch3 in if it is not already added
      var default_hatch3 = Document.HatchPatterns.FindName(HatchPattern.Defaults.Hatch3.Name);
      if (default_hatch3 == null)
        Document.HatchPatterns.Add(HatchPattern.Defaults.Hatch3);

      // Add the default hatch pattern dash in if it is not already added
      var default_dash = Document.HatchPatterns.FindName(HatchPattern.Defaults.Dash.Name);
      if (default_dash == null)
        Document.HatchPatterns.Add(HatchPattern.Defaults.Dash);

      // Add the default hatch pattern grid in if it is not already added
      var default_grid = Document.HatchPatterns.FindName(HatchPattern.Defaults.Grid.Name);
      if (default_grid == null)
        Document.HatchPatterns.Add(HatchPattern.Defaults.Grid);

      // Add the default hatch pattern grid60 in if it is not already added
      var default_grid60 = Document.HatchPatterns.FindName(HatchPattern.Defaults.Grid60.Name);
      if (default_grid60 == null)
        Document.HatchPatterns.Add(HatchPattern.Defaults.Grid60);

      // Add the default hatch pattern plus in if it is not already added
      var default_plus = Document.HatchPatterns.FindName(HatchPattern.Defaults.Plus.Name);
      if (default_plus == null)
        Document.HatchPatterns.Add(HatchPattern.Defaults.Plus);

      // Add the default hatch pattern squares in if it is not already added
      var default_squares = Document.HatchPatterns.FindName(HatchPattern.Defaults.Squares.Name);
      if (default_squares == null)
        Document.HatchPatterns.Add(HatchPattern.Defaults.Squares);
    }

    /// <summary>
    /// Defaults are seeded before the table is read, so they appear as rows. Deleted table entries
    /// are skipped, and every row starts as deletable and renamable whatever its reference or
    /// system status.
    /// </summary>
    void LoadHatchCollection()
    {
      HatchCollection = new ObservableCollection<HatchItem>();

      AddDefaultHatchesToHatchTable();

      var hatch_table = Document.HatchPatterns;
      foreach (var hatch_item in hatch_table.Where(c => !c.IsDeleted))
      {
        HatchCollection.Add(new HatchItem
        {
          HatchPattern = hatch_item,
          Name = hatch_item.Name,
          CanDelete = true,
          CanRename = true
        });
      }

      // Assigning through the setters refreshes the backing fields; the EnableHatchScaling setter
      // also writes the value back to the document and raises its notice.
      ModelSpaceHatchScale = Document.ModelSpaceHatchScale;
      EnableHatchScaling = Document.ModelSpaceHatchScalingEnabled;
    }

    /// <summary>
    /// Returns 1 for Yes, 2 for Yes to All, 3 for No, and 0 for No to All, Cancel, or closing the
    /// window any other way, since btnselection starts at 0.
    /// </summary>
    static int ImportHatchNameConflictDialog(HatchItem newHatch, HatchItem oldHatch)
    {
      var dlg = new BaseDialog { Padding = new Padding(2, 2), Title = LocalizeString("Import Hatch Patterns", 1814) };

      // Hides BaseDialog's built-in buttons so only the custom row of five buttons appears.
      foreach (var button in dlg.Children.OfType<Button>())
        button.Visible = false;

      var documentHatch = LocalizeString("Document Hatch Pattern", 1815);
      var importedHatch = LocalizeString("Imported Hatch Pattern", 1816);
      var format_str = string.Format(LocalizeString("A hatch pattern named {0} already exists.\nDo you want to replace it with a new definition?", 1858), oldHatch.Name);

      var items = new StackLayout
      {
        Orientation = Orientation.Vertical,
        Items = {
          new StackLayoutItem(new Label { Text = format_str, }, false),
        },
      };
      var text = new StackLayout
      {
        Orientation = Orientation.Vertical,
        HorizontalContentAlignment = HorizontalAlignment.Left,
        Items = { items },
        Padding = new Padding(6, 4, 0, 6),
      };

      var drawingArea = new StackLayout
      {
        Orientation = Orientation.Vertical,
        HorizontalContentAlignment = HorizontalAlignment.Center,
        Spacing = 4,
        Padding = new Padding(4, 4, 4, 0),
      };

      // Both preview panels share this 406 by 70 size so the document and imported patterns are
      // drawn side by side at the same scale.
      var h = new Size(100 + 206 + 100, 70);
      var drawing_panel_old = new Panel
      {
        Size = h,
        Content = new DrawHatchPattern(oldHatch.HatchPattern)
      };
      var drawing_panel_new = new Panel
      {
        Size = h,
        Content = new DrawHatchPattern(newHatch.HatchPattern) { Size = h },
      };

      drawingArea.Items.Add(documentHatch + " " + oldHatch.Name);
      drawingArea.Items.Add(drawing_panel_old);
      drawingArea.Items.Add(importedHatch + " " + newHatch.Name);
      drawingArea.Items.Add(drawing_panel_new);

      var btnselection = 0;

      var btnYes = new Button { Text = LocalizeString("Yes", 1820) };
      btnYes.Click += (sender, args) => { btnselection = 1; dlg.Close(); };

      var btnYesAll = new Button { Text = LocalizeString("Yes to All", 1821) };
      btnYesAll.Click += (sender, args) => { btnselection = 2; dlg.Close(); };
      // Enter chooses Yes to All, and Escape goes through the abort button to Cancel, which
      // returns 0.
      dlg.DefaultButton = btnYesAll;

      var btnNo = new Button { Text = LocalizeString("No", 1822) };
      btnNo.Click += (sender, args) => { btnselection = 3; dlg.Close(); };

      var btnNoAll = new Button { Text = LocalizeString("No to All", 1823) };
      btnNoAll.Click += (sender, args) => { btnselection = 0; dlg.Close(); };

      var btnCancel = new Button { Text = LocalizeString("Cancel", 1824) };
      btnCancel.Click += (sender, args) => { btnselection = 0; dlg.Close(); };
      dlg.AbortButton = btnCancel;



      var buttonPanel = new StackLayout
      {
        Orientation = Orientation.Horizontal,
        Items = { btnYes, btnYesAll, btnNo, btnNoAll, btnCancel },
        Spacing = 4
      };
      drawingArea.Items.Add(buttonPanel);

      var layout = new StackLayout
      {
        Orientation = Orientation.Vertical,
        Items =
        {
          text,
          drawingArea,
        },
        Spacing = 4,
        Padding = new Padding(4, 4),
      };

      dlg.Content = layout;

      // Because we are using Rhino.UI.Forms.BaseDialog, we do not get access
      // to the Page property. So we have to pull up the parent of the HatchViewModel
      // in some roundabout fashion.
      // NOTE: ParentWindow is an static member accessor.
      dlg.ShowModal(ParentWindow);
      return btnselection;
    }

    /// <summary>
    /// Reference or system patterns cannot be deleted, and system patterns cannot be renamed;
    /// ImportButtonCommand applies these flags to imported rows.
    /// </summary>
    HatchItem CreateHatchItem(HatchPattern h)
    {
      var item = new HatchItem();
      item.Name = h.Name;
      item.HatchPattern = h;

      item.CanDelete = true;
      if (h.IsReference || h.IsSystemComponent)
        item.CanDelete = false;

      item.CanRename = !h.IsSystemComponent;

      return item;
    }

    #endregion

    #region Button Commands

    public System.Windows.Input.ICommand RenameCommand { get; set; }
    
    public System.Windows.Input.ICommand DeleteCommand { get; set; }
    
    public System.Windows.Input.ICommand ImportCommand { get; set; }

    /// <summary>
    /// Removes the selected row and deletes its pattern from the document. The deletion is skipped
    /// when any hatch object still uses it. Exceptions are reported rather than thrown back into
    /// the UI.
    /// </summary>
    void DeleteButtonCommand()
    {
      try
      {
        if (SelectedRow < 0 || SelectedRow >= HatchCollection.Count) return;
        var selected_hatch = HatchCollection.ElementAtOrDefault(SelectedRow);
        if (selected_hatch == null) return;

        HatchPattern hatch_to_purge = null;

        // Find the hatch with corresponding HatchPattern
        foreach (var hatch in Document.HatchPatterns)
        {
          if (hatch == selected_hatch.HatchPattern)
          {
            hatch_to_purge = hatch;
            continue;
          }
          if (hatch.Index == selected_hatch.HatchPattern.Index)
          {
            hatch_to_purge = hatch;
            continue;
          }
        }

        // Not allowed to delete hatch if it is in use
        var objects_with_hatches = Document.Objects.FindByObjectType(ObjectType.Hatch);
        foreach (var hatch_object in objects_with_hatches)
        {
          var hatch = hatch_object.Geometry as Rhino.Geometry.Hatch;
          if (hatch == null) continue;
          // Returning here leaves both the row and the document untouched.
          if (hatch.PatternIndex == selected_hatch.HatchPattern.Index)
            return;
        }

        // The row is removed from the list whenever it is found, and the document pattern below is
        // deleted as well.
        var index = HatchCollection.IndexOf(selected_hatch);
        if (index >= 0)
          HatchCollection.RemoveAt(index);

        if (hatch_to_purge != null)
        {
          // Wrapping the delete in an undo record makes it undoable as one step labelled with the
          // pattern name.
          using (var undo = new RhinoDocUndoRecord(Document, $"{LocalizeString("Delete", 2618)} {hatch_to_purge.Name}") )
          {
            Document.HatchPatterns.Delete(hatch_to_purge.Index);
          }
        }

        RaisePropertyChanged(nameof(HatchCollection));
      }
      catch (Exception ex)
      {
        Rhino.Runtime.HostUtils.DebugString("Exception caught during hatch button delete");
        Rhino.Runtime.HostUtils.ExceptionReport(ex);
      }
    }

    /// <summary>
    /// Reads patterns from the chosen files and lets the user check which ones to keep. It resolves
    /// name clashes against the current rows and appends the accepted rows, which are staged here
    /// and written to the document by OnApply.
    /// </summary>
    void ImportButtonCommand()
    {
      try
      {
        var openFileDialog = new OpenFileDialog
        {
            MultiSelect = true,
            Title = LocalizeString("Import Hatch Pattern", 1825),
            Filters =
            {
                new FileFilter { Name = LocalizeString("Rhino 3D Models (*.3dm)", 1793), Extensions = new[] { LocalizeString("*.3dm", 1794) } },
                new FileFilter { Name = LocalizeString("Hatch Pattern Files (*.pat)", 1826), Extensions = new[] { LocalizeString("*.pat", 1827) } },
                new FileFilter { Name = LocalizeString("Supported Files (*.*)", 1798), Extensions = new[] { LocalizeString("*.pat", 1828), LocalizeString("*.3dm", 1801) } },
            },
            CurrentFilterIndex = 2
        };

        // Because we are using Rhino.UI.Forms.BaseDialog, we do not get access
        // to the Page property. So we have to pull up the parent of the HatchViewModel
        // in some roundabout fashion.
        // NOTE: ParentWindow is an static member accessor.
        var fileResult = openFileDialog.ShowDialog(ParentWindow);
        if (fileResult != DialogResult.Ok)
          return;

        if (!openFileDialog.Filenames.Any())
          return;

        if (!File.Exists(openFileDialog.FileName))
          return;

        // Gather hatch patterns
        var hatchPatterns = new List<HatchPattern>();
        foreach (var filename in openFileDialog.Filenames)
        {
          var tempHatchPatterns = HatchPattern.ReadFromFile(filename, true);
          if (tempHatchPatterns != null && tempHatchPatterns.Any())
            hatchPatterns.AddRange(tempHatchPatterns);
        }

        // no hatch patterns found
        if (!hatchPatterns.Any())
        {
          var rhino = LocalizeString("Rhino", 1802);
          var hatchPatternsString = LocalizeString("Hatch patterns", 1829);
          var title = $"{rhino} {RhinoApp.Version.Major} {hatchPatternsString}";
          Dialogs.ShowMessage(string.Format(LocalizeString("No hatch patterns found in \"{0}\"", 1859), openFileDialog.FileName), title, ShowMessageButton.OK, ShowMessageIcon.Warning);
          return;
        }

        // gather hatch patterns into a collection
        var importUi = new HatchImportUi(hatchPatterns);

        // Because we are using Rhino.UI.Forms.BaseDialog, we do not get access
        // to the Page property. So we have to pull up the parent of the HatchViewModel
        // in some roundabout fashion.
        // NOTE: ParentWindow is an static member accessor.
        var res = importUi.ShowModal(ParentWindow);
        if (res != Result.Success) return;

        var itemsToBeAdded = new List<HatchItem>();
        var itemsToBeDeleted = new List<HatchItem>();

        // Once set by Yes to All, later clashes are accepted without asking again.
        var yesToAll = false;
        foreach (var hatchImportItem in importUi.HatchCollection)
          if (hatchImportItem.CheckState == true)
          {
            // 1. Create hatch item
            var item = CreateHatchItem(hatchImportItem.HatchPattern);

            var button = 0;
            // 2. Check for duplicate names
            var nameConflictItem = HatchCollection.FirstOrDefault(c => String.Equals(c.HatchPattern.Name, hatchImportItem.HatchPattern.Name, StringComparison.InvariantCultureIgnoreCase));
            if(!yesToAll && HatchCollection.Any(c => String.Equals(c.HatchPattern.Name, hatchImportItem.HatchPattern.Name, StringComparison.InvariantCultureIgnoreCase)))
            {
              // 3. Show dialog
              button = ImportHatchNameConflictDialog(item, nameConflictItem);
              // Cancel or No to All ends the whole import; nothing staged so far is applied,
              // because the lists are only used after the loop.
              if (button == 0) return;
              if (button == 2) yesToAll = true;
            }

            // An item is kept when there is no clash, when the answer was Yes, or when Yes to All
            // is in effect; No (3) skips just this item.
            if (yesToAll || button == 1 || nameConflictItem == null)
            {
              // A clash with a non-system row replaces that row. A clash with a system pattern
              // keeps the existing one and renames the import instead.
              if (nameConflictItem != null && !nameConflictItem.HatchPattern.IsSystemComponent)
              {
                itemsToBeAdded.Add(item);
                itemsToBeDeleted.Add(nameConflictItem);
              }
              else
              {
                if (nameConflictItem != null)
                {
                  var nameMatch = nameConflictItem.Name;
                  // The suffix counts rows whose names contain the clashing name, plus one. For
                  // "Grid" with rows "Grid" and "Grid60", count is 3 and the import becomes "Grid
                  // 03".
                  var count = HatchCollection.Count(c => c.Name.Contains(nameMatch)) + 1;
                  var newName = nameMatch + " " + count.ToString().PadLeft(2, '0');
                  item.Name = newName;
                  item.HatchPattern.Name = newName;
                }

                // Otherwise, add the imported hatch.
                itemsToBeAdded.Add(item);
              }
            }
          }

        // Replaced rows are removed before the new ones are appended. Each append moves the
        // selection to the end, so the last imported row ends up selected.
        foreach(var item in itemsToBeDeleted)
          HatchCollection.Remove(item);

        foreach (var item in itemsToBeAdded)
        {
          HatchCollection.Add(item);
          SelectedRow = HatchCollection.Count - 1;
          RaisePropertyChanged(nameof(SelectedRow));
        }

        // On macOS the import is applied to the document at once instead of waiting for OnApply.
        if (HostUtils.RunningOnOSX)
          OnApply();
      }
      catch (Exception ex)
      {
        Rhino.Runtime.HostUtils.DebugString("Exception caught during hatch import");
        Rhino.Runtime.HostUtils.ExceptionReport(ex);
      }
    }

    /// <summary>
    /// The new name is set on the row and its pattern before the document is searched. Only a table
    /// entry with the same Id is renamed, and the row then takes that document entry as its
    /// pattern. Without an Id match only the row changes, and OnApply later adds it by its new
    /// name.
    /// </summary>
    void RenameButtonCommand()
    {
      if (SelectedRow < 0 || SelectedRow >= HatchCollection.Count) return;
      var selected_item = HatchCollection.ElementAtOrDefault(SelectedRow);
      if (selected_item == null) return;

      var title = LocalizeString("Rename", 1831);
      var currentName = HatchCollection[SelectedRow].Name;
      if (!Dialogs.ShowEditBox(title, string.Empty, currentName, false, out string newName)) return;
      // An unchanged name returns early; an empty name passes through to the rename.
      if (newName == currentName) return;

      var exisitingHatchPattern = HatchCollection[SelectedRow].HatchPattern;
      HatchCollection[SelectedRow].Name = newName;
      HatchCollection[SelectedRow].HatchPattern.Name = newName;

      if (exisitingHatchPattern != null)
      {
        for (int i = 0; i < Document.HatchPatterns.Count; i++)
        {
          // Only the document hatch pattern with the same Id as the selected
          // one is renamed and synced back into the collection.
          if (Document.HatchPatterns[i].Id != exisitingHatchPattern.Id) continue;
          Document.HatchPatterns.Rename(Document.HatchPatterns[i], newName);
          HatchCollection[SelectedRow].HatchPattern = Document.HatchPatterns[i];
          RaisePropertyChanged(nameof(HatchCollection));
          return;
        }
      }
    }

    #endregion
    #region Document Properties Interface Methods

    public void OnActivate()
    {
      // Keeps the current document when one is set and falls back to the active document only at
      // first use.
      LoadViewModel(Document ?? RhinoDoc.ActiveDoc);
    }

    /// <summary>
    /// Each row is matched to the table by name: a missing name is added, and a match at a
    /// different index has its definition overwritten unless it is a reference. Defaults are then
    /// reseeded and the views redrawn, and the method returns true.
    /// </summary>
    public bool OnApply()
    {
      // Add or adjust hatch patterns
      foreach (var hatchPatternItem in HatchCollection)
      {
        var existingHatchPattern = Document.HatchPatterns.FindName(hatchPatternItem.HatchPattern.Name);
        if (existingHatchPattern == null)
        {
          Document.HatchPatterns.Add(hatchPatternItem.HatchPattern);
        }
        else
        {
          if (existingHatchPattern.Index != hatchPatternItem.HatchPattern.Index)
          {
            if (!existingHatchPattern.IsReference)
              Document.HatchPatterns.Modify(hatchPatternItem.HatchPattern, existingHatchPattern.Index, false);
          }
        }
      }

      AddDefaultHatchesToHatchTable();
      Document.Views.Redraw();
      return true;
    }

    /// <summary>
    /// Does nothing, so deletes and renames already written to the document stay after cancel.
    /// </summary>
    public void OnCancel()
    { }

    /// <summary>
    /// Does nothing and reports Result.Nothing.
    /// </summary>
    public Result RunScript(RhinoDoc doc, RunMode mode)
    { return Result.Nothing; }

    #endregion
  }
}
#pragma warning restore 1591

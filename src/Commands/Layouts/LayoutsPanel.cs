/*
 * Shows a Rhino document's page layouts in a three-column grid, with a row of icon buttons, a
 * search box and a right-click menu. The panel holds no layout data of its own: it gets a
 * LayoutsPanelViewModel from the document's runtime data and binds the grid's rows, the selection,
 * the filter text and the buttons' enabled states to it. Most actions are queued through
 * Application.Instance.AsyncInvoke. The mouse handlers share state: mouse-down records a point,
 * mouse-move starts a drag once the pointer has moved far enough, and mouse-up clears that point
 * and, after a double-click, activates the selected layout. Column widths are restored after the
 * grid is built and saved when the panel is hidden or closed, and also on unload on macOS.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Control = Eto.Forms.Control;
using MouseEventArgs = Eto.Forms.MouseEventArgs;
using Panel = Eto.Forms.Panel;

namespace Commands.Commands.Layouts
{
  /// <summary>
  /// PanelId reads this GUID through typeof(LayoutsPanel).GUID, so changing it changes the id the
  /// panel is known by.
  /// </summary>
  [System.Runtime.InteropServices.Guid("562BDA2A-184F-4B22-9607-79D992F28557")]
  public class LayoutsPanel : Panel, IPanel, IHelp
  {
    /// <summary>
    /// Minimum distance in pixels between the mouse-down point and a later mouse-move before a drag
    /// starts.
    /// </summary>
    static int m_drag_offset = 3;
    /// <summary>
    /// Settings key for the column widths, stored as one string per column in the order of
    /// m_grid.Columns.
    /// </summary>
    static readonly string WidthKey = "Width";
    /// <summary>
    /// Drag format name, and also the value stored under it. The drag handlers only accept data
    /// that contains this format, so drops from other sources get no Move effect.
    /// </summary>
    static string g_drag_type = typeof(LayoutsPanel).FullName;

    Control m_search_box;
    GridView m_grid;
    /// <summary>
    /// True only while SetActiveView runs, so OnSetActiveView can tell view changes started by the
    /// panel from other ones.
    /// </summary>
    bool m_panel_event;
    /// <summary>
    /// Null until a button is pressed and again after mouse-up, so no drag can start without a
    /// fresh press in the grid.
    /// </summary>
    PointF? m_mousedown_point;
    /// <summary>
    /// Set once a drag starts, so the same press can't start a second drag.
    /// </summary>
    bool m_is_dragging;
    /// <summary>
    /// Set by a double-click and cleared on the next mouse-up, which then switches the active view.
    /// </summary>
    bool m_set_active_view;
    /// <summary>
    /// Flipped on every header click. It starts false, so the first click sorts ascending.
    /// </summary>
    bool m_sort_ascending;

    public LayoutsPanel(uint documentSerialNumber)
    {
      // Debug setting. Throwing here stops the panel from being constructed.
      var disable_panel = CommandsPlugIn.Instance.Settings.AddChild("Debug").GetBool("DisableLayoutPanel", false);
      if (disable_panel) throw new NotImplementedException();

      RhinoDoc doc = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber);
      // Reuses the view model stored in the document's runtime data under this type key, or
      // creates one from the document's serial number.
      ViewModel = doc?.RuntimeData.GetValue(typeof(LayoutsPanelViewModel), rhinoDoc => new LayoutsPanelViewModel(rhinoDoc.RuntimeSerialNumber)) as LayoutsPanelViewModel;
      // With no document or view model, the panel is left without content or bindings. PanelShown
      // tries again to get the view model.
      if (ViewModel == null)
        return;
      DataContext = ViewModel;
      // The layout must exist before LoadSettings, which needs m_grid and its columns.
      Content = CreatePanelLayout();
      LoadSettings();
      // This static event is unsubscribed in Dispose.
      Rhino.Display.RhinoView.SetActive += OnSetActiveView;
    }

    void OnSetActiveView(object sender, Rhino.Display.ViewEventArgs e)
    {
      // Ctrl+PageDown (or Tab) causes the active view to change and refocus on panel control
      if (m_panel_event && m_grid != null)
      {
        m_grid.Focus();
      }
    }

    public static Guid PanelId
    {
      get
      {
        return typeof(LayoutsPanel).GUID;
      }
    }

    LayoutsPanelViewModel ViewModel { get; set; }
    /// <summary>
    /// True from a context menu's Opening until its Closing. Mouse-move and cell editing check it
    /// so they don't act while the menu is up.
    /// </summary>
    public bool IsMenuing { get; set; }

    private TableLayout CreatePanelLayout()
    {
      var button_panel = CreateButtonPanel();
      m_search_box = CreateSearchBox();
      var grid_row = CreateGridTableRow();

      // Rows from top to bottom: buttons, search box, grid. Only the grid row has ScaleHeight, so
      // it takes the remaining height.
      return new RhinoPanelTableLayout
      {
        Rows =
        {
          (TableRow)(Control)button_panel,
          m_search_box,
          grid_row
        }
      };
    }
    Panel CreateButtonPanel()
    {
      var vm = ViewModel;
      if (vm == null)
        return null;

      // Fixed 22 by 22 cells with no padding for the icon buttons.
      var panel = new ControlGridLayout
      {
        ItemSize = new Size(22, 22),
        ItemPadding = new Padding(0),
        CenterAlign = false
      };

      var add_button = new ImageToolTipButton(Rhino.Resources.ResourceIds.Tabs_TabLayoutsSvg, tool_tip: vm.NewTooltip);
      // AsyncInvoke defers the view model call until the click handler has returned.
      add_button.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.CreatePageLayout()); };
      add_button.UseOverlayIcon = true;
      panel.Items.Add(add_button);

      var copy_button = new ImageToolTipButton(Rhino.Resources.ResourceIds.Svg_namedItemCopyHotSvg, Rhino.Resources.ResourceIds.Svg_namedItemCopyGraySvg, vm.CopyTooltip);
      // Enabled only while exactly one layout is selected. The binding follows the view model
      // through DataContext.
      copy_button.BindDataContext(c => c.Enabled, (LayoutsPanelViewModel m) => m.OneItemSelected);
      copy_button.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.CopyPageLayout()); };
      panel.Items.Add(copy_button);

      var delete_button = new ImageToolTipButton(Rhino.Resources.ResourceIds.Svg_namedItemDeleteHotSvg, Rhino.Resources.ResourceIds.Svg_namedItemDeleteGraySvg, vm.DeleteTooltip);
      delete_button.BindDataContext(c => c.Enabled, (LayoutsPanelViewModel m) => m.ItemsSelected);
      delete_button.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.DeletePageViews()); };
      panel.Items.Add(delete_button);

      var up_button = new ImageToolTipButton(Rhino.Resources.ResourceIds.Svg_namedItemUpHotSvg, Rhino.Resources.ResourceIds.Svg_namedItemUpGraySvg, vm.MoveUpTooltip);
      up_button.BindDataContext(c => c.Enabled, (LayoutsPanelViewModel m) => m.ItemsSelected);
      up_button.Click += (sender, e) =>
      {
        // Pushes the grid's current selection into the view model synchronously, before the move
        // is queued, so the move acts on the rows selected at click time.
        vm.SetSelectedItems(m_grid.SelectedItems);
        Application.Instance.AsyncInvoke(() => vm.MovePagesUp());
      };
      panel.Items.Add(up_button);

      var down_button = new ImageToolTipButton(Rhino.Resources.ResourceIds.Svg_namedItemDownHotSvg, Rhino.Resources.ResourceIds.Svg_namedItemDownGraySvg, vm.MoveDownTooltip);
      down_button.BindDataContext(c => c.Enabled, (LayoutsPanelViewModel m) => m.ItemsSelected);
      down_button.Click += (sender, e) =>
      {
        vm.SetSelectedItems(m_grid.SelectedItems);
        Application.Instance.AsyncInvoke(() => vm.MovePagesDown());
      };
      panel.Items.Add(down_button);

      var gear_button = new ImageToolTipButton(Rhino.Resources.ResourceIds.GearWhiteSvg, Rhino.Resources.ResourceIds.GearGraySvg, vm.PropertiesTooltip);
      gear_button.BindDataContext(c => c.Enabled, (LayoutsPanelViewModel m) => m.OneItemSelected);
      gear_button.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.PageViewProperties());};
      panel.Items.Add(gear_button);

      var print_button = new ImageToolTipButton(Rhino.Resources.ResourceIds.Svg_PrintSvg, tool_tip: vm.PrintTooltip);
      print_button.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.Print()); };
      panel.Items.Add(print_button);

      var import_button = new ImageToolTipButton(Rhino.Resources.ResourceIds.Svg_namedItemImportFrom3dmFileHotSvg, tool_tip: vm.ImportTooltip);
      import_button.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.ImportPageViews()); };
      panel.Items.Add(import_button);

      var help_button = new ImageToolTipButton(Rhino.Resources.ResourceIds.Svg_namedItemHelpSvg, tool_tip: vm.HelpTooltip);
      help_button.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.Help()); };
      panel.Items.Add(help_button);

      return panel;
    }

    Control CreateSearchBox()
    {
      var vm = ViewModel;
      if (vm == null)
        return null;

      SearchBox search_box = new SearchBox()
      {
        PlaceholderText = vm.SearchPlaceholder
      };
      // Two-way binding: typing sets FilterText, and changes to FilterText update the box.
      search_box.TextBinding.BindDataContext((LayoutsPanelViewModel m) => m.FilterText, DualBindingMode.TwoWay);

      return search_box;
    }

    TableRow CreateGridTableRow()
    {
      var vm = ViewModel;
      if (vm == null)
        return null;

      // DataStore is set here and also bound to Layouts below, so the grid shows rows even before
      // the bindings take effect.
      m_grid = new GridView
      {
        AllowColumnReordering = false,
        AllowDrop = true,
        AllowMultipleSelection = true,
        DataStore = ViewModel?.Layouts,
        Style = "forward-keypress-events"
      };

      SetGridViewToList();

      m_grid.BindDataContext(c => c.DataStore, (LayoutsPanelViewModel m) => m.Layouts);
      // Two-way selection binding, with an empty sequence as the default value. The Ctrl and Shift
      // right-click paths read vm.SelectedRows and rely on it matching the grid.
      m_grid.BindDataContext(c => c.SelectedRows, (LayoutsPanelViewModel m) => m.SelectedRows, DualBindingMode.TwoWay, Enumerable.Empty<int>());
      m_grid.BindDataContext(c => c.SelectedItems, (LayoutsPanelViewModel m) => m.SelectedItems);

      m_grid.ContextMenu = CreateGridContextMenu();
      m_grid.CellEditing += OnGridCellEditing;
      m_grid.CellEdited += OnGridCellEdited;
      m_grid.CellFormatting += OnGridCellFormatting;
      m_grid.MouseDoubleClick += OnGridMouseDoubleClick;
      m_grid.MouseDown += OnGridViewMouseDown;
      m_grid.MouseMove += OnGridViewMouseMove;
      m_grid.MouseUp += OnGridViewMouseUp;
      m_grid.DragEnter += OnGridViewDragEnter;
      m_grid.DragOver += OnGridViewDragOver;
      m_grid.DragDrop += OnGridViewDragDrop;
      m_grid.KeyDown += OnGridViewKeyDown;
      m_grid.ColumnHeaderClick += OnGridViewColumnHeaderClick;
      // ScaleHeight lets the grid row take the vertical space left after the buttons and search
      // box.
      return new TableRow(m_grid) { ScaleHeight = true };
    }

    /// <summary>
    /// Applies the stored widths only when their count equals the column count. For example,
    /// "30","80","120" go to the three columns in order, while a list of two entries is ignored. A
    /// value that can't be parsed throws, the empty catch swallows it, and the default widths stay.
    /// </summary>
    public void LoadSettings()
    {
      if (m_grid == null)
        return;

      try
      {
        var settings = PersistentSettings.RhinoAppSettings.AddChild("LayoutsPanel");
        if (settings == null)
          return;

        // Keeps this settings group out of the settings shown to the user.
        settings.HiddenFromUserInterface = true;
        if (settings.TryGetStringList(WidthKey, out var strList))
        {
          // int.Parse throws on any entry that isn't an integer, and the catch below leaves the
          // widths unchanged.
          var wList = strList.Select(int.Parse).ToArray();
          if (wList != null && wList.Length == m_grid.Columns.Count())
          {
            for (var i = 0; i < wList.Length; i++)
            {
              m_grid.Columns.ElementAt(i).Width = wList[i];
            }
          }
        }
      }
      catch
      {
      }
    }

    public void SaveSettings()
    {
      if (m_grid == null)
        return;

      try
      {
        var settings = PersistentSettings.RhinoAppSettings.AddChild("LayoutsPanel");
        if (settings == null)
          return;

        settings.HiddenFromUserInterface = true;
        // Written in column order, the same order LoadSettings reads them back.
        var strList = m_grid.Columns.Select(x => x.Width.ToString()).ToArray();
        settings.SetStringList(WidthKey, strList);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Every click flips the direction, whichever column is clicked. The argument is true only for
    /// the column at display index 1; column reordering is off, so that is always the name column.
    /// Example: clicking Name first calls SortAscending(true), and clicking Size next calls
    /// SortDescending(false).
    /// </summary>
    void OnGridViewColumnHeaderClick(object sender, GridColumnEventArgs e)
    {
      if (ViewModel is { } vm)
      {
        m_sort_ascending = !m_sort_ascending;

        if (m_sort_ascending)
          vm.SortAscending(1 == e.Column.DisplayIndex);
        else
          vm.SortDescending(1 == e.Column.DisplayIndex);
      }
    }

    void OnGridViewKeyDown(object sender, KeyEventArgs e)
    {
      // While a cell is being edited, keys are left to the editor.
      if (m_grid.IsEditing) return;

      if (e.IsKeyDown(Keys.F1))
      {
        RhinoHelp.Show("commands/layouts.htm");
        e.Handled = true;
      }
      else if (e.IsKeyDown(Keys.F2))
      {
        var row = m_grid.SelectedRow;
        if (row >= 0)
        {
          m_grid.Focus();
          // Column 1 is the name column, the only editable one.
          m_grid.BeginEdit(row, 1);
          e.Handled = true;
        }
      }
      else if (e.IsKeyDown(Keys.F5))
      {
        // F5 reloads the layout list from the view model.
        ViewModel.FillCollection();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Only cancels any edit and sets a flag. The active view switches in OnGridViewMouseUp, after
    /// the click sequence ends.
    /// </summary>
    void OnGridMouseDoubleClick(object sender, MouseEventArgs e)
    {
      base.OnMouseDoubleClick(e);
      m_grid.CancelEdit();
      e.Handled = true;
      m_set_active_view = true;
    }

    /// <summary>
    /// Rebuilds the columns in a fixed order: page number (read-only, width 30), name with icon
    /// (editable, width 80), page size (read-only, width 120). The header-click and F2/rename code
    /// depend on the name column being at index 1.
    /// </summary>
    void SetGridViewToList()
    {
      var vm = ViewModel;
      if (vm == null || m_grid == null)
        return;

      m_grid.CancelEdit();
      m_grid.SuspendLayout();
      m_grid.ShowHeader = true;

      // Clearing first means a repeated call doesn't duplicate columns.
      m_grid.Columns.Clear();
      m_grid.Columns.Add(new GridColumn
      {
        AutoSize = false,
        DataCell = new TextBoxCell { Binding = Binding.Property((Layout s) => s.PageNumberString) },
        Editable = false,
        HeaderText = Localization.LocalizeString("No.", 2384),
        Resizable = true,
        Sortable = false,
        Width = 30
      });

      m_grid.Columns.Add(new GridColumn
      {
        AutoSize = false,
        DataCell = new ImageTextCell
        {
          ImageBinding = Binding.Property((Layout s) => s.Icon),
          TextBinding = Binding.Property((Layout s) => s.Text)
        },
        Editable = true,
        HeaderText = vm.NameColumnHeaderText,
        Sortable = true,
        Width = 80
      });

      m_grid.Columns.Add(new GridColumn
      {
        AutoSize = false,
        DataCell = new TextBoxCell { Binding = Binding.Property((Layout s) => s.PageSize) },
        Editable = false,
        HeaderText = vm.SizeColumnHeaderText,
        Resizable = true,
        Sortable = true,
        Width = 120
      });

      m_grid.ResumeLayout();
    }

    /// <summary>
    /// A right-click on a row that isn't selected changes the selection before the context menu
    /// shows: Ctrl adds the row, Shift selects a contiguous range, and a plain right-click selects
    /// only that row. A right-click inside an existing selection keeps it.
    /// </summary>
    void OnGridViewMouseDown(object sender, MouseEventArgs e)
    {
      base.OnMouseDown(e);
      // Any press other than a lone primary button cancels a cell edit.
      if (e.Buttons != MouseButtons.Primary)
      {
        m_grid.CancelEdit();
      }

      if (e.Buttons == MouseButtons.Alternate)
      {
        var cell = m_grid.GetCellAt(e.Location);
        if (cell.Type == GridCellType.Data)
        {
          if (cell.Item is Layout layout)
          {
            var found = false;
            foreach (var item in m_grid.SelectedItems)
            {
              if (item == layout)
              {
                found = true;
                break;
              }
            }

            if (!found)
            {
              if (ViewModel is { } vm)
              {
                if (((e.Modifiers & Keys.Control) != 0))
                {
                  m_grid.SelectedItems.ToList().Add(layout);
                  // The new selection is the view model's selected rows plus the clicked row
                  // index.
                  m_grid.SelectedRows = vm.SelectedRows.Concat(new[] { cell.RowIndex });
                }
                else if (((e.Modifiers & Keys.Shift) != 0))
                {
                  m_grid.SelectedItems.ToList().Add(layout);
                  // For selected rows {2, 4} and a Shift right-click on row 7, rows is {2, 4, 7}
                  // and the range becomes rows 2 through 7.
                  var rows = vm.SelectedRows.Concat(new[] { cell.RowIndex }).ToList();
                  var range = new List<int>();
                  // Shift extends the selection to every row between the lowest and highest
                  // of the selected rows and the clicked row.
                  for (int i = rows.Min(); i <= rows.Max(); i++)
                    range.Add(i);
                  m_grid.SelectedRows = range;
                }
                else
                {
                  m_grid.SelectedRow = cell.RowIndex;
                }
              }
            }
          }
        }
      }

      // check if we are dragging
      m_mousedown_point = e.Location;
      // Recorded for every button, but mouse-move only starts a drag while the primary button is
      // down.
      m_is_dragging = false;
    }


    /// <summary>
    /// Starts a drag once the primary button has moved at least m_drag_offset pixels from the
    /// mouse-down point. Nothing happens while a menu is open or a cell is being edited.
    /// </summary>
    void OnGridViewMouseMove(object sender, MouseEventArgs e)
    {
      // prevent multiple context menus
      if (IsMenuing || m_grid.IsEditing)
      {
        return;
      }

      base.OnMouseMove(e);
      // Check if we're attemping to drag and drop
      if (!m_is_dragging && e.Buttons == MouseButtons.Primary)
      {
        // only drag if we moved at least m_drag_offset pixels
        if (m_mousedown_point.HasValue && m_mousedown_point.Value.Distance(e.Location) >= m_drag_offset)
        {
          // A drag starts only over a row. The header and empty space don't start one.
          if (m_grid.GetCellAt(e.Location).Item != null)
          {
            var data = new DataObject();
            // The data holds only the format marker. The drop handler passes just an index to the
            // view model, so which pages move comes from the view model, not from this data.
            data.SetString(g_drag_type, g_drag_type);
            m_grid.DoDragDrop(data, DragEffects.Move);

            m_is_dragging = true;
            e.Handled = true;
          }
        }
      }
    }

    void OnGridViewMouseUp(object sender, MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (m_set_active_view)
      {
        m_set_active_view = false;
        SetActiveView();
        e.Handled = true;
      }

      m_mousedown_point = null;
      m_is_dragging = false;
    }

    void OnGridViewDragEnter(object sender, DragEventArgs e)
    {
      base.OnDragEnter(e);
      if (e.Data.Contains(g_drag_type))
      {
        e.Effects = DragEffects.Move;
      }
    }

    void OnGridViewDragOver(object sender, DragEventArgs e)
    {
      base.OnDragOver(e);
      var info = m_grid.GetDragInfo(e);
      if (info != null && e.Data.Contains(g_drag_type))
      {
        // Restricts the drop to a position between rows rather than onto a row.
        info.RestrictToInsert();
        e.Effects = DragEffects.Move;
      }
    }

    void OnGridViewDragDrop(object sender, DragEventArgs e)
    {
      base.OnDragDrop(e);
      var info = m_grid.GetDragInfo(e);
      if (info != null && e.Data.Contains(g_drag_type))
      {
        if (ViewModel is { } vm)
        {
          // While filtering, grid positions don't match page positions, so the target comes from
          // the PageNumber of the layout under the drop, plus one when dropping after it. For
          // example, dropping after page 5 moves to index 6. Without a filter, the grid's
          // InsertIndex is used directly.
          if (vm.IsFiltering)
          {
            if (info.Item is Layout layout)
            {
              var index = layout.PageNumber;
              if (info.Position == GridDragPosition.After)
                index++;
              vm.MovePagesToIndex(index);
            }
          }
          else
          {
            vm.MovePagesToIndex(info.InsertIndex);
          }
        }
      }
    }

    /// <summary>
    /// The flag is set around the call, so a SetActive event raised during the call refocuses the
    /// grid in OnSetActiveView.
    /// </summary>
    void SetActiveView()
    {
      m_panel_event = true;
      ViewModel?.SetActivePageView();
      m_panel_event = false;
    }

    /// <summary>
    /// The menu is built once. Its Opening handler recomputes each item's enabled state from the
    /// current selection and sets IsMenuing, and Closing clears it.
    /// </summary>
    private ContextMenu CreateGridContextMenu()
    {
      m_grid.CancelEdit();
      var vm = ViewModel;
      if (vm == null)
        return null;

      var set_current = new ButtonMenuItem
      {
        Text = vm.SetCurrentMenu
      };
      set_current.Click += (sender, e) =>
      {
        m_grid.CancelEdit();
        SetActiveView();
      };

      var create_layout = new ButtonMenuItem
      {
        Text = vm.CreateMenu
      };
      create_layout.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.CreatePageLayout()); };

      var copy_layout = new ButtonMenuItem
      {
        Text = vm.CopyMenu
      };
      copy_layout.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.CopyPageLayout()); };

      var delete_layout = new ButtonMenuItem
      {
        Text = vm.DeleteMenu
      };
      delete_layout.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.DeletePageViews()); };

      var rename_layout = new ButtonMenuItem
      {
        Text = vm.RenameMenu
      };
      rename_layout.Click += (sender, e) =>
      {
        m_grid.Focus();
        // With no selection FirstOrDefault gives 0, but the Opening handler disables rename unless
        // exactly one item is selected.
        m_grid.BeginEdit(m_grid.SelectedRows.FirstOrDefault(), 1);
      };

      var new_detail = new ButtonMenuItem
      {
        Text = vm.NewDetailMenu
      };
      new_detail.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.CreateNewDetail()); };

      var print_layout = new ButtonMenuItem
      {
        Text = vm.PrintMenu
      };
      print_layout.Click += (sender, args) => { Application.Instance.AsyncInvoke(() => vm.Print()); };

      var properties_layout = new ButtonMenuItem
      {
        Text = vm.PropertiesMenu
      };
      properties_layout.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.PageViewProperties()); };

      var sort_ascending = new ButtonMenuItem
      {
        Text = vm.SortAscendingMenu
      };
      sort_ascending.Click += (sender, e) => { vm.SortAscending(true); };

      var sort_descending = new ButtonMenuItem
      {
        Text = vm.SortDecendingMenu
      };
      sort_descending.Click += (sender, e) => { vm.SortDescending(true); };

      var contextMenu = new ContextMenu();
      contextMenu.Items.Add(set_current);
      contextMenu.Items.AddSeparator();
      contextMenu.Items.Add(create_layout);
      contextMenu.Items.Add(copy_layout);
      contextMenu.Items.Add(delete_layout);
      contextMenu.Items.Add(rename_layout);
      contextMenu.Items.AddSeparator();
      contextMenu.Items.Add(new_detail);
      contextMenu.Items.AddSeparator();
      contextMenu.Items.Add(print_layout);
      contextMenu.Items.Add(properties_layout);

      contextMenu.Opening += (sender, e) =>
      {
        set_current.Enabled = vm.OneItemSelected;
        copy_layout.Enabled = vm.OneItemSelected;
        delete_layout.Enabled = vm.ItemsSelected;
        rename_layout.Enabled = vm.OneItemSelected;
        new_detail.Enabled = vm.NewDetailEnabled;
        // Print is enabled whenever at least one row is selected.
        print_layout.Enabled = vm.SelectedRows.Any();
        properties_layout.Enabled = vm.OneItemSelected;
        sort_ascending.Enabled = vm.Layouts.Count > 1;
        sort_descending.Enabled = vm.Layouts.Count > 1;
        IsMenuing = true;
      };
      contextMenu.Closing += (sender, e) =>
      {
        IsMenuing = false;
      };

      return contextMenu;
    }

    /// <summary>
    /// Follows the same pattern as the grid menu and adds move and import items. Its move items
    /// call the view model directly, without AsyncInvoke or SetSelectedItems. Its Opening handler
    /// doesn't set IsMenuing.
    /// </summary>
    private ContextMenu CreateGearContextMenu()
    {
      var vm = ViewModel;
      if (vm == null)
        return null;

      var set_current = new ButtonMenuItem
      {
        Text = vm.SetCurrentMenu
      };
      set_current.Click += (sender, e) =>
      {
        m_grid.CancelEdit();
        SetActiveView();
      };

      var create_layout = new ButtonMenuItem
      {
        Text = vm.NewTooltip
      };
      create_layout.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.CreatePageLayout()); };

      var copy = new ButtonMenuItem
      {
        Text = vm.CopyMenu
      };
      copy.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.CopyPageLayout()); };

      var delete = new ButtonMenuItem
      {
        Text = vm.DeleteMenu
      };
      delete.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.DeletePageViews()); };

      var rename = new ButtonMenuItem
      {
        Text = vm.RenameMenu
      };
      rename.Click += (sender, e) =>
      {
        m_grid.Focus();
        m_grid.BeginEdit(m_grid.SelectedRows.FirstOrDefault(), 1);
      };

      var import_layout = new ButtonMenuItem
      {
        Text = vm.ImportTooltip
      };
      import_layout.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.ImportPageViews()); };

      var move_up = new ButtonMenuItem
      {
        Text = vm.MoveUpTooltip
      };
      move_up.Click += (sender, e) => { vm.MovePagesUp(); };

      var move_down = new ButtonMenuItem
      {
        Text = vm.MoveDownTooltip
      };
      move_down.Click += (sender, e) => { vm.MovePagesDown(); };

      var print = new ButtonMenuItem
      {
        Text = vm.PrintTooltip
      };
      print.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.Print()); };

      var properties = new ButtonMenuItem
      {
        Text = vm.PropertiesMenu
      };
      properties.Click += (sender, e) => { Application.Instance.AsyncInvoke(() => vm.PageViewProperties()); };

      var contextMenu = new ContextMenu();
      contextMenu.Items.Add(set_current);
      contextMenu.Items.Add(new SeparatorMenuItem());
      contextMenu.Items.Add(create_layout);
      contextMenu.Items.Add(copy);
      contextMenu.Items.Add(delete);
      contextMenu.Items.Add(rename);
      contextMenu.Items.Add(new SeparatorMenuItem());
      contextMenu.Items.Add(move_up);
      contextMenu.Items.Add(move_down);
      contextMenu.Items.Add(new SeparatorMenuItem());
      contextMenu.Items.Add(print);
      contextMenu.Items.Add(import_layout);
      contextMenu.Items.Add(new SeparatorMenuItem());
      contextMenu.Items.Add(properties);

      contextMenu.Opening += (sender, e) =>
      {
        set_current.Enabled = vm.OneItemSelected;
        copy.Enabled = vm.OneItemSelected;
        delete.Enabled = vm.ItemsSelected;
        move_up.Enabled = vm.ItemsSelected;
        move_down.Enabled = vm.ItemsSelected;
        rename.Enabled = vm.OneItemSelected;
        properties.Enabled = vm.OneItemSelected;
      };

      return contextMenu;
    }

    /// <summary>
    /// Shows the active layout in bold. macOS uses the small fonts and other platforms the normal
    /// ones.
    /// </summary>
    void OnGridCellFormatting(object sender, GridCellFormatEventArgs args)
    {
      if (args != null)
      {
        if (args.Item is Layout layout)
        {
          if (HostUtils.RunningOnOSX)
            args.Font = layout.IsActiveLayout ? Rhino.Resources.EtoFonts.SmallBoldFont : Rhino.Resources.EtoFonts.SmallFont;
          else
            args.Font = layout.IsActiveLayout ? Rhino.Resources.EtoFonts.NormalBoldFont : Rhino.Resources.EtoFonts.NormalFont;
        }
      }
    }

    /// <summary>
    /// Stops an edit from starting while a context menu is open.
    /// </summary>
    void OnGridCellEditing(object sender, GridViewCellEventArgs e)
    {
      if (IsMenuing)
      {
        m_grid.CancelEdit();
      }
    }

    /// <summary>
    /// Trims the edited name and calls the view model only when it differs, by ordinal comparison,
    /// from the stored PageName. For example, " Sheet " trims to "Sheet", and if PageName is
    /// already "Sheet" nothing is renamed. A row index of zero or more means success and reselects
    /// that row. A negative index shows the fail message, if there is one.
    /// </summary>
    void OnGridCellEdited(object sender, GridViewCellEventArgs e)
    {
      var vm = ViewModel;
      if (ViewModel != null)
      {
        if (e.Item is Layout layout)
        {
          var newName = layout.Text.Trim();
          if (!string.Equals(layout.PageName, newName, StringComparison.Ordinal))
          {
            var row = vm.RenamePageView(layout.PageViewSerialNumber, newName, out var failMessage);
            m_grid.Focus();
            if (row >= 0)
            {
              m_grid.SelectedRows = new[] { row };
            }
            else
            {
              if (!string.IsNullOrEmpty(failMessage))
              {
                MessageBox.Show(RhinoEtoApp.MainWindow, failMessage, vm.Title, MessageBoxType.Error);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// The same help topic that F1 opens in OnGridViewKeyDown.
    /// </summary>
    public string HelpUrl
    {
      get { return "commands/layouts.htm"; }
    }

    /// <summary>
    /// On macOS the widths are also saved when the control unloads, in addition to PanelHidden and
    /// PanelClosing.
    /// </summary>
    protected override void OnUnLoad(EventArgs e)
    {
      base.OnUnLoad(e);
      if (HostUtils.RunningOnOSX)
        SaveSettings();
    }

    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
    {
      SaveSettings();
    }

    public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
    {
      SaveSettings();
    }

    /// <summary>
    /// Tries again to get the view model if the constructor couldn't, and reassigns DataContext
    /// every time the panel is shown.
    /// </summary>
    public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
    {
      if (ViewModel == null)
      {
        RhinoDoc doc = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber);
        ViewModel = doc?.RuntimeData.GetValue(typeof(LayoutsPanelViewModel), rhinoDoc => new LayoutsPanelViewModel(rhinoDoc.RuntimeSerialNumber)) as LayoutsPanelViewModel;
        if (ViewModel == null)
          return;
      }
      DataContext = ViewModel;
    }

    /// <summary>
    /// Removes the handler from the static SetActive event, which would otherwise keep referencing
    /// this panel, and detaches the grid from the view model's collection, which lives in the
    /// document's runtime data.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      Rhino.Display.RhinoView.SetActive -= OnSetActiveView;
      if (m_grid != null)
      {
        m_grid.DataStore = null;
      }
      base.Dispose(disposing);
    }
  }
}

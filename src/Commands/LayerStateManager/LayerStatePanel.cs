/*
 * Builds a dockable Rhino panel for managing the layer states of one document: saving, restoring,
 * deleting, renaming, updating and importing them. The constructor fetches or creates a single
 * LayerStateViewModel from the document's runtime data and makes it the DataContext. From then on,
 * every button, checkbox, search box and grid selection binds to that view model, and the click
 * handlers call its methods. The layout stacks a toolbar, a search box, a grid of states and two
 * checkbox groups for model and viewport settings, each headed by a separator with its own bound
 * checkbox. Grid edits are cancelled before double-click restores and right clicks, renames are
 * committed through the cell-edit handler, and the IPanel callbacks tell the view model when the
 * panel is shown or hidden.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Resources;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;

namespace Commands.Commands.LayerStateManager
{
  [Guid("6DF55E69-E102-4A72-B181-11664046C93F")]
  public class LayerStatePanel : Panel, IPanel, IHelp
  {
    /// <summary>
    /// Returns the value of the Guid attribute on this class, so editing that attribute changes the
    /// id the panel is registered and looked up by.
    /// </summary>
    public static Guid PanelId => typeof(LayerStatePanel).GUID;

    /// <summary>
    /// Stays null when the serial number matches no open document; every Create method and handler
    /// below then returns or does nothing.
    /// </summary>
    private LayerStateViewModel ViewModel { get; }
    private Control m_search_box;
    /// <summary>
    /// Kept as a field because the context menus, keyboard handler and click handlers all drive
    /// editing, focus and selection on this grid after layout.
    /// </summary>
    private GridView m_grid;

    public LayerStatePanel(uint documentSerialNumber)
    {
      // Yields null when no open document has this runtime serial number, which the
      // null-conditional call below relies on.
      var doc = RhinoDoc.FromRuntimeSerialNumber(documentSerialNumber);

      // Looks up the view model stored under its type in the document's runtime data, creating it
      // with the factory when absent. Every panel for the same document therefore shares one view
      // model and its state.
      ViewModel = doc?.RuntimeData.GetValue(typeof(LayerStateViewModel),
        (rhinoDoc) => new LayerStateViewModel(rhinoDoc.RuntimeSerialNumber)) as LayerStateViewModel;

      // With no view model, Content is never set and the panel stays empty.
      if (ViewModel is null)
        return;

      // All BindDataContext calls below resolve against this object, which child controls inherit.
      DataContext = ViewModel;

      Content = CreatePanelLayout();
    }

    private TableLayout CreatePanelLayout()
    {
      var buttonPanelWin = CreateButtonPanel();
      m_search_box = CreateSearchBox();
      var gridRow = CreateGridRow();
      var windowsMlS = CreateModelPropertiesSeparatorWin();
      var windowsMlL = CreateModelPropertiesLayout();
      var windowsVpS = CreateViewportPropertiesSeparatorWin();
      var windowsVpL = CreateViewportPropertiesLayout();

      // Row order is the visual order from top to bottom: toolbar, search, grid, model separator,
      // model options, viewport separator, viewport options.
      var layout =
        new RhinoPanelTableLayout
        {
          Rows =
          {
            buttonPanelWin,
            m_search_box,
            gridRow,
            windowsMlS,
            windowsMlL,
            windowsVpS,
            windowsVpL,
          }
        };

      return layout;
    }

    #region Initialize

    /// <summary>
    /// Builds a toolbar of fixed 22 by 22 buttons. Restore and Delete take their enabled state from
    /// the view model, while Add, Import and Help are always enabled.
    /// </summary>
    private Panel CreateButtonPanel()
    {
      if (ViewModel is null)
        return null;

      var layout = new ControlGridLayout
      {
        ItemSize = new Size(22, 22),
        ItemPadding = new Padding(0),
        CenterAlign = false
      };

      //Add Layer State
      var btnAdd = new ImageToolTipButton(ResourceIds.Tabs_TabLayerStatesSvg, null, ViewModel.SaveTooltip) { UseOverlayIcon = true };
      // Shares OnSaveClick with the context menus, so saving from the toolbar also starts editing
      // the new row's name.
      btnAdd.Click += OnSaveClick;
      layout.Items.Add(btnAdd);

      var btnRestore = new ImageToolTipButton(ResourceIds.Svg_namedItemRestoreHotSvg, ResourceIds.Svg_namedItemRestoreGraySvg, ViewModel.RestoreTooltip);
      // The second image resource is the grayed icon shown while RestoreEnabled is false.
      btnRestore.BindDataContext(c => c.Enabled, (LayerStateViewModel m) => m.RestoreEnabled);
      btnRestore.Click += (sender, e) => ViewModel.RestoreLayerState();
      layout.Items.Add(btnRestore);

      var btnRemove = new ImageToolTipButton(ResourceIds.DeleteSvg, ResourceIds.DeleteGraySvg, ViewModel.DeleteTooltip);
      btnRemove.BindDataContext(c => c.Enabled, (LayerStateViewModel m) => m.DeleteEnabled);
      btnRemove.Click += (sender, e) => ViewModel.DeleteLayerState();
      layout.Items.Add(btnRemove);

      var btnOpen = new ImageToolTipButton(ResourceIds.OpenSvg, null, ViewModel.ImportTooltip);
      btnOpen.Click += OnImportClick;
      layout.Items.Add(btnOpen);

      var btnHelp = new ImageToolTipButton(ResourceIds.HelpSvg, null, ViewModel.HelpTooltip);
      btnHelp.Click += (sender, e) => ViewModel.ShowRhinoHelpUrl();
      layout.Items.Add(btnHelp);

      return layout;
    }

    private Control CreateSearchBox()
    {
      if (ViewModel is null)
        return null;

      var ctrl = new SearchBox { PlaceholderText = ViewModel.SearchPlaceholder };

      // Binds the box text to FilterText, so typing changes the view model's filter rather than
      // filtering the grid directly.
      ctrl.TextBinding.BindDataContext((LayerStateViewModel m) => m.FilterText);

      return ctrl;
    }

    /// <summary>
    /// The view model lives in the document's runtime data and can outlive this panel. Clearing
    /// DataStore here detaches the grid from its LayerStates collection before base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (m_grid != null)
        m_grid.DataStore = null;
      base.Dispose(disposing);
    }

    private TableRow CreateGridRow()
    {
      // Multiple selection is enabled only when running on Windows. DataStore is null when there
      // is no view model.
      m_grid = new GridView
      {
        AllowColumnReordering = false,
        AllowMultipleSelection = HostUtils.RunningOnWindows,
        DataStore = ViewModel?.LayerStates,
        ShowHeader = true,
        Style = "forward-keypress-events",
      };

      // One editable column shows each state's image and text. Edits to the text commit through
      // OnGridCellEdited, which is the only rename path.
      var gridCol1 = new GridColumn
      {
        AutoSize = true,
        DataCell = new ImageTextCell
        {
          ImageBinding = Binding.Property((LayerState s) => s.Image),
          TextBinding = Binding.Property((LayerState s) => s.Text)
        },
        Editable = true,
        HeaderText = Localization.LocalizeString("Layer State", 1386),
        Sortable = true
      };

      m_grid.Columns.Add(gridCol1);
      // Create context menu for this grid.
      m_grid.ContextMenu = CreateGridContextMenu();

      // Keeps the grid's selected items in sync with SelectedObjects, which the Restore and Delete
      // enabled flags can depend on.
      m_grid.BindDataContext(c => c.SelectedItems, (LayerStateViewModel m) => m.SelectedObjects);

      m_grid.MouseDown += OnGridViewMouseDown;
      m_grid.MouseDoubleClick += OnGridMouseDoubleClick;
      m_grid.CellEdited += OnGridCellEdited;
      // Each header click flips SortAscending, so two clicks return to the original direction.
      m_grid.ColumnHeaderClick += (sender, e) => ViewModel.SortAscending = !ViewModel.SortAscending;

      m_grid.KeyDown += OnGridViewKeyDown;

      var tableRowGrid = new TableRow(m_grid) { ScaleHeight = true };

      return tableRowGrid;
    }

    /// <summary>
    /// While a cell is being edited, keys are left to the editor; otherwise F1 opens this panel's
    /// help page and is marked handled.
    /// </summary>
    private void OnGridViewKeyDown(object sender, KeyEventArgs e)
    {
      if (m_grid.IsEditing)
        return;

      if (e.IsKeyDown(Keys.F1))
      {
        e.Handled = true;
        RhinoHelp.Show(HelpUrl);
      }
    }

    #region ModelProperties

    /// <summary>
    /// The separator's checkbox binds to ModelPropertiesChecked, while the whole separator,
    /// checkbox included, is enabled by ModelPropertiesEnabled.
    /// </summary>
    private CheckBoxSeparator CreateModelPropertiesSeparatorWin()
    {
      if (ViewModel is null)
        return null;

      var ctrl =
        new CheckBoxSeparator
        {
          Text = ViewModel.ModelSettingsLabel
        };

      ctrl.CheckBox.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.ModelPropertiesChecked);
      ctrl.BindDataContext(c => c.Enabled, (LayerStateViewModel m) => m.ModelPropertiesEnabled);

      return ctrl;
    }

    /// <summary>
    /// Plain CheckBox alternative to the separator above, with the same two bindings.
    /// </summary>
    private CheckBox CreateModelPropertiesSeparatorMac()
    {
      if (ViewModel is null)
        return null;

      var ctrl = new CheckBox { Text = ViewModel.ModelSettingsLabel };
      ctrl.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.ModelPropertiesChecked);
      ctrl.BindDataContext(c => c.Enabled, (LayerStateViewModel m) => m.ModelPropertiesEnabled);

      return ctrl;
    }

    #endregion

    #region ViewportProperties

    private CheckBoxSeparator CreateViewportPropertiesSeparatorWin()
    {
      if (ViewModel is null)
        return null;

      var ctrl =
        new CheckBoxSeparator
        {
          Text = ViewModel.ViewportSettingsLabel
        };

      ctrl.CheckBox.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.ViewportPropertiesChecked);
      ctrl.BindDataContext(c => c.Enabled, (LayerStateViewModel m) => m.ViewportPropertiesEnabled);

      return ctrl;
    }

    private CheckBox CreateViewportPropertiesSeparatorMac()
    {
      if (ViewModel is null)
        return null;

      var ctrl = new CheckBox { Text = ViewModel.ViewportSettingsLabel };
      ctrl.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.ViewportPropertiesChecked);
      ctrl.BindDataContext(c => c.Enabled, (LayerStateViewModel m) => m.ViewportPropertiesEnabled);

      return ctrl;
    }

    #endregion

    /// <summary>
    /// Builds eleven FancyCheckBox controls, each bound to its own Checked flag on the view model,
    /// and lays them out in two columns.
    /// </summary>
    private TableLayout CreateModelPropertiesLayout()
    {
      var vm = ViewModel;
      if (vm is null)
        return null;

      //Layer
      var chkBoxLayerPro = new FancyCheckBox { Text = vm.CurrentLabel };
      chkBoxLayerPro.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.CurrentChecked);

      var chkBoxVisible = new FancyCheckBox { Text = vm.VisibleLabel };
      chkBoxVisible.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.VisibleChecked);

      var chkBoxLocked = new FancyCheckBox { Text = vm.LockedLabel };
      chkBoxLocked.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.LockedChecked);
      //Object
      var chkBoxColor = new FancyCheckBox { Text = vm.ColorLabel };
      chkBoxColor.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.ColorChecked);

      var chkBoxLinetype = new FancyCheckBox { Text = vm.LinetypeLabel };
      chkBoxLinetype.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.LinetypeChecked);

      var chkBoxPrintColor = new FancyCheckBox { Text = vm.PrintColorLabel };
      chkBoxPrintColor.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.PrintColorChecked);

      var chkBoxPrintWidth = new FancyCheckBox { Text = vm.PrintWidthLabel };
      chkBoxPrintWidth.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.PrintWidthChecked);

      var chkBoxMaterial = new FancyCheckBox { Text = vm.MaterialLabel };
      chkBoxMaterial.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.MaterialChecked);

      var chkBoxSectionStyle = new FancyCheckBox { Text = vm.SectionStyleLabel };
      chkBoxSectionStyle.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.SectionStyleChecked);
      //Detail
      var chkBoxNewDetailOn = new FancyCheckBox { Text = vm.NewDetailOnLabel };
      chkBoxNewDetailOn.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.NewDetailOnChecked);

      var chkBoxExpanded = new FancyCheckBox { Text = vm.ExpandedLabel };
      chkBoxExpanded.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.ExpandedChecked);

      //SetSiblings
      chkBoxLayerPro.SetSiblings(chkBoxVisible, chkBoxLocked, chkBoxColor, chkBoxMaterial, chkBoxLinetype, chkBoxPrintColor, chkBoxPrintWidth, chkBoxSectionStyle, chkBoxNewDetailOn, chkBoxExpanded);
      chkBoxVisible.SetSiblings(chkBoxLayerPro, chkBoxLocked, chkBoxColor, chkBoxMaterial, chkBoxLinetype, chkBoxPrintColor, chkBoxPrintWidth, chkBoxSectionStyle, chkBoxNewDetailOn, chkBoxExpanded);
      chkBoxLocked.SetSiblings(chkBoxLayerPro, chkBoxVisible, chkBoxColor, chkBoxMaterial, chkBoxLinetype, chkBoxPrintColor, chkBoxPrintWidth, chkBoxSectionStyle, chkBoxNewDetailOn, chkBoxExpanded);
      chkBoxColor.SetSiblings(chkBoxLayerPro, chkBoxVisible, chkBoxLocked, chkBoxMaterial, chkBoxLinetype, chkBoxPrintColor, chkBoxPrintWidth, chkBoxSectionStyle, chkBoxNewDetailOn, chkBoxExpanded);
      chkBoxMaterial.SetSiblings(chkBoxLayerPro, chkBoxVisible, chkBoxLocked, chkBoxColor, chkBoxLinetype, chkBoxPrintColor, chkBoxPrintWidth, chkBoxSectionStyle, chkBoxNewDetailOn, chkBoxExpanded);
      chkBoxLinetype.SetSiblings(chkBoxLayerPro, chkBoxVisible, chkBoxLocked, chkBoxColor, chkBoxMaterial, chkBoxPrintColor, chkBoxPrintWidth, chkBoxSectionStyle, chkBoxNewDetailOn, chkBoxExpanded);
      chkBoxPrintColor.SetSiblings(chkBoxLayerPro, chkBoxVisible, chkBoxLocked, chkBoxColor, chkBoxMaterial, chkBoxLinetype, chkBoxPrintWidth, chkBoxSectionStyle, chkBoxNewDetailOn, chkBoxExpanded);
      chkBoxPrintWidth.SetSiblings(chkBoxLayerPro, chkBoxVisible, chkBoxLocked, chkBoxColor, chkBoxMaterial, chkBoxLinetype, chkBoxPrintColor, chkBoxSectionStyle, chkBoxNewDetailOn, chkBoxExpanded);
      chkBoxSectionStyle.SetSiblings(chkBoxLayerPro, chkBoxVisible, chkBoxLocked, chkBoxColor, chkBoxMaterial, chkBoxLinetype, chkBoxPrintColor, chkBoxPrintWidth, chkBoxNewDetailOn, chkBoxExpanded);
      chkBoxNewDetailOn.SetSiblings(chkBoxLayerPro, chkBoxVisible, chkBoxLocked, chkBoxColor, chkBoxMaterial, chkBoxLinetype, chkBoxPrintColor, chkBoxPrintWidth, chkBoxSectionStyle, chkBoxExpanded);
      chkBoxExpanded.SetSiblings(chkBoxLayerPro, chkBoxVisible, chkBoxLocked, chkBoxColor, chkBoxMaterial, chkBoxLinetype, chkBoxPrintColor, chkBoxPrintWidth, chkBoxSectionStyle, chkBoxNewDetailOn);

      //SetLayout
      var panelCurrent = new Panel { Content = chkBoxLayerPro, MinimumSize = new Size(120, 0) };
      // Left column, top to bottom: current, visible, locked, color, material, expanded. Right
      // column: linetype, print color, print width, section style, new detail on, and an empty
      // cell. The 15-pixel left padding indents the group under its separator.
      var layout = new TableLayout
      {
        Padding = new Padding(15, 0, 0, 0),
        Spacing = new Size(4, 4),
        Rows =
        {
          new TableRow (new TableCell(panelCurrent, false), new TableCell(chkBoxLinetype, false)),
          new TableRow (chkBoxVisible, chkBoxPrintColor),
          new TableRow (chkBoxLocked, chkBoxPrintWidth),
          new TableRow (chkBoxColor, chkBoxSectionStyle),
          new TableRow (chkBoxMaterial, chkBoxNewDetailOn),
          new TableRow (chkBoxExpanded, null),
        }
      };

      // The whole group is enabled or disabled through one binding, separate from the separator's
      // own ModelPropertiesEnabled.
      layout.BindDataContext(c => c.Enabled, (LayerStateViewModel m) => m.ModelPropertiesLayoutEnabled);

      return layout;
    }

    /// <summary>
    /// Same pattern as the model group, with four viewport checkboxes in a two-by-two grid.
    /// </summary>
    private TableLayout CreateViewportPropertiesLayout()
    {
      var vm = ViewModel;
      if (vm is null)
        return null;

      var chkBoxVpVisible = new FancyCheckBox { Text = vm.VpVisibleLabel };
      chkBoxVpVisible.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.ViewportVisibleChecked);

      var chkBoxVpColor = new FancyCheckBox { Text = vm.VpColorLabel };
      chkBoxVpColor.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.ViewportColorChecked);

      var chkBoxVpPrintColor = new FancyCheckBox { Text = vm.VpPrintColorLabel };
      chkBoxVpPrintColor.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.ViewportPrintColorChecked);

      var chkBoxVpPrintWidth = new FancyCheckBox { Text = vm.VpPrintWidthLabel };
      chkBoxVpPrintWidth.BindDataContext(c => c.Checked, (LayerStateViewModel m) => m.ViewportPrintWidthChecked);

      //SetSiblings
      chkBoxVpVisible.SetSiblings(chkBoxVpColor, chkBoxVpPrintColor, chkBoxVpPrintWidth);
      chkBoxVpColor.SetSiblings(chkBoxVpVisible, chkBoxVpPrintColor, chkBoxVpPrintWidth);
      chkBoxVpPrintColor.SetSiblings(chkBoxVpVisible, chkBoxVpColor, chkBoxVpPrintWidth);
      chkBoxVpPrintWidth.SetSiblings(chkBoxVpVisible, chkBoxVpColor, chkBoxVpPrintColor);

      //SetLayout
      var paneVpVisible = new Panel { Content = chkBoxVpVisible, MinimumSize = new Size(120, 0) };
      var layout = new TableLayout
      {
        Padding = new Padding(15, 0, 0, 0),
        Spacing = new Size(4, 4),
        Rows =
        {
          new TableRow (new TableCell(paneVpVisible, false), new TableCell(chkBoxVpPrintColor, false)),
          new TableRow (chkBoxVpColor, chkBoxVpPrintWidth),
        }
      };
      layout.BindDataContext(c => c.Enabled, (LayerStateViewModel m) => m.ViewportPropertiesLayoutEnabled);

      return layout;
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Builds the grid's context menu once. Its Opening handler refreshes the enabled state of each
    /// item from the view model every time the menu opens.
    /// </summary>
    private ContextMenu CreateGridContextMenu()
    {
      // Cancel out edit mode if it's still active.
      m_grid.CancelEdit();

      var vm = ViewModel;
      if (vm is null)
        return null;

      // Create the context menu
      var contextMenu = new ContextMenu();

      // Create context menu item for restoring saved layer state.
      var restore = new ButtonMenuItem();
      restore.Text = vm.RestoreTooltip;
      restore.Click += (sender, e) => vm.RestoreLayerState();

      // Create context menu item for deleting saved layer state.
      var delete = new ButtonMenuItem { Text = vm.DeleteTooltip };
      delete.Click += (sender, e) => vm.DeleteLayerState();

      // Create context menu item for renaming the saved layer state
      var rename = new ButtonMenuItem { Text = vm.RenameTooltip };
      rename.Click +=
        (sender, e) =>
        {
          m_grid.Focus();
          // Starts editing column 0 of the first selected row. FirstOrDefault returns 0 when
          // nothing is selected.
          m_grid.BeginEdit(m_grid.SelectedRows.FirstOrDefault(), 0);
        };
      // Uses the same handler as the toolbar Add button, so a successful save drops straight into
      // naming the new row.
      var save = new ButtonMenuItem { Text = vm.SaveTooltip };
      save.Click += OnSaveClick;

      var update = new ButtonMenuItem { Text = vm.UpdateTooltip };
      update.Click += (sender, e) => vm.UpdateLayerState();

      // Add menu items in the order desired.
      contextMenu.Items.Add(restore);
      contextMenu.Items.Add(new SeparatorMenuItem());
      contextMenu.Items.Add(delete);
      contextMenu.Items.Add(rename);
      contextMenu.Items.Add(new SeparatorMenuItem());
      contextMenu.Items.Add(save);
      contextMenu.Items.Add(update);

      // Add cascading event event to context menu and set enable state based on current view model state.
      contextMenu.Opening +=
        (sender, e) =>
        {
          // Rename and Update have no flags of their own and follow RestoreEnabled.
          restore.Enabled = vm.RestoreEnabled;
          delete.Enabled = vm.DeleteEnabled;
          rename.Enabled = vm.RestoreEnabled;
          update.Enabled = vm.RestoreEnabled;
        };

      return contextMenu;
    }

    /// <summary>
    /// Offers the same actions as the grid menu plus Import, with its own localized labels and
    /// ordering. As in the grid menu, Update and Rename follow RestoreEnabled.
    /// </summary>
    private ContextMenu CreateGearContextMenu()
    {
      var vm = ViewModel;
      if (vm is null)
        return null;

      // Create the context menu
      var contextMenu = new ContextMenu();

      // Create context menu item for saving the layer state.
      var save = new ButtonMenuItem { Text = Localization.LocalizeString("Save layer state", 1680) };
      save.Click += OnSaveClick;

      var update = new ButtonMenuItem { Text = Localization.LocalizeString("Update selected layer state", 1681) };
      update.Click += (sender, e) => vm.UpdateLayerState();

      var restore = new ButtonMenuItem { Text = Localization.LocalizeString("Restore layer state", 1682) };
      restore.Click += (sender, e) => vm.RestoreLayerState();

      var delete = new ButtonMenuItem { Text = Localization.LocalizeString("Delete selected layer state", 1683) };
      delete.Click += (sender, e) => vm.DeleteLayerState();

      var rename = new ButtonMenuItem { Text = Localization.LocalizeString("Rename selected layer state", 1684) };
      rename.Click +=
        (sender, e) =>
        {
          m_grid.Focus();
          m_grid.BeginEdit(m_grid.SelectedRows.FirstOrDefault(), 0);
        };

      var import = new ButtonMenuItem { Text = Localization.LocalizeString("Import layer states from file", 1685) };
      import.Click += OnImportClick;

      // Add menu items in the order desired.
      contextMenu.Items.Add(save);
      contextMenu.Items.Add(update);
      contextMenu.Items.Add(new SeparatorMenuItem());
      contextMenu.Items.Add(restore);
      contextMenu.Items.Add(new SeparatorMenuItem());
      contextMenu.Items.Add(delete);
      contextMenu.Items.Add(rename);
      contextMenu.Items.Add(new SeparatorMenuItem());
      contextMenu.Items.Add(import);

      // Add cascading event event to context menu and set enable state based on current view model state.
      contextMenu.Opening +=
        (sender, e) =>
        {
          update.Enabled = vm.RestoreEnabled;
          restore.Enabled = vm.RestoreEnabled;
          delete.Enabled = vm.DeleteEnabled;
          rename.Enabled = vm.RestoreEnabled;
        };

      return contextMenu;
    }

    /// <summary>
    /// Any button other than the primary one cancels an active edit before the context menu is
    /// shown.
    /// </summary>
    private void OnGridViewMouseDown(object sender, MouseEventArgs e)
    {
      base.OnMouseDown(e);

      // Right clicked. cancel edit event and perform default context menu processing.
      if (e.Buttons != MouseButtons.Primary)
        m_grid.CancelEdit();
    }

    private void OnGridMouseDoubleClick(object sender, MouseEventArgs e)
    {
      // Marks the double click handled so the grid does not treat it as a request to edit the
      // cell.
      e.Handled = true;

      // Cancel out edit mode if it's still active.
      m_grid.CancelEdit();

      var vm = ViewModel;

      // Double click restores layer state
      if (ViewModel is not null)
        Application.Instance.AsyncInvoke(() => vm.RestoreLayerState());
    }

    private void OnGridCellEdited(object sender, GridViewCellEventArgs e)
    {
      var vm = ViewModel;

      // row.Text holds the edited value and row.Name the stored name; the edit applies only when
      // the item is a LayerState.
      if (ViewModel is not null && (e.Item is LayerState row))
      {
        // The new name is trimmed and compared without regard to case. "Front " to "Front" or
        // "Front" to "front" counts as unchanged, so no rename is attempted.
        var name = row.Text.Trim();

        // Is the name different?
        if (!string.Equals(row.Name, name, StringComparison.OrdinalIgnoreCase))
        {
          // A non-negative result is the renamed row's index and becomes the selection. A negative
          // result shows the returned error, unless that error is null or empty.
          int result = vm.RenameLayerState(row.Name, name, out string error);

          m_grid.Focus();
          if (result >= 0)
            m_grid.SelectedRows = new[] { result };

          else if (!string.IsNullOrEmpty(error))
            MessageBox.Show(RhinoEtoApp.MainWindow, error, vm.Title, MessageBoxType.Warning);
        }
      }
    }

    /// <summary>
    /// SaveLayerState returns the new row's index, or a negative value when nothing was saved.
    /// </summary>
    private void OnSaveClick(object sender, EventArgs e)
    {
      var vm = ViewModel;
      if (ViewModel is not null)
      {
        var i = vm.SaveLayerState();
        if (i >= 0)
        {
          m_grid.Focus();
          // Opens column 0 of the new row for editing so it can be named immediately. Committing
          // that edit goes through OnGridCellEdited.
          m_grid.BeginEdit(i, 0);
        }
      }
    }

    private void OnImportClick(object sender, EventArgs e)
    {
      var vm = ViewModel;

      if (ViewModel is not null)
      {
        // Get file to import from.
        string path = RhinoGet.GetFileName(GetFileNameMode.OpenImport, "*.3dm", vm.ImportTooltip, RhinoEtoApp.MainWindow);

        if (!string.IsNullOrEmpty(path))
        {
          // A negative result means the file could not be used and error explains why. Otherwise
          // the result is the number of states imported.
          int result = vm.ImportLayerStates(path, out string error);

          // Set focus back to grid.
          m_grid.Focus();

          // Can't validate input file
          if (result < 0)
          {
            MessageBox.Show(RhinoEtoApp.MainWindow, error, vm.Title, MessageBoxType.Warning);
            return;
          }

          // Import success
          string msg;
          // Picks a message matching the count: 0 gives the zero message, 1 the singular one, and
          // for example 5 formats "{0} layer states imported." into "5 layer states imported."
          if (result == 0)
            msg = Localization.LocalizeString("0 layer states imported.", 1686);
          else if (1 == result)
            msg = Localization.LocalizeString("1 layer state imported.", 1687);
          else msg = string.Format(Localization.LocalizeString("{0} layer states imported.", 1688), result);

          MessageBox.Show(RhinoEtoApp.MainWindow, msg, vm.Title, MessageBoxType.Information);
        }
      }
    }
    #endregion

    #region IPanel
    /// <summary>
    /// Closing and hiding both report the panel as not visible, and showing reports it as visible.
    /// The document serial number and reason are ignored.
    /// </summary>
    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
    {
      ViewModel?.OnShowHidePanel(false);
    }

    public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
    {
      ViewModel?.OnShowHidePanel(false);
    }

    public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
    {
      ViewModel?.OnShowHidePanel(true);
    }
    
    #endregion IPanel
    #region IHelp
    /// <summary>
    /// Relative help path used by the F1 key handler.
    /// </summary>
    public string HelpUrl => "Commands/LayerStateManager.htm";
    #endregion
  }
}

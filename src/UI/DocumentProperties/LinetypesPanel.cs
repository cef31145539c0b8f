/*
 * Shows a document-properties page for editing linetypes. It has a grid listing the linetypes with
 * a drawn pattern preview, and a property list below a splitter. Every control is bound to a
 * LinetypesViewModel, which is fetched or created per document and loaded before CreateUi builds
 * the controls and their bindings. Grid events push the selection into the view model. Name edits
 * are checked case-insensitively against both the list and the document. On macOS, renames and
 * pattern edits reach the document at once. The host drives OnActivate, OnApply and OnCancel, and
 * OnApply also stores the splitter height.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using static Rhino.PersistentSettings;
using Rhino.Resources;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;
using PaintColor = Rhino.ApplicationSettings.PaintColor;

namespace Commands.UI.DocumentProperties
{
  /// <summary>
  /// The constructor is private, so instances come only from the factory lambda handed to the host
  /// in NewHost.
  /// </summary>
  class LinetypesPanel : Panel, IDocumentPropertiesPage
  {
    /// <summary>
    /// Assigned in CreateUi; the event handlers and the button lambdas all reach the grid through
    /// this field, so it must not be replaced after the UI is built.
    /// </summary>
    GridView m_gv;

    /// <summary>
    /// Replaced by a fully configured splitter in CreateUi; OnApply reads its Panel1 height to save
    /// the layout.
    /// </summary>
    Splitter m_splitter = new Splitter();

    /// <summary>
    /// The DataContext must be set and the view model loaded before CreateUi runs, because
    /// CreateUi's bindings and its LinetypeChanged subscription dereference ViewModel.
    /// </summary>
    private LinetypesPanel(RhinoDoc doc, DocumentPropertiesHost host)
    {
      // The lookup is keyed by the view-model type, so a view model stored for this document is
      // reused rather than rebuilt; the factory ignores its argument and captures doc and host
      // instead.
      DataContext = doc?.RuntimeData.GetValue(typeof(LinetypesViewModel), rhinoDoc =>
      {
        return new LinetypesViewModel(doc, host);
      });
      Document = doc;
      // Reloads the list each time a panel is constructed; with a null doc the DataContext and
      // ViewModel are null and this call is skipped.
      ViewModel?.LoadLinetypes(doc);
      CreateUi();
    }

    /// <summary>
    /// Null whenever DataContext holds anything other than a LinetypesViewModel.
    /// </summary>
    public LinetypesViewModel ViewModel => DataContext as LinetypesViewModel;

    RhinoDoc Document { get; set; }

    /// <summary>
    /// The host receives a factory rather than a panel, so the panel is built from host.Document
    /// when the host invokes it.
    /// </summary>
    public static DocumentPropertiesHost NewHost(RhinoDoc doc)
    {
      return new DocumentPropertiesHost(doc, "Linetypes",
        Localization.LocalizeString("Linetypes", 1782), "doc_props_linetypes.png", "documentproperties/linetypes.htm",
        (host) =>
        {
          return new LinetypesPanel(host.Document, host);
        });
    }

    void CreateUi()
    {
      // Adds a 4-pixel inset on macOS only; other platforms get no padding.
      Padding = HostUtils.RunningOnOSX ? new Eto.Drawing.Padding(4) : new Eto.Drawing.Padding(0);

      var label = new Label { Text = Localization.LocalizeString("Model space scale", 1788) };
      // The 1.0 start value is overwritten by the binding below; the range allows any non-negative
      // scale in steps of 0.1 shown with 3 decimals.
      var scaleNumericUpDown = new NumericStepper
      {
        MinValue = 0.0,
        MaxValue = double.MaxValue,
        Increment = 0.1,
        DecimalPlaces = 3,
        Value = 1.0
      };
      scaleNumericUpDown.BindDataContext(c => c.Value, (LinetypesViewModel m) => m.LinetypeScaleValue);


      var searchBox = new SearchBox { PlaceholderText = Localization.LocalizeString("Search", 1855) };
      searchBox.BindDataContext(c => c.Text, (LinetypesViewModel m) => m.FilterText);

      m_gv = new GridView
      {
        ShowHeader = true,
        Border = BorderType.Line,
        GridLines = GridLines.Both,
      };

      m_gv.BindDataContext(c => c.DataStore, (LinetypesViewModel m) => m.LineTypeCollection);
      // Stores the selected index, then makes the Name column editable only when the view model
      // reports CanDelete. With no selection (index below 0), the column's editability stays as it
      // was.
      m_gv.SelectionChanged += (sender, args) =>
      {
        // m_gv.SelectionChanged handler occurs before Eto's handler to propagate data to DataModel SelectedRow property
        if (!(this.DataContext is LinetypesViewModel ltvm))
          return;
        ltvm.SelectedGridViewIndex = m_gv.SelectedRow;
        if (ltvm.SelectedGridViewIndex < 0)
          return;
        if (ltvm.CurrentLineTypeItem != null)
        {
          m_gv.Columns[0].Editable = ltvm.CanDelete;
        }
      };
      // Feeds a separate view-model property, SelectedRow, from the rows-changed event;
      // SelectedGridViewIndex is fed by the handler above.
      m_gv.SelectedRowsChanged += (sender, args) =>
      {
        if (!(this.DataContext is LinetypesViewModel ltvm))
          return;
        ltvm.SelectedRow = m_gv.SelectedRow;
      };
      m_gv.Shown += (sender, args) =>
      {
        // LastSelectedIndex is static, so it carries over between panels; ElementAtOrDefault
        // returns null for an index outside the list, so a stale index after the list shrank
        // selects nothing.
        if (ViewModel.LineTypeCollection.ElementAtOrDefault(LinetypesViewModel.LastSelectedIndex) != null)
        {
          m_gv.SelectedRow = LinetypesViewModel.LastSelectedIndex;
          m_gv.ScrollToRow(LinetypesViewModel.LastSelectedIndex);
        }
      };

      // Validates a renamed grid cell; a name is accepted only if no other row and no document
      // linetype already use it, ignoring case.
      m_gv.CellEdited += (sender, args) =>
      {
        if (Document == null)
          return;
        if (!(this.DataContext is LinetypesViewModel ltvm))
          return;
        // Guards against an edit event for a row that no longer exists in the collection.
        if (args.Row >= ltvm.LineTypeCollection.Count)
          return;

        string name = ltvm.LineTypeCollection[args.Row].Name?.ToLowerInvariant();
        // An emptied name is replaced by an unused name from the document rather than rejected.
        if (string.IsNullOrEmpty(name))
        {
          ltvm.LineTypeCollection[args.Row].Name = Document.Linetypes.GetUnusedLinetypeName();
          name = ltvm.LineTypeCollection[args.Row].Name?.ToLowerInvariant();
        }
        // The edited row counts itself, so a count of 1 means no other row shares the name.
        bool uniqueName = ltvm.LineTypeCollection.Count(c => c.Name?.ToLowerInvariant() == name) <= 1;

        if (uniqueName)  // needs to be unique in the list
        {
          // check that it exists in document or it's new
          uniqueName = (Document?.Linetypes.Count(c => c.Name?.ToLowerInvariant() == name) == 0);
        }
        // Example: another row is named "Dashed" and this row is renamed "dashed". The lowercase
        // count is 2, so the name is reverted, the edit is cancelled and the loop selects the
        // existing "Dashed" row.
        if (uniqueName == false)
        {
          // reset the name to what it was before
          ltvm.LineTypeCollection[args.Row].Name = (ltvm.LineTypeCollection[args.Row].LineType)?.Name;
          m_gv.CancelEdit();
          
          // select the row that existed that has the same name
          for (int row = 0; row < ltvm.LineTypeCollection.Count; row++)
          {
            if (ltvm.LineTypeCollection[row].Name?.ToLowerInvariant() == name)
            {
              m_gv.SelectRow(row);
              m_gv.ScrollToRow(row);
              break;
            }
          }
        }
        else
        {
          // A row that passed the rename check is marked deletable, and its name is mirrored into
          // the view model's Name for the property list.
          ltvm.LineTypeCollection[args.Row].CanDelete = true;
          ltvm.Name = ltvm.LineTypeCollection[args.Row].Name;
          if (HostUtils.RunningOnOSX)
          {
            // 31-oct-13 Modifications to the document combined with setting undo recording to true causes
            //          dangling pointers in Rhino and Rhino eventually crashes. This problem does not exist on
            //          Windows because Windows code does not modify the document (does not call CommitChanges)
            //          until the panel closes.
            if (Document == null)
              return;
            Document.UndoRecordingEnabled = true;
            // Looks up the document linetype by the row's LineType name, not by the newly typed
            // name; if no linetype is found, the rename is not committed here.
            string name2 = ltvm.LineTypeCollection[args.Row].LineType.Name;
            Linetype linetype = Document.Linetypes.FindName(name2);
            if (linetype == null)
              return;
            // Wrapping the rename in an undo record makes it a single undoable step; the redraw
            // refreshes views that draw this linetype.
            using (new RhinoDocUndoRecord(Document, Localization.LocalizeString("Rename Linetype", 2626)))
            {
              linetype.Name = ltvm.LineTypeCollection[args.Row].Name;
              linetype.CommitChanges();
              Document.Views.Redraw();
            }
          }
        }
      };

      // set up columns
      var dc = new DrawableCell();
      // The pattern column is a DrawableCell, so each row's preview is painted by Dc_Paint2 rather
      // than shown as text.
      dc.Paint += Dc_Paint2;
      m_gv.Columns.Add(new GridColumn
      {
        DataCell = new TextBoxCell { Binding = Binding.Property((LineTypeItem r) => r.Name) },
        Width = 100,
        Editable = true,
        HeaderText = Localization.LocalizeString("Name", 1783),
        AutoSize = true
      });
      // The pattern column is read-only and takes up the spare width; a 28-pixel row height leaves
      // room for the drawn preview.
      m_gv.Columns.Add(new GridColumn { DataCell = dc, Width = 400, Editable = false, HeaderText = Localization.LocalizeString("Pattern", 1784), Expand = true });
      m_gv.RowHeight = 28;

      var txt_name = new TextBox();
      var txt_binding = txt_name.BindDataContext(c => c.Text, (LinetypesViewModel m) => m.Name);
      // While the box has focus, the binding is switched to manual, so each keystroke neither
      // writes to nor is overwritten by ViewModel.Name.
      txt_name.GotFocus += (sender, args) => { txt_binding.Mode = DualBindingMode.Manual; };
      // On leaving, the typed text is written to the view model, two-way binding is restored and
      // refreshed, and the selected grid row is redrawn to show the new name.
      txt_name.LostFocus += (sender, args) =>
      {
        ViewModel.Name = txt_name.Text;
        txt_binding.Mode = DualBindingMode.TwoWay;
        txt_binding.Update();
        m_gv.ReloadData(ViewModel.SelectedRow);
      };

      var pattern_name = new TextBox();
      pattern_name.BindDataContext(c => c.Text, (LinetypesViewModel m) => m.Pattern);
      pattern_name.BindDataContext(c => c.Enabled, (LinetypesViewModel m) => m.CanDelete);
      // Redraws the selected grid row after each key so its preview follows the typed segments; on
      // macOS the document linetypes are updated at once.
      pattern_name.KeyUp += (sender, e) =>
      {
        if (!(this.DataContext is LinetypesViewModel ltvm))
          return;
        m_gv.ReloadData(ltvm.SelectedRow);
        if (HostUtils.RunningOnOSX)
        {
          ltvm.UpdateDocLinetypesOnMac();
        }
      };

      var segmentUnits = new DropDown();
      // The order of Items defines the index bound to PatternUnitsSelectedIndex: 0 is millimeters
      // and 1 is inches, so reordering changes what each index means.
      segmentUnits.Items.Add(Localization.LocalizeString("Millimeters", 2955));
      segmentUnits.Items.Add(Localization.LocalizeString("Inches", 2956));
      segmentUnits.BindDataContext(c => c.SelectedIndex, (LinetypesViewModel m) => m.PatternUnitsSelectedIndex);

      var capStyle = new DropDown();
      // The same index mapping applies to the cap style (0 round, 1 flat, 2 square) and to the
      // join style below (0 round, 1 miter, 2 bevel).
      capStyle.Items.Add(Localization.LocalizeString("Round", 2353));
      capStyle.Items.Add(Localization.LocalizeString("Flat", 2354));
      capStyle.Items.Add(Localization.LocalizeString("Square", 2355));
      capStyle.BindDataContext(c => c.SelectedIndex, (LinetypesViewModel m) => m.SelectedCapStyleIndex);
      capStyle.BindDataContext(c => c.Enabled, (LinetypesViewModel m) => m.CanDelete);

      var joinStyle = new DropDown();
      joinStyle.Items.Add(Localization.LocalizeString("Round", 2357));
      joinStyle.Items.Add(Localization.LocalizeString("Miter", 2358));
      joinStyle.Items.Add(Localization.LocalizeString("Bevel", 2359));
      joinStyle.BindDataContext(c => c.SelectedIndex, (LinetypesViewModel m) => m.SelectedJoinStyleIndex);
      joinStyle.BindDataContext(c => c.Enabled, (LinetypesViewModel m) => m.CanDelete);

      // Width has a minimum of 0 but no maximum; input goes through unit parsing.
      var widthNumericUpDown = new NumericUpDownWithUnitParsing(isDistanceType: true) { MinValue = 0.0, DecimalPlaces = 2 };
      widthNumericUpDown.BindDataContext(c => c.Value, (LinetypesViewModel m) => m.Width);
      widthNumericUpDown.BindDataContext(c => c.Enabled, (LinetypesViewModel m) => m.CanDelete);

      var unitList = new DropDown();
      unitList.BindDataContext(c => c.DataStore, (LinetypesViewModel m) => m.UnitList);
      unitList.BindDataContext(c => c.SelectedIndex, (LinetypesViewModel m) => m.SelectedWidthUnitIndex);
      unitList.BindDataContext(c => c.Enabled, (LinetypesViewModel m) => m.CanDelete);

      var enableTaper = new CheckBox();
      enableTaper.BindDataContext(c => c.Checked, (LinetypesViewModel m) => m.TaperEnabled);
      enableTaper.BindDataContext(c => c.Enabled, (LinetypesViewModel m) => m.CanDelete);

      // Taper position is limited to 0 through 1. It and the two taper widths below are enabled by
      // TaperEnabled, not by CanDelete.
      var taperNumericUpDown = new NumericUpDownWithUnitParsing(isDistanceType: true) { MinValue = 0.0, MaxValue = 1.0, DecimalPlaces = 2, Increment = 0.1 };
      taperNumericUpDown.BindDataContext(c => c.Value, (LinetypesViewModel m) => m.TaperPosition);
      taperNumericUpDown.BindDataContext(c => c.Enabled, (LinetypesViewModel m) => m.TaperEnabled);

      var taperWidthNumericUpDown = new NumericUpDownWithUnitParsing(isDistanceType: true) { MinValue = 0.0, DecimalPlaces = 2 };
      taperWidthNumericUpDown.BindDataContext(c => c.Value, (LinetypesViewModel m) => m.TaperWidth);
      taperWidthNumericUpDown.BindDataContext(c => c.Enabled, (LinetypesViewModel m) => m.TaperEnabled);

      var taperEndNumericUpDown = new NumericUpDownWithUnitParsing(isDistanceType: true) { MinValue = 0.0, DecimalPlaces = 2 };
      taperEndNumericUpDown.BindDataContext(c => c.Value, (LinetypesViewModel m) => m.TaperEndWidth);
      taperEndNumericUpDown.BindDataContext(c => c.Enabled, (LinetypesViewModel m) => m.TaperEnabled);

      var alwaysModelUnits = new CheckBox();
      alwaysModelUnits.BindDataContext(c => c.Checked, (LinetypesViewModel m) => m.AlwaysModelDistances);

      var styleList = new OptionsList();

      // Pattern
      styleList.AddSection(Localization.LocalizeString("Pattern", 1785));
      styleList.AddSectionItem(Localization.LocalizeString("Name", 2619), txt_name);
      styleList.AddSectionItem(Localization.LocalizeString("Segments", 2620), pattern_name);
      styleList.AddSectionItem(Localization.LocalizeString("Segment Units", 2621), segmentUnits);

      // Styling
      styleList.AddSection(Localization.LocalizeString("Styling", 2622));
      styleList.AddSectionItem(Localization.LocalizeString("Cap style", 2352), capStyle);
      styleList.AddSectionItem(Localization.LocalizeString("Join style", 2356), joinStyle);

      // Width
      styleList.AddSection(Localization.LocalizeString("Width", 2468));
      styleList.AddSectionItem(Localization.LocalizeString("Width", 2468), widthNumericUpDown);
      styleList.AddSectionItem(Localization.LocalizeString("Width Units", 2469), unitList);

      // Taper
      styleList.AddSection(Localization.LocalizeString("Taper", 2470));
      styleList.AddSectionItem(Localization.LocalizeString("Tapered", 2623), enableTaper);
      styleList.AddSectionItem(Localization.LocalizeString("Taper Position", 2471), taperNumericUpDown);
      styleList.AddSectionItem(Localization.LocalizeString("Taper Width", 2472), taperWidthNumericUpDown);
      styleList.AddSectionItem(Localization.LocalizeString("End Width", 2473), taperEndNumericUpDown);

      styleList.AddSection(Localization.LocalizeString("Print and Display", 2624));
      styleList.AddSectionItem(Localization.LocalizeString("Use model units", 2625), alwaysModelUnits);

      // This must go after pattern lines are added
      styleList.BindDataContext(c => c.Enabled, (LinetypesViewModel m) => m.CanDelete);

      // Any linetype change repaints the whole grid so previews redraw; macOS also reloads the
      // selected row's data.
      ViewModel.LinetypeChanged += (sender, args) =>
      {
        m_gv.Invalidate();
        if (HostUtils.RunningOnOSX)
        {
          if (ViewModel.SelectedRow >= 0)
            m_gv.ReloadData(ViewModel.SelectedRow);
        }
      };

      var mainTable = new RhinoPanelTableLayout();

      var topButtonsStackLayout = new TableLayout {
        Spacing = new Size(8, 8),
        Padding = new Eto.Drawing.Padding(0, 0, 0, 4),
        Rows = {
          new TableRow(
            new TableCell(CreateIconButtonsStackLayout(), true),
            new TableCell(label),
            new TableCell(scaleNumericUpDown)
          )
        }
      };

      var gridSectionTableLayout = new TableLayout
      {
        Padding = new Eto.Drawing.Padding(0, 10, 0, 10),
        Rows =
        {
          new TableRow(new TableCell(m_gv, true)) {ScaleHeight = true}
        }
      };

      var linetypeGroup = new RhinoPanelTableLayout
      {
        Rows =
        {
          new TableRow(new TableCell(topButtonsStackLayout)),
          new TableRow(new TableCell(searchBox, true)),
          new TableRow(new TableCell(m_gv)) {ScaleHeight = true}
        }
      };

      m_splitter = new Splitter
      {
        Orientation = Orientation.Vertical,
        Panel1 = new Panel { Content = linetypeGroup },
      };

      // Restores the saved height of the list area, defaulting to 170; OnApply writes the same
      // setting key back.
      m_splitter.Panel1.Height = RhinoAppSettings.GetInteger("OptionsLinetypeSplitter", 170);

      m_splitter.Panel2 = new Scrollable
      {
        Border = BorderType.None,
        Content = styleList,
      };

      // The minimum sizes keep both the list and the property area visible when the splitter is
      // dragged.
      m_splitter.Panel1MinimumSize = 120;
      m_splitter.Panel2MinimumSize = 100;

      mainTable.Rows.Add(new TableRow(new TableCell(m_splitter, true)) { ScaleHeight = true });

      // set content
      Content = mainTable;

      // Hands the grid the panel's view model explicitly, so its DataStore binding resolves
      // against that object.
      m_gv.DataContext = DataContext;
    }

    RhinoButtonRow CreateIconButtonsStackLayout()
    {
      var btnNew = new ImageButton
      {
        ToolTip = Localization.LocalizeString("New", 1304),
        Image = Assets.Rhino.Eto.Icons.TryGet(ResourceIds.Svg_SetLineTypeSvg, new Size(16, 16)),
        UseOverlayIcon = true
      };
      // After adding, selects and scrolls to the last row of the collection.
      btnNew.Click += (s, e) => {
        ViewModel.AddButtonCommand();
        m_gv.SelectRow(ViewModel.LineTypeCollection.Count - 1);
        m_gv.ScrollToRow(ViewModel.LineTypeCollection.Count - 1);
      };

      var btnCopy = new ImageButton
      {
        ToolTip = Localization.LocalizeString("Copy", 1811),
        Image = Assets.Rhino.Eto.Icons.TryGet(ResourceIds.DocumentsSvg, new Size(16, 16)),
      };
      btnCopy.Click += (s, e) =>
      {
        ViewModel.CopyButtonCommand();
        // Reselects only when SelectedRow lies between 1 and Count - 1; the selection uses
        // SelectedGridViewIndex and the scroll uses SelectedRow.
        if (ViewModel.SelectedRow > 0 && ViewModel.SelectedRow < ViewModel.LineTypeCollection.Count)
        {
          m_gv.SelectRow(ViewModel.SelectedGridViewIndex);
          m_gv.ScrollToRow(ViewModel.SelectedRow);
        }
      };

      var btnDelete = new ImageButton
      {
        ToolTip = Localization.LocalizeString("Delete", 1790)
      };
      // The Delete button's enabled state and its image both come from the view model, so it
      // follows the current selection.
      btnDelete.BindDataContext(c => c.Enabled, (LinetypesViewModel m) => m.CanDelete);
      btnDelete.BindDataContext(c => c.Image, (LinetypesViewModel m) => m.DeleteImage);
      btnDelete.Click += (s, e) => { ViewModel.DeleteButtonCommand(); };

      var btnImport = new ImageButton
      {
        ToolTip = Localization.LocalizeString("Import...", 1791),
        Image = Assets.Rhino.Eto.Icons.TryGet(ResourceIds.ImportPng, new Size(16, 16)),
      };
      // ParentWindow is passed so the import command has an owner window for whatever it shows.
      btnImport.Click += (sender, args) => { ViewModel.ImportButtonCommand(ParentWindow); };

      var btnReload = new ImageButton
      {
        ToolTip = Localization.LocalizeString("Add Defaults", 2497),
        Image = Assets.Rhino.Eto.Icons.TryGet(ResourceIds.RestoreWorkspaceSvg, new Size(16, 16)),
      };
      btnReload.Click += (sender, args) => { ViewModel.ReloadButtonCommand(); };

      var layout = new RhinoButtonRow();
      layout.AddButton(btnNew);
      layout.AddButton(btnCopy);
      layout.AddButton(btnDelete);
      layout.AddButton(btnImport);
      layout.AddButton(btnReload);
      return layout;
    }

    /// <summary>
    /// Paints one row's preview into the cell's clip rectangle, using the enabled-text paint color
    /// so the pattern matches the text colour; items that are not LineTypeItem draw nothing.
    /// </summary>
    void Dc_Paint2(object sender, CellPaintEventArgs e)
    {
      if (!(e.Item is LineTypeItem lineItem))
        return;

      var color = Rhino.ApplicationSettings.AppearanceSettings.GetPaintColor(PaintColor.TextEnabled).ToEto();
      Eto.Drawing.Graphics g = e.Graphics;
      var bounds = e.ClipRectangle;

      LinetypeDialogCustom.DrawLinetypePreview(Document, lineItem.LineType, (int)bounds.Width, (int)bounds.Height, g, color);
    }

    /// <summary>
    /// Only activation is forwarded to the view model; deactivation does nothing, and the page
    /// always reports success.
    /// </summary>
    public bool OnActivate(bool active)
    {
      if (active)
      {
        ViewModel?.OnActivate();
      }
      return true;
    }

    /// <summary>
    /// The splitter height is saved before the view model applies; when there is no view model, the
    /// apply counts as successful.
    /// </summary>
    public bool OnApply()
    {
      RhinoAppSettings.SetInteger("OptionsLinetypeSplitter", m_splitter.Panel1.Height);
      return ViewModel?.OnApply() ?? true;
    }

    public void OnCancel()
    {
      ViewModel.OnCancel();
    }

    /// <summary>
    /// Delegates to a native call keyed by the document's runtime serial number and casts the
    /// integer it returns to Result.
    /// </summary>
    public Result RunScript(RhinoDoc doc, RunMode mode)
    {
      return (Result)UnsafeNativeMethods.RHC_RhDocPropsLinetypeRunScript(doc.RuntimeSerialNumber);
    }
  }
}

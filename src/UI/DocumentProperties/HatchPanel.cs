/*
 * A document properties page that lists the document's hatch patterns in a grid, with each
 * pattern's name and drawn preview, plus hatch-scaling controls and Delete, Import and Rename
 * buttons. NewHost registers the page with a DocumentPropertiesHost, which builds the panel from a
 * factory. The panel sets a HatchViewModel as its DataContext, and the grid rows, selected row,
 * scaling checkbox, scale value, button commands and enabled states are all bound to that view
 * model. When the host activates the page or applies or cancels changes, the call is passed to the
 * view model. Scripted runs go to a native call instead. The paint handler draws preview lines,
 * skips invalid patterns and catches exceptions.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Theme;

namespace Commands.UI.DocumentProperties
{
    class HatchPanel : Panel, IDocumentPropertiesPage
    {
        RhinoDoc m_doc;
        GridView m_gv;
        /// <summary>
        /// Builds the host with the page key, its localized title, icon and help path, and a
        /// factory that creates the panel for the host's document when it is needed.
        /// </summary>
        public static DocumentPropertiesHost NewHost(RhinoDoc doc)
        {
            return new DocumentPropertiesHost(doc, "Hatch",
              Localization.LocalizeString("Hatch", 1770), "doc_props_hatches.png", "documentproperties/hatch.htm",
              host =>
              {
                  return new HatchPanel(host.Document, host);
              });
        }

        /// <summary>
        /// DataContext must be set before InitializeContent, because InitializeContent reads
        /// ViewModel.DeleteCommand and the other commands directly while it builds the buttons.
        /// </summary>
        HatchPanel(RhinoDoc doc, DocumentPropertiesHost host)
        {
            var viewModel = new HatchViewModel(doc, host);
            DataContext = viewModel;
            m_doc = doc;
            InitializeContent();
        }

        /// <summary>
        /// Returns null if DataContext holds anything other than a HatchViewModel. OnActivate and
        /// OnApply allow for that case.
        /// </summary>
        public HatchViewModel ViewModel => DataContext as HatchViewModel;

        /// <summary>
        /// Only activation is passed to the view model. Deactivation does nothing, and the page
        /// always reports true.
        /// </summary>
        public bool OnActivate(bool active)
        {
            if (active)
                ViewModel?.OnActivate();

            return true;
        }
        /// <summary>
        /// Without a view model, apply reports success.
        /// </summary>
        public bool OnApply()
        {
            return ViewModel?.OnApply() ?? true;
        }
        public void OnCancel()
        {
            ViewModel.OnCancel();
        }
        /// <summary>
        /// Ignores the run mode. It passes the document's runtime serial number to a native routine
        /// and casts the integer it returns to a Result.
        /// </summary>
        public Result RunScript(RhinoDoc doc, RunMode mode)
        {
            var rc = UnsafeNativeMethods.RHC_RhDocPropsHatchPatternRunScript(doc.RuntimeSerialNumber);
            return (Result)rc;
        }
        void InitializeContent()
        {
            Padding = HostUtils.RunningOnOSX ? new Padding(4) : new Padding(0);

            // For now use GridView
            m_gv = new GridView
            {
                ShowHeader = true,
                Border = BorderType.Line,
                GridLines = GridLines.Both,
                RowHeight = 70,
                Height = 100
            };
            m_gv.BindDataContext(c => c.DataStore, (HatchViewModel m) => m.HatchCollection);
            // Two-way binding built from delegates: the grid's SelectedRow is read and set
            // directly, and SelectedRowsChanged is used to detect changes. A selection the user
            // makes updates the view model, and a value set in the view model selects a grid row.
            m_gv.BindDataContext(Binding.Delegate((GridView c) => { return c.SelectedRow; }, (GridView c, int i) => { c.SelectedRow = i; }, (GridView c, EventHandler<EventArgs> eh) => { c.SelectedRowsChanged += eh; }, (GridView c, EventHandler<EventArgs> eh) => { c.SelectedRowsChanged -= eh; }), Binding.Property((HatchViewModel m) => m.SelectedRow), DualBindingMode.TwoWay);

            var dc = new DrawableCell();
            dc.Paint += Dc_Paint;
            // Grid rows are HatchItem objects, and this column shows their Name.
            m_gv.Columns.Add(new GridColumn { DataCell = new TextBoxCell { Binding = Binding.Property<HatchItem, string>(r => r.Name) }, Width = 100, Editable = false, HeaderText = Localization.LocalizeString("Name", 1771) });
            m_gv.Columns.Add(new GridColumn { DataCell = dc, Width = 300, Editable = false, HeaderText = Localization.LocalizeString("Pattern", 1772), Expand = true });

            var hatchScaling = new CheckBox { Text = Localization.LocalizeString("Enable hatch scaling", 1773) };
            // EnableHatchScaling drives both this checkbox and, further down, the stepper's
            // Enabled state, so the scale can only be edited while scaling is turned on.
            hatchScaling.BindDataContext(c => c.Checked, (HatchViewModel m) => m.EnableHatchScaling);

            var hatchScalingText = new Label { Text = Localization.LocalizeString("Model space hatch scale:", 1774) };
            // Scale values are 0 or greater, step by 0.1 and show 3 decimals (up to 10 when
            // typed). The initial 1.0 is replaced by the bound ModelSpaceHatchScale.
            var hatchScale = new NumericStepper
            {
                MinValue = 0,
                Increment = 0.1,
                DecimalPlaces = 3,
                Value = 1.0,
                MaximumDecimalPlaces = 10
            };
            hatchScale.BindDataContext(c => c.Value, (HatchViewModel m) => m.ModelSpaceHatchScale);
            hatchScale.BindDataContext(c => c.Enabled, (HatchViewModel m) => m.EnableHatchScaling);

            var layout1 = new TableLayout
            {
                Spacing = new Size(4, 4)
            };
            layout1.Rows.Add(new TableRow(new TableCell(hatchScalingText), new TableCell(hatchScale), null));

            // This button runs DeleteCommand, and CanDelete controls whether it is enabled.
            var btn_addHatch = new Button
            {
                Text = Localization.LocalizeString("Delete", 1775),
                Command = ViewModel.DeleteCommand,
            };
            btn_addHatch.BindDataContext(c => c.Enabled, (HatchViewModel m) => m.CanDelete);

            var btn_inserthatch = new Button
            {
                Text = Localization.LocalizeString("Import...", 1776),
                Command = ViewModel.ImportCommand
            };
            // Runs alongside ImportCommand. It reassigns the DataStore to refresh the grid and
            // selects the last row. ScrollToRow then reads vm.SelectedRow, which the two-way
            // binding updates from the grid's selection.
            btn_inserthatch.Click += (sender, args) => 
            {
                if(!(DataContext is HatchViewModel vm))
                    return;

                m_gv.DataStore = ViewModel.HatchCollection;
                m_gv.SelectRow(vm.HatchCollection.Count-1);
                m_gv.ScrollToRow(vm.SelectedRow);
            };

            var btn_renameHatch = new Button
            {
                Text = Localization.LocalizeString("Rename...", 1777),
                Command = ViewModel.RenameCommand
            };
            btn_renameHatch.BindDataContext(c => c.Enabled, (HatchViewModel m) => m.CanRename);
            // The grid is invalidated so the renamed pattern's Name cell is redrawn.
            btn_renameHatch.Click += (sender, args) => { m_gv.Invalidate(); };

            var layout2 = new TableLayout
            {
                Spacing = new Size(4, 4)
            };
            // The empty trailing cell is set to scale, so it takes the spare width and keeps the
            // three buttons packed to the left.
            layout2.Rows.Add(new TableRow(new TableCell(btn_addHatch), new TableCell(btn_inserthatch), new TableCell(btn_renameHatch), new TableCell(null, true)));

            var layout3 = new StackLayout
            {
                Spacing = 15,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                Orientation = Orientation.Vertical,
                Items =
                {
                    new StackLayoutItem(m_gv, false)
                    {
                        // Only the grid expands, so extra height goes to it and the scaling
                        // controls and buttons stay at the bottom.
                        Expand = true,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    },
                    new StackLayoutItem(hatchScaling, false)
                    {
                        Expand = false,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Bottom
                    },
                    new StackLayoutItem(layout1, false)
                    {
                        Expand = false,
                        VerticalAlignment = VerticalAlignment.Bottom
                    },
                    new StackLayoutItem(layout2, false)
                }
            };

            // 500 is the smallest height we've seen the grid view get to and still be usable on a mac
            // Rather than hard code this the intent here is to set the layout manager minimum size
            // based on the size of the grid view.
            if (HostUtils.RunningOnOSX)
                layout3.MinimumSize = new Size(0, 500);

            // The row's ScaleHeight lets the stack layout fill the panel's full height.
            var layoutPanel = new RhinoPanelTableLayout();
            layoutPanel.Rows.Add(new TableRow(new TableCell(layout3, true))
            {
                ScaleHeight = true
            });

            Content = layoutPanel;
        }

        /// <summary>
        /// Works like the import dialog's painter, with some differences. The pen width comes from
        /// the main window's logical pixel size. The bounds shrink by exactly 1. A missing or
        /// invalid pattern leaves the cell blank, with no outline. Exceptions are caught here.
        /// </summary>
        private void Dc_Paint(object sender, CellPaintEventArgs e)
        {
            try
            {
                // Called in three situations.
                // * column paint for each row
                // * on load of HatchPatternUi
                // * on toggle between import boxes being selected

                // prevent errors on cell selection paints
                if (e.Item is not HatchItem hatchItem)
                {
                    return;
                }

                Graphics graphics = e.Graphics;
                Color colorForegroundText = ThemeSettings.Content.Text.Enabled;
                // cell is selected and grid has focus
                if (e.CellState == CellStates.Selected && m_gv.HasFocus)
                {
                    colorForegroundText = ThemeSettings.Content.Text.Highlight;
                }

                var pixelSize = RhinoEtoApp.MainWindow?.LogicalPixelSize ?? 1;
                var pen = new Pen(colorForegroundText, pixelSize);
                var r = graphics.ClipBounds;
                r.Width -= 1;
                r.Height -= 1;

                // Returning here also skips the outline at the end, so cells for missing or
                // invalid patterns are not drawn at all.
                if (hatchItem.HatchPattern == null || !hatchItem.HatchPattern.IsValid)
                {
                    return;
                }
                else
                {
                    Line[] preview = hatchItem.HatchPattern?.CreatePreviewGeometry((int)graphics.ClipBounds.Width, (int)graphics.ClipBounds.Height, 0.0);

                    // When there are no preview lines, the cell is filled solid in the line color.
                    if (preview != null && preview.Any())
                    {
                        foreach (Line line in preview)
                        {
                            // Y is negated to flip the preview vertically into Eto's
                            // downward-growing Y axis.
                            var pointFStart = new PointF(Convert.ToSingle(line.PointAt(0).X), Convert.ToSingle(line.PointAt(0).Y) * -1);
                            var pointFEnd = new PointF(Convert.ToSingle(line.PointAt(1).X), Convert.ToSingle(line.PointAt(1).Y) * -1);
                            graphics.DrawLine(pen, pointFStart, pointFEnd);
                        }
                    }
                    else
                    {
                        graphics.FillRectangle(colorForegroundText, r);
                    }
                }

                graphics.DrawRectangle(pen, r);
            }
            catch (Exception ex)
            {
                // A failure is written to debug output and sent to the exception report rather
                // than propagating out of the paint event.
                HostUtils.DebugString(
                    "Exception caught during hatch drawing to eto grid event in hatch panel ");
                HostUtils.ExceptionReport(ex);
            }
        }
    }
}

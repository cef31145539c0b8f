/*
 * Shows a dialog that lists hatch patterns, one row per pattern, with a checkbox, the pattern name
 * and a drawn preview, so the user can choose which ones to import. The constructor wraps each
 * incoming pattern in a HatchImport row that starts checked, and binds the grid to
 * HatchCollection. HatchCollection is public, so the check states the user sets can be read from
 * the dialog object. Clicking any column header sets every row to one shared check state, which
 * flips on each click. A DrawableCell paint handler draws each pattern's preview inside its cell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Eto.Drawing;
using Eto.Forms;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.UI.Forms;
using Rhino.UI.Theme;

namespace Commands.UI.DocumentProperties
{
    public class HatchImportUi : CommandDialog
    {
        private readonly GridView m_gv;
        public ObservableCollection<HatchImport> HatchCollection;
        /// <summary>
        /// Shared check state for the header toggle. It starts true to match the rows, which are
        /// all created checked, so the first header click unchecks every row.
        /// </summary>
        private bool m_last_check_states = true;
        public HatchImportUi(IEnumerable<HatchPattern> hatches)
        {
            Resizable = true;
            MinimumSize = new Size(650, 400);

            HatchCollection = new ObservableCollection<HatchImport>();
            foreach (var hatch in hatches)
            {
                HatchCollection.Add(new HatchImport {HatchPattern = hatch, CheckState = true});
            }


            var dc = new DrawableCell();
            dc.Paint += Dc_Paint;
            m_gv = new GridView {AllowMultipleSelection = false, RowHeight = 70};
            m_gv.Columns.Add(new GridColumn
            {
                DataCell = new CheckBoxCell
                {
                    Binding = Binding.Property<HatchImport, bool?>(r => r.CheckState)
                },
                AutoSize = true,
                Editable = true,
                Sortable = true,
                HeaderText = "+/-"
            });

            m_gv.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell
                {
                    Binding = Binding.Property<HatchImport, string>(r => r.HatchPattern.Name)
                },
                Editable = false,
                HeaderText = Localization.LocalizeString("Name", 1778),
                AutoSize = true
            });

            m_gv.Columns.Add(new GridColumn
            {
                DataCell = dc,
                Width = 200,
                Editable = false,
                HeaderText = Localization.LocalizeString("Pattern", 1779),
                Expand = true
            });

            // take header sort message for toggling check states
            m_gv.ShowHeader = true;
            m_gv.ColumnHeaderClick += M_gv_ColumnHeaderClick;
            m_gv.Height = 400;
            m_gv.Width = 450;

            m_gv.DataStore = HatchCollection;

            var label = new Label
            {
                Text = Localization.LocalizeString("Select hatch patterns to import", 1812)
            };

            var layout = new TableLayout {Spacing = new Size(8, 8)};
            layout.Rows.Add(new TableRow(new TableCell(label, true)));
            layout.Rows.Add(new TableRow(new TableCell(m_gv, true))
            {
                ScaleHeight = true
            });
            Content = layout;
            Buttons = ShowButtons.Ok | ShowButtons.Cancel;
            Padding = new Padding(10, 10);
            Title = Localization.LocalizeString("Import Hatch Pattern", 1813);
        }

        /// <summary>
        /// The handler ignores which column was clicked. It flips the shared flag and writes it to
        /// every row, overwriting any boxes the user changed one by one. For example, after
        /// construction the first click leaves all rows false and the second leaves all rows true.
        /// </summary>
        private void M_gv_ColumnHeaderClick(object sender, GridColumnEventArgs e)
        {
            m_last_check_states = !m_last_check_states; // toggle state

            int i = 0;
            foreach (var hatch in HatchCollection)
            {
                hatch.CheckState = m_last_check_states;
                // Each row is reloaded by its index so its checkbox cell redraws with the new
                // value. The counter i supplies that index, which foreach does not give.
                m_gv.ReloadData(i);
                i++;
            }
        }

        /// <summary>
        /// Paints the preview column. The line color is the theme's highlight only when the cell is
        /// selected and the grid has focus. The pen width is the parent window's logical pixel
        /// size, or 1 before there is a parent window.
        /// </summary>
        private void Dc_Paint(object sender, CellPaintEventArgs e)
        {
            // Called in three situations.
            // * column paint for each row
            // * on load of HatchPatternUi
            // * on toggle between import boxes being selected

            // prevent errors on cell selection paints
            if (e.Item is not HatchImport hatchImport)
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

            var pixelSize = ParentWindow?.LogicalPixelSize ?? 1;
            var pen = new Pen(colorForegroundText, pixelSize);
            var r = graphics.ClipBounds;
            // The bounds shrink by one pen width so the outline drawn at the end stays inside the
            // cell.
            r.Width -= pixelSize;
            r.Height -= pixelSize;

            Line[] preview = hatchImport.HatchPattern.CreatePreviewGeometry((int) graphics.ClipBounds.Width, (int) graphics.ClipBounds.Height, 0.0);
            if (System.Linq.Enumerable.Any(preview))
            {
                foreach (Line line in preview)
                {
                    // Y is negated to flip the preview vertically, because Eto drawing coordinates
                    // grow downward.
                    var pointFStart = new PointF(Convert.ToSingle(line.PointAt(0).X), Convert.ToSingle(line.PointAt(0).Y) * -1);
                    var pointFEnd = new PointF(Convert.ToSingle(line.PointAt(1).X), Convert.ToSingle(line.PointAt(1).Y) * -1);
                    graphics.DrawLine(pen, pointFStart, pointFEnd);
                }
            } else {
                // When the pattern yields no preview lines, the whole cell is filled in the line
                // color instead.
                graphics.FillRectangle(colorForegroundText,r);
            }

            graphics.DrawRectangle(pen, r);
        }
    }

    /// <summary>
    /// Row model for the import grid. CheckState is a nullable bool to match the CheckBoxCell
    /// binding, and its setter goes through SetProperty so the bound checkbox sees changes made in
    /// code.
    /// </summary>
    public class HatchImport : ViewModel
    {
        private bool? m_check_state;
        public bool? CheckState
        {
            get => m_check_state;
            set => SetProperty(value, ref m_check_state);
        }

        public HatchPattern HatchPattern { get; set; }
    }
}

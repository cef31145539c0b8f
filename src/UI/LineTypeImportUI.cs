/*
 * Shows a Rhino command dialog that lists linetypes in a grid with a checkbox, a name and a
 * painted pattern preview for each, so the user can pick which ones to import. The constructor
 * wraps each passed linetype in a selected LinetypeImport and binds the grid to
 * LineTypeCollection, so checkbox edits write back to Selected. Dc_Paint draws each row's pattern
 * preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Eto.Forms;
using Eto.Drawing;
using Rhino.DocObjects;
using Rhino.UI.Forms;
using Rhino.UI;

namespace Commands.UI
{
  internal class LineTypeImportUi : Rhino.UI.Forms.CommandDialog
  {
    private Eto.Forms.GridView gv;

    public ObservableCollection<LinetypeImport> LineTypeCollection
    = new ObservableCollection<LinetypeImport>();

    public LineTypeImportUi(Rhino.DocObjects.Linetype[] linetypes)
    {
      gv = new Eto.Forms.GridView();

      var dc = new DrawableCell();
      dc.Paint += Dc_Paint;

      // The cast to bool? is there because CheckBoxCell binds to a nullable bool.
      gv.Columns.Add(new GridColumn
      {
        DataCell = new CheckBoxCell { Binding = Binding.Property((LinetypeImport r) => (bool?)r.Selected) },
        Width = 20,
        Editable = true
      });

      gv.Columns.Add(new GridColumn
      {
        DataCell = new TextBoxCell { Binding = Binding.Property((LinetypeImport r) => r.Linetype.Name) },
        Width = 200,
        Editable = false,
        HeaderText = LOC.STR("Name"),
      });


      gv.Columns.Add(new GridColumn
      {
        DataCell = dc,
        Width = 200,
        Editable = false,
        HeaderText = LOC.STR("Pattern"),
      });

      gv.Height = 400;

      // This replaces the field's initial collection, so the grid is bound to this instance.
      LineTypeCollection = new ObservableCollection<LinetypeImport>();

      // Every linetype starts checked.
      foreach (var item in linetypes)
        LineTypeCollection.Add(new LinetypeImport { Linetype = item, Selected = true });

      gv.DataStore = LineTypeCollection;

      var stack = new StackLayout();
      stack.Orientation = Orientation.Vertical;
      stack.Spacing = 10;
      stack.HorizontalContentAlignment = Eto.Forms.HorizontalAlignment.Stretch;
      stack.VerticalContentAlignment = Eto.Forms.VerticalAlignment.Stretch;
      
      stack.Items.Add(new Label { Text = LOC.STR("Select linetypes to import") });
      stack.Items.Add(new StackLayoutItem(gv, true));

      Buttons = ShowButtons.OkCancel;
      Eto.Drawing.Padding padding = new Eto.Drawing.Padding(10, 10);
      Padding = padding;
      Content = stack;
      Title = LOC.STR("Import Linetypes");
    }

    private void Dc_Paint(object sender, CellPaintEventArgs e)
    {
      // Rows that are not LinetypeImport are left blank.
      if (!(e.Item is LinetypeImport item)) return;

      Color color = SystemColors.ControlText;
      // Highlighted text colour is used only when the row is selected and the grid has focus.
      if (e.CellState == CellStates.Selected && gv.HasFocus)
        color = SystemColors.HighlightText;

      var gr = e.Graphics;
      var cb = gr.ClipBounds;
      // Falls back to a scale of 1 when there is no main window.
      float logical_pix = RhinoEtoApp.MainWindow?.LogicalPixelSize ?? 1.0f;
      int inset = Convert.ToInt16(4 * logical_pix);
      int one_pix = Convert.ToInt16(2 * logical_pix);
      int right = Convert.ToInt16(cb.Width - inset);
      // For example, with PixelsPerPoint 1 a segment of length 1.5 spans 9 pixels.
      double pix_per_mm = 6 * gr.PixelsPerPoint;
      int y = (int)cb.Height / 2;

      int loop;
      int seg_count = item.Linetype.SegmentCount;
      List<double> len = new List<double>();
      for (int i = 0; i < seg_count; i++)
      {
        item.Linetype.GetSegment(i, out var one_len, out var is_gap);
        len.Add(one_len);
      }

      int arr_count = len.Count;
      int x = Convert.ToInt16(cb.X + inset);
      const int max_segment_count = 250;
      // Linetypes with Index -1 are drawn as one solid line across the cell.
      if (item.Linetype.Index == -1)
      {
        gr.DrawLine(new Pen(color, (int)logical_pix), new PointF(x, y), new PointF(right, y));
        return;
      }

      // The pattern repeats until it reaches the right edge or after 250 passes.
      for (loop = 0; loop < max_segment_count && x < right; loop++)
      {
        for (var i = 0; x < right && i < arr_count; i++)
        {
          if (x >= right)
            break;

          double xd = pix_per_mm * len[i];

          int xx = (int)xd;
          // A segment of length 0.1 gives xd 0.6, so xx becomes 0 + 2 = 2 when one_pix is 2.
          if ((int)xd < one_pix)
            xx += one_pix;

          if (xx >= right)
            xx = right;

          // Even-indexed segments are drawn as dashes, and odd ones only move x, so they act as
          // gaps.
          if (i % 2 == 0)
          {
            gr.DrawLine(new Pen(color, (int)logical_pix), new PointF(x, y), new PointF(x + xx, y));
          }

          x += xx;
        }
      }
    }
  }

  /// <summary>
  /// Row model that pairs a linetype with its checkbox state.
  /// </summary>
  public class LinetypeImport : ViewModel
  {
    public bool Selected { get; set; }

    public Linetype Linetype { get; set; }
  }
}

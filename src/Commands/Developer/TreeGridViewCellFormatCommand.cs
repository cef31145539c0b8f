/*
 * Opens a non-modal form with a color picker, a Redraw button and a five-row tree grid whose
 * second column is a custom button cell. The grid's CellFormatting handler paints each formatted
 * cell with the picker's current color. The button reloads the data so a new color shows up. The
 * command returns Success as soon as the form is shown.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  [Rhino.Commands.CommandStyle(Style.Hidden)]
  public class TreeGridViewCellFormatCommand : Rhino.Commands.Command
  {
    public override string EnglishName
    {
      get { return LOC.COMMANDNAME("TreeGridViewCellFormatTest"); }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var backgroundColorPicker = new Eto.Forms.ColorPicker() { Value = Eto.Drawing.Colors.Red };
      var data = new TreeGridItemCollection
      {
        new TreeGridItem { Values = new[] { "item 00" } },
        new TreeGridItem { Values = new[] { "item 01" } },
        new TreeGridItem { Values = new[] { "item 02" } },
        new TreeGridItem { Values = new[] { "item 03" } },
        new TreeGridItem { Values = new[] { "item 04" } },
      };

      var treeGridView = new Eto.Forms.TreeGridView()
      {
        ShowHeader = true,
      };
      treeGridView.Columns.Add(new GridColumn
      {
        HeaderText = "Name",
        DataCell = new Eto.Forms.TextBoxCell(0)
      });
      treeGridView.Columns.Add(new Eto.Forms.GridColumn
      {
        HeaderText = "Button",
        DataCell = new MyCustomCell(),
      });
      treeGridView.DataStore = data;
      // The picker value is read each time a cell is formatted, not captured once. The type checks
      // limit the painting to TreeGridView rows that have a column.
      treeGridView.CellFormatting += (object sender, GridCellFormatEventArgs e) =>
      {
        if (sender is TreeGridView && e.Item is TreeGridItem && e.Column != null)
        {
          e.BackgroundColor = backgroundColorPicker.Value;
        }
      };

      var button = new Button() { Text = "Redraw" };
      // Reloading makes the rows format again, which applies a changed picker color.
      button.Click += (sender, e) => treeGridView.ReloadData();

      var form = new Eto.Forms.Form() { ClientSize = new Size(200, 400) };
      form.Content = new TableLayout()
      {
        Rows =
        {
          new TableRow(backgroundColorPicker),
          new TableRow(button),
          new TableRow(treeGridView) { ScaleHeight = true },
        },
      };
      form.Show(doc);
      return Result.Success;
    }

    /// <summary>
    /// Button cell whose text color follows the cell's text color; OnConfigureCell only calls the
    /// base method.
    /// </summary>
    class MyCustomCell : CustomCell
    {
      protected override Control OnCreateCell(CellEventArgs args)
      {
        var button = new Button();
        // The binding keeps the button's TextColor equal to CellTextColor as the cell's arguments
        // change.
        button.Bind(c => c.TextColor, args, a => a.CellTextColor);
        return button;
      }

      protected override void OnConfigureCell(CellEventArgs args, Control control)
      {
        base.OnConfigureCell(args, control);
      }
    }
  }
}

/*
 * A hidden command that opens a non-modal form showing pairs of Eto system colors. Each row paints
 * its first color as the background, writes the label in its second color and draws a one-pixel
 * border in that text color, so each pairing's contrast can be checked. Panel color styling is
 * disabled so the colors appear unchanged.
 */
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Commands;
using Rhino.UI.Controls;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.Developer
{
    [CommandStyle(Style.Hidden)]
    public class TestSystemColors : Command
    {
        public override string EnglishName => nameof(TestSystemColors);

        /// <summary>
        /// Linear per-channel interpolation: a factor of 0 gives a and 1 gives b. With a.R 0.2, b.R
        /// 0.6 and a factor of 0.5, c.R is 0.2 + 0.5 × 0.4 = 0.4.
        /// </summary>
        Color MyBlend(Color a, Color b, float blendFactor)
        {
            Color c = new Color();
            c.R = a.R + (blendFactor * (b.R - a.R));
            c.G = a.G + (blendFactor * (b.G - a.G));
            c.B = a.B + (blendFactor * (b.B - a.B));
            c.A = a.A + (blendFactor * (b.A - a.A));
            return c;
        }

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {

            var panel = new Panel
            {
                Padding = 0
            };

            // Each row has the background color first and its text color second; the ten rows
            // share the 400 height.
            var table = new TableLayout
            {
                Padding = new Padding(5),
                Spacing = new Size(0, 2),
                Size = new Size(600, 400),
                Rows =
                {
                    NewTableRow("SystemColors.Control", SystemColors.Control, SystemColors.ControlText),
                    NewTableRow("SystemColors.ControlBackground", SystemColors.ControlBackground, SystemColors.ControlText),
                    NewTableRow("SystemColors.WindowBackground", SystemColors.WindowBackground, SystemColors.ControlText),
                    NewTableRow("SystemColors.ControlText", SystemColors.ControlText, SystemColors.ControlBackground),
                    NewTableRow("SystemColors.DisabledText", SystemColors.DisabledText, SystemColors.Control),
                    NewTableRow("SystemColors.HighlightText", SystemColors.HighlightText, SystemColors.Highlight),
                    NewTableRow("SystemColors.SelectionText", SystemColors.SelectionText, SystemColors.Selection),
                    NewTableRow("SystemColors.LinkText", SystemColors.LinkText, SystemColors.Control),
                    NewTableRow("SystemColors.Highlight", SystemColors.Highlight, SystemColors.HighlightText),
                    NewTableRow("SystemColors.Selection", SystemColors.Selection, SystemColors.SelectionText)
                }
            };
            panel.Content = table;

            // Keeps Rhino's panel styling from overriding the explicit background and text colors.
            RhinoLayout.DisablePanelColorStyling(panel);

            var form = new Form
            {
                Title = nameof(TestSystemColors),
                Resizable = true,
                Content = panel
            };
            form.Show();
            return Result.Success;
        }

        Eto.Forms.TableRow NewTableRow(string text, Color colorBackground, Color colorText)
        {
            // The outer panel's 1-pixel padding, filled with the text color, shows as a border
            // around the inner panel, which carries the background color.
            var labelPanel = new Panel
            {
                Padding = 1,
                BackgroundColor = colorText,
                Content = new Panel
                {
                    Padding = 0,
                    BackgroundColor = colorBackground,
                    Content = new StaticAlignedLabel
                    {
                        Text = text,
                        TextColor = colorText,
                        TextAlignment = TextAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                }
            };

            var cell = new TableCell(labelPanel, true);

            // ScaleHeight on every row splits any extra height evenly between the rows.
            var row = new TableRow(cell)
            {
                ScaleHeight = true
            };

            return row;
        }
    }
}

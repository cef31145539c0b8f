/*
 * A hidden command sets the AlwaysModelDistances flag, shown as "use model units" for print and
 * display, on linetypes. A scripted run asks for one option and applies it to every linetype in
 * the document straight away. An interactive run shows a grid of linetypes with multiple selection
 * and a checkbox; the checkbox edits the selected grid items in memory. Those grid values are
 * written back to the document only when the dialog returns Success.
 */
using System.Linq;

using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;

namespace Commands.Commands.TestCommands
{
    [CommandStyle(Rhino.Commands.Style.Hidden)]
    public class TestSetAllLinetypeScale : Rhino.Commands.Command
    {
        public TestSetAllLinetypeScale()
        {
            Instance = this;
        }
        public static TestSetAllLinetypeScale Instance { get; private set; }

        public override string EnglishName => nameof(TestSetAllLinetypeScale);

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Scripted runs use the command-line prompt; all other modes use the dialog.
            if (mode == RunMode.Scripted)
                return RunScripted(doc);
            return RunInteractive(doc);
        }

        private Result RunScripted(RhinoDoc doc)
        {
            var go = new GetOption();
            go.SetCommandPrompt(Localization.LocalizeString("Set all linetype print and display states", 2582));

            int idx_use_model_units = go.AddOption(Localization.LocalizeString("UseModelUnits", 2583));
            int idx_use_layout_units = go.AddOption(Localization.LocalizeString("UseLayoutUnits", 2584));
            int idx_toggle = go.AddOption(Localization.LocalizeString("Toggle", 2585));
         
            // Any result other than an option leaves every linetype unchanged and returns Cancel.
            if (go.Get() != GetResult.Option) return Result.Cancel;

            // The chosen option is applied to each linetype separately, so Toggle flips each flag
            // on its own: true becomes false and false becomes true.
            foreach (var item in doc.Linetypes)
            {
                if (go.OptionIndex() == idx_use_model_units)
                {
                    item.AlwaysModelDistances = true;
                }
                else if (go.OptionIndex() == idx_use_layout_units)
                {
                    item.AlwaysModelDistances = false;
                }
                else if (go.OptionIndex() == idx_toggle)
                {
                    item.AlwaysModelDistances = !item.AlwaysModelDistances;
                }

                // Each linetype is modified as soon as its flag is set, with quiet set to false.
                doc.Linetypes.Modify(item, item.LinetypeIndex, quiet: false);
            }

            doc.Views.Redraw();
            return Result.Success;
        }

        private Result RunInteractive(RhinoDoc doc)
        {
            var dialog = new CommandDialog();
            dialog.Title = Localization.LocalizeString("Select Linetypes", 2586);
            dialog.Size = new Eto.Drawing.Size(300, 400);
            dialog.MinimumSize = new Eto.Drawing.Size(300, 400);
            dialog.Resizable = true;

            var lt_gv = new LineTypeGridView(doc);
            var chk_units = new CheckBox();
            // Tells user clicks apart from programmatic changes to Checked: MouseUp sets it,
            // selection changes clear it, and CheckedChanged does nothing while it is false.
            bool is_clicking = false;

            chk_units.MouseUp += (sender, args) => is_clicking = true;

            chk_units.CheckedChanged += (sender, args) =>
            {
                if (!is_clicking)
                    return;

                // Only the selected rows are edited; with nothing selected, the change is ignored.
                var selRows = lt_gv.SelectedRows.ToList();
                if (!selRows.Any())
                    return;

                foreach (var index in selRows)
                {
                    var item = lt_gv.LineTypeCollection.ElementAtOrDefault(index);
                    if (item != null)
                    {
                        // A row with linetype index -1 (the ByLayer entry) is always forced to
                        // false and never takes the checkbox value.
                        if (item.LinetypeIndex == -1)
                        {
                            item.AlwaysModelDistances = false;
                            continue;
                        }

                        // An indeterminate (null) checkbox leaves the selected items as they are.
                        bool? is_checked = chk_units.Checked;
                        if (is_checked.HasValue)
                        {
                            if (is_checked.Value)
                            {
                                item.AlwaysModelDistances = true;
                            }
                            else
                            {
                                item.AlwaysModelDistances = false;
                            }
                        }
                    }
                }
            };

            lt_gv.AllowMultipleSelection = true;

            lt_gv.SelectedItemsChanged += (sender, args) =>
            {
                is_clicking = false;
                var selRows = lt_gv.SelectedRows.ToList();
                // The checkbox is enabled only while at least one row is selected.
                chk_units.Enabled = selRows.Any();

                if (!selRows.Any())
                    return;

                //special rule for LineType.ByLayer
                if (selRows.Count == 1)
                {
                    // When the only selected row is ByLayer, the checkbox is disabled and cleared.
                    var item = lt_gv.LineTypeCollection.ElementAtOrDefault(selRows.FirstOrDefault());
                    if (item != null && item.LinetypeIndex == -1)
                    {
                        chk_units.Enabled = false;
                        chk_units.Checked = false;
                        return;
                    }
                }

                // The first selected row seeds the checkbox; if it is ByLayer, its current flag is
                // read here, before the loop below forces it to false.
                var checkBoxValue = lt_gv.LineTypeCollection.ElementAtOrDefault(selRows.FirstOrDefault())?.AlwaysModelDistances;

                chk_units.Checked = checkBoxValue;

                foreach (var index in selRows)
                {
                    var item = lt_gv.LineTypeCollection.ElementAtOrDefault(index);
                    if (item != null)
                    {
                        if (item.LinetypeIndex == -1)
                        {
                            item.AlwaysModelDistances = false;
                            continue;
                        }

                        // Any row that differs from the first makes the checkbox indeterminate;
                        // for example, rows true, true, false give true, then null at the third
                        // row.
                        if (item.AlwaysModelDistances != checkBoxValue)
                        {
                            chk_units.Checked = null;
                            break;
                        }
                    }
                }

                // Reset again after all programmatic Checked updates, so they are not taken as
                // clicks.
                is_clicking = false;
            };

            var options = new OptionsList();
            options.AddSection(Localization.LocalizeString("Print and Display", 2590), 0);
            options.AddSectionItem(Localization.LocalizeString("Use model units", 2591), chk_units, 2);

            var layout = new RhinoTableLayout(RhinoLayout.PaddingType.Panel, RhinoLayout.SpacingType.None);
            layout.Rows.Add(new TableRow(new TableCell(lt_gv, scaleWidth: true)) { ScaleHeight = true });
            layout.Rows.Add(new TableRow(new TableCell(options, scaleWidth: true)));
            dialog.Content = layout;

            Result commandResult = dialog.ShowModal(RhinoEtoApp.MainWindow);

            // A dialog that closes without Success writes nothing back, so the in-grid edits are
            // dropped.
            if (commandResult != Result.Success)
                return commandResult;

            // Each grid item is matched to a document linetype by id; items with no match are
            // skipped, and matches are modified quietly.
            foreach (var item in lt_gv.LineTypeCollection)
            {
                var to_modify = doc.Linetypes.FindId(item.LineTypeId);
                if (to_modify != null)
                {
                    to_modify.AlwaysModelDistances = item.AlwaysModelDistances;
                    doc.Linetypes.Modify(to_modify, to_modify.LinetypeIndex, quiet: true);
                }
            }

            doc.Views.Redraw();

            return Result.Success;
        }
    }
}

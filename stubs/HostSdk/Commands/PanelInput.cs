// Stand-in for the host application's SDK: on the host a user clicks and types into what is
// shown; nothing is drawn here, so two host commands reach the controls from the command line.
// PanelButton presses a button (by its text, or the tool tip of an image button), flips a check
// box, picks a tab or a context menu item; PanelValue types values into fields (named by the label
// beside them, their placeholder or tool tip) and picks list rows by the text of a cell. Both reach
// the open panels, the pages that Options, DocumentProperties and Properties made, and the shown
// forms. A modal dialog returns at once here, so its fields take answers typed beforehand
// (DialogAnswers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace HostSdk
{
  static class PanelInput
  {
    /// <summary>Something open whose controls the commands reach, by its names (the first is listed).</summary>
    class Target
    {
      public string[] Names;
      public Control Control;
      public object Page;
    }

    /// <summary>A field, an editable cell of a selected row, or a list row.</summary>
    class Input
    {
      public string Name;
      public Func<string> Get;
      public Action<string> Set;
    }

    static readonly List<Target> g_pages = new List<Target>();
    static readonly List<Window> g_forms = new List<Window>();

    internal static void Register()
    {
      StandInHost.AddHostCommand("PanelButton", mode => Press());
      StandInHost.AddHostCommand("PanelValue", mode => TypeValues());
      Eto.Style.Add<Form>(null, form =>
      {
        form.Shown += (s, e) => { g_forms.Remove(form); g_forms.Add(form); };
        form.Closed += (s, e) => g_forms.Remove(form);
      });
      Eto.Style.Add<Eto.Forms.Dialog>(null, dialog => dialog.Shown += (s, e) => DialogAnswers.Apply(dialog));
    }

    static string Key(string s) => new string((s ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

    static string Title(object page) => (page as StackedDialogPage)?.EnglishPageTitle ?? (page as ObjectPropertiesPage)?.EnglishPageTitle;

    /// <summary>A page that a host command made, with its control; it replaces the page made before it.</summary>
    internal static void PageShown(object page, object control)
    {
      if (!(control is Control c)) return;
      g_pages.RemoveAll(t => t.Page.GetType() == page.GetType() && Title(t.Page) == Title(page));
      g_pages.Add(new Target { Names = Names(c, page.GetType().Name, Title(page)), Control = c, Page = page });
    }

    /// <summary>The control's own class when it is not Eto's, then the other names, then its class.</summary>
    static string[] Names(Control c, params string[] others) =>
      new[] { c.GetType().Namespace?.StartsWith("Eto") == true ? null : c.GetType().Name }.Concat(others).Concat(new[] { c.GetType().Name })
        .Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Replace(" ", "")).Distinct().ToArray();

    static IEnumerable<Target> Targets() =>
      Panels.GetOpenPanelIds().Select(Panels.GetPanel).Concat(Rhino.UI.Internal.TabPanels.AnalysisDisplayPanels.ShownPanels)
        .OfType<Control>().Select(c => new Target { Names = new[] { c.GetType().Name }, Control = c })
        .Concat(g_pages)
        .Concat(g_forms.AsEnumerable().Reverse().Select(f => new Target { Names = Names(f, f.Title), Control = f }));

    static Target GetTarget()
    {
      var targets = Targets().ToList();
      var name = Ask("Panel ( " + string.Join(" ", targets.Select(t => t.Names[0])) + " )", false);
      if (name == null) return null;
      var target = targets.FirstOrDefault(t => t.Names.Any(n => Key(n) == Key(name)));
      if (target == null) RhinoApp.WriteLine($"No open panel named {name}.");
      return target;
    }

    static string Ask(string prompt, bool acceptNothing)
    {
      var gs = new Rhino.Input.Custom.GetString();
      gs.SetCommandPrompt(prompt);
      gs.AcceptNothing(acceptNothing);
      return gs.Get() == Rhino.Input.GetResult.String ? gs.StringResult().Trim() : null;
    }

    /// <summary>The shown, enabled controls, parents first; of a tab control only its selected page.</summary>
    static IEnumerable<Control> Walk(Control c)
    {
      if (c == null || !c.Visible || !c.Enabled) yield break;
      yield return c;
      var children = c is TabControl tabs ? tabs.Pages.Skip(Math.Max(0, tabs.SelectedIndex)).Take(1)
        : (c as Container)?.Controls ?? Enumerable.Empty<Control>();
      foreach (var child in children)
        foreach (var d in Walk(child))
          yield return d;
    }

    /// <summary>Presses a button, flips a check box, picks a tab or a context menu item of something open.</summary>
    static Result Press()
    {
      var target = GetTarget();
      if (target == null) return Result.Cancel;
      var controls = Walk(target.Control).ToList();
      var actions = new List<KeyValuePair<string, Action>>();
      void Add(string name, Action action) { if (Key(name).Length > 0) actions.Add(new KeyValuePair<string, Action>(name, action)); }
      foreach (var b in controls.OfType<Button>())
        Add(!string.IsNullOrEmpty(b.Text) ? b.Text : !string.IsNullOrEmpty(b.ToolTip) ? b.ToolTip : CommandName(b), b.PerformClick);
      foreach (var check in controls.OfType<CheckBox>())
        Add(check.Text, () => { check.Checked = !(check.Checked ?? false); RhinoApp.WriteLine($"{check.Text}: {(check.Checked == true ? "checked" : "cleared")}"); });
      foreach (var tabs in controls.OfType<TabControl>())
        foreach (var page in tabs.Pages)
          Add(page.Text, () => tabs.SelectedIndex = tabs.Pages.IndexOf(page));
      foreach (var item in controls.Select(c => c.ContextMenu).Where(m => m != null).SelectMany(m => MenuItems(m.Items)))
        Add(item.Text, item.PerformClick);
      // A command of the view model stands for a button bound to it that is not laid out here.
      var model = target.Control.DataContext;
      foreach (var p in model?.GetType().GetProperties().Where(p => typeof(System.Windows.Input.ICommand).IsAssignableFrom(p.PropertyType)) ?? Enumerable.Empty<System.Reflection.PropertyInfo>())
        Add(p.Name, () => { if (p.GetValue(model) is System.Windows.Input.ICommand command && command.CanExecute(null)) command.Execute(null); });
      if (target.Page is StackedDialogPage dialogPage)
        Add("OK", () => RhinoApp.WriteLine($"{dialogPage.EnglishPageTitle}: {(dialogPage.OnApply() ? "applied" : "not applied")}"));
      var name = Ask("Button ( " + string.Join(" | ", actions.Select(a => a.Key)) + " )", false);
      if (name == null) return Result.Cancel;
      var found = actions.FirstOrDefault(a => Key(a.Key) == Key(name));
      if (found.Value == null) { RhinoApp.WriteLine($"No button named {name}."); return Result.Nothing; }
      found.Value();
      return Result.Success;
    }

    /// <summary>The view model property that holds the button's command.</summary>
    static string CommandName(Button b) =>
      b.Command == null ? null : b.DataContext?.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 0 && ReferenceEquals(p.GetValue(b.DataContext), b.Command))?.Name;

    static IEnumerable<MenuItem> MenuItems(IEnumerable<MenuItem> items) =>
      items.Where(i => i.Visible && i.Enabled && !(i is SeparatorMenuItem))
        .SelectMany(i => i is ButtonMenuItem b && b.Items.Count > 0 ? MenuItems(b.Items) : new[] { i });

    /// <summary>Types "field=value" answers and picks rows by the text of a cell until Enter.</summary>
    static Result TypeValues()
    {
      var target = GetTarget();
      if (target == null) return Result.Cancel;
      while (true)
      {
        var fields = Fields(target.Control);
        var rows = Rows(target.Control);
        var listed = fields.Select(f => f.Name + "=" + Short(f.Get())).ToList();
        if (rows.Count > 0) listed.Add("rows: " + string.Join(" | ", rows.Take(20).Select(r => r.Name)) + (rows.Count > 20 ? $" | ... {rows.Count - 20} more" : ""));
        var line = Ask("Field=value or row ( " + string.Join(" | ", listed) + " ), Enter when done", true);
        if (line == null) return Result.Success;
        var eq = line.IndexOf('=');
        var field = eq > 0 ? fields.FirstOrDefault(f => Key(f.Name) == Key(line.Substring(0, eq))) : null;
        var row = field == null ? rows.FirstOrDefault(r => r.Get().Split('\n').Any(t => string.Equals(t.Trim(), line, StringComparison.OrdinalIgnoreCase))) : null;
        if (field != null)
        {
          field.Set(line.Substring(eq + 1).Trim());
          RhinoApp.WriteLine($"{field.Name}: {field.Get()}");
        }
        else if (row != null)
          row.Set(null);
        else
          RhinoApp.WriteLine($"No field or row named {line}.");
      }
    }

    static string Short(string s) => s == null ? "" : s.Length > 24 ? s.Substring(0, 21) + "..." : s;

    static bool IsField(Control c) =>
      (c is TextBox box && !box.ReadOnly) || (c is TextArea area && !area.ReadOnly) || c is NumericStepper || c is Slider || c is DropDown;

    /// <summary>
    /// The fields, each named by the label beside it: in a table, the label to its left in its row
    /// (and the label heading its column when the row has several fields), else the label just
    /// before it; then its placeholder, tool tip or class. Then the editable cells of each list's
    /// selected row, named by their column.
    /// </summary>
    static List<Input> Fields(Control root)
    {
      var controls = Walk(root).ToList();
      var inTable = new Dictionary<Control, string>();
      foreach (var table in controls.OfType<TableLayout>())
      {
        var header = table.Rows.FirstOrDefault()?.Cells.Select(c => c?.Control).ToList();
        if (header == null || header.Any(IsField)) header = null;
        foreach (var row in table.Rows)
        {
          var cells = row.Cells.Select(c => c?.Control).ToList();
          var several = cells.Count(IsField) > 1;
          for (int i = 0; i < cells.Count; i++)
          {
            var label = cells.Take(i).OfType<Label>().LastOrDefault()?.Text?.Trim().TrimEnd(':');
            if (label != null && IsField(cells[i]))
              inTable[cells[i]] = several && header?.ElementAtOrDefault(i) is Label column ? label + " " + column.Text.Trim() : label;
          }
        }
      }
      var fields = new List<Input>();
      string pending = null;
      foreach (var c in controls)
      {
        if (c is Label label) { pending = label.Text?.Trim().TrimEnd(':'); continue; }
        if (!IsField(c)) continue;
        var name = new[] { inTable.TryGetValue(c, out var n) ? n : pending, (c as TextBox)?.PlaceholderText, c.ToolTip, c.GetType().Name }.First(s => !string.IsNullOrWhiteSpace(s));
        pending = null;
        fields.Add(new Input { Name = name, Get = () => ValueOf(c), Set = v => SetValue(c, v) });
      }
      foreach (var grid in controls.OfType<Grid>())
      {
        var index = grid.SelectedRows.DefaultIfEmpty(-1).First();
        var item = grid is TreeGridView tree ? tree.SelectedItem : Items(grid).ElementAtOrDefault(index);
        if (item == null) continue;
        int col = 0;
        foreach (var column in Columns(grid))
        {
          var at = col++;
          if (column.Editable && !string.IsNullOrEmpty(column.HeaderText) && column.DataCell is Cell cell && !(cell is CustomCell))
            fields.Add(new Input { Name = column.HeaderText, Get = () => CellText(grid, cell, index, at, item), Set = v => EditCell(grid, column, index, at, item, v) });
        }
      }
      return fields;
    }

    static IEnumerable<GridColumn> Columns(Grid grid) => (grid as GridView)?.Columns ?? (grid as TreeGridView)?.Columns ?? Enumerable.Empty<GridColumn>();

    static string ValueOf(Control c)
    {
      switch (c)
      {
        case NumericStepper n: return n.Value.ToString("G", CultureInfo.InvariantCulture);
        case Slider s: return s.Value.ToString(CultureInfo.InvariantCulture);
        case ComboBox combo: return combo.Text;
        case DropDown d: return d.SelectedValue == null ? "" : d.ItemTextBinding?.GetValue(d.SelectedValue);
        case TextControl t: return t.Text;
      }
      return "";
    }

    static void SetValue(Control c, string value)
    {
      var number = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d);
      switch (c)
      {
        case Rhino.UI.Controls.NumericUpDownWithUnitParsing typed when number: typed.TypeValue(d); return;
        case NumericStepper n when number: n.Value = d; return;
        case Slider s when number: s.Value = (int)Math.Round(d); return;
        case DropDown list:
          var texts = list.DataStore?.Select(i => list.ItemTextBinding?.GetValue(i) ?? "").ToList() ?? new List<string>();
          var index = texts.FindIndex(t => string.Equals(t, value, StringComparison.OrdinalIgnoreCase));
          if (index >= 0) list.SelectedIndex = index;
          else if (list is ComboBox combo) combo.Text = value;
          else RhinoApp.WriteLine($"No item {value} ( {string.Join(" | ", texts)} )");
          return;
        case TextControl t when !(c is NumericStepper || c is Slider): t.Text = value; return;
      }
      RhinoApp.WriteLine($"Not a number: {value}");
    }

    static IEnumerable<object> Items(Grid grid)
    {
      if (grid is GridView view) return view.DataStore ?? Enumerable.Empty<object>();
      // a tree's rows: its items, and the children of the expanded ones
      IEnumerable<object> Flatten(IEnumerable items) =>
        items?.Cast<ITreeGridItem>().SelectMany(i => new object[] { i }.Concat(i.Expanded && i is IEnumerable children ? Flatten(children) : Enumerable.Empty<object>()))
        ?? Enumerable.Empty<object>();
      return Flatten((grid as TreeGridView)?.DataStore as IEnumerable);
    }

    /// <summary>The rows of the lists; picking one selects it.</summary>
    static List<Input> Rows(Control root)
    {
      var rows = new List<Input>();
      foreach (var c in Walk(root))
      {
        if (c is Grid grid)
        {
          var columns = Columns(grid).ToList();
          int index = 0;
          foreach (var item in Items(grid).ToList())
          {
            var row = index++;
            Func<string> texts = () => string.Join("\n", columns.Select((col, i) => col.DataCell is CheckBoxCell ? null : CellText(grid, col.DataCell, row, i, item)).Where(t => !string.IsNullOrWhiteSpace(t)));
            var all = texts().Split('\n');
            if (all[0].Length > 0) // named by its first text that is not a number
              rows.Add(new Input { Name = all.FirstOrDefault(t => !double.TryParse(t, out _)) ?? all[0], Get = texts, Set = v => Select(grid, row, item, texts()) });
          }
        }
        else if (c is ListBox list)
        {
          int index = 0;
          foreach (var item in list.DataStore?.ToList() ?? new List<object>())
          {
            var row = index++;
            var text = list.ItemTextBinding?.GetValue(item) ?? "";
            rows.Add(new Input { Name = text, Get = () => text, Set = v => { list.SelectedIndex = row; RhinoApp.WriteLine($"Selected {text}"); } });
          }
        }
      }
      return rows;
    }

    static void Select(Grid grid, int row, object item, string texts)
    {
      if (grid is TreeGridView tree) tree.SelectedItem = item as ITreeGridItem;
      grid.SelectedRows = new[] { row };
      RhinoApp.WriteLine("Selected " + texts.Replace("\n", " | "));
    }

    static string CellText(Grid grid, Cell cell, int row, int column, object item)
    {
      switch (cell)
      {
        case TextBoxCell t: return t.Binding?.GetValue(item);
        case ImageTextCell it: return it.TextBinding?.GetValue(item);
        case CheckBoxCell check: var on = check.Binding?.GetValue(item); return on == null ? "" : on.Value ? "Yes" : "No";
        case CustomCell custom:
          // the cell's control, made for the row as the grid would, shows the row's texts
          var control = custom.CreateCell?.Invoke(new CellEventArgs(grid, cell, row, column, item, CellStates.None, null));
          if (control == null) return null;
          control.DataContext = item;
          return string.Join("\n", Walk(control).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrWhiteSpace(t)));
      }
      return null;
    }

    /// <summary>Edits a cell of the row as a user would: the grid hears the edit begin and end.</summary>
    static void EditCell(Grid grid, GridColumn column, int row, int index, object item, string value)
    {
      var callback = (Grid.ICallback)((Eto.ICallbackSource)grid).Callback;
      var args = new GridViewCellEventArgs(column, row, index, item);
      callback.OnCellEditing(grid, args);
      switch (column.DataCell)
      {
        case TextBoxCell t: t.Binding?.SetValue(item, value); break;
        case ImageTextCell it: it.TextBinding?.SetValue(item, value); break;
        case CheckBoxCell check: check.Binding?.SetValue(item, new[] { "yes", "true", "on", "1" }.Contains(value.ToLowerInvariant())); break;
      }
      callback.OnCellEdited(grid, args);
    }

    /// <summary>Picks the row of a dialog's list that an answer names, before its fields are set.</summary>
    internal static void Pick(Control dialog, string key) =>
      Rows(dialog).FirstOrDefault(r => Key(r.Name) == key)?.Set(null);

    /// <summary>Sets the fields of a dialog named by an answer (the start of a field's name) before it is accepted.</summary>
    internal static void Answer(Control dialog, string key, string value) =>
      Fields(dialog).FirstOrDefault(f => Key(f.Name).StartsWith(key))?.Set(value);
  }
}

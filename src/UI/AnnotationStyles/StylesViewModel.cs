/*
 * Keeps an editable copy of the document's annotation styles for a properties page and for its
 * command-line form. Reload builds one StyleViewModel per document style and marks the document's
 * current style. The page's actions (new, match, delete, set current) then change only this list,
 * m_deleted and the Modified flags. OnApply later writes that state to the document's DimStyles
 * table: deletions first, then adds of new styles and modifies of changed ones, then the current
 * style. RunScript drives the same methods from command options, calling OnApply and then Reload
 * after each successful action, so every command-line change reaches the document at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Commands.UI.AnnotationStyles
{
  /// <summary>
  /// The document's annotation styles as edited on the Annotation Styles page: the list, the
  /// current style, and the new, match, delete and set-current actions. OnApply writes the
  /// edits to the document.
  /// </summary>
  class StylesViewModel : BaseViewModel
  {
    /// <summary>
    /// The document is looked up by this serial number on each use of Document, so a closed
    /// document yields null, and Reload and OnApply then do nothing.
    /// </summary>
    readonly uint m_doc_serial_number;
    /// <summary>
    /// Styles removed from the list that already exist in the document; OnApply deletes them by Id.
    /// </summary>
    readonly List<StyleViewModel> m_deleted = new List<StyleViewModel>();
    /// <summary>
    /// Changed through SetCurrent, so both the old and the new row refresh their current marker.
    /// </summary>
    StyleViewModel m_current;
    /// <summary>
    /// Never null: the setter replaces null with an empty array, so SelectedStyles can enumerate it
    /// without a check.
    /// </summary>
    object[] m_selected_objects = new object[0];

    public StylesViewModel(uint docSerialNumber)
    {
      m_doc_serial_number = docSerialNumber;
      // Loading here fills the list as soon as the view model exists; with no document the list
      // stays empty and Current stays null.
      Reload();
    }

    public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(m_doc_serial_number);

    public ObservableCollection<StyleViewModel> AnnotationStyles { get; } = new ObservableCollection<StyleViewModel>();

    public event EventHandler NewStyleCreated;
    public event EventHandler NameChanged;
    public event EventHandler EditPage;
    public event EventHandler StylesViewModelDeleted;

    /// <summary>Reads the styles from the document again, dropping unapplied edits.</summary>
    public void Reload()
    {
      var doc = Document;
      if (doc == null)
        return;
      // Pending deletions are cleared along with the list; otherwise OnApply could delete styles
      // that have just been read back into the list.
      m_deleted.Clear();
      AnnotationStyles.Clear();
      foreach (var style in doc.DimStyles)
        AnnotationStyles.Add(new StyleViewModel(this, style));
      var current_id = doc.DimStyles.Current.Id;
      // SetCurrent bypasses the Current setter, so loading does not mark the page modified; if no
      // listed style has the current Id, FirstOrDefault gives null.
      SetCurrent(AnnotationStyles.FirstOrDefault(s => s.Id == current_id));
      // A fresh load counts as unmodified, which lets OnActivate reload again later.
      Modified = false;
    }

    public StyleViewModel Current
    {
      get => m_current;
      set
      {
        // Ignoring null keeps a current style once one is set, and ignoring the same value avoids
        // flagging a change that is none.
        if (value == null || value == m_current)
          return;
        SetCurrent(value);
        Modified = true;
      }
    }

    void SetCurrent(StyleViewModel style)
    {
      var old = m_current;
      m_current = style;
      RaisePropertyChanged(nameof(Current));
      // Both rows are told, so the row losing the mark and the row gaining it both update, as
      // ListStyles' asterisk does.
      old?.RaiseIsCurrentStyleChanged();
      m_current?.RaiseIsCurrentStyleChanged();
    }

    public object[] SelectedObjects
    {
      get => m_selected_objects;
      set => SetProperty(value ?? new object[0], ref m_selected_objects);
    }

    public IEnumerable<StyleViewModel> SelectedStyles => SelectedObjects.OfType<StyleViewModel>();

    /// <summary>
    /// Names match without regard to case, so "default" finds "Default"; the name is not trimmed
    /// here, which GetStyle does before calling.
    /// </summary>
    public StyleViewModel Find(string name) => AnnotationStyles.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

    public bool ContainsStyleNamed(string name) => ContainsStyleNamed(name, null);
    /// <summary>
    /// The candidate is trimmed before comparing, so " arrow " collides with an existing "Arrow";
    /// except lets one style be left out of the test.
    /// </summary>
    public bool ContainsStyleNamed(string name, StyleViewModel except) => AnnotationStyles.Any(s => s != except && string.Equals(s.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));

    internal void RaiseNameChanged(StyleViewModel style) => NameChanged?.Invoke(style, EventArgs.Empty);

    /// <summary>Adds a style made elsewhere (the new-style dialog, a copy) as a new, modified style.</summary>
    public StyleViewModel AddStyle(DimensionStyle style)
    {
      // A null style or a name already listed (ignoring case and surrounding spaces) returns null
      // and adds nothing.
      if (style == null || ContainsStyleNamed(style.Name))
        return null;
      // An empty Id is replaced, so OnApply and IsReferenced can tell this style apart from the
      // others by Id.
      if (style.Id == Guid.Empty)
        style.Id = Guid.NewGuid();
      // Modified is set so that OnApply writes this style to the document.
      var view_model = new StyleViewModel(this, style, true) { Modified = true };
      AnnotationStyles.Add(view_model);
      Modified = true;
      NewStyleCreated?.Invoke(view_model, EventArgs.Empty);
      return view_model;
    }

    public StyleViewModel NewStyle(Control parent)
    {
      var style = NewStyleDialog.GetNewStyle(this, parent, null);
      return style == null ? null : AddStyle(style);
    }

    /// <summary>Copies the settings of a chosen style into the selected styles.</summary>
    public void MatchStyles(Control parent)
    {
      // Taken as a list, so the count check, the dialog and the loop all see the same styles.
      var targets = SelectedStyles.ToList();
      if (targets.Count < 1)
        return;
      // The targets are passed to the dialog, which returns the style whose settings are copied; a
      // null result leaves every target unchanged.
      var source = NewStyleDialog.GetNewStyle(this, parent, targets);
      if (source == null)
        return;
      foreach (var target in targets)
        target.MatchSettings(source);
      Modified = true;
    }

    /// <summary>
    /// New styles are not yet in the document, so the object scan is skipped for them; without a
    /// document the answer is false. Each call scans every object in the document.
    /// </summary>
    public bool IsReferenced(StyleViewModel style) => !style.IsNew && (Document?.Objects.Any(o => (o.Geometry as AnnotationBase)?.DimensionStyleId == style.Id) ?? false);

    /// <summary>Asks about each selected style and removes those confirmed; the current style stays.</summary>
    public void DeleteSelected(Control parent)
    {
      var styles = SelectedStyles.ToList();
      // The current style is taken out with a message rather than ending the action, so the rest
      // of the selection can still be deleted.
      if (styles.Contains(Current))
      {
        ErrorMessage(Localization.LocalizeString("The current annotation style can not be deleted.", 1110));
        styles.Remove(Current);
      }
      if (styles.Count < 1)
        return;
      // The dialog gets the referenced and unreferenced styles separately and returns those to
      // delete; Delete runs only when it returns true.
      if (ConfirmDeleteDialog.Show(parent, styles.Where(IsReferenced).ToList(), styles.Where(s => !IsReferenced(s)).ToList(), out var to_delete))
        Delete(to_delete);
    }

    public void Delete(List<StyleViewModel> styles)
    {
      // The list is checked again so that no caller can remove the current style, and styles no
      // longer listed are skipped.
      styles = styles.Where(s => s != Current && AnnotationStyles.Contains(s)).ToList();
      if (styles.Count < 1)
        return;
      foreach (var style in styles)
      {
        AnnotationStyles.Remove(style);
        // Only styles that exist in the document are queued for OnApply to delete; a new style
        // just disappears.
        if (!style.IsNew)
          m_deleted.Add(style);
      }
      // The removed styles may have been selected, so the selection is cleared.
      SelectedObjects = new object[0];
      Modified = true;
      StylesViewModelDeleted?.Invoke(styles, EventArgs.Empty);
    }

    public void SetCurrentSelected()
    {
      var style = SelectedStyles.FirstOrDefault();
      if (style != null)
        Current = style;
    }

    public void EditSelected()
    {
      var style = SelectedStyles.FirstOrDefault();
      if (style != null)
        EditPage?.Invoke(style, EventArgs.Empty);
    }

    public void OnActivate(bool active)
    {
      // Pick up changes made to the document while the page was hidden, unless edits are pending.
      if (active && !Modified && !AnnotationStyles.Any(s => s.Modified))
        Reload();
    }

    /// <summary>Writes deletions, new and modified styles and the current style to the document.</summary>
    public bool OnApply()
    {
      var doc = Document;
      if (doc == null)
        return false;
      var rc = true;
      // Deletions run before adds, matching the list, where a deleted style's name is already free
      // for reuse.
      foreach (var style in m_deleted)
      {
        var existing = doc.DimStyles.FindId(style.Id);
        // A style already gone from the document is skipped; a failed delete makes rc false, but
        // the loop goes on.
        if (existing != null)
          rc &= doc.DimStyles.Delete(existing.Index, true);
      }
      // Cleared even when some deletes failed, so a later apply does not try them again.
      m_deleted.Clear();
      foreach (var style in AnnotationStyles.Where(s => s.Modified))
      {
        if (style.IsNew)
        {
          // A negative index means the add failed, and the style stays new and modified. On
          // success, the table's Id is copied back so later lookups by Id find this style.
          var index = doc.DimStyles.Add(style.DimensionStyleGet, false);
          if (index < 0) { rc = false; continue; }
          style.DimensionStyleGet.Id = doc.DimStyles[index].Id;
          style.IsNew = false;
        }
        else if (!doc.DimStyles.Modify(style.DimensionStyleGet, style.Id, true))
        {
          rc = false;
          continue;
        }
        // Reached only on success, so styles that failed keep Modified and are written again by
        // the next apply.
        style.Modified = false;
      }
      if (Current != null)
      {
        var current = doc.DimStyles.FindId(Current.Id);
        // SetCurrent is called only when the index differs, so an apply that leaves the current
        // style unchanged does not touch it in the document.
        if (current != null && current.Index != doc.DimStyles.CurrentIndex)
          doc.DimStyles.SetCurrent(current.Index, true);
      }
      // The page flag is cleared even when rc is false; the per-style Modified flags still mark
      // the styles that failed.
      Modified = false;
      return rc;
    }

    /// <summary>
    /// The page's command-line form: list the styles, make a new one or a copy, rename, delete,
    /// set the current style and change a style's sizes. Each change is applied at once.
    /// </summary>
    public override Result RunScript(RhinoDoc doc, RunMode mode)
    {
      // Starts from the document's state, dropping any unapplied page edits.
      Reload();
      while (true)
      {
        var go = new GetOption();
        go.SetCommandPrompt(Localization.LocalizeString("Annotation styles action", 1111));
        go.AcceptNothing(true);
        var opt_list = go.AddOption("List");
        var opt_new = go.AddOption("New");
        var opt_copy = go.AddOption("Copy");
        var opt_rename = go.AddOption("Rename");
        var opt_delete = go.AddOption("Delete");
        var opt_current = go.AddOption("SetCurrent");
        var opt_edit = go.AddOption("Edit");
        var res = go.Get();
        // Enter with no option ends the command with success; any other result that is not an
        // option cancels it.
        if (res == GetResult.Nothing)
          return Result.Success;
        if (res != GetResult.Option)
          return Result.Cancel;
        var index = go.OptionIndex();
        Result rc;
        // The final else handles Edit, the only option left.
        if (index == opt_list)
          rc = ListStyles();
        else if (index == opt_new || index == opt_copy)
          rc = ScriptNewStyle(index == opt_copy);
        else if (index == opt_rename)
          rc = ScriptRename();
        else if (index == opt_delete)
          rc = ScriptDelete();
        else if (index == opt_current)
          rc = ScriptSetCurrent();
        else
          rc = ScriptEdit();
        // Cancel ends the command. Nothing (from listing or a rejected input) skips the apply.
        // Success applies the change at once.
        if (rc == Result.Cancel)
          return rc;
        if (rc == Result.Success && !OnApply())
          RhinoApp.WriteLine(Localization.LocalizeString("Unable to change the annotation styles.", 1112));
        // Reloading after every option keeps the list in step with the document and drops any edit
        // that failed to apply.
        Reload();
      }
    }

    Result ListStyles()
    {
      // An asterisk marks the current style; sizes print with up to three decimals, e.g. 2.5 and
      // 1.
      foreach (var style in AnnotationStyles)
        RhinoApp.WriteLine($"{(style.IsCurrentStyle ? "*" : " ")} {style.Name}  text height {style.TextHeight:0.###}, model space scale {style.ModelSpaceScale:0.###}");
      // Nothing tells RunScript neither to apply nor to cancel.
      return Result.Nothing;
    }

    StyleViewModel GetStyle(string prompt, string defaultName)
    {
      var name = defaultName;
      // A default is offered only when defaultName is non-empty; a Nothing result falls back to
      // defaultName.
      var rc = RhinoGet.GetString(prompt, !string.IsNullOrEmpty(defaultName), ref name);
      if (rc == Result.Nothing)
        name = defaultName;
      else if (rc != Result.Success)
        return null;
      // The input is trimmed and matched without regard to case, so " Default" finds "Default"; a
      // miss prints a message and returns null.
      var style = Find(name?.Trim());
      if (style == null)
        RhinoApp.WriteLine(string.Format(Localization.LocalizeString("Annotation style \"{0}\" not found.", 1113), name));
      return style;
    }

    string GetNewName(string prompt, string defaultName)
    {
      var name = defaultName;
      var rc = RhinoGet.GetString(prompt, true, ref name);
      if (rc == Result.Nothing)
        name = defaultName;
      else if (rc != Result.Success)
        return null;
      name = name?.Trim();
      if (string.IsNullOrWhiteSpace(name))
      {
        RhinoApp.WriteLine(Localization.LocalizeString("Annotation style name can not be blank.", 1088));
        return null;
      }
      // No except style is passed, so a name already held by any style, including the one being
      // renamed, is rejected.
      if (ContainsStyleNamed(name))
      {
        RhinoApp.WriteLine(Localization.LocalizeString("Annotation style name is already in use.", 1089));
        return null;
      }
      return name;
    }

    Result ScriptNewStyle(bool copy)
    {
      // New copies the current style; Copy asks which style to copy, offering the current one as
      // the default.
      var source = copy ? GetStyle(Localization.LocalizeString("Annotation style to copy", 1114), Current?.Name) : Current;
      if (source == null)
        return Result.Nothing;
      // The document proposes an unused name as the default.
      var name = GetNewName(Localization.LocalizeString("Name of new annotation style", 1115), Document.DimStyles.GetUnusedStyleName());
      if (name == null)
        return Result.Nothing;
      // The duplicate gets the new name and a new Guid; AddStyle marks it modified, so the OnApply
      // in RunScript writes it.
      var style = AddStyle(source.DimensionStyleGet.Duplicate(name, Guid.NewGuid(), Guid.Empty));
      RhinoApp.WriteLine(string.Format(Localization.LocalizeString("Annotation style \"{0}\" added.", 1116), style.Name));
      return Result.Success;
    }

    Result ScriptRename()
    {
      var style = GetStyle(Localization.LocalizeString("Annotation style to rename", 1117), null);
      if (style == null)
        return Result.Nothing;
      var name = GetNewName(Localization.LocalizeString("New name", 1118), style.Name);
      if (name == null)
        return Result.Nothing;
      // Only the view model's name changes here; RunScript's OnApply writes it to the document.
      style.Name = name;
      return Result.Success;
    }

    Result ScriptDelete()
    {
      var style = GetStyle(Localization.LocalizeString("Annotation style to delete", 1119), null);
      if (style == null)
        return Result.Nothing;
      if (style == Current)
      {
        RhinoApp.WriteLine(Localization.LocalizeString("The current annotation style can not be deleted.", 1110));
        return Result.Nothing;
      }
      if (IsReferenced(style))
      {
        var delete_objects = false;
        // The prompt starts at No, so anything but an explicit Yes leaves the style in place.
        if (RhinoGet.GetBool(Localization.LocalizeString("Annotation objects use this style. Delete them with it?", 1120), true, "No", "Yes", ref delete_objects) != Result.Success || !delete_objects)
          return Result.Nothing;
      }
      Delete(new List<StyleViewModel> { style });
      RhinoApp.WriteLine(string.Format(Localization.LocalizeString("Annotation style \"{0}\" deleted.", 1121), style.Name));
      return Result.Success;
    }

    Result ScriptSetCurrent()
    {
      var style = GetStyle(Localization.LocalizeString("Annotation style to make current", 1122), null);
      if (style == null)
        return Result.Nothing;
      // This goes through the Current setter, which marks the page modified.
      Current = style;
      return Result.Success;
    }

    Result ScriptEdit()
    {
      var style = GetStyle(Localization.LocalizeString("Annotation style to edit", 1123), Current?.Name);
      if (style == null)
        return Result.Nothing;
      // Each option starts from the style's value. The lower limits keep text height and scale
      // above zero and arrow length non-negative, and the resolution stays from 0 to 8.
      var text_height = new OptionDouble(style.TextHeight, true, 1e-6);
      var scale = new OptionDouble(style.ModelSpaceScale, true, 1e-6);
      var arrow = new OptionDouble(style.ArrowLength, true, 0);
      var resolution = new OptionInteger(style.LengthResolution, 0, 8);
      // Loops while options are picked, so several settings can change in one pass; any result
      // other than Enter or an option cancels without changing the style.
      while (true)
      {
        var go = new GetOption();
        go.SetCommandPrompt(string.Format(Localization.LocalizeString("Settings of \"{0}\". Press Enter when done", 1124), style.Name));
        go.AcceptNothing(true);
        go.AddOptionDouble("TextHeight", ref text_height);
        go.AddOptionDouble("ModelSpaceScale", ref scale);
        go.AddOptionDouble("ArrowLength", ref arrow);
        go.AddOptionInteger("LengthResolution", ref resolution);
        var res = go.Get();
        if (res == GetResult.Nothing)
          break;
        if (res != GetResult.Option)
          return Result.Cancel;
      }
      // All four values are written only after Enter, including those left unchanged.
      style.TextHeight = text_height.CurrentValue;
      style.ModelSpaceScale = scale.CurrentValue;
      style.ArrowLength = arrow.CurrentValue;
      style.LengthResolution = resolution.CurrentValue;
      return Result.Success;
    }
  }
}

/*
 * Keeps working copies of the document's linetypes for the Linetypes page and writes them back on
 * apply. m_items holds every copy, LineTypeCollection holds the copies matching FilterText, and
 * SelectedRow indexes the filtered list. The selected-linetype properties read Current, and their
 * setters go through Edit, which flags the item and raises change events. Deleted document
 * linetypes wait in m_deleted until OnApply deletes them, adds new items, modifies changed ones,
 * sets the linetype scale and reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;

namespace Commands.UI.DocumentProperties
{
  /// <summary>One row of the linetype list: a working copy of a document linetype.</summary>
  class LineTypeItem : ViewModel
  {
    public LineTypeItem(Linetype linetype, bool isNew = false)
    {
      LineType = linetype;
      // The name is held apart from the Linetype; OnApply copies it into the linetype before
      // writing.
      m_name = linetype.Name;
      IsNew = isNew;
    }

    public Linetype LineType { get; }
    public bool IsNew { get; set; }
    public bool Modified { get; set; }
    public int LinetypeIndex => LineType.LinetypeIndex;
    public Guid LineTypeId => LineType.Id;

    string m_name;
    public string Name
    {
      get => m_name;
      // Modified is set only when SetProperty reports a real change, so setting the same name does
      // not flag the row.
      set { if (SetProperty(value, ref m_name)) Modified = true; }
    }

    public bool AlwaysModelDistances
    {
      get => LineType.AlwaysModelDistances;
      // Writes straight into the working copy, so the row changes without passing through the view
      // model's Edit.
      set { LineType.AlwaysModelDistances = value; Modified = true; RaisePropertyChanged(); }
    }

    /// <summary>
    /// Rows start deletable; LoadLinetypes turns this off for reference linetypes.
    /// </summary>
    bool m_can_delete = true;
    public bool CanDelete
    {
      get => m_can_delete;
      set => SetProperty(value, ref m_can_delete);
    }
  }

  /// <summary>
  /// The document's linetypes as edited on the Linetypes page: a filtered list of working copies,
  /// the selected one's pattern, width, styling and taper, and the new, copy, delete, import and
  /// add-defaults actions. OnApply writes the edits to the document.
  /// </summary>
  class LinetypesViewModel : ViewModel
  {
    readonly List<LineTypeItem> m_items = new List<LineTypeItem>();
    readonly List<LineTypeItem> m_deleted = new List<LineTypeItem>();
    /// <summary>
    /// The width units offered, in the order used by UnitList and SelectedWidthUnitIndex; None is
    /// shown as Pixels.
    /// </summary>
    static readonly UnitSystem[] g_width_units = { UnitSystem.None, UnitSystem.Millimeters, UnitSystem.Inches, UnitSystem.PrinterPoints };

    public LinetypesViewModel(RhinoDoc doc, DocumentPropertiesHost host)
    {
      Document = doc;
      Host = host;
    }

    public RhinoDoc Document { get; private set; }
    public DocumentPropertiesHost Host { get; }
    /// <summary>
    /// Static, so the value is shared by every instance of this view model.
    /// </summary>
    public static int LastSelectedIndex { get; set; }
    public ObservableCollection<LineTypeItem> LineTypeCollection { get; } = new ObservableCollection<LineTypeItem>();
    public event EventHandler LinetypeChanged;

    public void LoadLinetypes(RhinoDoc doc)
    {
      // A null doc keeps the current document, so OnActivate, OnApply and OnCancel reload from the
      // same one.
      Document = doc ?? Document;
      m_items.Clear();
      m_deleted.Clear();
      if (Document != null)
        foreach (var linetype in Document.Linetypes)
          m_items.Add(new LineTypeItem(linetype.Duplicate()) { CanDelete = !linetype.IsReference });
      // Written to the field directly, so no event fires here; the RaiseAllChanged reached through
      // Refilter reports it.
      m_scale = Document?.Linetypes.LinetypeScale ?? 1.0;
      Refilter();
    }

    void Refilter()
    {
      // The selected item is remembered before clearing, and the selection then follows it. It
      // becomes -1 when the item is filtered out, or after a reload, which replaces every item.
      var current = CurrentLineTypeItem;
      LineTypeCollection.Clear();
      // A case-insensitive substring test: the filter "dash" keeps "Dashed" and "DashDot". An
      // empty or null filter shows every item.
      foreach (var item in m_items.Where(i => string.IsNullOrEmpty(FilterText) || (i.Name ?? "").IndexOf(FilterText, StringComparison.OrdinalIgnoreCase) >= 0))
        LineTypeCollection.Add(item);
      SelectedRow = current == null ? -1 : LineTypeCollection.IndexOf(current);
    }

    string m_filter_text;
    public string FilterText
    {
      get => m_filter_text;
      set { if (SetProperty(value, ref m_filter_text)) Refilter(); }
    }

    double m_scale = 1.0;
    public double LinetypeScaleValue
    {
      get => m_scale;
      set => SetProperty(value, ref m_scale);
    }

    int m_selected_row = -1;
    public int SelectedRow
    {
      get => m_selected_row;
      set
      {
        // Any value is stored; one outside the list makes CurrentLineTypeItem null through
        // ElementAtOrDefault, so the selected-linetype properties read as empty.
        m_selected_row = value;
        // -1 (no selection) leaves LastSelectedIndex at the previous row.
        if (value >= 0)
          LastSelectedIndex = value;
        RaiseAllChanged();
      }
    }

    // Eto's bindings listen by property name and skip a change without one, so each is named.
    void RaiseAllChanged()
    {
      // Reflection covers every public property, so a newly added public property is raised as
      // well.
      foreach (var property in GetType().GetProperties())
        RaisePropertyChanged(property.Name);
    }

    public int SelectedGridViewIndex
    {
      get => SelectedRow;
      set => SelectedRow = value;
    }

    public LineTypeItem CurrentLineTypeItem => LineTypeCollection.ElementAtOrDefault(SelectedRow);
    Linetype Current => CurrentLineTypeItem?.LineType;

    /// <summary>True when the selected linetype may be edited or deleted: it is no reference and no layer or object uses it.</summary>
    public bool CanDelete => CurrentLineTypeItem != null && CurrentLineTypeItem.CanDelete && (CurrentLineTypeItem.IsNew || Document == null || !Document.Linetypes.IsInUse(CurrentLineTypeItem.LinetypeIndex));

    public Image DeleteImage { get; } = new Bitmap(16, 16, PixelFormat.Format32bppRgba);

    /// <summary>
    /// With no selection nothing happens. Otherwise the change lands on the working copy, the item
    /// is flagged for OnApply, every binding refreshes and LinetypeChanged fires.
    /// </summary>
    void Edit(Action<Linetype> edit)
    {
      var item = CurrentLineTypeItem;
      if (item == null)
        return;
      edit(item.LineType);
      item.Modified = true;
      RaiseAllChanged();
      LinetypeChanged?.Invoke(this, EventArgs.Empty);
    }

    public string Name
    {
      get => CurrentLineTypeItem?.Name ?? "";
      set
      {
        var item = CurrentLineTypeItem;
        var name = value?.Trim();
        // A blank name or an unchanged one is ignored.
        if (item == null || string.IsNullOrEmpty(name) || name == item.Name)
          return;
        // Names collide without regard to case across all items, not only the filtered ones; on a
        // clash, RaisePropertyChanged sends the old name back to the bound control.
        if (m_items.Any(i => i != item && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)))
        {
          RhinoApp.WriteLine(string.Format(Localization.LocalizeString("A linetype named \"{0}\" already exists.", 1163), name));
          RaisePropertyChanged();
          return;
        }
        // Both the row's name and the working copy's name are set, so the grid and the linetype
        // agree.
        item.Name = name;
        Edit(lt => lt.Name = name);
      }
    }

    /// <summary>
    /// Index 1 divides stored lengths by 25.4 for display, so a stored 25.4 reads 1; any other
    /// index shows them as stored.
    /// </summary>
    double PatternFactor => PatternUnitsSelectedIndex == 1 ? 1.0 / 25.4 : 1.0;

    /// <summary>The segments as typed: dash lengths positive, gap lengths negative, in the pattern units.</summary>
    public string Pattern
    {
      get
      {
        var lt = Current;
        if (lt == null)
          return "";
        var parts = new List<string>();
        for (var i = 0; i < lt.SegmentCount; i++)
        {
          lt.GetSegment(i, out var length, out var solid);
          // A dash of 1 and a gap of 0.5 read "1 -0.5"; at index 1, a dash of 12.7 reads "0.5".
          parts.Add(((solid ? 1 : -1) * length * PatternFactor).ToString("0.####", CultureInfo.InvariantCulture));
        }
        return string.Join(" ", parts);
      }
      set
      {
        // Spaces, commas and semicolons all separate values, and parsing ignores the culture, so
        // "1,-0.5" and "1 -0.5" give the same pattern.
        var values = (value ?? "").Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
          .Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (double?)d : null).ToList();
        // One unreadable value rejects the whole text and leaves the pattern as it was.
        if (values.Any(v => v == null))
          return;
        Edit(lt =>
        {
          lt.ClearPattern();
          foreach (var v in values)
            lt.AppendSegment(Math.Abs(v.Value) / PatternFactor, v.Value >= 0);
        });
      }
    }

    int m_pattern_units;
    public int PatternUnitsSelectedIndex
    {
      get => m_pattern_units;
      // Changing units only changes how Pattern reads, so Pattern is raised to show the same
      // segments in the new units.
      set { if (SetProperty(value, ref m_pattern_units)) RaisePropertyChanged(nameof(Pattern)); }
    }

    static readonly LineCapStyle[] g_caps = { LineCapStyle.Round, LineCapStyle.Flat, LineCapStyle.Square };
    static readonly LineJoinStyle[] g_joins = { LineJoinStyle.Round, LineJoinStyle.Miter, LineJoinStyle.Bevel };

    public int SelectedCapStyleIndex
    {
      // A style missing from g_caps reads as index 0 (Round) instead of -1; -1 is kept for no
      // selection.
      get => Current == null ? -1 : Math.Max(0, Array.IndexOf(g_caps, Current.LineCapStyle));
      set { if (value >= 0 && value < g_caps.Length) Edit(lt => lt.LineCapStyle = g_caps[value]); }
    }

    public int SelectedJoinStyleIndex
    {
      get => Current == null ? -1 : Math.Max(0, Array.IndexOf(g_joins, Current.LineJoinStyle));
      set { if (value >= 0 && value < g_joins.Length) Edit(lt => lt.LineJoinStyle = g_joins[value]); }
    }

    public double Width
    {
      get => Current?.Width ?? 0;
      // Negative widths are ignored.
      set { if (value >= 0) Edit(lt => lt.Width = value); }
    }

    /// <summary>
    /// Names come from the UnitSystem enum, except None, which is shown as the localized "Pixels".
    /// </summary>
    public List<string> UnitList { get; } = g_width_units.Select(u => u == UnitSystem.None ? Localization.LocalizeString("Pixels", 1164) : u.ToString()).ToList();

    public int SelectedWidthUnitIndex
    {
      get => Current == null ? -1 : Math.Max(0, Array.IndexOf(g_width_units, Current.WidthUnits));
      set { if (value >= 0 && value < g_width_units.Length) Edit(lt => lt.WidthUnits = g_width_units[value]); }
    }

    /// <summary>
    /// A taper has three points: their Y values are the start, middle and end widths, and the
    /// middle point's X is its position along the line.
    /// </summary>
    Point2d[] Taper => Current?.GetTaperPoints() ?? new Point2d[0];

    public bool TaperEnabled
    {
      get => Taper.Length == 3;
      set
      {
        if (value == TaperEnabled)
          return;
        Edit(lt =>
        {
          // A new taper starts and ends at the current width and doubles it halfway; width 2 gives
          // 2, then 4 at 0.5, then 2.
          if (value)
            lt.SetTaper(lt.Width, new Point2d(0.5, lt.Width * 2), lt.Width);
          else
            lt.RemoveTaper();
        });
      }
    }

    /// <summary>
    /// Each null keeps the current value; without a three-point taper, the taper setters do
    /// nothing.
    /// </summary>
    void SetTaper(double? start, double? position, double? middle, double? end)
    {
      var t = Taper;
      if (t.Length != 3)
        return;
      Edit(lt => lt.SetTaper(start ?? t[0].Y, new Point2d(position ?? t[1].X, middle ?? t[1].Y), end ?? t[2].Y));
    }

    /// <summary>
    /// Position is clamped to 0..1, so 1.4 stores 1.
    /// </summary>
    public double TaperPosition { get => Taper.Length == 3 ? Taper[1].X : 0; set => SetTaper(null, Math.Max(0, Math.Min(1, value)), null, null); }
    public double TaperWidth { get => Taper.Length == 3 ? Taper[1].Y : 0; set => SetTaper(null, null, value, null); }
    public double TaperEndWidth { get => Taper.Length == 3 ? Taper[2].Y : 0; set => SetTaper(null, null, null, value); }

    public bool AlwaysModelDistances
    {
      get => Current?.AlwaysModelDistances ?? false;
      // Goes through the item's own setter, which flags it Modified without Edit's LinetypeChanged
      // event.
      set { if (CurrentLineTypeItem != null) { CurrentLineTypeItem.AlwaysModelDistances = value; RaisePropertyChanged(); } }
    }

    /// <summary>
    /// Returns root when it is free, and otherwise root with a two-digit counter: if "Dashed" is
    /// taken this gives "Dashed 01", then "Dashed 02". Every item is checked, ignoring case.
    /// </summary>
    string UnusedName(string root)
    {
      if (!m_items.Any(i => string.Equals(i.Name, root, StringComparison.OrdinalIgnoreCase)))
        return root;
      for (var n = 1; ; n++)
      {
        var name = $"{root} {n:D2}";
        if (!m_items.Any(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)))
          return name;
      }
    }

    void AddItem(Linetype linetype)
    {
      // A blank name falls back to the document's unused name, or to "Linetype" without a
      // document, and then gets a counter if the list already has it.
      linetype.Name = UnusedName(string.IsNullOrWhiteSpace(linetype.Name) ? Document?.Linetypes.GetUnusedLinetypeName() ?? "Linetype" : linetype.Name);
      // New and Modified, so OnApply adds it to the table.
      var item = new LineTypeItem(linetype, true) { Modified = true };
      m_items.Add(item);
      // Added to the shown list and selected, even when it does not match the filter.
      LineTypeCollection.Add(item);
      SelectedRow = LineTypeCollection.Count - 1;
      LinetypeChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Adds a new dashed linetype with an unused name.</summary>
    public void AddButtonCommand() => AddItem(Linetype.Create(Document?.Linetypes.GetUnusedLinetypeName(), 1.0, -0.5));

    public void CopyButtonCommand()
    {
      var current = Current;
      if (current == null)
        return;
      var copy = current.Duplicate();
      // The copy keeps its source's name, so AddItem turns it into a numbered one such as "Dashed
      // 01"; OnApply later takes the table's Id after the add.
      copy.Id = Guid.Empty;
      copy.Name = current.Name;
      AddItem(copy);
    }

    public void DeleteButtonCommand()
    {
      var item = CurrentLineTypeItem;
      if (item == null || !CanDelete)
        return;
      m_items.Remove(item);
      LineTypeCollection.Remove(item);
      // Only linetypes from the document are queued for OnApply to delete.
      if (!item.IsNew)
        m_deleted.Add(item);
      // Keeps the same row index, pulled back to the last row when the removed row was last, or to
      // -1 when the list empties.
      SelectedRow = Math.Min(SelectedRow, LineTypeCollection.Count - 1);
      LinetypeChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Reads linetypes from a file and adds those picked in the import dialog that are not already listed.</summary>
    public void ImportButtonCommand(Window parent)
    {
      var path = RhinoGet.GetFileName(GetFileNameMode.Import, null, Localization.LocalizeString("Linetype file to import", 1165), parent);
      if (string.IsNullOrEmpty(path))
        return;
      var linetypes = Linetype.ReadFromFile(path);
      if (linetypes.Length == 0)
      {
        RhinoApp.WriteLine(string.Format(Localization.LocalizeString("No linetypes found in \"{0}\".", 1166), path));
        return;
      }
      using (var dialog = new LineTypeImportUi(linetypes))
      {
        if (dialog.ShowModal(parent) != Rhino.Commands.Result.Success)
          return;
        // Names already listed are skipped, ignoring case; each import is added as a duplicate of
        // the file's linetype.
        foreach (var import in dialog.LineTypeCollection.Where(i => i.Selected))
          if (!m_items.Any(i => string.Equals(i.Name, import.Linetype.Name, StringComparison.OrdinalIgnoreCase)))
            AddItem(import.Linetype.Duplicate());
      }
    }

    /// <summary>Adds the default linetypes that are missing from the list.</summary>
    public void ReloadButtonCommand()
    {
      // Compares by name only, so a default whose name is already taken is not added, whatever
      // that linetype's pattern.
      foreach (var linetype in Linetype.DefaultLinetypes)
        if (!m_items.Any(i => string.Equals(i.Name, linetype.Name, StringComparison.OrdinalIgnoreCase)))
          AddItem(linetype);
    }

    public void OnActivate()
    {
      // Reloads only when nothing is pending, so unapplied edits survive switching pages.
      if (!m_deleted.Any() && !m_items.Any(i => i.Modified))
        LoadLinetypes(Document);
    }

    /// <summary>Writes deletions, new and changed linetypes and the linetype scale to the document.</summary>
    public bool OnApply()
    {
      var table = Document?.Linetypes;
      if (table == null)
        return true;
      var rc = true;
      foreach (var item in m_deleted)
        if (table.FindId(item.LineTypeId) is Linetype lt)
          rc &= table.Delete(lt.Index, true);
      m_deleted.Clear();
      foreach (var item in m_items.Where(i => i.Modified))
      {
        // Renames land on the row first, so the row's name is copied into the linetype before
        // writing.
        item.LineType.Name = item.Name;
        if (item.IsNew)
        {
          var index = table.Add(item.LineType);
          if (index < 0) { rc = false; continue; }
          // The table's Id is copied back so the item can be found by Id.
          item.LineType.Id = table[index].Id;
          item.IsNew = false;
        }
        else if (!table.Modify(item.LineType, table.FindId(item.LineTypeId)?.Index ?? -1, true))
        {
          rc = false;
          continue;
        }
        item.Modified = false;
      }
      table.LinetypeScale = LinetypeScaleValue;
      // Reloading replaces the working copies with the table's contents, which discards edits that
      // failed to write and resets the selection to -1.
      LoadLinetypes(Document);
      Document.Views.Redraw();
      return rc;
    }

    public void OnCancel() => LoadLinetypes(Document);

    /// <summary>Writes the selected linetype to the document at once, as the Mac page does.</summary>
    public void UpdateDocLinetypesOnMac()
    {
      var item = CurrentLineTypeItem;
      if (item == null || item.IsNew || Document == null)
        return;
      // Modified is cleared only on success; a failed write keeps the item flagged for OnApply.
      if (Document.Linetypes.Modify(item.LineType, Document.Linetypes.FindId(item.LineTypeId)?.Index ?? -1, true))
        item.Modified = false;
      Document.Views.Redraw();
    }
  }

  static class LinetypeDialogCustom
  {
    /// <summary>Draws the linetype's dashes across the box, repeating its pattern; no pattern draws a solid line.</summary>
    public static void DrawLinetypePreview(RhinoDoc doc, Linetype linetype, int width, int height, Graphics g, Color color)
    {
      // Nothing is drawn without a linetype, graphics or a positive width.
      if (linetype == null || g == null || width < 1)
        return;
      var y = height / 2f;
      const float inset = 4;
      var right = width - inset;
      // The pen is the linetype's width clamped to 1..height/4 pixels, and a width of 0 uses 1;
      // height 20 and width 8 give 5.
      var pen = new Pen(color, (float)Math.Max(1, Math.Min(height / 4.0, linetype.Width > 0 ? linetype.Width : 1)));
      if (linetype.SegmentCount == 0 || linetype.PatternLength <= 0)
      {
        g.DrawLine(pen, inset, y, right, y);
        return;
      }
      // Each stored unit draws 6 pixels, and every segment is at least 2 pixels, so short segments
      // stay visible; a 1-unit dash and a 0.5 gap draw 6 pixels on and 3 off.
      const double pixels_per_unit = 6.0;
      var x = inset;
      // The pattern repeats until x reaches the right inset; the 250-pass cap bounds the loop.
      for (var pass = 0; pass < 250 && x < right; pass++)
        for (var i = 0; i < linetype.SegmentCount && x < right; i++)
        {
          linetype.GetSegment(i, out var length, out var solid);
          var dx = (float)Math.Max(2, length * pixels_per_unit);
          if (solid)
            g.DrawLine(pen, x, y, Math.Min(right, x + dx), y);
          x += dx;
        }
    }
  }
}

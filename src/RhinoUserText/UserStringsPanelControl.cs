/*
 * Shows one document's user text in a two-column grid bound to Items, looking the document up by
 * its runtime serial number on every access. Every change, whether add, delete or cell edit,
 * writes straight to the document's Strings table and then calls Fill. Fill rebuilds Items from
 * the document, so the grid mirrors the document instead of holding edits of its own.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using Commands.UI;
using Eto.Forms;
using Rhino;
using Rhino.UI;

namespace RhinoUserText
{
  /// <summary>
  /// The document user text panel: the document's key/value strings (those outside a section),
  /// listed, edited, added and deleted in place.
  /// </summary>
  [Guid("D2F1C8A4-7B6E-4A3D-8C5B-1E9F0A2B3C47")]
  public class UserStringsPanelControl : Panel, IPanel
  {
    public static Guid PanelId => typeof(UserStringsPanelControl).GUID;

    readonly uint m_document_serial_number;
    readonly GridView m_grid;

    public UserStringsPanelControl(uint documentSerialNumber)
    {
      m_document_serial_number = documentSerialNumber;
      // Items is an initialised property, so it already exists here; the grid shows this same
      // collection, so Fill's Clear and Add calls are what appears on screen.
      m_grid = new GridView { DataStore = Items, AllowMultipleSelection = true, ShowHeader = true };
      m_grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Key", 1266), DataCell = new TextBoxCell { Binding = Binding.Property((UserStringItem i) => i.Key) }, Editable = true });
      m_grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Value", 1267), DataCell = new TextBoxCell { Binding = Binding.Property((UserStringItem i) => i.Value) }, Editable = true });
      // Any finished cell edit, key or value, is written back at once.
      m_grid.CellEdited += (sender, e) => { if (e.Item is UserStringItem item) Commit(item); };

      var add_button = new Button { Text = Localization.LocalizeString("Add", 1268) };
      add_button.Click += (sender, e) => AddString(NewKey(), " ");
      var delete_button = new Button { Text = Localization.LocalizeString("Delete", 1269) };
      // The selection is copied to an array first, since the Fill after deleting clears Items.
      delete_button.Click += (sender, e) => DeleteStrings(m_grid.SelectedItems.OfType<UserStringItem>().ToArray());

      Content = new TableLayout
      {
        Spacing = new Eto.Drawing.Size(4, 4),
        Rows =
        {
          new TableLayout(new TableRow(add_button, delete_button, null)) { Spacing = new Eto.Drawing.Size(4, 4) },
          new TableRow(m_grid) { ScaleHeight = true }
        }
      };
      Fill();
    }

    /// <summary>
    /// Resolved on every use, so it is null once the document is gone, and each method below then
    /// returns early.
    /// </summary>
    RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(m_document_serial_number);

    public ObservableCollection<UserStringItem> Items { get; } = new ObservableCollection<UserStringItem>();

    /// <summary>Lists the document's user text again.</summary>
    public void Fill()
    {
      Items.Clear();
      var strings = Document?.Strings;
      if (strings == null)
        return;
      for (var i = 0; i < strings.Count; i++)
      {
        var key = strings.GetKey(i);
        // Keys containing a backslash are not listed; Commit rebuilds this same filtered list to
        // find a row's stored key.
        if (!key.Contains("\\"))
          Items.Add(new UserStringItem { Key = key, Value = strings.GetValue(i) });
      }
    }

    /// <summary>
    /// Returns the first KeyN not already listed: with Key1 and Key2 present it returns Key3.
    /// </summary>
    string NewKey()
    {
      var i = 1;
      while (Items.Any(s => s.Key == $"Key{i}")) i++;
      return $"Key{i}";
    }

    public void AddString(string key, string value)
    {
      var doc = Document;
      if (doc == null || string.IsNullOrWhiteSpace(key))
        return;
      doc.Strings.SetString(key, value);
      Fill();
    }

    public void DeleteStrings(UserStringItem[] items)
    {
      var doc = Document;
      if (doc == null)
        return;
      foreach (var item in items)
        doc.Strings.Delete(item.Key);
      Fill();
    }

    /// <summary>
    /// Writes an edited row back. A changed key moves the value to the new key; an empty key is
    /// refused and the row shows the document's value again.
    /// </summary>
    void Commit(UserStringItem item)
    {
      var doc = Document;
      if (doc == null)
        return;
      var index = Items.IndexOf(item);
      // The edited item already holds the new key, so the stored key is found by rebuilding Fill's
      // filtered key list and taking the same position; an index of -1 gives null.
      var old_key = Enumerable.Range(0, doc.Strings.Count).Select(doc.Strings.GetKey).Where(k => !k.Contains("\\")).ElementAtOrDefault(index);
      if (!string.IsNullOrWhiteSpace(item.Key))
      {
        // For example, changing row 0 from Key1 to Width deletes Key1 and stores the value under
        // Width.
        if (old_key != null && old_key != item.Key)
          doc.Strings.Delete(old_key);
        doc.Strings.SetString(item.Key, item.Value ?? "");
      }
      Fill();
    }

    /// <summary>
    /// Showing the panel lists the strings again, picking up changes made while it was hidden.
    /// </summary>
    public void PanelShown(uint documentSerialNumber, ShowPanelReason reason) => Fill();

    public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
    {
    }

    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
    {
    }
  }
}

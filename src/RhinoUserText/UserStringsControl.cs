using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;

namespace Rhino.UI.ObjectProperties
{
  /// <summary>
  /// One key and value of user text.
  /// </summary>
  public class UserStringItem : ViewModel
  {
    string m_key;
    string m_value;
    public UserStringItem(string key, string value)
    {
      m_key = key;
      m_value = value;
    }
    public string Key
    {
      get => m_key;
      set => SetProperty(value, ref m_key);
    }
    public string Value
    {
      get => m_value;
      set => SetProperty(value, ref m_value);
    }
  }

  /// <summary>
  /// Editable key and value grid with Add and Delete buttons; every edit is handed to Changed with
  /// the key's old name (null for a new row) and the row (null value for a deleted row).
  /// </summary>
  public class UserStringsControl : Panel
  {
    readonly GridView m_grid;

    public UserStringsControl()
    {
      m_grid = new GridView { DataStore = Items, Size = new Size(240, 160) };
      m_grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Key", 1266), DataCell = new TextBoxCell(nameof(UserStringItem.Key)), Editable = true });
      m_grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Value", 1267), DataCell = new TextBoxCell(nameof(UserStringItem.Value)), Editable = true });
      var add = new Button { Text = Localization.LocalizeString("Add", 1268) };
      add.Click += (s, e) => AddItem(NewKey(), string.Empty);
      var delete = new Button { Text = Localization.LocalizeString("Delete", 1269) };
      delete.Click += (s, e) =>
      {
        if (m_grid.SelectedItem is UserStringItem item)
          Delete(item);
      };
      Content = new TableLayout
      {
        Spacing = new Size(4, 4),
        Rows = { new TableRow(m_grid) { ScaleHeight = true }, new TableLayout(new TableRow(add, delete, null)) }
      };
    }

    public ObservableCollection<UserStringItem> Items { get; } = new ObservableCollection<UserStringItem>();

    /// <summary>Called with the key the row had before the edit, and the row after it.</summary>
    public Action<string, UserStringItem> Changed { get; set; }

    public void Fill(NameValueCollection strings)
    {
      Items.Clear();
      if (strings == null)
        return;
      foreach (var key in strings.AllKeys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase))
        Watch(new UserStringItem(key, strings[key]));
    }

    public UserStringItem AddItem(string key, string value)
    {
      var item = Watch(new UserStringItem(key, value));
      Changed?.Invoke(null, item);
      return item;
    }

    public void Delete(UserStringItem item)
    {
      Items.Remove(item);
      Changed?.Invoke(item.Key, new UserStringItem(item.Key, null));
    }

    UserStringItem Watch(UserStringItem item)
    {
      var old_key = item.Key;
      item.PropertyChanged += (s, e) =>
      {
        Changed?.Invoke(old_key, item);
        old_key = item.Key;
      };
      Items.Add(item);
      return item;
    }

    string NewKey()
    {
      var i = Items.Count + 1;
      while (Items.Any(x => x.Key == "Key" + i))
        i++;
      return "Key" + i;
    }
  }
}

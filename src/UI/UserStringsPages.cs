using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.UI;
using RhinoUserText;

namespace Commands.UI
{
  /// <summary>
  /// Editable key and value grid with Add and Delete buttons. Each edit calls Write with the key
  /// the row had, the key it has now and its value (null when the row is deleted).
  /// </summary>
  class UserStringsControl : Panel
  {
    readonly GridView m_grid;
    string[] m_keys = new string[0];

    public UserStringsControl(Action<string, string, string> write)
    {
      Write = write;
      m_grid = new GridView { DataStore = Items, AllowMultipleSelection = true, Size = new Size(240, 160) };
      m_grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Key", 1266), DataCell = new TextBoxCell { Binding = Binding.Property((UserStringItem i) => i.Key) }, Editable = true });
      m_grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Value", 1267), DataCell = new TextBoxCell { Binding = Binding.Property((UserStringItem i) => i.Value) }, Editable = true });
      m_grid.CellEdited += (s, e) => { if (e.Item is UserStringItem item) Commit(item); };
      var add = new Button { Text = Localization.LocalizeString("Add", 1268) };
      add.Click += (s, e) => Commit(AddItem(NewKey(), " "));
      var delete = new Button { Text = Localization.LocalizeString("Delete", 1269) };
      delete.Click += (s, e) => Delete(m_grid.SelectedItems.OfType<UserStringItem>().ToArray());
      Content = new TableLayout
      {
        Spacing = new Size(4, 4),
        Rows = { new TableLayout(new TableRow(add, delete, null)), new TableRow(m_grid) { ScaleHeight = true } }
      };
    }

    Action<string, string, string> Write { get; }
    public ObservableCollection<UserStringItem> Items { get; } = new ObservableCollection<UserStringItem>();

    public void Fill(NameValueCollection strings)
    {
      Items.Clear();
      foreach (var key in strings?.AllKeys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase) ?? Enumerable.Empty<string>())
        Items.Add(new UserStringItem { Key = key, Value = strings[key] });
      m_keys = Items.Select(i => i.Key).ToArray();
    }

    public UserStringItem AddItem(string key, string value)
    {
      var item = new UserStringItem { Key = key, Value = value };
      Items.Add(item);
      return item;
    }

    /// <summary>
    /// Writes the row back; an empty key is refused and the row gets its old key again.
    /// </summary>
    public void Commit(UserStringItem item)
    {
      var index = Items.IndexOf(item);
      var old_key = index < m_keys.Length ? m_keys[index] : null;
      if (string.IsNullOrWhiteSpace(item.Key))
        item.Key = old_key;
      else
        Write(old_key, item.Key, item.Value ?? string.Empty);
      m_keys = Items.Select(i => i.Key).ToArray();
    }

    public void Delete(UserStringItem[] items)
    {
      foreach (var item in items)
      {
        Write(item.Key, item.Key, null);
        Items.Remove(item);
      }
      m_keys = Items.Select(i => i.Key).ToArray();
    }

    string NewKey()
    {
      var i = 1;
      while (Items.Any(x => x.Key == "Key" + i))
        i++;
      return "Key" + i;
    }
  }

  /// <summary>
  /// Document properties page with the document's user text, in the document user text panel's
  /// control.
  /// </summary>
  class UserStringsDocumentOptionsPage : OptionsDialogPage
  {
    readonly RhinoDoc m_doc;
    UserStringsPanelControl m_control;

    public UserStringsDocumentOptionsPage(RhinoDoc doc) : base(Localization.LocalizeString("Document User Text", 1264))
    {
      m_doc = doc;
    }

    public override object PageControl => m_control ?? (m_control = new UserStringsPanelControl(m_doc?.RuntimeSerialNumber ?? 0));

    public override bool OnActivate(bool active)
    {
      if (active)
        m_control?.Fill();
      return true;
    }
  }

  /// <summary>
  /// Object properties page with the user text of the selected objects: a key shows the value that
  /// all of them share, or "(varies)", and an edit is made on every selected object.
  /// </summary>
  class UserStringsObjectPropertiesPage : ObjectPropertiesPage
  {
    public const string Varies = "(varies)";
    UserStringsControl m_control;

    public override string EnglishPageTitle => "Attribute User Text";
    public override object PageControl => m_control ?? (m_control = new UserStringsControl(Write));
    public override bool ShouldDisplay(ObjectPropertiesPageEventArgs e) => e.ObjectCount > 0;

    public override void UpdatePage(ObjectPropertiesPageEventArgs e)
    {
      var strings = new NameValueCollection();
      foreach (var key in e.Objects.SelectMany(o => o.Attributes.GetUserStrings().AllKeys).Distinct())
      {
        var values = e.Objects.Select(o => o.Attributes.GetUserString(key)).Distinct().ToList();
        strings[key] = values.Count == 1 ? values[0] : Varies;
      }
      m_control?.Fill(strings);
    }

    /// <summary>
    /// An untouched "(varies)" value keeps each object's own value, also under a renamed key.
    /// </summary>
    void Write(string oldKey, string key, string value)
    {
      ModifyPage(e =>
      {
        foreach (var obj in e.Objects)
        {
          var own = obj.Attributes.GetUserString(oldKey ?? key);
          if (oldKey != null)
            obj.Attributes.DeleteUserString(oldKey);
          if (value != null)
            obj.Attributes.SetUserString(key, value == Varies ? own ?? string.Empty : value);
          obj.CommitChanges();
        }
      });
    }
  }

  /// <summary>
  /// View properties page with the user text of the active layout (page view).
  /// </summary>
  class UserStringLayoutControl : ObjectPropertiesPage
  {
    UserStringsControl m_control;
    RhinoViewport m_viewport;

    public override string EnglishPageTitle => "Layout User Text";
    public override PropertyPageType PageType => PropertyPageType.View;
    public override object PageControl => m_control ?? (m_control = new UserStringsControl(Write));
    public override bool ShouldDisplay(ObjectPropertiesPageEventArgs e) => e.View is RhinoPageView;

    public override void UpdatePage(ObjectPropertiesPageEventArgs e)
    {
      m_viewport = (e.View as RhinoPageView)?.MainViewport;
      m_control?.Fill(m_viewport?.GetUserStrings());
    }

    void Write(string oldKey, string key, string value)
    {
      if (oldKey != null)
        m_viewport?.SetUserString(oldKey, null);
      m_viewport?.SetUserString(key, value);
    }
  }
}

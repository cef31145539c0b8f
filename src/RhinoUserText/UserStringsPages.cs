using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;

namespace Rhino.UI.ObjectProperties
{
  /// <summary>
  /// Document properties page with the document's user text (the string table entries that have
  /// no section).
  /// </summary>
  public class UserStringsDocumentOptionsPage : OptionsDialogPage
  {
    readonly RhinoDoc m_doc;
    UserStringsControl m_control;

    public UserStringsDocumentOptionsPage(RhinoDoc doc) : base(Localization.LocalizeString("Document User Text", 1264))
    {
      m_doc = doc;
    }

    public override object PageControl => m_control ?? (m_control = new UserStringsControl { Changed = OnChanged });

    public override bool OnActivate(bool active)
    {
      if (active && m_control != null)
        m_control.Fill(DocumentUserText(m_doc));
      return true;
    }

    public static NameValueCollection DocumentUserText(RhinoDoc doc)
    {
      var strings = new NameValueCollection();
      for (var i = 0; i < (doc?.Strings.Count ?? 0); i++)
      {
        var key = doc.Strings.GetKey(i);
        if (!key.Contains("\\"))
          strings[key] = doc.Strings.GetValue(i);
      }
      return strings;
    }

    void OnChanged(string oldKey, UserStringItem item)
    {
      if (oldKey != null && oldKey != item.Key)
        m_doc.Strings.Delete(oldKey);
      if (item.Value == null)
        m_doc.Strings.Delete(item.Key);
      else if (!string.IsNullOrEmpty(item.Key))
        m_doc.Strings.SetString(item.Key, item.Value);
    }
  }

  /// <summary>
  /// Object properties page with the user text of the selected objects: a key shows the value that
  /// all of them share, or "(varies)", and an edit is made on every selected object.
  /// </summary>
  public class UserStringsObjectPropertiesPage : ObjectPropertiesPage
  {
    public const string Varies = "(varies)";
    UserStringsControl m_control;

    public override string EnglishPageTitle => "Attribute User Text";
    public override object PageControl => m_control ?? (m_control = new UserStringsControl { Changed = OnChanged });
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

    void OnChanged(string oldKey, UserStringItem item)
    {
      // An untouched "(varies)" value keeps each object's own value.
      ModifyPage(e =>
      {
        foreach (var obj in e.Objects)
        {
          if (oldKey != null && oldKey != item.Key)
          {
            var old_value = obj.Attributes.GetUserString(oldKey);
            obj.Attributes.DeleteUserString(oldKey);
            if (item.Value == Varies && old_value != null)
              obj.Attributes.SetUserString(item.Key, old_value);
          }
          if (item.Value == null)
            obj.Attributes.DeleteUserString(item.Key);
          else if (item.Value != Varies && !string.IsNullOrEmpty(item.Key))
            obj.Attributes.SetUserString(item.Key, item.Value);
          obj.CommitChanges();
        }
      });
    }
  }

  /// <summary>
  /// View properties page with the user text of the active layout (page view).
  /// </summary>
  public class UserStringLayoutControl : ObjectPropertiesPage
  {
    UserStringsControl m_control;
    RhinoViewport m_viewport;

    public override string EnglishPageTitle => "Layout User Text";
    public override PropertyPageType PageType => PropertyPageType.View;
    public override object PageControl => m_control ?? (m_control = new UserStringsControl { Changed = OnChanged });
    public override bool ShouldDisplay(ObjectPropertiesPageEventArgs e) => e.View is RhinoPageView;

    public override void UpdatePage(ObjectPropertiesPageEventArgs e)
    {
      m_viewport = (e.View as RhinoPageView)?.MainViewport;
      m_control?.Fill(m_viewport?.GetUserStrings());
    }

    void OnChanged(string oldKey, UserStringItem item)
    {
      if (m_viewport == null)
        return;
      if (oldKey != null && oldKey != item.Key)
        m_viewport.SetUserString(oldKey, null);
      if (!string.IsNullOrEmpty(item.Key))
        m_viewport.SetUserString(item.Key, item.Value);
    }
  }
}

/*
 * Wraps one editable key and value pair, keeping the constructor's arguments as read-only
 * originals while Key and Value raise change notifications through SetProperty.
 */
using System;
using Rhino.UI;

namespace Commands.ViewModels
{
  class KeyValuePairSetting : ViewModel
  {
    private string m_key;
    private string m_value;

    public KeyValuePairSetting(string key, string value)
    {
      OriginalKey = key;
      Key = key;
      OriginalValue = value;
      Value = value;
    }

    public string OriginalKey { get; private set; }
    public string OriginalValue { get; private set; }
    public string Key
    {
      get { return m_key; }
      set { SetProperty(value, ref m_key); }
    }
    public string Value
    {
      // A null value reads as an empty string, while OriginalValue keeps the null.
      get { return m_value ?? string.Empty; }
      set { SetProperty(value, ref m_value); }
    }

    public string ValueToolTipText => Localization.LocalizeString("Double click to modify value", 60);
  }
}

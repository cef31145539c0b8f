/*
 * Edits one persistent setting whose value is held as a single string, and shows that string as a
 * color, a string list or a key/value dictionary. Value is the one stored field; ColorValue,
 * StringList and StringListObject parse it on read and write back through Value, which clears the
 * list cache and raises change notices for the derived views. When the new string parses as a
 * dictionary, StringDictionary is rebuilt from it. OkToClose checks edited dictionary rows and
 * serializes them back into the stored string. Setting must be assigned before ColorValue is read.
 */
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'EditOptionsViewModel.SettingValue' is unsupported on: 'ios', 'macos', 'tvos'
using Eto.Drawing;
using Rhino;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Commands.ViewModels;

class SettingValueViewModel : ViewModel
{
  List<string> m_string_list;
  KeyValuePairSetting[] m_value_dictionary;
  string m_value;

  public override bool OkToClose(object parent)
  {
    if (!base.OkToClose(parent))
      return false;

    // The dictionary check runs only once StringDictionary has been assigned, because
    // IsStringDictionary tests the backing field.
    return !this.IsStringDictionary || this.OkToCloseDictionary();
  }

  public EditOptionsViewModel.SettingValue Setting { get; set; }

  public string Key => this.Setting is not null ? this.Setting.Key : string.Empty;

  public string DefaultValue => this.Setting?.DefaultValue;

  public string Value
  {
    get { return m_value; }
    set
    {
      // SetProperty returns false for an unchanged value, so no cache clearing or notifications
      // happen then.
      if (!SetProperty(value, ref m_value))
        return;

      // Dropping the cache makes the next StringListObject read parse the new string.
      this.m_string_list = null;

      RaisePropertyChanged(nameof(StringList));
      RaisePropertyChanged(nameof(StringListObject));
      RaisePropertyChanged(nameof(ColorValue));

      if (PersistentSettingsConverter.IsStringDictionary(this.m_value))
        this.StringDictionary = this.TryGetStringDictionary(this.m_value);
    }
  }

  public Color? ColorValue
  {
#pragma warning disable CA1416 // Supress warning. Not supported on ios,macos,tvos,android
    get
    {
      // Non-color settings report transparent instead of a parsed color.
      if (!this.Setting.IsColorType)
        return Colors.Transparent;

      // The parse result is ignored, so a string that fails to parse, or an empty one, yields
      // null.
      TryGetColor(this.Value, out Color? color);
      return color;
    }
#pragma warning restore CA1416
    set
    {
      // Writes A,R,G,B byte components with invariant culture, the order TryGetColor reads; opaque
      // red gives "255,255,0,0".
      if (value.HasValue)
        this.Value = $"{value.Value.Ab.ToString(CultureInfo.InvariantCulture)},{value.Value.Rb.ToString(CultureInfo.InvariantCulture)},{value.Value.Gb.ToString(CultureInfo.InvariantCulture)},{value.Value.Bb.ToString(CultureInfo.InvariantCulture)}";
      else
        this.Value = null;

      RaisePropertyChanged(() => this.ColorValue);
    }
  }

  public string StringList
  {
    get
    {
      // A string that is not a list gives an empty sequence, so the getter returns "".
      IEnumerable<string> strings = this.TryGetStringListXml(this.Value);

      var sb = new StringBuilder();
      foreach (var s in strings)
        sb.AppendLine(s);

      return sb.ToString();
    }
    set
    {
      // Splits on each newline character and drops the empty entries this leaves. On Windows,
      // "a\r\nb\r\n" gives "a", "b".
      string[] list = value == null ? new string[0] : value.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
      this.Value = PersistentSettingsConverter.ToString(list);
    }
  }

  void ErrorMessageBox(string message)
  {
    string caption = this.IsStringDictionary ? Localization.LocalizeString("Edit String Dictionary Error", 61) : Localization.LocalizeString("Edit Value Error", 62);
    EditOptionsViewModel.ErrorMessageBox(message, caption);
  }

  public KeyValuePairSetting[] StringDictionary
  {
    // Never returns null, even before a dictionary is loaded.
    get { return this.m_value_dictionary ?? new KeyValuePairSetting[0]; }
    set
    {
      // Null is stored as an empty array, so once assigned IsStringDictionary stays true.
      this.m_value_dictionary = value ?? new KeyValuePairSetting[0];
      RaisePropertyChanged(() => StringDictionary);
    }
  }

  public bool IsStringDictionary
  {
    get
    {
      return this.m_value_dictionary != null;
    }
  }

  public bool IsStringList
  {
    get
    {
      return PersistentSettingsConverter.IsStringList(this.Value);
    }
  }

  public List<string> StringListObject
  {
    get
    {
      // The cached list is returned as it is. A change to Value clears it so it is parsed again.
      if (this.m_string_list != null)
        return this.m_string_list;

      // When parsing fails the cache stays null, null is returned, and the next read tries again.
      if (PersistentSettingsConverter.TryParseStringList(this.Value, out var strings))
        this.m_string_list = strings.ToList();

      return this.m_string_list;
    }
    set
    {
      this.m_string_list = value;
      // Value's setter clears the cache again when the string changes, so the next read reparses.
      this.Value = PersistentSettingsConverter.ToString(value.ToArray());

      RaisePropertyChanged(() => this.StringListObject);
    }
  }

  /// <summary>
  /// Rejects blank keys that were edited, then edited keys that clash with another row. Only then
  /// does it serialize every row into the stored string.
  /// </summary>
  bool OkToCloseDictionary()
  {
    //First do a check on whether all the strings are non-empty
    if (m_value_dictionary.Any(value => string.IsNullOrWhiteSpace(value.Key) && !value.Key.Equals(value.OriginalKey)))
    {
      this.ErrorMessageBox(Localization.LocalizeString("Key can't be empty", 63));
      return false;
    }

    // Check for dupes in the new strings.
    for(int i=0, c = this.m_value_dictionary.Length; i<c; i++)
    {
      var key = m_value_dictionary[i];
      // Only renamed keys are checked, so two untouched rows with the same original key pass;
      // ordinal comparison treats "A" and "a" as different.
      if (!key.Key.Equals(key.OriginalKey, StringComparison.Ordinal))
      {
        for (int ii = 0; ii < c; ii++)
        {
          if (i != ii && key.Key.Equals(this.m_value_dictionary[ii].Key, StringComparison.Ordinal))
          {
            var replace = Localization.LocalizeString("Key \"{0}\" defined multiple times", 64);

            ErrorMessageBox(string.Format(replace, key.Key));
            return false;
          }
        }
      }
    }

    //update the string dictionary based on the property grid settings
    var newPairs = new KeyValuePair<string, string>[m_value_dictionary == null ? 0 : m_value_dictionary.Length];

    for (int i = 0; m_value_dictionary != null && i < m_value_dictionary.Length; i++)
      newPairs[i] = new KeyValuePair<string, string>(m_value_dictionary[i].Key, m_value_dictionary[i].Value);

    // Assigns the field directly, bypassing Value's setter, so no notifications fire and the
    // dictionary is not rebuilt.
    this.m_value = PersistentSettingsConverter.ToString(newPairs);

    return true;
  }

  IEnumerable<string> TryGetStringListXml(string s)
  {
    // The success flag is ignored; a null output becomes an empty array.
    PersistentSettingsConverter.TryParseStringList(s, out string[] strings);

    return strings ?? new string[0];
  }

  public KeyValuePairSetting[] TryGetStringDictionary(string s)
  {
    PersistentSettingsConverter.TryParseStringDictionary(s, out KeyValuePair<string, string>[] strings);

    if (strings == null)
      return new KeyValuePairSetting[0];

    var keyValueArray = new KeyValuePairSetting[strings.Length];
    for (int i = 0, c = strings.Length; i < c; i++)
      keyValueArray[i] = new KeyValuePairSetting(strings[i].Key, strings[i].Value);

    return keyValueArray;
  }

  public void OnDefaultButtonClicked()
  {
    if (this.Setting is null) return;
    this.Value = this.DefaultValue;
  }

  public Color? DefaultColorValue
  {
    // An empty or null default parses as success with a null color, so it also gives null.
    get { return TryGetColor(this.DefaultValue, out Color? color) ? color : (Color?)null; }
  }

  public static bool TryGetColor(string stringValue, out Color? value)
  {
    value = null;

    // Empty input counts as success with no color.
    if (string.IsNullOrEmpty(stringValue))
      return true;

    var parts = stringValue.Split(',');
    if (parts.Length != 4)
      return false;

    // NumberStyles.Any also accepts surrounding whitespace, signs and group separators in each
    // part.
    if (int.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out int a) &&
        int.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out int r) &&
        int.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out int g) &&
        int.TryParse(parts[3], NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out int b))
    {
      try
      {
        // An ArgumentException from FromArgb turns into a failed parse rather than an exception.
        value = Color.FromArgb(r, g, b, a);
      }
      catch (ArgumentException)
      {
        return false;
      }
      return true;
    }
    return false;
  }
}
#pragma warning restore CA1416 // Validate platform compatibility

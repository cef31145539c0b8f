/*
 * Backs an options page that lists the persistent settings of Rhino and its installed plug-ins as
 * flat rows keyed by a dotted path, and lets the user filter, expand and edit them. Rows are
 * SettingValue objects held in one observable SettingsCollection and shown through a
 * FilterCollection whose predicate combines a case-insensitive path match with an optional
 * modified-only test. Loading fills the collection in one of three ways: synchronously,
 * asynchronously with plug-in settings read on a worker thread and progress reported back, or as
 * one placeholder row per plug-in that ExpandPlugIn later swaps for real rows. Edits go through
 * SettingValue.ModifyValue, which writes to the plug-in's PersistentSettings and starts a shared
 * timer that flushes saves and raises the saved event. The page's own filter text and
 * modified-only flag are kept in this plug-in's settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Commands.UI;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Forms;
using Drawing = Eto.Drawing;
using Localization = Rhino.UI.Localization;

namespace Commands.ViewModels
{
  class EditOptionsViewModel : ViewModel
  {
    #region member variables

    /// <summary>
    /// Calls AddChild on every access, so the filter text and modified-only flag are kept under a
    /// child named by this type's full name.
    /// </summary>
    private Rhino.PersistentSettings PSettings => CommandsPlugIn.Instance.Settings.AddChild(GetType().FullName);
    private string m_filter_string = string.Empty;
    /// <summary>
    /// Nullable so the stored preference is read only once, on the first get of
    /// DisplayModifiedItemsOnly.
    /// </summary>
    private bool? m_display_modified_items_only;
    /// <summary>
    /// Set on deactivation so that the next activation knows it must refresh the values.
    /// </summary>
    private bool m_page_deactivated;
    /// <summary>
    /// One source serves the whole life of the view model; CancelLoading cancels it.
    /// </summary>
    private readonly CancellationTokenSource m_cancelation_token = new CancellationTokenSource();
    /// <summary>
    /// Filled and sorted by OnLoadAsync, read by the worker thread and by ProgressChanged, then
    /// cleared once its settings have been moved into Settings.
    /// </summary>
    private List<PlugInItem> m_plug_ins;
    private int m_progress_max;
    private int m_progress_value;
    private string m_progress_text = string.Empty;
    private string m_progress_visibility = "Hidden";
    private string m_search_visibility = "Visible";

    #endregion

    #region properties

    readonly SettingsCollection m_settings = new SettingsCollection();

    public SettingsCollection Settings => m_settings;

    public EditOptionsViewModel()
    {
      // Every row in m_settings is shown only if ViewSourceFilter accepts it; the filter is
      // applied again through Refresh when the filter text or the modified-only flag changes.
      SettingsFilterCollection = new FilterCollection<SettingValue>(m_settings)
      {
        Filter = ViewSourceFilter,
      };
      // Defaults to the asynchronous load with plug-ins not forced; callers may set these before
      // OnLoad.
      LoadSynchronously = false;
      ForcePlugInsToLoad = false;
      EditSettingCommand = new RelayCommand<SettingValue>(EditSettingValue);
      EditButtonCommand = new RelayCommand<SettingValue>(EditButtonClicked);
    }

    /// <summary>
    /// Collects one plug-in's rows during the asynchronous load; ordinal ordering by name fixes the
    /// order in which plug-in groups are appended.
    /// </summary>
    private class PlugInItem : IComparable<PlugInItem>
    {
      public List<SettingValue> Settings = new List<SettingValue>();

      public PlugInItem(KeyValuePair<Guid, string> item)
      {
        Name = item.Value;
        Id = item.Key;
      }

      public string Name { get; private set; }
      public Guid Id { get; private set; }

      public int CompareTo(PlugInItem other)
      {
        return string.Compare(Name, other.Name, StringComparison.Ordinal);
      }
    }

    internal class SettingsCollection : ObservableCollection<SettingValue>
    {
      /// <summary>
      /// Inserts straight into Items so that no per-item notifications are raised, then sends a
      /// single Reset. A negative index is treated as 0. Inserting at 2 puts the new rows at 2, 3,
      /// 4 and so on, pushing the old row 2 after them.
      /// </summary>
      public void InsertRange(int index, IEnumerable<SettingValue> settings)
      {
        if (index < 0)
          index = 0;
        foreach (var setting in settings)
          Items.Insert(index++, setting);
        OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
          System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
      }
      /// <summary>
      /// Same batching as InsertRange: items go to the end and bound views get one Reset.
      /// </summary>
      public void AddRange(IEnumerable<SettingValue> settings)
      {
        foreach (var setting in settings)
          Items.Add(setting);
        OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
          System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
      }
    }

    /// <summary>
    /// A row passes only if its path matches the filter text and, when modified-only is on, its
    /// value differs ordinally from its default.
    /// </summary>
    private bool ViewSourceFilter(SettingValue val)
    {
      var flag = ApplyFilterString(val);
      if (DisplayModifiedItemsOnly)
        flag &= !string.Equals(val.Value, val.DefaultValue, StringComparison.Ordinal);
      return flag;
    }

    bool ApplyFilterString(SettingValue value)
    {
      // An empty filter accepts every row; a row with no path is rejected once a filter is set.
      if (string.IsNullOrEmpty(FilterString))
        return true;
      var s = value.KeyFullPath;
      if (string.IsNullOrEmpty(s))
        return false;
      return s.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// One row of the page: a single key in a plug-in's settings tree, found by PlugInId plus the
    /// ChildKeys path, with its type, default and current string value.
    /// </summary>
    public class SettingValue : ViewModel, IComparable<SettingValue>
    {
      /// <summary>
      /// False only for placeholder rows, which ExpandPlugIn replaces with the real settings.
      /// </summary>
      public bool HasBeenLoaded { get; set; }

      public bool IsEmpty { get; set; }

      // for listbox
      public override string ToString()
      {
        return KeyFullPath;
      }

      public int CompareTo(SettingValue other)
      {
        return string.Compare(KeyFullPath, other.KeyFullPath, StringComparison.Ordinal);
      }

      private string m_value = string.Empty;
      readonly List<string> m_child_keys = new List<string>();

      /// <summary>
      /// Copy constructor; the child key list is copied, so the copy does not share it with the
      /// source.
      /// </summary>
      public SettingValue(SettingValue other)
      {
        HasBeenLoaded = other.HasBeenLoaded;
        PlugInId = other.PlugInId;
        PlugInName = other.PlugInName;
        Key = other.Key;
        Type = other.Type;
        ReadOnly = other.ReadOnly;
        DefaultValue = other.DefaultValue;
        Value = other.Value;
        m_child_keys.AddRange(other.m_child_keys);
      }

      public SettingValue(Guid plugInId, string plugInName, IEnumerable<string> children, string key, Type type, bool readOnly, string defaultValue, string value)
      {
        HasBeenLoaded = true;
        PlugInId = plugInId;
        PlugInName = plugInName;
        Key = key;
        Type = type;
        ReadOnly = readOnly;
        DefaultValue = defaultValue;
        Value = value;
        if (null != children)
          m_child_keys.AddRange(children);
      }

      /// <summary>
      /// Walks from the plug-in's root settings down through each child key. It returns null if the
      /// plug-in has no settings or a child along the path can't be found, and both callers then
      /// skip the row.
      /// </summary>
      PersistentSettings EditDictionary
      {
        get
        {
          var settings = PlugIn.GetPluginSettings(PlugInId, false);
          if (null == settings)
            return null;
          var rc = settings;
          foreach (var key in ChildKeys)
          {
            rc.TryGetChild(key, out rc);
            if (null == rc)
              break;
          }
          return rc;
        }
      }

      /// <summary>
      /// Rereads the stored string so the row matches changes made elsewhere; a missing dictionary
      /// or key leaves Value as it is.
      /// </summary>
      public void RefreshValue()
      {
        var dict = EditDictionary;
        if (null == dict)
          return;
        if (dict.TryGetString(Key, out string v))
          Value = v;
      }

      /// <summary>
      /// Shared by every row: ModifyValue starts it after each write, and the Elapsed handler stops
      /// it, so it fires once per start.
      /// </summary>
      static Eto.Forms.UITimer g_timer;
      static SettingValue()
      {
        g_timer = new UITimer()
        {
          Interval = 0.5
        };

        g_timer.Elapsed += async (sender, e) =>
        {
          g_timer.Stop();
          // Flushes queued saves first, then waits a further 700 ms before raising the
          // settings-saved event.
          PlugIn.FlushSettingsSavedQueue();
          await Task.Delay(700);
          PlugIn.RaiseOnPlugInSettingsSavedEvent();
        };
      }
      
      /// <summary>
      /// Returns false and writes nothing if the value is ordinally unchanged or the settings node
      /// can't be reached; otherwise it updates the row, stores the string and starts the save
      /// timer.
      /// </summary>
      public bool ModifyValue(string newValue)
      {
        if (string.Equals(Value, newValue, StringComparison.Ordinal))
          return false;
        var dict = EditDictionary;
        if (dict == null)
          return false;
        Value = newValue;
        dict.SetString(Key, newValue);

        g_timer.Start();
        return true;
      }

      public Guid PlugInId { get; private set; }
      public string PlugInName { get; private set; }
      public string Key { get; private set; }

      string m_key_full_path;
      /// <summary>
      /// Built on first use and cached as "&lt;plug-in name or Rhino or GUID&gt;.&lt;child
      /// keys&gt;.&lt;key&gt;". For plug-in "Foo", children ["Display","Grid"] and key "Size" the
      /// path is "Foo.Display.Grid.Size". It is used for sorting, filtering and display.
      /// </summary>
      public string KeyFullPath
      {
        get
        {
          if (string.IsNullOrEmpty(m_key_full_path))
          {
            if (PlugIn.GetInstalledPlugIns().TryGetValue(PlugInId, out m_key_full_path))
              m_key_full_path += ".";
            else if (PlugInId == RhinoApp.CurrentRhinoId)
              m_key_full_path = "Rhino.";
            else
              m_key_full_path = PlugInId.ToString() + ".";
            m_key_full_path = ChildKeys.Aggregate(m_key_full_path, (current, s) => current + s + ".");
            m_key_full_path += Key;
          }
          return m_key_full_path;
        }
      }
      public Type Type { get; private set; }
      public bool ReadOnly { get; private set; }
      public string DefaultValue { get; private set; }
      public string Value
      {
        get { return m_value; }
        set
        {
          // Dependent properties are re-announced only when the stored string really changed.
          if (!SetProperty(value, ref m_value))
            return;
          RaisePropertyChanged(() => IsDefaultValue);
          RaisePropertyChanged(() => ColorValue);
          RaisePropertyChanged(() => SelectedEnumItem);
        }
      }

      public bool IsDefaultValue => string.Compare(m_value, DefaultValue, StringComparison.Ordinal) == 0;

      /// <summary>
      /// Reads false for non-bool types and for text that won't parse as bool. The setter stores
      /// "True" or "False" through ModifyValue.
      /// </summary>
      public bool BoolValue
      {
        get
        {
          if (IsBoolType)
          {
            var val = bool.TryParse(Value, out var v) && v;
            return val;
          }
          return false;
        }
        set
        {
          if (value == BoolValue)
            return;
          ModifyValue(value.ToString(CultureInfo.InvariantCulture.NumberFormat));
          RaisePropertyChanged(() => BoolValue);
        }
      }

      // Used by the ListBox's ItemPanel in
      // EditOptionsPage.xaml
      public string[] SettingEnumNames
      {
        get
        {
          // Names come from the runtime enum Type, so a non-enum row gets an empty list.
          return !IsEnumType ? new string[] { } : Enum.GetNames(Type);
        }
      }
      public string SettingEnumToolTip
      {
        get
        {
          if (IsEmpty)
            return EmptySettingsToolTip;
          if (!IsEnumType)
            return string.Empty;

          // Each name is followed by a newline, and the last newline is then cut off. Names A and
          // B give the header, A and B on three lines with no trailing break.
          var rc = Localization.LocalizeString("Select from one of the following:", 51) + Environment.NewLine +
                   SettingEnumNames.Aggregate(string.Empty, (current, name) => current + name + Environment.NewLine);
          return rc.Remove(rc.LastIndexOf(Environment.NewLine, StringComparison.Ordinal));
        }
      }
      public string EditButtonToolTip
      {
        get
        {
          return IsColorType
            ? Localization.LocalizeString("Select color", 52)
            : IsStringList
            ? Localization.LocalizeString("Edit string list", 53)
            : IsStringDictionary
            ? Localization.LocalizeString("Edit dictionary", 54)
            : Localization.LocalizeString("Edit value", 55);
        }
      }
      public string EmptySettingsToolTip => Localization.LocalizeString("Empty settings", 56);

      /// <summary>
      /// Turns the stored string into an enum name through the converter, giving an empty string
      /// when that yields null.
      /// </summary>
      string ValueToEnum(string value)
      {
        PersistentSettingsConverter.TryParseEnum(Type, value, out value);
        return value ?? string.Empty;
      }

      public string SelectedEnumItem
      {
        get
        {
          return ValueToEnum(Value);
        }
        set
        {
          // The chosen name is stored as its integer index in invariant form, not as the name, and
          // a name that can't be parsed is ignored.
          var index = 0;
          if (!PersistentSettingsConverter.TryParseEnum(Type, value, out index))
            return;
          var settings_value = index.ToString(CultureInfo.InvariantCulture.NumberFormat);
          if (ModifyValue(settings_value))
            RaisePropertyChanged(() => SelectedEnumItem);
        }
      }

      public Drawing.Color? ColorValue
      {
        get
        {
          if (!IsColorType)
            return null;
          // Null for non-colour types or for text that TryGetColor can't read.
          SettingValueViewModel.TryGetColor(Value, out Drawing.Color? color);
          return color;
        }
        set
        {
          // Written as invariant "A,R,G,B" byte values, the same layout EditButtonClicked
          // produces; a null colour sets Value to null.
          if (value.HasValue)
            Value = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}",
                value.Value.Ab,
                value.Value.Rb,
                value.Value.Gb,
                value.Value.Bb);
          else
            Value = null;
        }
      }
      public string DefaultValueToolTipText => IsEmpty
        ? EmptySettingsToolTip
        : Localization.LocalizeString("Double click to set value to default", 57);

      public string ValueToolTipText
      {
        get
        {
          if (IsEmpty)
            return EmptySettingsToolTip;
          return IsBoolType
            ? Localization.LocalizeString("Double click to toggle value", 58)
            : Localization.LocalizeString("Double click to modify value", 59);
        }
      }
      /// <summary>
      /// Uses IsAssignableFrom, so any Type that a Color or Color? value can be assigned to counts
      /// as a colour.
      /// </summary>
      public bool IsColorType => null != Type && (Type.IsAssignableFrom(typeof(System.Drawing.Color)) ||
                                                  Type.IsAssignableFrom(typeof(System.Drawing.Color?)));

      public bool IsEnumType => null != Type && Type.IsEnum;
      public bool IsBoolType => null != Type && (Type == typeof(bool) || Type == typeof(Boolean));
      /// <summary>
      /// These two are judged from the current value text, not from Type.
      /// </summary>
      public bool IsStringList => PersistentSettingsConverter.IsStringList(Value);
      public bool IsStringDictionary => PersistentSettingsConverter.IsStringDictionary(Value);
      /// <summary>
      /// Same IsAssignableFrom test over the listed numeric types.
      /// </summary>
      public bool IsNumber => Type != null && (Type.IsAssignableFrom(typeof(double)) || Type.IsAssignableFrom(typeof(float))
          || Type.IsAssignableFrom(typeof(long)) || Type.IsAssignableFrom(typeof(ulong))
          || Type.IsAssignableFrom(typeof(int)) || Type.IsAssignableFrom(typeof(uint)));

      public string[] ChildKeys => m_child_keys.ToArray();
      /// <summary>
      /// Decided only from the key name's suffix.
      /// </summary>
      public bool IsDirectory => Key.EndsWith("Directory");

    }
    #endregion

    #region commands

    public ICommand EditSettingCommand { get; private set; }
    public ICommand EditButtonCommand { get; private set; }

    #endregion

    #region methods

    public void OnLoad()
    {
      if (LoadSynchronously)
        OnLoadSync();
      else
        OnLoadAsync();
    }

    /// <summary>
    /// Always returns true. Deactivation just sets the flag. On the first activation after a
    /// deactivation, once loading is done, macOS reloads everything, while other platforms reread
    /// the values and reapply the filter.
    /// </summary>
    public bool OnActivate(bool active)
    {
      if (!active)
        m_page_deactivated = true;
      if (!active || m_load_state != LoadState.Loaded)
        return true;
      if (m_page_deactivated)
      {
        m_page_deactivated = false;
        if (HostUtils.RunningOnOSX)
          OnLoad();
        else
        {
          RefreshSettings();
          SettingsFilterCollection.Refresh();
        }
      }

      return true;
    }

    #endregion

    #region properties

    public bool LoadSynchronously { get; set; }
    public bool ForcePlugInsToLoad { get; set; }
    public string FilterString
    {
      get
      {
        // Reads the stored text on every get, falling back to the field when none is stored.
        m_filter_string = PSettings.GetString("FilterString", m_filter_string);
        return m_filter_string;
      }
      set
      {
        // Saves and refilters only when the text actually changed.
        if (SetProperty(value, ref m_filter_string))
        {
          PSettings.SetString("FilterString", value);
          SettingsFilterCollection.Refresh();
        }
      }
    }

    public FilterCollection<SettingValue> SettingsFilterCollection { get; private set; }

    public bool DisplayModifiedItemsOnly
    {
      get
      {
        // Missing preference defaults to false.
        if (!m_display_modified_items_only.HasValue)
          m_display_modified_items_only = PSettings.GetBool("DisplayModifiedItemsOnly", m_display_modified_items_only.GetValueOrDefault());
        return m_display_modified_items_only.Value;
      }
      set
      {
        if (SetProperty(value, ref m_display_modified_items_only))
        {
          PSettings.SetBool("DisplayModifiedItemsOnly", value);
          SettingsFilterCollection.Refresh();
        }
      }
    }

    public int ProgressMaximum
    {
      get { return m_progress_max; }
      set { SetProperty(value, ref m_progress_max); }
    }

    public int ProgressValue
    {
      get { return m_progress_value; }
      set { SetProperty(value, ref m_progress_value); }
    }

    public string ProgressText
    {
      get { return m_progress_text; }
      set { SetProperty(value, ref m_progress_text); }
    }

    public string ProgressVisibility
    {
      get { return m_progress_visibility; }
      set { SetProperty(value, ref m_progress_visibility); }
    }

    public string SearchVisibility
    {
      get { return m_search_visibility; }
      set { SetProperty(value, ref m_search_visibility); }
    }

    /// <summary>
    /// Has an effect only during the asynchronous load. The token goes only to Task.Run, and
    /// LoadPlugInAsync never checks it.
    /// </summary>
    public void CancelLoading()
    {
      if (m_load_state == LoadState.Loading)
        m_cancelation_token.Cancel();
    }

    private enum LoadState
    {
      NotLoaded,
      Loading,
      Refreshing,
      Loaded
    }

    private LoadState m_load_state = LoadState.NotLoaded;

    /// <summary>
    /// async void started by OnLoad. Rhino's own settings are read on the calling thread and
    /// plug-in settings on a worker. Whatever happens, the progress bar is hidden, search is shown
    /// again and the state ends as Loaded.
    /// </summary>
    private async void OnLoadAsync()
    {
      m_load_state = LoadState.Loading;
      SearchVisibility = "Hidden";
      var progress = new Progress<int>();
      var plug_ins = PlugIn.GetInstalledPlugIns();
      m_plug_ins = plug_ins.Select(plugIn => new PlugInItem(plugIn)).ToList();
      m_plug_ins.Sort();
      // Creates 2 sets of settings. One for Rhino and one for all the plugins that will later be appended to this first single element
      ProgressMaximum = m_plug_ins.Count;
      ProgressValue = 0;
      ProgressText = Localization.LocalizeString("Loading Rhino settings", 42);
      ProgressVisibility = "Visible";
      progress.ProgressChanged += ProgressChanged;
      try
      {
        Settings.Clear();
        var rhino_settings = PlugIn.GetPluginSettings(RhinoApp.CurrentRhinoId, true);
        List<SettingValue> all_rhino_settings = new List<SettingValue>();
        BuildSettingsDictionaryHelper(ref all_rhino_settings, RhinoApp.CurrentRhinoId, Localization.LocalizeString("Rhino", 43), rhino_settings, null);
        all_rhino_settings.Sort();
        // Rhino's rows come first as one sorted block; each plug-in's sorted block follows in
        // plug-in name order.
        Settings.AddRange(all_rhino_settings);
        all_rhino_settings.Clear();
        // Fills each PlugInItem.Settings on a worker thread.
        await LoadPlugIns(progress);

        foreach (var plugin in m_plug_ins)
        {
          if (plugin.Settings.Count < 1)
            continue;
          plugin.Settings.Sort();
          Settings.AddRange(plugin.Settings);
        }
        m_plug_ins.Clear();
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception ex)
      {
        HostUtils.ExceptionReport(ex);
      }
      ProgressVisibility = "Hidden";
      SearchVisibility = "Visible";
      m_load_state = LoadState.Loaded;
    }

    private Task<int> LoadPlugIns(IProgress<int> progress)
    {
      return Task.Run(()=>LoadPlugInAsync(progress), m_cancelation_token.Token);
    }

    /// <summary>
    /// Reports each item's index before it is read, so ProgressChanged can name the plug-in being
    /// loaded. Returns the number of plug-ins read.
    /// </summary>
    private int LoadPlugInAsync(IProgress<int> progress)
    {
      var count = 0;
      foreach (var item in m_plug_ins)
      {
        progress.Report(count++);
        var settings = PlugIn.GetPluginSettings(item.Id, true);
        BuildSettingsDictionaryHelper(ref item.Settings, item.Id, item.Name, settings, null);
      }
      return count;
    }

    void ProgressChanged(object sender, int index)
    {
      // Counts every report, even those whose index no longer fits the list.
      ProgressValue++;
      // Reports arrive through Progress<int> on the caller's context, so one may come after
      // m_plug_ins is cleared; such indices are skipped.
      if (index < 0 || index >= m_plug_ins.Count)
        return;
      var item = m_plug_ins[index];
      ProgressText = string.Format(Localization.LocalizeString("Loading {0}", 44), item.Name);
    }

    /// <summary>
    /// Blocks the caller. Rhino's rows are sorted first, then all plug-in rows are gathered and
    /// sorted as one block by full path. Plug-ins are read with ForcePlugInsToLoad.
    /// </summary>
    private void OnLoadSync()
    {
      Settings.Clear();
      m_load_state = LoadState.Loading;
      var plug_ins = PlugIn.GetInstalledPlugIns();
      var st = PlugIn.GetPluginSettings(RhinoApp.CurrentRhinoId, false);
      List<SettingValue> all_settings = new List<SettingValue>();
      BuildSettingsDictionaryHelper(ref all_settings, RhinoApp.CurrentRhinoId, Localization.LocalizeString("Rhino", 45), st, null);
      all_settings.Sort();
      Settings.AddRange(all_settings);
      all_settings.Clear();

      foreach (var item in plug_ins)
      {
        st = PlugIn.GetPluginSettings(item.Key, ForcePlugInsToLoad);
        BuildSettingsDictionaryHelper(ref all_settings, item.Key, item.Value, st, null);
      }
      all_settings.Sort();
      Settings.AddRange(all_settings);
      m_load_state = LoadState.Loaded;
    }

    /// <summary>
    /// Runs only once loading is finished, and marks the state Refreshing while each row rereads
    /// its stored value.
    /// </summary>
    private void RefreshSettings()
    {
      if (m_load_state != LoadState.Loaded)
        return;
      m_load_state = LoadState.Refreshing;
      foreach(var val in this.Settings)
      {
        val.RefreshValue();
      }
      m_load_state = LoadState.Loaded;
    }

    /// <summary>
    /// Placeholder row for a plug-in that has not been read yet. It is read-only and IsEmpty, so
    /// edits skip it, and HasBeenLoaded is false, so ExpandPlugIn will replace it.
    /// </summary>
    private SettingValue NewEmptySettingsValue(Guid plugInId, string plugInName)
    {
      return new SettingValue(plugInId, plugInName, null, Localization.LocalizeString("Empty settings", 46), typeof(string), true, string.Empty, string.Empty)
      {
        HasBeenLoaded = false,
        IsEmpty = true
      };
    }

    /// <summary>
    /// Works only on an empty collection: one Rhino placeholder first, then plug-in placeholders
    /// sorted by path.
    /// </summary>
    public void BuildSettingsDictionary()
    {
      if (m_settings.Count > 0)
        return;

      Settings.Add(NewEmptySettingsValue(RhinoApp.CurrentRhinoId, Localization.LocalizeString("Rhino", 47)));
      var plugin_settings = PlugIn.GetInstalledPlugIns().Select(plugin => NewEmptySettingsValue(plugin.Key, plugin.Value)).ToList();
      plugin_settings.Sort();
      Settings.AddRange(plugin_settings);
    }

    /// <summary>
    /// Expands an instance of a settings view by its PlugInName
    /// </summary>
    /// <param name="plugInName"></param>
    /// <returns></returns>
    public bool ExpandPlugIn(string plugInName)
    {
      // Finds the first row whose plug-in name matches ordinally. It returns false if there is
      // none, if that row was already loaded, or if the plug-in yields no visible settings.
      var settings_index = 0;
      for (; settings_index < m_settings.Count; settings_index++)
      {
        if (m_settings[settings_index].PlugInName.Equals(plugInName, StringComparison.Ordinal))
          break;
      }
      if (settings_index >= m_settings.Count)
        return false;
      var val = m_settings[settings_index];
      if (val.HasBeenLoaded)
        return false;
      // Marked loaded before reading, so a plug-in with no rows is not read again.
      val.HasBeenLoaded = true;
      var vars = new List<SettingValue>();
      var settings = PlugIn.GetPluginSettings(val.PlugInId, true);
      BuildSettingsDictionaryHelper(ref vars, val.PlugInId, val.PlugInName, settings, null);
      if (vars.Count < 1)
        return false;
      vars.Sort();
      Settings.InsertRange(settings_index, vars);
      // The placeholder has moved past the inserted rows. With a placeholder at 3 and 5 new rows,
      // the rows take 3 to 7 and the placeholder, now at 8, is removed.
      Settings.RemoveAt(settings_index + vars.Count);
      return true;
    }

    public void DumpSettings()
    {
      foreach (var setting in this.m_settings)
      {
        RhinoApp.WriteLine(setting.KeyFullPath+": Type("+ setting.Type + ") ReadOnly(" + setting.ReadOnly + ") Value("+setting.Value+")");
      }
    }
    /// <summary>
    /// Depth-first walk of a settings tree. It adds one row per visible key and then recurses into
    /// each visible child with the key path extended, so rows carry their full child path. A null
    /// node adds nothing.
    /// </summary>
    protected void BuildSettingsDictionaryHelper(ref List<SettingValue> settingsDictionary, Guid plugInId, string plugInName, PersistentSettings settings, List<string> childKeys)
    {
      if (null == settings)
        return;

      var keys = settings.Keys;
      var child_keys = childKeys == null ? new string[] { } : childKeys.ToArray();
      foreach (var key in keys)
      {
        if (settings.GetSettingIsHiddenFromUserInterface(key))
          continue;
        settings.TryGetDefault(key, out string default_value);
        Type type = settings.GetSettingType(key);
        string value = settings.GetString(key);
        // A value that reads as a string list is typed string[], whatever type the setting
        // reports.
        if (PersistentSettingsConverter.IsStringList(value))
          type = typeof(string[]);
        settingsDictionary.Add(new SettingValue(plugInId, plugInName, child_keys, key, type, settings.GetSettingIsReadOnly(key), default_value, value));
      }

      foreach (var child_key in settings.ChildKeys)
      {
        var child_settings = settings.GetChild(child_key);
        if (child_settings.HiddenFromUserInterface)
          continue;
        // A fresh list per child, so sibling children don't share or grow each other's paths.
        List<string> l = new List<string>();
        if (null != childKeys)
          l.AddRange(childKeys.ToArray());
        l.Add(child_key);
        BuildSettingsDictionaryHelper(ref settingsDictionary, plugInId, plugInName, child_settings, l);
      }

    }

    public static void ErrorMessageBox(string message, string caption)
    {
      MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxType.Error);
    }

    public void EditButtonClicked(SettingValue setting)
    {

      if (null == setting)
        return;

      // Enum rows are edited through their list of names, so this button does nothing for them.
      if (setting.IsEnumType)
        return; // the property has no edit button in the ListBox, so this becomes an error message to the user.

      // On macOS colour rows fall through to the generic value dialog instead.
      if (setting.IsColorType && !HostUtils.RunningOnOSX)
      {
        var original_color = setting.ColorValue?.ToColor4f() ?? Color4f.Black;
        var color = original_color;
        // Nothing is written if the dialog is cancelled or the colour is unchanged.
        if (!Dialogs.ShowColorDialog(ref color, true) || original_color == color)
          return;
        var et_color = color.ToEto();
        var settings_value = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", et_color.Ab.ToString(CultureInfo.InvariantCulture.NumberFormat), et_color.Rb.ToString(CultureInfo.InvariantCulture.NumberFormat), et_color.Gb.ToString(CultureInfo.InvariantCulture.NumberFormat), et_color.Bb.ToString(CultureInfo.InvariantCulture.NumberFormat));
        setting.ModifyValue(settings_value);
        return;
      }
      EditSettingValue(setting);
    }

    /// <summary>
    /// Does nothing for null or placeholder rows and shows an error for read-only ones. A bool is
    /// toggled in place, and one that doesn't parse is left alone. Any other type opens a modal
    /// dialog, and its edited value is written only when the dialog returns Success.
    /// </summary>
    public void EditSettingValue(SettingValue setting)
    {
      if (null == setting || setting.IsEmpty)
        return;

      if (setting.ReadOnly)
      {
        ErrorMessageBox(Localization.LocalizeString("Setting is read-only and can not be modified", 48),
          Localization.LocalizeString("Edit Setting Error", 49));
        return;
      }

      if (setting.IsBoolType)
      {
        if (bool.TryParse(setting.Value, out var val))
        {
          val = !val;
          setting.ModifyValue(val.ToString(CultureInfo.InvariantCulture.NumberFormat));
        }
        return;
      }

      var setting_model = new SettingValueViewModel { Setting = setting, Value = setting.Value };

      var dialog = new CommandDialog()
      {
        Content = new EditSettingValuePanel(setting_model),
        DataContext = setting_model,
        SavePosition = false
      };

      if (dialog.ShowModal(RhinoEtoApp.MainWindow) == Result.Success)
        setting.ModifyValue(setting_model.Value);
    }

    #endregion

  }
}

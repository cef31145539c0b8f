/*
 * A dockable Eto panel for testing the plug-in's persistent settings. Its buttons bump a counter
 * stored in settings, reset it, refresh its message and toggle a hook on the application's idle
 * event, and read-only text areas show messages bound to one shared view model. The view model
 * keeps the counter in the plug-in's settings under a key built from the TestChangeSettingsFile
 * command's name, and it keeps the multiple-counters flag in that command's own settings. It
 * subscribes once to the plug-in's SettingsSaved event, so each save updates the save count, the
 * counter text and the checkbox. Because the view model is static, every panel instance and the
 * command share its state.
 */
using System;
using System.Threading;
using Rhino;
using Eto.Forms;
using Eto.Drawing;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.UI.Controls;

namespace Commands.Commands.Developer
{
  /// <summary>
  /// The panel's id comes from this attribute, and TestChangeSettingsFile opens the panel through
  /// typeof(SettingsPanel).GUID.
  /// </summary>
  [System.Runtime.InteropServices.Guid("986d3bfc-e674-44be-843b-9373c9d35913")]
  public class SettingsPanel : Panel
  {
    static SettingsPanelViewModel g_pane_view_model;
    /// <summary>
    /// The view model is created on first access and then shared by every panel instance and by
    /// TestChangeSettingsFile. Its constructor reads settings through
    /// TestChangeSettingsFile.Instance and CommandsPlugIn.Instance, so both must exist by then.
    /// </summary>
    internal static SettingsPanelViewModel PanelViewModel => g_pane_view_model ?? (g_pane_view_model = new SettingsPanelViewModel());
    public SettingsPanel()
    {
      DataContext = PanelViewModel;
      var panel = this;

      var changeCounterButton = new Button { Text = "Change Settings Counter" };
      changeCounterButton.Click += (sender, args) =>
      {
        // The view model is taken from DataContext, so the handler does nothing if the context
        // holds another type.
        if (!(panel.DataContext is SettingsPanelViewModel vm))
          return;

        // Runs 20 rounds of 100 ms on the click's thread, so a click takes about two seconds. With
        // multiple counters on, round i also bumps indexed counter i, so counters 0 through 19
        // each rise by one per click.
        for (int i = 0; i < 20; i++)
        {
          vm.IncrementCounter();
          if (vm.UseMultipleCounters == true)
          {
            vm.IncrementCounter(i);
          }
          Thread.Sleep(100);
        }
        // The message is rebuilt once after the loop because Counter raises no change notification
        // of its own.
        vm.UpdateCounterMessage();
      };

      var resetCounterButton = new Button { Text = "Reset Counter" };
      // Writes the setting directly without touching Message, so the text keeps the old value
      // until Refresh, another click or a settings save rebuilds it.
      resetCounterButton.Click += (sender, e) => { PanelViewModel.Counter = 0; };

      var refreshButton = new Button { Text = "Refresh" };
      refreshButton.Click += (sender, e) => (panel.DataContext as SettingsPanelViewModel)?.Refresh();

      var toggleIdleButton = new Button { Text = "Toggle OnIdle Hook" };
      toggleIdleButton.Click += (sender, e) => (panel.DataContext as SettingsPanelViewModel)?.ToggleOnIdle();

      var multipleCountersCheckBox = new CheckBox { Text = "Use multiple counters" };
      // Two-way, so ticking the box runs the UseMultipleCounters setter and writes the flag to
      // settings.
      multipleCountersCheckBox.CheckedBinding.BindDataContext<SettingsPanelViewModel>(m => m.UseMultipleCounters, DualBindingMode.TwoWay);

      var messageArea = new TextArea { ReadOnly = true };
      messageArea.TextBinding.BindDataContext<SettingsPanelViewModel>(m => m.Message, DualBindingMode.TwoWay);

      var settingsChangedArea = new TextArea { ReadOnly = true };
      settingsChangedArea.TextBinding.BindDataContext<SettingsPanelViewModel>(m => m.SettingsChangedMessage, DualBindingMode.TwoWay);

      var idleArea = new TextArea { ReadOnly = true };
      idleArea.TextBinding.BindDataContext<SettingsPanelViewModel>(m => m.IdleMessage, DualBindingMode.TwoWay);

      // Create a new layout
      var layout = new TableLayout
      {
        Padding = 2,
        Spacing = new Size(2, 2),
        Rows =
        {
          new Label{ Text = "Settings test panel" },
          changeCounterButton,
          resetCounterButton,
          refreshButton,
          multipleCountersCheckBox,
          new TableRow(messageArea) { ScaleHeight = true },
          new TableRow(settingsChangedArea) { ScaleHeight = true },
          toggleIdleButton,
          new TableRow(idleArea) { ScaleHeight = true },
        }
      };

      Content = layout;
    }

    #region Module

    /// <summary>
    /// Backs every binding on the panel; the static fields below hold hook and count state shared
    /// by all instances.
    /// </summary>
    internal class SettingsPanelViewModel : ViewModel
    {
      static long g_idle_counter;
      /// <summary>
      /// A non-null value means the idle hook is currently installed.
      /// </summary>
      static EventHandler g_idle_handler;
      static EventHandler<PersistentSettingsSavedEventArgs> g_settings_saved_handler;
      static int g_saved_count;
      string m_message;
      string m_settings_changed_message;
      string m_idle_message = "OnIdle hook disabled";
      bool m_use_multiple_counters;
      public SettingsPanelViewModel()
      {
        // The null check keeps SettingsSaved subscribed once, even if several view models are
        // built.
        if (g_settings_saved_handler == null)
        {
          g_settings_saved_handler = OnSettingsSaved;
          CommandsPlugIn.Instance.SettingsSaved += g_settings_saved_handler;
        }
        // The flag is cached so the setter can tell whether a write actually changed the stored
        // value.
        m_use_multiple_counters = UseMultipleCounters == true;
        UpdateCounterMessage();
      }

      /// <summary>
      /// The first call subscribes OnIdle and the next unsubscribes it and restores the disabled
      /// text. Either way the idle count restarts at zero, so re-enabling shows "OnIdle 1" on the
      /// next idle.
      /// </summary>
      public void ToggleOnIdle()
      {
        if (g_idle_handler == null)
        {
          g_idle_handler = OnIdle;
          RhinoApp.Idle += g_idle_handler;
        }
        else
        {
          RhinoApp.Idle -= g_idle_handler;
          g_idle_handler = null;
          IdleMessage = "OnIdle hook disabled";
        }
        g_idle_counter = 0L;
      }

      static void OnIdle(object sender, EventArgs e)
      {
        // The handler is static, so it writes through PanelViewModel. The count is incremented
        // before formatting, so the first idle event shows 1.
        PanelViewModel.IdleMessage = $"OnIdle {(++g_idle_counter)}";
      }

      private static void OnSettingsSaved(object sender, PersistentSettingsSavedEventArgs e)
      {
        // On each save this bumps the save count, rebuilds the counter text and raises a change
        // for UseMultipleCounters, so the checkbox re-reads a flag that the save may have changed.
        PanelViewModel.SettingsChangedMessage = $"SettingsSaved {(++g_saved_count)}";
        PanelViewModel.UpdateCounterMessage();
        PanelViewModel.RaisePropertyChanged("UseMultipleCounters");
      }

      public void UpdateCounterMessage()
      {
        // For example, after one click and one save this reads "Counter set to 20, save count 1".
        Message = $"Counter set to {Counter}, save count {g_saved_count}";
      }

      public void Refresh()
      {
        UpdateCounterMessage();
      }
      public string Message
      {
        // A null backing field reads as an empty string, so bound text areas never receive null.
        get => m_message ?? string.Empty;
        set => SetProperty(value, ref m_message, nameof(Message));
      }

      public string SettingsChangedMessage
      {
        get => m_settings_changed_message ?? string.Empty;
        set => SetProperty(value, ref m_settings_changed_message, nameof(SettingsChangedMessage));
      }

      public string IdleMessage
      {
        get => m_idle_message ?? string.Empty;
        set => SetProperty(value, ref m_idle_message, nameof(IdleMessage));
      }

      public bool? UseMultipleCounters
      {
        // Always read from settings, never from the cached field; a missing key reads as false.
        get => TestChangeSettingsFile.Instance.Settings.GetBool("UseMultipleCounters", false);
        set
        {
          bool old_value = m_use_multiple_counters;
          TestChangeSettingsFile.Instance.Settings.SetBool("UseMultipleCounters", value == true);
          // Re-reads the stored value and raises a notification only when it differs from the
          // cached one, so writing the same value twice raises nothing. A null from the checkbox
          // is stored as false.
          m_use_multiple_counters = UseMultipleCounters == true;
          if (m_use_multiple_counters != old_value)
            RaisePropertyChanged("UseMultipleCounters");
        }
      }

      public void IncrementCounter()
      {
        Counter = Counter + 1;
      }

      public Rhino.PersistentSettings Settings => CommandsPlugIn.Instance.Settings;
      /// <summary>
      /// With EnglishName "TestChangeSettingsFile" this is "TestChangeSettingsFile.Counter", and
      /// indexed keys append the index, as in "TestChangeSettingsFile.Counter3".
      /// </summary>
      string Key => $"{TestChangeSettingsFile.Instance.EnglishName}.{nameof(Counter)}";

      public int Counter
      {
        // A key that was never written reads as 0.
        get => Settings.GetInteger(Key, 0);
        set => Settings.SetInteger(Key, value);
      }

      /// <summary>
      /// This is a read-modify-write of the indexed counter alone, separate from the main Counter.
      /// </summary>
      public void IncrementCounter(int index)
      {
        var value = GetCounter(index);
        SetCounter(index, value+1);
      }
      
      public string GetKey(int index) => $"{Key}{index}";
      public int GetCounter(int index) => Settings.GetInteger(GetKey(index), 0);
      public void SetCounter(int index, int value) => Settings.SetInteger(GetKey(index), value);
    }

    #endregion
  }
}

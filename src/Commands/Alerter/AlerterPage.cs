/*
 * Sends a notification when a long command ends, and holds the options page that turns this on and
 * sets the threshold. The first call to NewHost attaches two static handlers: BeginCommand pushes
 * an item with the command's English name onto a shared stack, and EndCommand pops the latest item
 * and measures the time since its StartTime. Both settings are stored under the "Alerter" child of
 * the plug-in settings. They are read again on every command end, so a saved change takes effect
 * without re-attaching anything.
 */
using System;
using System.Collections.Generic;
using Commands.Commands.Alerter;
using Eto.Forms;
using Rhino;
using Rhino.Runtime.Notifications;
using Rhino.UI;
using Notification = Rhino.Runtime.Notifications.Notification;
using Command = Rhino.Commands.Command;

namespace Commands.Alerter
{
  /// <summary>
  /// Options page of the alerter: when a command that ran at least the set number of seconds
  /// ends, a notification tells so, for users who look away during long commands.
  /// </summary>
  class AlerterPage : OptionsDialogPage
  {
    /// <summary>
    /// A command that begins inside another one ends first. Last-in-first-out order therefore pairs
    /// each end with its own begin.
    /// </summary>
    static readonly Stack<AlerterItem> g_running = new Stack<AlerterItem>();
    /// <summary>
    /// Static, so the handlers are attached only once, no matter how many pages are made.
    /// </summary>
    static bool g_watching;
    CheckBox m_enabled;
    NumericStepper m_seconds;
    Control m_control;

    static PersistentSettings Settings => CommandsPlugIn.Instance.Settings.AddChild("Alerter");
    internal static bool Enabled => Settings.GetBool("Enabled", false);
    /// <summary>
    /// Falls back to 30 when nothing has been saved yet.
    /// </summary>
    internal static int Seconds => Settings.GetInteger("Seconds", 30);

    AlerterPage() : base(Localization.LocalizeString("Alerter", 1))
    {
    }

    /// <summary>
    /// The page for the options dialog; the first call also starts watching commands.
    /// </summary>
    public static AlerterPage NewHost()
    {
      if (!g_watching)
      {
        g_watching = true;
        Command.BeginCommand += (s, e) => g_running.Push(new AlerterItem(e.CommandEnglishName));
        Command.EndCommand += OnEndCommand;
      }
      return new AlerterPage();
    }

    static void OnEndCommand(object sender, Rhino.Commands.CommandEventArgs e)
    {
      // A command that began before watching started has no item on the stack, so there is nothing
      // to pop for it.
      if (g_running.Count == 0)
        return;
      var item = g_running.Pop();
      var seconds = (DateTime.Now - item.StartTime).TotalSeconds;
      // The item is popped before this check, so the stack stays balanced even while the alert is
      // off. For example, a command that ran 45 seconds alerts at a threshold of 30 but not at 60.
      if (!Enabled || seconds < Seconds)
        return;
      // The {1:0} format rounds to whole seconds, so 44.6 shows as 45.
      var message = string.Format("{0} finished after {1:0} seconds ({2}).", item.CommandName, seconds, e.CommandResult);
      NotificationCenter.Notifications.Add(new Notification
      {
        Title = Localization.LocalizeString("Alerter", 1),
        Description = message,
        Message = message,
        SeverityLevel = e.CommandResult == Rhino.Commands.Result.Success ? Notification.Severity.Informational : Notification.Severity.Warning,
      });
    }

    /// <summary>
    /// The control is built once, on first use. A null m_control tells OnApply that the fields were
    /// never made.
    /// </summary>
    public override object PageControl => m_control ?? (m_control = CreateControl());

    Control CreateControl()
    {
      m_enabled = new CheckBox { Text = Localization.LocalizeString("Alert when a long command finishes", 2), Checked = Enabled };
      m_seconds = new NumericStepper { MinValue = 0, MaxValue = 86400, DecimalPlaces = 0, Value = Seconds };
      // Checked is bool?, so "== true" treats an undetermined state as off. The stepper can only
      // be edited while the box is checked.
      m_seconds.Enabled = m_enabled.Checked == true;
      m_enabled.CheckedChanged += (s, e) => m_seconds.Enabled = m_enabled.Checked == true;
      return new TableLayout
      {
        Padding = 10,
        Spacing = new Eto.Drawing.Size(6, 6),
        Rows =
        {
          new TableRow(m_enabled),
          new TableRow(new TableLayout(new TableRow(new Label { Text = Localization.LocalizeString("Minimum seconds:", 3) }, m_seconds, null))),
          null,
        },
      };
    }

    public override bool OnApply()
    {
      // If the page was never shown, the stored settings are kept as they are.
      if (m_control == null)
        return true;
      Settings.SetBool("Enabled", m_enabled.Checked == true);
      // DecimalPlaces is 0, so the cast drops no typed fraction.
      Settings.SetInteger("Seconds", (int)m_seconds.Value);
      return true;
    }

    public override void OnDefaults()
    {
      // Only the controls are reset here; the values are stored when OnApply runs.
      m_enabled.Checked = false;
      m_seconds.Value = 30;
    }
  }
}

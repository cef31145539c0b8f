/*
 * Holds a command name together with the local time captured when the item is created; both values
 * can be replaced afterwards through the properties.
 */
using System;

namespace Commands.Commands.Alerter
{
  class AlerterItem
  {
    private string m_command_name;
    private DateTime m_start_time;

    public AlerterItem(string command_name)
    {
      m_command_name = command_name;
      m_start_time = DateTime.Now;
    }

    public string CommandName
    {
      get { return m_command_name; }
      set { m_command_name = value; }
    }

    public DateTime StartTime
    {
      get { return m_start_time; }
      set { m_start_time = value; }
    }
  }
}

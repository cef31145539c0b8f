/*
 * A hidden command registers the per-document MultiDocPanel type once per session and then opens
 * it. A static flag guards the registration. MulitDocPanelModel is a view model holding two text
 * fields and a message log. It is tagged with its document's serial number and a per-instance
 * runtime serial number taken from a shared static counter.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Render;
using Rhino.UI;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestMultiDocPanel : Command
  {
    /// <summary>
    /// Set once registration succeeds, so later runs only open the panel.
    /// </summary>
    static bool g_panel_registered;

    public TestMultiDocPanel()
    {
    }

    public override string EnglishName => nameof(TestMultiDocPanel);

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      RegisterPanel();
      Panels.OpenPanel(typeof(MultiDocPanel).GUID);
      return Result.Success;
    }

    internal static void RegisterPanel()
    {
      if (g_panel_registered)
        return;
      // PerDoc registration lets each document get its own instance of the panel.
      Rhino.UI.Panels.RegisterPanel(CommandsPlugIn.Instance, typeof(MultiDocPanel), nameof(TestMultiDocPanel), null, Rhino.Resources.ResourceIds.TestResolutionIco, PanelType.PerDoc);
      g_panel_registered = true;
    }
  }


  class MulitDocPanelModel : ViewModel
  {
    static uint g_next_runtime_serial_number;
    static uint g_message_count;

    public Eto.Drawing.Color TextColor => Eto.Drawing.Colors.Red;

    public void RaiseTextColorProperty()
    {
      RaisePropertyChanged(nameof(TextColor));
    }

    string m_text1 = string.Empty;
    string m_text2 = string.Empty;
    string m_message = string.Empty;

    public MulitDocPanelModel(uint documentSerailNumber)
    {
      // The shared counter is pre-incremented, so the first model gets 1, the second gets 2, and
      // so on.
      RuntimeSerialNumber = ++g_next_runtime_serial_number;
      SerialNumber = documentSerailNumber;
    }

    uint RuntimeSerialNumber { get; }

    /// <summary>
    /// Copies only the two text values; the message log and the serial numbers stay as they are.
    /// </summary>
    public void From(MulitDocPanelModel source)
    {
      Text1 = source.Text1;
      Text2 = source.Text2;
    }

    /// <summary>
    /// Raises change notifications for both texts without changing them, so bound controls re-read
    /// their values.
    /// </summary>
    public void Refresh()
    {
      RaisePropertyChanged(() => Text1);
      RaisePropertyChanged(() => Text2);
    }

    public string Text1
    {
      get => m_text1;
      set => SetProperty(value, ref m_text1);
    }

    public string Text2
    {
      get => m_text2;
      set => SetProperty(value, ref m_text2);
    }

    public string Message
    {
      get => m_message;
      set
      {
        // Each entry is numbered and put ahead of the existing log: setting "a" and then "b" gives
        // "2: b" above "1: a". An empty value replaces the whole log with just its numbered line.
        var m = $"{++m_message_line_number}: {value ?? string.Empty}";
        if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(m_message))
          m += Environment.NewLine + m_message;
        SetProperty(m, ref m_message);
        // Non-blank messages are also echoed to the command line, with a global message count and
        // this model's runtime serial.
        if (!string.IsNullOrWhiteSpace(value))
          RhinoApp.WriteLine($"{++g_message_count}::{RuntimeSerialNumber}::{value}");
      }
    }

    /// <summary>
    /// Document that the panel is docked to.
    /// </summary>
    public uint SerialNumber { get; private set; }
    int m_message_line_number = 0;
  }
}

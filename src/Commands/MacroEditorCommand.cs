using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Command = Rhino.Commands.Command;

namespace Commands.Commands
{
  /// <summary>
  /// Opens the Macro Editor panel, where a macro is typed and run one line at a time.
  /// </summary>
  public class MacroEditorCommand : Command
  {
    public override string EnglishName => "MacroEditor";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Panels.OpenPanel(typeof(MacroEditorPanel).GUID);
      return Result.Success;
    }

    /// <summary>
    /// The macro text and a Run button; the text is kept in the command's settings between runs.
    /// </summary>
    [System.Runtime.InteropServices.Guid("0B1D6C8E-4A53-4E0B-9A6E-6E2B7D0F5C31")]
    public class MacroEditorPanel : Panel
    {
      readonly TextArea m_macro = new TextArea { Size = new Size(300, 200) };

      public MacroEditorPanel()
      {
        m_macro.Text = Settings?.GetString("Macro", string.Empty) ?? string.Empty;
        m_macro.TextChanged += (s, e) => Settings?.SetString("Macro", m_macro.Text);
        var run = new Button { Text = Localization.LocalizeString("Run", 635) };
        run.Click += (s, e) => RunMacro();
        Content = new TableLayout { Rows = { new TableRow(m_macro) { ScaleHeight = true }, new TableLayout(new TableRow(run, null)) } };
      }

      static PersistentSettings Settings => CommandsPlugIn.Instance?.CommandSettings("MacroEditor");

      public string Macro
      {
        get => m_macro.Text;
        set => m_macro.Text = value;
      }

      /// <summary>
      /// Runs each non-empty line as a script; stops at the first line that does not run.
      /// </summary>
      public bool RunMacro()
      {
        var lines = (Macro ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        return lines.Where(l => l.Trim().Length > 0).All(l => RhinoApp.RunScript(l.Trim(), true));
      }
    }
  }
}

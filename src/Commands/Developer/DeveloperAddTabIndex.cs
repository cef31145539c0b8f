/*
 * Five developer test commands exercise Eto user interface behaviour and print document and
 * runtime data to the command line. TestEtoTabIndex shows nested table layouts whose TabIndex
 * values set keyboard focus order. TestRhinoDotNetCrash opens a window whose button throws.
 * TestZenroRexIterateTables prints the layer, dimension style and plot width tables.
 * TestRichTextAreaWithAlternateText binds a rich text control with alternate text to a view model,
 * and TestMonoVersion prints the Mono build info on macOS. The commands share no state;
 * SomeTestClass keeps a static counter across its own instances.
 */
using System;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using System.Runtime.InteropServices;
using Rhino.Render;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;
using System.Collections.Generic;
using System.Linq;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;
using Command = Rhino.Commands.Command;
using Style = Rhino.Commands.Style;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class TestEtoTabIndex : Command
  {
    public override string EnglishName => "TestEtoTabIndex";

    /// <summary>
    /// Three groups are stacked top to bottom with TabIndex 2, 1 and 0, so tab order among them
    /// runs from the bottom group to the top one rather than by position. Inside each group the
    /// text boxes get 0 to 2 and the check boxes 3 to 5, so focus moves down the text column first
    /// and then down the check box column, not across each row.
    /// </summary>
    private class MyPanel : Panel
    {
      /// <summary>
      /// Kept as a field so the LoadComplete handler can focus it; it is the TabIndex 0 text box in
      /// the TabIndex 0 group, the first stop in the requested order.
      /// </summary>
      private readonly TextBox m_first_control;

      public MyPanel()
      {
        m_first_control = new TextBox() {TabIndex = 0};

        var layout = new TableLayout
        {
          Rows =
          {
            new TableRow
            (
              new TableCell
              (
                // Outer
                new TableLayout
                {
                  TabIndex = 2,
                  Rows =
                  {
                    new TableRow
                    (
                      new TextBox {TabIndex = 0},
                      new CheckBox { Text = "Row 1", TabIndex = 3 }
                    ),
                    new TableRow
                    (
                      new TextBox{ TabIndex = 1 },
                      new CheckBox { Text="Row 2", TabIndex = 4 }
                    ),
                    new TableRow
                    (
                      new TextBox{ TabIndex = 2 },
                      new CheckBox { Text="Row 3", TabIndex = 5 }
                    ),
                  }
                }
              )
            ),
            new TableRow
            (
              new TableCell
              (
                // Outer
                new TableLayout
                {
                  TabIndex = 1,
                  Rows =
                  {
                    new TableRow
                    (
                      new TextBox {TabIndex = 0},
                      new CheckBox { Text = "Row 1", TabIndex = 3 }
                    ),
                    new TableRow
                    (
                      new TextBox{ TabIndex = 1 },
                      new CheckBox { Text="Row 2", TabIndex = 4 }
                    ),
                    new TableRow
                    (
                      new TextBox{ TabIndex = 2 },
                      new CheckBox { Text="Row 3", TabIndex = 5 }
                    ),
                  }
                }
              )
            ),
            new TableRow
            (
              new TableCell
              (
                // Outer
                new TableLayout
                {
                  TabIndex = 0,
                  Rows =
                  {
                    new TableRow
                    (
                      m_first_control,
                      new CheckBox { Text = "Row 1", TabIndex = 3 }
                    ),
                    new TableRow
                    (
                      new TextBox{ TabIndex = 1 },
                      new CheckBox { Text="Row 2", TabIndex = 4 }
                    ),
                    new TableRow
                    (
                      new TextBox{ TabIndex = 2 },
                      new CheckBox { Text="Row 3", TabIndex = 5 }
                    ),
                  }
                }
              )
            )
          }
        };

        // A null row in an Eto TableLayout is an empty row that takes the spare height, so the
        // three groups stay packed at the top instead of stretching.
        layout.Rows.Add(null);
        Content = layout;

        // Focus is requested once the panel has loaded inside its dialog; the constructor runs
        // before the panel has a window to take focus.
        LoadComplete += delegate { m_first_control.Focus(); };
      }
    }
    /// <summary>
    /// The dialog is modal and owned by the main window, and the value returned by ShowModal
    /// becomes the command's result.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var dlg = new CommandDialog
      {
        Title = "TestEtoTabIndex",
        Content = new MyPanel()
      };

      return dlg.ShowModal(RhinoEtoApp.MainWindow);
    }
  }

  [CommandStyle(Style.ScriptRunner)]
  public class TestRhinoDotNetCrash : Command
  {
    public override string EnglishName => "TestRhinoDotNetCrash";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The button's click handler throws an exception that nothing in this code catches, to see
      // how an exception raised from an Eto event handler is handled.
      var button = new Button
      {
        Text = "Crash Now!",
        Width = 300,
        Height = 100
      };
      button.Click += delegate
      {
        throw new Exception("RhinoDotNetCrash test");
      };

      var form = new Form
      {
        Content = new TableLayout
        {
          Padding = new Padding(20),
          Rows =
          {
            button
          }
        }
      };
      // Show is modeless, so RunCommand returns Success at once while the form stays open; the
      // throw happens later, on a click, after the command has ended.
      form.Show();

      return Result.Success;
    }
  }

  [CommandStyle(Style.ScriptRunner)]
  public class TestZenroRexIterateTables : Command
  {
    public override string EnglishName => "TestZenroRexIterateTables";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      RhinoApp.WriteLine(@"Layer table >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
      // IsDeleted and IsReference are printed beside each name, so deleted and reference entries
      // can be told apart from normal ones in the output.
      foreach (var layer in doc.Layers)
        RhinoApp.WriteLine( $@"{layer.Name} : IsDeleted={layer.IsDeleted} : IsReference={layer.IsReference}");

      RhinoApp.WriteLine(@"DimensionStyles >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
      foreach (var dimstyle in doc.DimStyles)
        RhinoApp.WriteLine($@"{dimstyle.Name} : IsDeleted={dimstyle.IsDeleted} : IsReference={dimstyle.IsReference}");

      List<Internal.PlotWidth> plot_width_list;
      // The list has no value of its own and gets one only through the out parameter of this call;
      // the loop below reads it directly.
      Internal.PlotWidth.GetPlotWidths(RhinoGetPlotWidthArgs.All, true, out plot_width_list);

      foreach (var plot_width in plot_width_list)
        RhinoApp.WriteLine($@"Print width: Type({plot_width.Type}) Text({plot_width.Text}) Width({plot_width.Width})");

      return Result.Success;
    }
  }

  /// <summary>
  /// Each new instance takes the next value of the shared static counter as X. Because the counter
  /// starts at 0 and is pre-incremented, the first instance gets X=1, the second X=2, and so on.
  /// </summary>
  class SomeTestClass
  {
    public int X { get; set; }

    public SomeTestClass()
    {
      X = ++g_next_x;
    }

    public override string ToString() => $@"[SomeTestClass: X={X}]";

    static int g_next_x;
  }

  [CommandStyle(Style.ScriptRunner)]
  public class TestRichTextAreaWithAlternateText : Command
  {
    public override string EnglishName => "TestRichTextAreaWithAlternateText";

    /// <summary>
    /// Each setter goes through SetProperty with the property name, so the Bind calls in
    /// DialogPanel can follow changes and refresh the bound controls.
    /// </summary>
    private class DialogPanelViewModel : ViewModel
    {
      public bool ShowAlternateText
      {
        get { return m_show_alternate_text; }
        set { SetProperty<bool>(value, ref m_show_alternate_text, nameof(ShowAlternateText)); }
      }
      private bool m_show_alternate_text = true;

      public bool HideAlternateTextWhenValueChanges
      {
        get { return m_hide_alternate_text_when_value_changes; }
        set { SetProperty<bool>(value, ref m_hide_alternate_text_when_value_changes, nameof(HideAlternateTextWhenValueChanges)); }
      }
      private bool m_hide_alternate_text_when_value_changes = true;

      public bool SelectAllOnGotFocus
      {
        get { return m_select_all_on_got_focus; }
        set { SetProperty<bool>(value, ref m_select_all_on_got_focus, nameof(SelectAllOnGotFocus)); }
      }
      private bool m_select_all_on_got_focus = true;

      public string AlternateText
      {
        get { return m_alternate_text; }
        set { SetProperty<string>(value, ref m_alternate_text, nameof(AlternateText)); }
      }
      private string m_alternate_text = "(varies)";

      public string Text
      {
        get { return m_text; }
        set
        {
          // Message is rewritten only when SetProperty reports that Text changed. The count is
          // post-incremented, so the first change shows "Text changed(0)" and the next "Text
          // changed(1)".
          if (SetProperty(value, ref m_text, nameof(Text)))
            Message = $"Text changed({m_change_count++})";
        }
      }
      private int m_change_count;
      private string m_text = "Rich text test string";

      public string Message
      {
        // Returns an empty string while no message has been set yet, so the bound text area
        // receives "" rather than null.
        get { return m_message ?? string.Empty; }
        set { SetProperty(value, ref m_message, nameof(Message)); }
      }
      private string m_message;

      public bool ReadOnly
      {
        get { return m_read_only; }
        set { SetProperty(value, ref m_read_only, nameof(ReadOnly)); }
      }
      private bool m_read_only;
    }

    private class DialogPanel : Panel
    {
      /// <summary>
      /// Reads the view model back from DataContext and gives null if DataContext holds anything
      /// else.
      /// </summary>
      private DialogPanelViewModel ViewModel
        => DataContext as DialogPanelViewModel;

      public DialogPanel()
      {
        // Must be set before the Bind calls below, because each of them passes ViewModel, which
        // reads DataContext.
        DataContext = new DialogPanelViewModel();

        var show_alternate_text_checkbox = new CheckBox
        {
          Text = "Show alternate rich text",
        };
        show_alternate_text_checkbox.Bind(c => c.Checked, ViewModel, m => m.ShowAlternateText);

        var hide_alternate_text_checkbox = new CheckBox
        {
          Text = "Hide alternate text when value changes",
        };
        hide_alternate_text_checkbox.Bind(c => c.Checked, ViewModel, m => m.HideAlternateTextWhenValueChanges);

        var select_all_on_got_focus_checkbox = new CheckBox
        {
          Text = "Select all text in rich text on GotFocus",
        };
        select_all_on_got_focus_checkbox.Bind(c => c.Checked, ViewModel, m => m.SelectAllOnGotFocus);

        var read_only_checkbox = new CheckBox
        {
          Text = "Read-only",
        };
        read_only_checkbox.Bind(c => c.Checked, ViewModel, m => m.ReadOnly);

        var edit_box = new TextBox();
        // AlternateText is bound two-way here and one-way into the rich text control below, so
        // typing in this box changes the alternate text that the control shows.
        edit_box.Bind(c => c.Text, ViewModel, m => m.AlternateText, mode: DualBindingMode.TwoWay);

        var alternate_text = new RichTextAreaWithAlternateText();
        // The rich text and the read-only plain_text are both bound two-way to Text. An edit in
        // one therefore shows in the other, and its Message appears in diag_text.
        alternate_text.Bind(c => c.RichTextArea.Text, ViewModel, m => m.Text, mode: DualBindingMode.TwoWay);
        alternate_text.Bind(c => c.AlternateText, ViewModel, m => m.AlternateText);
        alternate_text.Bind(c => c.ShowAlternateText, ViewModel, m => m.ShowAlternateText);
        alternate_text.Bind(c => c.HideAlternateTextWhenValueChanges, ViewModel, m => m.HideAlternateTextWhenValueChanges);
        alternate_text.Bind(c => c.SelectAllOnGotFocus, ViewModel, m => m.SelectAllOnGotFocus);
        alternate_text.Bind(c => c.ReadOnly, ViewModel, m => m.ReadOnly);

        var diag_text = new TextArea();
        diag_text.Bind(c => c.Text, ViewModel, m => m.Message, mode: DualBindingMode.TwoWay);

        var plain_text = new RichTextArea() { ReadOnly = true };
        plain_text.Bind(c => c.Text, ViewModel, m => m.Text, mode: DualBindingMode.TwoWay);

        // Only the two text rows have ScaleHeight, so they split any extra height while the check
        // boxes and single-line boxes keep their natural size.
        var content = new TableLayout
        {
          Padding = 10,
          Spacing = new Size(5,5),
          Rows =
          {
            show_alternate_text_checkbox,
            hide_alternate_text_checkbox,
            select_all_on_got_focus_checkbox,
            read_only_checkbox,
            diag_text,
            edit_box,
            new TableRow(alternate_text) { ScaleHeight = true },
            new TableRow(plain_text) { ScaleHeight = true },
          }
        };

        Content = content;
      }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var panel = new DialogPanel();
      var dlg = new CommandDialog
      {
        Title = "TestRichTextAreaWithAlternateText Test",
        Content = panel,
        DataContext = panel.DataContext,
        MinimumSize = new Size(500, 600),
      };

      return dlg.ShowModal(RhinoEtoApp.MainWindow);
    }
  }

  [CommandStyle(Style.ScriptRunner)]
  public class TestMonoVersion : Command
  {
    /// <summary>
    /// "__Internal" makes the runtime look up the entry point in the running process itself rather
    /// than in a separate library file.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "mono_get_runtime_build_info")]
    public static extern string GetMonoVersion();

    public override string EnglishName => "TestMonoVersion";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The imported function is only called on macOS; on other platforms the call is skipped and
      // a message is printed instead.
      if (HostUtils.RunningOnOSX)
      {
        RhinoApp.WriteLine(GetMonoVersion());
      }
      else
      {
        RhinoApp.WriteLine("Not running on Mac");
      }
      return Result.Success;
    }
  }
}

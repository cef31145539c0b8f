/*
 * Runs a hidden command that asks the native host, through a named callback, for a list of system
 * color names and their colors, then shows them in a resizable modal dialog. The dialog panel
 * builds one row per color, with a name label beside a swatch. Typing in the search box restarts a
 * UI timer, and the timer's tick applies a case-insensitive substring filter and rebuilds the
 * rows. Double-clicking a name copies only the name, and double-clicking a swatch copies an "R,G,B
 * A:alpha" string to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Commands;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;
using Color = System.Drawing.Color;
using Command = Rhino.Commands.Command;
using Size = Eto.Drawing.Size;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestBrowseSystemColorsCommand : Command
  {
    public override string EnglishName => "TestBrowseSystemColors";

    class DlgPanel : RhinoDialogPanel
    {
      public DlgPanel(List<NamedColor> colors)
      {
        Colors = colors;

        var label = new StaticAlignedLabel
        {
          Text = "Double click on name to copy name only or the color swatch to copy RGB color string to the clipboard",
          TextAlignment = TextAlignment.Left,
          VerticalAlignment = VerticalAlignment.Center,
          Wrap = WrapMode.Word
        };

        var search = new SearchBox { PlaceholderText = "Show items containing" };
        search.TextChanged += SearchTextChanged;

        // ContentPanel is created by its field initializer, which runs before this constructor
        // body, so it already exists here. SetContent swaps its content on every filter change
        // while this outer layout is built only once.
        var scrollable = new Scrollable { Border = BorderType.None, Content = ContentPanel };

        var layout = new TableLayout
        {
          Padding = 0,
          Spacing = new Size(0, 4),
          Rows =
          {
            new TableRow(new TableCell(label, true)),
            new Label { Text = " " },
            new TableRow(new TableCell(search, true)),
            new TableRow(new TableCell(scrollable, true)) { ScaleHeight = true }
          }
        };
        Content = layout;
        // Fills the list for the first time; _filter is still null, so IncludeColor accepts every
        // color.
        SetContent();
      }

      readonly Panel ContentPanel = new Panel { Padding = 0 };
      List<NamedColor> Colors { get; }

      string ColorToString(Color color)
      {
        // For example, opaque red gives "255,0,0 A:255".
        return $"{color.R},{color.G},{color.B} A:{color.A}";
      }

      UITimer _searchTimer;

      /// <summary>
      /// Debounces typing: each keystroke stops the timer, stores the text and restarts it, so
      /// ApplyFilter only runs after typing pauses for one timer interval.
      /// </summary>
      void SearchTextChanged(object sender, EventArgs ea)
      {
        if (sender is SearchBox search)
        {
          if (_searchTimer == null)
          {
            // The timer is created once, on the first keystroke, and its handler stops it after a
            // single tick so the filter is applied only once per pause.
            _searchTimer = new UITimer() { Interval = 1 };
            _searchTimer.Elapsed += (object s, EventArgs e) =>
            {
              ApplyFilter(_searchText);
              _searchTimer.Stop();
            };
          }
          _searchTimer.Stop();
          _searchText = search.Text;
          _searchTimer.Start();
        }
      }

      string _searchText;
      string _filter;
      void ApplyFilter(string filter)
      {
        // Null text stays null, and IncludeColor treats null as "no filter".
        filter = filter?.Trim();
        // The trimmed text is compared with the stored lowercase filter, and a match skips the
        // rebuild.
        if (string.Equals(filter, _filter))
          return;
        _filter = filter?.ToLower();
        SetContent();
      }

      bool IncludeColor(NamedColor color)
      {
        if (string.IsNullOrEmpty(_filter))
          return true;
        // Both sides are lowercased, so the match ignores case; for example, the filter "win"
        // matches the name "WindowText".
        return color.Name.ToLower().Contains(_filter);
      }

      void SetContent()
      {
        // A new layout is built on every call and replaces the old one, so filtered-out colors get
        // no row at all.
        var layout = new TableLayout
        {
          Padding = 0,
          Spacing = new Size(0, 1)
        };
        foreach (var color in Colors)
        {
          if (!IncludeColor(color))
            continue;

          var cell_label = NewColorLabel(color);
          var cell_color = NewColorPanel(color);
          // The label cell keeps its natural width, and the swatch cell scales to fill the rest of
          // the row.
          var row = new TableRow(new TableCell(cell_label, false), new TableCell(cell_color, true));
          layout.Rows.Add(row);
        }
        // The trailing null row takes up the leftover height, so the color rows stay packed at the
        // top.
        layout.Rows.Add(null);
        ContentPanel.Content = layout;
      }

      Panel NewColorLabel(NamedColor color)
      {
        var label = new StaticAlignedLabel
        {
          Text = color.Name + " (" + ColorToString(color.Color) + ")",
          TextAlignment = TextAlignment.Left,
          VerticalAlignment = VerticalAlignment.Center
        };
        label.MouseDoubleClick += (s, e) =>
        {
          Clipboard.Instance.Text = color.Name;
        };
        var panel = new Panel { Padding = 0, Content = label };
        // The same handler is set on the label and on its panel, so a double-click on either
        // copies the name.
        panel.MouseDoubleClick += (s, e) =>
        {
          Clipboard.Instance.Text = color.Name;
        };
        return panel;
      }

      Panel NewColorPanel(NamedColor color)
      {
        var panel = new Panel { Padding = 0, Height = 30 };
        // ToEto converts the System.Drawing color to an Eto color for the swatch background.
        panel.BackgroundColor = color.Color.ToEto();
        panel.MouseDoubleClick += (s, e) =>
        {
          Clipboard.Instance.Text = ColorToString(color.Color);
        };
        return panel;
      }
    }

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // Called first, ahead of the named callback that supplies the color data.
      UnsafeNativeMethods.RHC_RegisterTestCommandHooks();
      using (var e = new NamedParametersEventArgs())
      {
        HostUtils.ExecuteNamedCallback("CRhDefaultColors::GetSystemColorsHook", e);
        // Fails when the callback returns no "colors" string array or returns an empty one.
        if (!e.TryGetStrings("colors", out string[] colorNames) || (colorNames == null) || (colorNames.Length < 1))
          return Result.Failure;

        var colors = new List<NamedColor>();
        foreach (var colorName in colorNames)
        {
          // A name with no matching color entry is skipped without error.
          if (e.TryGetColor(colorName, out Color color))
            colors.Add(new NamedColor(colorName, color));
        }

        // Fails if none of the names resolved to a color.
        if (colors.Count < 1)
          return Result.Failure;

        var dialog = new CommandDialog
        {
          Title = EnglishName,
          Content = new DlgPanel(colors),
          Resizable = true,
          Size = new Eto.Drawing.Size(500, 600)
        };
        // The dialog's result becomes the command's result.
        var rc = dialog.ShowModal(RhinoEtoApp.MainWindow);
        return rc;
      } // dispose eventArgs
    }
  }
}

/*
 * Builds the annotation style sub-panels. AnnotationPanel supplies helpers that each create one
 * edit control bound through the data context to a StyleViewModel property, and SetRows places
 * those controls beside their labels. Each concrete panel only lists its rows in its constructor.
 * The controls stay inert until a StyleViewModel becomes the data context; after that, edits go
 * straight into its setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Font = Rhino.DocObjects.Font;
using Rhino.UI;
using Rhino.UI.Controls;

namespace Commands.UI.AnnotationStyles
{
  /// <summary>
  /// Names the three font style toggles and keys the shared image cache.
  /// </summary>
  enum ToggleButtonType { Bold, Italic, Underline }

  /// <summary>
  /// Base of the style sub-panels (font, text, arrows, ...): a two-column table of labels and
  /// edit controls bound to the StyleViewModel in the data context.
  /// </summary>
  abstract class AnnotationPanel : StyleBasePanel
  {
    /// <summary>
    /// Filled lazily by GetImage, one image per toggle type, and shared by every panel instance.
    /// </summary>
    static readonly Dictionary<ToggleButtonType, Image> g_images = new Dictionary<ToggleButtonType, Image>();

    /// <summary>The toggle button's image; the host's icons are not shipped, so a blank one.</summary>
    public static Image GetImage(ToggleButtonType type)
    {
      if (!g_images.TryGetValue(type, out var image))
        g_images[type] = image = new Bitmap(16, 16, PixelFormat.Format32bppRgba);
      return image;
    }

    protected AnnotationPanel() : base(true) { }

    protected readonly List<Label> Labels = new List<Label>();

    /// <summary>Lays out one labelled row per pair of label text and control.</summary>
    protected void SetRows(params (string label, Control control)[] rows)
    {
      // Each row has a label, the control and an empty third cell that takes spare width; the
      // final null row takes spare height so the rows stay at the top.
      var layout = new TableLayout { Padding = 0, Spacing = StandardLayout.Spacing };
      foreach (var row in rows)
      {
        var label = NewEditControlLabel(row.label);
        // Kept so ResizeArrowLabels can line the labels up later.
        Labels.Add(label);
        layout.Rows.Add(new TableRow(label, row.control, null));
      }
      layout.Rows.Add(null);
      Content = layout;
    }

    protected NumericUpDownWithUnitParsing Stepper(System.Linq.Expressions.Expression<Func<StyleViewModel, double>> property, int decimals = 3, double min = 0)
    {
      // Steps by 0.1 and shows three decimals unless told otherwise; by default the lowest value
      // is zero.
      var stepper = NewNumericStepper(decimals, 0.1, min);
      stepper.BindDataContext(c => c.Value, Binding.Property(property));
      return stepper;
    }

    protected NumericStepper IntStepper(System.Linq.Expressions.Expression<Func<StyleViewModel, int>> property)
    {
      // The 0 to 8 range matches the clamp the view model applies to resolutions, so the stepper
      // never offers a value the setter would change.
      var stepper = new NumericStepper { MinValue = 0, MaxValue = 8, Width = StylePanel.EditWidth };
      // The stepper works in double, and the cast back to int truncates, so 2.0 becomes 2.
      stepper.BindDataContext(c => c.Value, Binding.Property(property).Convert(v => (double)v, v => (int)v));
      return stepper;
    }

    protected EnumDropDown<T> EnumPicker<T>(System.Linq.Expressions.Expression<Func<StyleViewModel, T>> property)
    {
      var drop_down = new EnumDropDown<T> { Width = StylePanel.EditWidth };
      drop_down.SelectedValueBinding.BindDataContext(Binding.Property(property));
      return drop_down;
    }

    protected TextBox Text(System.Linq.Expressions.Expression<Func<StyleViewModel, string>> property)
    {
      var text_box = new TextBox { Width = StylePanel.EditWidth };
      text_box.TextBinding.BindDataContext(Binding.Property(property));
      return text_box;
    }
  }

  class FontPanel : AnnotationPanel
  {
    public FontPanel()
    {
      // The list holds the font face names the host reports, and the selection is bound by key to
      // FontName.
      var font = new DropDown { DataStore = Font.AvailableFontFaceNames(), Width = StylePanel.EditWidth };
      font.SelectedKeyBinding.BindDataContext((StyleViewModel m) => m.FontName);
      var bold = CreateButtonSegmentedItem(ToggleButtonType.Bold);
      bold.BindDataContext(c => c.Selected, (StyleViewModel m) => m.Bold);
      var italic = CreateButtonSegmentedItem(ToggleButtonType.Italic);
      italic.BindDataContext(c => c.Selected, (StyleViewModel m) => m.Italic);
      var underline = CreateButtonSegmentedItem(ToggleButtonType.Underline);
      underline.BindDataContext(c => c.Selected, (StyleViewModel m) => m.Underlined);
      // Multiple selection lets bold, italic and underline be on together, each bound to its own
      // property.
      var styles = new SegmentedButton { SelectionMode = SegmentedSelectionMode.Multiple, Items = { bold, italic, underline } };
      SetRows((Localization.LocalizeString("Font:", 1125), font), (Localization.LocalizeString("Style:", 1126), styles));
    }
  }

  class TextPanel : AnnotationPanel
  {
    public TextPanel()
    {
      SetRows(
        (Localization.LocalizeString("Text height:", 1127), Stepper(m => m.TextHeight, 3, 0.0001)),
        (Localization.LocalizeString("Text gap:", 1128), Stepper(m => m.TextGap)));
    }
  }

  class LinePanel : AnnotationPanel
  {
    public LinePanel()
    {
      SetRows(
        (Localization.LocalizeString("Extension line extension:", 1129), Stepper(m => m.ExtensionLineExtension)),
        (Localization.LocalizeString("Extension line offset:", 1130), Stepper(m => m.ExtensionLineOffset)),
        (Localization.LocalizeString("Dimension line extension:", 1131), Stepper(m => m.DimensionLineExtension)));
    }
  }

  class ArrowPanel : AnnotationPanel
  {
    public ArrowPanel()
    {
      SetRows(
        (Localization.LocalizeString("Arrowhead 1:", 1132), EnumPicker(m => m.ArrowType1)),
        (Localization.LocalizeString("Arrowhead 2:", 1133), EnumPicker(m => m.ArrowType2)),
        (Localization.LocalizeString("Arrow length:", 1134), Stepper(m => m.ArrowLength)));
    }

    /// <summary>Gives the labels one width, the widest one's, so the edit controls line up.</summary>
    public void ResizeArrowLabels()
    {
      // For example, label widths of 80, 95 and 70 all become 95; nothing changes unless the
      // widest width is positive.
      var width = Labels.Max(l => l.Width);
      if (width > 0)
        foreach (var label in Labels)
          label.Width = width;
    }
  }

  class LengthUnitsPanel : AnnotationPanel
  {
    public LengthUnitsPanel(RhinoDoc doc)
    {
      // Read once from the document and not bound, so it does not follow later changes; it shows
      // nothing when there is no document.
      var model_units = new Label { Text = doc?.ModelUnitSystem.ToString() ?? "" };
      SetRows(
        (Localization.LocalizeString("Model units:", 1135), model_units),
        (Localization.LocalizeString("Dimension length display:", 1136), EnumPicker(m => m.LengthDisplay)),
        (Localization.LocalizeString("Length resolution:", 1137), IntStepper(m => m.LengthResolution)),
        (Localization.LocalizeString("Length factor:", 1138), Stepper(m => m.LengthFactor, 4, 0.0001)),
        (Localization.LocalizeString("Prefix:", 1139), Text(m => m.Prefix)),
        (Localization.LocalizeString("Suffix:", 1140), Text(m => m.Suffix)));
    }
  }

  class AngularUnitsPanel : AnnotationPanel
  {
    public AngularUnitsPanel()
    {
      SetRows(
        (Localization.LocalizeString("Angle format:", 1141), EnumPicker(m => m.AngleFormat)),
        (Localization.LocalizeString("Angle resolution:", 1142), IntStepper(m => m.AngleResolution)));
    }
  }

  class LeaderPanel : AnnotationPanel
  {
    public LeaderPanel()
    {
      SetRows(
        (Localization.LocalizeString("Leader arrowhead:", 1143), EnumPicker(m => m.LeaderArrowType)),
        (Localization.LocalizeString("Leader arrow length:", 1144), Stepper(m => m.LeaderArrowLength)));
    }
  }

  class TolerancePanel : AnnotationPanel
  {
    public TolerancePanel()
    {
      SetRows(
        (Localization.LocalizeString("Tolerance format:", 1145), EnumPicker(m => m.ToleranceFormat)),
        (Localization.LocalizeString("Upper value:", 1146), Stepper(m => m.ToleranceUpperValue, 3, double.MinValue)),
        (Localization.LocalizeString("Lower value:", 1147), Stepper(m => m.ToleranceLowerValue, 3, double.MinValue)));
    }
  }
}

/*
 * Abstract base for the annotation-style editing panels. It supplies shared factories for labels,
 * numeric steppers, check boxes, themed segmented buttons and single-row layouts, so derived
 * panels look alike. When built with disableIfNotSafeToModify, it enables or disables itself on
 * every DataContext change, following the bound StyleViewModel's AllowPanelEdit.
 */
using Eto.Forms;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;

namespace Commands.UI.AnnotationStyles
{
  abstract class StyleBasePanel : Panel
  {
    protected StyleBasePanel(bool disableIfNotSafeToModify)
    {
      if (disableIfNotSafeToModify)
        DataContextChanged += (sender, args) =>
        {
          // A DataContext that is not a StyleViewModel, null included, leaves the panel enabled.
          if (DataContext is StyleViewModel viewModel && !viewModel.AllowPanelEdit)
            Enabled = false;
          else
            Enabled = true;
        };
    }

    protected ButtonSegmentedItem CreateButtonSegmentedItem(ToggleButtonType type)
    {
      // The image is chosen by ToggleButtonType through AnnotationPanel.GetImage.
      return this.CreateThemedControl<ButtonSegmentedItem>(c => c.Image = AnnotationPanel.GetImage(type));
    }

    public StyleViewModel StyleViewModel => DataContext as StyleViewModel;

    /// <summary>
    /// Centered vertically. Text is right-aligned on macOS and left-aligned elsewhere.
    /// </summary>
    protected Label NewEditControlLabel(string text) => new Label
    {
      Text = text,
      VerticalAlignment = VerticalAlignment.Center,
      TextAlignment = HostUtils.RunningOnOSX ? TextAlignment.Right : TextAlignment.Left
    };
    /// <summary>
    /// Zero padding lets the row nest inside another layout without an extra inset. Only the
    /// standard spacing separates the cells.
    /// </summary>
    protected TableLayout WrapControlsInTableLayout(params TableCell[] cells) => new TableLayout
    {
      Padding = 0,
      Spacing = StandardLayout.Spacing,
      Rows = { new TableRow(cells) }
    };

    /// <summary>
    /// Every stepper shares the standard edit width and is capped at 12 decimal places.
    /// </summary>
    protected NumericUpDownWithUnitParsing NewNumericStepper(int decimalPlaces, double increment) => new NumericUpDownWithUnitParsing(true)
    {
      DecimalPlaces = decimalPlaces,
      Increment = increment,
      Width = StylePanel.EditWidth,
      MaximumDecimalPlaces = 12
    };

    /// <summary>
    /// Builds the basic stepper first, then applies the lower bound.
    /// </summary>
    protected NumericUpDownWithUnitParsing NewNumericStepper(int decimalPlaces, double increment, double minMalue)
    {
      var stepper = NewNumericStepper(decimalPlaces, increment);
      stepper.MinValue = minMalue;
      return stepper;
    }
    /// <summary>
    /// Same as the overload above, with an upper bound added.
    /// </summary>
    protected NumericUpDownWithUnitParsing NewNumericStepper(int decimalPlaces, double increment, double minMalue, double maxValue)
    {
      var stepper = NewNumericStepper(decimalPlaces, increment);
      stepper.MinValue = minMalue;
      stepper.MaxValue = maxValue;
      return stepper;
    }

    /// <summary>
    /// Setting threeState lets the box show a third, indeterminate state in addition to checked and
    /// unchecked.
    /// </summary>
    protected CheckBox NewCheckBox(string text, bool threeState = false) => new CheckBox
    {
      Text = text,
      ThreeState = threeState
    };
  }
}

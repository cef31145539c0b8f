/*
 * Asks one yes/no question in a modal dialog; each button closes it with its own YesNoResult. The
 * constructor picks which buttons exist from its flags, and Result starts as the answer given when
 * the window is closed without a button.
 */
using System;
using Eto.Forms;
using Rhino.UI;

namespace Commands.UI.AnnotationStyles
{
  enum YesNoResult { No, Yes, YesToAll, NoToAll, Cancel }

  /// <summary>
  /// A question with Yes and No buttons, and, when more questions follow, "to all" buttons.
  /// Closing the dialog answers No (or Cancel when the dialog has a Cancel button).
  /// </summary>
  class YesNoDialog : Dialog<YesNoResult>
  {
    public YesNoDialog(string message, string title, bool multiple, bool showCancel, bool apply2ndButtonToAll)
    {
      Title = title;
      // When a Cancel button exists, closing the window counts as Cancel; otherwise it counts as
      // No.
      Result = showCancel ? YesNoResult.Cancel : YesNoResult.No;
      var buttons = new StackLayout { Orientation = Orientation.Horizontal, Spacing = StandardLayout.Spacing.Width };
      DefaultButton = NewButton(Localization.LocalizeString("Yes", 1154), YesNoResult.Yes);
      buttons.Items.Add(DefaultButton);
      // Yes to All appears only when both multiple and apply2ndButtonToAll are set; No to All
      // needs only multiple.
      if (multiple && apply2ndButtonToAll)
        buttons.Items.Add(NewButton(Localization.LocalizeString("Yes to All", 1155), YesNoResult.YesToAll));
      // No is the abort button, so Escape answers No even when a Cancel button is shown.
      AbortButton = NewButton(Localization.LocalizeString("No", 1156), YesNoResult.No);
      buttons.Items.Add(AbortButton);
      if (multiple)
        buttons.Items.Add(NewButton(Localization.LocalizeString("No to All", 1157), YesNoResult.NoToAll));
      if (showCancel)
        buttons.Items.Add(NewButton(Localization.LocalizeString("Cancel", 1158), YesNoResult.Cancel));
      Content = new TableLayout
      {
        Padding = StandardLayout.Padding,
        Spacing = StandardLayout.Spacing,
        Rows = { new Label { Text = message }, null, new TableRow(buttons) }
      };
    }

    Button NewButton(string text, YesNoResult result)
    {
      var button = new Button { Text = text };
      // Close(result) sets the dialog's Result and ends ShowModal with that value.
      button.Click += (sender, args) => Close(result);
      return button;
    }
  }
}

/*
 * Shows one editor for a setting, chosen by checking in order: string dictionary, string list,
 * colour, and otherwise a plain text box. The grid edits model.StringDictionary directly as its
 * DataStore. The other editors bind through the DataContext set to the model. The key and default
 * value labels are filled once, when the panel is built.
 */
using Commands.ViewModels;
using Eto.Forms;
using Rhino.UI;

namespace Commands.UI
{
  /// <summary>
  /// Edits one setting: a key/value grid for dictionaries, one line per item for string lists, a
  /// colour picker for colours, otherwise a text box; with the default value and a button that
  /// restores it.
  /// </summary>
  class EditSettingValuePanel : Panel
  {
    public EditSettingValuePanel(SettingValueViewModel model)
    {
      DataContext = model;
      Control editor;
      // The first matching case wins, so a setting that is both a dictionary and a list gets the
      // grid.
      if (model.IsStringDictionary)
      {
        var grid = new GridView { DataStore = model.StringDictionary };
        grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Key", 71), Editable = true, DataCell = new TextBoxCell(nameof(KeyValuePairSetting.Key)) });
        grid.Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Value", 72), Editable = true, DataCell = new TextBoxCell(nameof(KeyValuePairSetting.Value)) });
        editor = grid;
      }
      else if (model.IsStringList)
      {
        var text = new TextArea();
        text.TextBinding.BindDataContext((SettingValueViewModel m) => m.StringList);
        editor = text;
      }
      else if (model.Setting?.IsColorType == true)
      {
        var picker = new ColorPicker { AllowAlpha = true };
        // The picker works with a nullable colour. A null choice reaches ColorValue as
        // Transparent.
        picker.ValueBinding.Convert(c => (Eto.Drawing.Color?)c, c => c ?? Eto.Drawing.Colors.Transparent).BindDataContext((SettingValueViewModel m) => m.ColorValue);
        editor = picker;
      }
      else
      {
        var text = new TextBox();
        text.TextBinding.BindDataContext((SettingValueViewModel m) => m.Value);
        editor = text;
      }

      var restore = new Button { Text = Localization.LocalizeString("Restore Default", 73) };
      restore.Click += (s, e) => model.OnDefaultButtonClicked();

      // The default value text is joined once here and does not follow later changes to the model.
      Content = new TableLayout
      {
        Spacing = new Eto.Drawing.Size(4, 4),
        Rows =
        {
          new Label { Text = model.Key },
          new TableRow(editor) { ScaleHeight = true },
          new TableLayout(new TableRow(new Label { Text = Localization.LocalizeString("Default:", 74) + " " + model.DefaultValue }, null, restore))
        }
      };
    }
  }
}

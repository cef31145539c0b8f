/*
 * Collects text values for a block definition's attribute fields, either through command-line
 * prompts or through a modal dialog built from this Scrollable panel. GetAttributeValues picks the
 * path, and both paths give one string per field in field order. Fields that share a key get the
 * same value. In the dialog path, FromField records every field in Values and Keys but builds a
 * row only for the first field with each key. After the dialog closes, ShowCommandDialog points
 * the repeated slots at that first view model.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Resources;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;
using Rhino.UI.ViewModels;
using System.Collections.Generic;
using System.Linq;
using static Rhino.Runtime.TextFields;

namespace Commands.Commands.Insert
{
  internal class BlockAttributesPanel : Scrollable
  {
    //topic:commands.insert -block note="None - do not remove"
    static CommandDialog g_dialog = new CommandDialog();

    /// <summary>
    /// One view model per field, in field order, including fields whose key repeats; Keys stores
    /// indexes into this list.
    /// </summary>
    public List<ValueViewModel> Values { get; } = new List<ValueViewModel>();

    /// <summary>
    /// Maps each field key to the Values indexes that use it; the first index is the one that has a
    /// visible row.
    /// </summary>
    public Dictionary<string, List<int>> Keys { get; } = new Dictionary<string, List<int>>();

    public class ValueViewModel : ViewModel
    {
      string _value;
      public ValueViewModel(InstanceAttributeField field)
      {
        _value = field.DefaultValue;
      }

      public string Value
      {
        get => _value;
        set => SetProperty(value, ref _value);
      }
    }

    public static Result GetAttributeValues(bool useDialog, InstanceDefinition instanceDefinition, out List<string> values)
    {
      if (!useDialog)
      {
        return ScrtipGetAttributeValues(instanceDefinition, out values);
      }
      return ShowCommandDialog(instanceDefinition, out values);
    }

    public static Result ScrtipGetAttributeValues(InstanceDefinition instanceDefinition, out List<string> values)
    {
      values = new List<string>();
      var fields = TextFields.GetInstanceAttributeFields(instanceDefinition);
      Dictionary<string, string> dict = new Dictionary<string, string>();
      foreach (InstanceAttributeField field in fields)
      {
        // A repeated key is not prompted again and reuses the answer stored for its first field.
        if (dict.TryGetValue(field.Key, out var value))
        {
          values.Add(value ?? string.Empty);
          continue;
        }

        var val = field.DefaultValue;
        var getRc = RhinoGet.GetString(FieldPrompt(field), true, ref val);
        // Nothing is accepted along with Success and keeps the default; any other result, such as
        // a cancel, stops prompting and is returned with the values gathered so far.
        if (getRc == Result.Success || getRc == Result.Nothing)
        {
          values.Add(val ?? string.Empty);
          dict[field.Key] = val;
        }
        else
        {
          return getRc;
        }
      }

      return Result.Success;
    }

    public static Result ShowCommandDialog(InstanceDefinition instanceDefinition, out List<string> values)
    {
      values = new List<string>();
      var fields = TextFields.GetInstanceAttributeFields(instanceDefinition);
      // A null or empty field list returns Nothing without showing the dialog, and values stays
      // empty.
      if ((fields?.Length ?? 0) < 1)
      {
        return Result.Nothing;
      }

      var panel = new BlockAttributesPanel(fields);

      // If I do not use a command dialog here, the dialog won't be centered to the host window
      g_dialog = new CommandDialog
      {
        Resizable = true,
        Title = Localization.LocalizeString("Block Attributes", 1552),
        Content = panel
      };
      Result rc = g_dialog.ShowModal(RhinoEtoApp.MainWindow);
      if (rc != Result.Success) { return rc; }

      // Applying same value accross equal keys
      foreach (var pair in panel.Keys)
      {
        if (pair.Value.Count <= 1)
          continue;
        // Example: keys A, B, A give Values indexes 0, 1, 2 and A maps to [0, 2]; only index 0 had
        // a text box, so slot 2 takes that view model and the output reads a, b, a.
        foreach (var pi in pair.Value)
          panel.Values[pi] = panel.Values[pair.Value[0]];
      }

      foreach (var value in panel.Values)
      {
        values.Add(value.Value);
      }

      return Result.Success;
    }

    public BlockAttributesPanel(IEnumerable<InstanceAttributeField> fields)
    {
      Border = BorderType.None;
      var layout = new RhinoDialogTableLayout(false);

      foreach (var field in fields)
      {
        var control = FromField(field);
        if (control != null) layout.Rows.Add(control);
      }
      // A trailing empty row takes up extra height, so the field rows stay at the top.
      layout.Rows.Add(null);
      Content = layout;
    }

    void FieldButtonClick(int index)
    {
      if (index < 0 || index >= Values.Count)
        return;
      var vm = new TextFieldViewModel(RhinoDoc.ActiveDoc);
      var panel = TextFieldPanel.CreateDialog(vm);
      var rc = panel.ShowModal(RhinoEtoApp.MainWindow);
      if (rc != Result.Success)
        return;
      // Setting Value raises a change that the two-way binding pushes into the row's text box.
      var val = vm.CalculateFinalFormatString();
      Values[index].Value = val;
    }

    TableRow FromField(InstanceAttributeField field)
    {
      var text = new TextBox();
      text.TextBinding.BindDataContext((ValueViewModel m) => m.Value, DualBindingMode.TwoWay);

      var value = new ValueViewModel(field);
      Values.Add(value);
      int index = Values.Count - 1;
      // Every field is registered before the duplicate check, so Values indexes match the field
      // order that callers read back.
      bool exists = Keys.TryGetValue(field.Key, out var keyInstances);
      if (!exists)
        Keys[field.Key] = keyInstances = new List<int>();
      keyInstances.Add(index);
      // A repeated key returns no row, which the constructor skips; its view model never gets a
      // text box and takes its value from the copy in ShowCommandDialog.
      if (exists)
        return null;
      text.DataContext = value;


      var button = new ImageButton
      {
        ToolTip = Localization.LocalizeString("Text fields", this, 1385),
        Image = Rhino.Resources.Assets.Rhino.Eto.Bitmaps.TryGet(ResourceIds.Svg_textFunctionSvg, new Size(16, 16))
      };
      button.Width = button.Height;
      button.Click += (sender, e) =>
        {
          this.PushPickButton((s, e2) =>
          {
            FieldButtonClick(index);
          });
        };

      return new TableRow(
        new TableCell(new Label
        {
          Text = FieldPrompt(field),
          VerticalAlignment = VerticalAlignment.Center
        }),
        new TableCell(text, true) { ScaleWidth = true },
        button
        );
    }

    static string FieldPrompt(InstanceAttributeField field)
    {
      // Falls back to the key when the prompt is null, empty or whitespace.
      if (!string.IsNullOrWhiteSpace(field.Prompt))
        return field.Prompt;
      return field.Key;
    }
  }
}

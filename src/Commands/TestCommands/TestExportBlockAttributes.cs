/*
 * Exports user-string attributes of selected block instances to a CSV file. The selection accepts
 * only instances that carry user strings. The command first gathers the union of all their keys.
 * In interactive mode, the user ticks which keys to keep and picks a file through a dialog. A
 * scripted run exports every key and reads the file name from the command line. Each block then
 * becomes one row with its definition name followed by one quoted value per kept key.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Commands.Commands.TestCommands
{
  [CommandStyle(Style.Hidden)]
  public class TestExportBlockAttributes : Command
  {
    public override string EnglishName => "TestExportBlockAttributes";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      const string prompt = "Select blocks with attributes to export";
      GetBlockWithAttribute go = new GetBlockWithAttribute();
      go.SetCommandPrompt(prompt);
      // GetBlockWithAttribute filters the selection, so every picked object is an instance with at
      // least one user string.
      go.GetMultiple(1, 0);
      if (go.CommandResult() != Result.Success)
        return go.CommandResult();

      // The keys are sorted, so the columns come out in alphabetical order. Each key starts marked
      // for export.
      var attributes = new SortedDictionary<string, bool>();
      foreach (var obj_ref in go.Objects())
      {
        var instance_object = obj_ref.Object() as InstanceObject;
        if (null == instance_object)
          continue;
        var strings = instance_object.Attributes.GetUserStrings();
        if (strings == null || strings.Count < 1)
          continue;
        foreach (var key in strings.AllKeys)
          attributes[key] = true;
      }

      if (mode == RunMode.Interactive)
      {
        const string title = "Export Block Attributes";
        const string caption = "Check the blocks attributes to export.";
        var result = Dialogs.ShowCheckListBox(
          title, caption, attributes.Keys.ToList(), attributes.Values.ToList()
          );

        // The dialog returns one flag per key, in the same sorted order. A null result or a length
        // mismatch is treated as a cancel.
        if (result == null || result.Length != attributes.Count)
          return Result.Cancel;

        int counter = 0;
        // The keys are copied to a list first, because assigning through the indexer while
        // enumerating the dictionary's own Keys would invalidate the enumeration.
        foreach (var key in attributes.Keys.ToList())
          attributes[key] = result[counter++];
      }


      string filename = null;
      if (mode == RunMode.Interactive)
      {
        var dialog = new SaveFileDialog
        {
          Title = EnglishName,
          Filter = "Comma-Separated Value (*.csv)|*.csv||",
          DefaultExt = "csv"
        };
        if (!dialog.ShowSaveDialog())
          return Result.Cancel;
        filename = dialog.FileName;
      }
      else
      {
        var rc = RhinoGet.GetString("Save file name", false, ref filename);
        if (rc != Result.Success)
          return rc;
      }
      // Surrounding whitespace is stripped, so a name made only of spaces ends the command with
      // Nothing.
      filename = filename.Trim();

      if (string.IsNullOrEmpty(filename))
        return Result.Nothing;
      // Only a name with no extension gets one. For example, "parts" becomes "parts.csv", while
      // "parts.txt" is kept as given.
      if (!Path.HasExtension(filename))
        filename = Path.ChangeExtension(filename, ".csv");

      // Only the ticked keys remain. They stay in sorted order, and this order is shared by the
      // header and every row.
      var output_attributes = attributes.
        Where(x => x.Value == true)
        .ToSortedDictionary();
      var attribute_keys = output_attributes.Keys.ToList();

      var delimiter = ",";
      var sb = new StringBuilder();
      var headers = new List<string> { "BlockName" };
      headers.AddRange(attribute_keys);
      // For kept keys Color and Size, the header line is "BlockName","Color","Size".
      sb.AppendLine(string.Join(delimiter, headers.Select(f => "\"" + f + "\"")));
      foreach (var obj_ref in go.Objects())
      {
        var line = new List<string>();
        var rhino_object = obj_ref.Object();
        if (rhino_object == null)
          continue;
        var inst = obj_ref.Object() as InstanceObject;
        if (inst == null)
          continue;

        line.Add(inst.InstanceDefinition.Name);
        foreach (var key in attribute_keys)
        {
          // The value is trimmed. A missing or blank value becomes an empty cell, so every row
          // keeps the same column count.
          var attr_val = inst.Attributes.GetUserString(key);
          if (!string.IsNullOrEmpty(attr_val))
            attr_val = attr_val.Trim();
          if (string.IsNullOrEmpty(attr_val))
          {
            line.Add(string.Empty);
            continue;
          }
          //properties contain things like %<block>% and %<object index>%
          if (attr_val.Contains("%<") && attr_val.Contains(">%"))
          {
            //evaluate the property so we can get the actual value
            string new_value = RhinoApp.ParseTextField(attr_val, rhino_object, null);
            line.Add(string.IsNullOrEmpty(new_value) ? string.Empty : new_value);
            continue;
          }

          line.Add(attr_val);
        }

        sb.AppendLine(string.Join(delimiter, line.Select(f => "\"" + f + "\"")));
      }
      // The whole CSV is built in memory and then written in one call, which replaces any existing
      // file.
      File.WriteAllText(filename, sb.ToString());

      return Result.Success;
    }
  }

  /// <summary>
  /// Selection filter that accepts only block instances whose attributes carry one or more user
  /// strings.
  /// </summary>
  class GetBlockWithAttribute : GetObject
  {
    public override bool CustomGeometryFilter(RhinoObject obj, GeometryBase geom, ComponentIndex ci)
    {
      bool rc = false;
      var inst = obj as InstanceObject;
      if (null != inst)
      {
        var strings = inst.Attributes.GetUserStrings();
        if (strings != null && strings.Count > 0)
          rc = true;
      }
      return rc;
    }
  }

  static class KeyValuePairEnumerableExtensions
  {
    /// <summary>
    /// Copies the pairs into a new sorted dictionary. If a key appears more than once, the last
    /// value wins.
    /// </summary>
    public static SortedDictionary<TKey, TValue> ToSortedDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> l)
    {
      var d = new SortedDictionary<TKey, TValue>();
      foreach (var kv in l)
        d[kv.Key] = kv.Value;
      return d;
    }
  }
}

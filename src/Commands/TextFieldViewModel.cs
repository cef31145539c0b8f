using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Rhino;
using Rhino.UI;

namespace Commands.Commands
{
  /// <summary>
  /// Builds a text field formula, %&lt;Function("argument", ...)&gt;%, from the chosen function and
  /// the values typed for its arguments.
  /// </summary>
  class TextFieldViewModel : ViewModel
  {
    class FieldFunction
    {
      public FieldFunction(string name, params string[] arguments)
      {
        Name = name;
        Arguments = arguments;
      }
      public string Name { get; }
      public string[] Arguments { get; }
    }

    public class Argument : ViewModel
    {
      string m_value;
      public Argument(string name, string value)
      {
        Name = name;
        m_value = value;
      }
      public string Name { get; }
      public string Value
      {
        get => m_value;
        set => SetProperty(value, ref m_value);
      }
    }

    static readonly FieldFunction[] g_functions =
    {
      new FieldFunction("Date", "Format"),
      new FieldFunction("DateModified", "Format"),
      new FieldFunction("FileName"),
      new FieldFunction("ModelUnits"),
      new FieldFunction("Notes"),
      new FieldFunction("NumPages"),
      new FieldFunction("PageName"),
      new FieldFunction("PageNumber"),
      new FieldFunction("DocumentText", "Key"),
      new FieldFunction("ObjectName", "Object id"),
      new FieldFunction("LayerName", "Object id"),
      new FieldFunction("UserText", "Object id", "Key"),
      new FieldFunction("BlockAttributeText", "Key", "Prompt", "Default")
    };

    // The last chosen function is offered first the next time the dialog opens.
    static string g_last_function = "Date";

    readonly FieldFunction[] m_functions;
    int m_selected_index = -1;

    /// <summary>
    /// The block attribute field is offered only for text that can be part of a block definition,
    /// not for the value of a block attribute itself.
    /// </summary>
    public TextFieldViewModel(RhinoDoc doc, bool includeBlockAttributeField = false)
    {
      Document = doc;
      m_functions = g_functions.Where(f => includeBlockAttributeField || f.Name != "BlockAttributeText").ToArray();
      SelectedIndex = Math.Max(0, Array.FindIndex(m_functions, f => f.Name == g_last_function));
    }

    public RhinoDoc Document { get; }
    public List<string> FunctionNames => m_functions.Select(f => f.Name).ToList();
    public ObservableCollection<Argument> Arguments { get; } = new ObservableCollection<Argument>();

    public int SelectedIndex
    {
      get => m_selected_index;
      set
      {
        if (value < 0 || value >= m_functions.Length || !SetProperty(value, ref m_selected_index))
          return;
        g_last_function = m_functions[value].Name;
        Arguments.Clear();
        foreach (var name in m_functions[value].Arguments)
        {
          var argument = new Argument(name, DefaultValue(m_functions[value].Name, name));
          argument.PropertyChanged += (s, e) => RaisePropertyChanged(nameof(FormatString));
          Arguments.Add(argument);
        }
        RaisePropertyChanged(nameof(FormatString));
      }
    }

    string DefaultValue(string function, string argument)
    {
      if (argument == "Format")
        return "yyyy-MM-dd";
      if (argument == "Object id")
        return Document?.Objects.GetSelectedObjects(false, false).FirstOrDefault()?.Id.ToString() ?? string.Empty;
      return string.Empty;
    }

    public string FormatString => CalculateFinalFormatString();

    /// <summary>
    /// Trailing empty arguments are left out, so optional ones keep the function's own default.
    /// </summary>
    public string CalculateFinalFormatString()
    {
      if (m_selected_index < 0)
        return string.Empty;
      var values = Arguments.Select(a => a.Value ?? string.Empty).ToList();
      while (values.Count > 0 && values[values.Count - 1].Length == 0)
        values.RemoveAt(values.Count - 1);
      var args = string.Join(",", values.Select(v => "\"" + v.Replace("\"", "\\\"") + "\""));
      return $"%<{m_functions[m_selected_index].Name}({args})>%";
    }
  }
}

namespace Commands.Internal
{
  using Rhino.Runtime.InteropWrappers;
  using System.Collections.Generic;
  using System.Security.Policy;
  using System;
  using Rhino.UI;

  /// <summary>
  /// Represents the width of a pen when plotted on paper. This pen width is used
  /// when printing and with pen width display mode.
  /// </summary>
  internal class PlotWidth
  {
    private static string g_by_layer_string;
    private static string g_by_parent_string;
    private static string g_varies_string;
    private static string g_default_string;
    private static string g_no_print_string;
    private static string g_hairline_string;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlotWidth"/> class.
    /// </summary>
    public PlotWidth()
    {
      // Every constructor lets the native side fill type, width and text, so Text always matches
      // the native description.
      Construct(UnsafeNativeMethods.PlotWidtConstruction.Empty);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlotWidth"/> class.
    /// </summary>
    /// <param name="width">Width in millimeters.</param>
    public PlotWidth(double width)
    {
      Construct(UnsafeNativeMethods.PlotWidtConstruction.Width, width);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlotWidth"/> class.
    /// </summary>
    /// <param name="width">Width in millimeters.</param>
    /// <param name="type">Set value.</param>
    public PlotWidth(double width, RhinoPlotWidthType type)
    {
      Construct(UnsafeNativeMethods.PlotWidtConstruction.WidthAndType, width, type);
    }

    private void Construct(UnsafeNativeMethods.PlotWidtConstruction arg, double width = 0, RhinoPlotWidthType type = RhinoPlotWidthType.ByLayer)
    {
      using (var stringHolder = new StringHolder())
      {
        var ptrString = stringHolder.NonConstPointer();
        // Type and width are passed by reference; the native call may change both, and the
        // returned values replace the arguments.
        UnsafeNativeMethods.CRhinoPlotWidth_Construct(arg, ref type, ref width, ptrString);
        Type = type;
        Width = width;
        Text = stringHolder.ToString();
      }
    }

    /// <summary>
    /// An human-language description of the object.
    /// </summary>
    public string Text { get; private set; }

    /// <summary>
    /// The width in millimeters.
    /// </summary>
    public double Width { get; private set; }

    /// <summary>
    /// The type of the plot width.
    /// </summary>
    public RhinoPlotWidthType Type { get; private set; }

    /// <summary>
    /// Sets the plot width to another value.
    /// </summary>
    /// <param name="source">Another instance of the <see cref="PlotWidth"/> class.</param>
    public void From(PlotWidth source)
    {
      Text = source.Text;
      Type = source.Type;
      Width = source.Width;
    }

    /// <summary>
    /// Sets the value of the <see cref="PlotWidth"/> using a valid string.
    /// </summary>
    /// <param name="valueString">Valid value human-language string.</param>
    /// <returns>True on success, false on failure.</returns>
    public bool FromString(string valueString)
    {
      // Working copies of the current values: on failure nothing on this instance changes.
      RhinoPlotWidthType type = this.Type;
      double width = this.Width;
      using (StringHolder holder = new StringHolder())
      {
        IntPtr textPointer = holder.NonConstPointer();
        if (!UnsafeNativeMethods.CRhinoPlotWidth_FromString(valueString, ref type, ref width, textPointer))
        {
          return false;
        }


        this.Type = type;
        this.Width = width;
        this.Text = holder.ToString();
      }
      return true;
    }

    /// <summary>
    /// Identifies the type of a value.
    /// </summary>
    /// <param name="width">Width in millimeters.</param>
    /// <returns>Returns a plot width type.</returns>
    public static RhinoPlotWidthType TypeFromWidth(double width)
    {
      return UnsafeNativeMethods.CRhinoPlotWidth_TypeFromWidth(width);
    }

    /// <summary>
    /// Returns the options for the get function in the plotwidth command.
    /// </summary>
    /// <returns>Returns an instance of the <see cref="RhinoGetPlotWidthArgs"/> class.</returns>
    public static RhinoGetPlotWidthArgs AllButBy
    {
      get { return UnsafeNativeMethods.CRhinoPlotWidth_AllButBy(); }
    }

    /// <summary>
    /// Returns the "by layer" string.
    /// </summary>
    public static string ByLayerString
    {
      get
      {
        return GetStaticString(RhinoPlotWidthType.ByLayer, ref g_by_layer_string);
      }
    }

    /// <summary>
    /// Returns the "by parent layer" string.
    /// </summary>
    public static string ByParentString
    {
      get
      {
        return GetStaticString(RhinoPlotWidthType.ByParent, ref g_by_parent_string);
      }
    }

    /// <summary>
    /// Returns the "varies" string.
    /// </summary>
    public static string VariesString
    {
      get
      {
        return GetStaticString(RhinoPlotWidthType.Varies, ref g_varies_string);
      }
    }

    /// <summary>
    /// Returns the "default" string.
    /// </summary>
    public static string DefaultString
    {
      get
      {
        return GetStaticString(RhinoPlotWidthType.Default, ref g_default_string);
      }
    }

    /// <summary>
    /// Returns the "do not print" string.
    /// </summary>
    public static string NoPrintString
    {
      get
      {
        return GetStaticString(RhinoPlotWidthType.NoPrint, ref g_no_print_string);
      }
    }

    /// <summary>
    /// Returns the "hairline" string.
    /// </summary>
    public static string HairlineString
    {
      get
      {
        return GetStaticString(RhinoPlotWidthType.Hairline, ref g_hairline_string);
      }
    }

    /// <summary>
    /// Lazily caches the native string in the given static field; if the native lookup fails the
    /// field stays null and the lookup is retried next time.
    /// </summary>
    private static string GetStaticString(RhinoPlotWidthType type, ref string member)
    {
      if (null != member)
        return member;

      using (var holder = new StringHolder())
      {
        IntPtr textPointer = holder.NonConstPointer();
        if (UnsafeNativeMethods.CRhinoPlotWidth_GetTypeString(type, textPointer))
        {
          member = holder.ToString();
        }
        return member;
      }
    }

    /// <summary>
    /// Returns the native count when it is below one, so zero or a negative code reaches the caller
    /// with an empty list; otherwise returns the number of widths built.
    /// </summary>
    public static int GetPlotWidths(RhinoGetPlotWidthArgs args, bool quietly, out List<PlotWidth> widths)
    {
      widths = new List<PlotWidth>();

      using (var types = new SimpleArrayInt())
      using (var texts = new ClassArrayString())
      using (var values = new SimpleArrayDouble())
      {
        var count = UnsafeNativeMethods.CRhinoPlotWidth_GetDefaultWidthsEx(args, quietly,
         types.NonConstPointer(), values.NonConstPointer(), texts.NonConstPointer());
        if( count < 1 )
          return count;

        // The three arrays are parallel: entry i of types, values and texts describe one width,
        // and all are assumed to hold at least count entries.
        int[] rhinoTypes = types.ToArray();
        double[] rhinoValues = values.ToArray();
        string[] rhinoTexts = texts.ToArray();

        for (int i = 0; i < count; i++)
        {
          widths.Add(
            new PlotWidth()
            {
              Type = (RhinoPlotWidthType)rhinoTypes[i],
              Width = rhinoValues[i],
              Text = rhinoTexts[i]
            });
        }

        return widths.Count;
      }
    }


    /// <summary>
    /// Reads a plot width file with the extension .pwl.
    /// </summary>
    /// <param name="fileName">Name of plot width file.</param>
    /// <param name="quietly">Supress errors if true.</param>
    /// <returns>True on success, false on failure.</returns>
    public static Boolean ReadPlotWidthFile(string fileName, bool quietly, out List<PlotWidth> widths)
    {
      widths = new List<PlotWidth>();
      var success = false;
      using (var types = new SimpleArrayInt())
      using (var texts = new ClassArrayString())
      using (var values = new SimpleArrayDouble())
      {
        // The list is built from whatever the arrays hold even when reading fails, so a false
        // result can still come with entries.
        success = UnsafeNativeMethods.CRhinoPlotWidth_ReadPlotWidthFile(
          fileName, quietly,
          types.NonConstPointer(), values.NonConstPointer(), texts.NonConstPointer());

        int[] pw_types = types.ToArray();
        double[] pw_values = values.ToArray();
        string[] pw_texts = texts.ToArray();
        // The count comes from the types array, and the values and texts arrays are indexed with
        // it too.
        var count = pw_types.Length;
        for (int i = 0; i < count; i++)
        {
          widths.Add(
            new PlotWidth()
            {
              Type = (RhinoPlotWidthType)pw_types[i],
              Width = pw_values[i],
              Text = pw_texts[i]
            });
        }
      }
      return success;
    }
  }
}

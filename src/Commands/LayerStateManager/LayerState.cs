/*
 * Holds a named layer state for display and sorting, and defines a hidden, transparent command
 * that restores a layer state from public fields set before it runs. RunCommand restores into each
 * listed viewport or, when none are listed, into ActiveViewportId, then reports, redraws and calls
 * Clear, so the fields must be set again before each run.
 */
using System;
using Eto.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects.Tables;
using Rhino.Resources;
using Rhino.UI;

namespace Commands.Commands.LayerStateManager
{
  class LayerState
  {
    static string g_image = ResourceIds.LayerStateSvg;
    static Size g_image_size = new Size(16, 16);

    public LayerState(string name)
    {
      Name = name;
      // Text starts as the name but can be changed; Name stays fixed and is what ToString and
      // Compare use.
      Text = name;
    }

    public Image Image => Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(g_image, g_image_size);
    public string Name { get; }
    public string Text { get; set; }

    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Case-insensitive ordinal order on Name, in the shape of a Comparison for sorting.
    /// </summary>
    public static int Compare(LayerState a, LayerState b)
    {
      return String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
    }
  }

  [System.Runtime.InteropServices.Guid("14FC5AD1-F914-4DCC-B95C-62F16C1AB02F")]
  [CommandStyle(Style.Hidden | Style.Transparent | Style.DoNotRepeat)]
  public class RestoreLayerStateCommand : Rhino.Commands.Command
  {
    public RestoreLayerStateCommand()
    {
      // Each construction replaces Instance with the newest command object.
      Instance = this;
    }

    public static RestoreLayerStateCommand Instance
    {
      get; private set;
    }

    public void Clear()
    {
      Name = null;
      Properties = RestoreLayerProperties.None;
      ActiveViewportId = Guid.Empty;
      if (ViewportIds == null)
        ViewportIds = new System.Collections.Generic.List<Guid>();
      ViewportIds.Clear();
    }

    public override string EnglishName => LOC.COMMANDNAME("RestoreLayerState");

    public string Name;
    public RestoreLayerProperties Properties;
    public Guid ActiveViewportId = Guid.Empty;
    public System.Collections.Generic.List<Guid> ViewportIds = new System.Collections.Generic.List<Guid>();
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // With no name or no properties, the command does nothing and leaves the fields unchanged.
      if (string.IsNullOrEmpty(Name) || Properties == RestoreLayerProperties.None)
      {
        return Result.Nothing;
      }

      if (ViewportIds != null && ViewportIds.Count > 0)
      {
        // Counts only viewports where Restore reported success; no message is written when none
        // did.
        int count = 0;
        foreach (Guid id in ViewportIds)
        {
          if (doc.NamedLayerStates.Restore(Name, Properties, id))
          {
            count++;
          }
        }
        if (count > 0)
        {
          string msg;
          if (count == 1)
            msg = string.Format(Localization.LocalizeString("Layer state \"{0}\" restored to 1 detail.", 2108), Name);
          else
            msg = string.Format(Localization.LocalizeString("Layer state \"{0}\" restored to {1} details.", 2109), Name, count);
          RhinoApp.WriteLine(msg);
        }
      }
      else if (doc.NamedLayerStates.Restore(Name, Properties, ActiveViewportId))
      {
        string msg = string.Format(Localization.LocalizeString("Layer state \"{0}\" restored.", 2015), Name);
        RhinoApp.WriteLine(msg);
      }

      doc.Views.Redraw();
      // Resetting after every completed run keeps a later run from reusing these settings.
      Clear();
      return Result.Success;
    }
  }
}

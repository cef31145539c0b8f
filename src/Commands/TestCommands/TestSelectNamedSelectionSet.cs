/*
 * Selects the grips stored in the NamedSelection assigned to SelectionSetItem. RunCommand passes
 * the distinct object ids from the grip list to a native select call with redraw suspended. The
 * native side calls back into ObjectSelectionHook through a named callback registered once per
 * process. That hook turns grips on for each listed object and selects each non-deleted grip by
 * its stored index, reporting the outcome through the "success" argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Commands.ViewModels;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.TestCommands
{
  [System.Runtime.InteropServices.Guid("851A180E-F41D-4015-8B11-A3C537C46E7E")]
  [CommandStyle(Style.Transparent | Style.DoNotRepeat | Style.DoNotLoadScriptRunnerPanelOnLoad)]
  public class TestSelectNamedSelectionSet : Command
  {
    /// <summary>
    /// Static so the callback is registered only by the first construction, even if the command is
    /// created again.
    /// </summary>
    private static EventHandler<NamedParametersEventArgs> g_object_selection_hook;
    public NamedSelection SelectionSetItem { get; set; }

    public TestSelectNamedSelectionSet()
    {
      Instance = this;
      if (null == g_object_selection_hook)
        HostUtils.RegisterNamedCallback("RHC_RhSeletObjectList", g_object_selection_hook = ObjectSelectionHook);
    }
    public static TestSelectNamedSelectionSet Instance { get; private set; }

    public override string EnglishName => "TestSelectNamedSelectionSet";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var selectionSet = SelectionSetItem;
      if (null == selectionSet)
        return Result.Cancel;

      // Redraw is suspended during selection so the views update once at the end.
      doc.Views.RedrawEnabled = false;

      if (selectionSet.Grips.GripList.Any())
      {
        var ids = selectionSet.Grips.GripList.ToList().Distinct().Select(i => i.Id);
        SelectObjectsFromGuids(doc.RuntimeSerialNumber, ids);
      }

      doc.Views.RedrawEnabled = true;
      doc.Views.Redraw();
      return Result.Success;
    }

    private void SelectObjectsFromGuids(uint documentRuntimeSerial, IEnumerable<Guid> guidList)
    {
      var guids = new SimpleArrayGuid();
      foreach (var guid in guidList)
      {
        guids.Append(guid);
      }
      var ptr = guids.ConstPointer();
      // Packs the ids into a native GUID array and passes its pointer with fixed flags to the
      // native select call.
      UnsafeNativeMethods.RHC_RhSeletObjectList(documentRuntimeSerial, ptr, false, true, true, true, true, false, false);
    }

    /// <summary>
    /// Reads the document from the "doc" argument and returns early without setting success when no
    /// document matches. It reads the Instance's current SelectionSetItem rather than anything
    /// passed in.
    /// </summary>
    internal static void ObjectSelectionHook(object sender, NamedParametersEventArgs args)
    {
      try
      {
        var success = 0;
        args.TryGetUnsignedInt("doc", out var docRuntimeSerialNumber);
        var doc = RhinoDoc.FromRuntimeSerialNumber(docRuntimeSerialNumber);
        if (null != doc)
        {
          args.TryGetBool("persistentSelect", out var persistentSelect);
          args.TryGetBool("ignoreGripsState", out var ignoreGripsState);
          args.TryGetBool("ignoreLayerLocking", out var ignoreLayerLocking);
          args.TryGetBool("ignoreLayerVisibility", out var ignoreLayerVisibility);
          args.TryGetUnsignedInt("objectId", out var objectId);

          if (Instance.SelectionSetItem.Grips.GripList.Any())
          {
            foreach (var id in Instance.SelectionSetItem.Grips.GripList.ToList().Distinct().Select(i => i.Id))
            {
              var obj = doc.Objects.Find(id);
              if (null != obj)
              {
                obj.GripsOn = true;
                // Only entries for this object that are not deleted are selected. GripIndex
                // indexes into the object's current grip array.
                var identifiers = Instance.SelectionSetItem.Grips.GripList.Where(i => i.Id == id && !i.IsDeleted)
                  .ToArray();
                var grips = obj.GetGrips();
                foreach (var identifier in identifiers)
                {
                  // success ends up holding the return value of the last Select call, or 0 when no
                  // grip was selected.
                  success = grips[identifier.GripIndex].Select(true);
                }
              }
            }
          }
        }
        args.Set("success", success);
      }
      catch (Exception)
      {
      }
    }
  }
}

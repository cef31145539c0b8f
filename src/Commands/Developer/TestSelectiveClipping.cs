/*
 * Hidden command that sets clipping participation either on chosen objects or on a chosen layer.
 * The user first picks the target mode, then the target, then one of Normal, None or
 * SpecificPlanes. For SpecificPlanes the user also picks the clipping planes whose ids are
 * applied. The view is redrawn only when no step is cancelled or fails.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  [CommandStyleAttribute(Style.Hidden)]
  public class TestSelectiveClipping : Command
  {
    public override string EnglishName => nameof(TestSelectiveClipping);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      bool byObject = true;
      // Defaults to ByObject; true means objects are picked, false means a layer is picked.
      var rc = Rhino.Input.RhinoGet.GetBool("Attachment Mode", false, "ByLayer", "ByObject", ref byObject);
      if (rc != Result.Success)
        return rc;

      // Starts the layer dialog at the current layer and is only used in ByLayer mode.
      int layerIndex = doc.Layers.CurrentLayerIndex;

      ObjRef[] refs = null;
      if (byObject)
      {
        // The mask clears the clipping plane bit, so clipping planes cannot be chosen as targets.
        rc = Rhino.Input.RhinoGet.GetMultipleObjects("Select objects", false, ObjectType.AnyObject & ~ObjectType.ClipPlane, out refs);
        if (rc != Result.Success)
          return rc;
      }
      else
      {
        bool currentOnly = false;
        // A cancelled dialog ends the command with Cancel before any option is shown.
        if (!Rhino.UI.Dialogs.ShowSelectLayerDialog(ref layerIndex, "Select Layer", false, false, ref currentOnly))
        {
          return Result.Cancel;
        }
      }

      int normal_clip_index;
      int none_clip_index;
      int specific_planes_clip_index;
      using (GetOption go = new GetOption())
      {
        go.SetCommandPrompt("Clipping");
        normal_clip_index = go.AddOption("Normal");
        none_clip_index = go.AddOption("None");
        specific_planes_clip_index = go.AddOption("SpecificPlanes");
        go.Get();
        if (go.CommandResult() != Result.Success)
          return go.CommandResult();

        // OptionIndex returns the index of the option the user clicked, compared with the indexes
        // returned by AddOption.
        var restricted_planes_selected = specific_planes_clip_index == go.OptionIndex(); //if there was a match
        List<System.Guid> restricted_plane_ids=null;
        if (restricted_planes_selected)
        {
          ObjRef[] selected_objects;
          rc = Rhino.Input.RhinoGet.GetMultipleObjects("Select clipping planes", false, ObjectType.ClipPlane, out selected_objects);
          if (rc != Result.Success)
            return rc;
          restricted_plane_ids = new List<System.Guid>();
          foreach (var selected_object in selected_objects)
          {
            // The id is copied before the reference is disposed, so only the Guid list outlives
            // the selection.
            restricted_plane_ids.Add(selected_object.ObjectId);
            selected_object.Dispose();
          }
        }


        int option_index = go.OptionIndex();

        if (byObject)
        {
          // Guards against a null or empty selection by reporting Failure.
          if (refs == null || refs.Length < 1)
            return Result.Failure;

          foreach (var objRef in refs)
          {
            var rdocobj = objRef.Object();
            if (rdocobj != null)
            {
              var attr = rdocobj.Attributes;
              // Switches the object to its own participation settings so the choice below takes
              // effect instead of the layer's.
              attr.ClipParticipationSource = Rhino.DocObjects.ObjectClipParticipationSource.FromObject;
              if (normal_clip_index == option_index)
                attr.SetClipParticipationForAll();
              if (none_clip_index == option_index)
                attr.SetClipParticipationForNone();
              // Only non-null when SpecificPlanes was picked, and then only applied if at least
              // one plane id was collected.
              if(restricted_plane_ids != null && restricted_plane_ids.Count > 0)
                attr.SetClipParticipationList(restricted_plane_ids);

              rdocobj.CommitChanges();
            }
            objRef.Dispose();
          }
        }
        else
        {
          var layer = doc.Layers[layerIndex];

          if (normal_clip_index == option_index)
            layer.SetClipParticipationForAll();
          if (none_clip_index == option_index)
            layer.SetClipParticipationForNone();
          if(restricted_plane_ids != null && restricted_plane_ids.Count > 0)
            layer.SetClipParticipationList(restricted_plane_ids);
        }
      }

      doc.Views.Redraw();
      return Result.Success;
    }
  }
}

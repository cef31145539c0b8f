/*
 * Replaces selected meshes with copies whose surface parameters come from a texture mapping
 * channel. The user picks the meshes and then a channel number. Each mesh is duplicated, and the
 * object's mapping on that channel fills the copy's texture coordinates. Those coordinates become
 * the copy's surface parameters, and the copy replaces the original in the document. Objects that
 * are not meshes, or have no mapping on that channel, are skipped.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Render;
using Rhino.UI;

public class SetMeshSurfaceParametersCommand : Command
{
  private static SetMeshSurfaceParametersCommand _instance;
  public SetMeshSurfaceParametersCommand()
  {
    _instance = this;
  }

  ///<summary>The only instance of the SetMeshSurfaceParametersCommand command.</summary>
  public static SetMeshSurfaceParametersCommand Instance => _instance;

  public override string EnglishName => "SetMeshSurfaceParameters";

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    using (GetObject go = new GetObject())
    {
      go.SetCommandPrompt(Localization.LocalizeCommandOptionName("Select mesh objects", 1792));
      go.GeometryFilter = ObjectType.Mesh;
      // At least one object must be picked, and -1 sets no upper limit; any other result, such as
      // a cancel, ends the command with that result.
      if (go.GetMultiple(1, -1) != GetResult.Object) return go.CommandResult();
      using (var gi = new GetInteger())
      {
        gi.SetCommandPrompt(Localization.LocalizeString("Texture mapping channel to create surface parameters from", 1780));
        gi.SetDefaultInteger(1);
        // Passing false makes 1 itself an allowed value, so channels start at 1.
        gi.SetLowerLimit(1, false);
        if (gi.Get() != GetResult.Number) return gi.CommandResult();
        int channel = gi.Number();
        foreach (var objRef in go.Objects())
        {
          var meshObject = doc.Objects.FindId(objRef.ObjectId) as MeshObject;
          if (meshObject == null) continue;
          // The mesh is edited as a copy, and Replace swaps the copy in for the document object.
          var mesh = meshObject.MeshGeometry.DuplicateMesh();
          if (mesh == null) continue;
          var mapping = meshObject.GetTextureMapping(channel, out var mappingTransform);
          if (mapping == null)
          {
            RhinoApp.WriteLine(Localization.LocalizeString("Object with id {0} has no texture mapping on channel {1}", 1781), meshObject.Id, channel);
            continue;
          }
          // Fills the copy's texture coordinates from the mapping and the object's mapping
          // transform; the next call reads those coordinates.
          mesh.SetTextureCoordinates(mapping, mappingTransform, false);
          mesh.SetSurfaceParametersFromTextureCoordinates();
          mesh.InvalidateCachedTextureCoordinates(true);
          doc.Objects.Replace(objRef.ObjectId, mesh);
        }
      }
    }
    // Success is returned even when every selected object was skipped.
    return Result.Success;
  }
}

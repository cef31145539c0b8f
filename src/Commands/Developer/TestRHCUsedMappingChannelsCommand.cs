/*
 * Reports which texture mapping channels the selected object's render material uses for its bump,
 * opacity and environment textures. A slot is reported only if its texture is enabled and
 * projected through a mapping channel. In that case the channel number is looked up on the object
 * itself, and either the mapping type found there or a missing-channel note is printed.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Render;
using System.Collections.Generic;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.ScriptRunner)]
  public class TestRHCUsedMappingChannelsCommand : Rhino.Commands.Command
  {
    public TestRHCUsedMappingChannelsCommand()
    {
      _instance = this;
    }

    ///<summary>The only instance of the TestRHCUsedMappingChannelsCommand command.</summary>
    public static TestRHCUsedMappingChannelsCommand Instance
    {
      get { return _instance; }
    }

    public override string EnglishName
    {
      get { return "TestRHCUsedMappingChannels"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ObjRef obj_ref = null;
      using (var go = new GetObject())
      {
        go.SetCommandPrompt("Select object");
        go.GeometryFilter = ObjectType.Mesh | ObjectType.Brep | ObjectType.Extrusion;
        if (go.Get() != GetResult.Object)
          return go.CommandResult();

        obj_ref = go.Object(0);
      }

      RhinoObject rhinoObject = doc.Objects.FindId(obj_ref.ObjectId);
      if (rhinoObject != null)
      {
        RenderMaterial renderMaterial = rhinoObject.GetRenderMaterial(true);

        if (renderMaterial != null)
        {
          // Only these three standard slots are examined; no other slot is checked.
          List<RenderMaterial.StandardChildSlots> slots = new List<RenderMaterial.StandardChildSlots>();
          slots.Add(RenderMaterial.StandardChildSlots.Bump);
          slots.Add(RenderMaterial.StandardChildSlots.Opacity);
          slots.Add(RenderMaterial.StandardChildSlots.Environment);
          foreach (RenderMaterial.StandardChildSlots slot in slots)
          {
            // A slot whose texture is switched off is skipped and prints nothing.
            if (renderMaterial.GetTextureOnFromUsage(slot))
            {
              RenderTexture renderTexture = renderMaterial.GetTextureFromUsage(slot);

              // Textures projected by any other mode, and slots without a texture, are passed over
              // without output.
              if (renderTexture != null && renderTexture.GetProjectionMode() == TextureProjectionMode.MappingChannel)
              {
                var mapping_channel = renderTexture.GetMappingChannel();
                // The channel number comes from the texture but the mapping comes from the object,
                // so the two can disagree. For example, if channel 2 is unset on the object, the
                // line reads "Bump texture uses mapping channel 2: <channel does not exist>".
                TextureMapping tm = rhinoObject.GetTextureMapping(mapping_channel);   // gets texture mapping from rhinoObject
                if (tm != null)
                  RhinoApp.WriteLine(string.Format("{0} texture uses mapping channel {1}: {2}", slot, mapping_channel, tm.MappingType));
                else
                  RhinoApp.WriteLine(string.Format("{0} texture uses mapping channel {1}: <channel does not exist>", slot, mapping_channel));
              }
                
            }
          }
        }
      }

      return Result.Success;
    }

    private static TestRHCUsedMappingChannelsCommand _instance;
  }
}

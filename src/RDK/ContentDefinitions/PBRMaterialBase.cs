using System.Drawing;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.Render.Fields;
using Rhino.UI;
using Rhino.Display;

namespace RDK.ContentDefinitions
{
    /// <summary>
    /// This is the base class for the PBR material series. The PBR material series
    /// depends on this class to handle the majority of editing, preview, and
    /// custom background rendering functionality.
    /// </summary>
    public abstract class PBRMaterialBase : RenderMaterial
    {
        /// <summary>
        /// Add a Color4fField to the List.
        /// </summary>
        /// <param name="internal_name">The internal name.</param>
        /// <param name="default_value">The default value.</param>
        /// <param name="prompt">The prompt.</param>
        /// <param name="treatAsLinear">ignores color spaces to keep swatch and texture colors identical.</param>
        protected void AddColorField(string internal_name, Color4f default_value, string prompt, bool treatAsLinear)
        {
            // The returned field is not kept, so its texture amount range stays at the default.
            Fields.AddTextured(internal_name, default_value, prompt, treatAsLinear);
        }

        /// <summary>
        /// Adds a Color4fField to the List with additional range parameters.
        /// </summary>
        /// <param name="internal_name">The internal name.</param>
        /// <param name="default_value">The default value.</param>
        /// <param name="prompt">The prompt.</param>
        /// <param name="treatAsLinear">ignores color spaces to keep swatch and texture colors identical.</param>
        /// <param name="minValue">The minimum value for the slider</param>
        /// <param name="maxValue">The maximum value for the slider</param>
        protected void AddColorField(string internal_name, Color4f default_value, string prompt, bool treatAsLinear, int minValue, int maxValue)
        {
            var field = Fields.AddTextured(internal_name, default_value, prompt, treatAsLinear);
            // These bounds limit the texture amount slider, not the colour itself.
            field.TextureAmountMax = maxValue;
            field.TextureAmountMin = minValue;
        }

        /// <summary>
        /// Adds a DoubleField to the List.
        /// </summary>
        /// <param name="internal_name">The internal name.</param>
        /// <param name="default_value">The default value.</param>
        /// <param name="prompt">The prompt.</param>
        /// <param name="treatAsLinear">ignores color spaces to keep swatch and texture colors identical.</param>
        protected void AddDoubleField(string internal_name, double default_value, string prompt, bool treatAsLinear)
        {
            Fields.AddTextured(internal_name, default_value, prompt, treatAsLinear);
        }

        /// <summary>
        /// Adds a DoubleField to the List with additional range parameters.
        /// </summary>
        /// <param name="internal_name">The internal name.</param>
        /// <param name="default_value">The default value.</param>
        /// <param name="prompt">The prompt.</param>
        /// <param name="treatAsLinear">ignores color spaces to keep swatch and texture colors identical.</param>
        /// <param name="minValue">The minimum value for the slider</param>
        /// <param name="maxValue">The maximum value for the slider</param>
        protected void AddDoubleField(string internal_name, double default_value, string prompt, bool treatAsLinear, int minValue, int maxValue)
        {
            var field = Fields.AddTextured(internal_name, default_value, prompt, treatAsLinear);
            field.TextureAmountMax = maxValue;
            field.TextureAmountMin = minValue;
        }

        /// <summary>
        /// Tries to add a texture to the simulated material if one is present.
        /// </summary>
        /// <param name="simulatedMaterial">The simulated material.</param>
        /// <param name="tt">The texture type to add.</param>
        /// <param name="tg">The texture generation for sim purposes.</param>
        /// <param name="invert">If this texture should be inverted</param>
        /// <param name="multiplier">Any multiplier to apply to the texture</param>
        protected void AddTexture(Material simulatedMaterial, TextureType tt, RenderTexture.TextureGeneration tg, bool invert = false, double multiplier = 1.0)
        {

            // The slot name comes from the texture type, so this looks in the standard PBR slot
            // for tt.
            string internal_name = ChildSlotNames.PhysicallyBased.FromTextureType(tt);

            AddTexture(simulatedMaterial, internal_name, tt, tg, invert, multiplier);
        }

        /// <summary>
        /// Tries to add a texture to the simulated material if one is present.
        /// </summary>
        /// <param name="simulatedMaterial">The simulated material.</param>
        /// <param name="tt">The texture type to add.</param>
        /// <param name="tg">The texture generation for sim purposes.</param>
        /// <param name="invert">If this texture should be inverted</param>
        /// <param name="multiplier">Any multiplier to apply to the texture</param>
        protected void AddTexture(Material simulatedMaterial, string internal_name, TextureType tt, RenderTexture.TextureGeneration tg, bool invert = false, double multiplier = 1.0)
        {
            // With no texture in the slot, the simulated material is left unchanged.
            RenderTexture rtex = FindChild(internal_name) as RenderTexture;
            if (rtex != null)
            {
                if (invert)
                {
                    // Inversion is set on a copy, so the texture held by this material is not
                    // altered.
                    rtex = rtex.MakeCopy() as RenderTexture;
                    rtex.SetParameter("rdk-texture-adjust-invert", true);
                }

                // When the simulation yields no texture, nothing is added.
                var texture = rtex.SimulatedTexture(tg).Texture();
                if (texture != null)
                {
                    // A texture in a switched-off slot is still added, only disabled.
                    texture.Enabled = ChildSlotOn(internal_name);
                    // The current blend values are read first, so only the offset is replaced.
                    texture.GetAlphaBlendValues(out var offset, out var dxyz1, out var dxyz2, out var aoffset, out var power);

                    // The slot amount is a percentage: amount 50 with multiplier 2.0 gives an
                    // offset of 1.0.
                    offset = ChildSlotAmount(internal_name) / 100.0;
                    offset *= multiplier;

                    texture.SetAlphaBlendValues(offset, dxyz1, dxyz2, aoffset, power);
                    simulatedMaterial.SetTexture(texture, tt);
                }
            }
        }

        /// <summary>
        /// Provides UserInterface Sections to the property panel.
        /// </summary>
        protected override void OnAddUserInterfaceSections()
        {
            // All fields go into one automatic section named "Parameters" at position 0.
            AddAutomaticUserInterfaceSection("Parameters", 0);
        }

        /// <summary>
        /// Returns the small-sized icon for this PBR material.
        /// </summary>
        /// <param name="size">The size</param>
        /// <param name="bitmap">The icon bitmap</param>
        /// <returns>True if sucessful or false on fail</returns>
        public override bool Icon(Size size, out Bitmap bitmap)
        {
            // Small and large icons load the same .ico from Rhino's resource assembly at the
            // requested size.
            bitmap = DrawingUtilities.BitmapFromIconResource("Rhino.UI.Resources.PBR_material.ico", size, typeof(Rhino.Resources.Assets).Assembly);
            return true;
        }

        /// <summary>
        /// Returns the large-sized icon for this PBR material.
        /// </summary>
        /// <param name="size">The size</param>
        /// <param name="bitmap">The icon bitmap</param>
        /// <returns>True if sucessful or false on fail</returns>
        public override bool VirtualIcon(Size size, out Bitmap bitmap)
        {
            bitmap = DrawingUtilities.BitmapFromIconResource("Rhino.UI.Resources.PBR_material.ico", size, typeof(Rhino.Resources.Assets).Assembly);
            return true;
        }
    }
}

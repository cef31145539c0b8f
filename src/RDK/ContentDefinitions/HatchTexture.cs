using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.UI;
using Rhino.Runtime.InteropWrappers;
using System.Drawing;

namespace RDK.ContentDefinitions
{
    /// <summary>
    /// This intermediate base class is used in the PBR_Hatch, PBR_CrossHatch, 
    /// PBR_SimpleDot, PBR_Grit, PBR_LeatherGrain and PBR_Speckle textures
    /// and utilizes all of the basic texture functionality, "overriding" 
    /// RenderTexture.VirtualIcon to retrieve the associated bump texture custom icons.
    /// </summary>
    public abstract class SimpleBumpTexture : RenderTexture
    {
        /// <summary>
        /// Returns the ID associated with the current custom icon.
        /// </summary>
        /// <returns>The icon ID.</returns>
        protected abstract uint IconId();
        /// <summary>
        /// Returns a custom icon bitmap based on the texture type and whether or not the texture is large-sized.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="bitmap">The icon bitmap.</param>
        /// <returns>True if successful or false on failure.</returns>
        public override bool VirtualIcon(Size size, out Bitmap bitmap)
        {
            //first, get a CRhinoDib from C++, assigning it to this pointer.
            IntPtr pCRhinoDib = UnsafeNativeMethods.CRhinoDib_New();
            // Native allocation failed, so no bitmap is produced and the icon request reports
            // failure.
            if (IntPtr.Zero == pCRhinoDib)
            {
                bitmap = null;
                return false;
            }

            //second, set the dimensions and draw the icon.
            bool rc = UnsafeNativeMethods.Rdk_Globals_RhRdkDibIcon(IconId(), size.Width, size.Height, pCRhinoDib);

            //finally, wrap the C++ object in a .NET Bitmap and return it.
            bitmap = RhinoDib.ToBitmap(pCRhinoDib, true);
            // The bitmap is returned even when drawing failed; only rc tells the caller whether
            // the icon was drawn.
            return rc;
        }
    }

    /// <summary>
    /// The hatch texture generator based on the base texture.
    /// </summary>
    [Guid("B4E3A0DD-6B65-4612-84B3-CC64DDDA496E")]
    [CustomRenderContent("", false, "General", false, false, false, Category = "image-based", IsElevated = true, IsBuiltIn = true, ImageBased = true)]
    public class HatchTexture : SimpleBumpTexture
    {
        readonly Assembly m_asm = typeof(HatchTexture).Assembly;

        public HatchTexture()
        {
            // The defaults below use ChangeContexts.Ignore, so constructing the texture raises no
            // change notifications.
            ModifyRenderContentStyles(RenderContentStyles.LocalTextureMapping, RenderContentStyles.TextureSummary);
            // World-coordinate box projection, so the pattern follows world space rather than the
            // object's own mapping.
            SetProjectionMode(TextureProjectionMode.WcsBox, RenderContent.ChangeContexts.Ignore);
            // 200 repeats in X and Y give a fine hatch; Z stays 1 because only X and Y reach the
            // simulation.
            SetRepeat(new Vector3d(200, 200, 1), RenderContent.ChangeContexts.Ignore);
            // A 45 turn about Z tilts the hatch lines diagonally; Z is the only rotation component
            // simulated.
            SetRotation(new Vector3d(0, 0, 45), RenderContent.ChangeContexts.Ignore);
        }

        protected override uint IconId()
        {
            // The icon ID passed to the native icon drawer in VirtualIcon; each texture has its
            // own.
            return 6015;
        }

        /// <summary>
        /// Each texture uses a consecutive pair of string IDs for name and description, 1118 to
        /// 1129 across the six classes.
        /// </summary>
        public override string TypeName => Localization.LocalizeString("Hatch Bump Texture", m_asm, 1118);

        public override string TypeDescription => Localization.LocalizeString("Simple hatch texture, ideal for bump maps", m_asm, 1119);

        /**
         * Simulated textures must be 256 width x 256 height to be picked up by the Rhino internal bump texture sim
         */
        public override object GetParameter(string parameterName)
        {
            // The match is case-sensitive, and both values must agree with PixelSize2.
            if (parameterName.Equals("pixel-height")) return 256;
            if (parameterName.Equals("pixel-width")) return 256;
            return base.GetParameter(parameterName);
        }

        /// <summary>
        /// 256 by 256 with depth 0, the same size GetParameter reports.
        /// </summary>
        public override (int width, int height, int depth)? PixelSize2 => (256, 256, 0);

        /**
         * Textures are set to a bump material channel through the simulated material, so we must set the filename and
         * any other relevant parameters for the bump texture.
         */
        public override void SimulateTexture(ref SimulatedTexture simulation, TextureGeneration tg, int size = -1, RhinoObject obj = null)
        {
            // Only a file name is given; tg, size and obj are not used.
            simulation.Filename = "bump_hatch.png";
            // The Z repeat is dropped because the simulated texture takes a 2D repeat, e.g. the
            // default (200, 200, 1) becomes (200, 200).
            double repeatx = GetRepeat().X;
            double repeaty = GetRepeat().Y;
            simulation.Repeat = new Vector2d(repeatx, repeaty);
            // Only the Z angle carries over, e.g. the default 45.
            simulation.Rotation = GetRotation().Z;
            //Texture simulation code will choke on static Environment projection mode
            simulation.ProjectionMode = GetProjectionMode();
        }
    }

    /// <summary>
    /// The cross-hatch texture generator based on the base texture.
    /// </summary>
    [Guid("6E9C1863-9015-44A4-AF6C-C427210EA8DE")]
    [CustomRenderContent("", false, "General", false, false, false, Category = "image-based", IsElevated = true, IsBuiltIn = true, ImageBased = true)]
    public class CrossHatchTexture : SimpleBumpTexture
    {
        readonly Assembly m_asm = typeof(CrossHatchTexture).Assembly;

        public CrossHatchTexture()
        {
            // Same defaults as the hatch texture: world box projection, 200 by 200 repeats and a
            // 45 rotation, set without change notifications.
            ModifyRenderContentStyles(RenderContentStyles.LocalTextureMapping, RenderContentStyles.TextureSummary);
            SetProjectionMode(TextureProjectionMode.WcsBox, RenderContent.ChangeContexts.Ignore);
            SetRepeat(new Vector3d(200, 200, 1), RenderContent.ChangeContexts.Ignore);
            SetRotation(new Vector3d(0, 0, 45), RenderContent.ChangeContexts.Ignore);
        }

        protected override uint IconId()
        {
            // A distinct icon ID, handed to the native icon drawer by the base class.
            return 6006;
        }

        public override string TypeName => Localization.LocalizeString("Crosshatch Bump Texture", m_asm, 1120);

        public override string TypeDescription => Localization.LocalizeString("Simple cross-hatch texture, ideal for bump maps", m_asm, 1121);

        /**
         * Simulated textures must be 256 width x 256 height to be picked up by the Rhino internal bump texture sim
         */
        public override object GetParameter(string parameterName)
        {
            // Both values must agree with PixelSize2.
            if (parameterName.Equals("pixel-height")) return 256;
            if (parameterName.Equals("pixel-width")) return 256;
            return base.GetParameter(parameterName);
        }

        public override (int width, int height, int depth)? PixelSize2 => (256, 256, 0);

        /**
         * Textures are set to a bump material channel through the simulated material, so we must set the filename and
         * any other relevant parameters for the bump texture.
         */
        public override void SimulateTexture(ref SimulatedTexture simulation, TextureGeneration tg, int size = -1, RhinoObject obj = null)
        {
            simulation.Filename = "bump_cross_hatch.png";
            // Only the X and Y repeats and the Z rotation reach the simulation.
            double repeatx = GetRepeat().X;
            double repeaty = GetRepeat().Y;
            simulation.Repeat = new Vector2d(repeatx, repeaty);
            simulation.Rotation = GetRotation().Z;
            //Texture simulation code will choke on static Environment projection mode
            simulation.ProjectionMode = GetProjectionMode();
        }
    }

    /// <summary>
    /// The simple dot texture generator based on the base texture.
    /// </summary>
    [Guid("FEE0999D-26F1-4AEA-81FE-8570286AE964")]
    [CustomRenderContent("", false, "General", false, false, false, Category = "image-based", IsElevated = true, IsBuiltIn = true, ImageBased = true)]
    public class SimpleDotTexture : SimpleBumpTexture
    {
        readonly Assembly m_asm = typeof(SimpleDotTexture).Assembly;

        public SimpleDotTexture()
        {
            ModifyRenderContentStyles(RenderContentStyles.LocalTextureMapping, RenderContentStyles.TextureSummary);
            SetProjectionMode(TextureProjectionMode.WcsBox, RenderContent.ChangeContexts.Ignore);
            // Same 200 by 200 repeats and 45 rotation as the hatch textures.
            SetRepeat(new Vector3d(200, 200, 1), RenderContent.ChangeContexts.Ignore);
            SetRotation(new Vector3d(0, 0, 45), RenderContent.ChangeContexts.Ignore);
        }

        protected override uint IconId()
        {
            return 6031;
        }

        public override string TypeName => Localization.LocalizeString("Simple Dot Bump Texture", m_asm, 1122);

        public override string TypeDescription => Localization.LocalizeString("Simple grid-of-dots texture, ideal for bump maps", m_asm, 1123);

        /**
         * Simulated textures must be 256 width x 256 height to be picked up by the Rhino internal bump texture sim
         */
        public override object GetParameter(string parameterName)
        {
            if (parameterName.Equals("pixel-height")) return 256;
            if (parameterName.Equals("pixel-width")) return 256;
            return base.GetParameter(parameterName);
        }

        public override (int width, int height, int depth)? PixelSize2 => (256, 256, 0);

        /**
         * Textures are set to a bump material channel through the simulated material, so we must set the filename and
         * any other relevant parameters for the bump texture.
         */
        public override void SimulateTexture(ref SimulatedTexture simulation, TextureGeneration tg, int size = -1, RhinoObject obj = null)
        {
            // File name only; the generation settings, size and object are not used.
            simulation.Filename = "bump_dot.png";
            double repeatx = GetRepeat().X;
            double repeaty = GetRepeat().Y;
            simulation.Repeat = new Vector2d(repeatx, repeaty);
            simulation.Rotation = GetRotation().Z;
            //Texture simulation code will choke on static Environment projection mode
            simulation.ProjectionMode = GetProjectionMode();
        }
    }

    /// <summary>
    /// The grit bump texture generator based on the base texture.
    /// </summary>
    [Guid("1B762BB6-8B95-4C1B-B338-4593C33FFB65")]
    [CustomRenderContent("", false, "General", false, false, false, Category = "image-based", IsElevated = true, IsBuiltIn = true, ImageBased = true)]
    public class GritTexture : SimpleBumpTexture
    {
        readonly Assembly m_asm = typeof(GritTexture).Assembly;

        public GritTexture()
        {
            ModifyRenderContentStyles(RenderContentStyles.LocalTextureMapping, RenderContentStyles.TextureSummary);
            SetProjectionMode(TextureProjectionMode.WcsBox, RenderContent.ChangeContexts.Ignore);
            // Coarser tiling than the hatch textures, 10 by 10, with no rotation.
            SetRepeat(new Vector3d(10, 10, 1), RenderContent.ChangeContexts.Ignore);
            SetRotation(new Vector3d(0, 0, 0), RenderContent.ChangeContexts.Ignore);
        }

        protected override uint IconId()
        {
            return 6014;
        }

        public override string TypeName => Localization.LocalizeString("Grit Bump Texture", m_asm, 1124);

        public override string TypeDescription => Localization.LocalizeString("Grit texture, ideal for bump maps", m_asm, 1125);

        /**
         * Simulated textures must be 256 width x 256 height to be picked up by the Rhino internal bump texture sim
         */
        public override object GetParameter(string parameterName)
        {
            // 256 by 256, matching PixelSize2.
            if (parameterName.Equals("pixel-height")) return 256;
            if (parameterName.Equals("pixel-width")) return 256;
            return base.GetParameter(parameterName);
        }

        public override (int width, int height, int depth)? PixelSize2 => (256, 256, 0);

        /**
         * Textures are set to a bump material channel through the simulated material, so we must set the filename and
         * any other relevant parameters for the bump texture.
         */
        public override void SimulateTexture(ref SimulatedTexture simulation, TextureGeneration tg, int size = -1, RhinoObject obj = null)
        {
            simulation.Filename = "bump_grit.png";
            double repeatx = GetRepeat().X;
            double repeaty = GetRepeat().Y;
            simulation.Repeat = new Vector2d(repeatx, repeaty);
            // Unlike the other bump textures, the projection below is set together with mapping
            // channel 0 and automatic environment mapping.
            simulation.Rotation = GetRotation().Z;
            //Texture simulation code will convert environment projection to "5" which is not a known mapping channel ID.
            simulation.SetMappingChannelAndProjectionMode(GetProjectionMode(), 0, SimulatedTexture.EnvironmentMappingModes.Automatic);
        }
    }

    /// <summary>
    /// The leather texture generator based on the base texture.
    /// </summary>
    [Guid("5DFB43E6-2F03-432F-BECF-9F9AB30C8941")]
    [CustomRenderContent("", false, "General", false, false, false, Category = "image-based", IsElevated = true, IsBuiltIn = true, ImageBased = true)]
    public class LeatherGrainTexture : SimpleBumpTexture
    {
        readonly Assembly m_asm = typeof(LeatherGrainTexture).Assembly;

        public LeatherGrainTexture()
        {
            ModifyRenderContentStyles(RenderContentStyles.LocalTextureMapping, RenderContentStyles.TextureSummary);
            SetProjectionMode(TextureProjectionMode.WcsBox, RenderContent.ChangeContexts.Ignore);
            // Only 2 by 2 repeats, the coarsest default among these textures, with no rotation.
            SetRepeat(new Vector3d(2, 2, 1), RenderContent.ChangeContexts.Ignore);
            SetRotation(new Vector3d(0, 0, 0), RenderContent.ChangeContexts.Ignore);
        }

        protected override uint IconId()
        {
            return 6017;
        }

        public override string TypeName => Localization.LocalizeString("Leather Grain Bump Texture", m_asm, 1126);

        public override string TypeDescription => Localization.LocalizeString("Leather Grain texture, ideal for bump maps", m_asm, 1127);

        public override object GetParameter(string parameterName)
        {
            // 800 by 800 rather than 256; these must agree with PixelSize2 below.
            if (parameterName.Equals("pixel-height")) return 800;
            if (parameterName.Equals("pixel-width")) return 800;
            return base.GetParameter(parameterName);
        }

        public override (int width, int height, int depth)? PixelSize2 => (800, 800, 0);

        /**
         * Textures are set to a bump material channel through the simulated material, so we must set the filename and
         * any other relevant parameters for the bump texture.
         */
        public override void SimulateTexture(ref SimulatedTexture simulation, TextureGeneration tg, int size = -1, RhinoObject obj = null)
        {

            simulation.Filename = "bump_leather.png";
            double repeatx = GetRepeat().X;
            double repeaty = GetRepeat().Y;
            simulation.Repeat = new Vector2d(repeatx, repeaty);
            simulation.Rotation = GetRotation().Z;
            //Texture simulation code will choke on static Environment projection mode
            simulation.ProjectionMode = GetProjectionMode();
        }
    }
    /// <summary>
    /// The speckle texture generator based on the base texture.
    /// </summary>
    [Guid("F1BF487D-E84D-4693-AFFC-3F39F239C26C")]
    [CustomRenderContent("", false, "General", false, false, false, Category = "image-based", IsElevated = true, IsBuiltIn = true, ImageBased = true)]
    public class SpeckleTexture : SimpleBumpTexture
    {
        readonly Assembly m_asm = typeof(SpeckleTexture).Assembly;

        public SpeckleTexture()
        {
            ModifyRenderContentStyles(RenderContentStyles.LocalTextureMapping, RenderContentStyles.TextureSummary);
            SetProjectionMode(TextureProjectionMode.WcsBox, RenderContent.ChangeContexts.Ignore);
            // 10 by 10 repeats and no rotation, like the grit texture.
            SetRepeat(new Vector3d(10, 10, 1), RenderContent.ChangeContexts.Ignore);
            SetRotation(new Vector3d(0, 0, 0), RenderContent.ChangeContexts.Ignore);
        }

        protected override uint IconId()
        {
            return 6034;
        }

        public override string TypeName => Localization.LocalizeString("Speckle Bump Texture", m_asm, 1128);

        public override string TypeDescription => Localization.LocalizeString("Speckle texture, ideal for bump maps", m_asm, 1129);

        public override object GetParameter(string parameterName)
        {
            // 512 by 512; these must agree with PixelSize2 below.
            if (parameterName.Equals("pixel-height")) return 512;
            if (parameterName.Equals("pixel-width")) return 512;
            return base.GetParameter(parameterName);
        }

        public override (int width, int height, int depth)? PixelSize2 => (512, 512, 0);

        /**
         * Textures are set to a bump material channel through the simulated material, so we must set the filename and
         * any other relevant parameters for the bump texture.
         */
        public override void SimulateTexture(ref SimulatedTexture simulation, TextureGeneration tg, int size = -1, RhinoObject obj = null)
        {
            simulation.Filename = "bump_speckle.png";
            double repeatx = GetRepeat().X;
            double repeaty = GetRepeat().Y;
            simulation.Repeat = new Vector2d(repeatx, repeaty);
            simulation.Rotation = GetRotation().Z;
            //Texture simulation code will choke on static Environment projection mode
            simulation.ProjectionMode = GetProjectionMode();
        }
    }
}

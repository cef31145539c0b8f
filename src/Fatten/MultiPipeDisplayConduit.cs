using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;

namespace Fatten
{
    /// <summary>
    /// MultiPipeDisplayConduit takes a SubD preview
    /// and visualizes its wires in the Display.
    /// </summary>
    class MultiPipeDisplayConduit : DisplayConduit
    {
        SubD subd;

        public void SetPreview(SubD subd)
        {
            this.subd = subd;
        }

        protected override void DrawOverlay(DrawEventArgs e)
        {
            // Nothing is drawn until SetPreview supplies a SubD; passing null stops drawing the
            // preview.
            if (subd != null)
                e.Display.DrawSubDWires(subd, Color.Black, e.Display.DefaultCurveThickness);
        }
    }
}

/*
 * Rendering node for a definitions container that adds nothing of its own: Render draws nothing
 * and GetGraphicsPath returns null.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using System;
using System.Drawing.Drawing2D;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements {
    [Serializable()]
    public class SvgDefs : GraphicsNode {
        public SvgDefs(string nodeType) : base(nodeType) {
        }
        public override void Render(ISvgRenderer renderer) {
        }
        public override System.Drawing.Drawing2D.GraphicsPath GetGraphicsPath() {
            return null;
        }
    }
}

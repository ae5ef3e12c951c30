/*
 * Declares a GraphicsNode subtype whose Render override draws nothing, so nodes of this kind can
 * sit in the tree under a given node type without producing any output.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System;
    using System.Drawing.Drawing2D;

    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

    [Serializable]
    public class SvgElementGraphicsNode : GraphicsNode
    {

        public SvgElementGraphicsNode(String nodeType) : base(nodeType)
        {
        }
        public override void Render(ISvgRenderer renderer)
        {
        }
    }
}

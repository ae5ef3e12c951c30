/*
 * A SvgComponentTransferFunction with nothing added; its constructor just forwards the node type
 * to the base.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System;

    public class SvgFEFunctB : SvgComponentTransferFunction
    {
        public SvgFEFunctB(String nodeType) : base(nodeType)
        {
        }
    }
}

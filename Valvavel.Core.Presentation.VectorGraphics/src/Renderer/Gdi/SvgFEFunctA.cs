/*
 * Adds no behavior of its own; the constructor only passes the node type to
 * SvgComponentTransferFunction.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System;

    public class SvgFEFunctA : SvgComponentTransferFunction
    {
        public SvgFEFunctA(String nodeType) : base(nodeType)
        {
        }
    }
}

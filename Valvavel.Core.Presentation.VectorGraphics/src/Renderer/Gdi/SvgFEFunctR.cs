/*
 * Inherits everything from SvgComponentTransferFunction and only passes the node type through its
 * constructor.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System;

    public class SvgFEFunctR : SvgComponentTransferFunction
    {
        public SvgFEFunctR(String nodeType) : base(nodeType)
        {
        }
    }
}

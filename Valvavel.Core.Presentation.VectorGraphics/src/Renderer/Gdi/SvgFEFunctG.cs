/*
 * Only forwards the node type to SvgComponentTransferFunction, which supplies all of this type's
 * behavior.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System;

    public class SvgFEFunctG : SvgComponentTransferFunction
    {
        public SvgFEFunctG(String nodeType) : base(nodeType)
        {
        }
    }
}

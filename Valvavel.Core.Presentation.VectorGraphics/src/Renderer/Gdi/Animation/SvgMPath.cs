/*
 * Represents an mpath element. On load it records the href and swaps this node's DomNode for the
 * element that href references, so later code sees the referenced path rather than the mpath
 * element.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Animation
{
	public class SvgMPath : GraphicsNode
	{
		MPathAttributes _attributes;

		public SvgMPath(string nodetype) : base(nodetype)
		{
			_attributes = new MPathAttributes();
		}

		public MPathAttributes Attributes
		{
			get { return _attributes; }
			set { _attributes = value; }
		}


		public override void SetAttributesFromDom<T>(T svgEl)
		{
			base.SetAttributesFromDom (svgEl);

			SvgMPathElement mPathEl = svgEl as SvgMPathElement;
			if (mPathEl != null)
			{
				// The URI reference resolves the href; DomNode becomes null when the referenced
				// node is not an ISvgElement.
				SvgURIReference attr = new SvgURIReference(mPathEl);
				Attributes.Href = mPathEl.Href.AnimVal;
				DomNode = attr.ReferencedNode as ISvgElement;
			}
		}

	}
}

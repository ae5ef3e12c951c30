/*
 * Turns SVG paint, clip-path, marker and filter references, or existing GDI+ brushes and pens,
 * into paint-server objects. The static factories choose a subclass by the runtime type of the
 * resolved DOM node or brush. Each subclass then builds a Brush for given bounds through GetBrush.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Xml;

using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi {
    [Serializable]
	public abstract class PaintServer
	{
        private GradientAttributes _gradAttributes;
        private PatternAttributes _patAttributes;
        /// <summary>
        /// Subclasses build the brush for the given bounds rectangle.
        /// </summary>
        public abstract Brush GetBrush(RectangleF bounds);
        protected virtual void GetAttributesFromDom(SvgElement elm) { }

		/// <summary>
		/// Resolves the URI against the document and picks a subclass from the node's type. A null
		/// or empty URI gives null. So does an unresolved node, because a null node fails every
		/// `is` test, and so does any other element type.
		/// </summary>
		public static PaintServer CreatePaintServer(SvgDocument document, string absoluteUri)
		{
			if(string.IsNullOrEmpty(absoluteUri))
				return null;

			XmlNode node = document.GetNodeByUri(absoluteUri);
			if(node is SvgGradientElement) {
				return new GradientPaintServer((SvgGradientElement)node);
			} else if(node is SvgPatternElement) {
                return new PatternPaintServer((SvgPatternElement)node);
            } else if(node is SvgClipPathElement) {
                return new ClipPathServer((SvgClipPathElement)node);
            } else if (node is SvgMarkerElement) {
                return new SvgMarkerGraphicsNode((SvgMarkerElement)node);
            } else if (node is SvgFilterElement) {
                return new FilterServer((SvgFilterElement)node);
            } else
				return null;
		}

		/// <summary>
		/// Maps an existing brush back to a server. Solid brushes, and any brush type other than
		/// linear-gradient or texture, give null.
		/// </summary>
		public static PaintServer CreatePaintServer(Brush fillBrush) {
            if (fillBrush is SolidBrush)
                return null;
            else if (fillBrush is System.Drawing.Drawing2D.LinearGradientBrush) {
                return new GradientPaintServer(fillBrush);
            } else if (fillBrush is TextureBrush) {
                return new PatternPaintServer(fillBrush);
            } else
                return null;
        }

        public static PaintServer CreatePaintServer(Pen strokePen)
        {
            // A pen with no brush, or with a solid brush, has no server. Otherwise the same
            // mapping as the brush overload applies.
            if (strokePen.Brush == null || strokePen.Brush is SolidBrush)
                return null;
            else if (strokePen.Brush is System.Drawing.Drawing2D.LinearGradientBrush) {
                return new GradientPaintServer(strokePen.Brush);
            } else if (strokePen.Brush is TextureBrush) {
                return new PatternPaintServer(strokePen.Brush);
            } else
                return null;
        }

        public PaintServer() {
        }

        /// <summary>
        /// Gradient settings kept on the server. Nothing in this class fills them.
        /// </summary>
        public GradientAttributes GradAttributes {
            get { return _gradAttributes; }
            set { _gradAttributes = value; }
        }

        public PatternAttributes PatAttributes {
            get { return _patAttributes; }
            set { _patAttributes = value; }
        }
    }
}

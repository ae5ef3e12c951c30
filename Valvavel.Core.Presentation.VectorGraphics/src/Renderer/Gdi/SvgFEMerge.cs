/*
 * Composites several filter results into one layer. SetAttributesFromDom turns each feMergeNode
 * child of the DOM element into an SvgFEMergeNode child of this primitive. DoPrimitiveFilter then
 * walks those children in order, fetches each one's named input from the parent filter, and draws
 * it unscaled into a bitmap sized to the primitive rectangle, so later inputs paint over earlier
 * ones. When Result is non-empty, the composite is stored with the parent filter for later
 * primitives.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    public class SvgFEMerge: SvgFilterPrimitive
    {
        private FEMergeAttributes _attributes;
        /// <summary>
        /// Holds only the most recently built merge node; the full set is kept in ChildNodesList.
        /// </summary>
        private SvgFEMergeNode _mergeNode;

        public SvgFEMerge(string nodeType) : base(nodeType)
        {
            _attributes = new FEMergeAttributes();
        }

        /// Do the merging of the contents.
        /// Return result bitmap of the same size as the result rectangle.
        /// Result rectangle is in device coordinates.
        private Bitmap DoPrimitiveFilterInternal(ref RectangleF resultRect)
        {
            resultRect = PrimitiveRectangle;
            // Width and height are truncated, so a 100.7 by 50.2 rectangle gives a 100 by 50
            // bitmap.
            Bitmap resultImage = new Bitmap((int)resultRect.Width, (int)resultRect.Height, PixelFormat.Format32bppPArgb);
            Rectangle r = new Rectangle(0, 0, resultImage.Width, resultImage.Height);

            // Process all children mergeNodes.

            if (ChildNodesList.Count > 0)
            {
                // With no children, this block is skipped and the new bitmap is returned without
                // any drawing.
                Graphics resultGraphics = Graphics.FromImage(resultImage);
                foreach ( Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering.RenderingNode svgNode in ChildNodesList )
                {
                    // Only merge nodes contribute; other child kinds are passed over.
                    if (svgNode is SvgFEMergeNode)
                    {
                        SvgFEMergeNode mergeNode = svgNode as SvgFEMergeNode;


                        // Get bitmap from mergeNode "In" and copy to result.
                        RectangleF parentRect = RectangleF.Empty;			// Rect in userspace coordinates
                        // GetInFromString resolves the In name and fills parentRect with that
                        // input's placement; when it yields null, nothing is drawn for this node.
                        Bitmap mergeBitmap = ParentFilter.GetInFromString(mergeNode.Attributes.In, ref parentRect);
                        if (mergeBitmap != null)
                        {
                            // Each input lands at its offset from the result's origin, rounded
                            // half away from zero: an input at X 12.5 over a result at X 10 lands
                            // at column 3.
                            resultGraphics.DrawImageUnscaled(mergeBitmap,
                                (int)Math.Round(parentRect.X - resultRect.X, MidpointRounding.AwayFromZero),
                                (int)Math.Round(parentRect.Y - resultRect.Y, MidpointRounding.AwayFromZero));
                        }
                    }
                }
                resultGraphics.Dispose();
            }

            return resultImage;
        }

        public FEMergeAttributes Attributes { get => _attributes; set => _attributes = value; }

        /// <summary>
        /// Assigning base.Attributes before the base call lets the common attributes, such as
        /// Result, be read into this primitive's own attribute object.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            /* Set common atttributes. */
            base.Attributes = _attributes;
            base.SetAttributesFromDom(svgEl);

            SvgFEMergeElement currNode = svgEl as SvgFEMergeElement;
            if (currNode != null)
                {
                // This renderer serves only to map each child element to its rendering node.
                GdiRenderer renderer = new GdiRenderer();

                /* Build the tree for the child elements of the current node */
                foreach (System.Xml.XmlNode childNode in currNode.ChildNodes)
                {
                    if (childNode is SvgFEMergeNodeElement)
                    {
                        _mergeNode = (SvgFEMergeNode)renderer.GetRenderingNode(childNode as ISvgElement);
                        this.SetChildNode(_mergeNode);
                        // The node is attached first, then its In value is read, then the DOM
                        // change handlers are hooked so that later edits to the child element
                        // reach it.
                        _mergeNode.SetAttributesFromDom(childNode as SvgElement);

                        ((childNode as SvgElement)).attributeChangeHandler += _mergeNode.AttributeChange;
                        ((childNode as SvgElement)).elementChangeHandler += _mergeNode.NodeChange;
                        _mergeNode.DomNode = childNode as SvgElement;

                    }
                }
            }
        }

        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            Bitmap result = DoPrimitiveFilterInternal(ref resultRect);

            // Save bitmap for future ops. 
            if (!string.IsNullOrEmpty(_attributes.Result))
            {
                // Only the bitmap is stored under the Result name; the rectangle is not passed
                // along here.
                ParentFilter.SetInterimImage(result, _attributes.Result);
            }

            return result;
        }
    }
}

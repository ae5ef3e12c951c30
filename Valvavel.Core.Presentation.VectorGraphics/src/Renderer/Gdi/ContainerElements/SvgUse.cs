/*
 * Renders a use element by building a private rendering subtree for the element that xlink:href
 * points to and adding that subtree as a child of this group. SetAttributesFromDom reads the group
 * attributes, resolves the reference, creates the root node with a new GdiRenderer, copies the use
 * element's paint values into it and hooks the referenced elements' change events to their nodes.
 * BuildTree then repeats this for every descendant, and AddElement finally applies SvgG's fill of
 * values that are still empty.
 */
using System.IO;
using System;
using System.Drawing;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements
{
    [Serializable]
    public class SvgUse : SvgG
    {
        /// <summary>
        /// Root of the instanced subtree; it stays null until a reference resolves.
        /// </summary>
        private RenderingNode _gElm;

        public SvgUse(string nodeType) : base(nodeType)
        {
        }

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            SvgUseElement element = svgEl as SvgUseElement;
            if (element != null)
            {
                Attributes = (GroupAttributes)AttributeReader.GetAttributes(Attributes, element);
                _transform = new SvgAnimatedTransformList(element.GetAttribute("transform"));

                string attVal = element.GetPropertyValue("x");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "x", SvgLengthDirection.Horizontal, attVal);
                    Attributes.X = (float)svgLength.Value;
                }
                attVal = element.GetPropertyValue("y");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "y", SvgLengthDirection.Vertical, attVal);
                    Attributes.Y = (float)svgLength.Value;
                }
                attVal = element.GetPropertyValue("width");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "width", SvgLengthDirection.Horizontal, attVal);
                    Attributes.Width = (float)svgLength.Value;
                }
                attVal = element.GetPropertyValue("height");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "height", SvgLengthDirection.Vertical, attVal);
                    Attributes.Height = (float)svgLength.Value;
                }
                // Without an href no child is built.
                string hRef = element.GetAttribute("xlink:href");
                if (!string.IsNullOrEmpty(hRef))
                {
                    if (string.IsNullOrEmpty(hRef))
                    {
                        return;
                    }
                    try
                    {
                        // An external reference is resolved against the element, and a file URI
                        // that points to a missing file ends the method without adding a child.
                        if (!hRef.StartsWith("#"))
                        {
                            Uri uri = new Uri(element.ResolveUri(hRef));
                            if (uri.IsFile && !new FileInfo(uri.LocalPath).Exists)
                            {
                                return; // File does not exist
                            }
                        }
                        SvgElement elmParent = element.OwnerDocument.GetNodeByUri(hRef) as SvgElement;

                        // The renderer is used only to create rendering nodes for the referenced
                        // elements.
                        GdiRenderer gdiRenderer = new GdiRenderer();
                        _gElm = gdiRenderer.GetRenderingNode(elmParent);

                        if (_gElm != null)
                        {

                            _gElm.SetAttributesFromDom(elmParent);
                            // The use element's values are copied before AddElement runs
                            // FillEmptyAttributes, so that later step only sees what is still
                            // empty.
                            CopyUseAttributes(_gElm as GraphicsNode);

                            //Copy events from instanced element
                            if (elmParent != null)
                            {
                                // Subscribing on the referenced element lets its attribute and
                                // structure changes reach the instanced node.
                                elmParent.attributeChangeHandler += _gElm.AttributeChange;
                                elmParent.elementChangeHandler += _gElm.NodeChange;
                            }
                            _gElm.DomNode = elmParent;

                            BuildTree(elmParent, _gElm, gdiRenderer);
                        }

                        AddElement(_gElm);
                    }
                    catch
                    {
                    }

                }
            }
        }

        /// <summary>
        /// Walks the DOM depth first. Each SvgElement child gets a node that is attached to its
        /// parent before its attributes are read, has its change handlers wired, and is then
        /// descended into. Other XML nodes are skipped, and so is an element without a rendering
        /// node together with its whole subtree.
        /// </summary>
        private void BuildTree(ISvgElement svgNode, RenderingNode parent, GdiRenderer renderer)
        {
            foreach (XmlNode child in svgNode.ChildNodes)
            {
                if (child is SvgElement)
                {
                    RenderingNode rNode = renderer.GetRenderingNode(child as ISvgElement);
                    if (rNode != null)
                    {
                        parent.SetChildNode(rNode);
                        rNode.SetAttributesFromDom(child as SvgElement);
                        (child as SvgElement).attributeChangeHandler += rNode.AttributeChange;
                        (child as SvgElement).elementChangeHandler += rNode.NodeChange;
                        rNode.DomNode = child as SvgElement;

                        BuildTree(child as SvgElement, rNode, renderer);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike FillEmptyAttributes, this checks only the child. Paint servers marked
        /// IsInheritedProp are replaced as whole objects, and other values are copied whenever the
        /// child's value is unset, even if the use element's value is unset too. Opacity is copied
        /// as well. For example, a child FillOpacity of float.MinValue and a use FillOpacity of 0.5
        /// give 0.5. A null child is ignored.
        /// </summary>
        private void CopyUseAttributes(GraphicsNode child)
        {
            if (child != null)
            {
                IDrawingAttribute cDAtts = child.DrawingAttributes;
                if (cDAtts.FillPaintServer.IsInheritedProp)
                {
                    cDAtts.FillPaintServer = Attributes.FillPaintServer;
                }
                if (cDAtts.FillOpacity == float.MinValue)
                {
                    cDAtts.FillOpacity = Attributes.FillOpacity;
                }
                if (cDAtts.Opacity == float.MinValue)
                {
                    cDAtts.Opacity = Attributes.Opacity;
                }
                if (cDAtts.StrokePaintServer.IsInheritedProp)
                {
                    cDAtts.StrokePaintServer = Attributes.StrokePaintServer;
                }
                if (cDAtts.FillColor == Color.Empty)
                {
                    cDAtts.FillColor = Attributes.FillColor;
                }
                if (cDAtts.StrokeColor == Color.Empty)
                {
                    cDAtts.StrokeColor = Attributes.StrokeColor;
                }
                if (cDAtts.StrokeOpacity == float.MinValue)
                {
                    cDAtts.StrokeOpacity = Attributes.StrokeOpacity;
                }
                if (cDAtts.StrokeWidth == float.MinValue)
                {
                    cDAtts.StrokeWidth = Attributes.StrokeWidth;
                }
            }
        }
    }
}

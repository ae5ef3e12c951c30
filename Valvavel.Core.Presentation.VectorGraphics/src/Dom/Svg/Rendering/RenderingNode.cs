using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering
{
    /// <summary>
    /// A renderer: it walks a tree of rendering nodes and draws them.
    /// </summary>
    public interface ISvgRenderer
    {
        void Render(RenderingNode node);
    }

    /// <summary>
    /// A node of the rendering tree built from the SVG document. The tree is kept apart from the
    /// DOM: DomNode links a node back to its element while the document exists.
    /// </summary>
    [Serializable]
    public abstract class RenderingNode
    {
        /// <summary>The SVG namespace, for the elements nodes write back into the document.</summary>
        public string NameSpace
        {
            get { return SvgDocument.SvgNamespace; }
        }

        private readonly string _nodeType;
        protected List<RenderingNode> _childNodesList = new List<RenderingNode>();
        private RenderingNode _parentNode;
        [NonSerialized]
        private ISvgElement _domNode;
        private RectangleF _boundingRect = RectangleF.Empty;
        private bool _boundingRectValid;
        [NonSerialized]
        protected Matrix _ctmTransformMatrix;
        protected readonly object _lockObject = new object();

        protected RenderingNode(string nodeType)
        {
            _nodeType = nodeType;
        }

        /// <summary>The element name the node was made for ("rect", "g" ...).</summary>
        public string NodeType
        {
            get { return _nodeType; }
        }

        public List<RenderingNode> ChildNodesList
        {
            get { return _childNodesList; }
        }

        public RenderingNode ParentNode
        {
            get { return _parentNode; }
            set { _parentNode = value; }
        }

        public ISvgElement DomNode
        {
            get { return _domNode; }
            set { _domNode = value; }
        }

        /// <summary>The box the node covers on the canvas, worked out once until invalidated.</summary>
        public RectangleF BoundingRect
        {
            get
            {
                if (!_boundingRectValid)
                {
                    _boundingRect = GetBRect();
                    _boundingRectValid = true;
                }
                return _boundingRect;
            }
        }

        protected virtual RectangleF GetBRect()
        {
            return RectangleF.Empty;
        }

        /// <summary>Clears the box of this node and of its ancestors, whose boxes contain it.</summary>
        public void InvalidateBoundingRect()
        {
            RenderingNode node = this;
            while (node != null)
            {
                node._boundingRectValid = false;
                node = node._parentNode;
            }
        }

        /// <summary>Clears the cached transform of this node and of the nodes below it.</summary>
        public void InvalidateCTMTransformMatrix()
        {
            _ctmTransformMatrix = null;
            foreach (RenderingNode child in _childNodesList)
            {
                child.InvalidateCTMTransformMatrix();
            }
            InvalidateBoundingRect();
        }

        public void SetChildNode(RenderingNode child)
        {
            if (child == null)
            {
                return;
            }
            child._parentNode = this;
            _childNodesList.Add(child);
            InvalidateBoundingRect();
        }

        public void RemoveChildNode(RenderingNode child)
        {
            if (child == null)
            {
                return;
            }
            if (_childNodesList.Remove(child))
            {
                child._parentNode = null;
                InvalidateBoundingRect();
                return;
            }
            foreach (RenderingNode node in _childNodesList)
            {
                node.RemoveChildNode(child);
            }
        }

        public RenderingNode GetRoot()
        {
            RenderingNode node = this;
            while (node._parentNode != null)
            {
                node = node._parentNode;
            }
            return node;
        }

        /// <summary>The node of this node's tree that was built for the given element.</summary>
        public RenderingNode GetGraphNodeByDomLink(ISvgElement element)
        {
            if (element == null)
            {
                return null;
            }
            return GetRoot().FindByDomLink(element);
        }

        private RenderingNode FindByDomLink(ISvgElement element)
        {
            if (ReferenceEquals(_domNode, element))
            {
                return this;
            }
            foreach (RenderingNode child in _childNodesList)
            {
                RenderingNode found = child.FindByDomLink(element);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public virtual Matrix GetTransform()
        {
            return new Matrix();
        }

        public virtual GraphicsPath GetGraphicsPath()
        {
            return null;
        }

        public virtual void Invalidate()
        {
            InvalidateBoundingRect();
        }

        public virtual void SetAttributesFromDom<T>(T svgEl)
        {
        }

        public virtual void UpdateDomElement(ISvgElement pNode)
        {
        }

        public virtual void AttributeChange(object src, XmlNodeChangedEventArgs args)
        {
        }

        public virtual void NodeChange(object src, XmlNodeChangedEventArgs args)
        {
        }

        /// <summary>Prepares the canvas for this node (state, transform, clip).</summary>
        public virtual void BeforeRender(ISvgRenderer renderer)
        {
        }

        /// <summary>
        /// Draws the node between BeforeRender and AfterRender: containers draw their children,
        /// shapes their outline.
        /// </summary>
        public virtual void Render(ISvgRenderer renderer)
        {
            BeforeRender(renderer);
            try
            {
                DrawNode(renderer);
            }
            finally
            {
                AfterRender(renderer);
            }
        }

        /// <summary>What Render draws; by default the children, in document order.</summary>
        protected virtual void DrawNode(ISvgRenderer renderer)
        {
            RenderChildren(renderer);
        }

        /// <summary>Undoes what BeforeRender set.</summary>
        public virtual void AfterRender(ISvgRenderer renderer)
        {
        }

        /// <summary>Renders each child in turn, for nodes that draw their children themselves.</summary>
        protected void RenderChildren(ISvgRenderer renderer)
        {
            foreach (RenderingNode child in _childNodesList.ToArray())
            {
                renderer.Render(child);
            }
        }
    }
}

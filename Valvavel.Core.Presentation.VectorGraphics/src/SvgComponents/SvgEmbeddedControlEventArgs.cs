/*
 * Holds event data that pairs an SVG DOM element with its rendering node and with the Windows
 * Forms control embedded for it. SvgEmbeddedControlInfo carries the same three values outside an
 * event, and SvgAllEmbeddedControlsEventArgs passes a whole list of them at once. None of the
 * properties validate their values.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    using System;
	using System.Collections.Generic;
    using System.Windows.Forms;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
    
    public class SvgEmbeddedControlEventArgs: EventArgs
    {
        private SvgElement _domElem;
        private Control _embeddedControl;
        private RenderingNode _graphNode;

        public SvgElement DomElem
        {
            get
            {
                return this._domElem;
            }

            set
            {
                this._domElem = value;
            }
        }

        public Control EmbeddedControl
        {
            get
            {
                return this._embeddedControl;
            }

            set
            {
                this._embeddedControl = value;
            }
        }

        public RenderingNode GraphicsNode
        {
            get
            {
                return this._graphNode;
            }

            set
            {
                this._graphNode = value;
            }
        }
    }

    /// <summary>
    /// Has the same three members as SvgEmbeddedControlEventArgs but does not derive from
    /// EventArgs, so it serves as a plain entry in the list below.
    /// </summary>
    public class SvgEmbeddedControlInfo
    {
        private SvgElement _domElem;
        private RenderingNode _graphNode;
        private Control _embeddedControl;

        public SvgElement DomElem
        {
            get
            {
                return this._domElem;
            }

            set
            {
                this._domElem = value;
            }
        }

        public Control EmbeddedControl
        {
            get
            {
                return this._embeddedControl;
            }

            set
            {
                this._embeddedControl = value;
            }
        }

        public RenderingNode GraphicsNode
        {
            get
            {
                return this._graphNode;
            }

            set
            {
                this._graphNode = value;
            }
        }
    }

    public class SvgAllEmbeddedControlsEventArgs : EventArgs
    {
        /// <summary>
        /// Starts as an empty list rather than null. The getter returns the list itself, so callers
        /// add entries directly, and the setter can replace it, null included.
        /// </summary>
        private List<SvgEmbeddedControlInfo> _controlInfo = new List<SvgEmbeddedControlInfo>();
        public List<SvgEmbeddedControlInfo> ControlsListInfo
        {
            get
            {
                return this._controlInfo;
            }

            set
            {
                this._controlInfo = value;
            }
        }
    }
}

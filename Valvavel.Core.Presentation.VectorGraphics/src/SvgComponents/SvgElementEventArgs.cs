/*
 * Carries an SVG DOM element and its matching GraphicsNode as event data. Both are plain
 * read-write properties with no validation, so either stays null if the code raising the event
 * leaves it unset.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    using System;
    using System.Windows.Forms;
    using System.Xml.XPath;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;

    public class SvgElementEventArgs: EventArgs
    {
        private SvgElement _domElem;
        private GraphicsNode _graphElem;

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

        public GraphicsNode GraphElem
        {
            get
            {
                return this._graphElem;
            }

            set
            {
                this._graphElem = value;
            }
        }
    }
}

using System;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    /// <summary>
    /// The window a document is shown in: the document and the renderer that draws it.
    /// </summary>
    public class SvgWindow
    {
        private SvgDocument _document;
        private Rendering.ISvgRenderer _renderer;

        public SvgWindow()
        {
        }

        /// <summary>The renderer that draws this window's document.</summary>
        public Rendering.ISvgRenderer Renderer
        {
            get { return _renderer; }
            set { _renderer = value; }
        }

        public SvgDocument Document
        {
            get { return _document; }
            set { _document = value; }
        }
    }
}

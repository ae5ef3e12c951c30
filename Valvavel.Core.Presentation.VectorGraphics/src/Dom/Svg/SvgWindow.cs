using System;
using System.IO;
using System.Windows.Forms;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Views;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    public interface ISvgWindow : IAbstractView
    {
        new ISvgDocument Document { get; }
        long InnerWidth { get; }
        long InnerHeight { get; }
        string Src { get; set; }
        void Alert(string message);
    }

    /// <summary>
    /// The window a document is shown in: the document and the renderer that draws it, and the
    /// control (if any) that shows it.
    /// </summary>
    public class SvgWindow : ISvgWindow
    {
        private SvgDocument _document;
        private Rendering.ISvgRenderer _renderer;
        private Control _control;
        private long _innerWidth;
        private long _innerHeight;
        private bool _isScrollable;

        public SvgWindow()
        {
        }

        /// <summary>A window shown in a control; its size is the control's client size.</summary>
        public SvgWindow(Control control, Rendering.ISvgRenderer renderer)
        {
            _control = control;
            _renderer = renderer;
            Renderer.Gdi.GdiRenderer gdiRenderer = renderer as Renderer.Gdi.GdiRenderer;
            if (gdiRenderer != null)
            {
                gdiRenderer.Window = this;
            }
            _innerWidth = control.ClientSize.Width;
            _innerHeight = control.ClientSize.Height;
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

        ISvgDocument ISvgWindow.Document
        {
            get { return _document; }
        }

        IDocumentView IAbstractView.Document
        {
            get { return _document; }
        }

        /// <summary>The address of the document; setting it loads the document from there.</summary>
        public string Src
        {
            get { return _document == null ? string.Empty : _document.Url; }
            set
            {
                SvgDocument document = new SvgDocument(this);
                document.Load(value);
            }
        }

        public void LoadDocumentFromStream(Stream stream)
        {
            SvgDocument document = new SvgDocument(this);
            document.Load(stream);
        }

        public SvgDocument CreateEmptySvgDocument()
        {
            return new SvgDocument(this);
        }

        public long InnerWidth
        {
            get { return _innerWidth; }
        }

        public long InnerHeight
        {
            get { return _innerHeight; }
        }

        public bool IsScrollable
        {
            get { return _isScrollable; }
            set { _isScrollable = value; }
        }

        public void Resize(int innerWidth, int innerHeight)
        {
            _innerWidth = innerWidth;
            _innerHeight = innerHeight;
        }

        /// <summary>Shows a message to the user (a script's alert).</summary>
        public void Alert(string message)
        {
            MessageBox.Show(message);
        }
    }
}

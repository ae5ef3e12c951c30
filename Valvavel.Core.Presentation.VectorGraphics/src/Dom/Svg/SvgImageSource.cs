using System;
using System.Drawing;
using System.IO;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    /// <summary>
    /// What an image reference (xlink:href of image and feImage) points to: a raster picture
    /// (a file or a base64 data: URI) or another SVG document, shown in a window of its own.
    /// </summary>
    internal class SvgImageSource
    {
        private readonly SvgElement _element;

        public SvgImageSource(SvgElement element)
        {
            _element = element;
        }

        private string Href
        {
            get { return _element.GetAttribute("xlink:href").Trim(); }
        }

        /// <summary>
        /// True for a data: URI of type image/svg+xml, or for a reference whose path ends in .svg
        /// or .svgz in any case once any #fragment is cut off. The data: prefix itself is matched
        /// case-sensitively.
        /// </summary>
        public bool IsSvgImage
        {
            get
            {
                string href = Href;
                if (href.StartsWith("data:"))
                {
                    return href.StartsWith("data:image/svg+xml");
                }
                string path = href;
                int hash = path.IndexOf('#');
                if (hash >= 0) path = path.Substring(0, hash);
                return path.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)
                    || path.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase);
            }
        }

        private Stream Open()
        {
            string href = Href;
            if (href.StartsWith("data:"))
            {
                int comma = href.IndexOf(',');
                if (comma < 0)
                {
                    return null;
                }
                // The header is the text between "data:" and the first comma, e.g.
                // "image/png;base64". Only a trailing ;base64 selects base64; any other data is
                // percent-decoded and read as UTF-8.
                string header = href.Substring(5, comma - 5);
                string data = href.Substring(comma + 1);
                byte[] bytes = header.EndsWith(";base64")
                    ? Convert.FromBase64String(data)
                    : System.Text.Encoding.UTF8.GetBytes(Uri.UnescapeDataString(data));
                return new MemoryStream(bytes);
            }
            Uri uri;
            // Only local files are opened. A reference that does not resolve to an existing file
            // gives null.
            if (!Uri.TryCreate(_element.ResolveUri(href), UriKind.Absolute, out uri) || !uri.IsFile || !File.Exists(uri.LocalPath))
            {
                return null;
            }
            return File.OpenRead(uri.LocalPath);
        }

        /// <summary>The raster picture, or null when it cannot be read.</summary>
        public Bitmap Bitmap
        {
            get
            {
                try
                {
                    using (Stream stream = Open())
                    {
                        if (stream == null)
                        {
                            return null;
                        }
                        using (Image image = Image.FromStream(stream))
                        {
                            // Copying into a new Bitmap lets the stream and the decoded Image be
                            // disposed. An Image read from a stream otherwise needs that stream to
                            // stay open.
                            return new Bitmap(image);
                        }
                    }
                }
                catch (ArgumentException)
                {
                    return null;
                }
                catch (FormatException)
                {
                    return null;
                }
            }
        }

        /// <summary>A window holding the referenced SVG document.</summary>
        public SvgWindow SvgWindow
        {
            get
            {
                SvgWindow window = new SvgWindow();
                SvgDocument document = new SvgDocument(window);
                using (Stream stream = Open())
                {
                    // With nothing to read, the window is still returned, holding an empty
                    // document.
                    if (stream != null)
                    {
                        document.Load(stream);
                    }
                }
                return window;
            }
        }
    }
}

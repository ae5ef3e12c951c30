/*
 * Builds and caches, in one static dictionary, the fonts a document defines with its own font
 * elements, keyed by each font-face's font-family. GetInternalFonts fills the cache on its first
 * call and returns that same dictionary on later calls, whatever document is passed, until
 * ClearInternalFonts sets it back to null.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using System.Xml;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Font
{
    /// <summary>
    /// This class will handle internal font replacement.
    /// </summary>
    [Serializable()]
    public class InternalFontCollection
    {
        protected InternalFontCollection()
        { }

        /// <summary>
        /// Shared by every caller; it stays null until a document with font faces has been read.
        /// </summary>
        private static Dictionary<string, SvgFont> _internalFonts;

        private static void GetDocumentFonts(SvgDocument doc)
        {
            // With no font faces the cache stays null, so GetInternalFonts returns null and
            // repeats this check on its next call.
            if (doc.FontFaceCount > 0)
            {
                _internalFonts = new Dictionary<string, SvgFont>();
                foreach (XmlElement el in doc.GetElementsByTagName("font-face"))
                {
                    if (el.ParentNode is SvgFontElement)
                    {
                        string id = el.GetAttribute("font-family");
                        // A renderer is created and disposed for each font-face, only to turn the
                        // parent font element into a rendering node.
                        using (GdiRenderer r = new GdiRenderer())
                        {
                            SvgFont newFont = r.GetRenderingNode(el.ParentNode as ISvgElement) as SvgFont;
                            if (newFont != null)
                            {
                                newFont.SetAttributesFromDom<SvgFontElement>((SvgFontElement)(el.ParentNode));
                                // The key is the font-family text; a repeated family name keeps
                                // the first font, and an empty name is stored under "".
                                if (!_internalFonts.ContainsKey(id))
                                    _internalFonts.Add(id, newFont);
                            }
                        }
                    }
                }
            }
        }

        public static Dictionary<string, SvgFont> GetInternalFonts(SvgDocument doc)
        {
            if (_internalFonts == null)
                GetDocumentFonts(doc);
            return _internalFonts;
        }

        public static void ClearInternalFonts()
        {
            _internalFonts = null;
        }
    }
}

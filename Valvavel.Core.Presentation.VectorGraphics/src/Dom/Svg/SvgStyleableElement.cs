using System;
using System.Collections.Generic;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Svg
{
    /// <summary>
    /// An element with style: a property comes from the style attribute, then from the
    /// presentation attribute of that name, then (for inherited properties) from the parent, and
    /// last from the property's initial value.
    /// </summary>
    public interface ISvgStylable
    {
        ISvgAnimatedString ClassName { get; }
        ICssStyleDeclaration Style { get; }
        ICssValue GetPresentationAttribute(string name);
    }

    public interface ISvgExternalResourcesRequired
    {
        SvgAnimatedBoolean ExternalResourcesRequired { get; }
    }

    public class SvgStyleableElement : SvgElement, ISvgStylable
    {
        /// <summary>Properties that inherit, with their initial values.</summary>
        private static readonly Dictionary<string, string> _inherited = new Dictionary<string, string>
        {
            { "fill", "black" }, { "fill-opacity", "1" }, { "fill-rule", "nonzero" },
            { "stroke", "none" }, { "stroke-opacity", "1" }, { "stroke-width", "1" },
            { "stroke-linecap", "butt" }, { "stroke-linejoin", "miter" }, { "stroke-miterlimit", "4" },
            { "stroke-dasharray", "none" }, { "stroke-dashoffset", "0" },
            { "color", "black" }, { "clip-rule", "nonzero" }, { "color-rendering", "auto" },
            { "color-interpolation", "sRGB" }, { "visibility", "visible" },
            { "font-family", "Arial" }, { "font-size", "12" }, { "font-style", "normal" },
            { "font-weight", "normal" }, { "font-variant", "normal" }, { "letter-spacing", "normal" },
            { "word-spacing", "normal" }, { "text-anchor", "start" }, { "direction", "ltr" },
            { "writing-mode", "lr-tb" }, { "glyph-orientation-vertical", "auto" },
            { "glyph-orientation-horizontal", "0deg" }, { "kerning", "auto" },
            { "marker-start", "none" }, { "marker-mid", "none" }, { "marker-end", "none" },
            { "shape-rendering", "auto" }, { "text-rendering", "auto" }, { "image-rendering", "auto" },
            { "pointer-events", "visiblePainted" }, { "cursor", "auto" }
        };

        /// <summary>Properties that do not inherit, with their initial values.</summary>
        private static readonly Dictionary<string, string> _notInherited = new Dictionary<string, string>
        {
            { "opacity", "1" }, { "display", "inline" }, { "clip-path", "none" }, { "filter", "none" },
            { "mask", "none" }, { "stop-color", "black" }, { "stop-opacity", "1" },
            { "text-decoration", "none" }, { "baseline-shift", "baseline" }
        };

        private ComputedStyle _computedStyle;

        public SvgStyleableElement(string prefix, string localname, string ns, SvgDocument doc)
            : base(prefix, localname, ns, doc)
        {
        }

        /// <summary>The declarations of this element's style attribute.</summary>
        public ICssStyleDeclaration Style
        {
            // Parsed afresh from the current attribute text on every call.
            get { return new CssStyleDeclaration(GetAttribute("style")); }
        }

        /// <summary>The element's class attribute.</summary>
        public ISvgAnimatedString ClassName
        {
            get { return new SvgAnimatedString(this, "class", null); }
        }

        /// <summary>The value of the presentation attribute of that name, or null when it is not set.</summary>
        public ICssValue GetPresentationAttribute(string name)
        {
            // Surrounding white space is trimmed, as in GetPropertyValue.
            return HasAttribute(name) ? new CssValue(GetAttribute(name).Trim()) : null;
        }

        public ICssStyleDeclaration GetComputedStyle(string pseudoElt)
        {
            // The cached object holds no values. Each lookup goes through GetPropertyValue, so it
            // follows later changes to attributes and sheets.
            if (_computedStyle == null)
            {
                _computedStyle = new ComputedStyle(this);
            }
            return _computedStyle;
        }

        /// <summary>True unless the element or one above it is hidden or not displayed.</summary>
        public bool SvgVisible
        {
            get
            {
                // display does not inherit, so every styleable ancestor is checked. visibility
                // inherits through GetPropertyValue, so this element alone decides it. The walk
                // stops at the first ancestor that is not styleable.
                for (SvgStyleableElement el = this; el != null; el = el.ParentNode as SvgStyleableElement)
                {
                    if (el.GetPropertyValue("display") == "none")
                    {
                        return false;
                    }
                }
                return GetPropertyValue("visibility") == "visible";
            }
        }

        /// <summary>
        /// The cascade: the style attribute, the document's style sheets, the presentation
        /// attribute, the user's style sheet, the user agent's; then inheritance.
        /// </summary>
        public string GetPropertyValue(string name)
        {
            Css.CssXmlDocument cssDocument = OwnerDocument;
            string value = Style.GetPropertyValue(name);
            if (value.Length == 0 && cssDocument != null)
            {
                value = cssDocument.GetCascadedValue(this, name, Css.CssStyleSheetType.Author);
            }
            // An "inherit" from the style attribute or an author sheet skips the presentation
            // attribute and the user and user agent sheets, and goes straight to the parent.
            if (value.Length > 0 && value != "inherit")
            {
                return value;
            }
            if (value.Length == 0 && HasAttribute(name))
            {
                value = GetAttribute(name).Trim();
                // A presentation attribute of "inherit" likewise skips the user sheets below,
                // because value is no longer empty.
                if (value != "inherit")
                {
                    return value;
                }
            }
            if (value.Length == 0 && cssDocument != null)
            {
                value = cssDocument.GetCascadedValue(this, name, Css.CssStyleSheetType.User);
                if (value.Length == 0)
                {
                    value = cssDocument.GetCascadedValue(this, name, Css.CssStyleSheetType.UserAgent);
                }
                if (value.Length > 0 && value != "inherit")
                {
                    return value;
                }
            }
            // An inherited property with a styleable parent always takes the parent's value here.
            // So the initial values below are reached only at the top of the styleable chain, or
            // for properties that do not inherit. Each lookup recurses once per styleable
            // ancestor.
            bool inherits = _inherited.ContainsKey(name);
            if (inherits || value == "inherit")
            {
                SvgStyleableElement parent = this.ParentNode as SvgStyleableElement;
                if (parent != null)
                {
                    return parent.GetPropertyValue(name);
                }
            }
            string initial;
            if (_inherited.TryGetValue(name, out initial) || _notInherited.TryGetValue(name, out initial))
            {
                return initial;
            }
            // A property unknown here and declared nowhere gives an empty string, not null.
            return string.Empty;
        }

        private sealed class ComputedStyle : ICssStyleDeclaration
        {
            private readonly SvgStyleableElement _element;

            public ComputedStyle(SvgStyleableElement element)
            {
                _element = element;
            }

            public string GetPropertyValue(string propertyName)
            {
                return _element.GetPropertyValue(propertyName);
            }
        }
    }

    /// <summary>An element that can carry a transform attribute.</summary>
    public class SvgTransformableElement : SvgStyleableElement
    {
        public SvgTransformableElement(string prefix, string localname, string ns, SvgDocument doc)
            : base(prefix, localname, ns, doc)
        {
        }
    }
}

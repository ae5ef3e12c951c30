using System;
using System.Collections.Generic;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Css
{
    public interface ICssValue
    {
        string CssText { get; }
    }

    /// <summary>A property's value as written.</summary>
    public class CssValue : ICssValue
    {
        private readonly string _cssText;

        public CssValue(string cssText)
        {
            _cssText = cssText;
        }

        public string CssText
        {
            get { return _cssText; }
        }
    }

    public interface ICssStyleDeclaration
    {
        string GetPropertyValue(string propertyName);
    }

    /// <summary>
    /// The declarations of a style attribute ("name:value;name:value").
    /// </summary>
    public class CssStyleDeclaration : ICssStyleDeclaration
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public CssStyleDeclaration(string cssText)
        {
            if (string.IsNullOrEmpty(cssText))
            {
                return;
            }
            foreach (string declaration in cssText.Split(';'))
            {
                int sepPos = declaration.IndexOf(':');
                // A piece with no colon, or one that starts with it and so has no name, is
                // skipped. So is the empty piece after a trailing semicolon.
                if (sepPos > 0)
                {
                    string name = declaration.Substring(0, sepPos).Trim();
                    string value = declaration.Substring(sepPos + 1).Trim();
                    // The !important flag is dropped and gives no extra weight: "fill: red
                    // !important" stores "red".
                    if (value.EndsWith("!important"))
                    {
                        value = value.Substring(0, value.Length - "!important".Length).Trim();
                    }
                    // A repeated name keeps its last value.
                    _properties[name] = value;
                }
            }
        }

        public string GetPropertyValue(string propertyName)
        {
            string value;
            // An unset property gives "" rather than null, and callers test for it by length.
            return _properties.TryGetValue(propertyName, out value) ? value : string.Empty;
        }
    }
}

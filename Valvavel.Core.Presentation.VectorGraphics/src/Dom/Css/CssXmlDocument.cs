using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Net;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom.Css
{
    public enum CssStyleSheetType { UserAgent, User, Author }

    public interface ICssRule
    {
        string CssText { get; }
    }

    public interface ICssRuleList
    {
        ICssRule this[ulong index] { get; }
        ulong Length { get; }
    }

    /// <summary>One rule: a selector list, the media it is for (empty: all) and its declarations.</summary>
    public class CssStyleRule : ICssRule
    {
        private readonly string _selectorText;
        private readonly string _media;
        private readonly CssStyleDeclaration _style;
        private readonly string _declarations;

        public CssStyleRule(string selectorText, string declarations, string media)
        {
            _selectorText = selectorText.Trim();
            _declarations = declarations.Trim();
            _media = media;
            // This parses the untrimmed text; CssStyleDeclaration trims each name and value
            // itself.
            _style = new CssStyleDeclaration(declarations);
        }

        public string SelectorText { get { return _selectorText; } }
        public string Media { get { return _media; } }
        public ICssStyleDeclaration Style { get { return _style; } }
        public string CssText { get { return _selectorText + " { " + _declarations + " }"; } }
    }

    public class CssRuleList : List<ICssRule>, ICssRuleList
    {
        public ICssRule this[ulong index]
        {
            // An index past the end gives null instead of throwing. Any index below Count fits in
            // an int.
            get { return index < (ulong)Count ? this[(int)index] : null; }
        }

        public ulong Length
        {
            get { return (ulong)Count; }
        }
    }

    /// <summary>A style sheet read from CSS text: style rules, the rules of @media blocks.</summary>
    public class CssStyleSheet
    {
        /// <summary>
        /// Comments are removed before rules are matched, so braces or semicolons inside a comment
        /// never split a rule.
        /// </summary>
        private static readonly Regex Comments = new Regex(@"/\*.*?\*/", RegexOptions.Singleline);
        private static readonly Regex Rules = new Regex(@"@media\s+(?<media>[^{]+)\{(?<inner>(?:[^{}]*\{[^{}]*\})*)\s*\}|@[^{;]*;|(?<sel>[^{}@]+)\{(?<decl>[^{}]*)\}", RegexOptions.Singleline);
        private static readonly Regex InnerRules = new Regex(@"(?<sel>[^{}]+)\{(?<decl>[^{}]*)\}", RegexOptions.Singleline);

        private readonly CssStyleSheetType _origin;
        private readonly CssRuleList _cssRules = new CssRuleList();

        public CssStyleSheet(string cssText, CssStyleSheetType origin)
        {
            _origin = origin;
            // Null text gives an empty sheet.
            foreach (Match m in Rules.Matches(Comments.Replace(cssText ?? string.Empty, string.Empty)))
            {
                if (m.Groups["media"].Success)
                {
                    foreach (Match inner in InnerRules.Matches(m.Groups["inner"].Value))
                    {
                        // Rules inside @media keep the trimmed medium list for MediaMatches.
                        _cssRules.Add(new CssStyleRule(inner.Groups["sel"].Value, inner.Groups["decl"].Value, m.Groups["media"].Value.Trim()));
                    }
                }
                else if (m.Groups["sel"].Success)
                {
                    // Empty media means the rule applies to every medium.
                    _cssRules.Add(new CssStyleRule(m.Groups["sel"].Value, m.Groups["decl"].Value, string.Empty));
                }
            }
        }

        /// <summary>Reads a style sheet from a URI (a file, or a web server).</summary>
        public static CssStyleSheet Load(string absoluteUri, CssStyleSheetType origin)
        {
            // A relative URI throws in the Uri constructor, and a failed request throws out of
            // here. The response and reader are disposed once the text is read and parsed.
            ExtendedHttpWebRequestCreator creator = new ExtendedHttpWebRequestCreator();
            using (System.Net.WebResponse response = creator.Create(new Uri(absoluteUri)).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return new CssStyleSheet(reader.ReadToEnd(), origin);
            }
        }

        public CssStyleSheetType Origin { get { return _origin; } }
        public ICssRuleList CssRules { get { return _cssRules; } }

        /// <summary>The value the sheet's rules give the property on the element; the most specific, last rule wins.</summary>
        public string GetPropertyValue(XmlElement element, string propertyName, bool printMedia)
        {
            string value = string.Empty;
            // Starting at -1 lets a match of specificity 0 (such as "*") still win.
            int bestSpecificity = -1;
            // Rules are visited in source order. With >=, a later rule of equal specificity
            // replaces an earlier one.
            foreach (CssStyleRule rule in _cssRules)
            {
                if (!MediaMatches(rule.Media, printMedia))
                {
                    continue;
                }
                string ruleValue = rule.Style.GetPropertyValue(propertyName);
                // A rule that does not set the property cannot win, however specific its selector
                // is.
                if (ruleValue.Length == 0)
                {
                    continue;
                }
                // Each selector in a comma group is matched and weighed on its own.
                foreach (string selector in rule.SelectorText.Split(','))
                {
                    int specificity;
                    if (CssSelector.Matches(selector.Trim(), element, out specificity) && specificity >= bestSpecificity)
                    {
                        bestSpecificity = specificity;
                        value = ruleValue;
                    }
                }
            }
            return value;
        }

        private static bool MediaMatches(string media, bool printMedia)
        {
            // An empty media list means all media.
            if (media.Length == 0)
            {
                return true;
            }
            foreach (string medium in media.Split(','))
            {
                string m = medium.Trim().ToLowerInvariant();
                // Matching ignores case. Only all, print and screen are known, so a rule for
                // another medium never applies.
                if (m == "all" || m == (printMedia ? "print" : "screen"))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Simple selectors (type, *, #id, .class, [attr], [attr=value]) joined by descendant (space)
    /// and child (&gt;) combinators.
    /// </summary>
    internal static class CssSelector
    {
        /// <summary>
        /// A compound is an optional type or *, followed by any run of #id, .class, [attr] or
        /// [attr=value]. Pseudo-classes and any other syntax fail the match.
        /// </summary>
        private static readonly Regex Part = new Regex(@"^(?<type>\*|[\w-]+)?(?<rest>(?:#[\w-]+|\.[\w-]+|\[[\w:-]+(?:=""?[^\]""]*""?)?\])*)$");
        private static readonly Regex Qualifier = new Regex(@"#(?<id>[\w-]+)|\.(?<cls>[\w-]+)|\[(?<attr>[\w:-]+)(?:=""?(?<val>[^\]""]*)""?)?\]");

        public static bool Matches(string selector, XmlElement element, out int specificity)
        {
            specificity = 0;
            // '>' is padded with spaces so "a>b" splits into "a", ">", "b", the same as "a > b".
            List<string> tokens = new List<string>(Regex.Split(selector.Replace(">", " > "), @"\s+"));
            tokens.RemoveAll(t => t.Length == 0);
            if (tokens.Count == 0)
            {
                return false;
            }
            // Specificity is summed over all compounds: 100 per id, 10 per class or attribute, and
            // 1 per type other than *. For example, "g#a .b rect" gives 1 + 100 + 10 + 1 = 112.
            foreach (string token in tokens)
            {
                if (token != ">")
                {
                    Match m = Part.Match(token);
                    // One compound the pattern rejects makes the whole selector fail.
                    if (!m.Success)
                    {
                        return false;
                    }
                    foreach (Match q in Qualifier.Matches(m.Groups["rest"].Value))
                    {
                        specificity += q.Groups["id"].Success ? 100 : 10;
                    }
                    if (m.Groups["type"].Success && m.Groups["type"].Value != "*")
                    {
                        specificity += 1;
                    }
                }
            }
            // Matching runs right to left, so the last compound must match the element itself.
            return MatchFrom(tokens, tokens.Count - 1, element);
        }

        private static bool MatchFrom(List<string> tokens, int index, XmlElement element)
        {
            if (!MatchesSimple(tokens[index], element))
            {
                return false;
            }
            if (index == 0)
            {
                return true;
            }
            // A '>' before this compound means the direct parent must match the next compound. A
            // space lets any ancestor match.
            bool child = tokens[index - 1] == ">";
            int next = child ? index - 2 : index - 1;
            // A selector that starts with '>' has no compound before it and fails.
            if (next < 0)
            {
                return false;
            }
            // A parent that is not an element, such as the document node, ends the walk.
            for (XmlElement ancestor = element.ParentNode as XmlElement; ancestor != null; ancestor = ancestor.ParentNode as XmlElement)
            {
                // The nearest ancestor is tried first. If the rest of the selector fails from
                // there, farther ancestors are tried.
                if (MatchFrom(tokens, next, ancestor))
                {
                    return true;
                }
                // A child combinator only ever tries the direct parent.
                if (child)
                {
                    return false;
                }
            }
            return false;
        }

        private static bool MatchesSimple(string token, XmlElement element)
        {
            // Tokens reach here only after Matches has accepted them with Part, so this match
            // succeeds.
            Match m = Part.Match(token);
            // The type is compared with the local name, with case and without namespace.
            if (m.Groups["type"].Success && m.Groups["type"].Value != "*" && m.Groups["type"].Value != element.LocalName)
            {
                return false;
            }
            foreach (Match q in Qualifier.Matches(m.Groups["rest"].Value))
            {
                if (q.Groups["id"].Success && element.GetAttribute("id") != q.Groups["id"].Value)
                {
                    return false;
                }
                // class is split on spaces and tabs only. A missing class attribute gives "" and
                // so never matches.
                if (q.Groups["cls"].Success && Array.IndexOf(element.GetAttribute("class").Split(' ', '\t'), q.Groups["cls"].Value) < 0)
                {
                    return false;
                }
                // [attr] needs the attribute to be present. [attr=value] also needs an exact,
                // case-sensitive match.
                if (q.Groups["attr"].Success && (!element.HasAttribute(q.Groups["attr"].Value) ||
                    (q.Groups["val"].Success && element.GetAttribute(q.Groups["attr"].Value) != q.Groups["val"].Value)))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// An XML document with CSS: the user agent's and the user's style sheets and the document's
    /// own style elements, read in the order of the cascade.
    /// </summary>
    public class CssXmlDocument : XmlDocument
    {
        private CssStyleSheet _userAgentStyleSheet;
        private CssStyleSheet _userStyleSheet;
        private List<CssStyleSheet> _styleSheets;
        private bool _printMode;

        public CssXmlDocument()
        {
            // Any change to the tree drops the cached sheet list, so the next read of StyleSheets
            // rebuilds it from the current style elements.
            this.NodeInserted += delegate { _styleSheets = null; };
            this.NodeRemoved += delegate { _styleSheets = null; };
            this.NodeChanged += delegate { _styleSheets = null; };
        }

        /// <summary>While true, the style sheets' print media rules apply instead of the screen ones.</summary>
        public bool PrintMode
        {
            get { return _printMode; }
            // The new value applies from the next lookup, because nothing is cached per mode.
            set { _printMode = value; }
        }

        public void SetUserAgentStyleSheet(string href)
        {
            // This loads synchronously. If the load throws, the earlier sheet stays in place.
            _userAgentStyleSheet = CssStyleSheet.Load(href, CssStyleSheetType.UserAgent);
        }

        public void SetUserStyleSheet(string href)
        {
            _userStyleSheet = CssStyleSheet.Load(href, CssStyleSheetType.User);
        }

        /// <summary>The document's style sheets: its style elements of type text/css.</summary>
        public IList<CssStyleSheet> StyleSheets
        {
            get
            {
                List<CssStyleSheet> sheets = _styleSheets;
                if (sheets == null)
                {
                    sheets = new List<CssStyleSheet>();
                    // Only style elements in the SVG namespace count, and they are read in
                    // document order.
                    foreach (XmlElement style in GetElementsByTagName("style", "http://www.w3.org/2000/svg"))
                    {
                        string type = style.GetAttribute("type");
                        // A style element with no type is taken as CSS.
                        if (type.Length == 0 || type == "text/css")
                        {
                            sheets.Add(new CssStyleSheet(style.InnerText, CssStyleSheetType.Author));
                        }
                    }
                    _styleSheets = sheets;
                }
                return sheets;
            }
        }

        /// <summary>The value the style sheets of one origin give the property on the element, or "".</summary>
        public string GetCascadedValue(XmlElement element, string propertyName, CssStyleSheetType origin)
        {
            // Each origin is looked up on its own. Weighing one origin against another is left to
            // the caller.
            switch (origin)
            {
                case CssStyleSheetType.UserAgent:
                    // With no sheet set for this origin, the result is "".
                    return _userAgentStyleSheet == null ? string.Empty : _userAgentStyleSheet.GetPropertyValue(element, propertyName, _printMode);
                case CssStyleSheetType.User:
                    return _userStyleSheet == null ? string.Empty : _userStyleSheet.GetPropertyValue(element, propertyName, _printMode);
                default:
                    string value = string.Empty;
                    // The last author sheet that sets the property wins, whatever the specificity
                    // in earlier sheets.
                    foreach (CssStyleSheet sheet in StyleSheets)
                    {
                        string sheetValue = sheet.GetPropertyValue(element, propertyName, _printMode);
                        if (sheetValue.Length > 0)
                        {
                            value = sheetValue;
                        }
                    }
                    return value;
            }
        }
    }
}

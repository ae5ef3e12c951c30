/*
 * Turns an SVG font element and its children into rendering nodes and produces scaled glyph
 * outlines for GDI+. SvgFont.SetAttributesFromDom reads the font metrics, creates one
 * SvgGlyphObject per glyph child keyed by its unicode text, and collects the missing-glyph
 * fallbacks and the font-face. It must run before GetGlyphPath, which reads FontFace.UnitsPerEm
 * without a null check. GetGlyph picks a glyph or the first fallback, and GetGlyphPath takes a
 * per-character cached copy of that glyph's outline and scales it from font units to the requested
 * size. Each glyph builds its outline once from its path segments, flips it vertically and hands
 * out clones.
 */
using Valvavel.Core.Presentation.VectorGraphics;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;


namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Font {

    /// <summary>
    /// Holds one font's glyph table plus a cache of glyph outlines keyed by the character string.
    /// It answers glyph lookups and scaled outline requests from text rendering code.
    /// </summary>
    [Serializable()]
    public class SvgFont : GDIPathGraphicsNode {
        /// <summary>
        /// The constructor resets all six metrics to int.MinValue, which marks them as unset.
        /// SetAttributesFromDom overwrites only the metrics whose property is present.
        /// </summary>
        private int _horiz_origin_x = 0;
        private int _horiz_origin_y = 0;
        private int _horiz_adv_x = 0;
        private int _vert_origin_x = 0;
        private int _vert_origin_y = 0;
        private int _vert_adv_y = 0;
        /// <summary>
        /// Keyed by each glyph's unicode attribute; when two glyphs share a key, the first one read
        /// is kept.
        /// </summary>
        private Dictionary<string, SvgGlyphObject> _glyphs = null;
        /// <summary>
        /// Kept in document order, but GetGlyph only ever uses the first entry.
        /// </summary>
        private List<SvgMissingGlyphObject> _missingGlyphs = null;
        private SvgFontFace _fontFace = null;

        /// <summary>
        /// Not serialized, so it is null after deserialization; GetCachedPath recreates it on first
        /// use.
        /// </summary>
        [NonSerialized()]
        private Dictionary<string, GraphicsPath> _glyphsPath = null;
        public SvgFont(string nodeType) : base(nodeType) {
            this._horiz_adv_x = int.MinValue;
            this._horiz_origin_x = int.MinValue;
            this._horiz_origin_y = int.MinValue;
            this._vert_adv_y = int.MinValue;
            this._vert_origin_x = int.MinValue;
            this._vert_origin_y = int.MinValue;

            this._glyphs = new Dictionary<string, SvgGlyphObject>();
            this._missingGlyphs = new List<SvgMissingGlyphObject>();
            this._fontFace = null;
            this._glyphsPath = new Dictionary<string, GraphicsPath>();
        }

        /// <summary>
        /// On a hit, returns a clone of the cached outline, so the caller can transform or dispose
        /// it without changing the cache. On a miss, copies the glyph's outline into one closed
        /// figure, caches a clone and returns the copy. Returns null when the glyph has no outline;
        /// nothing is cached then, so later calls ask the glyph again.
        /// </summary>
        private GraphicsPath GetCachedPath(SvgGlyphObject gl, string ch) {
            GraphicsPath r = null;
            if (this._glyphsPath == null) {
                this._glyphsPath = new Dictionary<string, GraphicsPath>();
            }

            if (this._glyphsPath.ContainsKey(ch)) {
                r = (GraphicsPath)this._glyphsPath[ch].Clone();
            }
            else {
                GraphicsPath path = gl.GetGraphicsPath();
                if (path != null) {
                    GraphicsPath cached = new GraphicsPath();
                    cached.StartFigure();
                    cached.AddPath(path, false);
                    cached.CloseFigure();
                    // SvgGlyphObject.GetGraphicsPath hands out its own clone, so disposing it here
                    // leaves the glyph's internal path intact.
                    path.Dispose();
                    // A separate clone is stored because the returned path is scaled in place by
                    // GetGlyphPath.
                    this._glyphsPath.Add(ch, (GraphicsPath)cached.Clone());
                    r = cached;
                }
            }
            return r;
        }

        [OnSerializing()]
        internal void OnSerializingMethod(StreamingContext context) {
            if (this._glyphsPath == null) {
                this._glyphsPath = new Dictionary<string, GraphicsPath>();
            }
        }

        #region properties

        public int Horiz_origin_x {
            get { return this._horiz_origin_x; }
            set { this._horiz_origin_x = value; }
        }

        public int Horiz_origin_y {
            get { return this._horiz_origin_y; }
            set { this._horiz_origin_y = value; }
        }

        public int Horiz_adv_x {
            get { return this._horiz_adv_x; }
            set { this._horiz_adv_x = value; }
        }

        public int Vert_origin_x {
            get { return this._vert_origin_x; }
            set { this._vert_origin_x = value; }
        }

        public int Vert_origin_y {
            get { return this._vert_origin_y; }
            set { this._vert_origin_y = value; }
        }

        public int Vert_adv_y {
            get { return this._vert_adv_y; }
            set { this._vert_adv_y = value; }
        }

        public Dictionary<string, SvgGlyphObject> Glyphs {
            get { return this._glyphs; }
        }

        public List<SvgMissingGlyphObject> MissingGlyphs {
            get { return this._missingGlyphs; }
        }

        public SvgFontFace FontFace {
            get { return this._fontFace; }
            set { this._fontFace = value; }
        }

        #endregion



        /// <summary>
        /// Returns a new path that the caller owns, or null when gl is null or has no outline.
        /// FontFace is read before the gl check, so a font without a font-face node fails here even
        /// for a null glyph.
        /// </summary>
        public GraphicsPath GetGlyphPath(SvgGlyphObject gl, float GlyphSize, string ch) {
            GraphicsPath r = null;
            int unitsPerEm = FontFace.UnitsPerEm;
            if (gl != null) {
                r = GetCachedPath(gl, ch);
                if (r != null) {
                    float scale = 1.0F;
                    // A units-per-em of 0 falls back to the outline's own height, rounded to an
                    // int. For example, a glyph 700 units tall is then scaled so that its full
                    // height equals GlyphSize.
                    if (unitsPerEm == 0) {
                        unitsPerEm = Convert.ToInt32(r.GetBounds().Height);
                    }
                    // GlyphSize is a float, so this is not integer division. With GlyphSize 12 and
                    // the default 1024 units per em, scale is 0.01171875, and a 512-unit-wide
                    // glyph becomes 6 units wide.
                    scale = GlyphSize / unitsPerEm;

                    using (Matrix m = new Matrix()) {
                        m.Scale(scale, scale);
                        r.Transform(m);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Exact match on the whole unicode string. Otherwise it returns the first missing-glyph
        /// entry, or null when the font has none.
        /// </summary>
        public SvgGlyphObject GetGlyph(string ch) {
            SvgGlyphObject r = null;
            if (this._glyphs.ContainsKey(ch)) {
                r = this._glyphs[ch];
            }
            else {
                if (this._missingGlyphs.Count > 0) {
                    r = this._missingGlyphs[0];
                }
            }
            return r;
        }

        /// <summary>
        /// Adds to the existing glyph and missing-glyph collections rather than replacing them, so
        /// a second call appends the missing glyphs again. Any metric value that is not a whole
        /// number makes Convert.ToInt32 throw.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl) {
            SvgFontElement el = svgEl as SvgFontElement;
            if (el != null) {
                string s = el.GetPropertyValue("horiz-adv-x");
                if (s != "") {
                    this._horiz_adv_x = Convert.ToInt32(s);
                }
                s = el.GetPropertyValue("horiz-origin-x");
                if (s != "") {
                    this._horiz_origin_x = Convert.ToInt32(s);
                }

                s = el.GetPropertyValue("horiz-origin-y");
                if (s != "") {
                    this._horiz_origin_y = Convert.ToInt32(s);
                }
                s = el.GetPropertyValue("vert-adv-y");
                if (s != "") {
                    this._vert_adv_y = Convert.ToInt32(s);
                }

                s = el.GetPropertyValue("vert-origin-y");
                if (s != "") {
                    this._vert_origin_y = Convert.ToInt32(s);
                }
                s = el.GetPropertyValue("vert-origin-x");
                if (s != "") {
                    this._vert_origin_x = Convert.ToInt32(s);
                }

                // These XPath queries use the svg prefix from the owner document's namespace
                // manager and match direct children only.
                System.Xml.XmlNodeList childs = el.SelectNodes("svg:glyph", el.OwnerDocument.NamespaceManager);
                System.Xml.XmlNodeList miss = el.SelectNodes("svg:missing-glyph", el.OwnerDocument.NamespaceManager);
                System.Xml.XmlNode fontF = el.SelectSingleNode("svg:font-face", el.OwnerDocument.NamespaceManager);
                // The renderer serves only as a factory for glyph and font-face nodes and is
                // disposed when the loop ends.
                using (GdiRenderer renderer = new GdiRenderer()) {
                    for (int i = 0; i < childs.Count; i++) {
                        System.Xml.XmlNode child = childs.Item(i);

                        // SetAttributesFromDom must run before the key check, because the glyph's
                        // Unicode is empty until it has been read.
                        SvgGlyphObject glyph = renderer.GetRenderingNode(child as ISvgElement) as SvgGlyphObject;
                        if (glyph != null) {
                            glyph.SetAttributesFromDom(child as SvgGlyphElement);
                            if (!this._glyphs.ContainsKey(glyph.Unicode)) {
                                this._glyphs.Add(glyph.Unicode, glyph);
                            }
                        }
                    }

                    for (int i = 0; i < miss.Count; i++) {
                        System.Xml.XmlNode child = miss.Item(i);

                        SvgMissingGlyphObject glyph = renderer.GetRenderingNode(child as ISvgElement) as SvgMissingGlyphObject;
                        if (glyph != null) {
                            glyph.SetAttributesFromDom(child as SvgMissingGlyphElement);
                            this._missingGlyphs.Add(glyph);

                        }
                    }

                    // _fontFace stays null unless this returns an SvgFontFace. The glyph loop
                    // above does not depend on it.
                    RenderingNode n = renderer.GetRenderingNode(fontF as SvgFontFaceElement);
                    this._fontFace = n as SvgFontFace;
                    if (this._fontFace != null) {
                        this._fontFace.SetAttributesFromDom(fontF as SvgFontFaceElement);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds font-face metrics. Only units-per-em is read from the DOM; every other field keeps its
    /// constructor default of int.MinValue, an empty string or an empty rectangle.
    /// </summary>
    [Serializable()]
    public class SvgFontFace : GDIPathGraphicsNode {
        private string _fontFamily = null;
        private string _fontStyle = null;
        private int _fontWeight = 0;
        private int _fontSize = 0;
        private int _unitsPerEm = 0;
        private int _accentHeight = 0;
        private int _accent = 0;
        private int _deccent = 0;
        private int _width = 0;
        private RectangleF _bbox = RectangleF.Empty;
        private int _underlinePos = 0;
        private int _underlineThickness = 0;

        public SvgFontFace(string nodeType) : base(nodeType) {
            // This default of 1024 applies when the element has no units-per-em. An explicit 0
            // triggers the bounds-height fallback in SvgFont.GetGlyphPath.
            this._unitsPerEm = 1024;
            this._accent = int.MinValue;
            this._accentHeight = int.MinValue;
            this._bbox = RectangleF.Empty;
            this._deccent = int.MinValue;
            this._fontFamily = string.Empty;
            this._fontSize = int.MinValue;
            this._fontStyle = string.Empty;
            this._fontWeight = int.MinValue;
            this._underlinePos = int.MinValue;
            this._underlineThickness = int.MinValue;
            this._width = int.MinValue;
        }

        #region properties

        public string FontFamily {
            get { return this._fontFamily; }
            set { this._fontFamily = value; }
        }

        public string FontStyle {
            get { return this._fontStyle; }
            set { this._fontStyle = value; }
        }

        public int FontWeight {
            get { return this._fontWeight; }
            set { this._fontWeight = value; }
        }

        public int FontSize {
            get { return this._fontSize; }
            set { this._fontSize = value; }
        }

        public int UnitsPerEm {
            get { return this._unitsPerEm; }
            set { this._unitsPerEm = value; }
        }

        public int AccentHeight {
            get { return this._accentHeight; }
            set { this._accentHeight = value; }
        }

        public int Accent {
            get { return this._accent; }
            set { this._accent = value; }
        }

        public int Deccent {
            get { return this._deccent; }
            set { this._deccent = value; }
        }

        public int Width {
            get { return this._width; }
            set { this._width = value; }
        }

        public RectangleF Bbox {
            get { return this._bbox; }
            set { this._bbox = value; }
        }

        public int UnderlinePos {
            get { return this._underlinePos; }
            set { this._underlinePos = value; }
        }

        public int UnderlineThickness {
            get { return this._underlineThickness; }
            set { this._underlineThickness = value; }
        }

        #endregion



        public override void SetAttributesFromDom<T>(T svgEl) {
            SvgFontFaceElement el = svgEl as SvgFontFaceElement;
            if (el != null) {
                string s = el.GetPropertyValue("units-per-em");
                if (s != "") {
                    this._unitsPerEm = Convert.ToInt32(s);
                }
            }
        }
    }

    /// <summary>
    /// A single glyph whose outline comes either from its d attribute or from a child path element.
    /// GetGraphicsPath turns the segments into a GDI+ path once and keeps it until Invalidate.
    /// </summary>
    [Serializable()]
    public class SvgGlyphObject : GDIPathGraphicsNode {
        private int _horiz_origin_x = 0;
        private int _horiz_origin_y = 0;
        private int _horiz_adv_x = 0;
        private int _vert_origin_x = 0;
        private int _vert_origin_y = 0;
        private string _unicode = null;
        private ISvgPathSegList _pathSegList = null;
        /// <summary>
        /// Not serialized; rebuilt by GetGraphicsPath after deserialization.
        /// </summary>
        [NonSerialized()]
        private GraphicsPath _gp = null;

        public SvgGlyphObject(string nodeType) : base(nodeType) {
            this._horiz_adv_x = int.MinValue;
            this._horiz_origin_x = int.MinValue;
            this._horiz_origin_y = int.MinValue;
            this._unicode = string.Empty;
            this._vert_origin_x = int.MinValue;
            this._vert_origin_y = int.MinValue;
            this._pathSegList = null;
            this._gp = null;
        }

        #region properties

        public ISvgPathSegList PathSegList {
            get {
                return this._pathSegList;
            }
            set {
                this._pathSegList = value;
            }
        }

        public int Horiz_origin_x {
            get { return this._horiz_origin_x; }
            set { this._horiz_origin_x = value; }
        }

        public int Horiz_origin_y {
            get { return this._horiz_origin_y; }
            set { this._horiz_origin_y = value; }
        }

        public int Horiz_adv_x {
            get { return this._horiz_adv_x; }
            set { this._horiz_adv_x = value; }
        }

        public int Vert_origin_x {
            get { return this._vert_origin_x; }
            set { this._vert_origin_x = value; }
        }

        public int Vert_origin_y {
            get { return this._vert_origin_y; }
            set { this._vert_origin_y = value; }
        }

        public string Unicode {
            get { return this._unicode; }
            set { this._unicode = value; }
        }

        #endregion



        /// <summary>
        /// Only horiz-adv-x is read among the metrics; the unicode attribute becomes the key in
        /// SvgFont's glyph table.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl) {
            SvgGlyphElement el = svgEl as SvgGlyphElement;
            if (el != null) {
                string s = el.GetPropertyValue("horiz-adv-x");
                if (s != "") {
                    this._horiz_adv_x = Convert.ToInt32(s);
                }

                this._unicode = el.GetAttribute("unicode");
                string d = el.GetAttribute("d");

                // Without a d attribute, the segment list of the first svg:path child is used. If
                // there is no such child, the list stays null and GetGraphicsPath returns null.
                if (d == "") {
                    System.Xml.XmlNode pathNode = el.SelectSingleNode("svg:path", el.OwnerDocument.NamespaceManager);
                    if (pathNode != null && pathNode is SvgPathElement) {
                        this._pathSegList = ((SvgPathElement)pathNode).PathSegList;
                    }
                }
                else {
                    this._pathSegList = new SvgPathSegList(d, false);
                }
            }
        }

        /// <summary>
        /// Uses the shared lock so that building and Invalidate do not overlap. current holds the
        /// start of the current subpath and last holds the pen position. Segment types other than
        /// moveto, lineto, curveto, arc and closepath are skipped without moving the pen.
        /// </summary>
        public override GraphicsPath GetGraphicsPath() {
            lock (this._lockObject) {
                if (this._gp == null) {
                    this._gp = new GraphicsPath();
                    PointF current = new PointF(0.0F, 0.0F);
                    PointF last = new PointF(0.0F, 0.0F);

                    SvgPathSegList pathSegList = (SvgPathSegList)this.PathSegList;
                    if (pathSegList == null) {
                        return null;
                    }
                    // An unparsed list is parsed from its source text here, on first use.
                    if (pathSegList.NumberOfItems <= 0) {
                        pathSegList.ParseString(pathSegList.PathText);
                    }

                    int count = pathSegList.NumberOfItems;
                    for (int i = 0; i < count; i++) {
                        SvgPathSeg item = (SvgPathSeg)pathSegList.GetItem(i);
                        if (item is SvgPathSegMoveto) {
                            SvgPathSegMoveto item2 = (SvgPathSegMoveto)item;
                            this._gp.StartFigure();
                            // Both points are set so that a later closepath returns the pen to
                            // this point.
                            last = (current = item2.AbsXY);
                            continue;
                        }
                        if (item is SvgPathSegLineto) {
                            var p = ((SvgPathSegLineto)item).AbsXY;
                            this._gp.AddLine(last.X, last.Y, p.X, p.Y);
                            last = p;
                            continue;
                        }
                        if (item is SvgPathSegCurveto) {
                            SvgPathSegCurveto a = (SvgPathSegCurveto)item;
                            PointF p = a.AbsXY;
                            PointF cp1 = a.CubicX1Y1;
                            PointF cp2 = a.CubicX2Y2;
                            // The control points come already absolute from the segment, so only
                            // the start point needs the tracked pen position.
                            this._gp.AddBezier(last.X, last.Y, cp1.X, cp1.Y, cp2.X, cp2.Y, p.X, p.Y);
                            last = p;
                            continue;
                        }
                        if (item is SvgPathSegArc) {
                            SvgPathSegArc sIn = (SvgPathSegArc)item;
                            PointF p = sIn.AbsXY;
                            // An arc ending where it starts adds nothing. A zero radius becomes a
                            // straight line, as the SVG arc rules require.
                            if (!last.Equals(p)) {
                                if (sIn.R1 == 0 || sIn.R2 == 0) {
                                    this._gp.AddLine(last, p);
                                }
                                else {
                                    CalculatedArcValues values = sIn.GetCalculatedArcValues();
                                    GraphicsPath internalPath = new GraphicsPath();
                                    internalPath.StartFigure();
                                    // The arc is first drawn on an unrotated ellipse around the
                                    // computed centre (Cx, Cy), using the corrected radii.
                                    internalPath.AddArc(values.Cx - values.CorrRx, values.Cy - values.CorrRy, values.CorrRx * 2, values.CorrRy * 2, values.AngleStart, values.AngleExtent);
                                    using (Matrix rotateTranslate = new Matrix()) {
                                        // The three transforms rotate the ellipse about its own
                                        // centre: move the centre to the origin, rotate by the
                                        // segment's x-axis angle, then move it back. With Angle 30
                                        // the ellipse turns 30 degrees about (Cx, Cy).
                                        rotateTranslate.Translate(-values.Cx, -values.Cy);
                                        internalPath.Transform(rotateTranslate);
                                    }

                                    using (Matrix rotateTranslate = new Matrix()) {
                                        rotateTranslate.Rotate(sIn.Angle);
                                        internalPath.Transform(rotateTranslate);
                                    }

                                    using (Matrix rotateTranslate = new Matrix()) {
                                        rotateTranslate.Translate(values.Cx, values.Cy);
                                        internalPath.Transform(rotateTranslate);
                                    }
                                    // connect is true, so the arc is joined to the previous point
                                    // of the figure.
                                    this._gp.AddPath(internalPath, true);
                                }
                            }
                            last = p;
                            continue;
                        }
                        if (item is SvgPathSegClosePath) {
                            this._gp.CloseFigure();
                            // The pen returns to the subpath start, so the next segment draws from
                            // there.
                            last = current;
                            continue;
                        }
                    }

                    // Matrix calls prepend by default, so each point is translated first and then
                    // mirrored: y becomes height minus y. With a height of 100, y 0 maps to 100
                    // and y 80 maps to 20. This turns the font's upward y axis into the screen's
                    // downward one.
                    using (Matrix m = new Matrix()) {
                        m.Scale(1,-1);
                        m.Translate(0, -this._gp.GetBounds().Height);
                        this._gp.Transform(m);
                    }  
                }


                // An outline with no points is discarded, and null is returned; the next call
                // builds it again.
                if (this._gp.PointCount == 0) {
                    this._gp.Dispose();
                    this._gp = null;
                    return null;
                }

                // Returns a clone so that callers can transform and dispose their copy while the
                // cached path stays intact.
                return this._gp.Clone() as GraphicsPath;
            }
        }
        /// <summary>
        /// Drops the cached path under the same lock, so the next GetGraphicsPath rebuilds it. An
        /// outline already cached by SvgFont under its character is not affected.
        /// </summary>
        public override void Invalidate() {
            lock (this._lockObject) {
                if (this._gp != null) {
                    this._gp.Dispose();
                    this._gp = null;
                }
            }
            InvalidateBoundingRect();
        }
    }

    /// <summary>
    /// Behaves exactly like a glyph. The separate type lets SvgFont keep missing-glyph elements in
    /// their own fallback list through the cast in its missing-glyph loop.
    /// </summary>
    [Serializable()]
    public class SvgMissingGlyphObject : SvgGlyphObject {
        public SvgMissingGlyphObject(string nodeType) : base(nodeType) {
        }
    }
}

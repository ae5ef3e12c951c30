/*
 * Holds the attribute values of an SVG clipPath element for the GDI renderer, as a property bag
 * that notifies listeners through one Changed event. Each property with a backing field follows
 * the same setter pattern: it keeps the old value, stores the new one, then calls OnChanged with
 * the old value, the new value and the property's name as a string. The event fires on every
 * assignment, even when the new value equals the old one, because no setter compares them.
 * Inherits, CtrlProperties, ClipPathPaintServer and Filter hold no state: their getters return
 * fixed values, their setters drop the input, and they raise no event. The field initializers give
 * every attribute's starting value until a setter changes it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    /// <summary>
    /// Stores clip path attributes for Gdi renderer
    /// </summary>
    public class ClipPathAtributes : ICoreAttribute, IStyleAttribute, IDrawingAttribute, IOpacityAttribute, IPaintAttribute, IGraphicsAttribute, IEmbeddedControlAttribute, IClipPathAttribute
    {
        /// <summary>
        /// The identifier exposed through ID; it starts empty and is replaced only through the ID
        /// setter.
        /// </summary>
        private string _id = ""; //1.1DOM:SVGStylable;SVGLocatable
        private string _xmlbase = ""; //1.1DOM:SVGLangSpace
        private string _xmllang = ""; //1.1DOM:SVGLangSpace
        private XmlSpaceEnum _xmlSpace = XmlSpaceEnum.Default; //1.1DOM:SVGLangSpace
        private string _requiredFeatures = ""; //1.1DOM:SVGTests
        private string _requiredExtensions = ""; //1.1DOM:SVGTests
        private string _systemLanguage = ""; //1.1DOM:SVGTests
        private string _class = string.Empty; //1.1DOM:SVGStylable
        private string _style = ""; //1.1DOM:SVGStylable
        private Color _color = Color.Empty; //1.1DOM:SVGStylable
        /// <summary>
        /// Fill starts as null, so code that reads Fill before anything assigns it must handle a
        /// missing brush.
        /// </summary>
        private Brush _fill = null; //1.1DOM:SVGStylable
        private Color _fillColor = Color.Empty;
        private Color _strokeColor = Color.Empty;
        /// <summary>
        /// FillRule starts as Winding, GDI+'s nonzero rule; Alternate would give even-odd filling,
        /// where overlapping sub-paths can leave holes.
        /// </summary>
        private FillMode _fillRule = FillMode.Winding; //1.1DOM:SVGStylable
        /// <summary>
        /// Unlike the other string fields, this one has no initializer, so ClipRule returns null
        /// until it is set.
        /// </summary>
        private string _clipRule; //1:DOM
        /// <summary>
        /// Stroke starts as null, just as Fill does, so no outline pen exists until one is
        /// assigned.
        /// </summary>
        private Pen _stroke = null; //1.1DOM:SVGStylable
        /// <summary>
        /// No initializer, so StrokeDashArray is null until assigned.
        /// </summary>
        private float[] _strokeDashArray; //1.1DOM:SVGStylable
        /// <summary>
        /// The dash offset starts at zero, so a dash pattern begins at the start of the path.
        /// </summary>
        private float _strokeDashOffset = 0; //1.1DOM:SVGStylable
        private LineCap _strokeLineCap = LineCap.Flat; //1.1DOM:SVGStylable
        private LineJoin _strokeLineJoin = LineJoin.Miter; //1.1DOM:SVGStylable
        /// <summary>
        /// Starts at 4, a ratio to stroke width: with StrokeWidth 1 a mitered corner may reach 4
        /// units, and with StrokeWidth 2 it may reach 8.
        /// </summary>
        private float _strokeMiterlimit = 4; //1.1DOM:SVGStylable
        /// <summary>
        /// One unit wide by default; the setter stores any float, zero and negative values
        /// included.
        /// </summary>
        private float _strokeWidth = 1; //1.1DOM:SVGStylable
        private ColorInterpolationEnum _colorInterpolation = ColorInterpolationEnum.sRGB; //1.1DOM:SVGStylable
        private ColorRenderingEnum _colorRendering = ColorRenderingEnum.Auto; //1.1DOM:SVGStylable
        /// <summary>
        /// All three opacity fields start at 1, which means fully opaque. No setter clamps, so a
        /// value such as 1.5 or -0.2 is stored as given.
        /// </summary>
        private float _opacity = 1; //1.1DOM:SVGStylable
        private float _fillOpacity = 1; //1.1DOM:SVGStylable
        private float _strokeOpacity = 1; //1.1DOM:SVGStylable
        /// <summary>
        /// Display starts as Inherit rather than a concrete mode, unlike Visibility, which starts
        /// as Visible.
        /// </summary>
        private DisplayEnum _display = DisplayEnum.Inherit; //1.1DOM:SVGStylable
        private VisibilityEnum _visibility = VisibilityEnum.Visible; //1.1DOM:SVGStylable
        private ImageRenderingEnum _imageRendering = ImageRenderingEnum.Auto; //1.1DOM:SVGStylable
        private ShapeRenderingEnum _shapeRendering = ShapeRenderingEnum.Auto; //1.1DOM:SVGStylable
        private TextRenderingEnum _textRendering = TextRenderingEnum.Auto; //1.1DOM:SVGStylable
        /// <summary>
        /// UserSpaceOnUse keeps clip coordinates in user space. ObjectBoundingBox would instead make
        /// them fractions of the clipped element's bounds. For example, 0.5 on a box 200 wide
        /// means 100 units.
        /// </summary>
        private SvgUnitType _clipPathUnits = SvgUnitType.UserSpaceOnUse;
        /// <summary>
        /// The fill and stroke paint servers start as null and change only through FillPaintServer
        /// and StrokePaintServer.
        /// </summary>
        private GdiSvgPaint _fillps;
        private GdiSvgPaint _strokeps;

        /// <summary>
        /// Constructor
        /// </summary>
        public ClipPathAtributes()
        {
        }


        /// <summary>
        /// identifies an element
        /// </summary>
        public string ID
        {
            get { return _id; }

            set
            {
                // The old value is read before the field is overwritten; without that step the
                // event args would carry the new value twice.
                var oldValue = _id;
                _id = value;
                // Listeners tell properties apart by this string, so it has to stay equal to the
                // property's name. Renaming the property without changing the string would send
                // events under the old name.
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "ID"));
            }
        }

        /// <summary>
        /// Base URI
        /// </summary>
        public string XmlBase
        {
            get { return _xmlbase; }
            set
            {
                // Same pattern as ID. The handler runs only after the field has been updated, so a
                // listener that reads XmlBase sees the new value.
                var oldValue = _xmlbase;
                _xmlbase = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "XmlBase"));
            }
        }

        /// <summary>
        /// Language code for current element
        /// </summary>
        public string XmlLang
        {
            get { return _xmllang; }
            set
            {
                var oldValue = _xmllang;
                _xmllang = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "XmlLang"));
            }
        }

        /// <summary>
        /// whitespace handling
        /// </summary>
        public XmlSpaceEnum XmlSpace
        {
            get { return _xmlSpace; }
            set
            {
                // XmlSpace is a value type, so both the old and the new value are boxed into the
                // event args.
                var oldValue = _xmlSpace;
                _xmlSpace = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "XmlSpace"));
            }
        }

        /// <summary>
        /// Style class
        /// </summary>
        public string Class
        {
            get { return _class; }
            set
            {
                // Class is only stored here; nothing in this class parses or applies the style
                // class.
                var oldValue = _class;
                _class = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Class"));
            }
        }

        /// <summary>
        /// Style
        /// </summary>
        public string Style
        {
            get { return _style; }
            set
            {
                // Style is stored as raw text, and nothing here parses it into the typed fields
                // such as FillColor or StrokeWidth.
                var oldValue = _style;
                _style = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Style"));
            }
        }

        /// <summary>
        /// Fillcolor set by cliprule in a clipPath element
        /// </summary>
        public Color FillColor
        {
            get { return _fillColor; }
            set
            {
                // FillColor and StrokeColor keep separate fields from RGBColor, so setting one
                // leaves the others unchanged.
                var oldValue = _fillColor;
                _fillColor = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "FillColor"));
            }
        }

        /// <summary>
        /// Strokecolor set by cliprule in a clipPath element
        /// </summary>
        public Color StrokeColor
        {
            get { return _strokeColor; }
            set
            {
                var oldValue = _strokeColor;
                _strokeColor = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "StrokeColor"));
            }
        }

        /// <summary>
        /// ClipRule
        /// </summary>
        public string ClipRule
        {
            get { return _clipRule; }
            set
            {
                // The old value can be null on the first assignment, because _clipRule has no
                // initializer.
                var oldValue = _clipRule;
                _clipRule = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "ClipRule"));
            }
        }

        /// <summary>
        /// Alias to Color
        /// </summary>
        public Color RGBColor
        {
            // RGBColor reads and writes _color, and its event is raised under the name "RGBColor"
            // rather than "Color".
            get { return _color; }
            set
            {
                var oldValue = _color;
                _color = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "RGBColor"));
            }
        }

        /// <summary>
        /// Area fill
        /// </summary>
        public Brush Fill
        {
            get { return _fill; }
            set
            {
                // The replaced Brush is passed to listeners as the old value and is not disposed
                // here.
                var oldValue = _fill;
                _fill = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Fill"));
            }
        }

        /// <summary>
        /// Defines which parts of a drawing are inside or outside
        /// </summary>
        public FillMode FillRule
        {
            get { return _fillRule; }
            set
            {
                // Changing FillRule only stores the mode and raises the event; nothing rebuilds a
                // path here.
                var oldValue = _fillRule;
                _fillRule = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "FillRule"));
            }
        }

        /// <summary>
        /// Outline of a line
        /// </summary>
        public Pen Stroke
        {
            get { return _stroke; }
            set
            {
                // As with Fill, the replaced Pen reaches listeners as the old value and is not
                // disposed by this setter.
                var oldValue = _stroke;
                _stroke = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Stroke"));
            }
        }


        /// <summary>
        /// Stroke Dash Array dash values
        /// </summary>
        public float[] StrokeDashArray
        {
            get { return _strokeDashArray; }
            set
            {
                // Only the array reference is stored. Later writes to the caller's array elements
                // show through StrokeDashArray and raise no event.
                var oldValue = _strokeDashArray;
                _strokeDashArray = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "StrokeDashArray"));
            }
        }

        /// <summary>
        /// Stroke Dash Offsetvalue
        /// </summary>
        public float StrokeDashOffset
        {
            get { return _strokeDashOffset; }
            set
            {
                // A float offset is boxed into the event args with the same property-name
                // convention as the other setters.
                var oldValue = _strokeDashOffset;
                _strokeDashOffset = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "StrokeDashOffset"));
            }
        }

        /// <summary>
        /// Line outline, Flat, Round or Square
        /// </summary>
        public LineCap StrokeLineCap
        {
            get { return _strokeLineCap; }
            set
            {
                // StrokeLineCap starts as Flat, and StrokeLineJoin starts as Miter.
                var oldValue = _strokeLineCap;
                _strokeLineCap = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "StrokeLineCap"));
            }
        }

        /// <summary>
        /// Line Corner
        /// </summary>
        public LineJoin StrokeLineJoin
        {
            get { return _strokeLineJoin; }
            set
            {
                var oldValue = _strokeLineJoin;
                _strokeLineJoin = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "StrokeLineJoin"));
            }
        }

        /// <summary>
        /// Ratio of miter length to stroke width
        /// </summary>
        public float StrokeMiterLimit
        {
            get { return _strokeMiterlimit; }
            set
            {
                // Any float is accepted here, values below 1 included, and no check is made
                // against StrokeWidth.
                var oldValue = _strokeMiterlimit;
                _strokeMiterlimit = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "StrokeMiterLimit"));
            }
        }



        /// <summary>
        /// width of a stroke
        /// </summary>
        public float StrokeWidth
        {
            get { return _strokeWidth; }
            set
            {
                var oldValue = _strokeWidth;
                _strokeWidth = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "StrokeWidth"));
            }
        }

        /// <summary>
        /// ColorInterpolation
        /// </summary>
        public ColorInterpolationEnum ColorInterpolation
        {
            get { return _colorInterpolation; }
            set
            {
                // ColorInterpolation starts as sRGB, and ColorRendering starts as Auto.
                var oldValue = _colorInterpolation;
                _colorInterpolation = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "ColorInterpolation"));
            }
        }

        /// <summary>
        /// colorrendering
        /// </summary>
        public ColorRenderingEnum ColorRendering
        {
            get { return _colorRendering; }
            set
            {
                var oldValue = _colorRendering;
                _colorRendering = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "ColorRendering"));
            }
        }

        /// <summary>
        /// overall transparency
        /// </summary>
        public float Opacity
        {
            get { return _opacity; }
            set
            {
                // Opacity, StrokeOpacity and FillOpacity are stored separately, and nothing here
                // multiplies them together.
                var oldValue = _opacity;
                _opacity = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Opacity"));
            }
        }

        /// <summary>
        /// Opacity of strokecolor 
        /// </summary>
        public float StrokeOpacity
        {
            get { return _strokeOpacity; }
            set
            {
                var oldValue = _strokeOpacity;
                _strokeOpacity = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "StrokeOpacity"));
            }
        }

        /// <summary>
        /// Opacity of fillcolor
        /// </summary>
        public float FillOpacity
        {
            get { return _fillOpacity; }
            set
            {
                var oldValue = _fillOpacity;
                _fillOpacity = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "FillOpacity"));
            }
        }

        /// <summary>
        /// display
        /// </summary>
        public DisplayEnum Display
        {
            get { return _display; }
            set
            {
                // The value from the Display setter is only recorded; nothing in this class acts
                // on it.
                var oldValue = _display;
                _display = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Display"));
            }
        }

        /// <summary>
        /// visibility
        /// </summary>
        public VisibilityEnum Visibility
        {
            get { return _visibility; }
            set
            {
                var oldValue = _visibility;
                _visibility = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Visibility"));
            }
        }

        /// <summary>
        /// Rendering method for an image
        /// </summary>
        public ImageRenderingEnum ImageRendering
        {
            get { return _imageRendering; }
            set
            {
                // The three rendering hints below all start as Auto and are only stored and
                // reported.
                var oldValue = _imageRendering;
                _imageRendering = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "ImageRendering"));
            }
        }

        /// <summary>
        /// ShapeRendering
        /// </summary>
        public ShapeRenderingEnum ShapeRendering
        {
            get { return _shapeRendering; }
            set
            {
                var oldValue = _shapeRendering;
                _shapeRendering = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "ShapeRendering"));
            }
        }

        /// <summary>
        /// TextRendering
        /// </summary>
        public TextRenderingEnum TextRendering
        {
            get { return _textRendering; }
            set
            {
                var oldValue = _textRendering;
                _textRendering = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "TextRendering"));
            }
        }

        //ClipPathUnit
        public SvgUnitType ClipPathUnits
        {
            get { return _clipPathUnits; }
            set
            {
                // Switching units only records the new mode; nothing here converts stored
                // coordinates between user space and bounding-box fractions.
                var oldValue = _clipPathUnits;
                _clipPathUnits = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "ClipPathUnits"));
            }
        }

        /// <summary>
        /// Inherits always returns the same empty string, drops any assigned value and raises no
        /// Changed event.
        /// </summary>
        public string Inherits
        {
            get { return ""; }
            set { }
        }

        /// <summary>
        /// CtrlProperties always returns null, so callers must check for null before using the
        /// table; assignments are dropped silently.
        /// </summary>
        public Hashtable CtrlProperties
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// The fill paint server used for this element, null until assigned. Its setter raises
        /// Changed under the name "FillPaintServer".
        /// </summary>
        public GdiSvgPaint FillPaintServer
        {
            get { return _fillps; }
            set
            {
                var oldValue = _fillps;
                _fillps = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "FillPaintServer"));
            }
        }

        /// <summary>
        /// The stroke counterpart of FillPaintServer, with its own field and its own event name.
        /// </summary>
        public GdiSvgPaint StrokePaintServer
        {
            get { return _strokeps; }
            set
            {
                var oldValue = _strokeps;
                _strokeps = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "StrokePaintServer"));
            }
        }

        /// <summary>
        /// Always returns null and ignores assignments, so this element never reports a clip path
        /// server of its own.
        /// </summary>
        public ClipPathServer ClipPathPaintServer
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Always returns null; an assigned FilterServer is discarded without an event.
        /// </summary>
        public FilterServer Filter
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// The delegate is copied to a local before the null check. If another thread removes the
        /// last handler between the check and the call, the local copy still holds the handlers and
        /// no NullReferenceException occurs.
        /// </summary>
        protected void OnChanged(SvgAttributeChangedEventArgs e)
        {
            var handler = Changed;
            // Handlers run synchronously on the setter's thread, after the field has changed. An
            // exception thrown by a handler leaves the setter with the new value already stored.
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Raised once for each assignment to any stateful property, with this instance as the
        /// sender and the property name in the args.
        /// </summary>
        public event SvgAttributeChangedEventHandler Changed;
    }
}

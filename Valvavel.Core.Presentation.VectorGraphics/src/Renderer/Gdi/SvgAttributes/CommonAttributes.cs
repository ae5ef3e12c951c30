/*
 * Holds one element's SVG core, conditional, style and presentation attributes for a GDI renderer.
 * Each property keeps a private field, and most setters raise Changed through OnChanged with the
 * old value, the new value and the property name. The fill and stroke paint wrappers are created
 * on first read. The live GDI Brush and Pen are left out of serialization, and OnSerializingMethod
 * turns them into paint servers inside the serialized GdiSvgPaint fields just before the object is
 * written.
 */
#region

using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

#endregion

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    /// <summary>
    /// Binary serialization writes every field except those marked NonSerialized, so _fill, _stroke
    /// and the Changed delegate come back null after deserialization.
    /// </summary>
    [Serializable]
    public class CommonAttributes : ICoreAttribute, IConditionalAttribute, IStyleAttribute, IDrawingAttribute, IOpacityAttribute, IPaintAttribute, IGraphicsAttribute,
                                    IEmbeddedControlAttribute
    {
        #region Implementation

        private string _id;
        private string _xmlbase;
        private string _xmllang;
        private XmlSpaceEnum _xmlSpace;
        private string _requiredFeatures;
        private string _requiredExtensions;
        private string _systemLanguage;
        private string _class;
        private string _style;
        private Color _color;
        [NonSerialized]
        private Brush _fill;
        [NonSerialized]
        private Pen  _stroke;
        /// <summary>
        /// Kept apart from _fill: this is a plain colour value, while _fill is the GDI Brush
        /// actually used to paint.
        /// </summary>
        private Color _fillColor;
        private Color _strokeColor;
        private FillMode _fillRule;
        private string _clipRule;
        private float[] _strokeDashArray;
        private float _strokeDashOffset;
        private LineCap _strokeLineCap;
        private LineJoin _strokeLineJoin;
        private float _strokeMiterlimit;
        private float _strokeWidth;
        private ColorInterpolationEnum _colorInterpolation;
        private ColorRenderingEnum _colorRendering;
        private float _opacity;
        private float _fillOpacity;
        private float _strokeOpacity;
        private DisplayEnum _display;
        private VisibilityEnum _visibility;
        private ImageRenderingEnum _imageRendering;
        private ShapeRenderingEnum _shapeRendering;
        private TextRenderingEnum _textRendering;
        /// <summary>
        /// Null until FillPaintServer is first read or assigned; OnSerializingMethod may swap it
        /// for a wrapper built from _fill.
        /// </summary>
        private GdiSvgPaint _fillps;
        private GdiSvgPaint _strokeps;
        private ClipPathServer _clipPathps;
        private FilterServer _filter;
        /// <summary>
        /// Unlike the other properties, the Inherits setter raises no Changed event.
        /// </summary>
        private string _inherits;
        /// <summary>
        /// Null until CtrlProperties is first read, which then creates an empty Hashtable.
        /// </summary>
        private Hashtable _ctrlProp;

        /// <summary>
        /// _clipRule, _strokeDashArray, the paint servers, _filter, _inherits and _ctrlProp are not
        /// set here and start as null. The opacities and stroke width start at float.MinValue, a
        /// value no real opacity or width takes, so code that reads them can compare against it to
        /// spot one that was never given; an opacity of 0 would instead mean fully transparent.
        /// </summary>
        public CommonAttributes()
        {
            _class = string.Empty;
            _color = Color.Empty;
            _colorInterpolation = ColorInterpolationEnum.sRGB;
            _colorRendering = ColorRenderingEnum.Auto;
            _display = DisplayEnum.Inherit;
            _fill = null;
            _fillOpacity = float.MinValue;
            _fillRule = FillMode.Winding;
            _id = string.Empty;
            _imageRendering = ImageRenderingEnum.Auto;
            _opacity = float.MinValue;
            _requiredExtensions = string.Empty;
            _requiredFeatures = string.Empty;
            _shapeRendering = ShapeRenderingEnum.Auto;
            _stroke = null;
            _fillColor = Color.Empty;
            _strokeColor = Color.Empty;
            _strokeDashOffset = 0;
            _strokeLineCap = LineCap.Flat;
            _strokeLineJoin = LineJoin.Miter;
            // Miter limit starts at 4 and dash offset at 0, real usable values rather than the
            // float.MinValue marker.
            _strokeMiterlimit = 4;
            _strokeOpacity = float.MinValue;
            _strokeWidth = float.MinValue;
            _style = string.Empty;
            _systemLanguage = string.Empty;
            _textRendering = TextRenderingEnum.Auto;
            _visibility = VisibilityEnum.Inherit;
            _xmlbase = string.Empty;
            _xmllang = string.Empty;
            _xmlSpace = XmlSpaceEnum.Default;
        }

        public string ID
        {
            get { return _id; }
            set
            {
                // The old value is read before the field is overwritten so the event can report
                // both. Value types are boxed into object here, and the event fires even when the
                // new value equals the old one.
                object old = _id;
                _id = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "ID"));
            }
        }

        public string XmlBase
        {
            get { return _xmlbase; }
            set
            {
                object old = _xmlbase;
                _xmlbase = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "XmlBase"));
            }
        }

        public string XmlLang
        {
            get { return _xmllang; }
            set
            {
                object old = _xmllang;
                _xmllang = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "XmlLang"));
            }
        }

        public XmlSpaceEnum XmlSpace
        {
            get { return _xmlSpace; }
            set
            {
                object old = _xmlSpace;
                _xmlSpace = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "XmlSpace"));
            }
        }

        public string RequiredFeatures
        {
            get { return _requiredFeatures; }
            set
            {
                object old = _requiredFeatures;
                _requiredFeatures = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "RequiredFeatures"));
            }
        }

        public string RequiredExtensions
        {
            get { return _requiredExtensions; }
            set
            {
                object old = _requiredExtensions;
                _requiredExtensions = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "RequiredExtensions"));
            }
        }

        public string SystemLanguage
        {
            get { return _systemLanguage; }
            set
            {
                object old = _systemLanguage;
                _systemLanguage = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "SystemLanguage"));
            }
        }

        public string Class
        {
            get { return _class; }
            set
            {
                object old = _class;
                _class = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Class"));
            }
        }

        public string Style
        {
            get { return _style; }
            set
            {
                object old = _style;
                _style = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Style"));
            }
        }

        public Color FillColor
        {
            get { return _fillColor; }
            set
            {
                object old = _fillColor;
                _fillColor = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "FillColor"));
            }
        }

        public Color StrokeColor
        {
            get { return _strokeColor; }
            set
            {
                object old = _strokeColor;
                _strokeColor = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "StrokeColor"));
            }
        }

        public GdiSvgPaint FillPaintServer
        {
            // The getter never returns null. A wrapper bound to this object is created on demand,
            // so setting the property to null only makes the next read build a fresh one. Reading
            // it also makes _fillps non-null, which is what lets OnSerializingMethod convert
            // _fill.
            get
            {
                if (_fillps == null)
                    _fillps = new GdiSvgPaint(this);

                return _fillps;
            }
            set
            {
                object old = _fillps;
                _fillps = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "FillPaintServer"));
            }
        }

        public GdiSvgPaint StrokePaintServer
        {
            // Same lazy creation as FillPaintServer: reading this is what makes _strokeps
            // non-null, the first condition OnSerializingMethod checks before converting _stroke.
            get
            {
                if (_strokeps == null)
                    _strokeps = new GdiSvgPaint(this);

                return _strokeps;
            }
            set
            {
                object old = _strokeps;
                _strokeps = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "StrokePaintServer"));
            }
        }

        public ClipPathServer ClipPathPaintServer
        {
            get { return _clipPathps; }
            set
            {
                object old = _clipPathps;
                _clipPathps = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "ClipPathPaintServer"));
            }
        }

        public FilterServer Filter
        {
            get { return _filter; }
            set
            {
                object old = _filter;
                _filter = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Filter"));
            }
        }

        public string ClipRule
        {
            get { return _clipRule; }
            set
            {
                object old = _clipRule;
                _clipRule = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "ClipRule"));
            }
        }

        public Color RGBColor
        {
            get { return _color; }
            set
            {
                object old = _color;
                _color = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "RGBColor"));
            }
        }

        /// <summary>
        /// The old and new brushes are compared as object references, so assigning the same Brush
        /// instance again raises no event, while a different instance raises one even if it paints
        /// the same way.
        /// </summary>
        public Brush Fill
        {
            get { return _fill; }
            set
            {
                object old = _fill;
                if (old != value)
                {
                    _fill = value;
                    OnChanged(new SvgAttributeChangedEventArgs(old, value, "Fill"));
                }
            }
        }

        public FillMode FillRule
        {
            get { return _fillRule; }
            set
            {
                object old = _fillRule;
                _fillRule = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "FillRule"));
            }
        }

        /// <summary>
        /// Reference comparison as in Fill: the event fires only when a different Pen instance, or
        /// null, replaces the current one.
        /// </summary>
        public Pen Stroke
        {
            get { return _stroke; }
            set
            {
                object old = _stroke;
                if (old != value)
                {
                    _stroke = value;
                    OnChanged(new SvgAttributeChangedEventArgs(old, value, "Stroke"));
                }
            }
        }

        /// <summary>
        /// Only the array reference is stored. Changing elements of the same array later raises no
        /// Changed event; assigning a new array is what notifies listeners.
        /// </summary>
        public float[] StrokeDashArray
        {
            get { return _strokeDashArray; }
            set
            {
                object old = _strokeDashArray;
                _strokeDashArray = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "StrokeDashArray"));
            }
        }

        public float StrokeDashOffset
        {
            get { return _strokeDashOffset; }
            set
            {
                object old = _strokeDashOffset;
                _strokeDashOffset = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "StrokeDashOffset"));
            }
        }

        public LineCap StrokeLineCap
        {
            get { return _strokeLineCap; }
            set
            {
                object old = _strokeLineCap;
                _strokeLineCap = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "StrokeLineCap"));
            }
        }

        public LineJoin StrokeLineJoin
        {
            get { return _strokeLineJoin; }
            set
            {
                object old = _strokeLineJoin;
                _strokeLineJoin = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "StrokeLineJoin"));
            }
        }

        public float StrokeMiterLimit
        {
            get { return _strokeMiterlimit; }
            set
            {
                object old = _strokeMiterlimit;
                _strokeMiterlimit = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "StrokeMiterLimit"));
            }
        }

        /// <summary>
        /// Until it is assigned, this returns float.MinValue from the constructor rather than a
        /// usable width.
        /// </summary>
        public float StrokeWidth
        {
            get { return _strokeWidth; }
            set
            {
                object old = _strokeWidth;
                _strokeWidth = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "StrokeWidth"));
            }
        }

        public ColorInterpolationEnum ColorInterpolation
        {
            get { return _colorInterpolation; }
            set
            {
                object old = _colorInterpolation;
                _colorInterpolation = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "ColorInterpolation"));
            }
        }

        public ColorRenderingEnum ColorRendering
        {
            get { return _colorRendering; }
            set
            {
                object old = _colorRendering;
                _colorRendering = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "ColorRendering"));
            }
        }

        /// <summary>
        /// Returns float.MinValue until assigned; FillOpacity and StrokeOpacity start the same way.
        /// </summary>
        public float Opacity
        {
            get { return _opacity; }
            set
            {
                object old = _opacity;
                _opacity = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Opacity"));
            }
        }

        public float StrokeOpacity
        {
            get { return _strokeOpacity; }
            set
            {
                object old = _strokeOpacity;
                _strokeOpacity = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "StrokeOpacity"));
            }
        }

        public float FillOpacity
        {
            get { return _fillOpacity; }
            set
            {
                object old = _fillOpacity;
                _fillOpacity = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "FillOpacity"));
            }
        }

        public DisplayEnum Display
        {
            get { return _display; }
            set
            {
                object old = _display;
                _display = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Display"));
            }
        }

        public VisibilityEnum Visibility
        {
            get { return _visibility; }
            set
            {
                object old = _visibility;
                _visibility = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Visibility"));
            }
        }

        public ImageRenderingEnum ImageRendering
        {
            get { return _imageRendering; }
            set
            {
                object old = _imageRendering;
                _imageRendering = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "ImageRendering"));
            }
        }

        public ShapeRenderingEnum ShapeRendering
        {
            get { return _shapeRendering; }
            set
            {
                object old = _shapeRendering;
                _shapeRendering = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "ShapeRendering"));
            }
        }

        public TextRenderingEnum TextRendering
        {
            get { return _textRendering; }
            set
            {
                object old = _textRendering;
                _textRendering = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "TextRendering"));
            }
        }

        /// <summary>
        /// A plain field accessor: setting this raises no Changed event.
        /// </summary>
        public string Inherits
        {
            get { return _inherits; }
            set { _inherits = value; }
        }

        /// <summary>
        /// Lazily creates an empty Hashtable on first read, so callers can add entries without a
        /// null check. Assigning a table, or null, raises no event, and a null set is replaced by a
        /// fresh table on the next read.
        /// </summary>
        public Hashtable CtrlProperties
        {
            get
            {
                if (_ctrlProp == null)
                    _ctrlProp = new Hashtable();

                return _ctrlProp;
            }
            set { _ctrlProp = value; }
        }

        /// <summary>
        /// The delegate is copied into a local first, so a handler that unsubscribes between the
        /// null check and the call cannot leave a null delegate to invoke. Handlers run
        /// synchronously after the field has been written, so they already see the new value
        /// through the properties.
        /// </summary>
        protected void OnChanged(SvgAttributeChangedEventArgs e)
        {
            SvgAttributeChangedEventHandler tempEvent = Changed;
            if (tempEvent != null)
            {
                tempEvent(this, e);
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// The attribute targets the compiler-made backing field, so subscribers are not pulled
        /// into the serialized data and the event has no handlers after deserialization.
        /// </summary>
        [field: NonSerialized]
        public event SvgAttributeChangedEventHandler Changed;
        #endregion

        /// <summary>
        /// The formatter calls this just before writing the object, because _fill and _stroke are
        /// not serialized. A brush or pen is converted only when its GdiSvgPaint wrapper already
        /// exists, has no PaintServer yet, and the GDI object is set. The fields are replaced
        /// directly, so no Changed event is raised.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            PaintServer ps;

            // Fill
            if (_fillps != null && _fillps.PaintServer == null && _fill != null)
            {
                // The brush is turned into a serializable PaintServer. A null result keeps the
                // existing wrapper, so the fill is not carried over in that case.
                ps = PaintServer.CreatePaintServer(_fill);

                if (ps != null)
                    _fillps = new GdiSvgPaint(ps, this);
            }

            // Stroke
            if (_strokeps != null && _strokeps.PaintServer == null && _stroke != null)
            {
                // Same conversion for the pen: a non-null PaintServer replaces _strokeps with a
                // new wrapper bound to this object; otherwise _strokeps stays as it was.
                ps = PaintServer.CreatePaintServer(_stroke);

                if (ps != null)
                    _strokeps = new GdiSvgPaint(ps, this);
            }
        }
    }
}

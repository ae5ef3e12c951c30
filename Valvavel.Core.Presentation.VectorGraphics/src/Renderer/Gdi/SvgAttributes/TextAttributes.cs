using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;

using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    /// <summary>
    /// Class TextAttributes
    /// </summary>
    [Serializable]
    public class TextAttributes : CommonAttributes, ITextAttribute,
        ITextContentAttribute, IFontAttribute, IDeserializationCallback
	{
		#region Private Fields

		#region Text Attribute fields

        /// <summary>
        /// WritingMode and Direction are StringFormatFlags. The default MeasureTrailingSpaces sets
        /// neither DirectionVertical nor DirectionRightToLeft, so text starts horizontal and left
        /// to right.
        /// </summary>
        private StringFormatFlags _writingMode;
        private AlignmentBaselineEnum _alignmentBaseline;
        private string _baselineShift;
        private StringFormatFlags _direction;
        private ISvgAngle _glyphOrientationVertical;
        private ISvgAngle _glyphOrientationHorizontal;
        private ISvgAnimatedLength _kerning;
        private float _letterSpacing;
        private StringAlignment _textAnchor;
        private FontStyle _textDecoration;

		#endregion

		#region Font Attribute fields

        /// <summary>
        /// GDI+ FontFamily is not serializable. It is skipped here and rebuilt from _fontFamilyName
        /// after deserialization.
        /// </summary>
        [NonSerializedAttribute]
        private FontFamily _fontFamily;
        /// <summary>
        /// Written only by OnSerializingMethod. Between serializations it need not match
        /// Font_Family.
        /// </summary>
        private string _fontFamilyName;
        private float _fontSize;
        private ISvgAnimatedNumber _fontSizeAdjust;
        private FontStyle _fontStyle;
        private string _fontWeight;

        #endregion

		#region Text Content Attribute fields

        private float _x;
        private float _y;
        private float _dx;
        private float _dy;
        private float _rotate;
        private string _text;

		#endregion

        /// <summary>
        /// Held apart from _fontFamily and raised under its own "FontName" change, so setting one
        /// never updates the other.
        /// </summary>
        private string _fontName;
		#endregion

		#region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TextAttributes"/> class.
        /// </summary>
        public TextAttributes()
            : base()
        {
            // These start at float.MinValue rather than zero, so an unset coordinate can be told
            // apart from an explicit 0.
            _x = float.MinValue;
            _y = float.MinValue;
            _dy = float.MinValue;
            _dx = float.MinValue;
            _rotate = float.MinValue;

            _writingMode = StringFormatFlags.MeasureTrailingSpaces;
            _alignmentBaseline = AlignmentBaselineEnum.Auto;
            _baselineShift = string.Empty;
            _direction = StringFormatFlags.MeasureTrailingSpaces;
            // Vertical orientation starts as a zero angle. Horizontal orientation, kerning and
            // font-size-adjust stay null until set, so readers must check for null.
            _glyphOrientationVertical = new SvgAngle(0.0d, true);
            _glyphOrientationHorizontal = null;
            _kerning = null;
            // Letter spacing uses the same float.MinValue "not set" marker as the positions.
            _letterSpacing = float.MinValue;
            _textAnchor = StringAlignment.Near;
            _textDecoration = FontStyle.Regular;

            _fontFamily = null;
            // The font size defaults to 12 when nothing sets it.
            _fontSize = 12f;
            _fontSizeAdjust = null;
            _fontStyle = FontStyle.Regular;
            _fontWeight = string.Empty;

            _fontName = string.Empty;

        }

		#endregion

		#region Public Methods

        #endregion

		#region Public Properties
        /// <summary>
        /// Gets or sets the x.
        /// </summary>
        /// <value>The x.</value>
        public float X
        {
            get { return _x; }
            set
            {
                // Every setter follows this pattern. The old value is boxed before the field
                // changes, so the event carries both values. OnChanged fires on every assignment,
                // even when the value is the same.
                object oldVal = _x;
                _x = value;
                // The name passed here matches the property name. Keep the two in step if a
                // property is renamed.
                OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "X"));
            }
        }

        /// <summary>
        /// Gets or sets the y.
        /// </summary>
        /// <value>The y.</value>
        public float Y
        {
            get { return _y; }
            set
            {
                object oldVal = _y;
                _y = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "Y"));
            }
        }

        /// <summary>
        /// Gets or sets the dx.
        /// </summary>
        /// <value>The dx.</value>
        public float Dx
        {
            get { return _dx; }
            set
            {
                object oldVal = _dx;
                _dx = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "Dx"));
            }
        }

        /// <summary>
        /// Gets or sets the dy.
        /// </summary>
        /// <value>The dy.</value>
        public float Dy
        {
            get { return _dy; }
            set
            {
                object oldVal = _dy;
                _dy = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "Dy"));
            }
        }

        /// <summary>
        /// Gets or sets the rotate.
        /// </summary>
        /// <value>The rotate.</value>
        public float Rotate
        {
            get { return _rotate; }
            set
            {
                object oldVal = _rotate;
                _rotate = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "Rotate"));
            }
        }

        /// <summary>
        /// Gets or sets the writing mode.
        /// </summary>
        /// <value>The writing mode.</value>
        public StringFormatFlags WritingMode
		{
			get
			{
				return _writingMode;
			}
			set
			{
				object oldVal = _writingMode;
				_writingMode = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "WritingMode"));
			}
		}

        /// <summary>
        /// Gets or sets the alignment baseline.
        /// </summary>
        /// <value>The alignment baseline.</value>
        public AlignmentBaselineEnum AlignmentBaseline
		{
			get
			{
				return _alignmentBaseline;
			}
			set
			{
				object oldVal = _alignmentBaseline;
				_alignmentBaseline = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "AlignmentBaseline"));
			}
		}

        /// <summary>
        /// Gets or sets the baseline shift.
        /// </summary>
        /// <value>The baseline shift.</value>
        public string BaselineShift
		{
			get
			{
				return _baselineShift;
			}
			set
			{
				object oldVal = _baselineShift;
				_baselineShift = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "BaselineShift"));
			}
		}

        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        /// <value>The direction.</value>
        public StringFormatFlags Direction
		{
			get
			{
				return _direction;
			}
			set
			{
				object oldVal = _direction;
				_direction = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "Direction"));
			}
		}


		/// <summary>
		/// d:glyph-orientation-vertical attribute.
		/// </summary>
		public ISvgAngle GlyphOrientationVertical
		{
			get
			{
				return _glyphOrientationVertical;
			}
			set
			{
				object oldVal = _glyphOrientationVertical;
				_glyphOrientationVertical = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "GlyphOrientationVertical"));
			}
		}

		/// <summary>
		/// d:glyph-orientation-horizontal attribute.
		/// </summary>
		public ISvgAngle GlyphOrientationHorizontal
		{
			get
			{
				return _glyphOrientationHorizontal;
			}
			set
			{
				object oldVal = _glyphOrientationHorizontal;
				_glyphOrientationHorizontal = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "GlyphOrientationHorizontal"));
			}
		}

		/// <summary>
		/// d:kerning attribute.
		/// </summary>
		public ISvgAnimatedLength Kerning
		{
			get
			{
				return _kerning;
			}
			set
			{
				object oldVal = _kerning;
				_kerning = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "Kerning"));
			}
		}

		/// <summary>
		/// d:letter-spacing attribute.
		/// </summary>
		public float LetterSpacing
		{
			get
			{
				return _letterSpacing;
			}
			set
			{
				object oldVal = _letterSpacing;
				_letterSpacing = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "LetterSpacing"));
			}
		}

		/// <summary>
		/// d:text-anchor attribute.
		/// </summary>
		public StringAlignment TextAnchor
		{
			get
			{
				return _textAnchor;
			}
			set
			{
				object oldVal = _textAnchor;
				_textAnchor = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "TextAnchor"));
			}
		}

		/// <summary>
		/// d:text-decoration attribute
		/// </summary>
		public FontStyle TextDecoration
		{
			get
			{
				return _textDecoration;
			}
			set
			{	
				object oldVal = _textDecoration;
				_textDecoration = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "TextDecoration"));
			}
		}

		/// <summary>
		/// d:font-family attribute.
		/// </summary>
		public FontFamily Font_Family
		{
			get
			{
				return _fontFamily;
			}
			set
			{
                object oldVal = _fontFamily;
                _fontFamily = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "Font_Family"));
			}
		}

		/// <summary>
		/// d:font-family attribute.
		/// </summary>
		public string FontName
		{
			get
			{
				return _fontName;
			}
			set
			{
                object oldVal = _fontName;
                _fontName = value;
				OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "FontName"));
			}
		}

		/// <summary>
		/// Specifies the size of the font.
		/// </summary>
		public float FontSize
		{
			get
			{
				return this._fontSize;
			}
			set
			{
                object oldVal = _fontSize;
                _fontSize = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "FontSize"));
			}
		}

		/// <summary>
		/// d:font-size-adjust attribute.
		/// </summary>
		public ISvgAnimatedNumber FontSizeAdjust
		{
			get
			{
				return _fontSizeAdjust;
			}
			set
			{
                object oldVal = _fontSizeAdjust;
                _fontSizeAdjust = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "FontSizeAdjust"));
			}
		}

		/// <summary>
		/// This is a separate FontStyle from TextDecoration, and each setter raises its own change.
		/// </summary>
		public FontStyle Font_Style
		{
			get
			{
				return this._fontStyle;
			}
			set
			{
                object oldVal = _fontStyle;
                _fontStyle = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "Font_Style"));
			}
		}

		/// <summary>
		/// Gets or sets the font weight.
		/// </summary>
		/// <value>The font weight.</value>
		public string FontWeight
		{
			get
			{
				return _fontWeight;
			}
			set
			{
                object oldVal = _fontWeight;
                _fontWeight = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "FontWeight"));
			}
		}

		/// <summary>
		/// d:text content.
		/// </summary>
		public string TextContent
		{
			get
			{
				return _text;
			}
			set
			{
                object oldVal = _text;
                _text = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldVal, value, "TextContent"));
			}
		}

        #endregion

        /// <summary>
        /// Serialization will not serialize the <see cref="System.Drawing.FontFamily"/>
        /// type. So we need to serialize the _fontFamilyName member and manually
        /// create the <see cref="System.Drawing.FontFamily"/> type when Deserialized.
        /// </summary>
        /// <param name="context"></param>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            if (this._fontFamily != null)
            {
                // Only the name survives serialization, so it is copied just before writing.
                this._fontFamilyName = _fontFamily.Name;
            }
        }

        #region IDeserializationCallback Members

        /// <summary>
        /// Serialization will not serialize the <see cref="System.Drawing.FontFamily"/>
        /// type. So we need to serialize the _fontFamilyName member and manually
        /// create the <see cref="System.Drawing.FontFamily"/> type when Deserialized.
        /// </summary>
        /// <param name="sender"></param>
        void IDeserializationCallback.OnDeserialization(Object sender)
        {
            // With no stored name, Font_Family stays null after deserialization.
            if (!string.IsNullOrEmpty(_fontFamilyName))
            {
                // The FontFamily constructor throws ArgumentException if no installed family has
                // this name, and that aborts deserialization.
                this._fontFamily = new FontFamily(this._fontFamilyName);
            }
        }

        #endregion
	}
}

/*
 * Turns an SVG fill or stroke paint into GDI+ brushes and pens for drawing a path. The paint type,
 * URI and color come from the element's computed style, or the type is forced by a given paint
 * server. GetBrush and GetPen choose a color source by paint type and read opacity and stroke
 * settings from the drawing attribute. The brush and pen they build are cached per instance and
 * reused until InvalidateBrush or InvalidatePen clears them.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi {

	using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
	using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;

	using ValvavelColor = Valvavel.Core.Presentation.VectorGraphics.Dom.Css.RgbColor;

	[System.SerializableAttribute()]
	public class GdiSvgPaint {

		/// <summary>
		/// Source of opacity, colors and stroke settings; when it is null, every getter below falls
		/// back to a fixed default.
		/// </summary>
		private IDrawingAttribute _element;
		private PaintServer ps;
		private SvgPaintType _paintType;
		private string _paintUri;
		private ValvavelColor _color;

		/// <summary>
		/// Not serialized, so after deserialization the brush and pen are rebuilt on first use.
		/// </summary>
		[System.NonSerialized()]
		private Brush m_Brush;
		[System.NonSerialized()]
		private System.Drawing.Pen m_Pen;
		/// <summary>
		/// Stays true unless the constructor finds the property set directly on the element.
		/// </summary>
		private bool _isInheritedProp = true;
		public GdiSvgPaint(SvgStyleableElement elm, string propName, IDrawingAttribute elem)
		{
			SvgPaint paint = new SvgPaint(elm.GetComputedStyle("").GetPropertyValue(propName));
			this._paintType = paint.PaintType;
			this._paintUri = paint.Uri;
			string elemUri = string.Empty;
			// The property counts as set here if it is an attribute or an inline style value;
			// otherwise the computed value came from elsewhere.
			if (elm.HasAttribute(propName) || !string.IsNullOrEmpty(elm.Style.GetPropertyValue(propName)))
			{
				this._isInheritedProp = false;
			}
			if (!string.IsNullOrEmpty(_paintUri))
			{
				elemUri = elm.ResolveUri(_paintUri);
			}
			// When there is no URI, elemUri stays empty.
			this.ps = PaintServer.CreatePaintServer(elm.OwnerDocument, elemUri);
			this._color = (ValvavelColor)paint.RgbColor;
			this._element = elem;
		}

		public GdiSvgPaint(IDrawingAttribute elem)
		{
			this._paintType = SvgPaintType.Unknown;
			this._element = elem;
		}

		/// <summary>
		/// When a paint server is given, _element is left null, so opacity and stroke settings use
		/// their defaults.
		/// </summary>
		public GdiSvgPaint(PaintServer paintServ, IDrawingAttribute elem)
		{
			if (paintServ != null)
			{
				this.ps = paintServ;
				this._paintType = SvgPaintType.Uri;
			}
			else
			{
				this._paintType = SvgPaintType.Unknown;
				this._element = elem;
			}
		}

		/// <summary>
		/// Returns a 0–255 alpha as 255 × (fill or stroke opacity) × element opacity, where
		/// float.MinValue means unset and counts as 1. For example, fill-opacity 0.5 and opacity
		/// 0.8 give 255 × 0.4 = 102. With no element the result is 255.
		/// </summary>
		private int GetOpacity(bool isFillOpacity)
		{
			double opacity = 255.0;
			if (_element != null)
			{
				float elementOpacity = _element.Opacity;
				float fillOpacity = 1.0f;
				float strokeOpacity = 1.0f;
				if(_element.FillOpacity != float.MinValue)
					fillOpacity = _element.FillOpacity;
				if(elementOpacity == float.MinValue)
					elementOpacity = 1.0f;
				if(_element.StrokeOpacity != float.MinValue)
					strokeOpacity = _element.StrokeOpacity;

				if (isFillOpacity)
				{
					opacity *= fillOpacity * elementOpacity;
				}
				else
				{
					opacity *= strokeOpacity * elementOpacity;
				}
				// Clamping keeps Color.FromArgb within its valid alpha range when opacities fall
				// outside 0–1.
				opacity = Math.Max(Math.Min(opacity, 255.0), 0.0);
			}
			return Convert.ToInt32(opacity);
		}

		private LineCap GetLineCap()
		{
            if (_element != null)
				return _element.StrokeLineCap;
			return LineCap.Flat;
		}

		private LineJoin GetLineJoin()
		{
			if (_element != null)
				return _element.StrokeLineJoin;
			return LineJoin.Miter;
		}

		/// <summary>
		/// A stroke width of float.MinValue means unset and gives the default of 1.
		/// </summary>
		private float GetStrokeWidth()
		{
			if (_element != null)
				if(_element.StrokeWidth != float.MinValue)
					return _element.StrokeWidth;
			return 1.0f;
		}

		private float GetMiterLimit()
		{
			if (_element != null)
				return _element.StrokeMiterLimit;
			return 4.0f;
		}

		private float[] GetDashArray(float strokeWidth)
		{
			if (_element != null)
				return _element.StrokeDashArray;
			return null;
		}

		private float GetDashOffset(float strokeWidth)
		{
			if (_element != null)
				return _element.StrokeDashOffset;
			return 0.0f;
		}

		public Brush GetBrush(GraphicsPath gp)
		{
			return GetBrush(gp, true);
		}

		/// <summary>
		/// isFill chooses fill or stroke opacity. A brush is cached only for the URI paint-server,
		/// RgbColor and final fallback cases. currentColor and UriCurrentColor brushes are rebuilt
		/// on each call.
		/// </summary>
		private Brush GetBrush(GraphicsPath gp, bool isFill)
		{
			if (this.m_Brush == null)
			{
				GdiSvgPaint elementPaint = null;
				SolidBrush resultBrush;
				int a;
				if (this._paintType == SvgPaintType.None)
				{
					return null;
				}
				else if (this._paintType == SvgPaintType.CurrentColor)
				{
					if (_element != null)
					{
						resultBrush = new SolidBrush(_element.RGBColor);
						a = GetOpacity(isFill);
						resultBrush.Color = Color.FromArgb(a, resultBrush.Color);
						return resultBrush;
					}
				}
				else
				{
					elementPaint = this;
				}
				// URI paint types use the paint server's brush, sized to the path bounds, when one
				// was found.
				if (this._paintType == SvgPaintType.Uri ||
					this._paintType == SvgPaintType.UriCurrentColor ||
					this._paintType == SvgPaintType.UriNone ||
					this._paintType == SvgPaintType.UriRgbColor ||
					this._paintType == SvgPaintType.UriRgbColorIccColor)
				{
					if (ps != null)
					{
						Brush resultBrush2 = ps.GetBrush(gp.GetBounds());
						if (resultBrush2 is LinearGradientBrush)
						{
							LinearGradientBrush lBrush = (LinearGradientBrush)resultBrush2;
							int opacity = GetOpacity(isFill);
							ColorBlend lBlend = lBrush.InterpolationColors;
							for (int i = 0; i < lBlend.Colors.Length; i++)
							{
								// Scales each stop's own alpha by the paint opacity. For example,
								// opacity 128 and stop alpha 100 give 128 × 100 / 255 = 50 with
								// integer division.
								lBlend.Colors[i] = Color.FromArgb(opacity * lBlend.Colors[i].A / 255, lBlend.Colors[i]);
							}
							// The blend is written back only when it holds more than one color.
							if (lBlend.Colors.Length > 1)
								lBrush.InterpolationColors = lBlend;
							Color[] lColors = lBrush.LinearColors;
							for (int i = 0; i < lColors.Length; i++)
							{
								lColors[i] = Color.FromArgb(opacity * lColors[i].A / 255, lColors[i]);
							}
							lBrush.LinearColors = lColors;
						}
						else if (resultBrush2 is PathGradientBrush)
						{
							PathGradientBrush pgBrush = (PathGradientBrush)resultBrush2;
							int opacity = GetOpacity(isFill);

							ColorBlend pgBlend = pgBrush.InterpolationColors;
							for (int i = 0; i < pgBlend.Colors.Length; i++)
							{
								pgBlend.Colors[i] = Color.FromArgb(opacity * pgBlend.Colors[i].A / 255, pgBlend.Colors[i]);
							}
							if (pgBlend.Colors.Length > 1)
								pgBrush.InterpolationColors = pgBlend;

							Color[] pgSurround = pgBrush.SurroundColors;
							for (int i = 0; i < pgSurround.Length; i++)
							{
								pgSurround[i] = Color.FromArgb(opacity * pgSurround[i].A / 255, pgSurround[i]);
							}
							pgBrush.SurroundColors = pgSurround;
						}
						this.m_Brush = resultBrush2;
						return resultBrush2;
					}
					else
					{
						// With no paint server, plain Uri and UriNone draw nothing, while the
						// other URI types fall back to their current or parsed color.
						if (this._paintType == SvgPaintType.UriNone || this._paintType == SvgPaintType.Uri)
						{
							return null;
						}
						else if (this._paintType == SvgPaintType.UriCurrentColor)
						{
							IPaintAttribute paintAttribute = _element;
							if (_element != null)
							{
								resultBrush = new SolidBrush(paintAttribute.RGBColor);
								a = GetOpacity(isFill);
								resultBrush.Color = Color.FromArgb(a, resultBrush.Color);
								return resultBrush;
							}
						}
						else
						{
							elementPaint = this;
						}
					}
				}
				else if (this._paintType == SvgPaintType.RgbColor)
				{
					if (_element != null)
					{
						resultBrush = new SolidBrush(_element.FillColor);
						a = GetOpacity(isFill);
						resultBrush.Color = Color.FromArgb(a, resultBrush.Color);
						m_Brush = resultBrush;
						return m_Brush;
					}
				}
				// Fallback: the color parsed in the constructor, with fill or stroke opacity
				// applied.
				if (elementPaint == null || elementPaint.FillColor == null)
					return null;
				resultBrush = new SolidBrush(elementPaint.FillColor.GdiColor);
				a = GetOpacity(isFill);
				resultBrush.Color = Color.FromArgb(a, resultBrush.Color);
				m_Brush = resultBrush;
			}
			return this.m_Brush;
		}

		/// <summary>
		/// A null result means no stroke is drawn. Paint type none, a zero width and a zero dash
		/// entry all return null without caching, so these checks run again on each call.
		/// </summary>
		public Pen GetPen(GraphicsPath gp)
		{
			if (this.m_Pen == null)
			{
				if (this._paintType == SvgPaintType.None)
				{
					return null;
				}
				float strokeWidth = GetStrokeWidth();
				if (strokeWidth == 0)
					return null;
				Pen resultPen = null;
				if (this._paintType == SvgPaintType.CurrentColor)
				{
					if (_element != null)
					{
						resultPen = new Pen(new SolidBrush(Color.FromArgb(GetOpacity(false), _element.RGBColor)), strokeWidth);
					}
				}
				else if (this._paintType == SvgPaintType.RgbColor)
				{
					if (_element != null)
					{
						// Also stores this stroke brush in the shared brush cache, so a later
						// GetBrush call returns it until InvalidateBrush.
						SolidBrush tempBrush = new SolidBrush(_element.StrokeColor);
						int a = GetOpacity(false);
						tempBrush.Color = Color.FromArgb(a, tempBrush.Color);
						this.m_Brush = tempBrush;
						resultPen = new Pen(tempBrush, strokeWidth);
					}
				}
				else
				{
					// For URI and other types, the brush is built with stroke opacity. Because of
					// the brush cache, it may be a brush already made by GetBrush.
					resultPen = new Pen(GetBrush(gp, false), strokeWidth);
				}
				if (resultPen != null)
				{
					float[] da = GetDashArray(strokeWidth);
					if (da != null)
					{
						for (int i = 0; i < da.Length; i++)
						{
							// A zero dash length makes the whole pen null.
							if (da[i] == 0)
								return null;
						}
						resultPen.DashPattern = da;
					}
					resultPen.DashOffset = GetDashOffset(strokeWidth);
					// One cap value is applied to both the start and the end of each line.
					resultPen.StartCap = resultPen.EndCap = GetLineCap();
					resultPen.LineJoin = GetLineJoin();
					resultPen.MiterLimit = GetMiterLimit();
				}
				this.m_Pen = resultPen;
			}
			return this.m_Pen;
		}

		public void InvalidateBrush()
		{
			this.m_Brush = null;
		}

		public void InvalidatePen()
		{
			this.m_Pen = null;
		}

		public PaintServer PaintServer
		{
			get { return ps; }
			// Switches the paint type to Uri but leaves any cached brush or pen in place, so
			// InvalidateBrush and InvalidatePen are needed for the new server to take effect.
			set
			{
				ps = value;
				this._paintType = SvgPaintType.Uri;
			}
		}

		/// <summary>
		/// Holds the color parsed from the style. It is null when the paint server or element-only
		/// constructor was used.
		/// </summary>
		public ValvavelColor FillColor
		{
			get { return _color; }
		}

		public string PaintUri
		{
			get { return _paintUri; }
		}

		public bool IsInheritedProp
		{
			get { return _isInheritedProp; }
		}

	}

}

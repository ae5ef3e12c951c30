/*
 * Turns SVG text content (text runs, tspan and tref) into GDI+ outline paths and writes its
 * attributes back to the DOM. SetAttributesFromDom builds one child node for each DOM text run,
 * tspan or tref, and hands each child the transform and the embedded SVG font. GetGraphicsPath
 * then walks the node and its children in order, passing a current text position by reference so
 * each run starts where the previous one ended. Each leaf uses one of three builders: SVG-font
 * glyph paths, per-glyph placement, or a whole-string GraphicsPath.AddString. The result is cached
 * in _gp until Invalidate disposes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Font;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using Valvavel.Core.Presentation.VectorGraphics.Text;
using Valvavel.Core.Presentation.VectorGraphics.WinGdi;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Text
{
	/// <summary>
	/// The Graphics fields and the cached path are excluded from serialization, so a deserialized
	/// node starts with them null and builds its path again on the first GetGraphicsPath call.
	/// </summary>
	[Serializable]
	public class SvgTextContent : GDIPathGraphicsNode
	{
		#region Member Variables

		#region Private Members

		/// <summary>
		/// GetGraphicsPathFromGDI traces outlines with a GDI font of this pixel size and scales
		/// them back down by sx = fontCurveSize / FontSize; for example, FontSize 20 gives sx = 50.
		/// </summary>
		const float fontCurveSize = 1000;

		/// <summary>
		/// Graphics used for GDI text measurement. GetTextSize and GetCharSize return empty sizes
		/// while it is null, and GetGraphicsPath copies it to tspan and text children that have
		/// none.
		/// </summary>
		[NonSerialized]
		private Graphics grfx;
		/// <summary>
		/// Rebuilt by each per-glyph builder with one slot per character. A slot stays null when
		/// the SVG font has no glyph or path for that character, and TransformString skips null
		/// slots.
		/// </summary>
		private SvgGlyph[] glyphArr;
		/// <summary>
		/// Lookup indexed by each raw point-type byte that GetPath reads back; the looked-up bytes
		/// become the types array for the GraphicsPath constructor, so a raw type must be below 8.
		/// </summary>
		private byte[] ConvertPathPointType = new byte[] { 0, 0x80, 1, 0x81, 3, 0x83, 0, 0x80 };

		protected TextAttributes _textAttributes;
		/// <summary>
		/// Cached outline for a leaf node; null means the next GetGraphicsPath call rebuilds it.
		/// </summary>
		[NonSerialized]
		protected GraphicsPath _gp;
		[NonSerialized]
		protected Graphics _grfx;

		#endregion Private Members

		/// <summary>
		/// SetAttributesFromDom assigns this directly for text elements; all other assignments go
		/// through TransformAttribute, which also invalidates the CTM matrix.
		/// </summary>
		protected ISvgAnimatedTransformList _transform;

		/// <summary>
		/// When non-null, leaf text is drawn from this font's glyph paths instead of a system font.
		/// </summary>
		protected SvgFont m_svgFont;

		#endregion Member Variables

		#region Constructors

		public SvgTextContent(string nodeType)
			: base(nodeType)
		{
			_textAttributes = new TextAttributes();

			m_svgFont = null;
			grfx = null;
			// Goes through the property setter, so InvalidateCTMTransformMatrix already runs
			// during construction.
			TransformAttribute = null;
		}

		#endregion Constructors

		#region Private Methods

		private StringFormat GetGDIStringFormat()
		{
			// A new StringFormat starts with Near alignment, and that alignment is kept when
			// anchoring is skipped.
			StringFormat sf = new StringFormat();
			// A tspan or tref without its own absolute x (float.MinValue marks it unset) continues
			// from the current position, so text-anchor is not applied to it.
			bool applyAlignment = true;
			if ((this is SvgTSpan || this is SvgTRef) && _textAttributes.X == float.MinValue)
				applyAlignment = false;
			if (applyAlignment)
				sf.Alignment = _textAttributes.TextAnchor;
			// Right-to-left mirrors the anchor: start (Near) becomes Far and end (Far) becomes
			// Near. The assignment replaces the flags, and vertical and trailing-space flags are
			// OR'd in after it.
			if (_textAttributes.Direction == StringFormatFlags.DirectionRightToLeft)
			{
				if (sf.Alignment == StringAlignment.Far) sf.Alignment = StringAlignment.Near;
				else if (sf.Alignment == StringAlignment.Near) sf.Alignment = StringAlignment.Far;
				sf.FormatFlags = StringFormatFlags.DirectionRightToLeft;
			}
			if (_textAttributes.WritingMode == StringFormatFlags.DirectionVertical)
				sf.FormatFlags |= StringFormatFlags.DirectionVertical;
			// Trailing spaces count toward measured width, so a run such as "a " still advances
			// past its space.
			sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			return sf;
		}

		private SvgFont GetInternalFont(SvgStyleableElement el)
		{
			SvgFont retFont = null;
			// The family list is searched only when the document declares font faces; otherwise
			// the result is null and system fonts are used.
			if (el.OwnerDocument.FontFaceCount > 0)
			{
				// The loop does not stop at the first match, so a later listed family wins. For
				// example, "A, B" with both registered yields B.
				foreach (string fn in el.GetPropertyValue("font-family").Split(','))
				{
					try
					{
						// Spaces and both quote kinds are stripped, so "'My Font'" is looked up as
						// My Font.
						string fName = fn.Trim(' ', '\'', '\"');
						Dictionary<string, SvgFont> collFonts = InternalFontCollection.GetInternalFonts(el.OwnerDocument);
						if (collFonts.ContainsKey(fName))
							retFont = collFonts[fName];
					}
					catch
					{ }
				}
			}
			return retFont;
		}

		private int GetGDIStyle()
		{
			int style = 0;
			string fName = _textAttributes.FontName;
			fName = fName.Trim(' ', '\'', '\"');
			// Bold comes from the keywords bold or bolder, from weights 600 to 900, or from a
			// family name ending in "-bold" in any case. For example, 'Foo-Bold' trims to Foo-Bold
			// and matches.
			if (_textAttributes.FontWeight == "bold" || _textAttributes.FontWeight == "bolder" ||
				_textAttributes.FontWeight == "600" || _textAttributes.FontWeight == "700" ||
				_textAttributes.FontWeight == "800" || _textAttributes.FontWeight == "900" ||
				(fName.Length >= 5 && fName.Substring(fName.Length - 5).ToLower() == "-bold"))
			{
				style |= (int)FontStyle.Bold;
			}
			if (_textAttributes.Font_Style == FontStyle.Italic)
			{
				style |= (int)FontStyle.Italic;
			}
			// TextDecoration is compared as a single value, so at most one of strikeout or
			// underline is added.
			if (_textAttributes.TextDecoration == FontStyle.Strikeout)
				style |= (int)FontStyle.Strikeout;
			else if (_textAttributes.TextDecoration == FontStyle.Underline)
				style |= (int)FontStyle.Underline;
			return style;
		}

		private Size GetTextSize()
		{
			if (grfx != null)
			{
				string str = _textAttributes.TextContent;
				float size = _textAttributes.FontSize;
				FontFamily fam = _textAttributes.Font_Family;
				if (fam == null) fam = new FontFamily("Arial");
				// Arial stands in for a missing family, and the size is in pixels.
				System.Drawing.Font drawFont = new System.Drawing.Font(fam, size, GraphicsUnit.Pixel);
				IntPtr hdc = grfx.GetHdc();
				// The HFONT is selected into the HDC for GetTextExtentPoint32. Reselecting the
				// previous font returns the temporary HFONT, which is then deleted. The HDC must
				// be released before the Graphics is used again.
				IntPtr prev = GdiImport.SelectObject(hdc, drawFont.ToHfont());
				Size size2;
				GdiImport.GetTextExtentPoint32(hdc, str, str.Length, out size2);
				GdiImport.DeleteObject(GdiImport.SelectObject(hdc, prev));
				grfx.ReleaseHdc(hdc);
				return size2;
			}
			else
				return Size.Empty;
		}

		/// <summary>
		/// Measures a single character of TextContent, not of the text passed to the caller. A 0x0
		/// result while grfx is null tells the per-glyph builder to outline the character with
		/// GraphicsPath.AddString.
		/// </summary>
		private Size GetCharSize(int charNum)
		{
			Size size;
			if (grfx != null)
			{
				char ch = _textAttributes.TextContent[charNum];
				float size2 = _textAttributes.FontSize;
				FontFamily fam = _textAttributes.Font_Family;
				if (fam == null) fam = new FontFamily("Arial");
				System.Drawing.Font drawFont = new System.Drawing.Font(fam, size2, GraphicsUnit.Pixel);
				IntPtr hdc = grfx.GetHdc();
				IntPtr prev = GdiImport.SelectObject(hdc, drawFont.ToHfont());
				GdiImport.GetTextExtentPoint32(hdc, ch.ToString(), 1, out size);
				GdiImport.DeleteObject(GdiImport.SelectObject(hdc, prev));
				grfx.ReleaseHdc(hdc);
			}
			else
				size = new Size(0, 0);
			return size;
		}

		/// <summary>
		/// Places the glyphs along a line from strtPt and advances strtPt by reference, so the
		/// caller gets the pen position after the run. The combined outline is appended to gp and
		/// also returned.
		/// </summary>
		private GraphicsPath TransformString(string text, SvgGlyph[] glyphs, ref PointF strtPt,
			StringFormat sf, float charSpace, float wordSpace, float lineSpace, GraphicsPath gp)
		{
			GraphicsPath allChar = new GraphicsPath();
			allChar.FillMode = FillMode.Winding;
			// float.MinValue means letter-spacing is unset, which is treated as zero extra space.
			if (charSpace == float.MinValue) charSpace = 0;
			PointF strtPt2 = strtPt;
			float extTrans = 0f;
			float extTrans2 = 0f;
			Matrix charTransform = new Matrix();

			if ((sf.FormatFlags & StringFormatFlags.DirectionVertical) == 0)
			{
				for (int ictr = 0; ictr < text.Length; ictr++)
					if (glyphs[ictr] != null)
						if (Char.IsWhiteSpace(text, ictr))
							strtPt.X = strtPt.X + (Math.Max(glyphs[ictr].Bound.Width, glyphs[ictr].ABCRect.Width) + wordSpace);
						else
						{
							// The glyph's top is placed one ABC height above the pen's Y, so the
							// pen Y acts as the baseline.
							glyphs[ictr].TranslateChar(strtPt.X, strtPt.Y - glyphs[ictr].ABCRect.Height);
							strtPt.X = strtPt.X + (Math.Max(glyphs[ictr].Bound.Width, glyphs[ictr].ABCRect.Width) + charSpace);
							if (glyphs[ictr].Path.PointCount > 0)
								allChar.AddPath(glyphs[ictr].Path, false);
						}
			}
			else
			{
				for (int ictr = 0; ictr < text.Length; ictr++)
					if (glyphs[ictr] != null)
						if (Char.IsWhiteSpace(text, ictr))
							strtPt.Y = strtPt.Y + (Math.Max(glyphs[ictr].Bound.Height, glyphs[ictr].ABCRect.Height) + wordSpace);
						else
						{
							glyphs[ictr].TranslateChar(strtPt.X, strtPt.Y);
							// Vertical runs advance by a fixed step of lineSpace plus charSpace,
							// not by each glyph's own height.
							strtPt.Y = strtPt.Y + lineSpace + charSpace;
							if (glyphs[ictr].Path.PointCount > 0)
								allChar.AddPath(glyphs[ictr].Path, false);
						}
				// The whole vertical run is moved up by half its length for Center and by its full
				// length for Far. For example, a run from Y=10 to Y=70 with Center moves up 30.
				// strtPt keeps the unshifted end position.
				if (sf.Alignment == StringAlignment.Center)
					extTrans2 = -((strtPt.Y - strtPt2.Y) / 2);
				else if (sf.Alignment == StringAlignment.Far)
					extTrans2 = -((strtPt.Y - strtPt2.Y));
				if (extTrans != 0 || extTrans2 != 0)
				{
					charTransform.Translate(extTrans, extTrans2);
					allChar.Transform(charTransform);
				}
			}
			gp.AddPath(allChar, false);
			return allChar;
		}

		#endregion Private Methods

		#region GDIPathGraphicsNode Members

		protected override IDrawingAttribute GetDrawingAttribute()
		{
			return _textAttributes;
		}

		protected override IGraphicsAttribute GetGraphicsAttribute()
		{
			return _textAttributes;
		}

		protected override void SetQuality(GraphicsWrapper gr)
		{
			base.SetQuality(gr);
			Graphics grfx = gr.Graphics;
			// Anti-aliasing is turned on unless text-rendering asks for optimizeSpeed.
			if (_textAttributes.TextRendering != TextRenderingEnum.OptimizeSpeed)
				grfx.SmoothingMode = SmoothingMode.AntiAlias;
		}

		/// <summary>
		/// If this element or parent text element has x and y value set
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		protected PointF GetCurrentTextPosition(PointF p)
		{
			// An absolute x or y replaces the coordinate, then dx and dy are added; float.MinValue
			// marks any of them unset. For example, p=(50,20) with y=30, dx=5 and x unset gives
			// (55,30).
			if (_textAttributes.X != float.MinValue)
				p.X = _textAttributes.X;
			if (_textAttributes.Y != float.MinValue) //TSpan may contain relative y value but not absolute
				p.Y = _textAttributes.Y;
			if (_textAttributes.Dx != float.MinValue)
				p.X += _textAttributes.Dx;
			if (_textAttributes.Dy != float.MinValue)
				p.Y += _textAttributes.Dy;
			return p;
		}

		/// <summary>
		/// Per-glyph builder, chosen when letter-spacing, vertical writing or glyph orientation is
		/// set. Before the glyphs are laid out, ctp is moved right by xshift and down by the font
		/// descent. TransformString then advances ctp past the text.
		/// </summary>
		protected void AddGraphicsPath(ref PointF ctp, string text, bool perGlyph, GraphicsPath gp)
		{
			// Whitespace-only text returns without moving ctp.
			if (string.IsNullOrEmpty(text.Trim()))
				return;

			float spacing = _textAttributes.LetterSpacing;
			float size = _textAttributes.FontSize;
			FontFamily fam = _textAttributes.Font_Family;
			if (fam == null) fam = new FontFamily("Arial");
			int style = GetGDIStyle();

			StringFormat sf = GetGDIStringFormat();
			float xshift = 0.0f;

			// The offset is a sixth of the font size, positive for Near and negative for Far. For
			// example, size 24 with Near gives 4.
			if (sf.Alignment == StringAlignment.Near)
				xshift = size * 1f / 6f;
			else if (sf.Alignment == StringAlignment.Far)
				xshift = -size * 1f / 6f;

			// The descent is converted from design units to pixels: cell descent * size / em
			// height.
			float descent = ((float)fam.GetCellDescent((FontStyle)style)) *
				size / fam.GetEmHeight((FontStyle)style);

			ctp.X += xshift;
			ctp.Y += descent;

			float wordspace = 1f;
			float charspace = 0f;
			// letter-spacing is scaled by a tenth of the font size; for example, spacing 2 at size
			// 20 gives 4 extra pixels per glyph. The word gap stays fixed at 1.
			if (spacing != float.MinValue)
				charspace = spacing * size * 0.1f;

			System.Drawing.Font drawFont = new System.Drawing.Font(fam, size, GraphicsUnit.Pixel);
			glyphArr = new SvgGlyph[text.Length];
			for (int strpos = 0; strpos < text.Length; strpos++)
			{
				Size charSize = GetCharSize(strpos); //width of a character as a whole 

				char ch = text[strpos];
				string s = ch.ToString();

				// The ascent always uses Regular-style metrics, whatever the active style.
				float u_ascent = (((float)(fam.GetCellAscent(FontStyle.Regular))) / fam.GetEmHeight(FontStyle.Regular)) * size;
				RectangleF char_ABCRect;
				// A 0x0 size (no Graphics) outlines the character from the string path at the
				// origin and takes its width from that path's bounds. Otherwise the glyph is built
				// from the font and the GDI-measured width is used. Both cases use descent plus
				// ascent as the height.
				if (charSize.Height == 0 && charSize.Width == 0)
				{
					GraphicsPath text_gp = new GraphicsPath();
					text_gp.StartFigure();
					PointF charCtp = new PointF(0.0f, 0.0f);
					text_gp.AddString(s, fam, style, size, charCtp, sf);
					char_ABCRect = new RectangleF(0f, 0f, text_gp.GetBounds().Width, descent + u_ascent);

					glyphArr[strpos] = new SvgGlyph(s[0], grfx, text_gp);
				}
				else
				{
					glyphArr[strpos] = new SvgGlyph(s[0], grfx, drawFont);
					char_ABCRect = new RectangleF(0f, 0f, charSize.Width, descent + u_ascent);
				}
				glyphArr[strpos].ABCRect = char_ABCRect;
				{ // apply glyph-orientation-vertical to each character
					// The vertical glyph orientation angle is applied to every glyph, including
					// glyphs in horizontal text.
					glyphArr[strpos].RotateChar((int)_textAttributes.GlyphOrientationVertical.Value);
				}
			}
			{
				// The font's line height is the fixed vertical step between glyphs.
				float tallestheight = drawFont.Height;
				TransformString(text, glyphArr, ref ctp, sf, charspace, wordspace, tallestheight, gp);
			}
		}

		/// <summary>
		/// Whole-string builder used when no per-glyph features apply. It outlines the text in one
		/// AddString call and then advances ctp.X past it.
		/// </summary>
		protected void AddGraphicsPath(ref PointF ctp, string text, GraphicsPath gp)
		{
			if (string.IsNullOrEmpty(text.Trim()))
				return;

			float size = _textAttributes.FontSize;
			FontFamily fam = _textAttributes.Font_Family;
			if (fam == null) fam = new FontFamily("Arial");
			int style = GetGDIStyle();

			StringFormat sf = GetGDIStringFormat();

			float xshift = 0;
			if (sf.Alignment == StringAlignment.Near)
				xshift = size * 1f / 6f;
			else if (sf.Alignment == StringAlignment.Far)
				xshift = -size * 1f / 6f;

			float u_size = fam.GetEmHeight((FontStyle)style);
			float u_ascent = ((float)fam.GetCellAscent((FontStyle)style)) / u_size * size;

			// AddString places the layout box's top at the given point, so subtracting the ascent
			// puts the baseline on ctp.Y. xshift is subtracted here, the opposite sign of the
			// per-glyph builder.
			PointF strpos = new PointF(ctp.X, ctp.Y - u_ascent);

			strpos.X -= xshift;
			GraphicsPath lGP = new GraphicsPath();
			lGP.StartFigure();
			lGP.AddString(text, fam, style, size, strpos, sf);
			if (!lGP.GetBounds().IsEmpty)
			{
				// The pen advances by the path width plus a quarter of the font size; the width is
				// halved for Center and dropped for Far. For example, width 100 at size 16 with
				// Near gives ctp.X += 104. Empty bounds leave ctp unchanged.
				float addX = lGP.GetBounds().Width;
				if (sf.Alignment == StringAlignment.Center)
					addX /= 2;
				else if (sf.Alignment == StringAlignment.Far)
					addX = 0;

				ctp.X += addX + size / 4;
			}
			if (lGP.PointCount > 0)
				gp.AddPath(lGP, false);

			lGP.Dispose();
		}

		/// <summary>
		/// Adds graphics path to the specified graphics path for the text given in text param.
		/// Text glyphs are used to draw the text instead of system font
		/// </summary>
		/// <param name="ctp"></param>
		/// <param name="text"></param>
		/// <param name="svgFont"></param>
		/// <param name="gp"></param>
		protected void AddGraphicsPathWithGlyphs(ref PointF ctp, string text, SvgFont svgFont, GraphicsPath gp)
		{
			// Unlike the other builders, whitespace-only text is not trimmed away here, so spaces
			// still advance the pen.
			if (string.IsNullOrEmpty(text))
				return;
			if (gp == null)
				return;


			float size = _textAttributes.FontSize;
			float spacing = _textAttributes.LetterSpacing;
			StringFormat sf = GetGDIStringFormat();


			// Defaults are half the font size between words and a tenth of it between glyphs.
			// letter-spacing replaces the glyph gap with spacing * size * 0.1.
			float wordspace = size / 2f;
			float charspace = size * 0.1f;
			if (spacing != float.MinValue)
				charspace = spacing * size * 0.1f;
			
			glyphArr = new SvgGlyph[text.Length];
			for (int strpos = 0; strpos < text.Length; strpos++)
			{
				SvgGlyphObject glyph = svgFont.GetGlyph(text[strpos].ToString());
				if (glyph != null)
				{
					// A zero horiz-adv-x becomes 1 so size/advance stays finite. For example, size
					// 20 with advance 500 widens the glyph box by 0.04.
					int advance = glyph.Horiz_adv_x;
					if (advance == 0)
						advance = 1;

					char ch = text[strpos];
					string s = ch.ToString();

					GraphicsPath text_gp = svgFont.GetGlyphPath(glyph, size, text[strpos].ToString());
					if (text_gp != null)
					{
						RectangleF bounds = text_gp.GetBounds();
						RectangleF char_ABCRect = new RectangleF(0f, 0f, bounds.Width + size/advance, bounds.Height);

						glyphArr[strpos] = new SvgGlyph(s[0], grfx, text_gp);
						glyphArr[strpos].ABCRect = char_ABCRect;
						glyphArr[strpos].RotateChar((int) _textAttributes.GlyphOrientationVertical.Value);
					}
				}
			}
			//Now do the appopriate transform depending on all the paramters.
			float tallestheight = size;
			// The font size itself is used as the vertical step for vertical runs.
			TransformString(text, glyphArr, ref ctp, sf, charspace, wordspace, tallestheight, gp);
		}

		/// <summary>
		/// Draws the text into a GDI path on grfx's HDC, or on a temporary 1x1 bitmap when grfx is
		/// null, at fontCurveSize pixels. It then reads the points back, scales them down and moves
		/// them to ctp. It returns null for whitespace-only text, for a path of four points or
		/// fewer, or when any exception is swallowed.
		/// </summary>
		protected GraphicsPath GetGraphicsPathFromGDI(PointF ctp, string text)
		{
			GraphicsPath gp = null;
			Bitmap bmp = null;
			try
			{
				if (string.IsNullOrEmpty(text.Trim()))
					return gp;

				float spacing = _textAttributes.LetterSpacing;
				float size = _textAttributes.FontSize;
				FontFamily fam = _textAttributes.Font_Family;
				float sx = fontCurveSize / size;
				if (fam == null) fam = new FontFamily("Arial");
				int style = GetGDIStyle();

				Graphics grfx;
				if (this.grfx == null)
				{
					bmp = new Bitmap(1, 1);
					grfx = Graphics.FromImage(bmp);
				}
				else
					grfx = this.grfx;
				// GDI units are converted through DPI/72; at 96 DPI this is about 1.333.
				float mulX = grfx.DpiX / 72f;
				float mulY = grfx.DpiY / 72f;
				IntPtr hdc = grfx.GetHdc();
				try
				{
					IntPtr f = new System.Drawing.Font(fam, fontCurveSize, (FontStyle)style, GraphicsUnit.Pixel).ToHfont();
					try
					{
						IntPtr prev = GdiImport.SelectObject(hdc, f);

						int n = text.Length;
						// These buffers are pinned only for the GetCharacterPlacement call, which
						// fills them through raw pointers. The handles are freed right after it,
						// and dx is then read as an ordinary array.
						int[] o = new int[n], dx = new int[n], cp = new int[n], cls = new int[n];
						ushort[] glyphs = new ushort[n];
						GdiImport.GCP_RESULTS lpResults = new GdiImport.GCP_RESULTS();
						lpResults.lStructSize = Marshal.SizeOf(typeof(GdiImport.GCP_RESULTS));
						lpResults.lpOutString = new String('\0', n + 10);
						GCHandle hOrder = GCHandle.Alloc(o, GCHandleType.Pinned);
						GCHandle hDx = GCHandle.Alloc(dx, GCHandleType.Pinned);
						GCHandle hCaret = GCHandle.Alloc(cp, GCHandleType.Pinned);
						GCHandle hClass = GCHandle.Alloc(cls, GCHandleType.Pinned);
						GCHandle hGlyphs = GCHandle.Alloc(glyphs, GCHandleType.Pinned);
						lpResults.lpOrder = hOrder.AddrOfPinnedObject();
						lpResults.lpDx = hDx.AddrOfPinnedObject();
						lpResults.lpCaretPos = hCaret.AddrOfPinnedObject();
						lpResults.lpClass = hClass.AddrOfPinnedObject();
						lpResults.lpGlyphs = hGlyphs.AddrOfPinnedObject();
						lpResults.nGlyphs = n;
						lpResults.nMaxFit = 0;
						int res = GdiImport.GetCharacterPlacement(hdc, text, n, 0, ref lpResults, GdiImport.GCP_USEKERNING);
						hClass.Free();
						hCaret.Free();
						hOrder.Free();
						hDx.Free();
						hGlyphs.Free();

						// A nonzero result supplies per-character advances in dx. letter-spacing
						// is added to each advance in traced units: spacing * mulX * sx. For
						// example, spacing 1 at 96 DPI and size 20 adds about 67.
						if (res != 0)
						{
							if (spacing != float.MinValue)
							{
								for (int i = 0; i < dx.Length; i++)
									dx[i] = (int)Math.Round(dx[i] + spacing * mulX * sx);
							}
							Rectangle rect = new Rectangle();
							GdiImport.BeginPath(hdc);
							GdiImport.ExtTextOut(hdc, 0, 0, 0, ref rect, text, n, dx);
							GdiImport.EndPath(hdc);
						}
						else
						{
							// Fallback path: the extra spacing goes through SetTextCharacterExtra,
							// and the finally block restores the old value. int.MinValue marks
							// that nothing was changed.
							int spacingOld = int.MinValue;
							if (spacing != float.MinValue)
								spacingOld = GdiImport.SetTextCharacterExtra(hdc, (int)Math.Round(spacing * mulX * sx));
							try
							{
								GdiImport.BeginPath(hdc);
								GdiImport.TextOut(hdc, 0, 0, text, n);
								GdiImport.EndPath(hdc);
							}
							finally
							{
								if (spacing != float.MinValue && spacingOld != int.MinValue)
									GdiImport.SetTextCharacterExtra(hdc, spacingOld);
							}
						}
						// The previous font is reselected before DeleteObject, so the HFONT is not
						// selected in the DC when it is deleted.
						GdiImport.SelectObject(hdc, prev);
					}
					finally
					{
						GdiImport.DeleteObject(f);
					}

					// Calling GetPath with null buffers and zero size returns the point count,
					// which sizes the second call.
					int nb = GdiImport.GetPath(hdc, null, null, 0);
					if (nb > 4)
					{
						//removing first 4 path symbols
						Point[] points = new Point[nb];
						byte[] types = new byte[nb];
						GdiImport.GetPath(hdc, points, types, nb);
						Point[] points2 = new Point[nb - 4];
						byte[] types2 = new byte[nb - 4];
						for (int i = 4; i < nb; i++)
						{
							// Each type byte is translated through the lookup table while points
							// are copied, shifted down by the four skipped entries.
							types2[i - 4] = ConvertPathPointType[types[i]];
							points2[i - 4] = points[i];
						}
						gp = new GraphicsPath(points2, types2);
						Matrix mx = new Matrix();
						// Scaling comes first so that the following translation to ctp is in
						// unscaled user units.
						mx.Scale(1 / sx / mulX, 1 / sx / mulY);
						gp.Transform(mx);
						mx.Reset();
						mx.Translate(ctp.X, ctp.Y);
						gp.Transform(mx);
					}
				}
				finally
				{
					// The HDC is released before any disposal. The Graphics and bitmap are
					// disposed only when this method created them.
					grfx.ReleaseHdc(hdc);
					if (bmp != null)
					{
						grfx.Dispose();
						bmp.Dispose();
					}
				}
			}
			catch
			{ }
			return gp;
		}

		/// <summary>
		/// Builds only while no path is cached. A node without children outlines its own text into
		/// a new path and caches it in _gp. A node with children resolves the position and passes
		/// ctp and gp to each child in order, so each child starts where the previous one ended.
		/// </summary>
		protected virtual void GetGraphicsPath(ref PointF ctp, GraphicsPath gp)
		{
			if (_gp == null)
			{
				GraphicsPath p = new GraphicsPath();

				ctp = GetCurrentTextPosition(ctp); //Only do for absolute position elements
				//Handle baseline-shift
				double shift = 0.0;
				// baseline-shift is a percentage of the font size, or sub (-0.6 × size), super
				// (+0.6 × size), baseline (0), or a plain number. For example, "50%" at size 20
				// gives 10.
				if (!string.IsNullOrEmpty(_textAttributes.BaselineShift))
				{
					float fontSize = _textAttributes.FontSize;
					if (_textAttributes.BaselineShift.EndsWith("%"))
						shift = (SvgNumber.ParseToFloat(_textAttributes.BaselineShift.Substring(0, _textAttributes.BaselineShift.Length - 1)) / 100.0f) * fontSize;
					else if (_textAttributes.BaselineShift == "sub")
						shift = -0.6f * fontSize;
					else if (_textAttributes.BaselineShift == "super")
						shift = 0.6f * fontSize;
					else if (_textAttributes.BaselineShift == "baseline")
						shift = 0.0;
					else
						shift = SvgNumber.ParseToFloat(_textAttributes.BaselineShift);
				}

				if (_childNodesList.Count == 0)
				{
					p.StartFigure();
					string textContent = _textAttributes.TextContent;

					if (!string.IsNullOrEmpty(textContent))
					{
						// The shift raises the text while it is drawn and is undone afterwards, so
						// following runs keep the original baseline.
						ctp.Y -= (float)shift;
						float spacing = _textAttributes.LetterSpacing;
						StringFormat sf = GetGDIStringFormat();
						ISvgAngle glyphOrientation = _textAttributes.GlyphOrientationVertical;
						SvgFont svgFont = this.m_svgFont;

						// An SVG font takes priority. Otherwise letter-spacing, vertical writing
						// or a nonzero glyph orientation selects per-glyph layout, and all other
						// text uses the whole-string builder.
						if (svgFont != null)
							AddGraphicsPathWithGlyphs(ref ctp, textContent, svgFont, p);
						else if (spacing != float.MinValue || (sf.FormatFlags & StringFormatFlags.DirectionVertical) != 0 || glyphOrientation.Value != 0)
							AddGraphicsPath(ref ctp, textContent, true, p);
						else
							AddGraphicsPath(ref ctp, textContent, p);
						ctp.Y += (float)shift;

					}
					p.CloseFigure();
					_gp = p;
				}

				foreach (GraphicsNode gn in _childNodesList)
				{
					if (gn is SvgTRef)
						((SvgTRef)gn).GetGraphicsPath(ref ctp, gp);
					else if (gn is SvgTSpan)
					{
						SvgTSpan tspan = (SvgTSpan)gn;
						// A child's own Graphics is kept; only a missing one is filled from this
						// node. tref children receive none.
						if (tspan.grfx == null)
							tspan.grfx = grfx;
						tspan.GetGraphicsPath(ref ctp, gp);
					}
					else if (gn is SvgText)
					{
						SvgText text = (SvgText)gn;
						if (text.grfx == null)
							text.grfx = grfx;
						text.GetGraphicsPath(ref ctp, gp);
					}
				}
			}
		}

		public SvgFont Font
		{
			get { return m_svgFont; }
			set { m_svgFont = value; }
		}

		public Graphics Grfx
		{
			get { return grfx; }
			// Assigning a Graphics does not invalidate an already cached path.
			set { grfx = value; }
		}

		public TextAttributes Attributes
		{
			get { return _textAttributes; }
		}


		public ISvgAnimatedTransformList TransformAttribute
		{
			get { return _transform; }
			set
			{
				// Every assignment, including null, invalidates the cached CTM matrix.
				_transform = value;
				InvalidateCTMTransformMatrix();
			}
		}

		public override Matrix GetTransform()
		{
			// Without a transform the identity matrix is returned. Otherwise the animated list's
			// total matrix is copied into a 2x3 GDI+ matrix.
			Matrix mtx = new Matrix();
			if (_transform != null)
			{
				SvgMatrix mx = ((SvgTransformList)_transform.AnimVal).TotalMatrix;
				mtx = new Matrix(mx.A, mx.B, mx.C, mx.D, mx.E, mx.F);
			}
			return mtx;
		}

		// an element subclass overrides this function to set an element-specific attribute
		public override void SetAttribute(string attName, string attValue)
		{
			// x, y, dx, dy and font-size are parsed with 0 as the fallback and discard the cached
			// path. Names not handled here go to the base class.
			switch (attName)
			{
				case "x":
					_textAttributes.X = StringUtil.GetFloatValue(attValue, 0);
					Invalidate();
					break;

				case "y":
					_textAttributes.Y = StringUtil.GetFloatValue(attValue, 0);
					Invalidate();
					break;

				case "dx":
					_textAttributes.Dx = StringUtil.GetFloatValue(attValue, 0);
					Invalidate();
					break;

				case "dy":
					_textAttributes.Dy = StringUtil.GetFloatValue(attValue, 0);
					Invalidate();
					break;

				case "font-size":
					_textAttributes.FontSize = StringUtil.GetFloatValue(attValue, 0);
					Invalidate();
					break;

				case "transform":
					if (ChildNodesList.Count > 0)
					{
						//Move the setting of transform attribute to children so that the setting bboxunits, referencedby and 
						// transform attribute in sequence does not cause to return GraphicsPath set to null other wise the rest of the text nodes would be blank.
						TransformAttribute = null;
					}
					else
						TransformAttribute = new SvgAnimatedTransformList(attValue);
					break;

				default:
					base.SetAttribute(attName, attValue);
					break;
			}
			// Each GDIPathGraphicsNode child receives the same attribute. For any attribute other
			// than transform, this node's own transform is cleared once for each such child.
			foreach (RenderingNode rn in ChildNodesList)
			{
				if (rn is GDIPathGraphicsNode)
				{
					if (attName != "transform")
						TransformAttribute = null;
					(rn as GDIPathGraphicsNode).SetAttribute(attName, attValue);
				}
			}
		}

		public override void SetAttributesFromDom<T>(T svgEl)
		{
			// Only text content elements are handled; for any other element the call does nothing.
			// Only a text element reads its own transform attribute.
			SvgTextContentElement el = svgEl as SvgTextContentElement;
			if (el != null)
			{
				if (svgEl is SvgTextElement)
					_transform = new SvgAnimatedTransformList(el.GetAttribute("transform"));
				m_svgFont = GetInternalFont(el);
				// The children are rebuilt from scratch, so calling this again does not duplicate
				// runs.
				if (_childNodesList.Count > 0)
					_childNodesList.Clear();
				foreach (XmlNode xn in el.ChildNodes)
				{
					// Each text run becomes an SvgText that takes the element's attributes plus
					// the run's string. Only text runs, tspan and tref are turned into children.
					if (xn.NodeType == XmlNodeType.Text)
					{
						SvgText text_node = new SvgText("text");
						SetChildNode(text_node);
						text_node.SetAttributesFromDom(el);
						text_node.Attributes.TextContent = xn.Value;
						text_node.TransformAttribute = _transform;
						text_node.m_svgFont = m_svgFont;
					}
					else if (xn is SvgTSpanElement)
					{
						SvgTSpan tspan = new SvgTSpan("tspan");
						SetChildNode(tspan);
						// When a tspan is the element's only child, the parent's x and y are
						// resolved as viewport lengths and set on the tspan. This happens before
						// the tspan applies its own element.
						if (el.ChildNodes.Count == 1)
						{ //slight hack
							string strval = el.GetAttribute("x");
							if (!string.IsNullOrEmpty(strval))
							{
								SvgLength lenval = new SvgLength(el, "x", SvgLengthDirection.Viewport, strval);
								tspan.Attributes.X = (float)lenval.Value;
							}
							strval = el.GetAttribute("y");
							if (!string.IsNullOrEmpty(strval))
							{
								SvgLength lenval = new SvgLength(el, "y", SvgLengthDirection.Viewport, strval);
								tspan.Attributes.Y = (float)lenval.Value;
							}
						}
						tspan.SetAttributesFromDom(xn as SvgTSpanElement);
						tspan.TransformAttribute = _transform;
						tspan.m_svgFont = this.m_svgFont;
					}
					else if (xn is SvgTRefElement)
					{
						SvgTRef tref = new SvgTRef("tref");

						SetChildNode(tref);
						tref.SetAttributesFromDom(xn as SvgTRefElement);
						tref.TransformAttribute = _transform;
						tref.m_svgFont = this.m_svgFont;
					}
				}
				// Once children exist, the transform is held by them, and this node's own
				// transform is cleared.
				if (ChildNodesList.Count > 0)
					TransformAttribute = null;
			}
		}

		public override void Invalidate()
		{
			// The cached path is disposed under the shared lock, so the next GetGraphicsPath call
			// rebuilds it. The bounding rectangle is reset as well.
			lock (_lockObject)
			{
				if (_gp != null)
				{
					_gp.Dispose();
					_gp = null;
				}
			}
			InvalidateBoundingRect();
		}

		public override void UpdateDomElement(ISvgElement pNode)
		{
			SvgElement parentNode = pNode as SvgElement;
			if (parentNode == null)
				return;
			SvgDocument ownerDoc = parentNode.OwnerDocument;
			// The owner document is marked static while the attributes are written and reset
			// afterwards.
			ownerDoc.Static = true;
			SvgTextContentElement textNode;
			// A text element is created and appended to the parent when this node has no DOM node
			// yet.
			if (DomNode == null)
			{
				textNode = new SvgTextElement(string.Empty, "text", NameSpace, ownerDoc);
				DomNode = textNode;
				parentNode.AppendChild(textNode);
			}
			textNode = DomNode as SvgTextContentElement;
			if (textNode != null)
			{
				// Numbers are written with a '.' decimal separator under any current culture; for
				// example, 12.5 is written as "12.5".
				CultureInfo cInfo = new CultureInfo("en-US", false);
				NumberFormatInfo nInfo = cInfo.NumberFormat;
				nInfo.NumberDecimalSeparator = ".";
				AttributeWriter.UpdateDOMDrawingAttributes(_textAttributes, textNode);
				// Attributes still holding the float.MinValue sentinel are not written.
				if (_textAttributes.X != float.MinValue)
					textNode.SetAttribute("x", _textAttributes.X.ToString(nInfo));
				if (_textAttributes.Y != float.MinValue)
					textNode.SetAttribute("y", _textAttributes.Y.ToString(nInfo));
				if (_textAttributes.Dx != float.MinValue)
					textNode.SetAttribute("dx", _textAttributes.Dx.ToString(nInfo));
				if (_textAttributes.Dy != float.MinValue)
					textNode.SetAttribute("dy", _textAttributes.Dy.ToString(nInfo));
				if (!string.IsNullOrEmpty(_textAttributes.FontName))
					textNode.SetAttribute("font-family", _textAttributes.FontName);
				if (_textAttributes.FontSize > float.MinValue)
					textNode.SetAttribute("font-size", _textAttributes.FontSize.ToString(nInfo));
				if (_textAttributes.LetterSpacing > float.MinValue)
					textNode.SetAttribute("letter-spacing", _textAttributes.LetterSpacing.ToString(nInfo));
				if (_textAttributes.GlyphOrientationVertical.Value != 0)
					textNode.SetAttribute("glyph-orientation-vertical", _textAttributes.GlyphOrientationVertical.ValueAsString);
				if (_textAttributes.Font_Style == FontStyle.Italic)
					textNode.SetAttribute("font-style", "italic");
				if (_textAttributes.TextDecoration == FontStyle.Underline)
					textNode.SetAttribute("text-decoration", "underline");
				else if (_textAttributes.TextDecoration == FontStyle.Strikeout)
					textNode.SetAttribute("text-decoration", "line-through");
				if (_textAttributes.Direction == StringFormatFlags.DirectionRightToLeft)
					textNode.SetAttribute("direction", "rtl");
				if (!string.IsNullOrEmpty(_textAttributes.BaselineShift))
					textNode.SetAttribute("baseline-shift", _textAttributes.BaselineShift);
				if (!string.IsNullOrEmpty(_textAttributes.FontWeight))
					textNode.SetAttribute("font-weight", _textAttributes.FontWeight);
				if (_textAttributes.WritingMode == StringFormatFlags.DirectionVertical)
					textNode.SetAttribute("writing-mode", "tb");
				// The transform list is collapsed into one matrix(a,b,c,d,e,f) value and omitted
				// when it is the identity.
				if (_transform != null && _transform.AnimVal.NumberOfItems > 0)
				{
					Matrix tx = ((SvgTransformList)_transform.AnimVal).TotalMatrix.ToMatrix();
					if (!tx.IsIdentity)
					{
						float[] mxVals = tx.Elements;
						textNode.SetAttribute("transform", "matrix(" +
							mxVals[0].ToString(nInfo) + "," +
							mxVals[1].ToString(nInfo) + "," +
							mxVals[2].ToString(nInfo) + "," +
							mxVals[3].ToString(nInfo) + "," +
							mxVals[4].ToString(nInfo) + "," +
							mxVals[5].ToString(nInfo) + ")");
					}
				}
			}
			ownerDoc.Static = false;
		}

		public override void Render(ISvgRenderer renderer)
		{
			// The node draws itself through the base class first, then its children draw on top.
			base.Render(renderer);
			RenderChildren(renderer);
		}

		public override System.Drawing.Drawing2D.GraphicsPath GetGraphicsPath()
		{
			// Starts from the origin with no target path, so a leaf caches its outline in _gp. The
			// caller receives null.
			PointF lCtp = new PointF(0.0f, 0.0f);

			GetGraphicsPath(ref lCtp, null);

			return null;
		}

		#endregion
	}
}

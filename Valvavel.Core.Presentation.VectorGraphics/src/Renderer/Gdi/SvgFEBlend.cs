/*
 * Combines two filter inputs pixel by pixel using one of five blend modes. SetAttributesFromDom
 * must run first: it shares _attributes with the base class and reads In2 and the mode.
 * DoPrimitiveFilter then calls DoBlend, which fetches both inputs by name from ParentFilter along
 * with their rectangles and crops each one to their common area. It copies the premultiplied
 * pixels into byte arrays, blends them, and places the blended block at its offset inside a bitmap
 * the size of PrimitiveRectangle. If a Result name is set, that bitmap is also stored on the
 * parent filter under that name.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    public class SvgFEBlend : SvgFilterPrimitive
    {
        #region constructors

        public SvgFEBlend(string nodeType): base(nodeType)
        {
            _attributes = new FEBlendAttributes();
        }

        #endregion

        #region fields

        private FEBlendAttributes _attributes;
        /// <summary>
        /// Filled through ref by GetInFromString with the area each input covers; DoBlend uses them
        /// to crop both inputs to their overlap.
        /// </summary>
        private RectangleF _in1Rect = RectangleF.Empty;
        private RectangleF _in2Rect = RectangleF.Empty;

        #endregion

        #region blend method

        /// <summary>
        /// Returns null, leaving resultRect untouched, unless both inputs resolve. Otherwise
        /// resultRect becomes PrimitiveRectangle and the returned bitmap has its size. Pixels
        /// outside the overlap of the two inputs stay fully transparent.
        /// </summary>
        private Bitmap DoBlend(ref RectangleF resultRect)
        {
            var image1 = ParentFilter.GetInFromString(_attributes.In, ref _in1Rect);
            var image2 = ParentFilter.GetInFromString(_attributes.In2, ref _in2Rect);
            Bitmap image = null;
            if (image1 != null && image2!=null)
            {
                resultRect = PrimitiveRectangle;
                RectangleF interRect;
                // When one input rectangle lies inside the other, the inner one is the overlap.
                // Otherwise the overlap is their intersection, which RectangleF.Intersect sets to
                // empty when they do not meet.
                if (_in2Rect.Contains(_in1Rect))
                    interRect = _in1Rect;
                else if (_in1Rect.Contains(_in2Rect))
                    interRect = _in2Rect;
                else
                {
                    interRect = _in1Rect;
                    interRect.Intersect(_in2Rect);
                }
                image = new Bitmap((int)resultRect.Width, (int)resultRect.Height, PixelFormat.Format32bppArgb);
                // An overlap narrower or shorter than one whole pixel leaves the new, fully
                // transparent bitmap as the result.
                if ((int)interRect.Width <= 0 || (int)interRect.Height <= 0)
                    return image;
                // Offset of the overlap inside the first input's bitmap, rounded to whole pixels.
                // Because the overlap lies within that rectangle, the difference is already
                // non-negative.
                var xOffset = (int)Math.Round(Math.Abs(interRect.X - _in1Rect.X), MidpointRounding.AwayFromZero);
                var yOffset = (int)Math.Round(Math.Abs(interRect.Y - _in1Rect.Y), MidpointRounding.AwayFromZero);
                var interArea = new Rectangle(xOffset, yOffset, (int)interRect.Width, (int)interRect.Height);
                // Cloning to premultiplied ARGB gives a bitmap exactly the overlap's size, whose
                // bytes the blend formulas treat as premultiplied colour. With 32 bits per pixel
                // the stride is width × 4, so Height × Width × 4 bytes cover every row without
                // padding.
                image1 = image1.Clone(interArea, PixelFormat.Format32bppPArgb);
                var boundsRect = new Rectangle(0, 0, image1.Width, image1.Height);
                var bmpData = image1.LockBits(boundsRect, ImageLockMode.ReadOnly, image1.PixelFormat);
                var ptr = bmpData.Scan0;
                var stride = bmpData.Stride;
                var bytes = boundsRect.Height * boundsRect.Width * 4;
                var rgbValues = new byte[bytes];
                Marshal.Copy(ptr, rgbValues, 0, bytes);
                image1.UnlockBits(bmpData);
                image1.Dispose();

                // Applies the same crop to the second input, relative to its own rectangle. Both
                // arrays now hold the overlap in the same pixel order, so one index k addresses
                // matching pixels.
                xOffset = (int)Math.Round(Math.Abs(interRect.X - _in2Rect.X), MidpointRounding.AwayFromZero);
                yOffset = (int)Math.Round(Math.Abs(interRect.Y - _in2Rect.Y), MidpointRounding.AwayFromZero);
                interArea = new Rectangle(xOffset, yOffset, (int)interRect.Width, (int)interRect.Height);
                image2 = image2.Clone(interArea, PixelFormat.Format32bppPArgb);
                var boundsRect2 = new Rectangle(0, 0, image2.Width, image2.Height);
                var bmpData2 = image2.LockBits(boundsRect2, ImageLockMode.ReadOnly, image2.PixelFormat);
                var ptr2 = bmpData2.Scan0;
                var stride2 = bmpData2.Stride;
                var bytes2 = boundsRect2.Height*boundsRect2.Width*4;
                var rgbValues2 = new byte[bytes2];
                Marshal.Copy(ptr2, rgbValues2, 0, bytes2);
                image2.UnlockBits(bmpData2);
                image2.Dispose();

                var bmpData3 = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
                var ptr3 = bmpData3.Scan0;
                var stride3 = bmpData3.Stride;
                // Sized from the first cropped bitmap, which has the overlap's dimensions, so it
                // holds only the blended block and not the full output.
                var bytes3 = boundsRect.Width * boundsRect.Height * 4;
                var rgbValues3 = new byte[bytes3];
                int height = (int)interRect.Height;
                int width = (int)interRect.Width;
                int k = 0;
                // Each pixel is four bytes in blue, green, red, alpha order. a1 and a2 are the
                // transparencies (1 − alpha) of the first and second input, and k walks both
                // source arrays and the block together.
                switch (_attributes.Mode)
                {
                    // Takes the smaller of the two over-composites per channel. An opaque red
                    // first input (B 0, G 0, R 255) over opaque blue (B 255, G 0, R 0) has a1 = a2
                    // = 0, so blue = min(0, 255) = 0 and red = min(255, 0) = 0, giving black.
                    case SvgFilterBlendMode.Darken:
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                var a1 = 1 - rgbValues[k+3] / (float)255;
                                var a2 = 1 - rgbValues2[k + 3] / (float)255;
                                var blue = (int)Math.Min(rgbValues2[k] * a1 + rgbValues[k],
                                    rgbValues[k] * a2 + rgbValues2[k]);
                                var green = (int)Math.Min(rgbValues2[k + 1] * a1 + rgbValues[k + 1],
                                    rgbValues[k + 1] * a2 + rgbValues2[k + 1]);
                                var red = (int)Math.Min(rgbValues2[k + 2] * a1 + rgbValues[k + 2],
                                    rgbValues[k + 2] * a2 + rgbValues2[k + 2]);
                                red = red > 255 ? 255 : red;
                                red = red < 0 ? 0 : red;
                                green = green > 255 ? 255 : green;
                                green = green < 0 ? 0 : green;
                                blue = blue > 255 ? 255 : blue;
                                blue = blue < 0 ? 0 : blue;
                                rgbValues3[k + 2] = (byte)red;
                                rgbValues3[k + 1] = (byte)green;
                                rgbValues3[k] = (byte)blue;
                                // Output alpha is 1 − a1 × a2 scaled to a byte. Two half-covered
                                // inputs (alpha 128) give a1 ≈ a2 ≈ 0.498 and an alpha of about
                                // 191.
                                rgbValues3[k + 3] = (byte)((1 - a1 * a2) * 255);
                                k = k + 4;
                            }
                        }
                        break;
                    // Works like darken but keeps the larger value, so the red-over-blue pixel
                    // above becomes magenta (B 255, R 255).
                    case SvgFilterBlendMode.Lighten:
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                var a1 = 1 - rgbValues[k + 3] / (float)255;
                                var a2 = 1 - rgbValues2[k + 3] / (float)255;
                                var blue = Math.Max((int)(rgbValues2[k] * a1 + rgbValues[k]),
                                    (int)(rgbValues[k] * a2 + rgbValues2[k]));
                                var green = Math.Max((int)(rgbValues2[k + 1] * a1 + rgbValues[k + 1]),
                                    (int)(rgbValues[k + 1] * a2 + rgbValues2[k + 1]));
                                var red = Math.Max((int)(rgbValues2[k + 2] * a1 + rgbValues[k + 2]),
                                    (int)(rgbValues[k + 2] * a2 + rgbValues2[k + 2]));
                                red = red > 255 ? 255 : red;
                                red = red < 0 ? 0 : red;
                                green = green > 255 ? 255 : green;
                                green = green < 0 ? 0 : green;
                                blue = blue > 255 ? 255 : blue;
                                blue = blue < 0 ? 0 : blue;
                                rgbValues3[k + 2] = (byte)red;
                                rgbValues3[k + 1] = (byte)green;
                                rgbValues3[k] = (byte)blue;
                                rgbValues3[k + 3] = (byte)((1 - a1 * a2) * 255);
                                k = k + 4;
                            }
                        }
                        break;
                    // Sums each colour weighted by the other input's transparency, plus their
                    // product divided by 255. That product term uses integer division, so 100 ×
                    // 100 / 255 gives 39.
                    case SvgFilterBlendMode.Multiply:
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                var a1 = 1 - rgbValues[k + 3] / (float)255;
                                var a2 = 1 - rgbValues2[k + 3] / (float)255;
                                var red = (int)(rgbValues2[k + 2] * a1 + rgbValues[k + 2] * a2 +
                                                 rgbValues2[k + 2] * rgbValues[k + 2] / 255);
                                var green = (int)(rgbValues2[k + 1] * a1 + rgbValues[k + 1] * a2 +
                                                  rgbValues2[k + 1] * rgbValues[k + 1] / 255);
                                var blue = (int)(rgbValues2[k] * a1 + rgbValues[k] * a2 +
                                                rgbValues2[k] * rgbValues[k] / 255);
                                red = red > 255 ? 255 : red;
                                red = red < 0 ? 0 : red;
                                green = green > 255 ? 255 : green;
                                green = green < 0 ? 0 : green;
                                blue = blue > 255 ? 255 : blue;
                                blue = blue < 0 ? 0 : blue;
                                rgbValues3[k + 2] = (byte)red;
                                rgbValues3[k + 1] = (byte)green;
                                rgbValues3[k] = (byte)blue;
                                rgbValues3[k + 3] = (byte)((1 - a1 * a2) * 255);
                                k = k + 4;
                            }
                        }
                        break;
                    // Composites the first input over the second as c2 × a1 + c1 per channel, so
                    // an opaque first pixel (a1 = 0) passes through unchanged.
                    case SvgFilterBlendMode.Normal:
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                var a1 = 1 - rgbValues[k + 3] / (float)255;
                                var a2 = 1 - rgbValues2[k + 3] / (float)255;
                                var red = (int)(rgbValues2[k + 2] * a1 + rgbValues[k + 2]);
                                var green = (int)(rgbValues2[k + 1] * a1 + rgbValues[k + 1]);
                                var blue = (int)(rgbValues2[k] * a1 + rgbValues[k]);
                                red = red > 255 ? 255 : red;
                                red = red < 0 ? 0 : red;
                                green = green > 255 ? 255 : green;
                                green = green < 0 ? 0 : green;
                                blue = blue > 255 ? 255 : blue;
                                blue = blue < 0 ? 0 : blue;
                                rgbValues3[k + 2] = (byte)red;
                                rgbValues3[k + 1] = (byte)green;
                                rgbValues3[k] = (byte)blue;
                                rgbValues3[k + 3] = (byte)((1 - a1 * a2) * 255);
                                k = k + 4;
                            }
                        }
                        break;
                    // Adds both colours and subtracts their product over 255; transparency does
                    // not enter the colour terms. Two mid greys of 128 give 128 + 128 − 64.25 =
                    // 191.75, truncated to 191.
                    case SvgFilterBlendMode.Screen:
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                var a1 = 1 - rgbValues[k + 3] / (float)255;
                                var a2 = 1 - rgbValues2[k + 3] / (float)255;
                                var red = (int)(rgbValues2[k + 2] + rgbValues[k + 2] -
                                                 rgbValues2[k + 2] * rgbValues[k + 2] / 255f);
                                var green = (int)(rgbValues2[k + 1] + rgbValues[k + 1] -
                                                  rgbValues2[k + 1] * rgbValues[k + 1] / 255f);
                                var blue = (int)(rgbValues2[k] + rgbValues[k] -
                                                rgbValues2[k] * rgbValues[k] / 255f);
                                red = red > 255 ? 255 : red;
                                red = red < 0 ? 0 : red;
                                green = green > 255 ? 255 : green;
                                green = green < 0 ? 0 : green;
                                blue = blue > 255 ? 255 : blue;
                                blue = blue < 0 ? 0 : blue;
                                rgbValues3[k + 2] = (byte)red;
                                rgbValues3[k + 1] = (byte)green;
                                rgbValues3[k] = (byte)blue;
                                rgbValues3[k + 3] = (byte)((1 - a1 * a2) * 255);
                                k = k + 4;
                            }
                        }
                        break;
                }
                // From here on, the dimensions are those of the whole output, and k restarts at
                // its first byte.
                bytes3 = image.Width*image.Height*4;
                height = image.Height;
                width = image.Width;
                var newXOffset = (int)Math.Round(interRect.X - resultRect.X, MidpointRounding.AwayFromZero);
                var newYOffset = (int)Math.Round(interRect.Y - resultRect.Y, MidpointRounding.AwayFromZero);
                var newInterWidth = (int)(interRect.Width);
                var newInterHeight = (int)(interRect.Height);
                k = 0;
                // When the overlap fills the output exactly, the block already has the output's
                // layout and is copied straight in.
                if (interRect.Equals(resultRect))
                {
                    Marshal.Copy(rgbValues3, 0, ptr3, bytes3);
                }
                else
                {
                    byte[] rgbValues4 = new byte[bytes3];
                    for (int y = 0; y < height; y++)
                    {
                        // Rows above or below the block are skipped a full stride at a time, and
                        // columns left or right of it four bytes at a time, leaving them zero.
                        if (y < newYOffset || y - newYOffset >= newInterHeight)
                        {
                            k = k + stride3;
                            continue;
                        }
                        for (int x = 0; x < width; x++)
                        {
                            if (x < newXOffset || x - newXOffset >= newInterWidth)
                            {
                                k = k + 4;
                                continue;
                            }
                            // Index of the matching pixel in the block. For an overlap of width 4
                            // placed at (2, 3), output pixel (5, 4) reads block pixel (3, 1): m =
                            // 4 × (4 × 1 + 3) = 28.
                            int m = 4*(newInterWidth*(y - newYOffset) + (x - newXOffset));
                            rgbValues4[k + 2] = rgbValues3[m + 2];
                            rgbValues4[k + 1] = rgbValues3[m + 1];
                            rgbValues4[k] = rgbValues3[m];
                            rgbValues4[k + 3] = rgbValues3[m + 3];
                            k = k + 4;
                        }
                    }
                    Marshal.Copy(rgbValues4, 0, ptr3, bytes3);
                }
                image.UnlockBits(bmpData3);
            }
            return image;
        }

        #endregion

        #region properties

        public FEBlendAttributes Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        #endregion

        #region set attributes

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            // Points the base class at this same attributes object before it reads the DOM.
            // Anything the base stores in its Attributes therefore lands in the object that
            // DoBlend and DoPrimitiveFilter read In and Result from.
            base.Attributes = _attributes;
            base.SetAttributesFromDom(svgEl);
            GetDrawingAttribute();
            var el = svgEl as SVGFEBlendElement;
            if (el != null)
            {
                _attributes.In2 = el.In2.AnimVal;
                _attributes.SetModeFromString(el.Mode.AnimVal);
            }
        }

        #endregion

        #region get filtered image

        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            var image = DoBlend(ref resultRect);
            // The blended bitmap, which may be null, is registered with the parent filter only
            // when a Result name is set.
            if (!String.IsNullOrEmpty(_attributes.Result))
            {
                ParentFilter.SetInterimImage(image, _attributes.Result);
            }
            return image;
        }

        #endregion
    }
}

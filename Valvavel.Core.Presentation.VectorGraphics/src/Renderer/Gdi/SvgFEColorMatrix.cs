/*
 * Recolours one filter input through a colour matrix or through the luminance-to-alpha,
 * hue-rotation or saturation shortcuts. The result is returned in a bitmap the size of
 * PrimitiveRectangle. SetAttributesFromDom must run first: it shares _attributes with the base
 * class and copies the matrix values and type. DoPrimitiveFilter then calls
 * DoPrimitiveFilterInternal, which crops the named input to its overlap with the output area,
 * transforms it pixel by pixel while placing each row at the overlap's offset, and writes the
 * buffer into the output bitmap. If a Result name is set, the bitmap is also registered with the
 * parent filter.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    public class SvgFEColorMatrix : SvgFilterPrimitive
    {
        #region fields

        /// <summary>
        /// Holds the matrix type and values, plus whatever the base class stores through the shared
        /// reference set in SetAttributesFromDom.
        /// </summary>
        private FEColorMatrixAttributes _attributes;

        #endregion

        #region constructors

        public SvgFEColorMatrix(string nodeType): base(nodeType)
        {
            _attributes = new FEColorMatrixAttributes();
        }

        #endregion

        #region color matrix method

        /// <summary>
        /// Always returns a bitmap of resultRect's final size. When the input does not resolve or
        /// does not overlap the output, that bitmap stays fully transparent.
        /// </summary>
        private Bitmap DoPrimitiveFilterInternal(ref RectangleF resultRect)
        {
            resultRect = PrimitiveRectangle;
            // Created before the input is fetched, so a missing input still yields an empty bitmap
            // rather than null.
            var image = new Bitmap((int)resultRect.Width, (int)resultRect.Height, PixelFormat.Format32bppArgb);
            var boundsRect = new Rectangle(0, 0, image.Width, image.Height);
            RectangleF inRect = RectangleF.Empty;
            // get interim image
            var inImage = ParentFilter.GetInFromString(_attributes.In, ref inRect);
            if (inImage != null)
            {
                RectangleF interRect;
                // The overlap is the inner rectangle when one contains the other, and otherwise
                // their intersection.
                if (resultRect.Contains(inRect))
                    interRect = inRect;
                else if (inRect.Contains(resultRect))
                    interRect = resultRect;
                else
                {
                    interRect = resultRect;
                    interRect.Intersect(inRect);
                }
                if (!interRect.IsEmpty)
                {
                    var xOffset = (int)Math.Round(interRect.X - inRect.X, MidpointRounding.AwayFromZero);
                    // Offset of the overlap within the input, used as the crop origin.
                    var yOffset = (int)Math.Round(interRect.Y - inRect.Y, MidpointRounding.AwayFromZero);
                    var interArea = new Rectangle(xOffset, yOffset, (int)interRect.Width, (int)interRect.Height);
                    // Cloned as non-premultiplied ARGB, so the matrices act on straight colour
                    // bytes stored as blue, green, red, alpha. At 32 bits per pixel each row is
                    // exactly width × 4 bytes.
                    inImage = inImage.Clone(interArea, PixelFormat.Format32bppArgb);
                    var boundsRect2 = new Rectangle(0, 0, inImage.Width, inImage.Height);
                    var bmpData = inImage.LockBits(boundsRect2, ImageLockMode.ReadOnly, inImage.PixelFormat);
                    var ptr = bmpData.Scan0;
                    var bytes = boundsRect2.Height * boundsRect2.Width * 4;
                    var rgbValues = new byte[bytes];
                    Marshal.Copy(ptr, rgbValues, 0, bytes);
                    inImage.UnlockBits(bmpData);
                    inImage.Dispose();

                    // Output buffer in the output bitmap's layout; bytes not written below remain
                    // zero, which is transparent black.
                    var bytes2 = boundsRect.Height*boundsRect.Width*4;
                    var rgbValues2 = new byte[bytes2];
                    

                    // Where the overlap starts inside the output, clamped to zero so rounding
                    // cannot place it before the first column or row.
                    var newXOffset = (int) Math.Round(interRect.X - resultRect.X, MidpointRounding.AwayFromZero);
                    var newYOffset = (int)Math.Round(interRect.Y - resultRect.Y, MidpointRounding.AwayFromZero);
                    newXOffset = newXOffset < 0 ? 0 : newXOffset;
                    newYOffset = newYOffset < 0 ? 0 : newYOffset;
                    int rWidth = boundsRect.Width;
                    // Rows to process: the block's height, cut short if it would run past the
                    // bottom of the output.
                    int cHeight = Math.Min(boundsRect.Height - newYOffset, boundsRect2.Height);
                    int rPitch;
                    int cPitch;
                    // rPitch is the number of pixels written per row, and cPitch is the number of
                    // source pixels skipped at the end of each row. Output width 100, offset 30
                    // and block width 80 give rPitch 70 and cPitch 10; a block of width 60 gives
                    // 60 and 0.
                    if (rWidth - newXOffset < boundsRect2.Width)
                    {
                        rPitch = rWidth - newXOffset;
                        cPitch = boundsRect2.Width - rPitch;
                    }
                    else
                    {
                        rPitch = boundsRect2.Width;
                        cPitch = 0;
                    }
                    // i walks the source block sequentially across rows, while j is recomputed at
                    // the start of each row from the offsets and the output width.
                    int i = 0, j = 0, x, y;
                    double newValue;
                    switch(_attributes.Type)
                    {
                        // Only alpha is written, as 0.2125 R + 0.7154 G + 0.0721 B read in the
                        // stored blue, green, red order; the colour bytes stay zero. A pure white
                        // pixel gives about 255 and pure blue about 18.
                        case SvgFilterColorMatrix.LuminanceToAlpha:
                            for (y = 0; y < cHeight; y++)
                            {
                                j = ((newYOffset + y)*rWidth + newXOffset)*4;
                                for (x = 0; x < rPitch; x++)
                                {
                                    newValue = 0.0721f*rgbValues[i++] +
                                        0.7154f*rgbValues[i++] +
                                        0.2125f*rgbValues[i++];
                                    i++;
                                    // Skips the three colour bytes of the destination pixel so the
                                    // post-increment lands on its alpha byte.
                                    j = j + 3;
                                    rgbValues2[j++] = (byte)(newValue > 255 ? 255 : newValue < 0 ? 0 : newValue);
                                }
                                // Moving past the cPitch source pixels that were not written keeps
                                // i at the start of the next source row.
                                i = i + cPitch*4;
                            }
                            break;
                        case SvgFilterColorMatrix.Huerotate:
                            // A zero angle copies the block unchanged, alpha included, four bytes
                            // per pixel.
                            if (_attributes.ValueHueRotate == 0)
                            {
                                for (y = 0; y < cHeight; y++)
                                {
                                    j = ((newYOffset + y)*rWidth + newXOffset) * 4;
                                    for (x = 0; x < rPitch * 4; x++)
                                    {
                                        rgbValues2[j++] = rgbValues[i++];
                                    }
                                    i = i + cPitch*4;
                                }
                            }
                            else
                            {
                                // The angle is in degrees. The nine coefficients form a 3×3 matrix
                                // whose rows produce red, green and blue, each clamped to 0–255.
                                var angle = _attributes.ValueHueRotate*Math.PI/180;
                                var sinus = Math.Sin(angle);
                                var cosinus = Math.Cos(angle);
                                var sr = 0.213 + 0.787*cosinus - 0.213*sinus;
                                var sg = 0.715 - 0.715*cosinus - 0.715*sinus;
                                var sb = 0.072 - 0.072*cosinus + 0.928*sinus;
                                var fr = 0.213 - 0.213*cosinus + 0.143*sinus;
                                var fg = 0.715 + 0.285*cosinus + 0.140*sinus;
                                var fb = 0.072 - 0.072*cosinus - 0.283*sinus;
                                var tr = 0.213 - 0.213*cosinus - 0.787*sinus;
                                var tg = 0.715 - 0.715*cosinus + 0.715*sinus;
                                var tb = 0.072 + 0.928*cosinus + 0.072*sinus;
                                for (y = 0; y < cHeight; y++)
                                {
                                    j = ((newYOffset + y) * rWidth + newXOffset) * 4;
                                    for (x = 0; x < rPitch; x++)
                                    {
                                        var b = rgbValues[i++];
                                        var g = rgbValues[i++];
                                        var r = rgbValues[i++];
                                        var a = rgbValues[i++];
                                        // Alpha is carried over unchanged in both hue rotation and
                                        // saturation.
                                        newValue = a;
                                        var newRed = sr * r + sg * g + sb * b;
                                        var newGreen = fr * r + fg * g + fb * b;
                                        var newBlue = tr * r + tg * g + tb * b;
                                        rgbValues2[j++] = (byte)(newBlue > 255 ? 255 : newBlue < 0 ? 0 : newBlue);
                                        rgbValues2[j++] = (byte)(newGreen > 255 ? 255 : newGreen < 0 ? 0 : newGreen);
                                        rgbValues2[j++] = (byte)(newRed > 255 ? 255 : newRed < 0 ? 0 : newRed);
                                        rgbValues2[j++] = (byte)(newValue);
                                    }

                                    i = i + cPitch * 4;
                                }
                            }
                            break;
                        case SvgFilterColorMatrix.Saturate:
                            // A factor of exactly 1 is the identity, so the block is copied as is.
                            if (_attributes.ValueSaturate == 1)
                            {
                                for (y = 0; y < cHeight; y++)
                                {
                                    j = ((newYOffset + y) * rWidth + newXOffset) * 4;
                                    for (x = 0; x < rPitch * 4; x++)
                                    {
                                        rgbValues2[j++] = rgbValues[i++];
                                    }
                                    i = i + cPitch*4;
                                }
                            }
                            else
                            {
                                // With t = 0 every row reduces to 0.213 R + 0.715 G + 0.072 B,
                                // which turns the pixel grey; a pure red of 255 becomes about 54
                                // in each channel.
                                var t = _attributes.ValueSaturate;
                                var sr = 0.213 + 0.787 * t;
                                var sg = 0.715 - 0.715 * t;
                                var sb = 0.072 - 0.072 * t;
                                var fr = 0.213 - 0.213 * t;
                                var fg = 0.715 + 0.285 * t;
                                var fb = 0.072 - 0.072 * t;
                                var tr = 0.213 - 0.213 * t;
                                var tg = 0.715 - 0.715 * t;
                                var tb = 0.072 + 0.928 * t;
                                for (y = 0; y < cHeight; y++)
                                {
                                    j = ((newYOffset + y) * rWidth + newXOffset) * 4;
                                    for (x = 0; x < rPitch; x++)
                                    {
                                        var b = rgbValues[i++];
                                        var g = rgbValues[i++];
                                        var r = rgbValues[i++];
                                        var a = rgbValues[i++];
                                        newValue = a;
                                        var newRed = sr * r + sg * g + sb * b;
                                        var newGreen = fr * r + fg * g + fb * b;
                                        var newBlue = tr * r + tg * g + tb * b;
                                        rgbValues2[j++] = (byte)(newBlue > 255 ? 255 : newBlue < 0 ? 0 : newBlue);
                                        rgbValues2[j++] = (byte)(newGreen > 255 ? 255 : newGreen < 0 ? 0 : newGreen);
                                        rgbValues2[j++] = (byte)(newRed > 255 ? 255 : newRed < 0 ? 0 : newRed);
                                        rgbValues2[j++] = (byte)(newValue);
                                    }
                                    i = i + cPitch*4;
                                }
                            }
                            break;
                        default:
                            // A matrix with fewer than 20 values is ignored, and the block is
                            // copied unchanged.
                            if (_attributes.Values.NumberOfItems < 20)
                            {
                                for (y = 0; y < cHeight; y++)
                                {
                                    j = ((newYOffset + y) * rWidth + newXOffset) * 4;
                                    for (x = 0; x < rPitch * 4; x++)
                                    {
                                        rgbValues2[j++] = rgbValues[i++];
                                    }
                                    i = i + cPitch * 4;
                                }
                            }
                            else
                            {
                                // The 20 values are taken row by row for the red, green, blue and
                                // alpha outputs, each row holding weights for R, G, B and A plus a
                                // constant.
                                var r1 = _attributes.Values.GetItem(0).Value;
                                var r2 = _attributes.Values.GetItem(1).Value;
                                var r3 = _attributes.Values.GetItem(2).Value;
                                var r4 = _attributes.Values.GetItem(3).Value;
                                var r5 = _attributes.Values.GetItem(4).Value;
                                var g1 = _attributes.Values.GetItem(5).Value;
                                var g2 = _attributes.Values.GetItem(6).Value;
                                var g3 = _attributes.Values.GetItem(7).Value;
                                var g4 = _attributes.Values.GetItem(8).Value;
                                var g5 = _attributes.Values.GetItem(9).Value;
                                var b1 = _attributes.Values.GetItem(10).Value;
                                var b2 = _attributes.Values.GetItem(11).Value;
                                var b3 = _attributes.Values.GetItem(12).Value;
                                var b4 = _attributes.Values.GetItem(13).Value;
                                var b5 = _attributes.Values.GetItem(14).Value;
                                var a1 = _attributes.Values.GetItem(15).Value;
                                var a2 = _attributes.Values.GetItem(16).Value;
                                var a3 = _attributes.Values.GetItem(17).Value;
                                var a4 = _attributes.Values.GetItem(18).Value;
                                var a5 = _attributes.Values.GetItem(19).Value;
                                for (y = 0; y < cHeight; y++)
                                {
                                    j = ((newYOffset + y) * rWidth + newXOffset) * 4;
                                    for (x = 0; x < rPitch; x++)
                                    {
                                        double b = rgbValues[i++];
                                        double g = rgbValues[i++];
                                        double r = rgbValues[i++];
                                        double a = rgbValues[i++];
                                        // Inputs are the raw 0–255 bytes, so each row's constant
                                        // is scaled by 255 to match. The identity matrix (1 on the
                                        // diagonal, 0 elsewhere) returns every pixel unchanged.
                                        var newBlue = b1*r + b2*g + b3*b + b4*a + b5*255;
                                        var newGreen = g1*r + g2*g + g3*b + g4*a + g5*255;
                                        var newRed = r1*r + r2*g + r3*b + r4*a + r5*255;
                                        newValue = a1*r + a2*g + a3*b + a4*a + a5*255;
                                        rgbValues2[j++] = (byte)(newBlue > 255 ? 255 : newBlue < 0 ? 0 : newBlue);
                                        rgbValues2[j++] = (byte)(newGreen > 255 ? 255 : newGreen < 0 ? 0 : newGreen);
                                        rgbValues2[j++] = (byte)(newRed > 255 ? 255 : newRed < 0 ? 0 : newRed);
                                        // Unlike the shortcuts, this path also recomputes alpha
                                        // and clamps it like the colours.
                                        rgbValues2[j++] = (byte)(newValue > 255 ? 255 : newValue < 0 ? 0 : newValue);

                                    }
                                    i = i + cPitch * 4;
                                }
                            }
                            break;
                            
                    }
                    // The output bitmap is locked in its own format, and bytes2 covers all rows
                    // because its stride is width × 4.
                    var bmpData2 = image.LockBits(boundsRect, ImageLockMode.WriteOnly, image.PixelFormat);
                    var ptr2 = bmpData2.Scan0;
                    var stride2 = bmpData2.Stride;

                    Marshal.Copy(rgbValues2, 0, ptr2, bytes2);
                    image.UnlockBits(bmpData2);
                }
            }
            return image;
        }

        #endregion

        #region properties

        public FEColorMatrixAttributes Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        #endregion

        #region set attributes

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            // Pointing the base class at this attributes object first means whatever the base
            // stores in Attributes ends up in the object that In and Result are read from here.
            base.Attributes = _attributes;
            base.SetAttributesFromDom(svgEl);
            var el = svgEl as SvgFEColorMatrixElement;
            if (el != null)
            {
                // Clearing first stops a repeated call from piling up old values; each number is
                // copied into a new SvgNumber.
                _attributes.Values.Clear();
                for (uint i = 0; i < el.Values.AnimVal.NumberOfItems; i++)
                {
                    _attributes.Values.AppendItem(new SvgNumber(el.Values.AnimVal.GetItem(i).Value));
                }
                _attributes.SetTypeFromString(el.Type.AnimVal);
            }
        }

        #endregion

        #region get filtered image

        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            var image = DoPrimitiveFilterInternal(ref resultRect);
            // The bitmap, which is never null here, is registered with the parent filter only when
            // a Result name is set.
            if (!String.IsNullOrEmpty(_attributes.Result))
            {
                ParentFilter.SetInterimImage(image, _attributes.Result);
            }
            return image;
        }

        #endregion
    }
}

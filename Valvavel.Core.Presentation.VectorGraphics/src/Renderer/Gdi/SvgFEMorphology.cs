/*
 * Produces an erode or dilate result from one input bitmap as a separable min or max filter.
 * DoMorphology first runs a horizontal pass from the input buffer into middleValues, then a
 * vertical pass from middleValues into values, and copies that into a result bitmap sized to the
 * primitive rectangle. Dilate takes the per-channel maximum over the window and erode takes the
 * minimum. SetAttributesFromDom must run first to fill the input name, radii and operator. When
 * Result is non-empty, DoPrimitiveFilter saves the bitmap with the parent filter.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    /// SVGFEMorphologyElement provides input to 
    /// SVGFilterPrimitiveStandardAttributes::x, 
    /// SVGFilterPrimitiveStandardAttributes::y, 
    /// SVGFilterPrimitiveStandardAttributes::width, 
    /// SVGFilterPrimitiveStandardAttributes::height, 
    /// SVGAnimatedString::in1, 
    /// SVGAnimatedEnumeration::mOperator, 
    /// SVGAnimatedNumber::rX and 
    /// SVGAnimatedNumber::rY.
    /// "erode" and "dilate" result in output pixels whose color channel values are at the minimum
    /// (for erode) or maximum (for dilate) of the pixel values of the eight-connected pixels
    /// that are in the area under the convolution filter "rX" and "rY" wide.
    public class SvgFEMorphology: SvgFilterPrimitive
    {

        /// <summary>
        /// The byte offsets assume four bytes per pixel stored in B, G, R, A order, as GDI+ 32bpp
        /// formats lay them out; the input is indexed the same way.
        /// </summary>
        private const Int32 bytesPerPixel = 4;
        private const Int32 offsetA = 3;
        private const Int32 offsetR = 2;
        private const Int32 offsetG = 1;
        private const Int32 offsetB = 0;
        /// <summary>
        /// Per-pixel running values and the current write position; they carry no meaning between
        /// calls.
        /// </summary>
        private Byte valueR;
        private Byte valueG;
        private Byte valueB;
        private Byte valueA;
        private Int32 read;
        private FEMorphologyAttributes _attributes;
        private RectangleF _in1Rect;
        public SvgFEMorphology(string nodeType) : base(nodeType)
        {
            _attributes = new FEMorphologyAttributes();
        }

        private Bitmap DoMorphology(ref System.Drawing.RectangleF resultRect)
        {
            // _in1Rect is filled with the input's placement, and the returned bitmap is null when
            // the input cannot be resolved.
            Bitmap inBitmap = ParentFilter.GetInFromString(_attributes.In1, ref _in1Rect);
            Bitmap resultBitmap = null;
            resultRect = PrimitiveRectangle;

            // Radii are truncated to whole pixels, so a radius of 2.7 gives 2 and a window of 2 *
            // 2 + 1 = 5 pixels.
            int radiusX = (int)_attributes.RadiusX;
            int radiusY = (int)_attributes.RadiusY;

            // A non-zero Radius overrides both RadiusX and RadiusY.
            if (_attributes.Radius != 0)
            {
                radiusX = (int)_attributes.Radius;
                radiusY = (int)_attributes.Radius;
            }

            SvgMorphologyOperator op = _attributes.Operator;
            bool isErode = op.Equals(SvgMorphologyOperator.Erode);

            if (inBitmap != null)
            {
                // The result takes the truncated size of the primitive rectangle, not the size of
                // the input.
                resultBitmap = new Bitmap((int)(resultRect.Width), (int)(resultRect.Height), PixelFormat.Format32bppPArgb);

                Rectangle inRect = new Rectangle(0, 0, inBitmap.Width, inBitmap.Height);
                BitmapData inData = inBitmap.LockBits(inRect, ImageLockMode.ReadOnly, inBitmap.PixelFormat);
                IntPtr inPtr = inData.Scan0;
                Int32 inStride = inData.Stride;

                Rectangle rect = new Rectangle(0, 0, resultBitmap.Width, resultBitmap.Height);
                BitmapData data = resultBitmap.LockBits(rect, ImageLockMode.WriteOnly, resultBitmap.PixelFormat);
                IntPtr ptr = data.Scan0;
                Int32 stride = data.Stride;

                // Both work buffers span whole result rows, padding included, so row y starts at y
                // * stride in each.
                Int32 length = stride * resultBitmap.Height;
                Byte[] middleValues = new Byte[length];
                Byte[] values = new Byte[length];

                // input bitmap
                Int32 inSize = inData.Stride * inData.Height;
                Byte[] inBuffer = new Byte[inSize];

                int newWidth = resultBitmap.Width, newHeight = resultBitmap.Height;
                int inWidth = inData.Width, inHeight = inData.Height;

                int in1Left, in1Top;
                bool doRight;
                int colShift;
                int currOffset;

                // in1Left and in1Top give the input's position inside the result, rounded half
                // away from zero: an input at X 15.5 over a result at X 10 gives in1Left 6.
                if (_in1Rect.Equals(resultRect))
                {
                    in1Left = in1Top = 0;
                }
                else
                {
                    in1Left = (int)Math.Round(_in1Rect.X - resultRect.X, MidpointRounding.AwayFromZero);
                    in1Top = (int)Math.Round(_in1Rect.Y - resultRect.Y, MidpointRounding.AwayFromZero);
                }

                // The whole locked input, stride padding included, is copied once so both passes
                // read managed memory.
                Marshal.Copy(inData.Scan0, inBuffer, 0, inSize);

                try
                {
                    if (isErode == false)
                    {
                        for (Int32 y = 0; y < newHeight; ++y)
                        {
                            // doRight is false for result rows above or below the input; no input
                            // pixels are read on those rows.
                            doRight = (y >= in1Top) && (y - in1Top < inHeight);
                            colShift = (y - (in1Top)) * inData.Stride;
                            read = y * stride;
                            for (Int32 x = 0; x < newWidth; ++x)
                            {
                                valueR = 0;
                                valueG = 0;
                                valueB = 0;
                                valueA = 0;
                                // The window starts radiusX pixels left of x in input coordinates.
                                // With radiusX 1 and in1Left 0, x 0 starts one pixel before the
                                // row, so that sample is skipped and only input pixels 0 and 1
                                // count.
                                currOffset = colShift + ((x - (radiusX) - in1Left) * bytesPerPixel);
                                for (Int32 i = 0; i <= radiusX * 2; i++)
                                {
                                    // The check keeps each sample inside the current input row;
                                    // anything outside is ignored, which for a maximum starting at
                                    // 0 is the same as treating it as transparent black.
                                    if (doRight && currOffset >= colShift && currOffset < (colShift + inData.Width * bytesPerPixel))
                                    {
                                        valueR = Math.Max(valueR, inBuffer[currOffset + offsetR]);
                                        valueG = Math.Max(valueG, inBuffer[currOffset + offsetG]);
                                        valueB = Math.Max(valueB, inBuffer[currOffset + offsetB]);
                                        valueA = Math.Max(valueA, inBuffer[currOffset + offsetA]);
                                    }
                                    currOffset += bytesPerPixel;
                                }
                                middleValues[read + offsetR] = valueR;
                                middleValues[read + offsetG] = valueG;
                                middleValues[read + offsetB] = valueB;
                                middleValues[read + offsetA] = valueA;
                                read += bytesPerPixel;
                            }

                        }
                        for (Int32 y = 0; y < newHeight; ++y)
                        {

                            // The vertical pass reads middleValues with the result's stride,
                            // starting radiusY rows above y.
                            colShift = (y - radiusY) * stride;
                            read = y * stride;
                            for (Int32 x = 0; x < newWidth; ++x)
                            {
                                valueR = 0;
                                valueG = 0;
                                valueB = 0;
                                valueA = 0;
                                currOffset = colShift + x * bytesPerPixel;
                                Int32 yShift = y - radiusY;
                                for (Int32 yRadius = 0; yRadius <= radiusY * 2; yRadius++)
                                {
                                    // Rows above 0 or at or past newHeight are skipped, so with
                                    // radiusY 1 the top row uses only rows 0 and 1.
                                    if (0 <= yShift && yShift < newHeight)
                                    {
                                        valueR = Math.Max(valueR, middleValues[currOffset + offsetR]);
                                        valueG = Math.Max(valueG, middleValues[currOffset + offsetG]);
                                        valueB = Math.Max(valueB, middleValues[currOffset + offsetB]);
                                        valueA = Math.Max(valueA, middleValues[currOffset + offsetA]);
                                    }
                                    currOffset += stride;
                                    yShift += 1;

                                }
                                values[read + offsetR] = valueR;
                                values[read + offsetG] = valueG;
                                values[read + offsetB] = valueB;
                                values[read + offsetA] = valueA;

                                read += bytesPerPixel;
                            }
                        }
                    }
                    else
                    {
                        for (Int32 y = 0; y < newHeight; ++y)
                        {
                            doRight = (y >= in1Top) && (y - in1Top < inHeight);
                            // Erode uses the same horizontal window as dilate, but with a minimum
                            // instead of a maximum.
                            colShift = (y - (in1Top)) * inData.Stride;
                            read = y * stride;
                            for (Int32 x = 0; x < newWidth; ++x)
                            {
                                // Erode starts at 255; samples outside the input count as
                                // transparent black, so a window with no input pixels yields it.
                                valueR = 255;
                                valueG = 255;
                                valueB = 255;
                                valueA = 255;
                                currOffset = colShift + ((x - (radiusX) - in1Left) * bytesPerPixel);

                                for (Int32 i = 0; i <= radiusX * 2; i++)
                                {
                                    if (doRight && currOffset >= colShift && currOffset < (colShift + inData.Width * bytesPerPixel))
                                    {
                                        valueR = Math.Min(valueR, inBuffer[currOffset + offsetR]);
                                        valueG = Math.Min(valueG, inBuffer[currOffset + offsetG]);
                                        valueB = Math.Min(valueB, inBuffer[currOffset + offsetB]);
                                        valueA = Math.Min(valueA, inBuffer[currOffset + offsetA]);
                                    }
                                    else
                                    {
                                        // A single out-of-range sample forces the channel values
                                        // to 0, and later minimums keep them there. Any window
                                        // that crosses the input edge, or any row outside the
                                        // input, yields transparent black.
                                        valueR = valueG = valueB = valueA = 0;
                                    }
                                    currOffset += bytesPerPixel;
                                }
                                middleValues[read + offsetR] = valueR;
                                middleValues[read + offsetG] = valueG;
                                middleValues[read + offsetB] = valueB;
                                middleValues[read + offsetA] = valueA;
                                read += bytesPerPixel;
                            }
                        }
                        for (Int32 y = 0; y < newHeight; ++y)
                        {

                            colShift = (y - radiusY) * stride;
                            read = y * stride;
                            for (Int32 x = 0; x < newWidth; ++x)
                            {
                                // The vertical erode pass follows the same rule: a window that
                                // reaches above the first row or below the last row gives 0 for
                                // every channel.
                                valueR = 255;
                                valueG = 255;
                                valueB = 255;
                                valueA = 255;
                                currOffset = colShift + x * bytesPerPixel;
                                Int32 yShift = y - radiusY;
                                for (Int32 yRadius = 0; yRadius <= radiusY * 2; yRadius++)
                                {
                                    if (0 <= yShift && yShift < newHeight)
                                    {
                                        valueR = Math.Min(valueR, middleValues[currOffset + offsetR]);
                                        valueG = Math.Min(valueG, middleValues[currOffset + offsetG]);
                                        valueB = Math.Min(valueB, middleValues[currOffset + offsetB]);
                                        valueA = Math.Min(valueA, middleValues[currOffset + offsetA]);
                                    }
                                    else
                                    {
                                        valueR = valueG = valueB = valueA = 0;
                                    }
                                    currOffset += stride;
                                    yShift += 1;

                                }
                                values[read + offsetR] = valueR;
                                values[read + offsetG] = valueG;
                                values[read + offsetB] = valueB;
                                values[read + offsetA] = valueA;
                                read += bytesPerPixel;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // After an error, the message is shown and the method carries on, so whatever
                    // values hold is still written out and both bitmaps are unlocked.
                    MessageBox.Show(e.ToString(), "Filter Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // length covers stride times height, so the copy fills every result row, padding
                // bytes included.
                Marshal.Copy(values, 0, data.Scan0, length);
                inBitmap.UnlockBits(inData);

                resultBitmap.UnlockBits(data);
            }
            return resultBitmap;
        }
        public FEMorphologyAttributes Attributes { get => _attributes; set => _attributes = value; }

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            /* Set common atttributes. */
            base.Attributes = _attributes;
            base.SetAttributesFromDom(svgEl);

            SvgFEMorphologyElement currNode = svgEl as SvgFEMorphologyElement;

            if (currNode != null)
            {
                // The radii and operator are read from the animated values, and the operator
                // string is mapped through SetOperatorFromString.
                this._attributes.In1 = currNode.In1.AnimVal;

                this._attributes.RadiusX = (float)currNode.RadiusX.AnimVal;
                this._attributes.RadiusY = (float)currNode.RadiusY.AnimVal;
                this._attributes.Radius = (float)currNode.Radius.AnimVal;

                this._attributes.SetOperatorFromString(currNode.Operator.AnimVal);
            }
        }

        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {

            Bitmap result = DoMorphology(ref resultRect);
            // A missing input gives null, which is returned without storing anything under Result.
            if (result == null)
            {
                return result;
            }

            // Save bitmap for future ops. 
            if (!string.IsNullOrEmpty(_attributes.Result))
            {
                ParentFilter.SetInterimImage(result, _attributes.Result);
            }
            return result;
        }
    }
}

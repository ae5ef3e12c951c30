/*
 * Composites two filter inputs, fetched by name from the parent filter, into one 32-bit ARGB
 * bitmap the size of the primitive rectangle. SetAttributesFromDom must run first, because it
 * fills the attribute object with the input names, the k1–k4 factors and the operator that
 * DoComposite reads. DoComposite crops both inputs to their shared region and copies their pixels
 * into managed arrays. It then blends them pixel by pixel with the chosen operator and writes the
 * blend at the shared region's offset inside an otherwise transparent result. DoPrimitiveFilter
 * wraps that and publishes the image under the Result name when one is set.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

    public class SvgFEComposite : SvgFilterPrimitive
    {
        /// <summary>
        /// Holds the input names, the operator and the k factors. SetAttributesFromDom hands this
        /// same object to the base class through base.Attributes.
        /// </summary>
        private FECompositeAttributes _attributes;
        /// <summary>
        /// Area of the first input, written by GetInFromString on every DoComposite call. It is
        /// compared and subtracted with _in2Rect and PrimitiveRectangle, so all three are used as
        /// one coordinate space.
        /// </summary>
        private RectangleF _in1Rect;
        /// <summary>
        /// Area of the second input, filled the same way from the In2 name.
        /// </summary>
        private RectangleF _in2Rect;

        public SvgFEComposite(String nodeType) : base(nodeType)
        {
            _attributes = new FECompositeAttributes();
        }

        /// <summary>
        /// Returns null and leaves resultRect untouched when either input cannot be fetched.
        /// Otherwise resultRect becomes PrimitiveRectangle, and the returned bitmap has its
        /// truncated width and height.
        /// </summary>
        private Bitmap DoComposite(ref RectangleF resultRect)
        {
            Bitmap bmp1 = ParentFilter.GetInFromString(_attributes.In, ref _in1Rect);
            Bitmap bmp2 = ParentFilter.GetInFromString(_attributes.In2, ref _in2Rect);
            Bitmap resultImage = null;

            if (bmp1 != null && bmp2 != null)
            {
                resultRect = PrimitiveRectangle;
                RectangleF intersectRect;
                // The shared region is the contained rectangle when one input lies wholly inside
                // the other, and the overlap otherwise. For in1 (0,0,100,100) and in2
                // (50,50,100,100) it is (50,50,50,50).
                if (_in2Rect.Contains(_in1Rect))
                {
                    intersectRect = _in1Rect;
                }
                else if (_in1Rect.Contains(_in2Rect))
                {
                    intersectRect = _in2Rect;
                }
                else
                {
                    intersectRect = _in1Rect;
                    intersectRect.Intersect(_in2Rect);
                }

                // Sized from the primitive rectangle rather than the inputs; the blend fills only
                // the part covered by intersectRect.
                resultImage = new Bitmap((int)resultRect.Width, (int)resultRect.Height, PixelFormat.Format32bppArgb);

                // Offset of the shared region inside the first input's bitmap, as an absolute
                // value rounded half away from zero. With in1 at X 10.5 and intersectRect at X 12,
                // x is 2 (1.5 rounded up).
                int x = (int)System.Math.Round(System.Math.Abs(intersectRect.X - _in1Rect.X), MidpointRounding.AwayFromZero);
                int y = (int)System.Math.Round(System.Math.Abs(intersectRect.Y - _in1Rect.Y), MidpointRounding.AwayFromZero);

                Rectangle rect = new Rectangle(x, y, (int)intersectRect.Width, (int)intersectRect.Height);
                // Crops the first input to the shared region so that pixel (i, j) of both crops
                // refers to the same spot. The crop, not the fetched bitmap, is what gets disposed
                // below.
                bmp1 = bmp1.Clone(rect, PixelFormat.Format32bppArgb);
                rect = new Rectangle(0, 0, bmp1.Width, bmp1.Height);

                BitmapData data = bmp1.LockBits(rect, ImageLockMode.ReadOnly, bmp1.PixelFormat);
                IntPtr intPtr = data.Scan0;
                int stride = data.Stride;

                // Reads width*4 bytes per row with no padding, which matches the row layout of a
                // 32bpp bitmap. Each pixel is stored as blue, green, red, alpha.
                int numBytes = rect.Height * rect.Width * 4;
                byte[] rgbValues1 = new byte[numBytes];

                // Copy the RGB/ARGB values into the array.
                Marshal.Copy(intPtr, rgbValues1, 0, numBytes);

                // The pixels now live in rgbValues1, so the cropped bitmap can be released.
                bmp1.UnlockBits(data);
                bmp1.Dispose();

                // Same crop for the second input. Both crops use intersectRect's truncated width
                // and height, so the two arrays have equal length and one arrPos indexes both.
                x = (int)System.Math.Round(System.Math.Abs(intersectRect.X - _in2Rect.X), MidpointRounding.AwayFromZero);
                y = (int)System.Math.Round(System.Math.Abs(intersectRect.Y - _in2Rect.Y), MidpointRounding.AwayFromZero);
                rect = new Rectangle(x, y, (int)intersectRect.Width, (int)intersectRect.Height);
                bmp2 = bmp2.Clone(rect, PixelFormat.Format32bppArgb);
                rect = new Rectangle(0, 0, bmp2.Width, bmp2.Height);
                data = bmp2.LockBits(rect, ImageLockMode.ReadOnly, bmp2.PixelFormat);
                intPtr = data.Scan0;
                stride = data.Stride;

                numBytes = rect.Height * rect.Width * 4;
                byte[] rgbValues2 = new byte[numBytes];

                // Copy the RGB/ARGB values into the array.
                Marshal.Copy(intPtr, rgbValues2, 0, numBytes);

                bmp2.UnlockBits(data);
                bmp2.Dispose();
                // The result bitmap stays locked write-only until the end. From here on, intPtr
                // and stride refer to its buffer and are used by the final copy.
                rect = new Rectangle(0, 0, resultImage.Width, resultImage.Height);
                data = resultImage.LockBits(rect, ImageLockMode.WriteOnly, resultImage.PixelFormat);
                intPtr = data.Scan0;
                stride = data.Stride;

                // The blend buffer covers only the shared region, with pixel (i, j) at 4 * (i * w
                // + j). Under the default case it stays all zero, that is, fully transparent.
                numBytes = ((int)intersectRect.Width * (int)intersectRect.Height) * 4;
                byte[] rgbValues = new byte[numBytes];

                int arrPos = 0;
                int w = (int)intersectRect.Width;
                int h = (int)intersectRect.Height;

                // Every case treats input 1 as source and input 2 as destination and turns alphas
                // into 0–1 fractions. It clamps red, green and blue to 0–255 and alpha to at least
                // 0, then stores the values in blue, green, red, alpha order.
                switch (_attributes.Operator)
                {
                    case SvgFilterCompositeOperator.Arithmetic:
                        {
                            for (int i = 0; i < h; ++i)
                            {
                                for (int j = 0; j < w; ++j)
                                {
                                    // Alpha here ignores k1–k4 and is 1 - (1 - a1)(1 - a2). Two
                                    // alphas of 128 give about 0.752, stored as 191.
                                    float srcAlpha = ((float)rgbValues1[arrPos + 3]) / 255;
                                    float destAlpha = ((float)rgbValues2[arrPos + 3]) / 255;
                                    int alpha = (int)((1 - (1 - srcAlpha) * (1 - destAlpha)) * 255);

                                    // Each color is (k1*c1*c2/65536 + k2*c1/256 + k3*c2/256 + k4)
                                    // * 255 in float, then truncated and clamped. With k2 = 1, the
                                    // other factors 0 and c1 = 200, blue is 200/256*255 = 199.2,
                                    // stored as 199.
                                    int blue = (int)((_attributes.K1 * rgbValues2[arrPos + 0] * rgbValues1[arrPos + 0] / 65536 + (_attributes.K2 * rgbValues1[arrPos + 0] / 256) + (_attributes.K3 * rgbValues2[arrPos + 0] / 256) + _attributes.K4) * 255);
                                    int green = (int)((_attributes.K1 * rgbValues2[arrPos + 1] * rgbValues1[arrPos + 1] / 65536 + (_attributes.K2 * rgbValues1[arrPos + 1] / 256) + (_attributes.K3 * rgbValues2[arrPos + 1] / 256) + _attributes.K4) * 255);
                                    int red = (int)((_attributes.K1 * rgbValues2[arrPos + 2] * rgbValues1[arrPos + 2] / 65536 + (_attributes.K2 * rgbValues1[arrPos + 2] / 256) + (_attributes.K3 * rgbValues2[arrPos + 2] / 256) + _attributes.K4) * 255);

                                    if (red > 255)
                                    {
                                        red = 255;
                                    }

                                    if (red < 0)
                                    {
                                        red = 0;
                                    }

                                    if (green > 255)
                                    {
                                        green = 255;
                                    }

                                    if (green < 0)
                                    {
                                        green = 0;
                                    }

                                    if (blue > 255)
                                    {
                                        blue = 255;
                                    }

                                    if (blue < 0)
                                    {
                                        blue = 0;
                                    }

                                    if (alpha < 0)
                                    {
                                        alpha = 0;
                                    }

                                    rgbValues[arrPos + 2] = (byte)red;
                                    rgbValues[arrPos + 1] = (byte)green;
                                    rgbValues[arrPos + 0] = (byte)blue;
                                    rgbValues[arrPos + 3] = (byte)alpha;

                                    arrPos += 4;
                                }
                            }

                            break;
                        }

                    case SvgFilterCompositeOperator.Atop:
                        {
                            for (int i = 0; i < h; ++i)
                            {
                                for (int j = 0; j < w; ++j)
                                {
                                    float srcAlpha = ((float)rgbValues1[arrPos + 3]) / 255;
                                    float destAlpha = ((float)rgbValues2[arrPos + 3]) / 255;
                                    // Atop computes c1*a2 + c2*(1 - a1), and alpha uses the same
                                    // formula. For c1 = 200, a2 = 0.5, c2 = 100 and a1 = 1 the
                                    // channel is 100.
                                    int blue = (int)((rgbValues1[arrPos + 0] * destAlpha) + (rgbValues2[arrPos + 0] * (1 - srcAlpha)));
                                    int green = (int)((rgbValues1[arrPos + 1] * destAlpha) + (rgbValues2[arrPos + 1] * (1 - srcAlpha)));
                                    int red = (int)((rgbValues1[arrPos + 2] * destAlpha) + (rgbValues2[arrPos + 2] * (1 - srcAlpha)));
                                    int alpha = (int)((rgbValues1[arrPos + 3] * destAlpha) + (rgbValues2[arrPos + 3] * (1 - srcAlpha)));

                                    if (red > 255)
                                    {
                                        red = 255;
                                    }

                                    if (red < 0)
                                    {
                                        red = 0;
                                    }

                                    if (green > 255)
                                    {
                                        green = 255;
                                    }

                                    if (green < 0)
                                    {
                                        green = 0;
                                    }

                                    if (blue > 255)
                                    {
                                        blue = 255;
                                    }

                                    if (blue < 0)
                                    {
                                        blue = 0;
                                    }

                                    if (alpha < 0)
                                    {
                                        alpha = 0;
                                    }

                                    rgbValues[arrPos + 2] = (byte)red;
                                    rgbValues[arrPos + 1] = (byte)green;
                                    rgbValues[arrPos + 0] = (byte)blue;
                                    rgbValues[arrPos + 3] = (byte)alpha;

                                    arrPos += 4;
                                }
                            }

                            break;
                        }

                    case SvgFilterCompositeOperator.In:
                        {
                            for (int i = 0; i < h; ++i)
                            {
                                for (int j = 0; j < w; ++j)
                                {
                                    float srcAlpha = ((float)rgbValues1[arrPos + 3]) / 255;
                                    float destAlpha = ((float)rgbValues2[arrPos + 3]) / 255;
                                    // In keeps only input 1, scaled by input 2's alpha; c1 = 200
                                    // under a2 = 0.25 gives 50.
                                    int blue = (int)(rgbValues1[arrPos + 0] * destAlpha);
                                    int green = (int)(rgbValues1[arrPos + 1] * destAlpha);
                                    int red = (int)(rgbValues1[arrPos + 2] * destAlpha);
                                    int alpha = (int)(rgbValues1[arrPos + 3] * destAlpha);

                                    if (red > 255)
                                    {
                                        red = 255;
                                    }

                                    if (red < 0)
                                    {
                                        red = 0;
                                    }

                                    if (green > 255)
                                    {
                                        green = 255;
                                    }

                                    if (green < 0)
                                    {
                                        green = 0;
                                    }

                                    if (blue > 255)
                                    {
                                        blue = 255;
                                    }

                                    if (blue < 0)
                                    {
                                        blue = 0;
                                    }

                                    if (alpha < 0)
                                    {
                                        alpha = 0;
                                    }

                                    rgbValues[arrPos + 2] = (byte)red;
                                    rgbValues[arrPos + 1] = (byte)green;
                                    rgbValues[arrPos + 0] = (byte)blue;
                                    rgbValues[arrPos + 3] = (byte)alpha;

                                    arrPos += 4;
                                }
                            }

                            break;
                        }

                    case SvgFilterCompositeOperator.Out:
                        {
                            for (int i = 0; i < h; ++i)
                            {
                                for (int j = 0; j < w; ++j)
                                {
                                    float srcAlpha = ((float)rgbValues1[arrPos + 3]) / 255;
                                    float destAlpha = ((float)rgbValues2[arrPos + 3]) / 255;
                                    // Out scales input 1 by what input 2 leaves uncovered, 1 - a2,
                                    // so wherever input 2 is opaque the result is zero.
                                    int blue = (int)(rgbValues1[arrPos + 0] * (1 - destAlpha));
                                    int green = (int)(rgbValues1[arrPos + 1] * (1 - destAlpha));
                                    int red = (int)(rgbValues1[arrPos + 2] * (1 - destAlpha));
                                    int alpha = (int)(rgbValues1[arrPos + 3] * (1 - destAlpha));

                                    if (red > 255)
                                    {
                                        red = 255;
                                    }

                                    if (red < 0)
                                    {
                                        red = 0;
                                    }

                                    if (green > 255)
                                    {
                                        green = 255;
                                    }

                                    if (green < 0)
                                    {
                                        green = 0;
                                    }

                                    if (blue > 255)
                                    {
                                        blue = 255;
                                    }

                                    if (blue < 0)
                                    {
                                        blue = 0;
                                    }

                                    if (alpha < 0)
                                    {
                                        alpha = 0;
                                    }

                                    rgbValues[arrPos + 2] = (byte)red;
                                    rgbValues[arrPos + 1] = (byte)green;
                                    rgbValues[arrPos + 0] = (byte)blue;
                                    rgbValues[arrPos + 3] = (byte)alpha;

                                    arrPos += 4;
                                }
                            }

                            break;
                        }

                    case SvgFilterCompositeOperator.Over:
                        {
                            for (int i = 0; i < h; ++i)
                            {
                                for (int j = 0; j < w; ++j)
                                {
                                    float srcAlpha = ((float)rgbValues1[arrPos + 3]) / 255;
                                    float destAlpha = ((float)rgbValues2[arrPos + 3]) / 255;

                                    // Over adds input 1's channels unscaled to input 2's channels
                                    // weighted by 1 - a1. With a1 = 0, c1 = 100 and c2 = 200 the
                                    // sum is 300, which the clamp cuts to 255.
                                    int blue = (int)(rgbValues1[arrPos + 0] + (rgbValues2[arrPos + 0] * (1 - srcAlpha)));
                                    int green = (int)(rgbValues1[arrPos + 1] + (rgbValues2[arrPos + 1] * (1 - srcAlpha)));
                                    int red = (int)(rgbValues1[arrPos + 2] + (rgbValues2[arrPos + 2] * (1 - srcAlpha)));
                                    int alpha = (int)(rgbValues1[arrPos + 3] + (rgbValues2[arrPos + 3] * (1 - srcAlpha)));

                                    if (red > 255)
                                    {
                                        red = 255;
                                    }

                                    if (red < 0)
                                    {
                                        red = 0;
                                    }

                                    if (green > 255)
                                    {
                                        green = 255;
                                    }

                                    if (green < 0)
                                    {
                                        green = 0;
                                    }

                                    if (blue > 255)
                                    {
                                        blue = 255;
                                    }

                                    if (blue < 0)
                                    {
                                        blue = 0;
                                    }

                                    if (alpha < 0)
                                    {
                                        alpha = 0;
                                    }

                                    rgbValues[arrPos + 2] = (byte)red;
                                    rgbValues[arrPos + 1] = (byte)green;
                                    rgbValues[arrPos + 0] = (byte)blue;
                                    rgbValues[arrPos + 3] = (byte)alpha;

                                    arrPos += 4;
                                }
                            }

                            break;
                        }

                    case SvgFilterCompositeOperator.Xor:
                        {
                            for (int i = 0; i < h; ++i)
                            {
                                for (int j = 0; j < w; ++j)
                                {
                                    float srcAlpha = ((float)rgbValues1[arrPos + 3]) / 255;
                                    float destAlpha = ((float)rgbValues2[arrPos + 3]) / 255;
                                    // Xor keeps each input only where the other is transparent:
                                    // c1*(1 - a2) + c2*(1 - a1). Two opaque inputs cancel to zero.
                                    int blue = (int)((rgbValues1[arrPos + 0] * (1 - destAlpha)) + (rgbValues2[arrPos + 0] * (1 - srcAlpha)));
                                    int green = (int)((rgbValues1[arrPos + 1] * (1 - destAlpha)) + (rgbValues2[arrPos + 1] * (1 - srcAlpha)));
                                    int red = (int)((rgbValues1[arrPos + 2] * (1 - destAlpha)) + (rgbValues2[arrPos + 2] * (1 - srcAlpha)));
                                    int alpha = (int)((rgbValues1[arrPos + 3] * (1 - destAlpha)) + (rgbValues2[arrPos + 3] * (1 - srcAlpha)));

                                    if (red > 255)
                                    {
                                        red = 255;
                                    }

                                    if (red < 0)
                                    {
                                        red = 0;
                                    }

                                    if (green > 255)
                                    {
                                        green = 255;
                                    }

                                    if (green < 0)
                                    {
                                        green = 0;
                                    }

                                    if (blue > 255)
                                    {
                                        blue = 255;
                                    }

                                    if (blue < 0)
                                    {
                                        blue = 0;
                                    }

                                    if (alpha < 0)
                                    {
                                        alpha = 0;
                                    }

                                    rgbValues[arrPos + 2] = (byte)red;
                                    rgbValues[arrPos + 1] = (byte)green;
                                    rgbValues[arrPos + 0] = (byte)blue;
                                    rgbValues[arrPos + 3] = (byte)alpha;

                                    arrPos += 4;
                                }
                            }

                            break;
                        }

                    // Operators not listed above leave the shared region transparent.
                    default:
                        break;
                }

                // From here on, w, h and numBytes describe the whole result bitmap. x and y give
                // where the shared region starts inside it, and unlike the crop offsets they are
                // signed.
                numBytes = (resultImage.Width * resultImage.Height) * 4;
                h = resultImage.Height;
                w = resultImage.Width;

                x = (int)System.Math.Round(intersectRect.X - resultRect.X, MidpointRounding.AwayFromZero);
                y = (int)System.Math.Round(intersectRect.Y - resultRect.Y, MidpointRounding.AwayFromZero);
                int iw = (int)intersectRect.Width;
                int ih = (int)intersectRect.Height;
                arrPos = 0;

                // When the shared region is exactly the primitive rectangle, the blend buffer
                // already has the result's size and is copied in one call.
                if (intersectRect.Equals(resultRect))
                {
                    Marshal.Copy(rgbValues, 0, intPtr, numBytes);
                }
                else
                {
                    // Otherwise the blend is placed into a zeroed full-size buffer, which leaves
                    // everything outside the shared region transparent.
                    byte[] rgbValues3 = new byte[numBytes];

                    // Copy the RGB/ARGB values into the array.
                    for (int i = 0; i < h; ++i)
                    {
                        // Rows outside the shared region skip a whole stride and columns outside
                        // skip one pixel. Because 32bpp rows hold w*4 bytes, arrPos stays at the
                        // start of each row.
                        if (i < y || i - y >= ih)
                        {
                            arrPos += stride;
                            continue;
                        }

                        for (int j = 0; j < w; ++j)
                        {
                            if (j < x || j - x >= iw)
                            {
                                arrPos += 4;
                                continue;
                            }

                            // Maps result pixel (i, j) back into the blend buffer. With x = 10, y
                            // = 20 and iw = 30, pixel (25, 15) reads from 4 * (30 * 5 + 5) = 620.
                            int pos = 4 * (iw * (i - y) + (j - x));
                            rgbValues3[arrPos + 2] = rgbValues[pos + 2];
                            rgbValues3[arrPos + 1] = rgbValues[pos + 1];
                            rgbValues3[arrPos + 0] = rgbValues[pos + 0];
                            rgbValues3[arrPos + 3] = rgbValues[pos + 3];
                            arrPos += 4;
                        }
                    }

                    Marshal.Copy(rgbValues3, 0, intPtr, numBytes);
                }

                resultImage.UnlockBits(data);
            }

            return resultImage;
        }

        /// <summary>
        /// This property hides the base class's Attributes, which is why SetAttributesFromDom has
        /// to assign base.Attributes explicitly.
        /// </summary>
        public FECompositeAttributes Attributes
        {
            get
            {
                return _attributes;
            }

            set
            {
                _attributes = value;
            }
        }

        /// <summary>
        /// Must run before DoPrimitiveFilter. The base is handed the same attribute object first,
        /// so values it sets through Attributes land in _attributes. The k factors, the second
        /// input name and the operator are then read from the element's animated values. Elements
        /// that are not SvgFECompositeElement get only the base handling.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            base.Attributes = _attributes;
            base.SetAttributesFromDom(svgEl);
            SvgFECompositeElement composite = svgEl as SvgFECompositeElement;
            if (composite != null)
            {
                _attributes.K1 = (float)composite.K1.AnimVal;
                _attributes.K2 = (float)composite.K2.AnimVal;
                _attributes.K3 = (float)composite.K3.AnimVal;
                _attributes.K4 = (float)composite.K4.AnimVal;
                _attributes.In2 = composite.In2.AnimVal;
                _attributes.SetOperatorFromString(composite.Operator.AnimVal);
            }
        }

        /// <summary>
        /// Runs the composite and, when a Result name is set, registers the bitmap with the parent
        /// filter under that name. This happens even when the bitmap is null because an input was
        /// missing.
        /// </summary>
        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            Bitmap image = DoComposite(ref resultRect);
            if (!String.IsNullOrEmpty(_attributes.Result))
            {
                ParentFilter.SetInterimImage(image, _attributes.Result);
            }

            return image;
        }
    }
}

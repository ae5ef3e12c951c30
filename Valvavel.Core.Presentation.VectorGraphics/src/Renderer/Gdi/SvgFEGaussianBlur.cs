/*
 * Blurs one named input into a new bitmap the size of the primitive rectangle. It uses a per-axis
 * kernel whose radius follows the standard deviation and whose weights grow with the square of the
 * distance from the kernel edge. SetAttributesFromDom fills in the input name and the two
 * deviations. DoBlur then builds one kernel per axis, copies the source pixels into a managed
 * buffer and runs both passes, shifting the source by where its rectangle sits inside the
 * primitive rectangle. DoPrimitiveFilter wraps DoBlur and registers the image under the Result
 * name when one is set.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

    /// <summary>
    /// Two-pass separable blur: a horizontal pass from the source into the result buffer, then a
    /// vertical pass that reads a copy of that buffer and writes back into it.
    /// </summary>
    public class SvgFEGaussianBlur : SvgFilterPrimitive
    {
        private FEGaussianBlurAttributes _attributes;
        private RectangleF _in1Rect;

        /// <summary>
        /// Per-axis kernel holding the weights, their sum and a lookup table in which MultData[n,
        /// v] is weight n times byte value v, so the passes add table entries instead of
        /// multiplying. It is filled through a ref parameter because it is a struct.
        /// </summary>
        private struct KernelInfo
        {
            public int KernelSize;
            public float KernelSum;
            public float[] KernelWeight;
            public int[,] MultData;
        }

        public SvgFEGaussianBlur(String nodeType) : base(nodeType)
        {
            _attributes = new FEGaussianBlurAttributes();
        }

        /// <summary>
        /// MaxKernSize caps the deviation used for the radius at 200 / 2 / 3 = 33, so the radius is
        /// at most 99 pixels. The offsets follow the blue, green, red, alpha byte order of a 32bpp
        /// ARGB pixel in memory.
        /// </summary>
        private const int MaxKernSize = 200;
        private const int bytesPerPixel = 4;
        private const int offsetA = 3;
        private const int offsetR = 2;
        private const int offsetG = 1;
        private const int offsetB = 0;

        /// <summary>
        /// The radius is three times the deviation after truncation and capping at 33, so 2.7 gives
        /// 6 and 50 gives 99. Zero, negative or NaN deviations give radius 0, a one-tap kernel that
        /// leaves that axis unchanged.
        /// </summary>
        private static int GetKernelRadius(float stdDeviation)
        {
            if (!(stdDeviation > 0))
            {
                return 0;
            }

            return (int)System.Math.Min(stdDeviation, MaxKernSize / 2 / 3) * 3;
        }

        /// <summary>
        /// Radius 2 gives the weights 1, 4, 9, 4, 1, which sum to 19, while radius 0 gives a single
        /// weight of 1.
        /// </summary>
        private void CalculateKernel(float stdDeviation, int radius, ref KernelInfo K)
        {
            // Determines kern size and calculates kernel.
            float sum = 0;

            int kernSize = radius * 2 + 1;
            K.KernelSize = kernSize;
            K.KernelWeight = new float[kernSize];
            K.MultData = new int[kernSize, 256];

            for (int i = 1; i <= radius; i++)
            {
                int p1 = radius - i;
                int p2 = radius + i;

                // Taps p1 and p2 lie at distance i on either side of the centre and get the same
                // weight.
                K.KernelWeight[p1] = K.KernelWeight[p2] = (p1 + 1) * (p1 + 1);

                sum += K.KernelWeight[p1] + K.KernelWeight[p2];

                for (int j = 0; j < 256; j++)
                {
                    K.MultData[p2, j] = K.MultData[p1, j] = (int)(K.KernelWeight[p2] * j);
                }
            }

            K.KernelWeight[radius] = (radius + 1) * (radius + 1);
            sum += K.KernelWeight[radius];

            for (int i = 0; i < 256; i++)
            {
                K.MultData[radius, i] = (int)K.KernelWeight[radius] * i;
            }

            // KernelSum is stored here, but DoBlur divides by its own running kSum so that it can
            // leave out taps beyond the vertical edges.
            K.KernelSum = (int)sum;
        }

        /// <summary>
        /// Sets resultRect to PrimitiveRectangle even when the input is missing, in which case it
        /// returns null. An input that is not in 32bpp ARGB format makes it throw.
        /// </summary>
        private Bitmap DoBlur(ref RectangleF resultRect)
        {
            Bitmap sourceImage = ParentFilter.GetInFromString(_attributes.In, ref _in1Rect);
            Bitmap resultImage = null;

            int radiusX = GetKernelRadius(_attributes.StdDeviationX);
            int radiusY = GetKernelRadius(_attributes.StdDeviationY);

            KernelInfo kernel1 = new KernelInfo();
            KernelInfo kernel2 = new KernelInfo();
            CalculateKernel(_attributes.StdDeviationX, radiusX, ref kernel1);
            CalculateKernel(_attributes.StdDeviationY, radiusY, ref kernel2);

            resultRect = PrimitiveRectangle;
            if (sourceImage != null)
            {
                if (!sourceImage.PixelFormat.Equals(PixelFormat.Format32bppArgb))
                {
                    throw new Exception("Pixel format is not supported");
                }

                resultImage = new Bitmap((int)resultRect.Width, (int)resultRect.Height, sourceImage.PixelFormat);

                Rectangle imageRectSrcImg = new Rectangle(0, 0, sourceImage.Width, sourceImage.Height);
                BitmapData dataSrcImg = sourceImage.LockBits(imageRectSrcImg, ImageLockMode.ReadOnly, sourceImage.PixelFormat);

                Rectangle imageRectRes = new Rectangle(0, 0, resultImage.Width, resultImage.Height);
                BitmapData dataRes = resultImage.LockBits(imageRectRes, ImageLockMode.ReadWrite, resultImage.PixelFormat);

                int numBytesRes = dataRes.Stride * resultImage.Height;
                byte[] rgbValuesRes = new byte[numBytesRes];

                int arrPos = 0;
                int w = resultImage.Width;
                int h = resultImage.Height;

                int stridePos = 0;

                int imageW = imageRectSrcImg.Width;
                int imageH = imageRectSrcImg.Height;

                int x;
                int y;

                // x and y say where the input rectangle starts inside the result, rounded half
                // away from zero, so source pixel (i - y, j - x) lines up with result pixel (i,
                // j).
                if (_in1Rect.Equals(resultRect))
                {
                    x = y = 0;
                }
                else
                {
                    x = (int)System.Math.Round(_in1Rect.X - resultRect.X, MidpointRounding.AwayFromZero);
                    y = (int)System.Math.Round(_in1Rect.Y - resultRect.Y, MidpointRounding.AwayFromZero);
                }

                // The source is read from a managed copy so that both passes index plain arrays;
                // the source bitmap stays locked until the end.
                int sourceImageBufferSize = dataSrcImg.Stride * dataSrcImg.Height;
                byte[] sourceImageBuffer = new byte[sourceImageBufferSize];
                Marshal.Copy(dataSrcImg.Scan0, sourceImageBuffer, 0, sourceImageBufferSize);

                try
                {
                    for (int i = 0; i < h; ++i)
                    {
                        // Output row i reads source row i - y. When that row lies outside the
                        // source, every tap takes the outside value used below.
                        bool inILoop = i >= y && i - y < imageH;
                        int offsetI = (i - y) * dataSrcImg.Stride;
                        int stridePos2 = offsetI + imageW * bytesPerPixel;

                        for (int j = 0; j < w; ++j)
                        {
                            float kSum = 0;

                            int sumRed = 0;
                            int sumGreen = 0;
                            int sumBlue = 0;
                            int sumAlpha = 0;

                            // Taps start radiusX pixels left of source column j - x. A tap counts
                            // as inside only if its byte offset falls within this source row's
                            // imageW pixels.
                            int offset = offsetI + (j - radiusX - x) * bytesPerPixel;

                            for (int n = 0; n < kernel1.KernelSize; ++n)
                            {
                                byte blurRed;
                                byte blurGreen;
                                byte blurBlue;

                                if (inILoop && offset >= offsetI && offset < stridePos2)
                                {
                                    blurRed = sourceImageBuffer[offset + offsetR];
                                    blurGreen = sourceImageBuffer[offset + offsetG];
                                    blurBlue = sourceImageBuffer[offset + offsetB];

                                    sumAlpha += kernel1.MultData[n, sourceImageBuffer[offset + offsetA]];
                                }
                                else
                                {
                                    // Taps outside the source count as white with zero alpha and
                                    // still add their weight, so edges fade toward transparent
                                    // white. With radius 1 (weights 1, 4, 1) at the first column,
                                    // the left tap is outside and alpha becomes (4*a0 + a1)/6.
                                    blurRed = 255;
                                    blurGreen = 255;
                                    blurBlue = 255;

                                    sumAlpha += kernel1.MultData[n, 0];
                                }

                                sumRed += kernel1.MultData[n, blurRed];
                                sumGreen += kernel1.MultData[n, blurGreen];
                                sumBlue += kernel1.MultData[n, blurBlue];

                                kSum += kernel1.KernelWeight[n];

                                offset += bytesPerPixel;
                            }

                            // The float division is truncated to a byte, and because each sum is
                            // at most 255 times kSum the value stays within 0–255.
                            rgbValuesRes[arrPos + offsetR] = (byte)(sumRed / kSum);
                            rgbValuesRes[arrPos + offsetG] = (byte)(sumGreen / kSum);
                            rgbValuesRes[arrPos + offsetB] = (byte)(sumBlue / kSum);
                            rgbValuesRes[arrPos + offsetA] = (byte)(sumAlpha / kSum);

                            arrPos += bytesPerPixel;
                        }

                        stridePos += dataRes.Stride;
                        arrPos = stridePos;
                    }

                    // The vertical pass reads from a copy of the horizontal result, so earlier
                    // output rows do not feed into later ones.
                    byte[] horizValues = (byte[])rgbValuesRes.Clone();
                    // Output row i takes rows i - radiusY through i + radiusY of the horizontal
                    // result, covering the result's full height. Rows before 0 or from h on are
                    // skipped and left out of kSum, so edge pixels are renormalised instead of
                    // faded.
                    for (int i = 0; i < h; ++i)
                    {
                        int loopPos = i - radiusY;
                        stridePos = (loopPos) * dataRes.Stride;
                        arrPos = (i) * dataRes.Stride;

                        for (int j = 0; j < w; ++j)
                        {
                            float kSum = 0;
                            int sumRed = 0;
                            int sumGreen = 0;
                            int sumBlue = 0;
                            int sumAlpha = 0;

                            int offset = stridePos + j * bytesPerPixel;
                            bool inJLoop = j >= x && j - x < imageW;

                            // Fill the image of pixel
                            int yy = loopPos;
                            for (int n = 0; n < kernel2.KernelSize; ++n)
                            {
                                // stridePos, and with it offset, is negative for the first rows,
                                // but offset is only dereferenced once yy lies within 0..h-1.
                                if (yy >= 0 && yy < h)
                                {
                                    byte blurRed = horizValues[offset + offsetR];
                                    byte blurGreen = horizValues[offset + offsetG];
                                    byte blurBlue = horizValues[offset + offsetB];

                                    sumAlpha += kernel2.MultData[n, horizValues[offset + offsetA]];
                                    sumRed += kernel2.MultData[n, blurRed];
                                    sumGreen += kernel2.MultData[n, blurGreen];
                                    sumBlue += kernel2.MultData[n, blurBlue];
                                    kSum += kernel2.KernelWeight[n];
                                }

                                offset += dataRes.Stride;
                                yy++;
                            }

                            rgbValuesRes[arrPos + offsetA] = (byte)(sumAlpha / kSum);
                            rgbValuesRes[arrPos + offsetR] = (byte)(sumRed / kSum);
                            rgbValuesRes[arrPos + offsetG] = (byte)(sumGreen / kSum);
                            rgbValuesRes[arrPos + offsetB] = (byte)(sumBlue / kSum);

                            arrPos += bytesPerPixel;
                        }
                    }
                }
                catch (Exception)
                {
                }

                Marshal.Copy(rgbValuesRes, 0, dataRes.Scan0, numBytesRes);
                sourceImage.UnlockBits(dataSrcImg);
                resultImage.UnlockBits(dataRes);
            }

            return resultImage;
        }

        /// <summary>
        /// Attributes here is the base class's property, since this class declares none, and it
        /// receives _attributes before the base call. The two deviations are then read from the
        /// element's animated values.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            Attributes = _attributes;
            base.SetAttributesFromDom(svgEl);
            SvgFEGaussianBlurElement el = svgEl as SvgFEGaussianBlurElement;
            if (el != null)
            {
                _attributes.StdDeviationX = (float)el.StdDeviationX.AnimVal;
                _attributes.StdDeviationY = (float)el.StdDeviationY.AnimVal;
            }
        }

        /// <summary>
        /// Registers the blurred bitmap under the Result name when one is set, including a null
        /// bitmap when the input is missing.
        /// </summary>
        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            Bitmap image = DoBlur(ref resultRect);
            if (!String.IsNullOrEmpty(_attributes.Result))
            {
                ParentFilter.SetInterimImage(image, _attributes.Result);
            }

            return image;
        }
    }
}

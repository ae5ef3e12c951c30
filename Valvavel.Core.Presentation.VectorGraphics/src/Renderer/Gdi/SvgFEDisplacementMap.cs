/*
 * Builds the displacement-map result by moving each pixel of the In image to a new place in a
 * transparent bitmap the size of the primitive rectangle. The shift for each pixel comes from two
 * chosen channels of the In2 image at the matching position. Both inputs come from the parent
 * filter as bitmaps with rectangles, are copied into byte arrays, and the output is built in a
 * third array that is written back in one copy. SetAttributesFromDom has to run first so that In2,
 * Scale and the channel selectors are filled in. DoPrimitiveFilter wraps the internal method and
 * stores the image under its Result name.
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
    /// Moves the pixels of In by amounts read from the channels of In2, scaled by Scale.
    /// </summary>
    public class SvgFEDisplacementMap : SvgFilterPrimitive
    {
        private FEDisplacementMapAttributes _attributes;

        public SvgFEDisplacementMap(String nodeType) : base(nodeType)
        {
            _attributes = new FEDisplacementMapAttributes();
        }

        /// <summary>
        /// These are byte offsets inside a 32bppArgb pixel, stored in memory as B, G, R, A. Blue
        /// and any unknown selector map to 0.
        /// </summary>
        private int GetOffsetForChannelSelector(SvgFilterChannelSelector chnl)
        {
            switch (chnl)
            {
                case SvgFilterChannelSelector.A:
                    return 3;
                case SvgFilterChannelSelector.R:
                    return 2;
                case SvgFilterChannelSelector.G:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Source pixels are pushed forward to their shifted positions in the result. When two
        /// pixels land on the same spot, the later one wins, and spots that nothing reaches stay
        /// transparent.
        /// </summary>
        private Bitmap DoPrimitiveFilterInternal(ref RectangleF resultRect)
        {
            // The result bitmap is created before either input is looked up, so a missing input
            // still returns a transparent image of the primitive size rather than null.
            resultRect = PrimitiveRectangle;
            Bitmap resultImage = new Bitmap((int)resultRect.Width, (int)resultRect.Height, PixelFormat.Format32bppArgb);
            RectangleF rect1 = RectangleF.Empty;
            // rect1 and rect2 start empty and are passed by ref; their values after these calls
            // give each image's position, which the offsets below depend on.
            Bitmap sourceImage = ParentFilter.GetInFromString(_attributes.In, ref rect1);
            RectangleF rect2 = RectangleF.Empty;
            Bitmap displacementMap = ParentFilter.GetInFromString(_attributes.In2, ref rect2);

            if (sourceImage != null && displacementMap != null)
            {
                Rectangle sourceImageRectangle = new Rectangle(0, 0, sourceImage.Width, sourceImage.Height);
                BitmapData sourceData = sourceImage.LockBits(sourceImageRectangle, ImageLockMode.ReadOnly, sourceImage.PixelFormat);
                // The copy assumes four bytes per pixel with packed rows, so width times 4 must
                // equal the stride for the indexing below to be correct.
                int numBytes = sourceImageRectangle.Height * sourceImageRectangle.Width * 4;
                byte[] sourceImageBuffer = new byte[numBytes];
                Marshal.Copy(sourceData.Scan0, sourceImageBuffer, 0, numBytes);
                sourceImage.UnlockBits(sourceData);

                Rectangle displacementMapRectangle = new Rectangle(0, 0, displacementMap.Width, displacementMap.Height);
                BitmapData dispData = displacementMap.LockBits(displacementMapRectangle, ImageLockMode.ReadOnly, displacementMap.PixelFormat);
                numBytes = displacementMapRectangle.Height * displacementMapRectangle.Width * 4;
                byte[] displacementImageBuffer = new byte[numBytes];
                Marshal.Copy(dispData.Scan0, displacementImageBuffer, 0, numBytes);
                displacementMap.UnlockBits(dispData);

                Rectangle rect = new Rectangle(0, 0, resultImage.Width, resultImage.Height);
                int arrSize = rect.Height * rect.Width * 4;
                byte[] resultBuffer = new byte[arrSize];

                // These pick which byte of each map pixel drives the X and Y shifts; for example,
                // selector R reads byte 2 of the pixel.
                int offsetXC = GetOffsetForChannelSelector(_attributes.XChannelSelector);
                int offsetYC = GetOffsetForChannelSelector(_attributes.YChannelSelector);
                float scale = _attributes.Scale;

                // Translates source pixel coordinates into displacement-map coordinates when the
                // two rectangles differ in origin.
                float differenceX = rect1.X - rect2.X;
                // For example, a source at X 10 and a map at X 4 give 6, so source column 0 reads
                // map column 6.
                float differenceY = rect1.Y - rect2.Y;

                // For example, a source at X 15 inside a result at X 10 gives 5, so unshifted
                // source column 0 lands on result column 5.
                float sourceImageRelativeX = rect1.X - resultRect.X;
                float sourceImageRelativeY = rect1.Y - resultRect.Y;

                for (int i = 0; i < sourceImage.Height; ++i)
                {
                    // Math.Round without a mode rounds halves to even, so 2.5 becomes 2 and 3.5
                    // becomes 4, unlike the away-from-zero rounding used in the composite
                    // primitive.
                    int dmPosY = (int)System.Math.Round(differenceY + i);

                    for (int j = 0; j < sourceImage.Width; ++j)
                    {
                        int dmPosX = (int)System.Math.Round(differenceX + j);
                        float transformedX;
                        float transformedY;

                        if (dmPosX >= 0
                          && dmPosX < displacementMap.Width
                          && dmPosY >= 0
                          && dmPosY < displacementMap.Height)
                        {
                            // Row-major byte index of the map pixel; it uses the map's own width,
                            // not the source width.
                            int offset = (dmPosY * displacementMap.Width + dmPosX) * 4;
                            // A channel value of 128 means no shift. For example, a value of 255
                            // with scale 10 shifts by 10 * 127 / 255, about 5 pixels.
                            transformedX = j - (float)(scale * (displacementImageBuffer[offset + offsetXC] - 128) / 255f);
                            // Because the shift is subtracted, a channel value above 128 with a
                            // positive scale moves the pixel toward smaller coordinates.
                            transformedY = i - (float)(scale * (displacementImageBuffer[offset + offsetYC] - 128) / 255f);
                        }
                        else
                        {
                            // Where the map does not cover the pixel, a fixed shift of half the
                            // scale is used.
                            transformedX = j + scale * 0.5f;
                            transformedY = i + scale * 0.5f;
                        }

                        // For example, with sourceImageRelativeX 5, column 0 and a channel value
                        // of 128, transformedX is 0 and the pixel lands on result column 5.
                        int imgResPosX = (int)System.Math.Round(sourceImageRelativeX + transformedX);
                        int imgResPosY = (int)System.Math.Round(sourceImageRelativeY + transformedY);

                        // Pixels that are shifted outside the result are dropped.
                        if (imgResPosX >= 0
                          && imgResPosX < resultImage.Width
                          && imgResPosY >= 0
                          && imgResPosY < resultImage.Height)
                        {
                            // All four bytes (B, G, R, A) are copied unchanged; only the pixel's
                            // position changes, never its colour.
                            int offset = (i * sourceImage.Width + j) * 4;
                            int newOffset = (imgResPosY * resultImage.Width + imgResPosX) * 4;
                            resultBuffer[newOffset++] = sourceImageBuffer[offset++];
                            resultBuffer[newOffset++] = sourceImageBuffer[offset++];
                            resultBuffer[newOffset++] = sourceImageBuffer[offset++];
                            resultBuffer[newOffset++] = sourceImageBuffer[offset++];
                        }
                    }
                }

                // The whole result array replaces the bitmap's pixels, so result pixels that
                // received no source pixel stay at zero, which is fully transparent.
                BitmapData data = resultImage.LockBits(rect, ImageLockMode.WriteOnly, resultImage.PixelFormat);
                IntPtr intPtr = data.Scan0;
                Marshal.Copy(resultBuffer, 0, intPtr, arrSize);
                resultImage.UnlockBits(data);
            }

            return resultImage;
        }

        public FEDisplacementMapAttributes Attributes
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

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            // The base reads the common fields, such as In and Result, into whatever Attributes
            // holds, so this assignment has to come before that call.
            base.Attributes = _attributes;
            base.SetAttributesFromDom(svgEl);
            SvgFEDisplacementMapElement el = svgEl as SvgFEDisplacementMapElement;
            if (el != null)
            {
                _attributes.In2 = el.In2.AnimVal;
                _attributes.Scale = (float)el.Scale.AnimVal;
                // Selectors come in as strings and are turned into the enum that
                // GetOffsetForChannelSelector maps to byte offsets.
                _attributes.SetXChannelSelectorFromString(el.XChannelSelector.AnimVal);
                _attributes.SetYChannelSelectorFromString(el.YChannelSelector.AnimVal);
            }
        }

        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            Bitmap image = DoPrimitiveFilterInternal(ref resultRect);
            if (!String.IsNullOrEmpty(_attributes.Result))
            {
                // The blank image returned when an input is missing is stored under the name as
                // well, so later primitives referring to it receive a transparent image.
                ParentFilter.SetInterimImage(image, _attributes.Result);
            }

            return image;
        }
    }
}

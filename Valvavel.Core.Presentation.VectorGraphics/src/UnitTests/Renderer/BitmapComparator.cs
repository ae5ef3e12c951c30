/*
 * Compares two bitmaps of equal size pixel by pixel as 24-bit RGB and records how many pixels
 * differ and by how much, measured as the Euclidean distance between their color values.
 * Statistics count only the pixels that differ; Compare returns true only when none do.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Valvavel.Core.Presentation.VectorGraphics.UnitTests.Renderer
{
    /// <summary>
    /// Provides statistics of the pixel difference of compared bitmaps.
    /// </summary>
    public class BitmapComparator
    {
        private Int32 count;
        private Int32 diffCount;
        private Single sum;
        private Single minimum;
        private Single maximum;
        private Single average;

        /// <summary>
        /// Gets the number of compared pixels.
        /// </summary>
        public Int32 Count
        { get { return this.count; } }

        /// <summary>
        /// Gets the number of different pixels.
        /// </summary>
        public Int32 DifferenceCount
        { get { return this.diffCount; } }

        /// <summary>
        /// Gets the smallest pixel difference.
        /// </summary>
        public Single Minimum
        { get { return this.minimum; } }

        /// <summary>
        /// Gets the biggest pixel difference.
        /// </summary>
        public Single Maximum
        { get { return this.maximum; } }

        /// <summary>
        /// Gets the average pixel difference.
        /// </summary>
        public Single Average
        { get { return this.average; } }

        /// <summary>
        /// Compares two bitmaps and returns true, if all pixels are equal otherwise false.
        /// </summary>
        public unsafe Boolean Compare(Bitmap a, Bitmap b)
        {
            Boolean isEqual = false;

            this.count = 0;
            this.diffCount = 0;
            this.sum = 0.0F;
            // Starts above the largest possible distance, the square root of 3 × 255², about
            // 441.7, so the first difference found becomes the minimum; with no differences it
            // stays at 442.
            this.minimum = 442.0F;
            this.maximum = 0.0F;

            // Bitmaps of different sizes are not scanned, and the result is false.
            if ((a.Width == b.Width) && (a.Height == b.Height))
            {
                // Locking as Format24bppRgb gives 3 bytes per pixel, whatever format the source
                // uses.
                BitmapData bmData1 = a.LockBits(
                    new Rectangle(0, 0, a.Width, a.Height),
                    ImageLockMode.ReadOnly,
                    PixelFormat.Format24bppRgb);

                BitmapData bmData2 = b.LockBits(
                    new Rectangle(0, 0, b.Width, b.Height),
                    ImageLockMode.ReadOnly,
                    PixelFormat.Format24bppRgb);

                int scanLine1 = bmData1.Stride;
                int scanLine2 = bmData2.Stride;

                // Rows are padded out to the stride. Example: width 5 gives 15 bytes of pixels,
                // and a stride of 16 leaves 1 padding byte, skipped at the end of each row.
                int paddingA = scanLine1 - a.Width * 3;
                int paddingB = scanLine2 - b.Width * 3;

                IntPtr Scan0_1 = bmData1.Scan0;
                IntPtr Scan0_2 = bmData2.Scan0;


                byte* p1 = (byte*)(void*)Scan0_1;
                byte* p2 = (byte*)(void*)Scan0_2;

                for (Int32 y = 0; y < a.Height; ++y)
                {
                    for (Int32 x = 0; x < a.Width; ++x)
                    {
                        Int32 r = p2[0] - p1[0];
                        Int32 g = p2[1] - p1[1];
                        Int32 b1 = p2[2] - p1[2];
                      
                        
                        // Example: channel differences of 3, 4 and 0 give a distance of 5.
                        Single len = (Single)Math.Sqrt(r * r + g * g + b1 * b1);

                        if (len > 0)
                        {
                            if (len < this.minimum) this.minimum = len;
                            if (len > this.maximum) this.maximum = len;

                            this.sum += len;
                            ++this.diffCount;
                        }

                        ++this.count;
                        p1 += 3;
                        p2 += 3;
                    }

                    p1 += paddingA;
                    p2 += paddingB;
                }

                a.UnlockBits(bmData1);
                b.UnlockBits(bmData2);


                // The average covers only the differing pixels. Example: distances of 5 and 1 give
                // an average of 3, however many equal pixels there are.
                if (this.diffCount > 0)
                {
                    this.average = this.sum / this.diffCount;
                }
                else
                {
                    this.average = 0.0F;
                    isEqual = true;
                }
            }

            return isEqual;
        }
    }
}

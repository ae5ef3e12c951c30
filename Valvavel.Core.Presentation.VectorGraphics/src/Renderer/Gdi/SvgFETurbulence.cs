namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

    /// <summary>
    /// feTurbulence: Perlin turbulence or fractal noise over the primitive region, computed as
    /// the SVG 1.1 specification (15.25) describes it, with optional stitching of tiles.
    /// </summary>
    public class SvgFETurbulence : SvgFilterPrimitive
    {
        /// <summary>
        /// Lattice size and its index mask. PerlinN shifts coordinates to positive values before
        /// truncation.
        /// </summary>
        private const int BSize = 0x100;
        private const int BM = 0xff;
        private const int PerlinN = 0x1000;
        /// <summary>
        /// Park-Miller generator constants: RandM = 2^31 - 1 = RandA * RandQ + RandR (16807 *
        /// 127773 + 2836).
        /// </summary>
        private const int RandM = 2147483647;
        private const int RandA = 16807;
        private const int RandQ = 127773;
        private const int RandR = 2836;

        private FETurbulenceAttributes _attributes;
        private int[] _lattice;
        private double[,,] _gradient;

        private struct StitchInfo
        {
            public int Width, Height, WrapX, WrapY;
        }

        public SvgFETurbulence(string nodeType) : base(nodeType)
        {
            _attributes = new FETurbulenceAttributes();
        }

        public FETurbulenceAttributes Attributes { get { return _attributes; } set { _attributes = value; } }

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            base.Attributes = _attributes;
            base.SetAttributesFromDom(svgEl);
            SvgFETurbulenceElement el = svgEl as SvgFETurbulenceElement;
            if (el != null)
            {
                _attributes.BaseFrequencyX = el.BaseFrequencyX.AnimVal;
                _attributes.BaseFrequencyY = el.BaseFrequencyY.AnimVal;
                _attributes.BaseFrequency = el.BaseFrequencyX.AnimVal;
                _attributes.NumOctaves = el.NumOctaves.AnimVal;
                _attributes.Seed = (float)el.Seed.AnimVal;
                _attributes.SetStitchTilesFromString(el.StitchTiles.AnimVal);
                _attributes.SetTypeFromString(el.Type.AnimVal);
            }
        }

        /// <summary>
        /// Schrage's method computes RandA * seed mod RandM without overflowing int. The result
        /// stays in 1..RandM-1 when seed is in that range.
        /// </summary>
        private static int Random(int seed)
        {
            seed = RandA * (seed % RandQ) - RandR * (seed / RandQ);
            if (seed <= 0) seed += RandM;
            return seed;
        }

        /// <summary>
        /// Builds the permutation lattice and four gradient sets, one per channel. The order of the
        /// Random calls fixes the pattern for a seed, so reordering them changes every image.
        /// </summary>
        private void Init(int seed)
        {
            _lattice = new int[BSize + BSize + 2];
            _gradient = new double[4, BSize + BSize + 2, 2];
            // Maps the seed into 1..RandM-1; e.g. 0 becomes 1 and -5 becomes 6.
            if (seed <= 0) seed = -(seed % (RandM - 1)) + 1;
            if (seed > RandM - 1) seed = RandM - 1;
            for (int k = 0; k < 4; k++)
            {
                for (int i = 0; i < BSize; i++)
                {
                    _lattice[i] = i;
                    for (int j = 0; j < 2; j++)
                    {
                        seed = Random(seed);
                        // seed % 512 - 256, divided by 256, gives a component in -1 up to but
                        // excluding 1.
                        _gradient[k, i, j] = (double)((seed % (BSize + BSize)) - BSize) / BSize;
                    }
                    double s = Math.Sqrt(_gradient[k, i, 0] * _gradient[k, i, 0] + _gradient[k, i, 1] * _gradient[k, i, 1]);
                    // A zero vector is left as it is rather than divided by zero.
                    if (s != 0)
                    {
                        _gradient[k, i, 0] /= s;
                        _gradient[k, i, 1] /= s;
                    }
                }
            }
            // Shuffles the lattice into a permutation of 0..255.
            for (int i = BSize - 1; i > 0; i--)
            {
                int k = _lattice[i];
                seed = Random(seed);
                int j = seed % BSize;
                _lattice[i] = _lattice[j];
                _lattice[j] = k;
            }
            // Copies the first BSize + 2 entries behind the table, so _lattice[i + by] with both
            // indices up to 255 stays in range (at most 510).
            for (int i = 0; i < BSize + 2; i++)
            {
                _lattice[BSize + i] = _lattice[i];
                for (int k = 0; k < 4; k++)
                    for (int j = 0; j < 2; j++)
                        _gradient[k, BSize + i, j] = _gradient[k, i, j];
            }
        }

        private static double SCurve(double t) { return t * t * (3.0 - 2.0 * t); }
        private static double Lerp(double t, double a, double b) { return a + t * (b - a); }

        private double Noise2(int channel, double vx, double vy, bool stitch, ref StitchInfo info)
        {
            // PerlinN keeps t positive, so the int cast acts as floor for vx above -4096.
            double t = vx + PerlinN;
            int bx0 = ((int)t) & BM, bx1 = (bx0 + 1) & BM;
            double rx0 = t - (int)t, rx1 = rx0 - 1.0;
            t = vy + PerlinN;
            int by0 = ((int)t) & BM, by1 = (by0 + 1) & BM;
            double ry0 = t - (int)t, ry1 = ry0 - 1.0;
            if (stitch)
            {
                if (bx0 >= info.WrapX) bx0 -= info.Width;
                if (bx1 >= info.WrapX) bx1 -= info.Width;
                if (by0 >= info.WrapY) by0 -= info.Height;
                if (by1 >= info.WrapY) by1 -= info.Height;
            }
            // Brings the indices back into 0..255, including when the stitch subtraction made them
            // negative.
            bx0 &= BM; bx1 &= BM; by0 &= BM; by1 &= BM;
            int i = _lattice[bx0], j = _lattice[bx1];
            int b00 = _lattice[i + by0], b10 = _lattice[j + by0], b01 = _lattice[i + by1], b11 = _lattice[j + by1];
            // Smoothstep weights: the four corner dot products are blended along x first, then
            // along y.
            double sx = SCurve(rx0), sy = SCurve(ry0);
            double u = rx0 * _gradient[channel, b00, 0] + ry0 * _gradient[channel, b00, 1];
            double v = rx1 * _gradient[channel, b10, 0] + ry0 * _gradient[channel, b10, 1];
            double a = Lerp(sx, u, v);
            u = rx0 * _gradient[channel, b01, 0] + ry1 * _gradient[channel, b01, 1];
            v = rx1 * _gradient[channel, b11, 0] + ry1 * _gradient[channel, b11, 1];
            double b = Lerp(sx, u, v);
            return Lerp(sy, a, b);
        }

        /// <summary>
        /// Sums NumOctaves octaves, each at twice the frequency and half the amplitude of the last.
        /// With NumOctaves 0 or less it returns 0.
        /// </summary>
        private double Turbulence(int channel, double x, double y, RectangleF tile)
        {
            double baseX = _attributes.BaseFrequencyX, baseY = _attributes.BaseFrequencyY;
            bool stitch = _attributes.StitchTiles == SvgFilterStitchOption.Stitch;
            StitchInfo info = new StitchInfo();
            if (stitch)
            {
                // Rounds the frequency so a whole number of cycles fits the tile, taking whichever
                // of floor and ceiling is nearer by ratio. Example: width 100 and baseX 0.043 give
                // lo 0.04 and hi 0.05; since 1.075 < 1.163, 0.04 is taken. If lo is 0 the ratio is
                // infinite and hi is taken.
                if (baseX != 0.0)
                {
                    double lo = Math.Floor(tile.Width * baseX) / tile.Width, hi = Math.Ceiling(tile.Width * baseX) / tile.Width;
                    baseX = (baseX / lo < hi / baseX) ? lo : hi;
                }
                if (baseY != 0.0)
                {
                    double lo = Math.Floor(tile.Height * baseY) / tile.Height, hi = Math.Ceiling(tile.Height * baseY) / tile.Height;
                    baseY = (baseY / lo < hi / baseY) ? lo : hi;
                }
                // Wrap limits are in lattice units, shifted by PerlinN like the coordinates in
                // Noise2.
                info.Width = (int)(tile.Width * baseX + 0.5);
                info.WrapX = (int)(tile.X * baseX + PerlinN + info.Width);
                info.Height = (int)(tile.Height * baseY + 0.5);
                info.WrapY = (int)(tile.Y * baseY + PerlinN + info.Height);
            }
            double sum = 0, ratio = 1.0;
            double vx = x * baseX, vy = y * baseY;
            int octaves = (int)_attributes.NumOctaves;
            for (int n = 0; n < octaves; n++)
            {
                double noise = Noise2(channel, vx, vy, stitch, ref info);
                sum += (_attributes.Type == SvgFilterTurbulenceType.FractalNoise ? noise : Math.Abs(noise)) / ratio;
                vx *= 2; vy *= 2; ratio *= 2;
                if (stitch)
                {
                    info.Width *= 2;
                    // Keeps the wrap in step with the doubled coordinates: (w - PerlinN) * 2 +
                    // PerlinN.
                    info.WrapX = 2 * info.WrapX - PerlinN;
                    info.Height *= 2;
                    info.WrapY = 2 * info.WrapY - PerlinN;
                }
            }
            return sum;
        }

        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            resultRect = PrimitiveRectangle;
            // At least 1 pixel each way, since Bitmap rejects a zero width or height.
            int width = Math.Max(1, (int)resultRect.Width), height = Math.Max(1, (int)resultRect.Height);
            // Reseeded on every call, so the same seed always gives the same image.
            Init((int)Math.Round(_attributes.Seed));
            Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData data = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            // The buffer is sized by Stride and the offsets below use Stride, so padded rows are
            // handled.
            byte[] pixels = new byte[data.Stride * height];
            bool fractal = _attributes.Type == SvgFilterTurbulenceType.FractalNoise;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Sampling at user-space coordinates ties the pattern to position rather than
                    // to the bitmap corner.
                    double px = resultRect.X + x, py = resultRect.Y + y;
                    byte[] rgba = new byte[4];
                    for (int channel = 0; channel < 4; channel++)
                    {
                        double value = Turbulence(channel, px, py, resultRect);
                        // Fractal noise lies roughly in -1..1 and maps to 0..255 by (v*255+255)/2,
                        // so 0 becomes 127.5. Turbulence sums absolute values and uses v*255, so 0
                        // stays 0.
                        value = fractal ? (value * 255.0 + 255.0) / 2.0 : value * 255.0;
                        rgba[channel] = (byte)Math.Max(0, Math.Min(255, value));
                    }
                    int offset = y * data.Stride + x * 4;
                    // Channels 0..3 are R, G, B, A, while Format32bppArgb memory order is B, G, R,
                    // A.
                    pixels[offset] = rgba[2];
                    pixels[offset + 1] = rgba[1];
                    pixels[offset + 2] = rgba[0];
                    pixels[offset + 3] = rgba[3];
                }
            }
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            result.UnlockBits(data);
            if (!string.IsNullOrEmpty(_attributes.Result))
            {
                ParentFilter.SetInterimImage(result, _attributes.Result);
                // The rect is stored with the image so a later primitive can place it.
                ParentFilter.SetInterimImageRect(resultRect, _attributes.Result);
            }
            return result;
        }
    }
}

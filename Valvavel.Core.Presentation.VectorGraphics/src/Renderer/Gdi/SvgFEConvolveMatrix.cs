namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

    public class SvgFEConvolveMatrix : SvgFilterPrimitive
    {
        //SVG Rec
        //Convolution is similar to a morphology operation, but the ordering of sums
        //is significant and produces asymmetric results. That is, a convolution produces a result that is similar to
        //a physical convolution of a lens with an image. For more information on convolution, consult any
        //number of image processing textbooks.
        private FEConvolveMatrixAttributes _attributes;


        public SvgFEConvolveMatrix(string nodetype)
            : base(nodetype)
        {
            _attributes = new FEConvolveMatrixAttributes();
        }

        private Bitmap DoPrimitiveFilterInternal(ref RectangleF resultRect)
        {
            Bitmap img_in = ParentFilter.GetInFromString(_attributes.In, ref resultRect);
            Rectangle srcRect = new Rectangle(0, 0, img_in.Width, img_in.Height);
            BitmapData i_inData = img_in.LockBits(srcRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte[] in_pixels = new byte[i_inData.Stride * i_inData.Height];
            Marshal.Copy(i_inData.Scan0, in_pixels, 0, in_pixels.Length);

            Bitmap img_out = new Bitmap(img_in.Width, img_in.Height);
            Rectangle dstRect = new Rectangle(0, 0, img_out.Width, img_out.Height);
            BitmapData i_outData = img_out.LockBits(dstRect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            byte[] out_pixels = new byte[i_outData.Stride * i_outData.Height];

            for (long y = 0; y < img_out.Height; y++)
            {
                for (long x = 0; x < img_out.Width; x++)
                {
                    
                    //iterate through bands
                    for (byte band = 0; band < 0x04; band++)
                    {
                        float accum = 0;

                        for (long v = 0; v < _attributes.OrderY; v++)
                        {
                            for (long u = 0; u < _attributes.OrderX; u++)
                            {
                                accum += GetValue(x + u - _attributes.TargetX, y + v - _attributes.TargetY, img_in.Width, in_pixels, _attributes.EdgeMode, band) * _attributes.KernelMatrix[_attributes.OrderX - u - 1, _attributes.OrderY - v - 1];
                            }
                        }
                        accum /= _attributes.Divisor;
                        accum += _attributes.Bias;
                        //If preserveAlpha is set, the alpha channel pixel is copied from
                        //the source image.
                        if (_attributes.PreserveAlpha == true && band == 3)
                        {
                            accum = in_pixels[GetOffset(x, y, img_out.Width) + band];
                        }
                        out_pixels[GetOffset(x, y, img_out.Width) + band] = (byte)(accum > 0 ? (accum > 255 ? 255 : accum) : 0);
                    }
                }
            }
            Marshal.Copy(out_pixels, 0, i_outData.Scan0, out_pixels.Length);
            img_out.UnlockBits(i_outData);
            img_in.UnlockBits(i_inData);
            return img_out;
        }

        private long GetOffset(long x, long y, long width)
        {
            long ret = (x + y * width) * 0x04;
            return ret;
        }

        private byte GetValue(long x, long y, long width, byte[] pIn, uint edgeMode, byte offset)
        {
            long height = pIn.Length / 0x04 / width;
            switch (edgeMode)
            {
                //SVG Rec
                //For this type of edge condition, the color values for the pixel immediately
                //past the edge of the image are replicated from the edge of
                //the image.
                case 0x01://EDGEMODE_DUPLICATE
                    if (x < 0 || x >= width)
                    {
                        x = x < 0 ? 0 : width - 1;
                    }
                    if (y < 0 || y >= height)
                    {
                        y = y < 0 ? 0 : height - 1;
                    }
                    break;
                //SVG Rec
                //For this type of edge condition, the input image is extended along each
                //axis by replication of the source image
                case 0x02://EDGEMODE_WRAP
                    if (x < 0 || x >= width)
                    {
                        x = ((x % width) + width) % width;

                    }
                    if (y < 0 || y >= height)
                    {
                        y = ((y % height) + height) % height;
                    }
                    break;
                //SVG Rec
                //For this type of edge condition, the input image is extended with pixel
                //values of 0 for R, G, B and alpha.
                case 0x03://EDGEMODE_NONE
                    if (x < 0 || x >= width || y < 0 || y >= height)
                    {
                        return 0;
                    }
                    break;
            }
            if (x < 0 || x >= width || y < 0 || y >= height)
            {
                return 0;
            }
            return pIn[GetOffset(x, y, width) + offset];
        }

        public FEConvolveMatrixAttributes Attributes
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
            //Set base attributes too
            base.Attributes = _attributes;
            base.SetAttributesFromDom<T>(svgEl);
            SvgFEConvolveMatrixElement fe = svgEl as SvgFEConvolveMatrixElement;
            if (fe != null)
            {
                _attributes.OrderX = fe.OrderX.AnimVal;
                _attributes.OrderY = fe.OrderY.AnimVal;
                long kernelLength = (_attributes.OrderX > 0 && _attributes.OrderY > 0) ? (long)_attributes.OrderX * (long)_attributes.OrderY : 0;
                List<float> kernelValues = new List<float>();
                for (long i = 0; i < kernelLength; i++)
                {
                    kernelValues.Add(fe.KernelMatrix.AnimVal.GetItem((uint)i).Value);
                }
                _attributes.KernelMatrix = new float[_attributes.OrderX, _attributes.OrderY];
                for (int y = 0; y < _attributes.OrderY; y++)
                {
                    for (int x = 0; x < _attributes.OrderX; x++)
                    {
                        _attributes.KernelMatrix[x, y] = kernelValues[(int)(x + y * _attributes.OrderX)];
                    }
                }
                _attributes.Divisor = (float)fe.Divisor.AnimVal;
                _attributes.Bias = (float)fe.Bias.AnimVal;
                _attributes.TargetX = fe.TargetX.AnimVal;
                _attributes.TargetY = fe.TargetY.AnimVal;
                _attributes.EdgeMode = fe.EdgeMode.AnimVal;
                _attributes.PreserveAlpha = fe.PreserveAlpha.AnimVal;
            }
        }

        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            Bitmap result = DoPrimitiveFilterInternal(ref resultRect);
            //Store the output of the current filter primitive in a buffer, to be retrivied later
            //as input for another filter primtive
            if (!string.IsNullOrEmpty(_attributes.Result))
            {
                ParentFilter.SetInterimImage(result, _attributes.Result);
            }
            return result;
        }
    }
}

/*
 * Renders the specular lighting filter primitive. It reads the input image named by the In
 * attribute as 32-bit premultiplied ARGB bytes and has the light source compute surface normals,
 * light directions and light colours for each pixel. It then combines these with a halfway-vector
 * specular term into a new bitmap. SetAttributesFromDom must run before DoPrimitiveFilter, because
 * it fills the attributes and is the only place _lightSource is assigned. DoPrimitiveFilter also
 * registers the output under the Result name so later primitives can read it.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using System.Drawing;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    internal class SvgFESpecularLighting : SvgFilterPrimitive
    {
        private FESpecularLightingAttributes _attributes;
        /// <summary>
        /// Taken from the feDistantLight, fePointLight or feSpotLight child elements in
        /// SetAttributesFromDom; when several exist, the last one found replaces the earlier ones.
        /// </summary>
        private SvgLightSource _lightSource;

        /// <summary>
        /// Implements the feSpecularLighting element.
        /// </summary>
        /// <param name="nodetype">XML node type</param>
        public SvgFESpecularLighting(String nodetype)
            : base(nodetype)
        {
            _attributes = new FESpecularLightingAttributes();
        }

        /// <summary>
        /// This is the internal version of the function with bypasses the goo for the interim images.
        /// </summary>
        private Bitmap DoPrimitiveFilterInternal(ref RectangleF resultRect)
        {
            // The result rectangle starts as the primitive rectangle and is passed by ref, so
            // GetInFromString can adjust it to match the input image it returns.
            resultRect = PrimitiveRectangle;
            Bitmap img = ParentFilter.GetInFromString(_attributes.In, ref resultRect);

            Rectangle rect = new Rectangle(0, 0, img.Width, img.Height);
            // Format32bppPArgb stores each pixel as four bytes in memory order blue, green, red,
            // alpha. At 32 bits per pixel Stride equals Width*4, so the loop below can step i by 4
            // with no row padding.
            BitmapData data = img.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
            byte[] bytes = new byte[data.Stride * data.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);

            Bitmap resultImg = new Bitmap(img.Width, img.Height);
            Rectangle resultRectangle = new Rectangle(0, 0, resultImg.Width, resultImg.Height);
            BitmapData resultData = resultImg.LockBits(resultRectangle, ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            byte[] resultBytes = new byte[resultData.Stride * resultData.Height];

            // DoLighting reads the input bytes and fills the N, L and Light arrays used below, so
            // the kernel unit lengths (truncated to whole pixels), size, colour and surface scale
            // must be set first.
            _lightSource.DX = (int)_attributes.KernelUnitLengthX;
            _lightSource.DY = (int)_attributes.KernelUnitLengthY;
            _lightSource.Height = img.Height;
            _lightSource.Width = img.Width;
            _lightSource.LightingColor = _attributes.LightingColor;
            _lightSource.SurfaceScale = _attributes.SurfaceScale;
            _lightSource.DoLighting(bytes);

            int i = 0;

            // h is the fixed viewer direction pointing straight out of the image plane.
            Vector h = new Vector();
            Vector v = new Vector();
            h.Z = 1.0f; //because h.X = 0 and h.Y = 0

            for (int y = 0; y < resultImg.Height; y++)
            {
                for (int x = 0; x < resultImg.Width; x++)
                {
                    // The halfway vector is L plus the eye vector, normalised. Each channel is
                    // SpecularConstant * (N·H)^SpecularExponent * light colour. For example, with
                    // constant 1, N·H 0.9, exponent 2 and a channel of 200, the value is 0.81 *
                    // 200 = 162.
                    v = _lightSource.L[x, y] + h;
                    v.Normalize();
                    float newR = (float)(_attributes.SpecularConstant *
                        System.Math.Pow(Vector.Dot(_lightSource.N[x, y], v),
                        _attributes.SpecularExponent) * _lightSource.Light[x, y].Z);

                    float newG = (float)(_attributes.SpecularConstant *
                                System.Math.Pow(Vector.Dot(_lightSource.N[x, y], v),
                                _attributes.SpecularExponent) * _lightSource.Light[x, y].Y);

                    float newB = (float)(_attributes.SpecularConstant *
                                System.Math.Pow(Vector.Dot(_lightSource.N[x, y], v),
                                _attributes.SpecularExponent) * _lightSource.Light[x, y].X);

                    // Byte i is the blue byte; for a spot light, Light.Z holds the blue term, so
                    // blue reaches byte i. Values are clamped to 0..255. A NaN from Math.Pow,
                    // caused by a negative dot with a fractional exponent, fails the > 0 test and
                    // becomes 0.
                    resultBytes[i] = (byte)(newR > 0 ? (newR > 255 ? 255 : newR) : 0);
                    resultBytes[i + 1] = (byte)(newG > 0 ? (newG > 255 ? 255 : newG) : 0);
                    resultBytes[i + 2] = (byte)(newB > 0 ? (newB > 255 ? 255 : newB) : 0);
                    // Alpha is the largest colour channel, which keeps every channel no greater
                    // than alpha as premultiplied data requires. For example, channels 162, 40 and
                    // 0 give alpha 162.
                    resultBytes[i + 3] = (byte)System.Math.Max(resultBytes[i], System.Math.Max(resultBytes[i + 1], resultBytes[i + 2]));
                    i += 4;
                }
            }

            // The bytes are copied back before UnlockBits, and both bitmaps are unlocked before
            // the result is returned.
            Marshal.Copy(resultBytes, 0, resultData.Scan0, resultBytes.Length);
            resultImg.UnlockBits(resultData);
            img.UnlockBits(data);

            return resultImg;
        }

        /// <summary>
        /// SvgFESpecularLighting filter attributes
        /// </summary>
        public FESpecularLightingAttributes Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        /// <summary>
        /// Gets the attributes from the specified SVG element.
        /// </summary>
        /// <param name="svgEl">SVG DOM element.</param>
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            // Giving the base the same attributes instance lets base.SetAttributesFromDom and the
            // code below fill one shared object.
            base.Attributes = _attributes;
            base.SetAttributesFromDom<T>(svgEl);

            SvgFESpecularLightingElement element = svgEl as SvgFESpecularLightingElement;

            if (element != null)
            {
                // The values come from AnimVal, so the filter uses the current animated values of
                // the element's attributes.
                _attributes.SurfaceScale = (float)element.SurfaceScale.AnimVal;
                _attributes.KernelUnitLengthX = (float)element.KernelUnitLengthX.AnimVal;
                _attributes.KernelUnitLengthY = (float)element.KernelUnitLengthY.AnimVal;
                _attributes.SpecularConstant = (float)element.SpecularConstant.AnimVal;
                _attributes.SpecularExponent = (float)element.SpecularExponent.AnimVal;
                // The lighting colour components are read as plain numbers and cast to byte, so a
                // value above 255 wraps.
                _attributes.LightingColor = Color.FromArgb((byte)element.LightingColor.RgbColor.Red.GetFloatValue(CssPrimitiveType.Number),
                    (byte)element.LightingColor.RgbColor.Green.GetFloatValue(CssPrimitiveType.Number),
                    (byte)element.LightingColor.RgbColor.Blue.GetFloatValue(CssPrimitiveType.Number));

                GdiRenderer renderer = new GdiRenderer();

                foreach (XmlNode node in element.ChildNodes)
                {
                    if (node is SvgFEDistantLightElement || node is SvgFEPointLightElement || node is SvgFESpotLightElement)
                    {
                        // The renderer builds the light source node for the child element. The
                        // change handlers are then hooked up so later edits to that element reach
                        // the light source.
                        _lightSource = (SvgLightSource)renderer.GetRenderingNode(node as SvgElement);
                        _lightSource.SetAttributesFromDom(node as SvgElement);
                        (node as SvgElement).attributeChangeHandler += new NodeChangeHandler(_lightSource.AttributeChange);
                        (node as SvgElement).elementChangeHandler += new NodeChangeHandler(_lightSource.NodeChange);
                        _lightSource.DomNode = node as SvgElement;
                    }
                }

            }
        }

        /// <summary>
        /// Executes the filter primtive.
        /// </summary>
        /// <param name="resultRect">The rectangle of the processed image.</param>
        /// <returns>Processed image.</returns>
        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            Bitmap resultImg = DoPrimitiveFilterInternal(ref resultRect);

            // The image is stored as an interim result only when a Result name is set; otherwise
            // it is just returned.
            if (!String.IsNullOrEmpty(_attributes.Result))
            {
                ParentFilter.SetInterimImage(resultImg, _attributes.Result);
            }

            return resultImg;
        }
    }
}

/*
 * Renders the diffuse-lighting filter primitive. The input image named by In is copied out of GDI+
 * into a byte array and handed to the light source's DoLighting, after which its N, L and Light
 * arrays are read for each pixel. Each output pixel is the diffuse constant times N·L times a
 * light component. SetAttributesFromDom must run first, because it is the only place in this class
 * that assigns _lightSource, taken from the element's distant, point or spot light child. The
 * bitmap is returned and, when a result name is set, also stored in the parent filter.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

    public class SvgFEDiffuseLighting : SvgFilterPrimitive
    {
        /// <summary>
        /// SetAttributesFromDom installs this same object as the base attributes, so In and Result
        /// are read from it as well.
        /// </summary>
        FEDiffuseLightingAttributes _attributes;

        //Lighting
        SvgLightSource _lightSource;

        public SvgFEDiffuseLighting(string nodetype)
            : base(nodetype)
        {
            _attributes = new FEDiffuseLightingAttributes();
        }

        private Bitmap DoPrimitiveFilterInternal(ref RectangleF resultRect)
        {
            
            // resultRect is passed on by reference, so whatever the parent filter writes there
            // reaches this primitive's caller.
            Bitmap img_in = ParentFilter.GetInFromString(_attributes.In, ref resultRect);
            Rectangle srcRect = new Rectangle(0, 0, img_in.Width, img_in.Height);
            BitmapData i_inData = img_in.LockBits(srcRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // The locked pixels are copied into a managed array in 32-bit ARGB layout, four bytes
            // per pixel, so the light source and the loop below work on plain bytes.
            byte[] in_pixels = new byte[i_inData.Stride * i_inData.Height];
            Marshal.Copy(i_inData.Scan0, in_pixels, 0, in_pixels.Length);


            // The output has the input's size, and new Bitmap(width, height) defaults to 32-bit
            // ARGB, the format it is locked in below.
            Bitmap img_out = new Bitmap(img_in.Width, img_in.Height);
            Rectangle dstRect = new Rectangle(0, 0, img_out.Width, img_out.Height);
            BitmapData i_outData = img_out.LockBits(dstRect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            byte[] out_pixels = new byte[i_outData.Stride * i_outData.Height];

            //Depth map used to retrive height of pixels
            _lightSource.DX = (int)_attributes.KernelUnitLengthX;
            // Kernel unit lengths are truncated to whole pixels, so 1.9 becomes 1. All of these
            // values are set before DoLighting so that call sees this primitive's current
            // settings.
            _lightSource.DY = (int)_attributes.KernelUnitLengthY;
            _lightSource.Height = img_in.Height;
            _lightSource.Width = img_in.Width;
            _lightSource.LightingColor = _attributes.LightingColor;
            _lightSource.SurfaceScale = _attributes.SurfaceScale;
            _lightSource.DoLighting( in_pixels);

            // offset advances four bytes per pixel with no row padding, which matches a 32-bit
            // buffer's stride. Because x runs inside y, it stays in step with the [x, y] lookups.
            int offset = 0;
            for (int y = 0; y < img_out.Height; y++)
            {
                for (int x = 0; x < img_out.Width; x++)
                {
                    // With kd 1, N·L 0.5 and a light component of 300, the value is 150. A
                    // negative N·L gives a negative value, which clamps to 0.
                    float r = (_attributes.DiffuseConstant * Vector.Dot(_lightSource.N[x, y], _lightSource.L[x, y])) * (_lightSource.Light[x, y].Z);
                    float g = (_attributes.DiffuseConstant * Vector.Dot(_lightSource.N[x, y], _lightSource.L[x, y])) * (_lightSource.Light[x, y].Y);
                    float b = (_attributes.DiffuseConstant * Vector.Dot(_lightSource.N[x, y], _lightSource.L[x, y])) * (_lightSource.Light[x, y].X);
                    // Format32bppArgb stores blue, green, red, alpha in memory, so the value from
                    // the light's Z lands in the first byte and the one from X in the third. Each
                    // value is clamped to 0..255 before the cast.
                    out_pixels[offset] = (byte)(r > 0 ? (r > 255 ? 255 : r) : 0);
                    out_pixels[offset + 1] = (byte)(g > 0 ? (g > 255 ? 255 : g) : 0);
                    out_pixels[offset + 2] = (byte)(b > 0 ? (b > 255 ? 255 : b) : 0);
                    // Alpha is forced to 255, so the output is fully opaque whatever the input
                    // alpha.
                    out_pixels[offset  + 3] = 255;
                    offset += 4;
                }
            }
            Marshal.Copy(out_pixels, 0, i_outData.Scan0, out_pixels.Length);
            img_out.UnlockBits(i_outData);
            img_in.UnlockBits(i_inData);
            return img_out;
        }
         

        public FEDiffuseLightingAttributes Attributes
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
            SvgFEDiffuseLightingElement fe = svgEl as SvgFEDiffuseLightingElement;
            if (fe != null)
            {
                _attributes.In1 = fe.In1.AnimVal;
                _attributes.SurfaceScale = (float)fe.SurfaceScale.AnimVal;
                _attributes.KernelUnitLengthX = (float)fe.KernelUnitLengthX.AnimVal;
                _attributes.KernelUnitLengthY = (float)fe.KernelUnitLengthY.AnimVal;
                _attributes.DiffuseConstant = (float)fe.DiffuseConstant.AnimVal;
                // Only red, green and blue are read from the CSS color, each as a number cast to
                // byte, and this FromArgb overload sets alpha to 255.
                _attributes.LightingColor = Color.FromArgb((byte)fe.LightingColor.RgbColor.Red.GetFloatValue(CssPrimitiveType.Number), (byte)fe.LightingColor.RgbColor.Green.GetFloatValue(CssPrimitiveType.Number), (byte)fe.LightingColor.RgbColor.Blue.GetFloatValue(CssPrimitiveType.Number));
                //Find the light source element and assign it to se the attributes
                GdiRenderer renderer = new GdiRenderer();
                // Each distant, point or spot light child replaces the previous one, so the last
                // one wins. With no such child, _lightSource keeps its earlier value.
                foreach(System.Xml.XmlNode xmlNode in fe.ChildNodes)
                {
                    if(xmlNode is SvgFEDistantLightElement || 
                        xmlNode is SvgFEPointLightElement ||
                        xmlNode is SvgFESpotLightElement)
                    {
                        // The renderer maps the light element to its rendering node. Its
                        // attributes are read at once, and the change handlers plus DomNode keep
                        // it in step with later edits to the light element.
                        _lightSource = renderer.GetRenderingNode(xmlNode as SvgElement) as SvgLightSource;
                        //get attributes early
                        _lightSource.SetAttributesFromDom(xmlNode as SvgElement);
                        //Add node change delegate for change notification
                        (xmlNode as SvgElement).attributeChangeHandler += new NodeChangeHandler(_lightSource.AttributeChange);
                        (xmlNode as SvgElement).elementChangeHandler += new NodeChangeHandler(_lightSource.NodeChange);
                        //Link the DOM, to notify the light source of light position changes
                        _lightSource.DomNode = (xmlNode as SvgElement);
                    }
                }
            }
        }
        
        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            Bitmap result = DoPrimitiveFilterInternal(ref resultRect);
            //Store the output of the current filter primitive in a buffer, to be retrivied later
            //as input for another filter primtive
            if (!string.IsNullOrEmpty(_attributes.Result))
            {
                // The output is cached only under a non-empty Result name, so later primitives can
                // name it as their input.
                ParentFilter.SetInterimImage(result, _attributes.Result);
            }
            return result;
        }
    }
}

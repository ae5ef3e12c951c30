/*
 * Applies a per-channel byte mapping to one filter input image and places the mapped pixels inside
 * the primitive's rectangle. SetAttributesFromDom reads the element's attributes and, for each
 * feFuncA, feFuncR, feFuncG and feFuncB child, gets a rendering node, keeps it in a channel field
 * and subscribes it to that child's change events. DoPrimitiveFilter then calls
 * DoComponentTransfer. That method fetches the input from the parent filter, picks one delegate
 * per channel from the stored function's type, maps every pixel, and copies the result into an
 * output bitmap offset by the input's position. The channel fields are filled only by
 * SetAttributesFromDom, so it must run before filtering for any mapping other than identity to
 * take effect.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;


namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    public class SvgFEComponentTransfer : SvgFilterPrimitive
    {
        /// <summary>
        /// The same instance is handed to base.Attributes before the base reads the DOM, so the In
        /// and Result values used below come from that shared object.
        /// </summary>
        private FEComponentTransferAttributes _attributes;
        /// <summary>
        /// Channel function nodes; a field left null means the element had no child for that
        /// channel, and that channel then passes through unchanged.
        /// </summary>
        private SvgComponentTransferFunction _functA;
        private SvgComponentTransferFunction _functB;
        private SvgComponentTransferFunction _functG;
        private SvgComponentTransferFunction _functR;
        /// <summary>
        /// Position and size of the input image, written by GetInFromString and used later to
        /// offset the mapped pixels inside the result.
        /// </summary>
        private RectangleF _in1Rect;

        public SvgFEComponentTransfer(string nodeType)
            : base(nodeType)
        {
            _attributes = new FEComponentTransferAttributes();
        }

        public FEComponentTransferAttributes Attributes
        {
            get => _attributes;
            set => _attributes = value;
        }

        private Bitmap DoComponentTransfer(ref RectangleF resultRect)
        {
            // GetInFromString resolves the In name to a bitmap and writes the input's rectangle
            // into _in1Rect through the ref parameter.
            var in1 = ParentFilter.GetInFromString(_attributes.In, ref _in1Rect);

            Bitmap result = null;
            // The output takes the primitive's rectangle, which is independent of the input's
            // size.
            resultRect = PrimitiveRectangle;

            // When the input cannot be resolved, no bitmap is built and the method returns null.
            if (in1 != null)
            {
                // The casts truncate the size, so a width of 99.7 gives a 99-pixel-wide bitmap.
                result = new Bitmap(
                    (int) resultRect.Width, (int) resultRect.Height,
                    PixelFormat.Format32bppArgb);

                var bmp1 = new Rectangle(0, 0, in1.Width, in1.Height);
                // The input is locked in its own pixel format, while the copy below reads
                // Width*Height*4 bytes, treating each pixel as four bytes and the rows as packed
                // back to back.
                var data1 = in1.LockBits(bmp1, ImageLockMode.ReadOnly, in1.PixelFormat);
                IntPtr scan0_in1 = data1.Scan0;
                var stride = data1.Stride;

                var outb1 = new Rectangle(0, 0, result.Width, result.Height);
                var dataout = result.LockBits(outb1, ImageLockMode.WriteOnly, result.PixelFormat);
                var scan0_out = dataout.Scan0;
                int strideOut = dataout.Stride;

                // For a 100 by 50 input this is 100*50*4 = 20000 bytes.
                int numBytes = in1.Width*in1.Height*4;

                var in1Bytes = new byte[numBytes];
                Marshal.Copy(scan0_in1, in1Bytes, 0, numBytes);

                numBytes = in1.Width*in1.Height*4;

                // The transformed buffer has the input's dimensions, not the result's.
                var outBytes = new byte[numBytes];

                // Each channel starts as identity; a channel with no function node, or with a type
                // outside the five cases below, keeps this mapping.
                DoFunctA functA = SvgComponentTransferFunction.DoIdentity;
                DoFunctR functR = SvgComponentTransferFunction.DoIdentity;
                DoFunctG functG = SvgComponentTransferFunction.DoIdentity;
                DoFunctB functB = SvgComponentTransferFunction.DoIdentity;

                if (_functA != null)
                {
                    // The chosen delegate is bound to this node's own method, so tables, slopes or
                    // exponents come from that node's attributes.
                    switch (_functA.Attributes.Type)
                    {
                        case FEComponentTransferTypeEnum.Identity:
                            functA = SvgComponentTransferFunction.DoIdentity;
                            break;
                        case FEComponentTransferTypeEnum.Table:
                            functA = _functA.DoTableValue;
                            break;
                        case FEComponentTransferTypeEnum.Discrete:
                            functA = _functA.DoDiscrete;
                            break;
                        case FEComponentTransferTypeEnum.Linear:
                            functA = _functA.DoLinear;
                            break;
                        case FEComponentTransferTypeEnum.Gamma:
                            functA = _functA.DoGamma;
                            break;
                    }
                }


                if (_functR != null)
                {
                    switch (_functR.Attributes.Type)
                    {
                        case FEComponentTransferTypeEnum.Identity:
                            functR = SvgComponentTransferFunction.DoIdentity;
                            break;
                        case FEComponentTransferTypeEnum.Table:
                            functR = _functR.DoTableValue;
                            break;
                        case FEComponentTransferTypeEnum.Discrete:
                            functR = _functR.DoDiscrete;
                            break;
                        case FEComponentTransferTypeEnum.Linear:
                            functR = _functR.DoLinear;
                            break;
                        case FEComponentTransferTypeEnum.Gamma:
                            functR = _functR.DoGamma;
                            break;
                    }
                }

                if (_functG != null)
                {
                    switch (_functG.Attributes.Type)
                    {
                        case FEComponentTransferTypeEnum.Identity:
                            functG = SvgComponentTransferFunction.DoIdentity;
                            break;
                        case FEComponentTransferTypeEnum.Table:
                            functG = _functG.DoTableValue;
                            break;
                        case FEComponentTransferTypeEnum.Discrete:
                            functG = _functG.DoDiscrete;
                            break;
                        case FEComponentTransferTypeEnum.Linear:
                            functG = _functG.DoLinear;
                            break;
                        case FEComponentTransferTypeEnum.Gamma:
                            functG = _functG.DoGamma;
                            break;
                    }
                }

                if (_functB != null)
                {
                    switch (_functB.Attributes.Type)
                    {
                        case FEComponentTransferTypeEnum.Identity:
                            functB = SvgComponentTransferFunction.DoIdentity;
                            break;
                        case FEComponentTransferTypeEnum.Table:
                            functB = _functB.DoTableValue;
                            break;
                        case FEComponentTransferTypeEnum.Discrete:
                            functB = _functB.DoDiscrete;
                            break;
                        case FEComponentTransferTypeEnum.Linear:
                            functB = _functB.DoLinear;
                            break;
                        case FEComponentTransferTypeEnum.Gamma:
                            functB = _functB.DoGamma;
                            break;
                    }
                }

                // pointer walks the input buffer four bytes at a time, in row order.
                int pointer = 0;
                int Width = in1.Width;
                int Height = in1.Height;

                if ((functA != null) && (functR != null) && (functG != null) && (functB != null))
                    for (var y = 0; y < Height; y++)
                        for (var x = 0; x < Width; x++)
                        {
                            // In GDI+ 32bpp ARGB memory each pixel is stored as blue, green, red,
                            // alpha, so offset 2 is red, 1 green, 0 blue and 3 alpha.
                            outBytes[pointer + 2] = functR(in1Bytes[pointer + 2]);
                            outBytes[pointer + 1] = functG(in1Bytes[pointer + 1]);
                            outBytes[pointer] = functB(in1Bytes[pointer]);
                            outBytes[pointer + 3] = functA(in1Bytes[pointer + 3]);
                            pointer += 4;
                        }

                // From here numBytes, Width and Height describe the result bitmap, not the input.
                numBytes = result.Width*result.Height*4;
                Height = result.Height;
                Width = result.Width;
                // Offsets round away from zero: an input at X 10.5 inside a result at X 0 starts
                // at column 11.
                int offsetX = (int) (Math.Round(_in1Rect.X - resultRect.X, MidpointRounding.AwayFromZero));
                int offsetY = (int) (Math.Round(_in1Rect.Y - resultRect.Y, MidpointRounding.AwayFromZero));
                // The truncated input width is used as the row length in pixels when indexing
                // outBytes.
                int offsetXWidth = (int) (_in1Rect.Width);
                int offsetYHeigth = (int) (_in1Rect.Height);

                int pointerIn = 0;
                pointer = 0;

                // When input and result share the same rectangle, the transformed bytes are copied
                // straight into the output.
                if (_in1Rect.Equals(resultRect))
                {
                    Marshal.Copy(outBytes, 0, scan0_out, numBytes);
                }
                else
                {
                    // A fresh array is all zero, so result pixels not covered by the input stay
                    // transparent black.
                    var destBytes = new byte[numBytes];
                    for (var y = 0; y < Height; y++)
                    {
                        // Rows above the input or at or below its bottom edge are skipped by a
                        // whole output stride.
                        if ((y < offsetY) || (y - offsetY >= offsetYHeigth))
                        {
                            pointer += strideOut;
                            continue;
                        }

                        for (var x = 0; x < Width; x++)
                        {
                            // Columns left of the input or at or past its right edge are skipped
                            // one pixel at a time.
                            if ((x < offsetX) || (x - offsetX >= offsetXWidth))
                            {
                                pointer += 4;
                                continue;
                            }

                            // Maps the result pixel back to the input pixel: with offsetXWidth
                            // 100, row y-offsetY 2 and column x-offsetX 5, pointerIn is 4*(200+5)
                            // = 820.
                            pointerIn = (4*((offsetXWidth*(y - offsetY)) + (x - offsetX)));
                            destBytes[pointer + 2] = outBytes[pointerIn + 2];
                            destBytes[pointer + 1] = outBytes[pointerIn + 1];
                            destBytes[pointer] = outBytes[pointerIn];
                            destBytes[pointer + 3] = outBytes[pointerIn + 3];
                            pointer += 4;
                        }
                    }
                    Marshal.Copy(destBytes, 0, scan0_out, numBytes);
                }

                // Both locks are released only after all copies have finished, and before the
                // bitmap is returned.
                in1.UnlockBits(data1);
                result.UnlockBits(dataout);
            }

            return result;
        }

        #region ISvgFilterPrimitive Members

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            // Assigning the shared attribute object first lets the base DOM read fill it.
            base.Attributes = _attributes;
            base.SetAttributesFromDom(svgEl);

            var ctfElement = svgEl as SvgFEComponentTransferElement;
            if (ctfElement != null)
            {
                // A renderer instance is used only to look up the rendering node for each function
                // child.
                var renderer = new GdiRenderer();

                // Children are checked in document order; a later child of the same channel
                // replaces the node stored for an earlier one.
                foreach (var node in ctfElement.ChildNodes)
                {
                    if (node is SvgFEFuncAElement)
                    {
                        // The node returned for a function element is cast to
                        // SvgComponentTransferFunction, then loaded from the child, wired to its
                        // attribute and element change events, and given the child as its DomNode.
                        _functA = (SvgComponentTransferFunction) renderer.GetRenderingNode(node as ISvgElement);
                        _functA.SetAttributesFromDom(node as SvgElement);
                        (node as SvgElement).attributeChangeHandler += new NodeChangeHandler(_functA.AttributeChange);
                        (node as SvgElement).elementChangeHandler += new NodeChangeHandler(_functA.NodeChange);
                        _functA.DomNode = node as SvgElement;
                    }

                    if (node is SvgFEFuncBElement)
                    {
                        _functB = (SvgComponentTransferFunction) renderer.GetRenderingNode(node as ISvgElement);
                        _functB.SetAttributesFromDom(node as SvgElement);
                        (node as SvgElement).attributeChangeHandler += new NodeChangeHandler(_functB.AttributeChange);
                        (node as SvgElement).elementChangeHandler += new NodeChangeHandler(_functB.NodeChange);
                        _functB.DomNode = node as SvgElement;
                    }


                    if (node is SvgFEFuncGElement)
                    {
                        _functG = (SvgComponentTransferFunction) renderer.GetRenderingNode(node as ISvgElement);
                        _functG.SetAttributesFromDom(node as SvgElement);
                        (node as SvgElement).attributeChangeHandler += new NodeChangeHandler(_functG.AttributeChange);
                        (node as SvgElement).elementChangeHandler += new NodeChangeHandler(_functG.NodeChange);
                        _functG.DomNode = node as SvgElement;
                    }

                    if (node is SvgFEFuncRElement)
                    {
                        _functR = (SvgComponentTransferFunction) renderer.GetRenderingNode(node as ISvgElement);
                        _functR.SetAttributesFromDom(node as SvgElement);
                        (node as SvgElement).attributeChangeHandler += new NodeChangeHandler(_functR.AttributeChange);
                        (node as SvgElement).elementChangeHandler += new NodeChangeHandler(_functR.NodeChange);
                        _functR.DomNode = node as SvgElement;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the transfer and, when a Result name is set, registers the bitmap with the parent
        /// filter under that name.
        /// </summary>
        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            var result = DoComponentTransfer(ref resultRect);
            // The image is stored even when the transfer returned null because the input was
            // missing.
            if (!string.IsNullOrEmpty(_attributes.Result))
            {
                ParentFilter.SetInterimImage(result, _attributes.Result);
            }

            return result;
        }

        #endregion

        #region Nested type: DoFunctA

        /// <summary>
        /// Four byte-to-byte delegate types, one per channel; the static DoIdentity and each node's
        /// mapping methods are assigned to them by method group conversion.
        /// </summary>
        private delegate byte DoFunctA(byte A);

        #endregion

        #region Nested type: DoFunctB

        private delegate byte DoFunctB(byte G);

        #endregion

        #region Nested type: DoFunctG

        private delegate byte DoFunctG(byte G);

        #endregion

        #region Nested type: DoFunctR

        private delegate byte DoFunctR(byte R);

        #endregion
    }
}

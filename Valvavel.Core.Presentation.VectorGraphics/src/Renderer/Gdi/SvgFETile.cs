#if !__MOBILE__

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

using System.Drawing.Drawing2D;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
	/// <summary>
	/// This class defines an single effect filter primitive (feTile)
	/// This filter tiles a bitmap image to cover its defined bounds
	/// </summary>
	public class SvgFETile : SvgFilterPrimitive
	{
		FETileAttributes _attributes;
		private RectangleF _in1Rect;
		private const int bytesPerPixel = 4;

		public SvgFETile(string nodeType) : base(nodeType)
		{
			_attributes = new FETileAttributes();
		}
		#region Private Methods

		/// <summary>
		/// Tiles a 4-channel image into the desired tile size
		/// </summary>
		/// <param name="resultRect">Bounds of the filter output, automatically determined</param>
		/// <returns>A Bitmap of the tiled input bitmap</returns>
		private Bitmap DoTile(ref RectangleF resultRect)
		{
			Bitmap outBitmap = null;
			Bitmap inBitmap = ParentFilter.GetInFromString(_attributes.In1, ref _in1Rect);
			resultRect = this.PrimitiveRectangle;

			if (inBitmap != null)
			{
				outBitmap = new Bitmap((int)resultRect.Width, (int)resultRect.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

				Rectangle inLockRect = new Rectangle(0, 0, inBitmap.Width, inBitmap.Height);
				BitmapData inData = inBitmap.LockBits(inLockRect, ImageLockMode.ReadOnly, inBitmap.PixelFormat);
				IntPtr inPtr = inData.Scan0;
				int inStride = inData.Stride;

				Rectangle outLockRect = new Rectangle(0, 0, outBitmap.Width, outBitmap.Height);
				BitmapData outData = outBitmap.LockBits(outLockRect, ImageLockMode.WriteOnly, outBitmap.PixelFormat);
				IntPtr outPtr = outData.Scan0;
				int outStride = outData.Stride;
				int outbytes = outStride * outBitmap.Height;

				byte[] outBytes = new byte[outbytes];
				int inbytes = inStride * inData.Height;
				byte[] inBytes = new byte[inbytes];

				int destwidth = outBitmap.Width;
				int destheight = outBitmap.Height;

				Marshal.Copy(inData.Scan0, inBytes, 0, inbytes);

				try
				{
					int srcwidth = inBitmap.Width;
					int srcheight = inBitmap.Height;
					int srcrow = 0;
					int destoffset = 0;
					int rowbytes = srcwidth * bytesPerPixel;
					int repx = destwidth / srcwidth;
					int modx = destwidth % srcwidth;

					for (int y = 0; y < destheight; y++)
					{
						int pixelloc = srcrow * inStride;
						int count = destoffset;
						for (int x = 0; x < repx; x++)
						{
							Array.Copy(inBytes, pixelloc, outBytes, count, rowbytes);
							count += rowbytes;
						}
						Array.Copy(inBytes, pixelloc, outBytes, count, modx * bytesPerPixel);
						destoffset += outStride;
						srcrow++;
						if (srcrow >= srcheight)
						{
							srcrow = 0;
						}
					}
				}

				catch (Exception ex)
				{
					MessageBox.Show(ex.ToString(), "Filter Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

				}
				Marshal.Copy(outBytes, 0, outData.Scan0, outbytes);
				inBitmap.UnlockBits(inData);
				outBitmap.UnlockBits(outData);
			}
			return outBitmap;
		}

		#endregion
		#region Public Properties
		public FETileAttributes Attributes
		{
			get { return _attributes; }
			set
			{
				_attributes = value;
			}
		}

		#endregion
		public override void SetAttributesFromDom<T>(T svgEl)
		{
			base.Attributes = _attributes;
			base.SetAttributesFromDom(svgEl);
			SvgFETileElement currentEl = svgEl as SvgFETileElement;
			if (currentEl != null)
			{
				_attributes.In1 = currentEl.In1.AnimVal;
			}
		}

		public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
		{
			Bitmap outBitmap = DoTile(ref resultRect);
			if (outBitmap == null)
			{
				return outBitmap;
			}
			if (!string.IsNullOrEmpty(_attributes.Result))
			{
				this.ParentFilter.SetInterimImage(outBitmap, _attributes.Result);
			}

			return outBitmap;
		}
	}
}

#endif

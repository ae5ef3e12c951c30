/*
 * Renders one node of an SVG tree through GDI+ and keeps the node in step with its XML DOM
 * element. The renderer calls BeforeRender, then Render, then AfterRender. BeforeRender saves the
 * graphics state and applies composite quality, the node's transform and its clip path;
 * AfterRender restores that saved state. Render draws the node directly, or sends it through
 * DoFilter or DoOpacity. Those two draw the node into a second GdiRenderer's bitmap and paint the
 * result back through a filter or an alpha color matrix. Bounds and the cumulative transform are
 * computed recursively through parent and child nodes, and DOM change events update attributes or
 * children and then call Invalidate.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Xml;

using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Text;
using SystemImage = System.Drawing.Image;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
	/// <summary>
	/// Base GDI rendering node for SVG elements. Subclasses supply attributes by overriding
	/// GetDrawingAttribute and GetGraphicsAttribute; both return null here, so a plain instance is
	/// always treated as visible but draws nothing in Render.
	/// </summary>
	[Serializable]
	public class GraphicsNode : RenderingNode
	{
		#region Fields
		/// <summary>
		/// True only while Render runs; the finally block in Render resets it even if drawing
		/// throws.
		/// </summary>
		private bool _isInRendering;
		/// <summary>
		/// Re-entrancy guard for GetBRect: a nested call for the same node made while its bounds
		/// are being computed returns an empty rectangle instead of recursing.
		/// </summary>
		private bool _ctrFlag;
		#endregion Fields

		#region Constructors
		public GraphicsNode(string nodeType) : base(nodeType) { }
		#endregion Constructors

		#region Properties
        public bool IsInRendering
		{
			get { return this._isInRendering; }
			set { this._isInRendering = value; }
		}

		protected bool _classInUse;

		/// <summary>
		/// Set in BeforeRender and consumed in AfterRender, so every BeforeRender must be paired
		/// with an AfterRender on the same renderer. It is not serialized because it belongs to one
		/// live drawing pass.
		/// </summary>
		[NonSerialized]
		protected GraphicsStateWrapper graphicsState;

		protected Color _uniqueColor = Color.Empty;

		public Color UniqueColor
		{
			get { return this._uniqueColor; }
		}

		public IDrawingAttribute DrawingAttributes
		{
			get { return GetDrawingAttribute(); }
		}
		#endregion Properties

		#region Methods

		/// <summary>
		/// Draws the element semi-transparently by rendering it into an offscreen bitmap and
		/// painting that bitmap onto the main canvas with a color matrix that scales alpha.
		/// </summary>
		protected virtual void DoOpacity(ISvgRenderer renderer, IDrawingAttribute attr)
		{
			GdiRenderer gdiRenderer = renderer as GdiRenderer;
			if (gdiRenderer == null) return;
			GraphicsWrapper gr = gdiRenderer.GraphicsWrapper;

			using (GdiRenderer dopRenderer = new GdiRenderer())
			{
								
			// The origin is rounded up and the size truncated, so a box at Left 10.3 and Width
			// 50.9 becomes X 11 and Width 50. With a view box Left of 5, offsetX is then 6.
			Rectangle r = new Rectangle(
				(int)Math.Ceiling(this.BoundingRect.Left),
				(int)Math.Ceiling(this.BoundingRect.Top),
				(int)this.BoundingRect.Width,
				(int)this.BoundingRect.Height);
			// Offset of the element from the current view box origin. It maps the rectangle into
			// the coordinates of the offscreen bitmap.
			int offsetX = (int)Math.Round(r.Left - gdiRenderer.CurrentViewBox.Left);
			int offsetY = (int)Math.Round(r.Top - gdiRenderer.CurrentViewBox.Top);

			dopRenderer.CurrentViewBox = r;

            // The nested render sees Opacity as float.MinValue, which fails Render's 0..1 test, so
            // it draws the element plainly instead of re-entering DoOpacity.
            float savedOpacity = DrawingAttributes.Opacity;
            DrawingAttributes.Opacity = float.MinValue;
            
            Bitmap bmp = dopRenderer.RenderNoSourceCopy(this, this.BoundingRect);
            attr.Opacity = savedOpacity;

			// The rectangle is clamped to the canvas origin and trimmed so it does not extend past
			// the element's bounding box.
			if (r.Left < 0)
			{
				r.X = 0;
			}
			if (r.Top < 0)
			{
				r.Y = 0;
			}
			if (r.Right > this.BoundingRect.Right)
			{
				r.Width = r.Width - (int)Math.Ceiling(r.Right - this.BoundingRect.Right);
			}
			if (r.Bottom > this.BoundingRect.Bottom)
			{
				r.Height = r.Height - (int)Math.Ceiling(r.Bottom - this.BoundingRect.Bottom);
			}

			
			Rectangle RectImage;
			// When the trimmed rectangle still lies inside the bounds, the matching area is cut
			// from the bitmap at the view-box-relative position. Otherwise the whole bitmap is
			// used and the offsets are dropped.
			if (this.BoundingRect.Contains(r))
			{
				RectImage = new Rectangle(r.Left - offsetX, r.Top - offsetY, r.Width, r.Height);
			}
			else
			{
				RectImage = new Rectangle(0, 0, bmp.Width, bmp.Height);
				offsetX = 0; offsetY = 0;
			}
			// только для таких случаев
			if (RectImage.Right > bmp.Width || RectImage.Bottom > bmp.Height)
			{
				bmp.Dispose();
				return;
			}
			Bitmap srcBmp = bmp;
			bmp = bmp.Clone(RectImage, PixelFormat.Format32bppArgb);
			srcBmp.Dispose();

			// r is already where the element lies on the canvas, so it is not shifted again.

            Matrix transfMatrix = gr.Transform;
            // The target rectangle is in canvas pixels, but DrawImage applies the current
            // transform. Mapping both corners through the inverse transform cancels that, so the
            // image lands on r.
            if (transfMatrix.IsInvertible)
            {
                transfMatrix.Invert();
                Point[] pp = new Point[] { r.Location, new Point(r.Right, r.Bottom) };
                transfMatrix.TransformPoints(pp);
                r = new Rectangle(pp[0].X, pp[0].Y, pp[1].X - pp[0].X, pp[1].Y - pp[0].Y);
            }
            ImageAttributes ia = new ImageAttributes();

            // Identity for RGB. Matrix33 scales alpha, so an opacity of 0.5 halves every pixel's
            // alpha. A float.MinValue opacity means none is set and is drawn fully opaque.
            ColorMatrix cm = new ColorMatrix();
            cm.Matrix00 = 1;
            cm.Matrix11 = 1;
            cm.Matrix22 = 1;
            if (attr.Opacity > float.MinValue)
            {
                cm.Matrix33 = attr.Opacity;
            }
            else
            {
                cm.Matrix33 = 1;
            }
            cm.Matrix44 = 1f;

            ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

            gr.DrawImage(this, bmp, r, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, ia);

			bmp.Dispose();
			}
		}

		/// <summary>
		/// Applies the element's filter. It renders the element unfiltered into a source bitmap and
		/// crops the matching background from the main raster. It then sizes the filter region,
		/// runs the filter and paints its output back onto the canvas.
		/// </summary>
		protected virtual void DoFilter(ISvgRenderer renderer, IDrawingAttribute drAttr)
		{
			GdiRenderer gdiRenderer = renderer as GdiRenderer;
			if (gdiRenderer != null)
			{
				GraphicsWrapper gr = gdiRenderer.GraphicsWrapper;
                GraphicsUnit unit = GraphicsUnit.Pixel;
				// The size of the main raster is kept to cap the filter region below.
				RectangleF rasterBounds = gdiRenderer.RasterImage.GetBounds(ref unit);

				using (GdiRenderer dopRenderer = new GdiRenderer())
				{
					FilterServer filt = this.DrawingAttributes.Filter;
					// The filter is detached so the nested render draws the element plainly, and
					// it is put back on drAttr right after.
					this.DrawingAttributes.Filter = null;

					Rectangle sourceGraphicsRect = new Rectangle(
						(int)Math.Ceiling(this.BoundingRect.Left),
						(int)Math.Ceiling(this.BoundingRect.Top),
						(int)this.BoundingRect.Width,
						(int)this.BoundingRect.Height);
					int offsetX = (int)Math.Round(sourceGraphicsRect.Left - gdiRenderer.CurrentViewBox.Left);
					int offsetY = (int)Math.Round(sourceGraphicsRect.Top - gdiRenderer.CurrentViewBox.Top);

					// The source area is limited to the current view box before the offscreen
					// render.
					sourceGraphicsRect.Intersect(Rectangle.Round(gdiRenderer.CurrentViewBox));
					dopRenderer.CurrentViewBox = sourceGraphicsRect;

					Bitmap bmp = dopRenderer.RenderNoSourceCopy(this, this.BoundingRect);

					drAttr.Filter = filt;
					if (sourceGraphicsRect.Left < 0)
					{
						sourceGraphicsRect.X = 0;
					}
					if (sourceGraphicsRect.Top < 0)
					{
						sourceGraphicsRect.Y = 0;
					}
					if (sourceGraphicsRect.Right > this.BoundingRect.Right)
					{
						sourceGraphicsRect.Width = sourceGraphicsRect.Width - (int)Math.Ceiling(sourceGraphicsRect.Right - this.BoundingRect.Right);
					}
					if (sourceGraphicsRect.Bottom > this.BoundingRect.Bottom)
					{
						sourceGraphicsRect.Height = sourceGraphicsRect.Height - (int)Math.Ceiling(sourceGraphicsRect.Bottom - this.BoundingRect.Bottom);
					}

					Rectangle RectImage;
					if (this.BoundingRect.Contains(sourceGraphicsRect))
					{
						RectImage = new Rectangle(sourceGraphicsRect.Left - offsetX, sourceGraphicsRect.Top - offsetY, sourceGraphicsRect.Width, sourceGraphicsRect.Height);
					}
					else
					{
						RectImage = new Rectangle(0, 0, bmp.Width, bmp.Height);
						offsetX = 0; offsetY = 0;
					}
                    // Nothing is drawn when the crop is empty or falls outside the rendered
                    // bitmap.
                    if (RectImage.Right > bmp.Width || RectImage.Bottom > bmp.Height || RectImage.Width == 0 || RectImage.Height == 0) return;
					drAttr.Filter.SourceImage = bmp.Clone(RectImage, PixelFormat.Format32bppArgb);
					// The source rectangle takes the size of the actual cropped image, which the
					// 1/20 margins below are based on.
					sourceGraphicsRect.Width = drAttr.Filter.SourceImage.Width;
					sourceGraphicsRect.Height = drAttr.Filter.SourceImage.Height;
					
					bmp.Dispose();

					// Default filter region: the element area grown by 5% per side, so a 200×100
					// source gets margins of 10 and 5.
					int marginX = sourceGraphicsRect.Width / 20;
					int marginY = sourceGraphicsRect.Height / 20;
					// RectImage is shifted back by the view box offsets into canvas coordinates;
					// it is later used to crop the background from the main raster.
					RectImage.Offset(offsetX, offsetY);
					Rectangle rNew = RectImage;
					rNew.Inflate(marginX, marginY);
                    // For bounding-box units, a value in (0,1] is taken as a fraction and anything
                    // else as a percentage. With a source width of 200, x = 0.1 moves X by 20 and
                    // x = 10 also moves it by 20. A value of 0 keeps the default margin-based
                    // edge.
                    if (drAttr.Filter.Attributes.filterUnits == SvgUnitType.ObjectBoundingBox)
                    {
                        if (drAttr.Filter.Attributes.x != 0)
                        {
                            if (drAttr.Filter.Attributes.x <= 1 && drAttr.Filter.Attributes.x > 0)
                                rNew.X = sourceGraphicsRect.X + (int)(sourceGraphicsRect.Width * drAttr.Filter.Attributes.x);
                            else
                                rNew.X = sourceGraphicsRect.X + (int)(sourceGraphicsRect.Width * drAttr.Filter.Attributes.x / 100);
                        }
                        if (drAttr.Filter.Attributes.y != 0)
                        {
                            if (drAttr.Filter.Attributes.y <= 1 && drAttr.Filter.Attributes.y > 0)
                                rNew.Y = sourceGraphicsRect.Y + (int)(sourceGraphicsRect.Height * drAttr.Filter.Attributes.y);
                            else 
                                rNew.Y = sourceGraphicsRect.Y + (int)(sourceGraphicsRect.Height * drAttr.Filter.Attributes.y / 100);
                        }
                        if (drAttr.Filter.Attributes.width != 0)
                        {
                            if (drAttr.Filter.Attributes.width <= 1 && drAttr.Filter.Attributes.width > 0)
                                rNew.Width = (int)(sourceGraphicsRect.Width * drAttr.Filter.Attributes.width);
                            else 
                                rNew.Width = (int)(sourceGraphicsRect.Width * drAttr.Filter.Attributes.width / 100);
                        }
                        if (drAttr.Filter.Attributes.height != 0)
                        {
                            if (drAttr.Filter.Attributes.height <= 1 && drAttr.Filter.Attributes.height > 0)
                                rNew.Height = (int)(sourceGraphicsRect.Height * drAttr.Filter.Attributes.height);
                            else
                                rNew.Height = (int)(sourceGraphicsRect.Height * drAttr.Filter.Attributes.height / 100);
                        }
                    }
                    else 
                    {
                        // With any other unit the filter's x, y, width and height are used as
                        // absolute values, rounded to whole pixels.
                        rNew = Rectangle.Round(new RectangleF(drAttr.Filter.Attributes.x, drAttr.Filter.Attributes.y,
                            drAttr.Filter.Attributes.width, drAttr.Filter.Attributes.height));
                    }
					
					// The region is clamped to the canvas origin, and its size is capped at the
					// raster's size.
					if (rNew.Left < 0)
					{
                        rNew.X = 0;
					}
                    if (rNew.Top < 0)
					{
                        rNew.Y = 0;
					}
					if (rNew.Width > rasterBounds.Width)
					{
                        rNew.Width = (int)Math.Round(rasterBounds.Width);
					}
					if (rNew.Height > rasterBounds.Height)
					{
                        rNew.Height = (int)Math.Round(rasterBounds.Height);
					}

					// If the background crop would exceed the main raster, the filter is skipped.
					if (gdiRenderer.RasterImage.Height < RectImage.Bottom ||
						gdiRenderer.RasterImage.Width < RectImage.Right)
					{
						return;
					}

					drAttr.Filter.BackgroundImage = gdiRenderer.RasterImage.Clone(RectImage, PixelFormat.Format32bppArgb);
					drAttr.Filter.SourceImageRectangle = RectImage;
					drAttr.Filter.BackGroundImageRectangle = RectImage;
                    drAttr.Filter.FilterRectangle = rNew;

					// Called only after all four rectangles are set on the filter server.
					drAttr.Filter.SetPrimitivesRectangle();
					{
					
						ImageAttributes ia = new ImageAttributes();

						Bitmap bmpFilter = drAttr.Filter.DoFilter(renderer);

						// A null result from the filter means nothing is drawn.
						if (bmpFilter == null) return;
						Rectangle sRecColImage = new Rectangle(rNew.X, rNew.Y, rNew.Width, rNew.Height);
						// The same inverse-transform mapping as in DoOpacity, so the filter output
						// lands on rNew in canvas pixels.
						Matrix baseMatrix = gr.Transform;
						if (baseMatrix.IsInvertible)
						{
							baseMatrix.Invert();
							Point[] pp1 = new Point[] { sRecColImage.Location, new Point(sRecColImage.Right, sRecColImage.Bottom) };
							baseMatrix.TransformPoints(pp1);
							sRecColImage = new Rectangle(pp1[0].X, pp1[0].Y, pp1[1].X - pp1[0].X, pp1[1].Y - pp1[0].Y);
						}
						gr.DrawImage(this, bmpFilter, sRecColImage, 0, 0, bmpFilter.Width, bmpFilter.Height,
							GraphicsUnit.Pixel, ia);
					}
				}
			}
		}

		protected virtual IGraphicsAttribute GetGraphicsAttribute()
		{
			return null;
		}

		protected virtual IDrawingAttribute GetDrawingAttribute()
		{
			return null;
		}

		/// <summary>
		/// Maps the color-rendering property to GDI+ compositing quality; any other value leaves
		/// the surface setting unchanged.
		/// </summary>
		protected virtual void SetQuality(GraphicsWrapper gr)
		{
			Graphics surface = gr.Graphics;
			IPaintAttribute pa = GetDrawingAttribute();
			if (pa != null)
			{
				switch (pa.ColorRendering)
				{
					case ColorRenderingEnum.Auto:
						surface.CompositingQuality = CompositingQuality.Default;
						break;
					case ColorRenderingEnum.OptimizeSpeed:
						surface.CompositingQuality = CompositingQuality.HighSpeed;
						break;
					case ColorRenderingEnum.OptimezeQuality:
						surface.CompositingQuality = CompositingQuality.HighQuality;
						break;
				}
			}
		}

		/// <summary>
		/// Appending the current transform means the element's own transform is applied first and
		/// the existing one after it. An identity or null matrix leaves the graphics untouched.
		/// </summary>
		protected void Transform(GraphicsWrapper gr)
		{
			Matrix m = GetTransform();
			if (m != null && (!m.IsIdentity))
			{
				Matrix t = gr.Transform;
				m.Multiply(t, MatrixOrder.Append);
				gr.Transform = m;
			}
		}

		/// <summary>
		/// Computes the bounding box from scratch. A leaf uses its path mapped through the
		/// cumulative transform, grown by half the stroke width unless the stroke width is the
		/// float.MinValue marker. A node with children uses the union of their bounding boxes. A
		/// leaf without a path or drawing attributes gives an empty rectangle.
		/// </summary>
		protected override RectangleF GetBRect()
		{
			lock (_lockObject)
			{
				if (_ctrFlag)
				{
					return RectangleF.Empty;
				}
				_ctrFlag = true;

				RectangleF ret = RectangleF.Empty;

				if (ChildNodesList.Count == 0)
				{
					GraphicsPath gp = GetGraphicsPath();
					if (gp != null)
					{
						IDrawingAttribute drAttr = GetDrawingAttribute();
						if (drAttr != null)
						{
							// A stroke of width 4 extends 2 pixels past the path on every side.
							float lineWidth = drAttr.StrokeWidth / 2;
							Matrix ctmRel = this.GetCTMTransform();
							gp.Transform(ctmRel);
							ret = gp.GetBounds();
							if (drAttr.StrokeWidth != float.MinValue)
							{
								ret = RectangleF.Inflate(ret, lineWidth, lineWidth);
							}
						}
					}
				}
				else  //для SvgText возвращаются отдельные элементы типа SvgTSpan
				{
					SvgTextContent tx = this as SvgTextContent;
					if (tx != null)
					{
						tx.GetGraphicsPath(); //для запуска разбора вложенных узлов в WoldArea GetRecalculatedBRect
					}

					foreach (RenderingNode gNode in ChildNodesList)
					{
						RectangleF gNodeRec = gNode.BoundingRect;
						// An empty rectangle is not united with the first child, so the origin is
						// not pulled into the union.
						if (ret.IsEmpty)
						{
							ret = gNodeRec;
						}
						else
						{
							ret = RectangleF.Union(ret, gNodeRec);
						}
					}
				}

				_ctrFlag = false;

				return ret;
			}
		}

		/// <summary>
		/// Attribute values are written into the node's drawing attribute object by
		/// AttributeWriter.
		/// </summary>
		public virtual void SetAttribute(string attName, string attValue)
		{
			AttributeWriter.SetAttribute(GetDrawingAttribute(), attName, attValue);
		}

		/// <summary>
		/// Applies the clip path. With bounding-box units the unit-space path is scaled by the box
		/// size, and the clip is then translated to the box origin. For a 100×50 box at (20,30),
		/// the unit point (1,1) ends up at (120,80).
		/// </summary>
		public void Clip(GraphicsWrapper gr)
		{
			IDrawingAttribute attr = GetDrawingAttribute();
			if (attr == null)
			{
				return;
			}

			if (attr.ClipPathPaintServer != null)
			{
				ClipPathServer clipServ = attr.ClipPathPaintServer;

				GraphicsPath cp = clipServ.GetGraphicsPath();
				if (cp == null)
				{
					return;
				}
				if (clipServ.Attributes.ClipPathUnits == SvgUnitType.ObjectBoundingBox)
				{
					RectangleF clipBRec = this.BoundingRect;
					Matrix tMatrix = new Matrix();
					tMatrix.Scale(clipBRec.Width, clipBRec.Height);
					cp.Transform(tMatrix);
					gr.SetClip(cp);
					gr.TranslateClip(clipBRec.X, clipBRec.Y);
				}
				else
				{
					gr.SetClip(cp);
				}
				cp.Dispose();
			}
		}

		/// <summary>
		/// Reads the public TransformAttribute property by reflection and converts its animated
		/// total matrix into a GDI+ matrix. It returns a new identity matrix when the type has no
		/// such property or it is null.
		/// </summary>
		public override Matrix GetTransform()
		{
			Matrix ret = new Matrix();

			PropertyInfo tMatrix = this.GetType().GetProperty("TransformAttribute", BindingFlags.Instance | BindingFlags.Public);
            if (tMatrix != null)
            {
                ISvgAnimatedTransformList t = (ISvgAnimatedTransformList)tMatrix.GetGetMethod().Invoke(this, null);

                if (t != null)
                {
                    SvgMatrix m = ((SvgTransformList)t.AnimVal).TotalMatrix;

                    ret = new Matrix(m.A, m.B, m.C, m.D, m.E, m.F);
                }
            }

			return ret;
		}

		public override void BeforeRender(Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering.ISvgRenderer renderer)
		{
			// The save must come before quality, transform and clip, so that the Restore in
			// AfterRender undoes all three.
			GraphicsWrapper gr = ((GdiRenderer)renderer).GraphicsWrapper;

			if (gr != null)
			{
				this.graphicsState = gr.Save();

				this.SetQuality(gr);

				this.Transform(gr);

				this.Clip(gr);
			}
		}

		/// <summary>
		/// Nothing is drawn without a GdiRenderer or with an empty view box, for hidden or
		/// non-displayed elements, or when the node has no drawing attributes. A filter takes
		/// precedence over opacity. Opacity is handled separately only when it is in [0,1).
		/// </summary>
		public override void Render(Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering.ISvgRenderer renderer)
		{
			GdiRenderer gdiRend = renderer as GdiRenderer;
			if (gdiRend == null || gdiRend.CurrentViewBox.IsEmpty) return;

			try
			{
				this._isInRendering = true;
				IDrawingAttribute drAttr = this.GetDrawingAttribute();
				if (drAttr != null)
				{
					if (drAttr.Display == DisplayEnum.None ||
						drAttr.Visibility == VisibilityEnum.Hidden)
					{
						return;
					}
					if (drAttr.Filter != null)
					{
						DoFilter(renderer, drAttr);
					}
					else if (drAttr.Opacity >= 0 && drAttr.Opacity < 1)
					{
						DoOpacity(renderer, drAttr);
					}
					else
					{
						base.Render(renderer);
					}
				}
			}
			finally
			{
				this._isInRendering = false;
			}
		}

		public override void AfterRender(Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering.ISvgRenderer renderer)
		{
			((GdiRenderer)renderer).GraphicsWrapper.Restore(this.graphicsState);
		}

		/// <summary>
		/// Handles a change to a non-namespaced attribute. A style attribute is split on ';' into
		/// name:value pairs, each passed on as-is. Pairs without a colon, or starting with one, are
		/// skipped. Invalidate runs in every case.
		/// </summary>
		public override void AttributeChange(object src, XmlNodeChangedEventArgs args)
		{
			XmlAttribute attNode = src as XmlAttribute;
			if (attNode != null && attNode.NamespaceURI.Length == 0)
			{
				if (attNode.Name == "style")
				{
					XmlNodeChangedAction action = args.Action;
					// хитрый евет - при Add он вызывает NodeChanged для родителя
					// при Remove - AttributeChanged
					SvgStyleableElement element;
					// The parent element is used only to check that the style belongs to a
					// styleable element.
					if (action.ToString() == "Remove") 
					{
						element = args.OldParent as SvgStyleableElement;
					} 
					else
					{
						element = args.NewParent as SvgStyleableElement;
					}
					if (element != null)
					{
						string attValue = attNode.Value;
						string[] style = attValue.Split(';');
						foreach (string s in style)
						{
							int sepPos = s.IndexOf(":");
							if (sepPos > 0)
							{
								string atName = s.Substring(0, sepPos);
								string atValue = s.Substring(sepPos + 1);
								SetAttribute(atName, atValue);
							}
						}
					}
				}
				else
				{
					SetAttribute(attNode.LocalName, attNode.Value);
				}
			}
			Invalidate();
		}

		/// <summary>
		/// Keeps the rendering tree in step with DOM edits. Insert builds a node for the new
		/// element through a fresh GdiRenderer, attaches it and wires its change handlers. Remove
		/// finds the node by its DOM link from the root and detaches it. Change re-reads
		/// attributes; a text change re-reads this node's attributes from the text's parent
		/// element.
		/// </summary>
		public override void NodeChange(object src, XmlNodeChangedEventArgs args)
		{
			XmlNodeChangedAction action = args.Action;
			switch (action)
			{
				case XmlNodeChangedAction.Insert:
					GdiRenderer renderer = new GdiRenderer();
					RenderingNode node = renderer.GetRenderingNode(args.Node as ISvgElement);

					if (node != null)
					{
						this.SetChildNode(node);

						SvgElement el = args.Node as SvgElement;
						node.SetAttributesFromDom(el);

						if (el != null)
						{
							el.attributeChangeHandler += new NodeChangeHandler(node.AttributeChange);
							el.elementChangeHandler += new NodeChangeHandler(node.NodeChange);
						}
						node.DomNode = el;
					}
					break;
				case XmlNodeChangedAction.Remove:
					RenderingNode root = GetRoot();
					if (root != null)
					{
						ISvgElement removedEl = args.Node as ISvgElement;
						RenderingNode gn = removedEl == null ? null : root.GetGraphNodeByDomLink(removedEl);
						if (gn != null)
						{
							root.RemoveChildNode(gn);
						}
					}
					break;
				case XmlNodeChangedAction.Change:
					RenderingNode root1 = GetRoot();
					if (root1 != null)
					{
						SvgElement el;
						if (args.Node is XmlText)
						{
							el = args.NewParent as SvgElement;
							this.SetAttributesFromDom(el);
						}
						else
						{
							el = args.Node as SvgElement;
							RenderingNode curNode = root1.GetGraphNodeByDomLink(el);
							if (curNode != null)
							{
								curNode.SetAttributesFromDom(el);
							}
						}
					}
					break;
			}
			Invalidate();
		}

		/// <summary>
		/// Cumulative transform, cached in _ctmTransformMatrix after the first call. The node's own
		/// transform is followed by its parent's cumulative transform. For groups, the view box
		/// transform and scale are prepended. The cached matrix is returned on later calls without
		/// being recomputed.
		/// </summary>
		public Matrix GetCTMTransform()
		{
			if (this._ctmTransformMatrix != null)
			{
				return this._ctmTransformMatrix;
			}
			Matrix ctmParent = null;
			GraphicsNode gr = this.ParentNode as GraphicsNode;
			if (gr != null)
			{
				ctmParent = gr.GetCTMTransform();
			}
			Matrix m = GetTransform();
			if (m == null)
			{
				m = new Matrix();
			}
			if (ctmParent != null && (!ctmParent.IsIdentity))
			{
				m.Multiply(ctmParent, MatrixOrder.Append);
			}
			SvgG sg = this as SvgG;
			if (sg != null)
			{
				// For groups the view box transform and scale are applied first, in the group's own space.
				ctmParent = sg.GetViewBoxTransform();  // учесть ViewBox
				if (sg.ScaleX != 1f || sg.ScaleY != 1f)
				{
					ctmParent.Scale(sg.ScaleX, sg.ScaleY);
				}
				if (ctmParent != null && (!ctmParent.IsIdentity))
				{
					m.Multiply(ctmParent, MatrixOrder.Prepend);
				}
			}
			this._ctmTransformMatrix = m;
			return m;
		}

		/// <summary>
		/// Calls GetBRect directly instead of reading BoundingRect.
		/// </summary>
		public RectangleF GetRecalculatedBRect()
		{
			return GetBRect();
		}

		/// <summary>
		/// False when display is none or visibility is hidden; true when the node has no graphics
		/// attributes.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				bool ret = true;
				IGraphicsAttribute ga = GetGraphicsAttribute();
				if (ga != null)
				{
					if (ga.Display == DisplayEnum.None)
					{
						ret = false;
					}
					else if (ga.Visibility == VisibilityEnum.Hidden)
					{
						ret = false;
					}
				}
				return ret;
			}
		}
		#endregion Methods
	}
}

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;


namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
	/// <summary>
	/// Group box drawn from a bitmap rendered from the SVG and clipped to a region taken from the
	/// same file.
	/// </summary>
	public class SvgGroupBox : GroupBox
	{
		#region rendering ids
		private const string _idGroupBox="GB_Normal";			
		private const string _idActiveArea="Active_Area";
		#endregion

		#region  svgGroupBox variables		
		private GdiRenderer _renderer=null;		//renderer
		private Region		_gbRegion=null;
		private RenderingNode _graphicsRoot=null; 	//root element
		private Bitmap		_gbImg=null;			//normal button state
		private Rectangle	_bounds;
		private string  _svgPath="";
		#endregion
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#region class constructors
		public SvgGroupBox() :base()			
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}
		#endregion
		#region diagram rendering methods

		//this function generates the bitmap and the region
		//that are painted under the custom groupbox
		private void RenderGroupBox()
		{			
			if(_renderer==null)
				_renderer=GetRenderer();

			if(_renderer!=null)
			{
				if(_graphicsRoot!=null )
				{
					Matrix transform=new Matrix();
					foreach(RenderingNode n in _graphicsRoot.ChildNodesList)
					{
						if(n is SvgG)
						{
							switch((n as SvgG).Attributes.ID)
							{
								case _idGroupBox:
								{
									//needed for some nodes as they are not rendered otherwise
									(n as SvgG).SetAttribute("display","inline");
									this._gbImg=BitmapManager.Instance.RenderNoSourceCopy(n,new Size(this.Width,this.Height));
								}break;
							
								case _idActiveArea:
								{
									//needed for some nodes as they are not rendered otherwise
									(n as SvgG).SetAttribute("display","inline");
									//get the graphics path off the buttons active area to create a region
									GraphicsPath path=(n as SvgG).GetGraphicsPath();
									// The CTM puts the path in the same scaled coordinates as the
									// bitmap, so the region lines up with the image.
									transform=(n as SvgG).GetCTMTransform();
									path.Transform(transform);
									_gbRegion=new Region(path);
									path.Dispose();
								}break;
							}
						}
					}
					
				}
			}
		}
		//jsut needed to resize the diagram element in proportion to their actual size
		private void TuneGBSize()
		{
			if(_graphicsRoot!=null)
			{
				if(_graphicsRoot is SvgG)
				{
					float width=(_graphicsRoot as SvgG).Attributes.Width;
					float height=(_graphicsRoot as SvgG).Attributes.Height;
					RectangleF r=new RectangleF(0,0,width,height);

					float scaleX=this.Width/width;
					float scaleY=this.Height/height;

					(_graphicsRoot as SvgG).ScaleX=scaleX;
					(_graphicsRoot as SvgG).ScaleY=scaleY;


					//reset the attributes so the next time we try to 
					//render we don't automtically reset the scale
					(_graphicsRoot as SvgG).Attributes.ViewBox=RectangleF.Empty;
				}
			}
		}
		#endregion
		#region overriden event handlers
		protected override void OnPaint(PaintEventArgs pe)
		{
			// The designer gets the stock group box, since the bitmap needs the SVG at run time.
			if(this.DesignMode)
			{
				base.OnPaint(pe);
				return;
			}

			// A null region leaves the whole window visible. Without a bitmap nothing is painted,
			// because base.OnPaint is not called.
			this.Region=_gbRegion;
			if(_gbImg!=null)
			{
				pe.Graphics.FillRectangle(new SolidBrush(this.BackColor),this.ClientRectangle);
				pe.Graphics.DrawImage(_gbImg,new Point(0,0));
			}
		}
		
		/// <summary>
		/// Scale before rendering so the bitmap and region match the new size.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			_bounds=new Rectangle(0,0,this.Width,this.Height);
			TuneGBSize();
			RenderGroupBox();
			base.OnSizeChanged (e);
		}
		#endregion

		#region  svgGroupBox properties

		/// <summary>
		/// Gets or sets the path to the SVG file describing
		/// the look of the component.
		/// </summary>
		[Category("Data")]
		[DefaultValue("")]
		[Description("Path to the SVG file with button face description")]		
		public string SVGSource
		{
			get
			{
				return this._svgPath;
			}
			// Loads a non-empty path, creating a renderer if none is set yet. The resize fires
			// OnSizeChanged, which renders again at the new size.
			set
			{
				this._svgPath=value;
				this.OnParentChanged(null);
				if(GetRenderer()!=null && !string.IsNullOrEmpty(_svgPath))
				{
					SvgDocument doc=new SvgDocument(null);
					doc.Load(_svgPath);
					doc.Static=true;
					if(doc.RootElement!=null)
					{
						this._graphicsRoot=_renderer.BuildTreeFromDOM(doc);
						
						float w=(this._graphicsRoot as SvgG).Attributes.Width;
						float h=(this._graphicsRoot as SvgG).Attributes.Height;
						//reset the attributes so the next time we try to 
						//render we don't automtically reset the scale
						(this._graphicsRoot as SvgG).Attributes.ViewBox=RectangleF.Empty;
						this.Size=new Size((int)w,(int)(h));
						RenderGroupBox();
					}
					doc.RemoveAll();
					doc=null;
				}
			}
		}
		#endregion


		#region  svgGroupBox public methods
		public void SetRenderer(GdiRenderer renderer)
		{
			_renderer=renderer;
			RenderGroupBox();
		}
	
		public GdiRenderer GetRenderer()
		{
			if(_renderer==null)
				_renderer=new GdiRenderer();
			return _renderer;
		}

		public RenderingNode GraphicsRoot
		{
			get
			{
				return this._graphicsRoot;
			}
			set
			{
				_graphicsRoot=value;
				RenderGroupBox();
			}
		}
		#endregion

		#region used for installation and custom properties

		  /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		#endregion

		}
}

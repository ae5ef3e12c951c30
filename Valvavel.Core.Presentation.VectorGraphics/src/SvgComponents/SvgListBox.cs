using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using Microsoft.Win32;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
	/// <summary>
	/// Panel that draws its own items. Item heights are measured again on every paint, and hit
	/// testing reads the heights from the last paint.
	/// </summary>
	public class SvgListBox : System.Windows.Forms.Panel
	{
		  #region GDI API
		[DllImport("user32.dll",EntryPoint="GetDCEx")]
		static extern IntPtr GetDCEx(IntPtr hwnd, IntPtr hrgnclip, uint fdwOptions);

		[DllImport("user32.dll",EntryPoint="ReleaseDC")]
		static extern int ReleaseDC(IntPtr hwnd, IntPtr hDC);
		#endregion

		private static int WM_NCPAINT=0x0085;
		private static int WM_ERASEBKGND=0x0014;
		private static int WM_PAINT=0x0F;

		#region custom events
		public event EventHandler SelectedIndexChanged;
		public event MeasureItemEventHandler MeasureItem;
		public event DrawItemEventHandler DrawItem;
		#endregion

		#region rendering IDs
		private const string _idLBCaption="LB_Caption";
		private const string _idLBActiveBckg="LB_ActiveItem_Bckg";
		private const string _idLBBckg="LB_Bckg";		
		private const string _idLBBoder="LB_Border";
		#endregion

	

		#region  svgGroupBox variables

		private string  _svgPath="";			//svg path		
		private GdiRenderer _renderer=null;		//renderer
		private RenderingNode _graphicsRoot=null; 	//root element
		#endregion

		#region listbox variables
		private ArrayList _itemHeights=new ArrayList();
		private ArrayList _selectedItems=new ArrayList();
		private ArrayList _selectedItemIndices=new ArrayList();
		/// <summary>
		/// Index passed to measure and draw for the caption row. It is below zero, so mouse
		/// handling treats a caption hit as "no item".
		/// </summary>
		private const int		_idCaptionIndex=-6;
		private Brush			_lbactiveItemBckg=null;
		private Brush			_lbBckg=null;
		private Brush			_lbCaption=null;
		private Pen				_lbBorder=null;
		private ItemsCollection	_items=null;
		private bool			_ctrlPressed=false;
		private bool			_allowMultiSelect=false;
		private bool			_isSorted=false;
		private string			_caption;
		private int				_captionHeight=0;
		private	float			_fontScaleFactor=1.0f;
		private float			_currFontSize=0.0f;
		#endregion


		private System.ComponentModel.IContainer components = null;

		#region class constructors
		public SvgListBox()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			this.SetStyle (ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.Opaque|
				ControlStyles.DoubleBuffer | 
				ControlStyles.Selectable|
				ControlStyles.ResizeRedraw|ControlStyles.UserPaint,true);
			this.BackColor=Color.White;
			this.AutoScroll=true;
			this.HScroll=false;
			this.BorderStyle=BorderStyle.FixedSingle;
			_items=new ItemsCollection();
			_items.ItemsCollectionChanged+=new EventHandler(_items_ItemsCollectionChanged);
						
		}
		#endregion

		#region items collection events
		private void _items_ItemsCollectionChanged(object sender,EventArgs e)
		{
			_isSorted=false;
			Invalidate();
		}
		#endregion

		#region private helper methods

		/// <summary>
		/// Returns the caption index, an item index, or -1 when Y is past the last item. Items
		/// start at AutoScrollPosition.Y, which is zero or negative. Example: scroll -30, heights
		/// 15,15,15, Y=10 gives running bottoms -15, 0, 15, so index 2.
		/// </summary>
		private int ItemHitTest(int X,int Y)
		{
			Point p=this.AutoScrollPosition;			
			int h=p.Y;
			if(Y<_captionHeight)
				return _idCaptionIndex; //caption
			h+=_captionHeight;
			for(int i=0;i<_itemHeights.Count;i++)
			{				
				h+=(int)_itemHeights[i];
				if(Y<h)
					return i;
								
			}
			return -1;
		}
		/// <summary>
		/// -1 clears both lists. Any other index is appended without a duplicate check, so callers
		/// clear first or test Contains. The event is raised in both cases.
		/// </summary>
		private void AddSelectedItem(int index)
		{
			if(index==-1)
			{
				_selectedItemIndices.Clear();				
				_selectedItems.Clear();
			}
			else
			{
				_selectedItemIndices.Add(index);				
				_selectedItems.Add(_items[index]);				
			}
			OnSelectedIndexChanged(new EventArgs());			
			
		}
		private void RemoveSelectedItem(int index)
		{
			// Removes the first equal boxed int. The item removed is the first entry equal to
			// _items[index], which differs only when items repeat.
			_selectedItemIndices.Remove(index);			
			_selectedItems.Remove(_items[index]);					
			OnSelectedIndexChanged(new EventArgs());

		}



		/// <summary>
		/// Picks the caption, active-item and background brushes and the border pen from top-level
		/// groups by ID. A group missing from the file leaves its field as it was, and painting
		/// falls back to White or BackColor. The brushes come from the scaled paths, so this must
		/// run again after a rescale.
		/// </summary>
		private void RenderListBox()
		{
			if(_renderer==null)
				_renderer=GetRenderer();

			if(_renderer!=null)
			{
				if(_graphicsRoot!=null )
				{
					foreach(RenderingNode n in _graphicsRoot.ChildNodesList)
					{
						if(n is SvgG)
						{
							switch((n as SvgG).Attributes.ID)
							{
								case _idLBCaption:
								{	
									//needed for some nodes as they are not rendered otherwise
									(n as SvgG).SetAttribute("display","inline");
									//get the brush for caption to be drawn with									
									_lbCaption=(n as SvgG).Attributes.FillPaintServer.GetBrush((n as SvgG).GetGraphicsPath());	
												
								}break;
								case _idLBActiveBckg:
								{
									//needed for some nodes as they are not rendered otherwise
									(n as SvgG).SetAttribute("display","inline");
									//get the brush for active item to be drawn with
									_lbactiveItemBckg=(n as SvgG).Attributes.FillPaintServer.GetBrush((n as SvgG).GetGraphicsPath());		
								}break;
								case _idLBBckg:
								{
									//needed for some nodes as they are not rendered otherwise
									(n as SvgG).SetAttribute("display","inline");
									//get the brush off the listbox
									_lbBckg=(n as SvgG).Attributes.FillPaintServer.GetBrush((n as SvgG).GetGraphicsPath());		
								}break;
								case _idLBBoder:
								{
									//needed for some nodes as they are not rendered otherwise
									(n as SvgG).SetAttribute("display","inline");									
									//get the pen off the border graphics path									
									_lbBorder=(n as SvgG).Attributes.StrokePaintServer.GetPen((n as SvgG).GetGraphicsPath());
									// Keeps the stroke inside the rectangle, so a full-size
									// rectangle stays within the window.
									_lbBorder.Alignment=PenAlignment.Inset;
								}break;
							}
						}
					}
					
				}
			}
		}
		//applies a border on the listbox
		private void DrawBorder(ref Message message,int width,int height)
		{
			// Runs after base.WndProc for these three messages, so the border is drawn over
			// whatever the base painted, including the non-client frame.
			if(message.Msg==WM_NCPAINT || message.Msg==WM_ERASEBKGND || message.Msg==WM_PAINT)
			{
				if(_lbBorder!=null)
				{
					// Flags 1|32 are DCX_WINDOW and DCX_PARENTCLIP, giving a DC for the whole
					// window, border included.
					IntPtr hdc=GetDCEx(message.HWnd,
						(IntPtr)1,(1|32));
					if(hdc!=IntPtr.Zero)
					{
						System.Drawing.Graphics g=System.Drawing.Graphics.FromHdc(hdc);
						Rectangle r=new Rectangle(0,0,width,height);
						g.DrawRectangle(_lbBorder,r);
						g.Dispose();
						message.Result=(IntPtr)1;
						ReleaseDC(message.HWnd,hdc);
					}
				}
			}

		}
		//needed to scale elements when the listbox is resized
		private void TuneLBSize()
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
					_fontScaleFactor=scaleY;
					if(_fontScaleFactor<=0.0f)
						_fontScaleFactor=1.0f;


					//reset the attributes so the next time we try to 
					//render we don't automtically reset the scale
					(_graphicsRoot as SvgG).Attributes.ViewBox=RectangleF.Empty;
				}
			}
		}
		#endregion

		#region overriden private methods
		protected override void WndProc(ref Message m)
		{
			// Listen for operating system messages.
			base.WndProc(ref m);
			DrawBorder(ref m,this.Width,this.Height);
		}
		/// <summary>
		/// Up and Down return true so the arrows reach the control instead of moving focus. The
		/// selection moves here, relative to the first selected index. With nothing selected, Down
		/// goes to 0 and Up gives -2, which is ignored.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			bool returnValue=true;
			int index=-1;
			switch(keyData)
			{
				case Keys.Up:
					index=SelectedIndex-1;
				break;
				case Keys.Down:
					index=SelectedIndex+1;
				break;

				default:
					return returnValue=base.IsInputKey(keyData);

			}
			//index out of bounds
			if(!(index>=0) || !(index<=(_items.Count-1)))
				return returnValue;
				
			if(_ctrlPressed && _allowMultiSelect)
			{	
				if(!this._selectedItemIndices.Contains(index))
					AddSelectedItem(index);
				else
					RemoveSelectedItem(index);
			}
			else
			{
				// Re-choosing the only selected item does nothing and raises no event.
				if(_selectedItemIndices.Contains(index) && _selectedItemIndices.Count==1)
					return returnValue;

				// Clearing here rather than through AddSelectedItem(-1) raises a single event for
				// the replacement.
				_selectedItemIndices.Clear();
				_selectedItems.Clear();
				AddSelectedItem(index);
					
			}

			Invalidate();
			return returnValue;

		}

		#endregion

		#region overriden events handlers
		/// <summary>
		/// Order matters. Scale the tree, then rebuild the brushes from the scaled paths, then take
		/// the font size from the new factor.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			TuneLBSize();
			RenderListBox();
			_currFontSize=Font.Size*this._fontScaleFactor;
			base.OnSizeChanged (e);
			Invalidate();
		}


		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint (pe);
			Graphics g=pe.Graphics;
			Rectangle liItem=new Rectangle();
			
			Rectangle bounds=this.ClientRectangle;			
			Point p=this.AutoScrollPosition;			
			int stack=p.Y;
			// Cloned because the using disposes it, and the shared _lbBckg must survive.
			using(Brush brush=_lbBckg==null?new SolidBrush(this.BackColor):(Brush)_lbBckg.Clone())
				g.FillRectangle(brush,this.ClientRectangle);
			// Heights are rebuilt in index order. OnMeasureItem must add exactly one entry per
			// item before _itemHeights[i] is read.
			_itemHeights.Clear();
			_captionHeight=0;
			for(int i=0;i<_items.Count;i++)
			{				
				MeasureItemEventArgs ev=new MeasureItemEventArgs(g,i);
				OnMeasureItem(ev);
					
				liItem.Location=new Point(bounds.X,stack);
				liItem.Size=new Size(bounds.Right,
					(int)_itemHeights[i]);
				
				DrawItemState state=_selectedItemIndices.Contains(i)?DrawItemState.Selected:DrawItemState.Default;
				DrawItemEventArgs dev=new DrawItemEventArgs(g,this.Font,liItem,i,state,this.ForeColor,this.BackColor);
				OnDrawItem(dev);

				stack+=(int)_itemHeights[i];
			}
			base.AutoScrollMinSize=new Size(this.Width-50,stack-p.Y);
		}
		/// <summary>
		/// Skips -1 and anything below the caption index. Selected rows use bold and the active
		/// brush; others use regular and the background brush. Only the font is disposed, because
		/// the brushes belong to the control.
		/// </summary>
		protected virtual void OnDrawItem(DrawItemEventArgs e)
		{

			if(_items.Count<=0 || e.Index==-1 || e.Index<_idCaptionIndex)
				return;

			Brush textBrush=System.Drawing.SystemBrushes.ControlText;

			
			Rectangle itemRectangle=e.Bounds;
			int width=itemRectangle.Width;
			int height=itemRectangle.Height;

			string txt;
			Font f;
			Brush bckgbrush;
			if(e.Index==_idCaptionIndex)
			{
				f=new Font(this.Font.FontFamily,this.Font.Size*_fontScaleFactor,FontStyle.Bold);
				
				bckgbrush=_lbCaption;
				txt = _caption;
				
			}
			else
			{
				txt = (string)this.Items[e.Index];
				
				if((e.State & DrawItemState.Selected)==DrawItemState.Selected)
				{
					f=new Font(this.Font.FontFamily,this.Font.Size*_fontScaleFactor,FontStyle.Bold);
					bckgbrush=_lbactiveItemBckg;
				}
				else
				{
					f=new Font(this.Font.FontFamily,this.Font.Size*_fontScaleFactor,FontStyle.Regular);
					bckgbrush=_lbBckg;
				}
			}
			

			using(f)
			{				
				if(bckgbrush==null)
				{
					bckgbrush=new SolidBrush(Color.White);
				}
				e.Graphics.FillRectangle(bckgbrush,e.Bounds);
				


				e.Graphics.DrawString(
					txt
					,f
					,textBrush
					,new Point(e.Bounds.X,e.Bounds.Y)
					);
				
			}
		}

		/// <summary>
		/// Must append one height per item, or OnPaint reads the wrong entry or runs past the list.
		/// Only the item at SelectedIndex is measured bold. The caption sets _captionHeight and is
		/// not added to the list.
		/// </summary>
		protected virtual void OnMeasureItem(MeasureItemEventArgs e)
		{

			if(_items.Count<=0 || e.Index==-1 || e.Index<_idCaptionIndex)
				return;

			float currFontSize=this.Font.Size;
			Font f;
			string txt;
			if(e.Index==_idCaptionIndex)
			{
				f=new Font(this.Font.FontFamily,this.Font.Size*_fontScaleFactor,FontStyle.Bold);
				txt=this._caption;
				using(f)
				{
					SizeF size=e.Graphics.MeasureString(txt,f);
					// Truncated, e.g. 15.7 becomes 15.
					e.ItemHeight=(int)size.Height;//whole value
					e.ItemWidth=(int)size.Width;
				}
				_captionHeight=e.ItemHeight;
			}
			else
			{
				txt = (string)_items[e.Index];
			
				if(e.Index==this.SelectedIndex)
				{				
					f=new Font(this.Font.FontFamily,this.Font.Size*_fontScaleFactor,FontStyle.Bold);
			
				}
				else
				{
					f=new Font(this.Font.FontFamily,this.Font.Size*_fontScaleFactor,FontStyle.Regular);

				}
				using(f)
				{
					SizeF size=e.Graphics.MeasureString(txt,f);
					e.ItemHeight=(int)size.Height;//whole value
					e.ItemWidth=(int)size.Width;
					_currFontSize=f.Size;
				}
				_itemHeights.Add(e.ItemHeight);
			}
		}

		#endregion

		#region message handlers
		/// <summary>
		/// Focus first so later arrow and Ctrl keys arrive here. Only the left button selects, and
		/// the caption or space below the items is ignored.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{			
			base.OnMouseDown (e);
			Focus();
			if(e.Button!=MouseButtons.Left)
				return;
			int i=ItemHitTest(e.X,e.Y);
			if(i<0 )
				return;

			if(_ctrlPressed && _allowMultiSelect)
			{
				if(!this._selectedItemIndices.Contains(i))
					AddSelectedItem(i);
				else
					RemoveSelectedItem(i);
			}
			else
			{
				if(_selectedItemIndices.Contains(i) && _selectedItemIndices.Count==1)
					return;

				_selectedItemIndices.Clear();
				_selectedItems.Clear();
				AddSelectedItem(i);
				
			}

			Invalidate();
			
		}
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);
			// Ctrl state is only seen while the control has focus.
			_ctrlPressed=e.Control;
		
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress (e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp (e);
			_ctrlPressed=e.Control;
		}
		#endregion

		#region raising custom events
		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if(SelectedIndexChanged!=null)
				SelectedIndexChanged(this,e);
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
			// Loads a non-empty path, creating a renderer if none is set yet.
			set
			{
				_svgPath=value;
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
						// Resizing fires OnSizeChanged, which rescales the tree and reruns
						// RenderListBox.
						this.Size=new Size((int)w,(int)(h));
						RenderListBox();
					}
					doc.RemoveAll();
					doc=null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether the items in the SvgListBox are sorted alphabetically
		/// </summary>
		[Category("Behavior")]
		[DefaultValue("false")]
		[Description("Gets or sets a value indicating whether the items in the SvgListBox are sorted alphabetically")]
		public bool Sorted
		{
			get
			{
				return this._isSorted;
			}
			// True sorts once and clears the selection because stored indices no longer match. Any
			// later change to Items resets the flag, and items are not re-sorted.
			set
			{
				_isSorted=value;
				if(_isSorted)
				{
					_items.Sort();			
					_selectedItemIndices.Clear();
					_selectedItems.Clear();
					Invalidate();
				}
			}
		}
		/// <summary>
		/// Gets the field storing the items in the listbox
		/// </summary>
		public ItemsCollection Items
		{
			get
			{
				return this._items;
			}
		}
		#endregion

		#region  svgGroupBox public methods
		public void SetRenderer(GdiRenderer renderer)
		{
			_renderer=renderer;
			RenderListBox();
		}
		
		public GdiRenderer GetRenderer()
		{
			if(_renderer==null)
				_renderer=new GdiRenderer();
			return _renderer;
		}
		/// <summary>
		/// Gets or sets the root element of a previously generate rendering tree
		/// </summary>
		public RenderingNode GraphicsRoot
		{
			get
			{
				return this._graphicsRoot;
			}
			set
			{
				_graphicsRoot=value;
				RenderListBox();
			}
		}
		/// <summary>
		/// Gets or sets the currently selected item
		/// </summary>
		public object SelectedItem
		{
			get
			{
				if(_selectedItems.Count>0)
					return _selectedItems[0];
				return null;
			}
			// Selects the first equal item. A value not in Items leaves the selection unchanged.
			set
			{
				int index=_items.IndexOf(value);
				if(index>=0)
				{
					_selectedItemIndices.Clear();
					_selectedItems.Clear();
					AddSelectedItem(index);					
				}
			}
		}
		/// <summary>
		/// Gets the list of items that are selected
		/// </summary>
		public ArrayList SelectedItems
		{
			// The live list. Changing it bypasses SelectedIndexChanged and can leave it out of
			// step with SelectedItemIndices.
			get
			{
				return this._selectedItems;
			}
		}
		/// <summary>
		/// Gets or sets the index of the selected item
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				if(_selectedItemIndices.Count>0)
					return (int)_selectedItemIndices[0];
				return -1;
			}
			// Accepts -1 to Count-1, where -1 clears the selection. Other values are ignored. The
			// event is raised even when the index is unchanged.
			set
			{
				if(value<_items.Count && value>=-1)
				{
					_selectedItemIndices.Clear();
					_selectedItems.Clear();
					AddSelectedItem(value);
				}
			}
		}
		/// <summary>
		/// Gets the list of indeces for the selected items
		/// </summary>
		public ArrayList SelectedItemIndices
		{
			get
			{
				return this._selectedItemIndices;
			}
		}
		/// <summary>
		/// Gets the font size currently set for the items in the component
		/// will differ after each resize of the components based on the scaleing
		/// </summary>
		public float CurrentFontSize
		{
			get
			{
				return this._currFontSize;
			}
		}
		/// <summary>
		/// Gets the brush used for the caption of the component
		/// </summary>
		public Brush CaptionBrush
		{
			get
			{
				return this._lbCaption;
			}
		}
		#endregion

		#region code for dispose, etc...components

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
			this.SuspendLayout();
			// 
			// SvgListBox
			// 
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
		
	}
}

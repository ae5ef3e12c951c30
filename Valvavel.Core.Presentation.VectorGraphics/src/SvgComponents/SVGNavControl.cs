/*
 * Shows a scrollable, owner-drawn list of text items on a panel, taking its item images and
 * background brushes from an SVG file. Setting SVGSource loads the SVG, builds a rendering tree
 * through a GdiRenderer, sizes the panel to the SVG, and RenderNavControl turns specially named
 * top-level groups into three state bitmaps and two brushes. Each paint measures and draws every
 * item in turn and records its height, and mouse hit testing reads those recorded heights.
 * Selection is kept as two parallel lists, one of indices and one of items, in the same order.
 * Every selection change raises SelectedIndexChanged.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;
namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
	public class SvgNavControl : System.Windows.Forms.Panel
	{
		#region Private Fields
		/// <summary>
		/// Тег, идентифицирующий картинку нормального состояния визуализаций панели графической навигации
		/// </summary>
		private const string _idNormal = "NCItem_Normal";
		/// <summary>
		/// Тег, идентифицирующий картинку измененного состояния визуализаций панели графической навигации
		/// </summary>
		private const string _idModified = "NCItem_Modified";
		/// <summary>
		/// Тег, идентифицирующий картинку не рассчитанного состояния визуализаций панели графической навигации
		/// </summary>
		private const string _idUnmodified = "NCItem_Unmodified";
		/// <summary>
		/// Тег, идентифицирующий растр фона активной визуализации панели графической навигации
		/// </summary>
		private const string _idActiveBckg = "NC_ActiveItem_Bckg";
		/// <summary>
		/// Тег, идентифицирующий растр фона панели графической навигации
		/// </summary>
		private const string _idNcBckg = "NC_Bckg";
		private Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.GdiRenderer _renderer = null;
		private Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering.RenderingNode _graphicsRoot = null;
		private Region[] _regions = null;
		/// <summary>
		/// Brush для кисти заднего фона items
		/// </summary>
		private Brush _activeItemBckg = null;
		private Brush _ncBckg = null;
		private NavControlItemCollection _items = null;
		private bool _ctrlPressed;
		/// <summary>
		/// Three state bitmaps, indexed 0 for normal, 1 for modified and 2 for not calculated, as
		/// set by RenderNavControl; OnDrawItem picks one by casting an item's modification state to
		/// int.
		/// </summary>
		private System.Drawing.Bitmap[] _imgList = new System.Drawing.Bitmap[3];
		/// <summary>
		/// Heights of the items, one per item in item order, rebuilt by every OnPaint; ItemHitTest
		/// relies on the values from the last paint.
		/// </summary>
		private ArrayList _itemHeights = new ArrayList();
		private ArrayList _selectedItems = new ArrayList();
		/// <summary>
		/// Kept parallel to _selectedItems: both lists are cleared together and appended together,
		/// so position k in one matches position k in the other.
		/// </summary>
		private ArrayList _selectedItemIndices = new ArrayList();
		private string _svgPath = "";
		private bool _allowMultiSelect = false;
		private System.ComponentModel.IContainer components;
		// Declaring one event:
		public event System.EventHandler SelectedIndexChanged;
		// Declaring one event:
		public event System.Windows.Forms.MeasureItemEventHandler MeasureItem;
		// Declaring one event:
		public event System.Windows.Forms.DrawItemEventHandler DrawItem;
		#endregion
		#region Constructors and destructors

		public SvgNavControl()
		{
			
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			// Поля:
			_items = new NavControlItemCollection();
			// Стили панели					
			SetStyle(	ControlStyles.ResizeRedraw | 
						ControlStyles.DoubleBuffer | 
						ControlStyles.UserPaint | 
						ControlStyles.AllPaintingInWmPaint | 
						ControlStyles.Selectable | 
						ControlStyles.Opaque, 
						true);
			BackColor = System.Drawing.Color.White;
			AutoScroll = true;
			HScroll = false;
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Only Y is used; it walks down the recorded heights from the scrolled top. With heights
		/// 20 and 20 and AutoScrollPosition.Y of -10, the bottom edges fall at 10 and 30, so Y=5
		/// gives 0, Y=15 gives 1 and Y=35 gives -1.
		/// </summary>
		private int ItemHitTest(int X, int Y)
		{
			Point ptTranslate = AutoScrollPosition;
			int itemTop = ptTranslate.Y;
			for(int i=0; i<_itemHeights.Count;++i)
			{
				itemTop += (int)_itemHeights[i];
				if(Y < itemTop) 
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// An index of -1 clears the selection; any other index is appended without a duplicate
		/// check, so callers either test Contains first or clear the lists themselves. The event is
		/// raised in both cases.
		/// </summary>
		private void AddSelectedItem(int index)
		{
			if(index == -1)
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
			// ArrayList.Remove compares by value, so this removes the boxed index equal to index,
			// wherever it sits in the list, not the entry at that position.
			_selectedItemIndices.Remove(index);
			_selectedItems.Remove(_items[index]);
			OnSelectedIndexChanged(new EventArgs());
		}

		/// <summary>
		/// Отрисовка NavControl
		/// </summary>
		private void RenderNavControl()
		{			
			// Renderer
			if(_renderer == null)
			{
				_renderer = GetRenderer();
			}

			if(_renderer != null && _graphicsRoot != null)
			{
				int idCode = -1;

				// Only direct children of the root are examined, and idCode is reset for each one
				// so a background group never overwrites a bitmap slot.
				foreach(RenderingNode node in _graphicsRoot.ChildNodesList)
				{
					idCode = -1;
					if(node is SvgG)
					{
						switch((node as SvgG).Attributes.ID)
						{
							case _idNormal:
								idCode = 0;
								break;
							case _idModified: 
								idCode = 1;
								break;
							case _idUnmodified:
								idCode = 2;
								break;
							case _idActiveBckg:
								_activeItemBckg = (node as SvgG).Attributes.FillPaintServer.GetBrush((node as SvgG).GetGraphicsPath());
								break;
							case _idNcBckg:
								_ncBckg = (node as SvgG).Attributes.FillPaintServer.GetBrush((node as SvgG).GetGraphicsPath());
								break;
							default:
								break;
						}

						if(idCode > -1)
						{
							(node as SvgG).SetAttribute("display", "inline");
							// Each state bitmap is rendered at the current control size, so
							// OnSizeChanged must call this method again after rescaling.
							_imgList[idCode] = BitmapManager.Instance.RenderNoSourceCopy(
								node, 
								new Size(Width, Height));
						}
					}
				}
			}
		}

		private void TuneNCSize()
		{
			if(_graphicsRoot != null && _graphicsRoot is SvgG)
			{
				float svgWidth = (_graphicsRoot as SvgG).Attributes.Width;
				float svgHeight = (_graphicsRoot as SvgG).Attributes.Height;
				
				// Scale factors map the SVG size onto the control size; for example, an SVG of
				// 200x400 on a 100x400 control gives ScaleX 0.5 and ScaleY 1.
				float scaleX = Width / svgWidth;
				float scaleY = Height / svgHeight;
				(_graphicsRoot as SvgG).ScaleX = scaleX;
				(_graphicsRoot as SvgG).ScaleY = scaleY;
				
				(_graphicsRoot as SvgG).Attributes.ViewBox = RectangleF.Empty;
			}
		}
		#endregion
		#region Protected Methods
		/// <summary>
		/// Up and Down change the selection right here and then return true; every other key is
		/// passed to the base class. Moving starts from SelectedIndex, so Down with nothing
		/// selected picks item 0, and Up with nothing selected gives -2, which is out of range and
		/// ignored.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			bool retval = true;
			int index;
			switch (keyData) 
			{
				case Keys.Up:
					index = SelectedIndex - 1;
					break;
				case Keys.Down:
					index = SelectedIndex + 1;
					break;
				default:
					retval = base.IsInputKey (keyData);
					return retval;
			}
			// Handle selections
			if((index < 0) || (index > (_items.Count-1)))
				return retval;
			if(_ctrlPressed && _allowMultiSelect)
			{
				// Potentialy MultiSelection
				if(_selectedItemIndices.Contains(index))
				{
					RemoveSelectedItem(index);
				}
				else
				{
					AddSelectedItem(index);
				}
			}
			else
			{
				// Choosing the item that is already the only selection changes nothing, and no
				// event is raised.
				if(_selectedItemIndices.Contains(index) && (_selectedItemIndices.Count == 1)) return retval;
				_selectedItemIndices.Clear();
				_selectedItems.Clear();
				AddSelectedItem(index);		
			}
			Invalidate();
			return retval;
		}

		/// <summary>
		/// The tree is rescaled before the bitmaps are re-rendered, so the bitmaps match the new
		/// size.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			TuneNCSize();
			RenderNavControl();
			base.OnSizeChanged (e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint (pe);
			Graphics g = pe.Graphics;
			Rectangle r = new Rectangle();
			Point ptTranslate = AutoScrollPosition;
			int itemTop = ptTranslate.Y;
			Brush br;
			if( _ncBckg == null)
			{
				br = new System.Drawing.SolidBrush(BackColor);
			}
			else
			{
				// The cached brush is cloned so that the using block disposes only the copy and
				// _ncBckg stays usable.
				br = (Brush)_ncBckg.Clone();
			}

			using(br)
			{
				g.FillRectangle(br, ClientRectangle);
			}

			_itemHeights.Clear();
			for(int i=0; i<_items.Count; ++i)
			{
				// Measure
				MeasureItemEventArgs measureEvent = new MeasureItemEventArgs(g, i);
				// OnMeasureItem appends one height per call; it never returns early inside this
				// loop, so _itemHeights[i] exists on the next line.
				OnMeasureItem(measureEvent);

				r.Location = new Point(0, itemTop);
				r.Size = new Size(ClientRectangle.Right, (int)_itemHeights[i]);
				DrawItemState state = _selectedItemIndices.Contains(i)?DrawItemState.Selected:DrawItemState.Default;
				DrawItemEventArgs drawItemEvent = new DrawItemEventArgs (g, 
					Font, 
					r, 
					i, 
					state,
					ForeColor, 
					BackColor);
				OnDrawItem(drawItemEvent);
				itemTop += (int)_itemHeights[i];
			}
			// The scroll height equals the total of all item heights, because itemTop started at
			// the scroll offset.
			AutoScrollMinSize = new Size(Width-50, itemTop - ptTranslate.Y);
		}
		protected virtual void OnDrawItem(DrawItemEventArgs e)
		{
			Brush itemBrush = System.Drawing.SystemBrushes.ControlText;			
			int id = 0;
			if(_items.Count <= 0) return;
			if(e.Index < 0) return;
			// The modification state cast to int must be 0, 1 or 2 to index _imgList.
			id = (int)_items.GetModificationState(e.Index);
			if(_imgList[id] == null) return;
			int imgHeight = _imgList[id].Height;

			/// текст рисуется более жирным и с другим фоном при смене выделения
			Font fnt;
			Brush backBrush;
			if(((int)(e.State & DrawItemState.Selected)) == ((int)DrawItemState.Selected))
			{
				// The font's em size in points equals the image height in pixels, and the selected
				// item is drawn bold.
				fnt = new System.Drawing.Font(Font.FontFamily, imgHeight, System.Drawing.FontStyle.Bold);
				backBrush = _activeItemBckg;
			}
			else
			{
				fnt = new System.Drawing.Font(Font.FontFamily, imgHeight);
				backBrush = _ncBckg;
			}

			using(fnt)
			{
				int yOffset = 0;
				if(e.Bounds.Height > _imgList[id].Height)
				{ // Смещаем растр на нужную высоту
					// Centres the image vertically; for example, bounds 40 high and an image 24
					// high give an offset of 8.
					yOffset = (e.Bounds.Height - _imgList[id].Height) / 2;
				}

				if(backBrush != null)
				{
					e.Graphics.FillRectangle(backBrush, e.Bounds);
				}
				e.Graphics.DrawImage(_imgList[id], 
					new Point(e.Bounds.X, e.Bounds.Y + yOffset));
				// Text starts half a font height to the right of the item's left edge, at the
				// item's top.
				e.Graphics.DrawString((string)Items[e.Index], 
					fnt, 
					itemBrush, 
					new Point(e.Bounds.X + fnt.Height/2, e.Bounds.Y));

				e.DrawFocusRectangle ();

			}
		}
		protected virtual void OnMeasureItem(MeasureItemEventArgs e)
		{
			if(_items.Count <= 0) return;
			if(e.Index < 0) return;

			if(_imgList[0] != null)
			{
				// All items are measured against the normal-state bitmap, whatever their own
				// state.
				int imgWidth = _imgList[0].Width;
				int imgHeight = _imgList[0].Height;

				Font fnt;
				// Only the first selected index is measured bold, even when several items are
				// selected.
				if(e.Index == SelectedIndex)
				{
					fnt = new System.Drawing.Font(Font.FontFamily, imgHeight, System.Drawing.FontStyle.Bold);
				}
				else
				{
					fnt = new System.Drawing.Font(Font.FontFamily, imgHeight);
				}
				string itemText =(string) _items[e.Index];
				int vGap = 10;
				using(fnt)
				{
					SizeF s1 = e.Graphics.MeasureString(itemText, fnt);

					vGap = fnt.Height / 2;
					// The height is the larger of the text height and the image height; the width
					// adds the text, the image and a gap of half the font height.
					e.ItemHeight = Math.Max((int)s1.Height, imgHeight);
					e.ItemWidth = (int)s1.Width + imgWidth + vGap;
				}
			}
			// This runs even when no bitmap is loaded, so OnPaint still gets one entry per item.
			_itemHeights.Add(e.ItemHeight);
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			// Takes focus so that the key handlers receive the arrows and Ctrl that follow.
			Focus();
			if(e.Button == MouseButtons.Left)
			{
				int itemIndex = ItemHitTest(e.X, e.Y);
				if(itemIndex < 0) return;
				if(_ctrlPressed && _allowMultiSelect)
				{
					// Potentialy MultiSelection
					if(_selectedItemIndices.Contains(itemIndex))
					{
						RemoveSelectedItem(itemIndex);
					}
					else
					{
						AddSelectedItem(itemIndex);
					}
				}
				else
				{
					// Clicking the only selected item returns early, so neither an event nor a
					// redraw happens.
					if(_selectedItemIndices.Contains(itemIndex) && (_selectedItemIndices.Count == 1)) return;
					_selectedItemIndices.Clear();
					_selectedItems.Clear();
					AddSelectedItem(itemIndex);		
				}
				Invalidate();
			}
		}
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);
			// Ctrl state is tracked from key events, so a click or arrow press sees whether Ctrl
			// was down at the last key event.
			_ctrlPressed = e.Control;
		}
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp (e);
			_ctrlPressed = e.Control;
		}
		#region Event Generation
		protected virtual void OnSelectedIndexChanged(System.EventArgs e)
		{
			// Invokes the delegates :
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, e);
		}
		#endregion
		#endregion
		#region Public Properties
		[System.ComponentModel.Category("Data")]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("Path to the SVG file with button face description")]
		public string SVGSource
		{
			get
			{
				return _svgPath;
			}
			set
			{
				_svgPath = value;
				OnParentChanged(null);
				// GetRenderer creates the renderer if needed, so a load is skipped only for an
				// empty path.
				if(GetRenderer() != null && !string.IsNullOrEmpty(_svgPath))
				{
					SvgDocument svgDoc = new SvgDocument(null);

					svgDoc.Load (_svgPath);
					svgDoc.Static = true;

					if(svgDoc.RootElement != null)
					{
						// The root of the built tree is used as an SvgG; its Width and Height
						// become the control size, and its view box is cleared.
						_graphicsRoot = _renderer.BuildTreeFromDOM(svgDoc);
						float svgWidth = (_graphicsRoot as SvgG).Attributes.Width;
						float svgHeight = (_graphicsRoot as SvgG).Attributes.Height;
						(_graphicsRoot as SvgG).Attributes.ViewBox = RectangleF.Empty;
						// Changing Size goes through OnSizeChanged, which rescales and re-renders;
						// the call that follows renders once more in any case.
						Size = new Size((int)svgWidth, (int)svgHeight);
						RenderNavControl();
					}

					// The DOM is released once the rendering tree has been built from it.
					svgDoc.RemoveAll();
					svgDoc = null;
				}
			}
		}
		public NavControlItemCollection Items
		{
			get 
			{
				return _items;
			}
		}

		public void SetRenderer(GdiRenderer renderer)
		{
			_renderer = renderer;
			// Bitmaps and brushes are rebuilt with the new renderer, but the scale is not
			// recomputed here.
			RenderNavControl();
		}
		public GdiRenderer GetRenderer()
		{
			if(_renderer == null)
			{
				_renderer = new GdiRenderer();
			}
			return _renderer;
		}

		public RenderingNode GraphicsRoot
		{
			get
			{
				return _graphicsRoot;
			}
			set
			{
				_graphicsRoot = value;
				// Replacing the root re-renders the bitmaps without rescaling; rescaling happens
				// on the next size change.
				RenderNavControl();
			}
		}

		public Object SelectedItem
		{
			get
			{
				if(_selectedItems.Count > 0)
				{
					// The first entry is the earliest selection still held, because additions are
					// appended.
					return _selectedItems[0];
				}
				else
				{
					return null;
				}
			
			}
			set
			{
				// A value not found in Items is ignored and leaves the selection unchanged.
				int index =_items.IndexOf(value);
				if(index >=0 )
				{
					_selectedItemIndices.Clear();
					_selectedItems.Clear();
					AddSelectedItem(index);		
				}
			}
		}
		public ArrayList SelectedItems
		{
			get
			{
				// Returns the live list; changing it directly raises no event and breaks its
				// pairing with SelectedItemIndices.
				return _selectedItems;
			}
		}
		public int SelectedIndex
		{
			get
			{
				if(_selectedItemIndices.Count > 0)
				{
					return (int)_selectedItemIndices[0];
				}
				else
				{
					return -1;
				}
			}
			set
			{
				// -1 clears the selection through AddSelectedItem; values outside -1 to Count-1
				// are ignored.
				if((value < _items.Count) && (value >= -1))
				{
					_selectedItemIndices.Clear();
					_selectedItems.Clear();
					AddSelectedItem(value);
				}
			}
		}
		public ArrayList SelectedItemIndices
		{
			get
			{
				// Returns the live list of boxed ints; changes made through it raise no event.
				return _selectedItemIndices;
			}
		}
		#endregion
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
			components = new System.ComponentModel.Container();
		}
#endregion
	}
}

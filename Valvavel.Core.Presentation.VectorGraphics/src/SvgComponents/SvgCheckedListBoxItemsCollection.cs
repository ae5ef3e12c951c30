namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
	using System;
    using System.Collections.Generic;

    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;

	/// <summary>
	/// Collection of the SVG check box items of a SvgCheckedListBox.
	/// </summary>
	public class SvgCheckedListBoxItemsCollection : List<SvgCheckBox>
	{

        #region methods

        /// <summary>
        /// Adds the specified object.
        /// </summary>
        /// <param name="item">The object.</param>
        public void Add(Object item)
		{
			SvgCheckBox _item;
			// A string is wrapped in a new check box. Any other object must be an SvgCheckBox, or
			// the cast yields null and initObject throws.
			if (item is String)
			{
				_item = new SvgCheckBox();
				_item.Text = (item as String);
			}
			else
			{
				_item = (item as SvgCheckBox);
			}
			// Parent, renderer and path are applied once, at add time. SetParent, SetRenderer and
			// SetSvgPath must be called before items are added, and later changes leave existing
			// items unchanged.
			initObject( ref _item);
            // Only the size of the last added item is remembered.
            this.m_sizeCheckBox = _item.Size;
            // The check state list stays index-aligned with the items. The stored state is a
            // snapshot: CheckedChanged does not update it, only SetItemState does.
            this.m_itemsStates.Add(_item.CheckState);
			base.Add(_item);
		}
		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="items">The items.</param>
        public void AddRange(Object[] items)
		{
			// Unlike Add, strings are not wrapped here, so every element must be an SvgCheckBox.
			foreach (Object itm in items)
			{
                SvgCheckBox _item = itm as SvgCheckBox;
				initObject( ref _item);
				base.Add(itm as SvgCheckBox);
                this.m_itemsStates.Add((itm as SvgCheckBox).CheckState);
                this.m_sizeCheckBox = (itm as SvgCheckBox).Size;

			}
		}
		/// <summary>
		/// Removes all elements from the System.Collections.List`1.
		/// </summary>
		public void Clear()
		{
			// Each box is detached from the parent control before the lists are emptied.
			for( int i =0; i< base.Count;i++)
			{
				base[i].Parent = null;
			}
            base.Clear();
            this.m_itemsStates.Clear();
		}

		/// <summary>
		/// Inserts the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="item">The item.</param>
		public void Insert( int index , Object item)
		{
			SvgCheckBox _item;
			if (item is String)
			{
				_item = new SvgCheckBox();
				_item.Text = (item as String);
			}
			else
			{
				_item = (item as SvgCheckBox);
			}
			initObject( ref _item);
            this.m_sizeCheckBox = _item.Size;

            this.m_itemsStates.Insert(index, _item.CheckState);
			base.Insert(index,_item);
		}

		/// <summary>
		/// Removes the specified value.
		/// </summary>
		/// <param name="value">The value.</param>
		public void Remove(Object value)
		{
            // The value must be in the collection. Otherwise the index is -1 and RemoveAt throws
            // before anything changes.
            int index = this.IndexOf(value as SvgCheckBox);
            this.m_itemsStates.RemoveAt(index);

			base[base.IndexOf(value as SvgCheckBox)].Parent = null;
			base.Remove(value as SvgCheckBox);
		}

		/// <summary>
		/// Removes the element at the specified index of the System.Collections.List`1.
		/// </summary>
		/// <param name="index">The zero-based index of the element to remove.</param>
		public void RemoveAt( int index )
		{
			base[index].Parent = null;
			base.RemoveAt( index );
            this.m_itemsStates.RemoveAt(index);
		}
		/// <summary>
		/// Sets the parent.
		/// </summary>
		/// <param name="parent">The parent.</param>
		public void SetParent( SvgCheckedListBox parent)
		{
			this.m_parent = parent;
		}

		/// <summary>
		/// Sets the renderer.
		/// </summary>
		/// <param name="renderer">The renderer.</param>
		public void SetRenderer( GdiRenderer renderer)
		{
			this.m_renderer = renderer;
		}
		/// <summary>
		/// Sets the svg path.
		/// </summary>
		/// <param name="path">The path.</param>
		public void SetSvgPath(string path)
		{
			this.m_svgPath = path;
		}

        /// <summary>
        /// Change the item's check state
        /// </summary>
        /// <param name="index"></param>
        /// <param name="state"></param>
        public void SetItemState(int index, System.Windows.Forms.CheckState state)
        {
            // An index at or past the end is ignored, and a negative index throws.
            if (index < this.m_itemsStates.Count)
            {
                this.m_itemsStates[index] = state;
            }
        }

        /// <summary>
        /// Get the item's check state
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public System.Windows.Forms.CheckState GetItemState(int index)
        {
            if (index < this.m_itemsStates.Count)
            {
                return this.m_itemsStates[index];
            }
            // Indices past the end read as Unchecked.
            return System.Windows.Forms.CheckState.Unchecked;
        }

        public System.Drawing.Size GetSizeCheckBox()
        {
            return this.m_sizeCheckBox;
        }

        /// <summary>
        /// Inits the object.
        /// </summary>
        /// <param name="item">The item.</param>
        private void initObject( ref SvgCheckBox item)
		{
			// Setting Parent places the check box among the parent's controls. The renderer is set
			// before SVGSource because the source setter loads only when a renderer is present.
			item.Parent = this.m_parent;
			item.SetRenderer( this.m_renderer );
			item.SVGSource =this.m_svgPath;
			// Adding the same box twice attaches the handler twice, so each change is reported
			// twice.
			item.CheckedChanged += new EventHandler(itemCheckBox_CheckedChanged);
		}

        #endregion

        #region handling events

        private void itemCheckBox_CheckedChanged(object source, EventArgs e)
        {
            if (ItemsStateChanged != null)
            {
                // The sender is the collection, and the arguments carry the changed check box.
                ItemsStateChanged(this, new SvgCheckedListCheckedChangedEventArgs(source as SvgCheckBox));
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Occurs when the check state of an item has changed.
        /// </summary>
        public event EventHandler<SvgCheckedListCheckedChangedEventArgs> ItemsStateChanged;

        #endregion

        # region private members

        /// <summary>
		/// the SvgCheckedListBox to which the collection belongs
		/// </summary>
		private SvgCheckedListBox m_parent;

		/// <summary>
		/// svg Renderer
		/// </summary>
		private GdiRenderer m_renderer;

		/// <summary>
		/// path to svg file (the same for each item in the collection)
		/// </summary>
		private string m_svgPath;

        /// <summary>
        /// List of check states
        /// </summary>
        private List<System.Windows.Forms.CheckState> m_itemsStates = new List<System.Windows.Forms.CheckState>();

        /// <summary>
        /// size of control
        /// </summary>
        private System.Drawing.Size m_sizeCheckBox = new System.Drawing.Size(0,0);
		 #endregion

	}
}

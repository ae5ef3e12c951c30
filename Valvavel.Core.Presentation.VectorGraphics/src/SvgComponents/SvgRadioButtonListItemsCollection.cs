using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Size = System.Drawing.Size;


namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    /// <summary>
    /// Collection of <see cref="SvgRadioButton"/> items  
    /// </summary>
    public class SvgRadioButtonListItemsCollection : List<SvgRadioButton>
    {

        #region Variables
        
        /// <summary>
        /// Parent, renderer and SVG path are copied onto each item only when it is added or
        /// inserted. Changing them later does not touch items already in the list.
        /// </summary>
        private SvgRadioButtonList m_parent;
        
        private GdiRenderer m_renderer;

        private Size m_sizeRadioButton = new Size(0, 0);

        private string m_svgPath;
  
        #endregion

        #region Events
       
        /// <summary>
        /// Occurs when some item changes <see cref="SvgRadioButton.Checked"/> property and return link to changed item
        /// </summary>
        public event EventHandler<SvgRadioListCheckedChangedEventArgs> ItemsStateChanged;


        #endregion
       

        #region Methods and function

        /// <summary>
        /// Add item to the end of collection
        /// </summary>
        /// <param name="item"><see cref="SvgRadioButton"/>, <see cref="string"/></param>
        public new void Add(object item)
        {
            // Accepts either a string, which becomes the Text of a new SvgRadioButton, or an
            // SvgRadioButton. Any other value ends up null, and InitObject throws on it.
            SvgRadioButton temp;
             
            var stringItem = item as string;
            
            if (stringItem != null)
            {
                temp = new SvgRadioButton();
                temp.Text = stringItem;
            }
            else
            {
                temp = item as SvgRadioButton;
            }
            
            InitObject(ref temp);
            
            base.Add(temp);
        }


        /// <summary>
        /// Add collection of items to the collection
        /// </summary>
        /// <param name="items">Items to adding</param>
        public void AddRange(object[] items)
        {
            // Unlike Add, strings are not wrapped here, so every element must already be an
            // SvgRadioButton.
            foreach (var itemObject in items)
            {

                var item = itemObject as SvgRadioButton;

                InitObject(ref item);
                
                base.Add(item);
            }
        }


        /// <summary>
        /// Removes all elements from the collection
        /// </summary>
        public new void Clear()
        {
            // Parents are detached while the items are still reachable, before the list is
            // emptied.
            for (int i = 0; i < Count; i++)
            {
                this[i].Parent = null;

            }
            base.Clear();
        }

        /// <summary>
        /// Insert item into the collection
        /// </summary>
        /// <param name="index">An index</param>
        /// <param name="item">An item to insert</param>
        public new void Insert(int index, object item)
        {
            SvgRadioButton temp;

            var stringItem = item as string;

            if (stringItem != null)
            {
                temp = new SvgRadioButton();
                temp.Text = stringItem;
            }
            else
            {
                temp = item as SvgRadioButton;
            }

            InitObject(ref temp);

            base.Insert(index, temp);
        
        }


        /// <summary>
        /// Removes first occurrence of item
        /// </summary>
        /// <param name="value">Item to remove</param>
        public new void Remove(object value)
        {
            var temp = value as SvgRadioButton;

            // The item must be in the collection; otherwise IndexOf returns -1 and the indexer
            // throws ArgumentOutOfRangeException.
            var index = IndexOf(temp);

            this[index].Parent = null;
            
            base.Remove(value as SvgRadioButton);
        }

        /// <summary>
        /// Removes item with specified index
        /// </summary>
        /// <param name="index">Index of element to remove</param>
        public new void RemoveAt(int index)
        {
            this[index].Parent = null;           
            base.RemoveAt(index);
   
        }

        /// <summary>
        /// Keeps whichever size an item reported last. It stays 0 x 0 until some item raises
        /// SvgSetSize.
        /// </summary>
        private void SvgRadioButtonListItemsCollection_SetSize(object sender, EventArgs e)
        {
            m_sizeRadioButton = (sender as SvgRadioButton).Size;
        }

        public void SetParent(SvgRadioButtonList parent)
        {
            m_parent = parent;
        }

        public void SetRenderer(GdiRenderer renderer)
        {
            m_renderer = renderer;
        }

        public void SetSvgPath(string path)
        {
            m_svgPath = path;
        }

        public Size GetSizeRadioButton()
        {
            return m_sizeRadioButton;
        }

        #endregion
       

        #region Supporting methods and function

        /// <summary>
        /// Runs for every item entering the list, so each item reports its size and check changes
        /// back here.
        /// </summary>
        private void InitObject(ref SvgRadioButton item)
        {
            item.Parent = m_parent;
            item.SetRenderer(m_renderer);
            item.SvgSetSize += SvgRadioButtonListItemsCollection_SetSize;
            item.SVGSource = m_svgPath;
            item.CheckedChanged += itemRadioButton_CheckedChanged;
        }

        /// <summary>
        /// Re-raises an item's check change from the collection, passing the changed item as the
        /// event data.
        /// </summary>
        void itemRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (ItemsStateChanged != null)
            {
                ItemsStateChanged(this, new SvgRadioListCheckedChangedEventArgs(sender as SvgRadioButton));
            }
        }
 

        #endregion
    }


}

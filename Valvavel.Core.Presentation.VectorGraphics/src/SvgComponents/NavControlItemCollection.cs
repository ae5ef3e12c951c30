/*
 * Stores items in the base ArrayList and keeps a second list that holds one integer state per item
 * at the same index. Add, AddRange, Insert, Remove, RemoveAt and Clear change both lists together,
 * and Count reads the state list. States are set and read by index as ItemStates values.
 */
using System;
using System.Collections;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    public class NavControlItemCollection : ArrayList
    {
        private ArrayList _itemsStateList = new ArrayList();

        public NavControlItemCollection()
            : base()
        { }

        public Int32 Add(Object item)
        {
            // A new item's state starts as 0.
            _itemsStateList.Add(0);
            return base.Add(item);
        }
        public void AddRange(Object[] items)
        {
            base.AddRange(items);
            for (Int32 i = 0; i < items.Length; i++)
            {
                _itemsStateList.Add(0);
            }
        }
        public override void Clear()
        {
            base.Clear();
            _itemsStateList.Clear();
        }
        public void Insert(Int32 index, Object item)
        {
            base.Insert(index, item);
            _itemsStateList.Insert(index, 0);
        }
        public void Remove(Object value)
        {
            // The index is taken before removal, because afterwards the first match is gone; -1
            // means not found and leaves the states unchanged.
            Int32 idx = base.IndexOf(value);
            base.Remove(value);
            if (idx >= 0)
                _itemsStateList.RemoveAt(idx);
        }
        public void RemoveAt(Int32 index)
        {
            base.RemoveAt(index);
            _itemsStateList.RemoveAt(index);
        }
        public Int32 Count
        {
            get
            {
                return _itemsStateList.Count;
            }
        }
        public void SetModificationState(Int32 index, ItemStates state)
        {
            // An out-of-range index is ignored here, and reading one returns ItemStates.Normal.
            if (_itemsStateList.Count > index && index >= 0)
            {
                _itemsStateList[index] = (Int32)state;
            }
        }
        public ItemStates GetModificationState(Int32 index)
        {
            if (_itemsStateList.Count > index && index >= 0)
            {
                return (ItemStates)_itemsStateList[index];
            }
            return ItemStates.Normal;
        }
    }
}

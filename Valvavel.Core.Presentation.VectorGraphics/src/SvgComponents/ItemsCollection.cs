/*
 * Wraps ArrayList so that adding, inserting, removing or clearing items raises
 * ItemsCollectionChanged after the base list has changed. Only Clear overrides; the others hide
 * with new, so calls made through an ArrayList reference skip the event.
 */
using System;
using System.Collections;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
	public class ItemsCollection:ArrayList
	{
		public event EventHandler ItemsCollectionChanged;
		
		public ItemsCollection():base()
		{
		}

	
		protected virtual void OnItemsCollectionChanged(EventArgs e)
		{
			// The event is null until a handler subscribes.
			if(ItemsCollectionChanged!=null)
				ItemsCollectionChanged(this,e);
		}
		public new int Add(Object item)
		{
			int index=base.Add(item);
			OnItemsCollectionChanged(new EventArgs());
			return index;
		}
		public new void AddRange(Object[] items)
		{
			base.AddRange(items);	
			OnItemsCollectionChanged(new EventArgs());
			
		}
		public override void Clear()
		{
			base.Clear();
			OnItemsCollectionChanged(new EventArgs());
			
		}


		public new void Insert(int index, Object item)
		{
			base.Insert(index,item);
			OnItemsCollectionChanged(new EventArgs());
		}



		public new void Remove(Object value)
		{
			// The event fires even when the value was not found and nothing was removed.
			base.Remove(value);
			OnItemsCollectionChanged(new EventArgs());
		}

		public new void RemoveAt(int index)
		{
			base.RemoveAt(index);
			OnItemsCollectionChanged(new EventArgs());
		}
	}
}

/*
 * Implements IMenuExtendable for the classic Windows Forms Menu and MenuItem classes. Here a
 * separator is an ordinary MenuItem whose text is "-", and each item's Tag holds its configured ID
 * for slot lookups. Every handle passed in must be a Menu or MenuItem, or SafeCast throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.Fragments
{
    public class WindowsFormsMenuExtender : IMenuExtendable
    {
        #region IMenuExtendable Members

       /// <summary>
       /// Unlike the ToolStrip version, no icon is set, and the shortcut goes through
       /// StringToShortcut, so a key combination with no Shortcut value throws
       /// ApplicationException. A non-negative index inserts at that position; a negative index
       /// appends.
       /// </summary>
       public object AddMenuItem(object menuHandle, Valvavel.Core.Components.Fragments.Config.MenuItem menuItem, int tsiIdx)
        {
            Menu menu = SafeCast<Menu>(menuHandle);
            MenuItem newHandle = new MenuItem();

            if (menuItem.Seperator)
            {
                newHandle.Text = "-";
            }
            else
            {
                newHandle.Text = menuItem.Text;
            }
            newHandle.Tag = menuItem.ID;
            newHandle.Visible = menuItem.Visible;
            newHandle.Shortcut = Util.StringToShortcut(menuItem.Shortcut);
            
            if (tsiIdx >= 0)
            {
                menu.MenuItems.Add(tsiIdx, newHandle);
            }
            else
            {
                menu.MenuItems.Add(newHandle);               
            }
           
            return newHandle;
        }

        public bool WireEvent(object menuHandle, string eventName, EventHandler handler)
        {
            if (menuHandle == null)
            {
                throw new ArgumentNullException("menuHandle");
            }
            
            // Looks up a public event by name on the handle's runtime type; false means the type
            // has no such event.
            System.Reflection.EventInfo ei = menuHandle.GetType().GetEvent(eventName);

            if (ei != null)
            {
                ei.AddEventHandler(menuHandle, handler);

                return true;
            }
            
            return false;
        }

        public object[] GetChildHandles(object menuHandle)
        {
            Menu.MenuItemCollection c = SafeCast<Menu>(menuHandle).MenuItems;
            object[] toReturn = new object[c.Count];
            c.CopyTo(toReturn, 0);

            return toReturn;
        }

        public string GetTag(object menuHandle)
        {
            MenuItem mi = SafeCast<MenuItem>(menuHandle);
            if (mi.Tag == null) return null;
            return mi.Tag.ToString();
        }

        public bool IsSeperator(object menuHandle)
        {
            // Any item whose text is exactly "-" counts, whether or not it was configured as a
            // separator.
            MenuItem mi = SafeCast<MenuItem>(menuHandle);

            return (mi.Text == "-");
        }

        public void RemoveChildByIndex(object menuHandle, int index)
        {
            SafeCast<Menu>(menuHandle).MenuItems.RemoveAt(index);
        }

         public bool IsVisible(object menuHandle)
        {
            return SafeCast<MenuItem>(menuHandle).Visible;
        }
 
        public int GetIndex(object menuHandle)
        {
            // Position within the parent's item list, used by MenuExtender as the insert index.
            return SafeCast<MenuItem>(menuHandle).Index;
        }
       
        #endregion

        /// <summary>
        /// A handle of the wrong type and a null handle both report ArgumentNullException.
        /// </summary>
        private T SafeCast<T>(object menuHandle) where T : class
        {
            T menu = menuHandle as T;
            if (menu == null)
                throw new ArgumentNullException("menuHandle");
            return menu;
        }
    }
}

/*
 * Implements IMenuExtendable for Windows Forms ToolStrip menus, so MenuExtender can build and tidy
 * menus without knowing the toolkit. Handles are ToolStrip controls and ToolStripItem objects, and
 * GetTSICollection maps a handle to the item list it owns: a strip's Items or a menu item's
 * DropDownItems. Each item's Tag holds its configured ID, which is what slot lookups compare
 * against.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.Fragments
{
    public class ToolStripMenuExtender : IMenuExtendable
    {
        #region IMenuExtendable Members       

        /// <summary>
        /// Separators get no icon or shortcut; other items get an icon only when an Icon name was
        /// configured, using the IconData that MenuExtender resolved. An index of zero or more
        /// inserts before that position, and a negative index appends.
        /// </summary>
        public object AddMenuItem(object menuHandle, Valvavel.Core.Components.Fragments.Config.MenuItem menuItem, int tsiIdx)
        {
            if (menuItem == null)
            {
                throw new ArgumentNullException("menuItem");
            }

            ToolStripItem newHandle = null;
  
            if (menuItem.Seperator)
            {
                newHandle = new ToolStripSeparator();
            }
            else
            {
                ToolStripMenuItem tsMenuItem = new ToolStripMenuItem();
                if(menuItem.Icon != null && menuItem.Icon.Length > 0)
                {
                    tsMenuItem.Image = menuItem.IconData as System.Drawing.Image;
                }
                // A shortcut string that names no Keys value throws ApplicationException from
                // Util.
                tsMenuItem.ShortcutKeys = Util.StringToKeys(menuItem.Shortcut);
                newHandle = tsMenuItem;
            }
            newHandle.Text = menuItem.Text;
            newHandle.Tag = menuItem.ID;
            newHandle.Visible = menuItem.Visible;

            ToolStripItemCollection tsic = GetTSICollection(menuHandle);

             if (tsiIdx >= 0)
             {
                 tsic.Insert(tsiIdx, newHandle);
             }
             else
             {
                 tsic.Add(newHandle);                 
             }

            return newHandle;
        }

        public bool WireEvent(object menuHandle, string eventName, System.EventHandler handler)
        {
            if (menuHandle == null)
            {
                throw new ArgumentNullException("menuHandle");
            }
            
            // Looks up a public event by name on the handle's runtime type, e.g. "Click"; false
            // tells the caller the name is unknown.
            System.Reflection.EventInfo ei = menuHandle.GetType().GetEvent(eventName);

            if (ei != null)
            {
                ei.AddEventHandler(menuHandle, handler);

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Returns null for a plain item with no drop-down, such as a separator, which MenuExtender
        /// treats as having no children.
        /// </summary>
        public object[] GetChildHandles(object menuHandle)
        {
            ToolStripItemCollection c = GetTSICollection(menuHandle);
            if (null != c)
            {
                object[] toReturn = new object[c.Count];
                c.CopyTo(toReturn, 0);

                return toReturn;
            }
            return null;

        }

        public string GetTag(object menuHandle)
        {
            ToolStripItem mi = SafeCast<ToolStripItem>(menuHandle);
            if (mi.Tag == null) return null;
            return mi.Tag.ToString();
        }

        public bool IsSeperator(object menuHandle)
        {
            return (menuHandle as ToolStripSeparator) != null;
        }

        public void RemoveChildByIndex(object menuHandle, int index)
        {
            GetTSICollection(menuHandle).RemoveAt(index);
        }

        public bool IsVisible(object menuHandle)
        {
            // Available reports the item's own visibility setting, whereas Visible also turns
            // false while the owning strip is not shown.
            return SafeCast<ToolStripItem>(menuHandle).Available;
        }

        public int GetIndex(object menuHandle)
        {
            ToolStripItem tsi = SafeCast<ToolStripItem>(menuHandle);
            // Position in the owning strip's item list, used by MenuExtender as the insert index
            // so the new item lands just before this one.
            return tsi.Owner.Items.IndexOf(tsi);
        }

        #endregion

        /// <summary>
        /// Tests ToolStrip first, then ToolStripMenuItem, then any other ToolStripItem; the loop
        /// runs once, since each branch breaks, returns or throws. Null and non-ToolStrip objects
        /// throw ArgumentException.
        /// </summary>
        private static ToolStripItemCollection GetTSICollection(object menuHandle)
        {
            ToolStripItemCollection tsic = null;

            while (true)
            {
                ToolStrip ts = menuHandle as ToolStrip;
                ToolStripMenuItem tsmi = menuHandle as ToolStripMenuItem;
                ToolStripItem tsi = menuHandle as ToolStripItem;

                if (ts != null)
                {
                    tsic = ts.Items;
                    break;
                }
                else
                    if (tsmi != null)
                {
                    tsic = tsmi.DropDownItems;
                    break;
                }
                else
                    if(tsi != null)
                {
                    return null;
                }
                
                throw new ArgumentException("Only ToolStripMenus supported!");
            }
            return tsic;
        }

        /// <summary>
        /// A handle of the wrong type and a null handle both surface as ArgumentNullException
        /// naming menuHandle.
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

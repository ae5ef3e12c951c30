/*
 * Builds a menu at runtime from menu extensions registered against an extension point, going
 * through an IMenuExtendable callback that hides the concrete menu toolkit. ExtendMainMenu
 * collects the items of every extender, numbers them per extension and fills in inherited slot
 * priorities, sorts them, then inserts them in repeated passes. AddMenuItem walks the dotted path
 * with FindSlot and signals a parent or slot that is not yet present by KeyNotFoundException, so
 * that item is retried after others have been added. Once all items are placed, PrettyFormat
 * tidies separators recursively; text and icons written in braces are looked up as fragment
 * resources.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Valvavel.Core.Components.Fragments.Config;
using Valvavel.Core.Common;
using Valvavel.Core.Common.Fragments;


namespace Valvavel.Core.Presentation.Fragments
{
    public class MenuExtender
    {
        /// <summary>
        /// Kernel used to look up the fragment registry and to build the handlers for configured
        /// menu events.
        /// </summary>
        private Kernel _mKernel;

        protected Kernel MKernel
        {
            get { return _mKernel; }
            set { _mKernel = value; }
        }

        public MenuExtender(Kernel kernel)
        {
            MKernel = kernel;
        }

        public void ExtendMainMenu(object mainMenuHandle, IMenuExtendable callback)
        {
            // Uses the default extension point id for the main menu.
            ExtendMainMenu(mainMenuHandle, "Tallatix.Menu.Main", callback);
        }

        /// <summary>
        /// Throws when a whole pass adds none of the pending items, so an item whose slot never
        /// appears ends in an Exception instead of an endless loop.
        /// </summary>
        public void ExtendMainMenu(object mainMenuHandle, string extensionPointId, IMenuExtendable callback)
        {
            if (mainMenuHandle == null)
                throw new ArgumentNullException("mainMenuHandle");
            if (extensionPointId == null)
                throw new ArgumentNullException("extensionPointId");
            if (callback == null)
                throw new ArgumentNullException("callback");

            List<MenuItem> toResolve = new List<MenuItem>();
            foreach (MenuExtension me in (MKernel["DynamicFragments.Registry"] as IRegistry).GetExtensionPoint(extensionPointId).Extenders)
            {
                // Position and inherited priority restart for each extension, so PositionInFile is
                // the index within that extension's own item list.
                int countInFile = 0;
                int curPriority = 0;
                foreach (MenuItem mi in me.MenuItems)
                {
                    mi.MenuExtension = me;
                    mi.PositionInFile = countInFile++;
                    // An item marked BequeathSlotPriority sets the priority handed down to later
                    // items of the same extension, and items left at the default -1 take it.
                    // Example: priorities 5 (bequeathing), -1, -1 become 5, 5, 5, and an item with
                    // its own 2 keeps 2. Unset items before any bequeathing item get 0.
                    if (mi.BequeathSlotPriority == true)
                        curPriority = mi.SlotPriority;
                    if (mi.SlotPriority < 0)
                        mi.SlotPriority = curPriority;
                    toResolve.Add(mi);
                }
            }

            // With no items nothing is inserted and PrettyFormat is not run.
            if (toResolve.Count == 0) return;

            // sort globally, since there might be more than one MenuExtension with the same Menu GUID
            toResolve.Sort(CompareMenuItems);

            // copy into dynamical collection
            List<MenuItem> dynMi = new List<MenuItem>(toResolve);
            do
            {
                // Each pass tries every pending item in sorted order, so items added earlier in a
                // pass can supply the slots that later items in the same pass need.
                List<MenuItem> toResolveCopy = new List<MenuItem>(dynMi);
                dynMi.Clear();
                foreach (MenuItem mi in toResolveCopy)
                {
                    try
                    {
                        AddMenuItem(callback, mainMenuHandle, mi);
                    }
                    catch (KeyNotFoundException)
                    {
                        // try again in next run
                        dynMi.Add(mi);
                    }
                }

                if (dynMi.Count == toResolveCopy.Count)
                {
                    // no progress made
                    throw new Exception("Can't process all menu items, giving up.");
                }

            } while (dynMi.Count > 0);

            PrettyFormat(callback, mainMenuHandle);
        }

        public void PrettyFormat(IMenuExtendable callback, object menuHandle)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            object[] items = callback.GetChildHandles(menuHandle);
            // Leaf items give null or empty child lists (the ToolStrip callback returns null for
            // an item without a drop-down), which ends the recursion.
            if (items == null || items.Length == 0) return;
            bool hasSeenNonSeparator = false;
            // remove double seperators plus opening and closing seperators
            // Pass backwards, so we know if there are visible non-seperators after the seperator!
            for (int i = items.Length - 1; i >= 0; i--)
            {
                // Trace of the backward pass for [A, sep, sep, B, sep]: the trailing sep is
                // removed, B sets the flag, the sep above B is kept and clears the flag, the next
                // sep is removed, and A sets the flag again, giving [A, sep, B]. Invisible
                // non-separators do not set the flag. Removing at i while going backwards leaves
                // the lower indices still to be visited valid.
                if (callback.IsSeperator(items[i]))
                {
                    if (!hasSeenNonSeparator)
                    {
                        callback.RemoveChildByIndex(menuHandle, i);
                    }
                    else
                    {
                        hasSeenNonSeparator = false;
                    }
                }
                else if (callback.IsVisible(items[i]))
                {
                    hasSeenNonSeparator = true;
                }
            }

            // The first visible entry is removed if it is a separator. The children are read again
            // after the backward pass, so the index matches the current menu.
            object[] remaining = callback.GetChildHandles(menuHandle);
            for (int i = 0; i < remaining.Length; i++)
            {
                if (callback.IsVisible(remaining[i]))
                {
                    if (!callback.IsSeperator(remaining[i]))
                    {
                        break;
                    }
                    else
                    {
                        callback.RemoveChildByIndex(menuHandle, i);
                        break;
                    }
                }
            }

            // Recursion walks the snapshot taken before any removal, so every original child gets
            // a call, removed separators included; for separators the child list is empty or null
            // and the call returns at once.
            foreach (object child in items)
            {
                PrettyFormat(callback, child);
            }
        }

        /// <summary>
        /// Orders by Path (culture-sensitive string comparison), then SlotPriority descending, then
        /// extension order from MenuExtension.CompareTo, then position within the extension. For
        /// [END] and named slots the insertion order is the display order; for [BEGIN] each item
        /// goes to index 0, so the item added last ends up first.
        /// </summary>
        private static int CompareMenuItems(MenuItem x, MenuItem y)
        {
            int retval = x.Path.CompareTo(y.Path);
            if (retval == 0)
            {
                // Negating the comparison puts the higher priority first, e.g. 10 sorts before 3.
                retval = -x.SlotPriority.CompareTo(y.SlotPriority);
                if (retval == 0)
                {
                    retval = x.MenuExtension.CompareTo(y.MenuExtension);
                    if (retval == 0)
                    {
                        retval = x.PositionInFile.CompareTo(y.PositionInFile);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Adds a new menu item to the IMenuExtendable
        /// </summary>
        /// <param name="callback">The IMenuExtendable.</param>
        /// <param name="menuHandle">The IMenuExtendable's menu handle.</param>
        /// <param name="mInfo">The menu item to add.</param>
        private void AddMenuItem(IMenuExtendable callback, object menuHandle, MenuItem mInfo)
        {
            // Each segment must be bracketed, e.g. "[File].[Open]" descends into the item tagged
            // File and inserts before the item tagged Open; splitting on '.' means tags cannot
            // contain dots. An unbracketed segment throws InvalidOperationException, which the
            // retry loop does not catch.
            string[] path = mInfo.Path.Split('.');

            for (int i = 0; i < path.Length - 1; i++)
            {
                object nextMenuHandle = FindSlot(callback, menuHandle, path[i]);
                if (nextMenuHandle == null)
                {
                    throw new KeyNotFoundException("Menu path not found");
                }
                menuHandle = nextMenuHandle;
            }

            int tsiIdx;
            string iPath = path[path.Length - 1];
            string pathCheckPath = CheckIdentifier(iPath);
            // [BEGIN] and [END] are checked before any tag lookup, so they always mean index 0 and
            // append (-1); any other name gives the slot's index, so the new item lands just
            // before that slot.
            if ("BEGIN".Equals(pathCheckPath))
            {
                tsiIdx = 0;
            }
            else
            {
                if ("END".Equals(pathCheckPath))
                {
                    tsiIdx = -1;
                }
                else
                {
                    object oldMenuHandle = FindSlot(callback, menuHandle, iPath);
                    // If no item carries that tag yet, a KeyNotFoundException lets ExtendMainMenu
                    // retry this item in a later pass.
                    if (oldMenuHandle == null)
                        throw new KeyNotFoundException("Menu slot not found");
                    tsiIdx = callback.GetIndex(oldMenuHandle);
                }
            }

            // Icon and text are resolved into the MenuItem itself, so after insertion Text holds
            // the resolved string rather than the resource key.
            mInfo.IconData = ResolveResourceImage(mInfo.Icon, mInfo.MenuExtension.ContainingFragment);
            mInfo.Text = ResolveResourceText(mInfo.Text, mInfo.MenuExtension.ContainingFragment);
            object newMenuHandle = callback.AddMenuItem(menuHandle, mInfo, tsiIdx);
            foreach (Event e in mInfo.Events)
            {
                // Each configured Event is turned into a handler with the kernel; an event name
                // the new handle's type does not expose raises KeyNotFoundException.
                if (!callback.WireEvent(newMenuHandle, e.Name, Event.GetEventHandler(e, MKernel)))
                {
                    throw new KeyNotFoundException("No such event '" + e.Name + "'");
                }
            }

        }

        /// <summary>
        /// Finds the slot with a specific identifier.
        /// </summary>
        /// <param name="callback">The IMenuExtendable.</param>
        /// <param name="menuHandle">The source to be searched.</param>
        /// <param name="identifier">The identifier to search for.</param>
        private object FindSlot(IMenuExtendable callback, object menuHandle, string identifier)
        {
            // Brackets are stripped before comparing with tags, so "[File]" matches the item
            // tagged "File"; matching is exact and case-sensitive, and the first match in child
            // order is returned.
            identifier = CheckIdentifier(identifier);

            object[] items = callback.GetChildHandles(menuHandle);

            foreach (object i in items)
            {
                string tag = callback.GetTag(i);
                if (!string.IsNullOrEmpty(tag) && tag == identifier)
                {
                    return i;
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts only bracketed names with at least one character inside: "[Edit]" gives "Edit",
        /// while "[]" or "Edit" throw InvalidOperationException.
        /// </summary>
        private static string CheckIdentifier(string identifier)
        {
            if (identifier.Length < 3 || identifier[0] != '[' || identifier[identifier.Length - 1] != ']')
            {
                throw new InvalidOperationException("Only slot semantics supported!");
            }
            else
            {
                identifier = identifier.Substring(1, identifier.Length - 2);
            }
            return identifier;
        }

        /// <summary>
        /// Text of at least three characters in braces, e.g. "{MenuOpen}", is looked up as a
        /// fragment resource and a missing resource yields null text; anything else, including null
        /// and short strings, is returned unchanged.
        /// </summary>
        private static string ResolveResourceText(string identifier, FragmentDescription pd)
        {
            if (identifier == null || identifier.Length < 3) return identifier;
            if (identifier[0] == '{' && identifier[identifier.Length - 1] == '}')
            {
                identifier = identifier.Substring(1, identifier.Length - 2);
                object toReturn = ResourceLocator.FindResource(identifier, pd);
                if (toReturn != null)
                    return toReturn.ToString();
                else
                    return null;
            }
            else
            {
                return identifier;
            }
        }

        /// <summary>
        /// Null or short names give no image. A braced name resolves a fragment resource, turning
        /// an Icon into a bitmap and passing an Image through, with any other object giving null.
        /// An unbraced name is loaded as an image file path with Image.FromFile, which throws if
        /// the file cannot be read.
        /// </summary>
        private Image ResolveResourceImage(string identifier, Components.Fragments.Config.FragmentDescription pd)
        {
            if (identifier == null || identifier.Length < 3) return null;
            if (identifier[0] == '{' && identifier[identifier.Length - 1] == '}')
            {
                identifier = identifier.Substring(1, identifier.Length - 2);
                object o = ResourceLocator.FindResource(identifier, pd);
                System.Drawing.Icon i = o as System.Drawing.Icon;
                if (i != null)
                {
                    return i.ToBitmap();
                }
                return o as System.Drawing.Image;
            }
            return Image.FromFile(identifier);
        }
    }
}

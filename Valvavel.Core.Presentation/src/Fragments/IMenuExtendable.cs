/*
 * Lets callers extend a menu through opaque object handles: add an item at an index, wire a named
 * event, and list, inspect or remove child entries without depending on the menu's own types.
 */
using Valvavel.Core.Components.Fragments.Config;
using System;

namespace Valvavel.Core.Presentation.Fragments
{
    public interface IMenuExtendable
    {
        object AddMenuItem(object menuHandle, MenuItem menuItem, int tsiIdx);
        bool WireEvent(object menuHandle, string eventName, EventHandler handler);
        object[] GetChildHandles(object menuHandle);
        int GetIndex(object menuHandle);
        string GetTag(object menuHandle);
        bool IsSeperator(object menuHandle);
        bool IsVisible(object menuHandle);
        void RemoveChildByIndex(object menuHandle, int index);
    }
}

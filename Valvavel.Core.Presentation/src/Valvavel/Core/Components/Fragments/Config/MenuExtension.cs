/*
 * Menu extension that holds its configured MenuItems and fixes the order in which extensions add
 * items to a shared menu path. The order follows the containing fragment's description file URL,
 * with a per-instance creation counter as the tie-breaker.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Components.Fragments.Config
{
    public class MenuExtension : Extension, IComparable<MenuExtension>
    {
        private IList<MenuItem> _menuItems;

        public IList<MenuItem> MenuItems
        {
            get { return _menuItems; }
            set { _menuItems = value; }
        }

        /// <summary>
        /// Creation sequence number: Interlocked.Increment on the shared counter, which starts at
        /// -1, gives the first instance 0 and each later one a distinct, higher value, even across
        /// threads.
        /// </summary>
        [DeserializerReadOnly]
        private int HashCode;
        [DeserializerReadOnly]
        private static int STATIC_HC = -1;

        public MenuExtension()
            : base()
        {
            HashCode = System.Threading.Interlocked.Increment(ref STATIC_HC);
        }

        public int CompareTo(MenuExtension other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            // When both URLs are set and equal apart from case the extensions compare equal, so
            // their items fall back to position order; otherwise the culture-sensitive string
            // comparison decides.
            if (!string.IsNullOrEmpty(this.ContainingFragment.DescriptionFileUrl) && !string.IsNullOrEmpty(other.ContainingFragment.DescriptionFileUrl))
            {
                if (this.ContainingFragment.DescriptionFileUrl.Equals(other.ContainingFragment.DescriptionFileUrl, StringComparison.InvariantCultureIgnoreCase))
                    return 0;
                return this.ContainingFragment.DescriptionFileUrl.CompareTo(other.ContainingFragment.DescriptionFileUrl);
            }
            // Extensions with a description file come before those without one; extensions without
            // one follow creation order.
            if (!string.IsNullOrEmpty(this.ContainingFragment.DescriptionFileUrl) != !string.IsNullOrEmpty(other.ContainingFragment.DescriptionFileUrl))
                return string.IsNullOrEmpty(this.ContainingFragment.DescriptionFileUrl) ? 1 : -1;
            return this.HashCode.CompareTo(other.HashCode);
        }

    }
}

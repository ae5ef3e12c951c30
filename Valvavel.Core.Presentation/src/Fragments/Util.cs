/*
 * Converts shortcut text from menu configuration into Windows Forms key values.
 */
using System;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.Fragments
{
    static internal class Util
    {
        /// <summary>
        /// Splits on '+' and ORs together each trimmed name, parsed case-sensitively as a Keys
        /// member: "Control+S" gives Keys.Control | Keys.S. Null or blank text gives Keys.None, and
        /// an unknown name becomes an ApplicationException wrapping the parse error.
        /// </summary>
        public static Keys StringToKeys(string shortcut)
        {
            try
            {
                if (shortcut == null || shortcut.Trim().Length == 0)
                    return Keys.None;

                string[] keys = shortcut.Split('+');

                Keys retValue = Keys.None;
                for (int i = 0; i < keys.Length; i++)
                {
                    retValue |= (Keys)Enum.Parse(typeof(Keys), keys[i].Trim(), false);
                }
                return retValue;
            }
            catch (Exception e)
            {
                throw new ApplicationException("Could not map shortcut '" + shortcut + "' to the Keys enumeration.", e);
            }
        }
        /// <summary>
        /// Only combinations equal to a defined Shortcut value are accepted; empty text maps to
        /// Shortcut.None, because Keys.None and Shortcut.None are both zero.
        /// </summary>
        public static Shortcut StringToShortcut(string shortcut)
        {
            Keys k = StringToKeys(shortcut);

            if (!Enum.IsDefined(typeof(Shortcut), (int)k))
            {
                throw new ApplicationException("Could not map shortcut '" + shortcut + "' to the Shortcut enumeration.");
            }
            return (Shortcut)k;
        }
           
    }

}

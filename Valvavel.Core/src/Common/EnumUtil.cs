using System;

namespace Valvavel.Core.Common
{
    /// <summary>
    /// Defines helper methods to work with Enums
    /// </summary>
    public static class EnumUtil
    {
        /// <summary>
        /// Mittels dieser Methode kann bequem geprüft werden, ob eine
        /// Flag im Enum gesetzt wurde.
        /// </summary>
        /// <code>if(EnumUtil.IsFlagSet((ulong)ConnectionState.IsConnected, (ulong)ConnectionState.IsConnecting)) {}</code>
        /// <returns>true wenn das Flag im enum value gesetzt ist</returns>
        [CLSCompliant(false)]
        public static bool IsFlagSet<T>(this T value, T flag) where T : IConvertible
        {
           // Both values are widened to Int64. A UInt64 above Int64.MaxValue throws
           // OverflowException.
           Int64 val = value.ToInt64(null);
           Int64 flg = flag.ToInt64(null);
           // All bits of flag must be set. Example: value 6 (0110) with flag 4 (0100) gives true;
           // value 4 with flag 6 gives 4 & 6 = 4, which is not 6, so false. A flag of 0 is always
           // true.
           return (val & flg) == flg;
        }

        /// <summary>
        /// Überprüft, ob ein Flag gesetzt ist
        /// </summary>
        [CLSCompliant(false)]
        public static bool IsFlagSet(ulong value, ulong flag)
        {
           return (value & flag) == flag;
        }
        /// <summary>
        /// Überprüft, ob ein Bit gesetzt ist
        /// </summary>
        [CLSCompliant(false)]
        public static bool IsFlagSet(int value, int flag)
        {
           return (value & flag) == flag;
        }
        /// <summary>
        /// Überprüft, ob ein Bit gesetzt ist
        /// </summary>
        [CLSCompliant(false)]
        public static bool IsFlagSet(uint value, uint flag)
        {
           return (value & flag) == flag;
        }

        /// <summary>
        /// Überprüft, ob ein Bit im Enum definiert ist
        /// </summary>
        public static bool IsDefined(Enum enumValue)
        {
            if (enumValue == null)
                throw new ArgumentNullException("enumValue");

            // For a combined flags value with no named member of its own, this returns false.
            return Enum.IsDefined(enumValue.GetType(), enumValue);
        }
    }
}

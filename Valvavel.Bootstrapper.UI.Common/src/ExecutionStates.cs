/*
 * Bit flags, combinable with OR. The uint base holds the top-bit Continuous value, and that base
 * type needs CLSCompliant(false).
 */
using System;

namespace Valvavel.Bootstrapper.UI.Common
{
    [Flags]
    [CLSCompliant(false)]
    public enum ExecutionStates : uint
    {
        SystemRequired = 1,
        DisplayRequired = 2,
        Continuous = 0x80000000,
        AwayModeRequired = 0x00000040
    }
}

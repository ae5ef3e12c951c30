/*
 * An id holding a long Value and an ObjectType, equatable to a long.
 */
using System;

namespace Valvavel.Core.Common.Diagnostics
{	
    public interface IRuntimeId : IEquatable<long>
    {
        Type ObjectType { get; }
        long Value { get; }
    }
}

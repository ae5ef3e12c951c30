/*
 * Common entry shape with Name and FullName, comparable and equatable to T.
 */
using System;

namespace Valvavel.Core.Common.VirtualFileSystem
{
    public interface IVirtualFileSystemEntry<T> : IComparable<T>, IComparable, IEquatable<T>
    {
        string FullName { get; }
        string Name { get; }
    }
}

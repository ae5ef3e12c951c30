/*
 * Callback given arrays of keys and types and a ref error flag it may set.
 */
namespace Valvavel.Core.Components.Fragments
{
    using System;

    public delegate void DependencyUnsatisfiedDelegate(string[] keys, Type[] types, ref bool error);
}

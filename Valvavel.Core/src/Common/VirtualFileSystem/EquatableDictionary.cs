namespace Valvavel.Core.Common.VirtualFileSystem
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class, which allows you to compare two dictioonaries for equality.
    /// </summary>
    /// <typeparam name="TKey">Type of the dictionary key.</typeparam>
    /// <typeparam name="TValue">Type of the dictionary value.</typeparam>
    /// <remarks>
    /// <para><b>Remarks for .NET CF</b></para>
    /// <para>
    /// If you intend to use NET CF, you have to make your type equatable within a foreach
    /// syntax, since the .netcf does not test again for the implemented interfaces. It simply
    /// tests with operator overloading ==.
    /// </para>
    /// </remarks>
    internal class EquatableDictionary<TKey, TValue> : Dictionary<TKey, TValue>,
                                                       IEquatable<EquatableDictionary<TKey, TValue>>
    {
        #region IEquatable<EquatableDictionary<TKey,TValue>> Members

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="other">the object which is created compared with this instance.</param>
        /// <returns>Returns true on equal object, false otherwise.</returns>
        public bool Equals( EquatableDictionary<TKey, TValue> other )
        {
            // Quick check, if it is not an object it returns! Since this object must have some
            // content. (I hope so...)
            if( other == null )
            {
                return false;
            }

            // Quick test for an object reference, if it is the same, the collection is equal!
            if( other == this )
            {
                return true;
            }

            // Check if the collection counts are matching
            if( Count != other.Count )
            {
                return false;
            }

            // Iterate through all items
            foreach( KeyValuePair<TKey, TValue> pair in this )
            {
                TValue otherValue;
                // Values are compared with the default comparer. Key lookup uses the other
                // dictionary's own key comparer.
                if( ( other.TryGetValue( pair.Key, out otherValue ) == false ) ||
                    ( EqualityComparer<TValue>.Default.Equals( pair.Value, otherValue ) == false ) )
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}

namespace Valvavel.Core.Common.VirtualFileSystem
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class, which represents a collection of objects, which can be equatable.
    /// </summary>
    /// <remarks>
    /// <para><b>Remarks for .NET CF</b></para>
    /// <para>
    /// If you intend to use NET CF, you have to make your type equatable within a foreach
    /// syntax, since the .netcf does not test again for the implemented interfaces. It simply
    /// tests with operator overloading ==.
    /// </para>
    /// </remarks>
    internal class EquatableCollection<T> : List<T>, IEquatable<IList<T>>
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public EquatableCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="collection">The collection whose elements are copied to the new list.</param>
        public EquatableCollection( IEnumerable<T> collection ) :
            base( collection )
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="capacity">The initial number of elements that the collection can contain.</param>
        public EquatableCollection( int capacity ) :
            base( capacity )
        {
        }

        #endregion

        #region Object

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="obj">An object.</param>
        /// <returns>Returns true on equal value and false otherwise.</returns>
        public override bool Equals( object obj )
        {
            // Only another EquatableCollection can compare equal through object.Equals. Any other
            // list gives false here.
            return Equals( obj as EquatableCollection<T> );
        }

        /// <summary>
        /// Serves a hash code to put this instance in a hash table container e.g. 
        /// <see cref="System.Collections.Hashtable"/> and <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/>
        /// </summary>
        /// <returns>An integer, representing a hash code.</returns>
        public override int GetHashCode()
        {
            // The hash is the base object hash, identity-based, while Equals compares contents, so
            // equal collections can hash differently.
            return base.GetHashCode();
        }

        #endregion

        #region IEquatable<IList<T>> Members

        /// <summary>
        /// Specifies wether the specified object implements equality with this instance.
        /// </summary>
        /// <param name="other">the object which is created compared with this instance.</param>
        /// <returns>Returns true on equal object, false otherwise.</returns>
        public bool Equals( IList<T> other )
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
            // if not, there can not be any equal
            if( Count != other.Count )
            {
                return false;
            }

            // Iterate through all items
            for( int i = 0; i < Count; i++ )
            {
                T o = this[ i ];

                // Each item must match the item at the same position of the other list.
                if( EqualityComparer<T>.Default.Equals( o, other[ i ] ) == false )
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}

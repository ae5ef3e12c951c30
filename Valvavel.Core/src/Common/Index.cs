/*
 * Wraps a getter delegate and a setter delegate in an object with an indexer, so a class can
 * expose a named indexed property whose reads and writes run the class's own methods. The
 * three-type-parameter variant holds two such pairs, one per key type, and the compiler picks a
 * pair from the static type of the key argument. Neither class stores values of its own, so every
 * access calls a delegate.
 */
using System;

namespace Valvavel.Core.Common
{
   public sealed class Index<TProp, TKey>
   {
      public delegate TProp PropertyGetterDelegate(TKey key);
      public delegate void PropertySetterDelegate(TKey key, TProp value);

      /// <summary>
      /// Both delegates are required, so a null one fails here at construction rather than at the
      /// first read or write through the indexer.
      /// </summary>
      public Index(PropertyGetterDelegate getter, PropertySetterDelegate setter)
      {
         if (getter == null) throw new ArgumentNullException("getter");
         if (setter == null) throw new ArgumentNullException("setter");
         _getter = getter;
         _setter = setter;
      }

      private PropertyGetterDelegate _getter;
      private PropertySetterDelegate _setter;

      /// <summary>
      /// No caching happens here: each read runs _getter again and each write passes the key and
      /// value straight to _setter.
      /// </summary>
      public TProp this[TKey key]
      {
         get { return _getter(key); }
         set { _setter(key, value); }
      }
   }

   /// <summary>
   /// Each key type gets its own indexer backed by its own getter and setter pair.
   /// </summary>
   public sealed class Index<TProp, TKey1, TKey2>
   {
      #region delegates
      public delegate TProp PropertyGetterDelegate1(TKey1 key);
      public delegate TProp PropertyGetterDelegate2(TKey2 key);
      public delegate void PropertySetterDelegate1(TKey1 key, TProp value);
      public delegate void PropertySetterDelegate2(TKey2 key, TProp value);
      #endregion

      #region ctors
      /// <summary>
      /// All four delegates are required, because either indexer can be used on any instance.
      /// </summary>
      public Index(PropertyGetterDelegate1 getter1, PropertySetterDelegate1 setter1, PropertyGetterDelegate2 getter2, PropertySetterDelegate2 setter2)
      {
         if (getter1 == null) throw new ArgumentNullException("getter1");
         if (setter1 == null) throw new ArgumentNullException("setter1");
         if (getter2 == null) throw new ArgumentNullException("getter2");
         if (setter2 == null) throw new ArgumentNullException("setter2");
         _getter1 = getter1;
         _setter1 = setter1;
         _getter2 = getter2;
         _setter2 = setter2;
      }
      #endregion

      private PropertyGetterDelegate1 _getter1;
      private PropertySetterDelegate1 _setter1;
      private PropertyGetterDelegate2 _getter2;
      private PropertySetterDelegate2 _setter2;

      public TProp this[TKey1 key]
      {
         get { return _getter1(key); }
         set { _setter1(key, value); }
      }

      public TProp this[TKey2 key]
      {
         get { return _getter2(key); }
         set { _setter2(key, value); }
      }
   }
}

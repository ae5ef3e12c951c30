using System;
using System.Collections.Generic;

namespace Valvavel.Core.Common
{
   /// <typeparam name="TKey">The type of the keys in the dictionary.</typeparam>
   /// <typeparam name="TValue">The type of the values in the dictionary.</typeparam>
   public class DictionaryChangedEventArgs<TKey, TValue> : EventArgs
   {
      /// <summary>
      /// The fields are readonly, so one instance can be handed to several handlers without changes
      /// between them.
      /// </summary>
      private readonly NotifyDictionaryChangedAction _action;
      private readonly TKey _key;
      private readonly TValue _value;

      #region CTr/DTr

      /// <summary>
      /// Initializes a new instance of the DictionaryChangedEventArgs class that describes the action, that was used to cange the dictionary.
      /// </summary>
      /// <param name="action">The action that was used to change the dictionary.</param>
      public DictionaryChangedEventArgs(NotifyDictionaryChangedAction action)
          : this(action, default(TKey), default(TValue))
      {
      }

      /// <summary>
      /// Initializes a new instance of the DictionaryChangedEventArgs class that describes the action, that was used to cange the dictionary and the *key value pair* of the changed item.
      /// </summary>
      /// <param name="action">The action that was used to change the dictionary.</param>
      /// <param name="item">The changed item.</param>
      public DictionaryChangedEventArgs(NotifyDictionaryChangedAction action, KeyValuePair<TKey, TValue> item)
          : this(action, item.Key, item.Value)
      {
      }

      /// <summary>
      /// Initializes a new instance of the DictionaryChangedEventArgs class that describes the action, that was used to cange the dictionary and the key of the changed item.
      /// </summary>
      /// <param name="action">The action that was used to change the dictionary.</param>
      /// <param name="key">The key of the changed item.</param>
      public DictionaryChangedEventArgs(NotifyDictionaryChangedAction action, TKey key)
          : this(action, key, default(TValue))
      {
      }

      /// <summary>
      /// Initializes a new instance of the DictionaryChangedEventArgs class that describes the action, that was used to cange the dictionary, the key and the value of the changed item.
      /// </summary>
      /// <param name="action">The action that was used to change the dictionary.</param>
      /// <param name="key">The key of the changed item.</param>
      /// <param name="value">The value of the changed item.</param>
      public DictionaryChangedEventArgs(NotifyDictionaryChangedAction action, TKey key, TValue value)
      {
         // All other constructors end here. Unspecified parts have already been replaced by
         // default(TKey) and default(TValue).
         _action = action;
         _key = key;
         _value = value;
      }
      #endregion

      /// <summary>
      /// Gets the used action.
      /// </summary>
      public NotifyDictionaryChangedAction Action
      {
         get { return _action; }
      }

      /// <summary>
      /// Gets the key of the changed item.
      /// </summary>
      public TKey Key
      {
         get { return _key; }
      }

      /// <summary>
      /// Gets the value of the changed item.
      /// </summary>
      public TValue Value
      {
         get { return _value; }
      }
   }
}

namespace Valvavel.Core.Common
{
    using System;

    /// <summary>
    /// Defines an interface for reporting object modifications on dictionaries.
    /// </summary>
    /// <typeparam name="TKey">Identifies the type of the dictionary keys.</typeparam>
    /// <typeparam name="TValue">Identifies the type of the dictionary values.</typeparam>
    public interface INotifyDictionaryChanged<TKey, TValue>
    {
        /// <summary>
        /// Identifiies the changes of a dictionary.
        /// </summary>
        event EventHandler<DictionaryChangedEventArgs<TKey, TValue>> DictionaryChanged;
    }
}

using System;
using System.Collections.Generic;

namespace Valvavel.Core.Common {
    /// <summary>
    /// Definiert, dass ein Event bei Änderungen im Dictionary (hinzufügen, aktualisieren, löschen) geworfen wird.
    /// </summary>
    /// <typeparam name="TKey">Typ, der im Key vorliegt.</typeparam>
    /// <typeparam name="TValue">Typ, der im Value vorliegt.</typeparam>
    public interface INotifyDictionaryChanged<TKey, TValue> {
        /// <summary>
        /// Wird getriggert, sobald sich eine Änderung im Dictionary (hinzufügen, aktualisieren, löschen) ergeben hat.
        /// </summary>
        event EventHandler<DictionaryChangedEventArgs<TKey, TValue>> DictionaryChanged;
    }
}

using System;
using System.Collections.Generic;

namespace Valvavel.Core.Atoms {
    /// <summary>
    /// Definiert ein Atom.
    /// </summary>
    public interface IAtom {
        /// <summary>
        /// Wird nach Änderungen im Atom gefeuert.
        /// </summary>
        event EventHandler<AtomChangeEventArgs> AtomChanged;

        /// <summary>
        /// Wird bevor eine Änderung am Atom durchgeführt wird, gefeuert.
        /// </summary>
        event EventHandler<AtomChangeEventArgs> AtomChanging;

        /// <summary>
        /// Wird nach Hinzufügen eines Atoms in der aktuellen AtomGruppe gefeuert.
        /// </summary>
        event EventHandler<AtomEventArgs> AtomAdded;

        /// <summary>
        /// Wird vor Hinzufügen eines Atoms in der aktuellen AtomGruppe gefeuert.
        /// </summary>
        event EventHandler<AtomEventArgs> AtomAdding;

        /// <summary>
        /// Wird nach Löschen eines Atoms in der aktuellen AtomGruppe gefeuert.
        /// </summary>
        event EventHandler<AtomEventArgs> AtomRemoved;

        /// <summary>
        /// Wird vor Löschen eines Atoms in der aktuellen AtomGruppe gefeuert.
        /// </summary>
        event EventHandler<AtomEventArgs> AtomRemoving;

        /// <summary>
        /// Wird nach Änderungen des Atomwertes gefeuert.
        /// </summary>
        event EventHandler<AtomValueEventArgs> AtomValueChanged;

        /// <summary>
        /// Wird vor dem Ändern des Atomwertes gefeuert.
        /// </summary>
        event EventHandler<AtomValueEventArgs> AtomValueChanging;

        /// <summary>
        /// Offenlegung der Kind-Atome, diese sind nur lesend. Die Kind-Atome sollten über AddChild, Remove bearbeitet werden.
        /// </summary>
        IDictionary<string, IAtom> Atoms { get; }

        /// <summary>
        /// Atomwert.
        /// </summary>
        AtomValue Value { get; set; }

        /// <summary>
        /// Direktzugriff auf Kindatome durch den Indexer. Entspricht dem Befehl GetChild
        /// </summary>
        /// <param name="key">Key zum Atom, das gefunden werden soll.</param>
        /// <returns>Ermitteltes Atom oder Null.</returns>
        AtomValue this[string key] { get; set; }

        /// <summary>
        /// Gibt den Schlüssel des Atoms zurück.
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Gibt das Parentatom zurück.
        /// </summary>
        IAtom Parent { get; }

        /// <summary>
        /// Gibt den Type des Atoms zurück.
        /// </summary>
        Type ValueType { get; }

        /// <summary>
        /// Gibt zurück, ob ein Atomswert vorhanden ist.
        /// </summary>
        ValueState HasValue { get; }

        /// <summary>
        /// Prüft, ob das Atom ein ChildAtom mit dem angegebenen Key enthält.
        /// </summary>
        /// <param name="key">Zu prüfender Key</param>
        /// <returns>True wenn enthalten</returns>
        bool ContainsKey(string key);

        /// <summary>
        /// Holt Atom-Childs anhand des Keys. Durch die Möglichkeit eines keys aus der Folge "key1.key1.key1"
        /// ist Syntaxsuger für Direktzugriffe auf den Wert der Childs bereit gestellt ("Atom.Value")
        /// </summary>
        /// <param name="key">Key zum Atom, das gefunden werden soll.</param>
        /// <param name="atom">Ermitteltes Atom oder Null.</param>
        /// <returns>True wenn das Atom gefunden wurde.</returns>
        bool TryGetValue(string key, out IAtom atom);

        /// <summary>
        /// Entfernt ein Kind-Atom. Der Lösch-Vorgang wird durch die Änderungs-Services des Atoms empfangen.
        /// </summary>
        /// <param name="key">Schlüssel des zu entfernenden Kind-Atoms.</param>
        /// <returns>Wahr wenn das Kind gefunden und gelöscht wurde.</returns>
        bool Remove(string key);
    }

    /// <summary>
    /// Typed interface Atom
    /// </summary>
    /// <typeparam name="T">value type</typeparam>
    public interface IAtom<T> : IAtom {
        /// <summary>
        /// Diese überladung liefert mit der gleichen Semantik wie IAtom.Value
        /// einen typsicheren Atomwert.
        /// </summary>
        AtomValue<T> ValueT { get; set; }
    }
}

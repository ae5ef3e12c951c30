/*
 * Holds one primary key property's name, type and index; all three are set once in the constructor
 * and only read afterwards.
 */
using System;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// Immutable description of one primary key property: its name, type and index.
    /// </summary>
    internal class PrimaryKeyInfo
    {
        private readonly int _index;
        private readonly string _propertyName;
        private readonly Type _type;

        /// <summary>
        /// No argument is checked, so a null name or type is stored and returned as given.
        /// </summary>
        public PrimaryKeyInfo(string propertyName, Type type, int index)
        {
            _propertyName = propertyName;
            _type = type;
            _index = index;
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public Type Type
        {
            get { return _type; }
        }

        public int Index
        {
            get { return _index; }
        }
    }
}

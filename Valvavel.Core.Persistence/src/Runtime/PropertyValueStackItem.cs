namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// This class contains an instance of a property value 
    /// which can be stored on the <see cref="PropertyValueStack"/>.
    /// </summary>
    internal class PropertyValueStackItem
    {
        /// <summary>
        /// The value is fixed at construction; only the saved flag can change afterwards.
        /// </summary>
        private readonly object _value;

        /// <summary>
        /// Starts false; callers set it once the value has been written.
        /// </summary>
        private bool _savedToDatabase;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyValueStackItem"/> class.
        /// </summary>
        /// <param name="value">The property value.</param>
        public PropertyValueStackItem(object value)
        {
            _value = value;
        }

        /// <summary>
        /// Gets or sets whether the property has beenecently been saved to the database.
        /// </summary>
        public bool SavedToDatabase
        {
            get { return _savedToDatabase; }
            set { _savedToDatabase = value; }
        }

        /// <summary>
        /// Gets the property value.
        /// </summary>
        public object Value
        {
            get { return _value; }
        }
    }
}

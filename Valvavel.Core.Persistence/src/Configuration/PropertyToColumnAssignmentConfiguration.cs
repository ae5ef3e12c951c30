namespace Valvavel.Core.Persistence.Configuration
{
    /// <summary>
    /// Maps one entity property to one table column (an xml Column element).
    /// </summary>
    public class PropertyToColumnAssignmentConfiguration
    {
        public string Property { get; set; }

        public string Column { get; set; }

        public bool IsPrimaryKey { get; set; }

        /// <summary>
        /// A version column checked by optimistic locking.
        /// </summary>
        public bool IsTimestamp { get; set; }

        /// <summary>
        /// Set by the database; never written.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Full type name of an IPropertyColumnTypeConverter, or null.
        /// </summary>
        public string TypeConverterName { get; set; }
    }
}

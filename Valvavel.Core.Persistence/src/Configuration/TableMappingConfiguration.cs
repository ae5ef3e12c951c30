using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valvavel.Core.Persistence.Configuration
{
    /// <summary>
    /// One table of an entity (an xml Table element) with its column assignments.
    /// </summary>
    public class TableMappingConfiguration
    {
        private readonly Dictionary<string, PropertyToColumnAssignmentConfiguration> _propertyToColumnAssignmentDictionary = new Dictionary<string, PropertyToColumnAssignmentConfiguration>();
        private readonly Collection<PropertyToColumnAssignmentConfiguration> _propertyToColumnAssignmentList = new Collection<PropertyToColumnAssignmentConfiguration>();
        private readonly Collection<PropertyToColumnAssignmentConfiguration> _primaryKeyList = new Collection<PropertyToColumnAssignmentConfiguration>();

        public string TableName { get; set; }

        /// <summary>
        /// Column of this table that refers to the main table's key; empty when it has the key's name.
        /// </summary>
        public string ForeignKey { get; set; }

        /// <summary>
        /// Assignments by property name.
        /// </summary>
        public IDictionary<string, PropertyToColumnAssignmentConfiguration> PropertyToColumnAssignmentDictionary
        {
            get { return _propertyToColumnAssignmentDictionary; }
        }

        /// <summary>
        /// Assignments in file order.
        /// </summary>
        public Collection<PropertyToColumnAssignmentConfiguration> PropertyToColumnAssignmentList
        {
            get { return _propertyToColumnAssignmentList; }
        }

        public Collection<PropertyToColumnAssignmentConfiguration> PrimaryKeyList
        {
            get { return _primaryKeyList; }
        }

        internal void Add(PropertyToColumnAssignmentConfiguration assignment)
        {
            _propertyToColumnAssignmentDictionary.Add(assignment.Property, assignment);
            _propertyToColumnAssignmentList.Add(assignment);
            if (assignment.IsPrimaryKey)
            {
                _primaryKeyList.Add(assignment);
            }
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valvavel.Core.Persistence.Configuration
{
    /// <summary>
    /// The mapping of one entity type (an xml Entity element in Entities/*.xml).
    /// </summary>
    public class EntityConfiguration
    {
        private readonly Collection<TableMappingConfiguration> _tableMappingList = new Collection<TableMappingConfiguration>();
        private readonly RelationConfigurationCollection _relationList = new RelationConfigurationCollection();

        /// <summary>
        /// Full name of the entity type.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Full type name of a mapper replacing the default one, or null.
        /// </summary>
        public string Mapper { get; set; }

        /// <summary>
        /// Name of the context's database provider; null for the context's default provider.
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// Full type name of a key generator, or null.
        /// </summary>
        public string KeyGenerator { get; set; }

        public Collection<TableMappingConfiguration> TableMappingList
        {
            get { return _tableMappingList; }
        }

        /// <summary>
        /// The first table; the others are joined to it on its key.
        /// </summary>
        public TableMappingConfiguration MainTableMapping
        {
            get { return _tableMappingList.Count > 0 ? _tableMappingList[0] : null; }
        }

        public RelationConfigurationCollection RelationList
        {
            get { return _relationList; }
        }

        /// <summary>
        /// Property names of the main table's key columns.
        /// </summary>
        public IList<string> PrimaryKeyProperties
        {
            get
            {
                var names = new List<string>();
                if (MainTableMapping != null)
                {
                    foreach (PropertyToColumnAssignmentConfiguration assignment in MainTableMapping.PrimaryKeyList)
                    {
                        names.Add(assignment.Property);
                    }
                }
                return names;
            }
        }
    }

    /// <summary>
    /// The mapping of a query entity (QueryEntities/*.xml): its result columns and named commands.
    /// </summary>
    public class QueryEntityConfiguration
    {
        private readonly Collection<TableMappingConfiguration> _tableMappingList = new Collection<TableMappingConfiguration>();
        private readonly Collection<CommandConfiguration> _commandList = new Collection<CommandConfiguration>();

        public string TypeName { get; set; }

        public string Mapper { get; set; }

        public string Provider { get; set; }

        public Collection<TableMappingConfiguration> TableMappingList
        {
            get { return _tableMappingList; }
        }

        public TableMappingConfiguration MainTableMapping
        {
            get { return _tableMappingList.Count > 0 ? _tableMappingList[0] : null; }
        }

        public Collection<CommandConfiguration> CommandList
        {
            get { return _commandList; }
        }
    }

    /// <summary>
    /// The commands and stored procedures of an action type (Actions/*.xml).
    /// </summary>
    public class ActionConfiguration
    {
        private readonly Collection<CommandConfiguration> _commandList = new Collection<CommandConfiguration>();
        private readonly Collection<StoredProcedureConfiguration> _storedProcedureList = new Collection<StoredProcedureConfiguration>();

        public string TypeName { get; set; }

        public string Mapper { get; set; }

        public string Provider { get; set; }

        public Collection<CommandConfiguration> CommandList
        {
            get { return _commandList; }
        }

        public Collection<StoredProcedureConfiguration> StoredProcedureList
        {
            get { return _storedProcedureList; }
        }
    }

    /// <summary>
    /// A named SQL command (an xml Command element; its text is the SQL).
    /// </summary>
    public class CommandConfiguration
    {
        public string Name { get; set; }

        public string CommandText { get; set; }
    }

    /// <summary>
    /// A named stored procedure with its parameters.
    /// </summary>
    public class StoredProcedureConfiguration
    {
        private readonly Collection<StoredProcedureParameterConfiguration> _parameters = new Collection<StoredProcedureParameterConfiguration>();

        public string Name { get; set; }

        /// <summary>
        /// Name of the procedure in the database.
        /// </summary>
        public string DBName { get; set; }

        public Collection<StoredProcedureParameterConfiguration> Parameters
        {
            get { return _parameters; }
        }
    }

    /// <summary>
    /// One parameter of a stored procedure.
    /// </summary>
    public class StoredProcedureParameterConfiguration
    {
        public string Name { get; set; }

        public string DBName { get; set; }

        public System.Data.DbType Type { get; set; }

        public int Size { get; set; }

        public System.Data.ParameterDirection Direction { get; set; }
    }
}

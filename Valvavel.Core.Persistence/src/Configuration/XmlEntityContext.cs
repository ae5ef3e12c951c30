using System;
using System.Collections.ObjectModel;

namespace Valvavel.Core.Persistence.Configuration
{
    /// <summary>
    /// One EntityContext element of a context file: its name, default flag and database providers.
    /// </summary>
    public class XmlEntityContext
    {
        private readonly Collection<XmlDatabaseProvider> _providers = new Collection<XmlDatabaseProvider>();

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>
        /// The kind of the DateTime values the database holds.
        /// </summary>
        public DateTimeKind DateTimeRepresentation { get; set; }

        /// <summary>
        /// The folder holding Entities/, QueryEntities/ and Actions/ for this context.
        /// </summary>
        public string ConfigurationPath { get; set; }

        public Collection<XmlDatabaseProvider> Providers
        {
            get { return _providers; }
        }
    }

    /// <summary>
    /// One Provider element: a named database connection and the provider class that serves it.
    /// </summary>
    public class XmlDatabaseProvider
    {
        public string Name { get; set; }

        /// <summary>
        /// A provider class of Valvavel.Core.Persistence.Runtime without its "DBProvider" suffix
        /// (PostgreSql, SQLite, Firebird, SqlServer, Sybase, Jet, OleDB, Btrieve, LxSQLite) or a full type name.
        /// </summary>
        public string Type { get; set; }

        public string ConnectionString { get; set; }

        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// The contexts read from one or more context files.
    /// </summary>
    public class XmlEntityContextList
    {
        private readonly Collection<XmlEntityContext> _contextList = new Collection<XmlEntityContext>();

        public Collection<XmlEntityContext> ContextList
        {
            get { return _contextList; }
        }
    }
}

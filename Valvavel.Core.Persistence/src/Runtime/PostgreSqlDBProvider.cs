/*
 * Adapts the generic DatabaseProvider to PostgreSQL through Npgsql. Connection strings are built
 * from the static Options, which all instances share. FinalizeConnectionString then fills in the
 * application name, port and host, and renames the user key. OpenConnection and CloseConnection
 * take a per-instance lock, wait out a connection still in the Connecting state, and turn
 * credential or host failures into InvalidOperationException. Before the underlying connection is
 * disposed, it commits prepared transactions whose gid ends with this session's backend pid, or
 * all of them when Options.CommitPrepared is set. GetSchemaTable shifts schema column ordinals
 * down by one, and GetFieldIndex shifts them back up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence.Configuration;
using Valvavel.Core.Persistence.Properties;

using VALVAVEL.Core.Persistence.v3._0.Resources;
using Environment = System.Environment;

namespace Valvavel.Core.Persistence.Runtime
{
	public class PostgreSqlDBProvider : DatabaseProvider
	{
        /// <summary>
        /// Built once per type and handed to the base constructor of every instance. It maps each
        /// DatabaseParameter to the key name used in the connection string.
        /// </summary>
        private static readonly IDictionary<DatabaseParameter, string> _connectionStringParameterConversion = InitConnectionStringParameterConversion();
        private static readonly Logger ValvavelLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static and shared by every instance and every thread. The constructors,
        /// FinalizeConnectionString, the host error message, prepared-transaction handling and
        /// Clone all read it, so replacing it only affects work done afterwards.
        /// </summary>
        public static VALVAVEL.Core.Persistence.v3._0.Utilities.PostgresOptions Options { get; set; } = new VALVAVEL.Core.Persistence.v3._0.Utilities.PostgresOptions();

        /// <summary>
        /// Converts the configured seconds to milliseconds; for example, a QueryCommandTimeout of
        /// 30 gives 30000 ms.
        /// </summary>
        private static int ConnectionWaitTimeoutMillis => Settings.Default.QueryCommandTimeout * 1000;

        /// <summary>
        /// Poll period for WaitForConnectionStateChange; with a 30000 ms timeout this allows about
        /// 600 checks.
        /// </summary>
        private static int ConnectionCheckIntervalMillis => 50;

        public static string PoolingDefault
        {
            get => VALVAVEL.Core.Persistence.v3._0.Utilities.PostgresOptions.PoolingDefault;
            // Writes the shared PoolingDefault and then replaces Options with a new instance, so
            // any settings made on the previous Options object are dropped.
            set
            {
                VALVAVEL.Core.Persistence.v3._0.Utilities.PostgresOptions.PoolingDefault = value;
                Options = new VALVAVEL.Core.Persistence.v3._0.Utilities.PostgresOptions();
            }
        }

        /// <summary>
        /// Copied from Options.ClearPools when the instance is constructed. Later changes to
        /// Options do not affect an existing provider. It decides whether ClearAllPools runs after
        /// the connection is disposed.
        /// </summary>
        private bool _closeUnderliningOnClose = true;

        /// <summary>
        /// Per-instance lock that serializes OpenConnection and CloseConnection, so a close cannot
        /// interleave with an open on the same provider.
        /// </summary>
        private readonly object _connectionLock = new object();
    


        /// <summary>
        /// The port goes to Options.BuildConnectionString; Clone uses this overload with the
        /// current Options.Port.
        /// </summary>
        public PostgreSqlDBProvider(string connectionString, string name, string port)
            : base(BuildConnectionString(connectionString, port), name, _connectionStringParameterConversion)
        {
            _closeUnderliningOnClose = Options.ClearPools;
        }

        public PostgreSqlDBProvider(string connectionString, string name)
            : base(BuildConnectionString(connectionString, null), name, _connectionStringParameterConversion)
        {
            _closeUnderliningOnClose = Options.ClearPools;
        }



        /// <summary>
        /// Must be static because it runs inside the base constructor's argument list, before the
        /// instance exists.
        /// </summary>
        private static string BuildConnectionString(string connectionString, string port)
        {
            return Options.BuildConnectionString(connectionString, port);
        }

        /// <summary>
        /// Options is applied first, and each default below is added only when its key is missing,
        /// so values already in the builder win. Host is skipped when either Host or Server is
        /// present.
        /// </summary>
        protected override void FinalizeConnectionString(DbConnectionStringBuilder connectionBuilder)
        {
            Options.BuildConnectionString(connectionBuilder, null);

            if (!connectionBuilder.ContainsKey("ApplicationName"))
            {
                // Any character other than a letter, digit, hyphen or dot becomes a hyphen; for
                // example, machine "PC_01 A" gives "npgsql_PC-01-A".
                var machineName = Regex.Replace(Environment.MachineName, @"[^a-zA-Z0-9\-\.]", "-");
                connectionBuilder.Add("ApplicationName", "npgsql_" + machineName);
            }

            if (!connectionBuilder.ContainsKey("Port"))
            {
                connectionBuilder.Add("Port", Options.Port);
            }

            if (!connectionBuilder.ContainsKey("Host") && !connectionBuilder.ContainsKey("Server"))
            {
                // https://www.npgsql.org/doc/connection-string-parameters.html#multiplehosts
                connectionBuilder.Add("Host", Options.GetHostString());
            }

            // Keeps the value but moves it from the "user id" key to "Username".
            if (connectionBuilder.ContainsKey("user id"))
            {
                var userId = connectionBuilder["user id"];
                connectionBuilder.Remove("user id");
                connectionBuilder.Add("Username", userId);
            }
        }

        /// <summary>
        /// The conversion map turns DatabaseParameter.ServerName into "Server", so a server name
        /// set that way ends here and never reaches the stored parameters.
        /// </summary>
        protected override void SetConnectionParameter(string parameterName, string value)
        {
            if (parameterName.Equals("Server", StringComparison.OrdinalIgnoreCase))
            {
                // 'Server' is not passed on; Host and Port are used instead.
                return;
            }
            _connectionStringParameters[parameterName] = value;
        }


        public override void OpenConnection()
        {
            try
            {
                // To prevent another Npgsql exception of already open db connection (Calling OpenConnection())
                lock (_connectionLock)
                {
                    // Short-circuit evaluation means the wait only happens when a connection
                    // object exists and is still Connecting. If the wait times out, the code logs
                    // a warning and opens anyway.
                    if (_dbConnection != null 
                        && _dbConnection.State == ConnectionState.Connecting
                        && !WaitForConnectionStateChange(ConnectionWaitTimeoutMillis))
                    {
                        ValvavelLogger.Warn("Connection is still in Connecting state after {0}ms timeout. Proceeding anyway.",
                            ConnectionWaitTimeoutMillis);
                    }
                    base.OpenConnection();
                }
            }
            catch (Exception e) when (e.Message.Contains("28P01"))
            {
                // 28P01 is the postgres-code for invalid username and password
                ValvavelLogger.Error("PostgreSQL connection failed: Invalid username or password. Please check your credentials.");
                // String.Contains is case-sensitive here, so only the lowercase key "password" in
                // the connection string counts as a supplied password.
                if (_dbConnection != null && !String.IsNullOrEmpty(_dbConnection.ConnectionString) && !_dbConnection.ConnectionString.Contains("password"))
                {
                    // possibly no password supplied
                    throw new InvalidOperationException("Missing password for PostgreSQL connection '" + _name + "'.");
                }
                throw new InvalidOperationException("28P01: Invalid username or password for PostgreSQL connection '" + _name + "'.");
            }
            catch (Exception e) when (e.Message.Contains("Unable to connect to a suitable host."))
            {
                var computerName = Environment.MachineName;
                // Allows only letters, digits, hyphens and dots; for example, "PC_01" fails
                // because of the underscore and gets the invalid PC-name message.
                var rx = new Regex("^[a-zA-Z0-9\\-.]+$");
                var isValid = rx.IsMatch(computerName);
                if (!isValid)
                {
                    ValvavelLogger.Error(e, "PostgreSQL connection failed: Unable to connect to a suitable host for '{0}'.", Environment.MachineName);
                    throw new InvalidOperationException("PC-Name '" + Environment.MachineName + "' ist ungültig. Es konnte keine Datenbank-Verbindung hergestellt werden.", e);
                }
                ValvavelLogger.Error(e, "Error opening PostgreSQL connection: {0}", e.Message);
                // The message lists the host string from the shared Options together with the
                // machine name. The original exception is kept as the inner exception.
                throw new InvalidOperationException("Es konnte keine Datenbank-Verbindung hergestellt werden. IP(s)='" + Options.GetHostString() + "' Host-Name='" + Environment.MachineName + "'", e);
            }
            catch (Exception e)
            {
                ValvavelLogger.Error(e, "Error opening PostgreSQL connection: {0}", e.Message);
                // All other failures are logged and rethrown unchanged, keeping their original
                // stack trace.
                throw;
            }
        }

        /// <summary>
        /// Polls every ConnectionCheckIntervalMillis until the state leaves Connecting or timeoutMs
        /// has elapsed. It returns true only if the state finally differs from Connecting. The
        /// caller holds _connectionLock and has checked that _dbConnection is not null.
        /// </summary>
        private bool WaitForConnectionStateChange(int timeoutMs)
        {
            var stopwatch = Stopwatch.StartNew();
            ValvavelLogger.Debug("Waiting for connection state to change from Connecting (timeout: {0}ms)", timeoutMs);
            while (_dbConnection.State == ConnectionState.Connecting && stopwatch.ElapsedMilliseconds < timeoutMs)
            {
                Thread.Sleep(ConnectionCheckIntervalMillis);
            }
            stopwatch.Stop();
            ValvavelLogger.Debug("Connection state wait completed. Final state: {0}, Elapsed: {1}ms", 
                _dbConnection.State, stopwatch.ElapsedMilliseconds);
            
            return _dbConnection.State != ConnectionState.Connecting;
        }
        /// <summary>
        /// Closes the one and only connection that is floating around.
        /// </summary>
        public override void CloseConnection()
        {
            // Takes the same lock as OpenConnection, so a close waits for an open that is in
            // progress on this instance.
            lock (_connectionLock)
            {
                base.CloseConnection();
            }
        }

        public override IDbCommand NewCommand()
        {
            // The command is created before the connection is opened. When the open count is 0,
            // OpenConnection is called, so the command can be used right away.
            IDbCommand dbCommand = base.NewCommand();
            if (ConnectionOpenCount == 0)
            {
                // connection is not open, so open it
                OpenConnection();
            }
            return dbCommand;
        }

        /// <summary>
        /// There are two paths. When false, it commits matching prepared transactions while the
        /// connection is still open, then closes and disposes the connection, optionally clears the
        /// pools, and drops the reference. When true, it only detaches and closes the connection:
        /// no prepared-transaction handling, no dispose, no pool clearing.
        /// </summary>
        internal override void CloseUnderliningDbConnection( bool beforeDisposeSystemtransaction )
        {
            ValvavelLogger.Debug("Dispose Npgsql connection");
            if (_dbConnection == null)
            {
                return;
            }

            if (!beforeDisposeSystemtransaction)
            {
                // Must run before Close, because HandleOpenPreparedTransactions does nothing
                // unless the connection is Open.
                HandleOpenPreparedTransactions(_dbConnection);
                var type = _dbConnection.GetType();
                _dbConnection.Close();
                _dbConnection.Dispose();
                if (_closeUnderliningOnClose)
                {
                    // nicht jede Connection sollte im Pool bleiben
                    // ClearAllPools is looked up by reflection on the runtime connection type; if
                    // it does not exist, nothing is cleared.
                    var clearPoolsMethod = type.GetMethod("ClearAllPools", BindingFlags.Static | BindingFlags.Public);

                    // The method is found by reflection on the runtime connection type. If that
                    // type has no public static ClearAllPools, the null-conditional call skips it.
                    clearPoolsMethod?.Invoke(null, null);
                }
                _dbConnection = null;
                return;
            }
                
            // beforeDisposeSystemtransaction
            var currentDbConnection = _dbConnection;
            // The field and the open count are reset before Close, so the provider already shows
            // no connection even if Close throws.
            _dbConnection = null;
            _connectionOpenCount = 0;
            currentDbConnection.Close();

        }

        public override string ProviderFactoryName
        {
            get
            {
                CheckIfObjectIsDisposed();
                // Like the other capability properties, this throws through
                // CheckIfObjectIsDisposed once the provider is disposed; IdentityStatement and
                // DefaultLoginUser do not check.
                return "Npgsql";
            }
        }

        public override Parameters ParameterSupport
        {
            get 
            {
                CheckIfObjectIsDisposed();
                return Parameters.Named;
            }
        }

        public override bool UseIdentityStatement
        {
            get
            {
                CheckIfObjectIsDisposed();
                return true;
            }
        }

        public override bool IntegratedIdentityStatement
        {
            get
            {
                CheckIfObjectIsDisposed();
                return true;
            }
        }

        public override string IdentityStatement
        {
            get
            {
                // The leading space matters because BuildInsertStatementWihIdentityStatement
                // appends this directly to the INSERT text.
                return " returning";
            }
        }

        public override string DefaultLoginUser
        {
            get { return "garinn"; }
        }

        public override bool UseIdentitySequence
        {
            get
            {
                CheckIfObjectIsDisposed();
                return false;
            }
        }

        /// <summary>
        /// These parameters are defined in the
        /// connection string of the Npgsql connection.
        /// </summary>
        private static IDictionary<DatabaseParameter, string> InitConnectionStringParameterConversion() 
        {
            // The initial capacity of 4 matches the four entries. DataSourceName has no entry and
            // is filtered out in SetConnectionParameter before translation.
            return new Dictionary<DatabaseParameter, string>(4)
                       {
                           { DatabaseParameter.DatabaseName, "Database" },
                           { DatabaseParameter.Password, "Password" },
                           { DatabaseParameter.ServerName, "Server" },
                           { DatabaseParameter.UserId, "User Id" }
                       };
        }


        public override string GetIdentitySequenceStatement(string tableName)
        {
            CheckIfObjectIsDisposed();

            // For table "orders" this yields "SELECT max(id) FROM orders AS id;".
            return "SELECT max(id) FROM " + tableName + " AS id;";
        }

        public override ISqlRenderer GetSqlRenderer(IEntityContext context, ColumnAliasMode columnAliasMode)
        {
            // The context must be an EntityContext; any other IEntityContext makes the cast throw
            // InvalidCastException.
            return new PostgreSqlRenderer((EntityContext) context, columnAliasMode);
        }

        /// <summary>
        /// DbType beginnt bei 0 zu zählen daher müssen diese
        /// für die Spalten-Positionen um +1 erhöht werden. 
        /// </summary>
        public override DataTable GetSchemaTable(string sqlSelect)
        {
            var schemaTable = base.GetSchemaTable(sqlSelect);

            foreach (DataRow row in schemaTable.Rows)
            {
                // Requires the ordinal to be a boxed int. A row reported with ordinal 3 is stored
                // as 2, and GetFieldIndex turns it back into 3.
                row[SchemaTableColumn.ColumnOrdinal] = (int) row[SchemaTableColumn.ColumnOrdinal] - 1;
            }
            return schemaTable;
        }

        public override int GetFieldIndex(DataRow schemaRow)
        {
            return (int)schemaRow[SchemaTableColumn.ColumnOrdinal] + 1;
        }

        public override string BuildInsertStatementWihIdentityStatement(string commandText, Collection<PropertyToColumnAssignmentConfiguration> primaryKeyList)
        {
            // Only the first primary-key column is returned; for example, "INSERT ... VALUES
            // (...)" with key column id becomes "INSERT ... VALUES (...) returning id". An empty
            // key list makes First throw InvalidOperationException.
            return commandText + IdentityStatement + " " + primaryKeyList.First().Column;
        }

        public override bool IsDbTypeNullable(DataRow schemaRowForCurrentField)
        {
            // because of languages e.g. german "Ja" und "Nein"
            var value = schemaRowForCurrentField[SchemaTableColumn.AllowDBNull];
            // A bool is taken as is, DBNull counts as nullable, and any other value (for example,
            // a localized string such as "Ja") gives false.
            return value is bool ? (bool)value : value is DBNull;
        }

        /// <summary>
        /// Create's an instance of a parameter for the given command.
        /// This database supports NamedParameters, so the <paramref name="parameterName"/> 
        /// must start with a &#64; (on this provider).
        /// </summary>
        /// <param name="command">
        /// The command to create a parameter using it's <see cref="IDbCommand.CreateParameter()"/> method.
        /// </param>
        /// <param name="parameterName">
        /// The name of the created parameter.
        /// </param>
        /// <param name="value">
        /// The value of the new parameter.
        /// </param>
        /// <param name="schemaInfo">
        /// The schema info of the parameter retrieved with <see cref="GetSchemaTable(string)"/>.
        /// May be <see langword="null"/>.
        /// </param>
        /// <returns>
        /// Returns the new parameter.
        /// </returns>
        public override IDbDataParameter CreateParameter(IDbCommand command, string parameterName, object value, DataRow schemaInfo)
        {
            CheckIfObjectIsDisposed();

            var parameter = ((DbCommand)command).CreateParameter();

            parameter.ParameterName = parameterName;
            // A null value is stored as DBNull.Value, because ADO.NET parameters use that to
            // represent SQL NULL.
            parameter.Value = value ?? DBNull.Value;

            if (schemaInfo != null)
            {
                string dataTypeName = schemaInfo["DataTypeName"].ToString();
                // The comparison is exact and case-sensitive, and the schema row must have a
                // "DataTypeName" column or the indexer throws. Only bit, xml and json get an
                // explicit type name before OnSetSchemaInfo runs.
                if (dataTypeName == "bit" || dataTypeName == "xml" || dataTypeName == "json")
                {
                    // The DataTypeName property is set through reflection on the concrete
                    // parameter type. If that type has no such public property, InvokeMember
                    // throws.
                    parameter.GetType().InvokeMember("DataTypeName", BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance, Type.DefaultBinder, parameter, new object[] { dataTypeName });
                }
                OnSetSchemaInfo(parameter, schemaInfo);
            }

            return parameter;
        }

        /// <summary>
        /// Sets the connection parameters.
        /// </summary>
        /// <param name="databaseParameter">parameter</param>
        /// <param name="value">parameter value</param>
        protected override void SetConnectionParameter(DatabaseParameter databaseParameter, string value)
        {

            if (databaseParameter == DatabaseParameter.DataSourceName)
            {
                // ignore: NpgsqlConnection does not support this parameter
            }
            else
            {
                // Other parameters go through the conversion map and then the string overload,
                // where "Server" is dropped.
                SetConnectionParameter( TranslateConnectionStringParameter( databaseParameter ), value );
            }
        }

        public override IDatabaseProvider Clone()
        {
            // Passes the current static Options.Port, which may differ from the port this instance
            // was built with; OnClone then completes the copy.
            return OnClone(new PostgreSqlDBProvider((string)ConnectionString.Clone(), Name, Options.Port));
        }

        private void HandleOpenPreparedTransactions(DbConnection dbConnection)
        {
            try
            {
                // Prepared transactions are only looked up on an open connection. Any error in the
                // steps below is logged and swallowed, so closing still goes ahead.
                if (dbConnection.State != ConnectionState.Open)
                    return;
                StringBuilder preparedTransactionRollback = new StringBuilder();
                var pid = GetOwnPid(dbConnection);
                GetAndLogOpenPreparedTransactions(dbConnection, pid, preparedTransactionRollback);

                HandleOpenPreparedTransactions(dbConnection, preparedTransactionRollback);

            }
            catch (Exception e)
            {
                ValvavelLogger.Error(e, "Error while checking for open transactions: {0}", e.Message);
            }
        }

        private static void HandleOpenPreparedTransactions(DbConnection dbConnection, StringBuilder preparedTransactionRollback)
        {
            // No command is sent when nothing was collected. Otherwise all collected statements
            // run in one batch, and the affected count is logged.
            if (preparedTransactionRollback.Length > 0)
            {
                using (var command = dbConnection.CreateCommand() /* no swagger here because of exception in reliability tests */)
                {
                    command.CommandText = preparedTransactionRollback.ToString();
                    var numChanges = command.ExecuteNonQuery();
                    ValvavelLogger.Info("Handle prepared transaction executed: {0}", numChanges);
                }
            }
        }

        private void GetAndLogOpenPreparedTransactions(DbConnection dbConnection, int pid,
            StringBuilder preparedTransactionRollback)
        {
            using (var command = dbConnection.CreateCommand() /* no swagger here because of exception in reliability tests */)
            {
                // Every prepared transaction found is logged as a warning, but a commit is queued
                // only for those that match the rule below.
                command.CommandText = "SELECT transaction, gid, prepared, owner, database FROM pg_prepared_xacts;";
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var gid = reader["gid"].ToString();
                        ValvavelLogger.Warn("Open prepared transaction found ownpid={0}: transaction={1}, gid={2}",
                            pid, reader["transaction"], gid);
                        // Single quotes are doubled to build a valid SQL literal; for example, gid
                        // a'b becomes 'a''b'.
                        if (Options.CommitPrepared || EndsWithPid(gid, pid))
                            preparedTransactionRollback.AppendLine($"COMMIT PREPARED '{gid.Replace("'", "''")}';");

                    }
                }
            }

        }

        /// <summary>
        /// Logs each granted lock that belongs to a named database and a named relation, excluding
        /// relations starting with pg_, together with the holding process and application. The pid
        /// is used only in the message.
        /// </summary>
        private void LogOpenLocks(DbConnection dbConnection, int pid)
        {
            string queryString = @"
                SELECT
                    l.locktype,
                    l.pid,
                    a.application_name,
                    l.transactionid,
                    d.datname AS database,
                    r.relname AS tablename
                FROM
                    pg_locks l
                    JOIN pg_stat_activity a ON l.pid = a.pid
                    LEFT JOIN pg_database d ON l.database = d.oid
                    LEFT JOIN pg_class r ON l.relation = r.oid
                WHERE
                    l.granted = true
                    AND d.datname IS NOT NULL
                    AND r.relname IS NOT NULL
                    AND r.relname NOT LIKE 'pg_%';";

            using (var command = dbConnection.CreateCommand() /* no swagger here because of exception in reliability tests */)
            {
                command.CommandText = queryString;
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ValvavelLogger.Info($"Open LOCK found ownpid={pid} name={Name}: " +
                                       $"Lock Type: {reader["locktype"]}, PID: {reader["pid"]}, Application Name: {reader["application_name"]}, " +
                                       $"Transaction ID: {reader["transactionid"]}, Database: {reader["database"]}, " +
                                       $"Table Name: {reader["tablename"]}");
                    }
                }
            }

        }

        /// <summary>
        /// Matches only when the pid forms the whole numeric tail of the gid. With pid 123:
        /// "tx_123" and "123" match, "tx1123" does not (a digit comes before the pid), and "tx_12"
        /// does not.
        /// </summary>
        private static bool EndsWithPid(string gid, int pid)
        {
            var pidText = pid.ToString();
            if (!gid.EndsWith(pidText))
                return false;
            return gid.Length == pidText.Length || !char.IsDigit(gid[gid.Length - pidText.Length - 1]);
        }

        private static int GetOwnPid(DbConnection dbConnection)
        {
            var pid = 1;
            using (var command = dbConnection.CreateCommand())
            {
                // every pid can have an open prepared transaction, except the own pid
                command.CommandText = "SELECT pg_backend_pid()";
                // pg_backend_pid returns the server process serving this connection. The result is
                // unboxed directly as int.
                pid = (int)command.ExecuteScalar();
            }

            return pid;
        }
    }
}

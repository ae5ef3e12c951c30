/*
 * Runs the configured actions of an entity type: SQL commands and stored procedures looked up by
 * name in the entity context's action configuration. For a command, LoadCommand supplies the SQL
 * and CreateSqlStatement rewrites named parameters when the provider only supports positional
 * ones. The command is then executed with rendered parameter names. For a stored procedure, the
 * configured parameters are bound from the caller's values by name and executed, and the resulting
 * values are converted by DbType back into the caller's collection. Both paths check disposal
 * first and release SA parameters in a finally block.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Valvavel.Core.Persistence.Configuration;
using Valvavel.Core.Persistence.Utilities;
using VALVAVEL.Core.Persistence.v3._0.Resources;
using VALVAVEL.Core.Diagnostics.LoggingV4;


namespace Valvavel.Core.Persistence.Runtime
{
    public class ActionMapper<T> : Mapper<T>, IActionMapper
        where T : class, IAction
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region IActionMapper Members

        public int Execute(ICommandInfo commandInfo, ISqlParameterCollection parameters)
        {
            CheckIfObjectIsDisposed();

            ISqlRenderer renderer = GetSqlRenderer(false);

            string sqlQuery;
            // The returned collection replaces the caller's: for positional providers it is the
            // one built while rewriting the SQL, otherwise it is the same instance.
            parameters = CreateSqlStatement(renderer, parameters, commandInfo, out sqlQuery);

            var dbProvider = DatabaseProvider;

            using (var command = dbProvider.NewCommand())
            {
                try
                {
                    SqlStatementTracer.TraceSqlQuery(sqlQuery);
                    command.CommandText = sqlQuery;

                    if (parameters != null)
                    {
                        foreach (ISqlParameter parameter in parameters)
                        {
                            // Names go through the same renderer that produced the SQL so that the
                            // command's parameter names match its placeholders; the DbType
                            // argument is left null, so the provider decides the type.
                            string name = renderer.RenderParameter(parameter.Name);
                            IDbDataParameter dbParameter = dbProvider.CreateParameter(command, name, parameter.Value, null);
                            command.Parameters.Add(dbParameter);
                        }
                    }

                    using (new DatabaseConnectionScope(dbProvider))
                    {
                        // The connection scope covers only execution, and the method returns the
                        // affected-row count that ExecuteNonQuery reports.
                        return command.ExecuteNonQuery();
                    }
                }
                finally
                {
                    // Being in finally, this runs even when building or executing throws, and
                    // before the using block disposes the command.
                    SAParameterDisposer.DisposeSAParameters(command);
                }
            }
        }

        public void Execute(IStoredProcedureInfo storedProcedureInfo, ISqlParameterCollection parameters)
        {
            CheckIfObjectIsDisposed();

            // The lookup logs an error and returns null when no configuration has the requested
            // name.
            StoredProcedureConfiguration storedProcedureConfiguration = LoadStoredProcedureConfig(storedProcedureInfo);

            var dbProvider = DatabaseProvider;

            using (var command = dbProvider.NewCommand())
            {
                try
                {
                    // DBName is the procedure's name in the database, while Name is the configured
                    // key used to find it.
                    command.CommandText = storedProcedureConfiguration.DBName;
                    command.CommandType = CommandType.StoredProcedure;

                    // Every configured parameter is added in configuration order, whether or not
                    // the caller supplied a value for it.
                    foreach (StoredProcedureParameterConfiguration storedProcedureParameterConfiguration in storedProcedureConfiguration.Parameters)
                    {
                        object storedProcParamValue = null;

                        if (parameters != null)
                        {
                            foreach (ISqlParameter parameter in parameters)
                            {
                                // String == is an ordinal, case-sensitive comparison. The first
                                // match wins, and a configured parameter with no match is sent
                                // with a null value.
                                if (parameter.Name == storedProcedureParameterConfiguration.Name)
                                {
                                    storedProcParamValue = parameter.Value;
                                    break;
                                }
                            }
                        }

                        IDbDataParameter dbParameter = dbProvider.CreateParameter(command, storedProcedureParameterConfiguration.DBName,
                                                                                  storedProcParamValue, storedProcedureParameterConfiguration.Type,
                                                                                  storedProcedureParameterConfiguration.Size, storedProcedureParameterConfiguration.Direction);
                        command.Parameters.Add(dbParameter);
                    }

                    using (new DatabaseConnectionScope(dbProvider))
                    {
                        command.ExecuteNonQuery();
                    }

                    // The caller's collection is emptied and refilled with one entry per
                    // configured parameter, named by the configured Name and holding the value
                    // read back from the command, including output values; with a null collection
                    // nothing is read back.
                    if (parameters != null)
                    {
                        parameters.Clear();

                        foreach (StoredProcedureParameterConfiguration to in storedProcedureConfiguration.Parameters)
                        {
                            // The lookup uses DBName because that is the name the parameter was
                            // added under.
                            IDbDataParameter dbParameter = (IDbDataParameter)command.Parameters[to.DBName];
                            ParameterInfo pi = new ParameterInfo(to.Name);
                            SqlParameter sqlParameter;

                            switch (to.Type)
                            {
                                case DbType.AnsiString:
                                case DbType.String:
                                case DbType.AnsiStringFixedLength:
                                case DbType.StringFixedLength:
                                    sqlParameter = new SqlParameter(pi,
                                                                    Convert.ToString(dbParameter.Value, CultureInfo.InvariantCulture));
                                    break;
                                case DbType.Guid:
                                    sqlParameter = new SqlParameter(pi,
                                                                    new Guid(Convert.ToString(dbParameter.Value, CultureInfo.InvariantCulture)));
                                    break;
                                case DbType.Date:
                                case DbType.DateTime:
                                case DbType.Time:
                                    sqlParameter = new SqlParameter(pi,
                                                                    dbParameter.Value is TimeSpan
                                                                        ? DateTime.MinValue.Add((TimeSpan)dbParameter.Value)
                                                                        : Convert.ToDateTime(dbParameter.Value, CultureInfo.InvariantCulture));
                                    break;
                                // Small integer types and booleans all go through
                                // Convert.ToInt32, so the value must convert to Int32 or this
                                // throws.
                                case DbType.Byte:
                                case DbType.Boolean:
                                case DbType.Int16:
                                case DbType.Int32:
                                case DbType.SByte:
                                case DbType.UInt16:
                                    sqlParameter = new SqlParameter(pi,
                                                                    Convert.ToInt32(dbParameter.Value, CultureInfo.InvariantCulture));
                                    break;
                                case DbType.Currency:
                                case DbType.Decimal:
                                // Int64 and the larger unsigned types widen to decimal because
                                // they may not fit in Int32; for example, 5000000000 becomes
                                // 5000000000m.
                                case DbType.Int64:
                                case DbType.UInt32:
                                case DbType.UInt64:
                                case DbType.VarNumeric:
                                    sqlParameter = new SqlParameter(pi,
                                                                    Convert.ToDecimal(dbParameter.Value, CultureInfo.InvariantCulture));
                                    break;
                                case DbType.Double:
                                case DbType.Single:
                                    sqlParameter = new SqlParameter(pi,
                                                                    Convert.ToDouble(dbParameter.Value, CultureInfo.InvariantCulture));
                                    break;
                                case DbType.Xml:
                                default:
                                    // This is thrown after ExecuteNonQuery has already run, when
                                    // the caller's collection has been cleared and only partly
                                    // refilled.
                                    throw new NotSupportedException(
                                        string.Format(CultureInfo.InvariantCulture,
                                                      "Unsupported parameter type: {0}.",
                                                      to.Type));
                            }

                            parameters.Add(sqlParameter);
                        }
                    }
                }
                finally
                {
                    SAParameterDisposer.DisposeSAParameters(command);
                }
            }
        }
        #endregion

        #region Private Members
        protected virtual string LoadCommand(ICommandInfo commandInfo)
        {
            // A null info or an empty name fails at once; a non-empty name that matches no command
            // is handled below.
            if (commandInfo == null || string.IsNullOrEmpty(commandInfo.Name))
            {
                throw new ArgumentException("Unnamed commands are not allowed.", "commandInfo");
            }

            // Context must be an EntityContext or the cast throws. The first command whose name
            // matches exactly is used.
            foreach (CommandConfiguration commandConfiguration in ((EntityContext)Context).GetActionConfiguration(EntityType).CommandList)
            {
                if (commandConfiguration.Name == commandInfo.Name)
                {
                    return commandConfiguration.CommandText;
                }
            }

            // Null is returned after logging, and that null becomes the SQL text.
            _log.Error("Command not found: {0}", commandInfo.Name);
            return null;
        }

        protected virtual StoredProcedureConfiguration LoadStoredProcedureConfig(IStoredProcedureInfo procedureInfo)
        {
            if (procedureInfo == null || string.IsNullOrEmpty(procedureInfo.Name))
            {
                throw new ArgumentException("Unnamed stored procedures are not allowed.", "procedureInfo");
            }

            // This uses the same first-exact-match rule as LoadCommand, but over the stored
            // procedure list.
            foreach (StoredProcedureConfiguration storedProc in ((EntityContext)Context).GetActionConfiguration(EntityType).StoredProcedureList)
            {
                if (storedProc.Name == procedureInfo.Name)
                {
                    return storedProc;
                }
            }

            _log.Error("StoredProcedure not found: {0}", procedureInfo.Name);

            return null;
        }

        private ISqlParameterCollection CreateSqlStatement(ISqlRenderer renderer, ISqlParameterCollection queryParameters, ICommandInfo commandInfo, out string sqlQuery)
        {
            ISqlParameterCollection clonedQueryParameters = queryParameters;
            string sq = LoadCommand(commandInfo);

            if (queryParameters != null)
            {
                // Provider support is checked only when parameters were given; without them, the
                // SQL passes through unchanged for every provider.
                switch (DatabaseProvider.ParameterSupport)
                {
                    case Parameters.Named:
                        break;
                    case Parameters.Positioned:

                        clonedQueryParameters = ReplaceNamedParameters(renderer, queryParameters, ref sq);
                        break;

                    case Parameters.None:
                    default:
                        // Providers with no parameter support, or an unknown mode, cannot run a
                        // parameterised command.
                        throw new NotImplementedException();
                }
            }

            sqlQuery = sq;
            return clonedQueryParameters;
        }

        private static ISqlParameterCollection ReplaceNamedParameters(ISqlRenderer renderer, ISqlParameterCollection queryParameters, ref string sqlQuery)
        {
            SqlParameterReplacer replacer = new SqlParameterReplacer(renderer, queryParameters);
            MatchEvaluator me = replacer.ReplaceParameter;

            // The pattern matches "@" followed by any run of letters, digits and underscores. In
            // "SET a=@x WHERE b=@y_1", the evaluator sees "@x" and then "@y_1", and each match is
            // replaced by the text the evaluator returns.
            Regex regex = new Regex(@"@[A-Za-z0-9_]*");
            sqlQuery = regex.Replace(sqlQuery, me);

            // The collection the replacer built while visiting matches is returned in place of the
            // caller's.
            return replacer.Result;
        }
        #endregion
    }

}

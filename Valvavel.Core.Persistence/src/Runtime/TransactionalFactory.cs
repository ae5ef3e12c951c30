/*
 * Provider factory that hands out TransactionalConnection objects and passes adapters, commands,
 * parameters and command builders through to the provider named in the configuration. The
 * underlying factory is looked up once, in the constructor. Every connection gets the same
 * configuration and an empty connection string, which the caller sets afterwards.
 */
namespace Valvavel.Core.Persistence.Runtime
{
    using System;
    using System.Data.Common;

    /// <summary>
    /// Provider factory that creates <see cref="TransactionalConnection"/> instances.
    /// </summary>
    public sealed class TransactionalFactory
: DbProviderFactory
    {
        #region Fields

        private TransactionalConfiguration _configuration;
        private DbProviderFactory _dbProviderFactory;

        #endregion Fields

        #region Constructor Declaration

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalFactory"/> class.
        /// </summary>
        /// <param name="configuration">Configuration parameters.</param>
        public TransactionalFactory(
            TransactionalConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            this._configuration = configuration;
            // An unregistered invariant name makes GetFactory throw here, at construction, rather
            // than on first use.
            this._dbProviderFactory = DbProviderFactories.GetFactory(configuration.ProviderName);
        }
    
        #endregion Constructor Declaration

        #region Methods

        public override DbDataAdapter CreateDataAdapter()
        {
            return this._dbProviderFactory.CreateDataAdapter();            
        }

        public override DbCommand CreateCommand()
        {
            // Commands come straight from the underlying provider and carry no transaction.
            // Commands made through TransactionalConnection.CreateCommand get the enlisted local
            // transaction attached.
            return this._dbProviderFactory.CreateCommand();
        }

        public override DbConnection CreateConnection()
        {
            return new TransactionalConnection(this._configuration);
        }

        public override DbParameter CreateParameter()
        {
            return this._dbProviderFactory.CreateParameter();
        }

        public override DbCommandBuilder CreateCommandBuilder()
        {
            return this._dbProviderFactory.CreateCommandBuilder();
        }

        #endregion Methods
    }
}

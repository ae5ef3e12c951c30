namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// Transactional configuration for Valvavel.Core.Persistence.Runtime.TransactionalConnection
    /// </summary>
    public class TransactionalConfiguration
    {
        #region Fields

        /// <summary>
        /// Both values are fixed at construction and are not validated here. ProviderName is later
        /// passed to DbProviderFactories, so it must be an installed invariant name.
        /// </summary>
        private readonly string _providerName;
        /// <summary>
        /// Null or empty means the prepare phase votes prepared without running any command.
        /// </summary>
        private readonly string _prepareToCommitCommandText;

        #endregion Fields

        #region Constructor Declaration

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalConfiguration"/> class.
        /// </summary>
        /// <param name="providerName">Invariant name of the ADO.NET mananaged provider to be used as the wrapper provider.</param>        
        /// <param name="prepareToCommitCommandText">DDL command text to execute for preparing resource.</param>
        public TransactionalConfiguration(string providerName, string prepareToCommitCommandText)
        {
            this._providerName = providerName;
            this._prepareToCommitCommandText = prepareToCommitCommandText;
        }

        #endregion Constructor Declaration

        #region Properties

        public string ProviderName
        {
            get { return this._providerName; }
        }

        public string PrepareToCommitCommandText
        {
            get { return this._prepareToCommitCommandText; }
        }

        #endregion Properties
    }
}

using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;


namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
	/// Base class for OleDB based providers.
	/// </summary>
	public abstract class OleDBProvider : DatabaseProvider
	{


        /// <summary>
        /// Only forwards to the base class; derived OleDb providers supply their own connection
        /// string parameter conversion.
        /// </summary>
        protected OleDBProvider(string connection, string name, IDictionary<DatabaseParameter, string> connectionStringParameterConversion)
            : base(connection, name, connectionStringParameterConversion)
        {
            
        }
        


		/// <summary>
		/// This property provides the invariant string used by the
		/// OleDb provider factory.
		/// </summary>
		public override string ProviderFactoryName
		{
			get
			{ 
                return "System.Data.OleDb";
			}
		}
	
		/// <summary>
		/// For OleDb connections the <see cref="Parameters"/>
		/// are always positioned.
		/// </summary>
		public override Parameters ParameterSupport
		{
			get { return Parameters.Positioned; }
		}

		/// <summary>
		/// Copies the provider-specific column type from the schema row before the base class
		/// applies the generic schema info, so the parameter carries the exact OleDb type rather
		/// than one inferred from the value.
		/// </summary>
		protected override void OnSetSchemaInfo(DbParameter parameter, DataRow schemaInfo)
		{
            ((OleDbParameter)parameter).OleDbType =  (OleDbType)schemaInfo[SchemaTableColumn.ProviderType];

			base.OnSetSchemaInfo(parameter, schemaInfo);
		}
    
    }
}

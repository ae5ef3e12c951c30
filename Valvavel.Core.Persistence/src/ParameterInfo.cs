using System.Data;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Contains the information of a parameter.
	/// </summary>
	public sealed class ParameterInfo : IParameterInfo
	{
		/// <summary>
		/// Not readonly because the internal Name setter writes it.
		/// </summary>
		private string _name;
		private readonly bool _isRendered;
		private readonly DataRow _schemaRow;
		/// <summary>
		/// Creates a new instance of the ParameterInfo class
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		public ParameterInfo(string name)
		{
			// This constructor leaves IsRendered false and SchemaRow null.
			this._name = name;
		}

		/// <summary>
		/// Extended constructor of the ParameterInfo class
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="isRendered">A boolean that indicates whether the parameter is rendered.</param>
		/// <param name="schema">A DataRow with schema information pertaining to the parameter.</param>
		public ParameterInfo(string name, bool isRendered, DataRow schema) : this(name)
		{
			this._isRendered = isRendered;
			// Only the reference is kept, so later changes to the row show through SchemaRow.
			this._schemaRow = schema;
		}

		#region IParameterInfo Members

		/// <summary>
		/// Gets the name of the parameter
		/// </summary>
		public string Name
		{
			get
			{
				return this._name;
			}
			// Code in this assembly can rename the parameter after construction; the other fields
			// stay fixed.
			internal set
			{
				this._name = value;
			}
		}

		/// <summary>
		/// Gets a boolean that indicates whether the parameter is rendered.
		/// </summary>
		public bool IsRendered
		{
			get
			{
				return this._isRendered;
			}
		}

		/// <summary>
		/// A DataRow with schema information pertaining to the parameter.
		/// </summary>
		public DataRow SchemaRow
		{
			get
			{
				return _schemaRow;
			}
		}
		#endregion
	}
}

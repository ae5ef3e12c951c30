namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Contains the information about a Select statement.
	/// </summary>
	public sealed class SelectInfo : ISelectInfo
	{
		private string _name;
	
		/// <summary>
		/// Creates a new instance of a SelectInfo class.
		/// </summary>
		/// <param name="name">The name of the select statement.</param>
		public SelectInfo(string name)
		{
			// Only this constructor assigns the name, so it never changes afterwards; null is
			// accepted unchecked.
			this._name = name;
		}

		#region ISelectInfo Members

		/// <summary>
		/// Gets the name of an object.
		/// </summary>
		public string Name
		{
			get
			{
				return this._name;
			}
		}

		#endregion
	}

}

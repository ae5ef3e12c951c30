namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Contains the information of a relation.
	/// </summary>
	public class RelationInfo : IRelationInfo
	{
		private readonly string _name;

		/// <summary>
		/// Creates a new instance of the RelationInfo class.
		/// </summary>
		/// <param name="name">The name of the relation.</param>
		public RelationInfo(string name)
		{
			// Stored as given without checks; a null or empty name is returned unchanged by Name.
			this._name = name;
		}

		#region IRelationInfo Members

		/// <summary>
		/// Gets the name of the relation.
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

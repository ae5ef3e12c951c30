using System;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Facade for the <see cref="GenericQueryEntityAccessor{T}"/> class.
	/// </summary>
	[Obsolete("Use GenericQueryEntityAccessor<T> instead.")]
	public class GenericQueryEntityFacade<T> : GenericQueryEntityAccessor<T> where T : class, IGenericQueryEntity 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GenericQueryEntityFacade{T}"/> class.
		/// </summary>
		public GenericQueryEntityFacade() : base(null) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="GenericQueryEntityFacade{T}"/> class.
		/// </summary>
		public GenericQueryEntityFacade(IEntityContext context) : base(context) { }
	}
}

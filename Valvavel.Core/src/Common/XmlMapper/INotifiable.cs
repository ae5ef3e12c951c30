namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// A notification interface which may be implemented by any
	/// object that wants to be notified of creation and initialization states.
	/// </summary>
	public interface INotifiable
	{
		/// <summary>
		/// Called before any attributes are processed.
		/// </summary>
		void OnObjectCreating(IParsingContext parsingContext);

		/// <summary>
		/// Called when the object has been fully created, and
		/// all its properties has been set.
		/// </summary>
		void OnObjectCreated(IParsingContext parsingContext);
	}
}

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Defines a Model.
    /// A Model has a named collection of Actions and Bindings.
    /// </summary>
    public interface IModel
	{
		IActionDictionary ActionDictionary { get; }
		IBindingDictionary BindingDictionary { get; }
		/// <summary>
		/// Called when an action is requested by name.
		/// </summary>
		void OnActionRequest(string name);
	}
}

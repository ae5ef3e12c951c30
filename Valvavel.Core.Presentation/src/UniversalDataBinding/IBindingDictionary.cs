/*
 * String-keyed bindings with a Changed event; Add takes the binding alone, without a key.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	public interface IBindingDictionary : IDictionary<string, IBinding>
	{
		void Add(IBinding value);
		event System.EventHandler<BindingsChangedEventArgs> Changed;
	}
}

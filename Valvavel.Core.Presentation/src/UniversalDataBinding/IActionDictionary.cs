/*
 * String-keyed UI actions with a Changed event and an Add that takes only the action;
 * IActionSupport runs actions by name through a request event.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Presentation.UniversalDataBinding
{
	public interface IActionDictionary : IDictionary<string, IUIAction>
	{
		void Add(IUIAction value);
		event System.EventHandler<ActionChangedEventArgs> Changed;
	}
	
	internal interface IActionSupport
	{
		void Execute(string name);
		event System.EventHandler<ActionEventArgs> ExecuteRequest;
	}

}

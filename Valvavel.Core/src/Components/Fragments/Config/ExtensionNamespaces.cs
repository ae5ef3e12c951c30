/*
 * Holds a settable list of Namespace entries, which stays null until assigned.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Components.Fragments.Config
{
	public class ExtensionNamespaces
	{
		private IList<Namespace> _namespaces;

		public IList<Namespace> Namespaces
		{
			get { return _namespaces; }
			set { _namespaces = value; }
		}
	}
}

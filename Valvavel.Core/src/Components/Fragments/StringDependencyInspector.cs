/*
 * Collects the type names of a handler's missing dependencies into one string, each followed by a
 * fixed suffix, which the handler uses in its error message.
 */
using System.Text;
using Castle.MicroKernel.Handlers;
using Castle.MicroKernel;
using Castle.Core;

namespace Valvavel.Core.Components.Fragments
{
	class StringDependencyInspector : IDependencyInspector
	{
		public void Inspect(IHandler handler, DependencyModel[] missingDependencies, IKernel kernel)
		{
			foreach (DependencyModel dep in missingDependencies)
			{
				_errorTest.Append(dep.TargetType.Name).Append(" minning,");
			}
		}
		
		public override string ToString()
		{
			return _errorTest.ToString();
		}
		StringBuilder _errorTest = new StringBuilder();
	}
}

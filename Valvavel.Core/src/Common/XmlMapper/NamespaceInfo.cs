using System.Reflection;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// A CLR namespace that an xml namespace maps to, with the assembly (or its name) that holds its types.
	/// </summary>
	public class NamespaceInfo
	{
		private readonly string _namespaceName;
		private readonly string _assemblyName;
		private readonly Assembly _assembly;

		public NamespaceInfo(string namespaceName, string assemblyName)
		{
			_namespaceName = namespaceName;
			_assemblyName = assemblyName;
		}

		public NamespaceInfo(string namespaceName, Assembly assembly)
		{
			_namespaceName = namespaceName;
			_assembly = assembly;
			_assemblyName = assembly.FullName;
		}

		public string NamespaceName
		{
			get { return _namespaceName; }
		}

		public string AssemblyName
		{
			get { return _assemblyName; }
		}

		public Assembly Assembly
		{
			get { return _assembly; }
		}
	}
}

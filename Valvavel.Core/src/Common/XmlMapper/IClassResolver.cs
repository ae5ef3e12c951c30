using System;
using System.Xml;
using Valvavel.Core.Common.Serializer;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Defines the contract for resolving a <see cref="XmlNode"/> with a respective
	/// class.
	/// </summary>
	public interface IClassResolver
	{
		#region Methods

		/// <summary>
		/// Resolves the type of the given xml node.
		/// </summary>
		/// <param name="parentContext">The parent parsing context.</param>
		/// <param name="instanceNode">The xml node the type should be resolved for.</param>
		/// <returns>The resovled .NET type.</returns>
		Type ResolveType(IParsingContext parentContext, XmlNode instanceNode);

		/// <summary>
		/// Map a CLR type to the a namespace and name that can be used for xml.
		/// </summary>
		/// <param name="type">The CLR that should be searched for a mapping.</param>
		/// <param name="xmlNamespace">Resulting xml namespace.</param>
		/// <param name="xmlName">Resulting xmlName.</param>
		void MapType(Type type, out string xmlNamespace, out string xmlName);

		#endregion
	}
}

/*
 * Declares a pluggable service that turns an XML type name and namespace into a CLR type.
 */
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Common.XmlMapper
{
	public interface ITypeResolverService
	{
		Type ResolveType(
			IParsingContext context,
			string typeName,
			string xmlNamespace,
			IList<NamespaceInfo> namespaces,
			bool ignoreCase);
	}
}

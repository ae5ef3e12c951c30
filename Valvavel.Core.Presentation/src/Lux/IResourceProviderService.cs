/*
 * Named resources parsed from XML documents, looked up by name through the indexer and enumerable;
 * a provider can merge the resources of one or several other providers.
 */
using System.Collections.Generic;
using System.Xml;

namespace Valvavel.Core.Presentation.Lux
{
	public interface IResource
	{
		string Name
		{
			get;
		}
		object Value
		{
			get;
		}
	}
	
	public interface IResourceProviderService : IEnumerable<IResource>
	{
		void ParseResourceDocument(XmlDocument resourceDocument);

		IResource this[string resourceName]
		{
			get;
		}

		void MergeProvider(IResourceProviderService provider);
		void MergeProvider(IEnumerable<IResourceProviderService> providers);

	}
}

using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Presentation.Lux
{
    /// <summary>
    /// Resources are named objects, which will be looked up by their names and delivered to the requesting
    /// program part on a specific request. Resources are defined in <see cref="ResourceProvider">resource
    /// definition documents</see>, which is an XML document which must have a specific format described 
    /// in the corresponding file format documentation.
    /// </summary>
    public class ResourceProvider : IResourceProviderService, IEnumerable<IResource>
    {
        #region Static Data
        /// <summary>
        /// This is read on every ParseResourceDocument call, so changing it affects documents
        /// parsed later, including in providers that already exist.
        /// </summary>
        private static bool _lazyResourceParsing = true;
        #endregion

        #region Instance Data
        private Dictionary<string, ResourceNodeInfo> _resources = new Dictionary<string, ResourceNodeInfo>();
        private Dictionary<string, IResource> _additionalMergedResources = new Dictionary<string, IResource>();
        #endregion

        #region ResourceProvider Interface
		/// <summary>
		/// Gets and sets the default parsing order for resources. Setting this property to <c>true</c> causes all
		/// new created resource providers to load their resources in a lazy manner. This means that they will
		/// only be loaded once the are accessed. Performance might be increased by using the lazy approach. Setting
		/// this property to <c>false</c> causes all resource providers to parse their resources immediately once a
		/// resource definition file is given. The default value for this property is <c>true</c>.
		/// </summary>
		public static bool LazyResourceParsing
		{
			get { return _lazyResourceParsing; }
			set { _lazyResourceParsing = value; }
		}

        /// <summary>
        /// Parses the <paramref name="resourceDocument">resource document</paramref> and adds all resources that are
        /// defined in the document to this instance.
        /// </summary>
        public virtual void ParseResourceDocument(XmlDocument resourceDocument)
        {
            if (resourceDocument == null)
                throw new ArgumentNullException("resourceDocument");

            // One deserializer is shared by every resource of the document. Link and style
            // processing is switched off because resource documents only define values.
            LuxDeserializer deserializer = new LuxDeserializer();
            deserializer.ProcessResourceLinks = false;
            deserializer.ProcessStyleLinks = false;
            deserializer.ProcessStyles = false;

            // Pre-Process document to pull some stuff like AutoLoad properties for schemata up-to-date
            deserializer.PreProcessDocument(resourceDocument);

            XmlElement resourceDocumentElement = resourceDocument.DocumentElement;

            if ((resourceDocumentElement.NamespaceURI != LuxDeserializer.SpecialNamespace) || (resourceDocumentElement.LocalName != "Resources"))
                throw new ResourceException(
                    Res.String["Resources.Error.InvalidResourceDefinitionDocument", resourceDocument.BaseURI]);
            // Any direct child that is not a comment, whitespace or element fails the whole
            // document. Resources read before the failure stay registered.
            foreach (XmlNode node in resourceDocumentElement.ChildNodes)
            {
                // Comments are omitted
                if ((node.NodeType == XmlNodeType.Comment)
                    || (node.NodeType == XmlNodeType.Whitespace))
                    continue;

                if (node.NodeType != XmlNodeType.Element)
                    throw new ResourceException(
                        Res.String["Resources.Error.InvalidResourceDefinitionDocument", resourceDocument.BaseURI]);

                XmlAttribute nameAttribute = node.Attributes["Name"];
                XmlElement element = (XmlElement)node;
                // The name must be an attribute with no namespace. A namespaced Name attribute is
                // treated as missing.
                if ((nameAttribute == null) || (!string.IsNullOrEmpty(nameAttribute.NamespaceURI)))
                    throw new ResourceException(
                        Res.String["Resources.Error.ResourceWithNoName", XmlMapperBase.GetNodeInformation(element)]);

                ResourceNodeInfo info = new ResourceNodeInfo(nameAttribute.Value, element, deserializer);

                // Names must be unique across both dictionaries. A duplicate throws, even if the
                // earlier one came from a merged provider.
                ThrowExceptionOnDuplicateResource(this, info.ResourceName, info.XPath);

                _resources[info.ResourceName] = info;

                // In eager mode each resource is built as soon as it is read, so an error in any
                // resource surfaces from this call.
                if (!LazyResourceParsing)
                    info.ProcessResourceNode();
            }
        }
        #endregion

		#region IResourceProviderService Members

		/// <summary>
		/// Implements <see cref="IResourceProviderService">IResourceProviderService</see>.<see cref="IResourceProviderService.this [string]">this [string]</see>.
		/// </summary>
		public IResource this[string resourceName]
		{
			get
			{
				ResourceNodeInfo info = null;
				IResource resource = null;

				// Native entries are checked first. The merged dictionary is consulted only when
				// the name is not found among them.
				if(!_resources.TryGetValue(resourceName, out info)
					&& !_additionalMergedResources.TryGetValue(resourceName, out resource))
					throw new ResourceException(
						Res.String["Resources.Error.NoSuchResource",resourceName]);

				if(resource != null)
					return resource;

				return info.Resource;
			}
		}
		/// <summary>
		/// Implements <see cref="IResourceProviderService">IResourceProviderService</see>.<see cref="IResourceProviderService.MergeProvider(IResourceProviderService)">MergeProvider(IResourceProviderService)</see>.
		/// </summary>
		public void MergeProvider(IResourceProviderService provider)
		{
			MergeProviders(provider, this);
		}
		/// <summary>
		/// Implements <see cref="IResourceProviderService">IResourceProviderService</see>.<see cref="IResourceProviderService.MergeProvider(IEnumerable&lt;IResourceProviderService&gt;)">MergeProvider(IEnumerable&lt;IResourceProviderService&gt;)</see>.
		/// </summary>
		public void MergeProvider(IEnumerable<IResourceProviderService> providers)
		{
			foreach (IResourceProviderService provider in providers)
				MergeProviders(provider, this);
		}

        /// <summary>
        /// Returns an enumerator over all resources that are registered in this provider.
        /// </summary>
        public IEnumerator<IResource> GetEnumerator()
        {
            // Copy a list of all resources
            List<IResource> copy = new List<IResource>();
            // Enumerating forces every lazy resource to be processed. Any resource error therefore
            // surfaces here.
            foreach (ResourceNodeInfo info in _resources.Values)
                copy.Add(info.Resource);
            foreach (IResource resource in _additionalMergedResources.Values)
                copy.Add(resource);

            return copy.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Copy a list of all resources
            List<IResource> copy = new List<IResource>();
            foreach (ResourceNodeInfo info in _resources.Values)
                copy.Add(info.Resource);
            foreach (IResource resource in _additionalMergedResources.Values)
                copy.Add(resource);

            return copy.GetEnumerator();
        }
		#endregion

		#region MergeSupport
		private static void MergeProviders(IResourceProviderService source, ResourceProvider target)
		{
			ResourceProvider p = source as ResourceProvider;

			// A provider of the same class hands over its node infos, so its lazy or processed
			// state is shared with the target and not copied.
			if(p != null)
			{
				// We are allowed to retrieve the resources of this provider unprocessed from the nodes
				foreach(ResourceNodeInfo info in p._resources.Values)
				{
					// A duplicate name throws partway through the merge. Entries merged before it
					// remain in the target.
					ThrowExceptionOnDuplicateResource(target, info.ResourceName, info.XPath);
					target._resources[info.ResourceName] = info;
				}
			}
			else
				// We obviously do not know anything about the provider, so simply enumerate it and collect
				// its resources.
				foreach(IResource resource in source)
				{
					// No node location is known for foreign resources, so the error message gets
					// an empty location.
					ThrowExceptionOnDuplicateResource(target, resource.Name, string.Empty);
					target._additionalMergedResources[resource.Name] = resource;
				}
		}
		private static void ThrowExceptionOnDuplicateResource(ResourceProvider provider, string resourceName, string xPathInfo)
		{
			if(provider._resources.ContainsKey(resourceName))
				throw new ResourceException(
					Res.String["Resources.Error.DuplicateResourceName",xPathInfo,resourceName]);
			if(provider._additionalMergedResources.ContainsKey(resourceName))
				throw new ResourceException(Res.String["Resources.Error.DuplicateResourceName", xPathInfo, resourceName]);
		}
		#endregion
    }
}

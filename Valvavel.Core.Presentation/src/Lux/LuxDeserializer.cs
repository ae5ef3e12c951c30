namespace Valvavel.Core.Presentation.Lux
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Xml;

	using Valvavel.Core.Common.XmlMapper;

	/// <summary>
	/// Deserialize lux user interface definition files.
	/// </summary>
	public class LuxDeserializer : XmlMapperBase
	{
		#region Private and protected fields.

		private const string _defaultNamespace = "http://www.tallatix.de/lux/default";
		private const string _specialNamespace = "http://www.tallatix.de/lux/2005";

		private IStyleProviderService _styleProvider;
		private IResourceProviderService _resourceProvider;
		private ITagHandlerService _tagHandler;
		private IFileReferenceResolverService _referenceResolverService;

		private bool _processResourceLinks = true;
		private bool _processStyleLinks = true;
		private bool _processStyles = true;
		private List<string> _ids = new List<string>();
		private Dictionary<string, ICustomNodeHandler> _nodeHandlers = new Dictionary<string, ICustomNodeHandler>();
		private IList<UnmappedPropertyInfo> unmappedObjectPropertyInfo = new List<UnmappedPropertyInfo>();

		private static bool _cacheStyleDefinitions = true;
		private static bool _cacheResourceDefinitions = true;
		private static Dictionary<string, IStyleProviderService> _styleProviderCache = new Dictionary<string, IStyleProviderService>();
		private static Dictionary<string, IResourceProviderService> _resourceProviderCache = new Dictionary<string, IResourceProviderService>();

		#endregion

		#region Public properties.
		public static string DefaultNamespace
		{
			get { return _defaultNamespace; }
		}
		public static string SpecialNamespace
		{
			get { return _specialNamespace; }
		}

		/// <summary>
		/// Return the style provider instance associated with <see cref="LuxDeserializer"/>.
		/// </summary>
		public IStyleProviderService StyleProvider
		{
			get { return this._styleProvider; }
		}

		/// <summary>
		/// Return the resource provider instance associated with <see cref="LuxDeserializer"/>.
		/// </summary>
		public IResourceProviderService ResourceProvider
		{
			get { return this._resourceProvider; }
		}

		/// <summary>
		/// Return the tag handler instance associated with <see cref="LuxDeserializer"/>.
		/// </summary>
		public ITagHandlerService TagHandler
		{
			get { return this._tagHandler; }
		}

		/// <summary>
		/// Return the reference resolve instance associated with <see cref="LuxDeserializer"/>.
		/// </summary>
		public IFileReferenceResolverService ReferenceResolver
		{
			get { return this._referenceResolverService; }
		}

		/// <summary>
		/// Get or set the flag indicating whether resource links in definition files are processed.
		/// </summary>
		public bool ProcessResourceLinks
		{
			get { return this._processResourceLinks; }
			set { this._processResourceLinks = value; }
		}

		/// <summary>
		/// Get or set the flag indicating whether style links in definition files are processed.
		/// </summary>
		public bool ProcessStyleLinks
		{
			get { return this._processStyleLinks; }
			set { this._processStyleLinks = value; }
		}

		/// <summary>
		/// Get or set the flag indicating whether 'Style' attributes on elements are processed.
		/// </summary>
		public bool ProcessStyles
		{
			get { return this._processStyles; }
			set { this._processStyles = value; }
		}

		/// <summary>
		/// Get or set the flag indicating whether style library references in definition files are cached.
		/// </summary>
		public static bool CacheStyleDefinitions
		{
			get { return _cacheStyleDefinitions; }
			set { _cacheStyleDefinitions = value; }
		}

		/// <summary>
		/// Get or set the flag indicating whether resource library references in definition files are cached.
		/// </summary>
		public static bool CacheResourceDefinitions
		{
			get { return _cacheResourceDefinitions; }
			set { _cacheResourceDefinitions = value; }
		}

		public IList<UnmappedPropertyInfo> UnmappedObjectPropertyInfo
		{
			get { return this.unmappedObjectPropertyInfo; }
		}

		public LuxDeserializer()
			: this(true)
		{
		}

		#endregion

		#region Construction and finalization.
		/// <summary>
		/// Initializes a new instance of the <see cref="LuxDeserializer" /> class.
		/// </summary>
		protected LuxDeserializer(bool registerDefaultNodeHandlers)
		{
			// We want to handle indirect references to deserialized objects 
			// via Name properties (e.g. <Element>TextBox1</Element>).
			AttachEvents = true;

			this._styleProvider = CreateService<IStyleProviderService>(typeof(StyleProvider));
			this._resourceProvider = CreateService<IResourceProviderService>(typeof(ResourceProvider));
			this._tagHandler = CreateService<ITagHandlerService>(typeof(TagHandler));
			this._referenceResolverService = CreateService<IFileReferenceResolverService>(typeof(VfsReferenceResolverService));

			if (registerDefaultNodeHandlers)
			{
				ComponentNodeHandler handler = new ComponentNodeHandler();
				this.RegisterNodeHandler(SpecialNamespace, "Components", handler);
				this.RegisterNodeHandler(SpecialNamespace, "ProvideProperty", handler);
			}
		}
		#endregion

		#region Deserialization methods.
		/// <summary>
		/// Creates an instance of a .NET object from the lux document root node
		/// located at the provided reference path (reference path relative to the
		/// virtual file system). In addition an initialized parsing context structure
		/// is returned to the caller providing information about the XML to object
		/// mapping and about further object creation.
		/// </summary>
		/// <param name="vfsReferencePath">
		/// The reference path in the virtual file system.
		/// </param>
		/// <param name="parsingContext">
		/// An initialized parsing context structure provided by the mapping engine.
		/// </param>
		/// <param name="targetObject">
		/// (Optional) The object to deserialize the lux file into.
		/// </param>
		/// <returns>
		/// The newly created object returned by the mapping engine.
		/// </returns>
		public object CreateObject(string vfsReferencePath, object targetObject, out IParsingContext parsingContext)
		{
			if (String.IsNullOrEmpty(vfsReferencePath))
			{
				throw new ArgumentNullException("vfsReferencePath");
			}

			Stream luxStream;
			if (targetObject == null)
			{
				luxStream = this._referenceResolverService.GetStream(vfsReferencePath);
			}
			else
			{
				luxStream = this._referenceResolverService.GetStream(targetObject.GetType().Assembly, vfsReferencePath);
			}

			using (luxStream)
			{
				object createdObject = CreateObject(luxStream, targetObject, out parsingContext);
				SolveUnmappedPropertyInfo(createdObject as Control);

				return createdObject;
			}
		}

		/// <summary>
		/// Return the underlying services provided by the <see cref="LuxDeserializer"/> service.
		/// </summary>
		public override object GetService(Type serviceType)
		{
			if (serviceType == null)
			{
				throw new ArgumentNullException("serviceType");
			}

			// Check if the request service type is is handled by a known type converter.
			if (serviceType == typeof(IFileReferenceResolverService))
			{
				return this._referenceResolverService;
			}
			if (serviceType == typeof(ITagHandlerService))
			{
				return this._tagHandler;
			}
			if (serviceType == typeof(IStyleProviderService))
			{
				return this._styleProvider;
			}
			if (serviceType == typeof(IResourceProviderService))
			{
				return this._resourceProvider;
			}

			return base.GetService(serviceType);
		}
		#endregion

		#region Base class methods.
		/// <summary>
		/// Override method called from base class as soon as the loading of the document has finished.
		/// </summary>
		/// <param name="document">The loaded document.</param>
		protected override void OnPreProcessDocument(XmlDocument document)
		{
			base.OnPreProcessDocument(document);

			ProcessRootProcessingInstructions();

			ResolveLinks();
		}

		protected override bool OnObjectCreating(IParsingContext objectContext)
		{
			object obj = objectContext.RelatedObject;
			Type objType = obj.GetType();
			XmlElement xmlElem = objectContext.RelatedXmlElement;

			if (obj is ISupportInitialize)
			{
				try
				{
					((ISupportInitialize)obj).BeginInit();
				}
				catch (XmlMapperException)
				{
					throw;
				}
				catch (Exception exc)
				{
					string message = Res.String["LuxDeserializer.Error.ISupportInitializeBeginInit", GetNodeInformation(xmlElem), objType, exc.Message];

					throw new LuxDeserializerException(message, exc);
				}
			}

			if (this.ProcessStyles)
			{
				ApplyContentStyles(objectContext.ParentContext, objectContext.RelatedObject);
			}

			return base.OnObjectCreating(objectContext);
		}

		protected override void OnObjectCreated(IParsingContext objectContext)
		{
			object obj = objectContext.RelatedObject;
			Type objType = obj.GetType();
			XmlElement xmlElem = objectContext.RelatedXmlElement;

			if (obj is ISupportInitialize)
			{
				try
				{
					((ISupportInitialize)obj).EndInit();
				}
				catch (XmlMapperException)
				{
					throw;
				}
				catch (Exception exc)
				{
					string message = Res.String["LuxDeserializer.Error.ISupportInitializeEndInit", GetNodeInformation(xmlElem), objType, exc.Message];

					throw new LuxDeserializerException(message, exc);
				}
			}

			base.OnObjectCreated(objectContext);
		}

		protected override XmlMapperBase.ParseMethod DetermineParseMethod(IParsingContext context, XmlNode node, IDataMember collectionDataMember)
		{
			if (IsIncludeInstruction(node))
			{
				ProcessIncludeInstruction((XmlProcessingInstruction)node);
				return ParseMethod.Dynamic;
			}

			XmlElement elem = node as XmlElement;
			if (elem != null)
			{
				XmlAttribute useExistingItemAttr = elem.Attributes.GetNamedItem("UseExistingItem", _specialNamespace) as XmlAttribute;
				if (useExistingItemAttr != null)
				{
					int index;
					if (!int.TryParse(useExistingItemAttr.Value, out index))
					{
						throw new LuxDeserializerException(Res.String["LuxDeserializer.Error.InvalidUseExistingItemAttribute", GetNodeInformation(elem), collectionDataMember.Name]);
					}

					if (index < 0)
					{
						throw new LuxDeserializerException(Res.String["LuxDeserializer.Error.UseExistingItemAttributeInvalidIndex", GetNodeInformation(elem), collectionDataMember.Name, index]);
					}

					IEnumerable collection = collectionDataMember.GetValue(context.RelatedObject) as IEnumerable;
					if (collection == null)
					{
						throw new LuxDeserializerException(Res.String["LuxDeserializer.Error.UseExistingItemAttributeInvalidCollection", GetNodeInformation(elem), collectionDataMember.Name]);
					}

					IEnumerator enumerator = collection.GetEnumerator();
					for (int i = index; i >= 0; i--)
					{
						if (!enumerator.MoveNext())
						{
							throw new LuxDeserializerException(Res.String["LuxDeserializer.Error.UseExistingItemAttributeInvalidIndex", GetNodeInformation(elem), collectionDataMember.Name, index]);
						}
					}

					object obj = enumerator.Current;

					IParsingContext unusedContext;
					CreateObject(elem, context, obj, out unusedContext, null);

					return ParseMethod.Null;
				}
			}

			return base.DetermineParseMethod(context, node, collectionDataMember);
		}

		protected override void ParseObjectChild(IParsingContext objectContext, XmlElement childNode)
		{
			if (childNode.NodeType == XmlNodeType.Element)
			{
				ICustomNodeHandler handler = this.GetNodeHandler(childNode.NamespaceURI, childNode.LocalName);
				if (handler != null)
				{
					handler.ProcessNode(objectContext, childNode);
					return;
				}
			}

			base.ParseObjectChild(objectContext, childNode);
		}

		protected override object ConvertFromInvariantString(Type objectType, IDataMember dataMember, string value, IParsingContext context)
		{
			if (this._tagHandler.IsTagValue(value, context))
			{
				return this._tagHandler.ProcessTagValue(value, objectType, dataMember, context);
			}

			object returnValue = base.ConvertFromInvariantString(objectType, dataMember, value, context);
			if (returnValue == null)
			{
				if (!String.IsNullOrEmpty(value))
				{
					bool bFoundSame = false;
					if (this._nodeHandlers != null)
					{ 
						foreach (KeyValuePair<string, ICustomNodeHandler> pair in this._nodeHandlers)
						{
							foreach (Component comp in pair.Value.DeserializedComponents())
							{
								PropertyInfo prop = comp.GetType().GetProperty("Name");
								if (prop != null && prop.GetValue(comp, null).ToString() == value)
								{
									bFoundSame = true;
									return comp;
								}
							}
						}
					}

					if(!bFoundSame)
					{ 
                        var unmappedPropertyInfo = new UnmappedPropertyInfo();
                        unmappedPropertyInfo.RelatedObject = context.RelatedObject;
                        unmappedPropertyInfo.DataMember = dataMember;
                        unmappedPropertyInfo.PropertyValue = value;
                        this.UnmappedObjectPropertyInfo.Add(unmappedPropertyInfo);
					}
				}
			}

			return returnValue;
		}

		protected override IDataMember GetDataMember(IParsingContext objectContext, string propertyName)
		{
			PropertyDescriptor descriptor = TypeDescriptor.GetProperties(objectContext.RelatedObject)[propertyName];
			if (descriptor != null)
			{
				return new PropertyDescriptorDataMember(descriptor);
			}

			return null;
		}
		#endregion

		#region Public methods.
		public void RegisterNodeHandler(string xmlNamespace, string nodeName, ICustomNodeHandler handler)
		{
			if (xmlNamespace == null)
			{
				throw new ArgumentNullException("xmlNamespace");
			}
			if (String.IsNullOrEmpty(nodeName))
			{
				throw new ArgumentNullException("nodeName");
			}
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}

			string combined = xmlNamespace + nodeName;

			if (this._nodeHandlers.ContainsKey(combined))
			{
				this._nodeHandlers[combined].OnUnregistered(this);
			}
			this._nodeHandlers[combined] = handler;

			handler.OnRegistered(this);
		}

		public ICustomNodeHandler GetNodeHandler(string xmlNamespace, string nodeName)
		{
			if (xmlNamespace == null)
			{
				throw new ArgumentNullException("xmlNamespace");
			}
			if (String.IsNullOrEmpty(nodeName))
			{
				throw new ArgumentNullException("nodeName");
			}

			string combined = xmlNamespace + nodeName;

			ICustomNodeHandler handler = null;
			this._nodeHandlers.TryGetValue(combined, out handler);

			return handler;
		}

		public void UnregisterNodeHandler(string xmlNamespace, string nodeName)
		{
			if (xmlNamespace == null)
			{
				throw new ArgumentNullException("xmlNamespace");
			}
			if (String.IsNullOrEmpty(nodeName))
			{
				throw new ArgumentNullException("nodeName");
			}

			string combined = xmlNamespace + nodeName;

			if (this._nodeHandlers.ContainsKey(combined))
			{
				this._nodeHandlers[combined].OnUnregistered(this);
			}
			this._nodeHandlers.Remove(combined);
		}
		#endregion

		#region Protected methods.
		#region Preprocessing document methods.
		/// <summary>
		/// Parse the mapping and reference instructions in the root
		/// node of the xml document.
		/// </summary>
		private void ProcessRootProcessingInstructions()
		{
			foreach (XmlNode childNode in this.CurrentDocument.ChildNodes)
			{
				if (IsMappingInstruction(childNode))
				{
					ProcessMappingInstruction((XmlProcessingInstruction)childNode);
				}
				else if (IsIncludeInstruction(childNode))
				{
					throw new LuxDeserializerException(Res.String["LuxDeserializer.Error.IncludeProcessingInstructionNotInRoot", childNode.OuterXml]);
				}
			}
		}

		/// <summary>
		/// Test if an the node is a mapping instruction.
		/// </summary>
		/// <param name="node">The node to test.</param>
		/// <returns>true if the node is a mapping instruction.</returns>
		private static bool IsMappingInstruction(XmlNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			if (node.NodeType != XmlNodeType.ProcessingInstruction)
			{
				return false;
			}

			if (String.Compare(node.Name, "mapping", true, CultureInfo.InvariantCulture) == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Test if an the node is an include instruction.
		/// </summary>
		/// <param name="node">The node to test.</param>
		/// <returns>true if the node is an include instruction.</returns>
		private static bool IsIncludeInstruction(XmlNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			if (node.NodeType != XmlNodeType.ProcessingInstruction)
			{
				return false;
			}

			if (String.Compare(node.Name, "include", true, CultureInfo.InvariantCulture) == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Process a mapping instruction.
		/// </summary>
		/// <param name="node">The mapping instruction node.</param>
		private void ProcessMappingInstruction(XmlProcessingInstruction node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			// Parse the mapping instruction.
			string foundXmlNs = null;
			string foundClrNs = null;
			string foundAssembly = null;
			Dictionary<string, string> parsedAttrs = XmlMapperBase.ConvertProcessingInstructionToAttributes(node);
			foreach (string attr in parsedAttrs.Keys)
			{
				if (attr == "XmlNamespace")
				{
					foundXmlNs = parsedAttrs[attr];
				}
				if (attr == "ClrNamespace")
				{
					foundClrNs = parsedAttrs[attr];
				}
				if (attr == "Assembly")
				{
					foundAssembly = parsedAttrs[attr];
				}
			}

			// Test that we have all attributes.
			if (foundXmlNs == null || foundClrNs == null || foundAssembly == null)
			{
				throw new LuxDeserializerException(Res.String["LuxDeserializer.Error.InvalidMappingProcessingInstruction", node.OuterXml]);
			}

			// Add the namespace declaration.
			this.AddNamespace(foundXmlNs, foundClrNs, foundAssembly);
		}

		/// <summary>
		/// Process a reference instruction.
		/// </summary>
		/// <param name="node">The reference instruction node.</param>
		private void ProcessIncludeInstruction(XmlProcessingInstruction node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			string referencePath = node.Value.Trim();

			using (Stream stream = this.ReferenceResolver.GetStream(referencePath))
			{
				using (StreamReader reader = new StreamReader(stream))
				{
					XmlDocumentFragment fragment = node.OwnerDocument.CreateDocumentFragment();
					fragment.InnerXml = reader.ReadToEnd();

					node.ParentNode.InsertBefore(fragment, node);
					node.ParentNode.RemoveChild(node);
				}
			}
		}
		#endregion

		#region Other methods.
		/// <summary>
		/// Initialize the document with default namespace mappings.
		/// </summary>
		protected override void SetDefaultNamespaces()
		{
			base.SetDefaultNamespaces();

			foreach (Type type in GetDefaultTypes())
			{
				this.AddNamespace(DefaultNamespace, type.Namespace, type.Assembly);
			}
		}

		/// <summary>
		/// Specify all assemblies that are default namespaces.
		/// </summary>
		public static Type[] GetDefaultTypes()
		{
			return new Type[] {
				typeof(LuxDeserializer),
				typeof(Form),
				typeof(System.Drawing.Bitmap),
				typeof(System.Drawing.Imaging.BitmapData),
				typeof(object)
			};
		}

		private void ResolveLinks()
		{
			var stylesToMerge = new List<IStyleProviderService>();
			var resourcesToMerge = new List<IResourceProviderService>();

			foreach (XmlNode childNode in this.CurrentDocument.ChildNodes)
			{
				if ((childNode.NodeType == XmlNodeType.ProcessingInstruction) && (childNode.Name == "Link"))
				{
					string srcPath = null;
					string linkType = null;
					Dictionary<string, string> parsedAttrs = XmlMapperBase.ConvertProcessingInstructionToAttributes((XmlProcessingInstruction)childNode);
					foreach (string attr in parsedAttrs.Keys)
					{
						if (attr == "Src")
						{
							srcPath = parsedAttrs[attr];
						}
						if (attr == "Type")
						{
							linkType = parsedAttrs[attr];
						}
					}
					if ((srcPath == null) || (linkType == null))
					{
						throw new LuxDeserializerException(Res.String["LuxDeserializer.Error.InvalidLinkProcessingInstruction", childNode.OuterXml]);
					}

					if ((linkType == "Style") && this.ProcessStyleLinks)
					{
						stylesToMerge.Add(this.ProcessStyleLink(srcPath));
					}
					if ((linkType == "Resource") && this.ProcessResourceLinks)
					{
						resourcesToMerge.Add(this.ProcessResourceLink(srcPath));
					}
				}
			}

			this._styleProvider.MergeProvider(stylesToMerge);
			this._resourceProvider.MergeProvider(resourcesToMerge);
		}

		/// <summary>
		/// Process a style link instruction.
		/// </summary>
		/// <param name="reference">The style link instruction.</param>
		private IStyleProviderService ProcessStyleLink(string reference)
		{
			if (CacheStyleDefinitions)
			{
				System.Threading.Monitor.Enter(_styleProviderCache);
			}

			try
			{
				// Load the style provider from the cache.
				if (CacheStyleDefinitions)
				{
					if (_styleProviderCache.ContainsKey(reference))
					{
						return _styleProviderCache[reference];
					}
				}

				// Load the style provider.
				using (Stream stream = this.ReferenceResolver.GetStream(reference))
				{
					XmlDocument document = new XmlDocument();
					document.Load(stream);

					IStyleProviderService provider = CreateService<IStyleProviderService>(typeof(StyleProvider));
					provider.ParseStyleDocument(document);

					// Cache the style provider.
					if (CacheStyleDefinitions)
					{
						_styleProviderCache[reference] = provider;
					}

					return provider;
				}
			}
			finally
			{
				if (CacheStyleDefinitions)
				{
					System.Threading.Monitor.Exit(_styleProviderCache);
				}
			}
		}

		/// <summary>
		/// Process a resource link instruction.
		/// </summary>
		/// <param name="reference">The resource link instruction.</param>
		private IResourceProviderService ProcessResourceLink(string reference)
		{
			if (CacheResourceDefinitions)
			{
				System.Threading.Monitor.Enter(_resourceProviderCache);
			}

			try
			{
				// Load the resource provider from the cache.
				if (CacheResourceDefinitions)
				{
					if (_resourceProviderCache.ContainsKey(reference))
					{
						return _resourceProviderCache[reference];
					}
				}

				// Load the resource provider.
				using (Stream stream = this.ReferenceResolver.GetStream(reference))
				{
					XmlDocument document = new XmlDocument();
					document.Load(stream);

					IResourceProviderService provider = CreateService<IResourceProviderService>(typeof(ResourceProvider));
					provider.ParseResourceDocument(document);

					// Cache the resource provider.
					if (CacheResourceDefinitions)
					{
						_resourceProviderCache[reference] = provider;
					}

					return provider;
				}
			}
			finally
			{
				if (CacheResourceDefinitions)
				{
					System.Threading.Monitor.Exit(_resourceProviderCache);
				}
			}
		}

		/// <summary>
		/// Applies styles on the created object that were set by the
		/// 'Style' attributes of all relaten parent nodes (if any).
		/// </summary>
		/// <param name="parentContext">The context of the parent node.</param>
		/// <param name="createdObject">The created object to apply styles on.</param>
		private static void ApplyContentStyles(IParsingContext parentContext, object createdObject)
		{
			if (parentContext == null)
			{
				return;
			}

			// Find all content styles set by parent nodes.
			var localStack = new Stack<IStyle>();
			var context = parentContext;
			while (context != null)
			{
				if (context.CustomInfo.ContainsKey(typeof(IStyle)))
				{
					IStyle style = context.CustomInfo[typeof(IStyle)] as IStyle;
					localStack.Push(style);
				}

				context = context.ParentContext;
			}

			// Apply all content styles from the root node to the current node.
			for (int i = localStack.Count; i > 0; i--)
			{
				localStack.Pop().Apply(createdObject);
			}
		}

		/// <summary>
		/// Process a non-default namespace attribute.
		/// </summary>
		/// <param name="objectContext">The recent parsing context.</param>
		/// <param name="attribute">The attribute to process.</param>
		protected override void OnProcessAttributeWithNonDefaultNamespace(IParsingContext objectContext, XmlAttribute attribute)
		{
			if (attribute.NamespaceURI == SpecialNamespace)
			{
				switch (attribute.LocalName)
				{
					case "ID":
						HandleIDAttribute(objectContext, attribute);
						break;
					case "GenerateMember":
						HandleGenerateMemberAttribute(objectContext, attribute);
						break;
					case "Style":
						HandleStyleAttribute(objectContext, attribute);
						break;
					case "ContentStyle":
						HandleContentStyleAttribute(objectContext, attribute);
						break;
				}
			}

			base.OnProcessAttributeWithNonDefaultNamespace(objectContext, attribute);
		}

		/// <summary>
		/// Process the ID attribute.
		/// </summary>
		/// <param name="objectContext">The recent parsing context.</param>
		/// <param name="attribute">The attribute to process.</param>
		private void HandleIDAttribute(IParsingContext objectContext, XmlAttribute attribute)
		{
			// If the ID has been assigned before then do not use it again since
			// we might end up with bad reference.
			if (this._ids.Contains(attribute.Value))
			{
				string msg = Res.String["LuxDeserializer.Error.DuplicateIdAttribute", GetNodeInformation(objectContext.RelatedXmlElement, attribute), attribute.LocalName];

				throw new LuxDeserializerException(msg);
			}

			this._ids.Add(attribute.Value);
			objectContext.ObjectId = attribute.Value;
		}

		/// <summary>
		/// Process the Style attribute.
		/// </summary>
		/// <param name="objectContext">The recent parsing context.</param>
		/// <param name="attribute">The attribute to process.</param>
		private void HandleStyleAttribute(IParsingContext objectContext, XmlAttribute attribute)
		{
			if (!this.ProcessStyles)
			{
				return;
			}

			// Apply the style.
			string styleName = attribute.Value;
			IStyle style = this._styleProvider[styleName];
			if (!style.CanApply(objectContext.RelatedObject))
			{
				string msg = Res.String["Styles.Error.InvalidStyleTarget", GetNodeInformation(objectContext.RelatedXmlElement, attribute), attribute.LocalName, objectContext.RelatedObject.GetType()];

				throw new StyleException(msg);
			}

			style.Apply(objectContext.RelatedObject);
		}

		/// <summary>
		/// Process the GenerateMember attribute.
		/// </summary>
		/// <param name="objectContext">The recent parsing context.</param>
		/// <param name="attribute">The attribute to process.</param>
		private static void HandleGenerateMemberAttribute(IParsingContext objectContext, XmlAttribute attribute)
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(bool));
			objectContext.GenerateMember = (bool)converter.ConvertFrom(attribute.Value);
		}

		/// <summary>
		/// Process the ContentStyle attribute.
		/// </summary>
		/// <param name="objectContext">The recent parsing context.</param>
		/// <param name="attribute">The attribute to process.</param>
		private void HandleContentStyleAttribute(IParsingContext objectContext, XmlAttribute attribute)
		{
			if (!this.ProcessStyles)
			{
				return;
			}

			// Enqueue the content style to be applied to all created subobjects.
			string styleName = attribute.Value;
			IStyle style = this._styleProvider[styleName];
			objectContext.CustomInfo[typeof(IStyle)] = style;
		}

		/// <summary>
		/// Solves remaining references in an UI definition file.
		/// </summary>
		/// <param name="designDataRootObject">The object created from the lux file.</param>
		private void SolveUnmappedPropertyInfo(Control designDataRootObject)
		{
			if (designDataRootObject == null || this.UnmappedObjectPropertyInfo.Count == 0)
			{
				return;
			}

			foreach (var unmappedObjectPropertyInfo in this.UnmappedObjectPropertyInfo)
			{
				
				if (designDataRootObject.Controls != null)
				{
					foreach (Control designControl in designDataRootObject.Controls)
					{
						if (designControl.Controls.Count != 0)
						{
							this.SolveUnmappedPropertyInfoChildControl(unmappedObjectPropertyInfo, designControl);
						}
						else if (designControl.Name == unmappedObjectPropertyInfo.PropertyValue)
						{
							unmappedObjectPropertyInfo.DataMember.SetValue(unmappedObjectPropertyInfo.RelatedObject, designControl);
							break;
						}
					}
				}
			}
		}

		private void SolveUnmappedPropertyInfoChildControl(UnmappedPropertyInfo unmappedObject, Control designControl)
		{
			if (designControl.Name == unmappedObject.PropertyValue)
			{
				unmappedObject.DataMember.SetValue(unmappedObject.RelatedObject, designControl);
				return;
			}

            if (designControl.Controls != null)
            {
                foreach (Control childDesignControl in designControl.Controls)
                {
                    if (childDesignControl.Controls.Count != 0)
                    {
                        this.SolveUnmappedPropertyInfoChildControl(unmappedObject, childDesignControl);
                    }
                    else if (childDesignControl.Name == unmappedObject.PropertyValue)
                    {
                        unmappedObject.DataMember.SetValue(unmappedObject.RelatedObject, childDesignControl);
                        return;
                    }
                }
            }
		}
		#endregion
		#endregion
	}
}

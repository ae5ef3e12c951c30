/*
 * Builds a live object graph from an XML element tree by reflection. Each element's local name and
 * namespace URI are resolved to a CLR type through the registered namespace map, and an instance
 * is made from text content, from a leading constructor element, or from the default constructor.
 * Attributes become property, field or event assignments, and child elements become property
 * values or collection items through recursive CreateObject calls that link a ParsingContext to
 * its parent's. A mapper binds to one XmlDocument on its first CreateObject call, which also locks
 * the schema list. Protected virtual On... hooks throw by default, so a subclass decides which
 * irregular input to tolerate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using Valvavel.Core.v4.Common;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// This class deserializes XML document of a special structure into a new object.
	/// 
	/// Example document:
	/// 
	/// XmlDocument doc = new XmlDocument();
	/// 
	/// XmlElement root = doc.CreateElement("deserializer", DeserializerNamespace);
	/// 
	/// XmlElement mainForm = doc.CreateElement("y", "Form1", "cMyForm1Namespace");
	/// mainForm.SetAttribute("AutoScaleBaseSize", "5, 13");
	/// mainForm.SetAttribute("ClientSize", "802, 357");
	/// mainForm.SetAttribute("Name", "MainForm");
	/// 
	/// XmlElement basicRectangleElement = doc.CreateElement("y", "BasicRectangle", "cMyBasicRectangleNamespace");
	/// basicRectangleElement.SetAttribute(
	/// 	"CalculatedLineCorners", "535, 454.9, 600, 1157");
	/// basicRectangleElement.SetAttribute("OriginalLineCorners", "535, 454.9, 600, 1157");
	/// basicRectangleElement.SetAttribute("Visible", "True");
	/// mainForm.SetAttribute("Opacity", "0.6");
	/// 
	/// XmlElement inkStrokes = doc.CreateElement("y", "InkStrokes", "cMyInkStrokesNamespace");
	/// 
	/// root.AppendChild(mainForm);
	/// mainForm.AppendChild(basicRectangleElement);
	/// mainForm.AppendChild(inkStrokes);
	/// 
	/// XmlMapperBase deserializer = new XmlMapperBase();
	/// IParsingContext context;
	/// object mainFormInstance = deserializer.CreateObject(doc, null, out context);
	/// </summary>
	public class XmlMapperBase : IDeserializer
	{
		#region Construction
		
		/// <summary>
		/// Both services are taken from the static ServiceProvider as it stands now, falling back
		/// to the default implementations, so replacing ServiceProvider later only affects mappers
		/// constructed afterwards.
		/// </summary>
		public XmlMapperBase()
		{
			_typeConverterProvider = CreateService<ITypeConverterService>(typeof(TypeConverterService));
			_defaultTypeResolver = CreateService<ITypeResolverService>(typeof(TypeResolverService));
		}

		#endregion Construction?

		#region Constants

		/// <summary>
		/// Elements in this namespace map to this class's own CLR namespace (see
		/// SetDefaultNamespaces), and only here is the constructor element recognized.
		/// </summary>
		private const string _deserializerNamespace = "http://schemas.example/Einstein/XmlMapper";

		#endregion Constants?

		#region Static fields
		
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Shared by every mapper instance; only read when a mapper is constructed, through
		/// CreateService.
		/// </summary>
		private static IDeserializerServiceProvider _currentServiceProvider = new DeserializerServiceProvider();

		#endregion Static fields?

		#region Instance fields

		private ITypeConverterService _typeConverterProvider;
		private ITypeResolverService  _defaultTypeResolver;

		/// <summary>
		/// When false, SetObjectEvent returns at once, so event attributes are matched but never
		/// wired.
		/// </summary>
		private bool _attachEvents				;
		private bool _processConstructors		;
		/// <summary>
		/// Passed to the type resolver and added to the reflection binding flags for data members
		/// and handler methods.
		/// </summary>
		private bool _ignoreCase				;

		/// <summary>
		/// Set once by PreProcessDocument and never cleared, which ties this mapper to a single
		/// document for its lifetime.
		/// </summary>
		private XmlDocument _currentDocument	;
		private object _customContext			;

		/// <summary>
		/// Holds the first created object that implements IComponentConnector; it supplies event
		/// handler methods and receives named objects in OnObjectCreated, and later connector
		/// objects never replace it.
		/// </summary>
		private IComponentConnector _componentConnector;

		private List<INodeFilter> _nodeFilters = new List<INodeFilter>();
		private List<XmlSchema> _xmlSchemas = new List<XmlSchema>();
		/// <summary>
		/// Flipped to false by the first CreateObject and never set back, so schemas can only be
		/// changed before any parsing.
		/// </summary>
		private bool _xmlSchemasCanBeModified = true;

		private bool _documentPreProcessed;

		/// <summary>
		/// Maps an XML namespace URI to its CLR namespaces, keyed by CLR namespace name; one URI
		/// may cover several CLR namespaces, and registering the same CLR namespace again under a
		/// URI replaces the earlier entry.
		/// </summary>
		private Dictionary<string, Dictionary<string, NamespaceInfo>> _namespaceInfo = 
			new Dictionary<string, Dictionary<string, NamespaceInfo>>();

		#endregion Instance fields

		#region Static properties

		public static string DeserializerNamespace
		{
			get { return _deserializerNamespace; }
		}

		public static IDeserializerServiceProvider ServiceProvider
		{
			get { return  _currentServiceProvider; }
			set 
			{
				// A null provider is rejected; the same provider may be set again, and only a real
				// change is logged.
				if (value == null) throw new ArgumentNullException("value");
				if (_currentServiceProvider != value)
				{
					_log.Debug("New service provider '{0}' has been set.", value);
				}
				_currentServiceProvider = value;
			}
		}

		#endregion Static properties

		#region Instance properties

		public ITypeConverterService TypeConverterProvider
		{
			get { return _typeConverterProvider; }
		}
		
		public ITypeResolverService DefaultTypeResolver
		{
			get { return _defaultTypeResolver; }
		}

		/// <summary>
		/// The live list is returned, so filters added here are consulted by ResolveFilters on the
		/// very next node.
		/// </summary>
		public IList<INodeFilter> NodeFilters
		{
			get { return _nodeFilters; }
		}

		public bool AttachEvents
		{
			get { return _attachEvents; }
			set
			{
				if (_attachEvents != value)
				{
					_log.Debug("AttachEvents has been set to {0}.", value);
				}
				_attachEvents = value;
			}
		}

		public bool ProcessConstructors
		{
			get { return _processConstructors; }
			set
			{
				if (_processConstructors != value)
				{
					_log.Debug("ProcessConstructors has been set to {0}.", value);
				}
				_processConstructors = value;
			}
		}

		public bool IgnoreCase
		{
			get { return _ignoreCase; }
			set
			{
				if (_ignoreCase != value)
				{
					_log.Debug("IgnoreCase has been set to {0}.", value);
				}
				_ignoreCase = value;
			}
		}

        /// <summary>
        /// Null until the first PreProcessDocument or CreateObject call.
        /// </summary>
        public XmlDocument CurrentDocument
		{
			get { return _currentDocument; }
		}

		/// <summary>
		/// Represents any caller-provided context data. This data will be available in ParsingContext.CustomContext for all elements.
		/// </summary>
		public object CustomContext
		{
			// Copied into each new ParsingContext at creation, so a change takes effect only for
			// nodes parsed afterwards.
			get { return _customContext; }
			set { _customContext = value; }
		}

		#endregion Instance properties

		#region Events

		public event EventHandler<ObjectCreatingEventArgs> ObjectCreating;
		public event EventHandler<ObjectCreatedEventArgs> ObjectCreated;
		public event EventHandler<AttributeWithNonDefaultNamespaceEventArgs> AttributeWithNonDefaultNamespaceFound;

		#endregion?

		#region Methods

		/// <summary>
		/// Binds the mapper to the document and runs one-time setup; a second call with the same
		/// document returns early, while any other document throws WrongDocument.
		/// </summary>
		public void PreProcessDocument(XmlDocument document)
		{
			if (document == null) throw new ArgumentNullException("document");
			if (_currentDocument != null && _currentDocument != document)
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.WrongDocument"]);
			if (_documentPreProcessed) return;

			_currentDocument = document;
			_currentDocument.PreserveWhitespace = false;

			// Default namespaces are registered before the subclass hook, so an override of
			// OnPreProcessDocument can add further mappings or replace these entries.
			SetDefaultNamespaces();

			OnPreProcessDocument(document);
			_documentPreProcessed = true;
		}

		/// <summary>
		/// Runs at most once per mapper, after the default namespaces exist.
		/// </summary>
		protected virtual void OnPreProcessDocument(XmlDocument document){}

		#region CreateObject Methods

		/// <summary>
		/// Loads and deserializes an entire document.
		/// </summary>
		/// <param name="documentStream"></param>
		/// <param name="target"></param>
		/// <param name="parsingContext">Root context.</param>
		/// <returns></returns>
		public virtual object CreateObject(Stream documentStream, object target, out IParsingContext parsingContext)
		{
			if (documentStream == null) throw new ArgumentNullException("documentStream");

			// When schemas were added, these settings make the reader validate, and any validation
			// event throws through OnDocumentLoadValidationError while the stream is still being
			// read.
			XmlReaderSettings xmlReaderSettings = CreateXmlReaderSettings();
			Log<XmlMapperBase>.Trace("Loading XmlDocument from a document stream.");
			using (XmlReader reader = XmlReader.Create(documentStream, xmlReaderSettings))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(reader);
				// The return sits inside the using block, so the reader stays open until the whole
				// object graph has been built.
				return CreateObject(doc, target, out parsingContext);
			}
		}


		/// <summary>
		/// Deserializes an entire document.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="target"></param>
		/// <param name="parsingContext">Root context.</param>
		public virtual object CreateObject(XmlDocument document, object target, out IParsingContext parsingContext)
		{
			if (document == null) throw new ArgumentNullException("document");

			_log.Debug("Parsing Xml document '{0}'.", document.BaseURI);
			
			try
			{
				// The document element is the root and has no parent context.
				return CreateObject(document.DocumentElement , null, target, out parsingContext);
			}
			catch (Exception ex)
			{
				_log.Error("An exception was thrown during parsing. Exception '{0}'", ex);
				// The plain throw keeps the original stack trace after logging.
				throw;
			}
			finally
			{
				_log.Debug("Finished parsing Xml document '{0}'.", document.BaseURI);
			}
		}


        /// <summary>
        /// Creates the object.
        /// </summary>
        /// <param name="objectNode">The object node.</param>
        /// <param name="parentContext">The parent context.</param>
        /// <param name="target">The target.</param>
        /// <param name="parsingContext">The parsing context.</param>
        /// <returns></returns>
        public virtual object CreateObject(XmlElement objectNode, IParsingContext parentContext, object target, out IParsingContext parsingContext)
		{
			return CreateObject(objectNode, parentContext, target, out parsingContext, null);
		}

		/// <summary>
		/// Instantiates an object from a XmlElement.
		/// </summary>
		/// <param name="objectNode">Xml element representing the object. The object will be instantiated from this node.</param>
		/// <param name="parentContext">Context of parent XmlElement.</param>
		/// <param name="target">If set, this object will be populated instead of a new object instance being constructed. target can be a null reference, in this case the type will be resolved from Xml.</param>
		/// <param name="parsingContext">The parsing context of this node.</param>
		/// <param name="targetType">Type of target.</param>
		public virtual object CreateObject(XmlElement objectNode, IParsingContext parentContext, object target, out IParsingContext parsingContext, Type targetType)
		{
			// Central recursive step: filter the node, create its context, resolve its type,
			// create or reuse the instance, then hand it to OnObjectCreating, the attributes, the
			// children and OnObjectCreated, in that order.
			if (objectNode == null) throw new ArgumentNullException("objectNode");

			// The first node ever parsed decides which document this mapper serves.
			if (!_documentPreProcessed)
				PreProcessDocument(objectNode.OwnerDocument);

			if (objectNode.OwnerDocument != _currentDocument)
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.WrongDocument"]);

			// From here on, AddValidationSchema and RemoveAllValidationSchemas throw.
			_xmlSchemasCanBeModified = false;

			// Filters run before any context exists, so a skipped node yields null for both the
			// return value and parsingContext.
			NodeFilterResult nodeFilter = ResolveFilters(objectNode);
			if (nodeFilter == NodeFilterResult.DontProcessNode) 
			{
				if (_log.IsDebugEnabled)
					_log.Debug("Skipping node '{0} (prevented by NodeFilters).", GetNodeInformation(objectNode));

				parsingContext = null;
				return null;
			}

			if ( _log.IsDebugEnabled)
				_log.Debug("Parsing node '{0}'.", GetNodeInformation(objectNode));
			

			object objectInstance = target;

			// The context is created and added to the parent's ChildContexts before the type is
			// known, so the resolver can see the parent chain; a node that later returns null
			// (void type or cancelled creation) still leaves its context in the parent.
			parsingContext = new ParsingContext(this, parentContext, objectInstance, objectNode);
			parsingContext.CustomContext = CustomContext;

			if (parentContext != null) 
				parentContext.ChildContexts.Add(parsingContext);

			Type objectType = targetType;
			if(objectType == null)
			{
				objectType = GetType(parsingContext, objectNode);
				// A resolver answer of typeof(void) means the node deliberately produces nothing;
				// null is returned while parsingContext stays set.
				if (objectType == typeof(void)) return null;
			}
		
			// Null means no registered namespace or no matching name; see GetType.
			if (objectType == null)
				throw new TypeResolverException(Res.String["TypeResolver.Error.NoTypeFound", objectNode.LocalName, objectNode.NamespaceURI]);

			// An explicit target must be an instance of the resolved type or of a type derived
			// from it; for example, a Button target under a Control element passes.
			if (objectInstance != null && !objectType.IsAssignableFrom(objectInstance.GetType()))
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.InvalidTarget", GetNodeInformation(objectNode), objectType , objectInstance.GetType()]);

			// check if node is TextNode or MarkupNode
			bool isTextContent = IsTextContent(objectNode);
			// IsNodeEmpty counts namespace declarations as attributes, unlike GetAttributeCount.
			bool isNodeEmpty = IsNodeEmpty(objectNode);

			// assign initial value right away
			if (objectInstance == null)
			{
				try
				{
					// The && binds before the ||: text content always converts, and an empty node
					// converts only when the type is string. So <Int32>5</Int32> converts "5",
					// <String/> converts "", and anything else goes to InitializeObject.
					if(isTextContent || isNodeEmpty && objectType == typeof(string))
					{
						objectInstance = ConvertFromInvariantString( objectType , null , objectNode.InnerText, parsingContext);
					}
					else
					{
						objectInstance = InitializeObject(objectType, objectNode, parsingContext);
					}
				}
				catch (Exception ex)
				{
					// Any failure, from conversion or from a constructor, is wrapped with the node
					// path and the requested type.
					throw new XmlMapperException(Res.String["XmlDeserializer.Error.InitializationError", GetNodeInformation(objectNode), objectType , ex.Message], ex);
				}
			}

			// The context was created with only the caller's target, so the newly made instance is
			// attached here, before hooks and members see it.
			parsingContext.RelatedObject = objectInstance;

			// A cancelled node keeps its instance unparsed: no attributes, no children and no
			// OnObjectCreated.
			if (!OnObjectCreating(parsingContext))
				return null;

			// Attributes are applied before child elements, so if one property is given both ways
			// the child element's value is the one left.
			ParseObjectAttributes( parsingContext );

			// For text content the text was already the value, so there are no children to treat
			// as members.
			if (!isTextContent && nodeFilter != NodeFilterResult.DontProcessChildren)
				ParseObjectChildren( parsingContext );

			OnObjectCreated(parsingContext);

			if (_log.IsDebugEnabled)
			{
				if (objectInstance != null)
					_log.Debug("Finished parsing node '{0}'. Instance of type '{1}' created.", GetNodeInformation(objectNode), objectInstance.GetType());
				else
					_log.Debug("Finished parsing node '{0}'. No object was created.", GetNodeInformation(objectNode));
			}
			return objectInstance;
		}


		#endregion CreateObject Methods

		#region Services

		/// <summary>
		/// Only the two built-in service interfaces are answered here; any other type gives null.
		/// </summary>
		public virtual object GetService(Type serviceType)
		{
			if (serviceType == null) throw new ArgumentNullException("serviceType");
			if (serviceType == typeof(ITypeResolverService)) return _defaultTypeResolver;
			if (serviceType == typeof(ITypeConverterService)) return _typeConverterProvider;

			return null;
		}

		#endregion

		#region Type resolving

		public virtual Type GetType(IParsingContext context, XmlNode instanceNode)
		{
			if (instanceNode == null) throw new ArgumentNullException("instanceNode");
			return GetType(context, instanceNode.LocalName, instanceNode.NamespaceURI);
		}

		/// <summary>
		/// Gathers every CLR namespace registered for the URI and asks the default resolver to find
		/// the name in them; an unregistered URI returns null at once, which CreateObject turns
		/// into a TypeResolverException.
		/// </summary>
		public virtual Type GetType(IParsingContext context, string typeName, string xmlNamespace)
		{
			Dictionary<string, NamespaceInfo> namespaceInfo;

			IList<NamespaceInfo> namespaceCollection = null;
			if (_namespaceInfo.TryGetValue(xmlNamespace, out namespaceInfo))
				namespaceCollection = new List<NamespaceInfo>(namespaceInfo.Values);

			if (namespaceCollection == null)  return null; 
			// With the defaults, an element in no namespace is looked up in the System namespace
			// of the assembly that holds string.
			Type objectType = _defaultTypeResolver.ResolveType(context, typeName, null, namespaceCollection, _ignoreCase);
			if (objectType != null)
			{
				_log.Debug("Resolved name '{0}' from Xml namespace '{1}' to type '{2}'.", typeName, xmlNamespace, objectType);
			}
			else
			{
				_log.Debug("Unable to resolve name '{0}' from Xml namespace '{1}' to type.", typeName, xmlNamespace);
			}
			return objectType;
		}
		#endregion

		#region Validation

		/// <summary>
		/// Schemas are used only by the stream overload of CreateObject, through
		/// CreateXmlReaderSettings. A non-empty xmlNamespace overrides the schema's own target
		/// namespace, and schema read errors throw through OnSchemaLoadValidationError.
		/// </summary>
		public virtual void AddValidationSchema(string xmlNamespace, Stream schemaStream)
		{
			if (schemaStream == null) throw new ArgumentNullException("schemaStream");
			if(!_xmlSchemasCanBeModified) 
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.CanNotModifySchemas"]);

			XmlSchema schema = XmlSchema.Read(schemaStream, SchemaLoadValidationErrorHandler);
			if (!String.IsNullOrEmpty(xmlNamespace)) schema.TargetNamespace = xmlNamespace;
			_xmlSchemas.Add(schema);

			_log.Debug("Added new Xml schema for namespace '{0}'.", xmlNamespace);
		}

		public virtual void RemoveAllValidationSchemas()
		{
			if(!_xmlSchemasCanBeModified) 
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.CanNotModifySchemas"]);

			_xmlSchemas.Clear();
			_log.Debug("Removed all Xml schemas.");
		}

		/// <summary>
		/// Adapter from the XmlSchema.Read callback to the overridable hook.
		/// </summary>
		private void SchemaLoadValidationErrorHandler(object sender, ValidationEventArgs e)
		{
			OnSchemaLoadValidationError(e);
		}

		/// <summary>
		/// Adapter from the reader's validation callback to the overridable hook.
		/// </summary>
		private void DocumentLoadValidationErrorHandler(object sender, ValidationEventArgs e)
		{
			OnDocumentLoadValidationError(e);
		}

		/// <summary>
		/// Throws for every validation event without checking its severity, so warnings abort
		/// loading too unless this is overridden.
		/// </summary>
		protected virtual void OnSchemaLoadValidationError(ValidationEventArgs e)
		{
			throw new SchemaValidationException(Res.String["XmlDeserializer.Error.XmlSchemaValidation", e.Message], e.Exception);
		}

		protected virtual void OnDocumentLoadValidationError(ValidationEventArgs e)
		{
			throw new SchemaValidationException(Res.String["XmlDeserializer.Error.XmlDocumentValidation",e.Message], e.Exception);
		}
		#endregion

		#region Parsing

		/// <summary>
		/// Checks run in this order: node filters, then the leading constructor element, then the
		/// node type. Comments, whitespace and processing instructions are skipped, and
		/// IsElementNode throws for any other non-element node, such as text mixed in among child
		/// elements.
		/// </summary>
		protected virtual ParseMethod DetermineParseMethod(IParsingContext context , XmlNode node, IDataMember collectionDataMember)
		{
			if (ResolveFilters(node) == NodeFilterResult.DontProcessNode)
			{
				_log.Debug("Node '{0}' should be skipped (prevented by NodeFilters).", node.Name);
				return ParseMethod.Skip;
			}

            XmlElement nodeElement = node as XmlElement;
            // Only a constructor element that is the first element child is skipped here; a
            // constructor node in any other position falls through and is parsed as an ordinary
            // element.
            if (nodeElement != null && IsConstructorNode(nodeElement) && GetConstructorNode((XmlElement)nodeElement.ParentNode) == nodeElement)
			{
                _log.Debug("Node '{0}' should be skipped because it is constructor node.", node.Name);
                return ParseMethod.Skip;
			}

			if (IsElementNode(node))
				return ParseMethod.Parse;
			
			_log.Debug("Node '{0}' should be skipped because it is not an XmlElement.", node.Name);
			return ParseMethod.Skip;
		}

		/// <summary>
		/// Skips both default (xmlns) and prefixed (xmlns:p) namespace declarations; every other
		/// attribute is parsed.
		/// </summary>
		protected virtual ParseMethod DetermineParseMethod(IParsingContext context, XmlAttribute attribute)
		{  
			if (attribute.LocalName == "xmlns" || attribute.Prefix == "xmlns")
			{
				_log.Debug("Attribute '{0}' should be skipped because it represents Xml namespace.", attribute.Name);
				return ParseMethod.Skip;
			}
			return ParseMethod.Parse;
		}

		/// <summary>
		/// Walks the live ChildNodes by index and reads Count on each pass, so a Reparse answer
		/// from an override visits the same position again; that override must change the children
		/// or its answer, or the loop repeats.
		/// </summary>
		protected virtual void ParseObjectChildren(IParsingContext objectContext)
		{
			_log.Debug("Parsing child nodes.");

			for (int childIndex = 0; childIndex < objectContext.RelatedXmlElement.ChildNodes.Count; childIndex++) 
			{
				XmlNode childNode = objectContext.RelatedXmlElement.ChildNodes[childIndex];

				switch (DetermineParseMethod( objectContext , childNode, null))
				{
					case ParseMethod.Parse:
						ParseObjectChild(objectContext, (XmlElement)childNode);
						break;
					case ParseMethod.Reparse:
						childIndex--;
						break;
					default:
						break;
				}
			}

			_log.Debug("Finished parsing child nodes.");
		}

		/// <summary>
		/// Treats a child element as a property element. It must share the parent's namespace or
		/// have none, carry no attributes apart from namespace declarations, and may be written as
		/// Owner.Property. Its content is then dispatched as text, as collection items, or as a
		/// single object.
		/// </summary>
		protected virtual void ParseObjectChild(IParsingContext objectContext, XmlElement childNode)
		{
			if (_log.IsDebugEnabled)
			{
				_log.Debug("Parsing child node '{0}'.", GetNodeInformation(childNode));
			}

			// A child in a different, non-empty namespace is not taken as a property; the hook
			// throws by default, and the return only matters for overrides.
			if (childNode.NamespaceURI != objectContext.RelatedXmlElement.NamespaceURI && ! String.IsNullOrEmpty(childNode.NamespaceURI))
			{
                OnInvalidPropertyNode(objectContext, childNode);
				return;
			}

			if(GetAttributeCount(childNode) != 0)
			{
				OnInvalidPropertyNode(objectContext, childNode);
                return;
			}

			string propertyName = childNode.LocalName;
			IDataMember dataMember;
			if (propertyName.Contains("."))
			{
				string[] names = propertyName.Split('.');
				// Only one dot is allowed, and the owner part must equal the parent's local name:
				// under <Form1>, "Form1.Controls" gives Controls, while "Panel.Controls" or
				// "A.B.C" are invalid.
				if (names.Length != 2 || names[0] != objectContext.RelatedXmlElement.LocalName)
				{
					OnInvalidPropertyNode(objectContext, childNode);
					return;
				}
				propertyName = names[1];
			}

			dataMember = GetDataMember(objectContext, propertyName);
			if  (dataMember == null)
			{
				// An override may return a substitute member, or null to ignore the element.
				dataMember = OnNoMatchingPropertyFound(objectContext, propertyName, childNode);
				if (dataMember == null) return;
			}
			
			_log.Debug("Child node '{0}' represents property '{1}'.", childNode.Name, dataMember.Name);

            if (ShouldSkipDataMember(objectContext, dataMember))
			{
				return;
			}

			// Text is checked before the collection test, so a collection property with plain text
			// content is still converted from the string.
			if (IsTextContent(childNode))
			{
				SetObjectDataMember(objectContext, dataMember, childNode.InnerText);
			}
			else if (IsCollection(dataMember.DataMemberType))
			{	
				ParseChildElementsIntoCollection(objectContext, dataMember, childNode);
			}
			else if (IsObjectContent(childNode))
			{
				// IsObjectContent has already checked that exactly one element child exists, so
				// GetSingleElement returns it here.
				CreateAndAssignSubObject(objectContext, dataMember, GetSingleElement(childNode), null);
			}
			else
			{
				// Reached for an empty element of a non-collection type, or for mixed or
				// multi-element content.
				OnInvalidPropertyNode(objectContext, childNode);
			}

		}

        /// <summary>
        /// Determines whether a datamember should be skipped when it is read from a node.
        /// </summary>
        /// <param name="context">The parsing context for the current node.</param>
        /// <param name="dataMember">The data member.</param>
        /// <returns>
        /// 	<c>true</c> if [should skip data member] [the specified context]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ShouldSkipDataMember(IParsingContext context, IDataMember dataMember)
		{
			return false;
		}

		/// <summary>
		/// Uses the same index-and-Reparse pattern as ParseObjectChildren, over the element's
		/// attributes.
		/// </summary>
		protected virtual void ParseObjectAttributes(IParsingContext objectContext)
		{
			_log.Debug("Parsing node attributes.");
            
			for (int attributeIndex = 0; attributeIndex < objectContext.RelatedXmlElement.Attributes.Count; attributeIndex++) 
			{
				XmlAttribute attribute = objectContext.RelatedXmlElement.Attributes[attributeIndex];

				switch (DetermineParseMethod( objectContext , attribute))
				{
					case ParseMethod.Parse:
						ParseObjectAttribute(objectContext, attribute);
						break;
					case ParseMethod.Reparse:
						attributeIndex--;
						break;
					default:
						break;
				}
			}

			_log.Debug("Finished parsing node attributes.");
		}

		/// <summary>
		/// Order of resolution: a namespaced attribute goes to the non-default-namespace hook;
		/// otherwise a property or field of that name wins over an event, and only when neither
		/// matches does OnNoMatchingPropertyFound decide.
		/// </summary>
		protected virtual void ParseObjectAttribute(IParsingContext objectContext, XmlAttribute attribute)
		{
			_log.Debug("Parsing attribute '{0}'.", attribute.LocalName);

			if (! String.IsNullOrEmpty(attribute.NamespaceURI))
			{
				OnProcessAttributeWithNonDefaultNamespace(objectContext, attribute);
				return;
			}

			IDataMember dataMember = GetDataMember(objectContext, attribute.LocalName);
			if(dataMember == null)
			{
				// GetEventInfo ignores IgnoreCase and finds only public events, so event names
				// must match exactly.
				EventInfo evt = GetEventInfo(objectContext, attribute.LocalName);
				if (evt == null)
				{
					dataMember = OnNoMatchingPropertyFound(objectContext, attribute.LocalName, attribute);
					if (dataMember == null) return;
           
                    _log.Debug("Attribute '{0}' represents property '{1}'.", attribute.Name, dataMember.Name);
           
                    if (ShouldSkipDataMember(objectContext, dataMember))
                    {
                        return;
                    }
           
                    // A substitute member from the hook goes through the same skip check and
                    // conversion as a directly matched one.
                    SetObjectDataMember(objectContext, dataMember, attribute.Value);
                    return;
				}
				else
				{
					_log.Debug("Attribute '{0}' represents event '{1}'.", attribute.Name, evt.Name);
					// The attribute value names a handler method on the component connector, not a
					// value to convert.
					SetObjectEvent(objectContext, evt, attribute.Value);
					return;
				}
			}
			_log.Debug("Attribute '{0}' represents property '{1}'.", attribute.Name, dataMember.Name);

            if (ShouldSkipDataMember(objectContext, dataMember))
            {
                return;
            }

			SetObjectDataMember(objectContext, dataMember, attribute.Value);

		}

		/// <summary>
		/// Fills the collection already held by the member; it never creates a collection or
		/// assigns one through a setter. Each element child becomes an item through CreateObject,
		/// with the owner object's context as its parent.
		/// </summary>
		protected void ParseChildElementsIntoCollection(IParsingContext objectContext, IDataMember dataMember, XmlElement parentObject)
		{
			if (objectContext == null) throw new ArgumentNullException("objectContext");
			if (dataMember == null) throw new ArgumentNullException("dataMember");
			if (parentObject == null) throw new ArgumentNullException("parentObject");

			_log.Debug("Parsing child nodes of node '{0}' as objects to be placed in collection property '{1}'.", parentObject.Name, dataMember.Name);
			
			object collection = dataMember.GetValue(objectContext.RelatedObject);
			if (collection == null)
			{
				collection = OnCollectionPropertyNull(objectContext, dataMember);
				// An override may return a collection to fill instead; that collection is not
				// stored back into the member here.
				if (collection == null) return;
			}

			Type collectionItemType = null;
			MethodInfo addMethod = null;

			for (int index = 0; index < parentObject.ChildNodes.Count; index++)
			{
				XmlNode item = parentObject.ChildNodes[index];

				switch (DetermineParseMethod(objectContext , item, dataMember))
				{
					case ParseMethod.Parse: 
						IParsingContext itemParsingContext;
						object itemInstance = CreateObject((XmlElement)item, objectContext, null, out itemParsingContext);
						// Items that are filtered out, cancelled or resolved to void are left out.
						if (itemInstance == null) continue;
					
						_log.Debug("Adding instance of type '{0}' into collection property '{1}'.", itemInstance.GetType() , dataMember.Name);

						// The Add method is looked up again only when the item's runtime type
						// changes; consecutive items of one type reuse it. Two Buttons in a row
						// cost one lookup, and a Label after them costs another.
						if (itemInstance.GetType() != collectionItemType)
						{
							collectionItemType = itemInstance.GetType();
							// This finds a public Add whose parameter accepts the item's type.
							addMethod = collection.GetType().GetMethod("Add", new Type[] { collectionItemType });
						}
					
						if (addMethod != null)
						{
							try
							{
								addMethod.Invoke(collection, new object[] { itemInstance });
							}
							catch (Exception ex)
							{
								throw new XmlMapperException(Res.String["XmlDeserializer.Error.CollectionAdd", collection.GetType(), dataMember.Name, dataMember.OwnerType , GetNodeInformation(objectContext.RelatedXmlElement), ex.Message]);
							}
							continue;
						}

						// Fallback to a non-public instance Add found by name alone; it stays
						// cached, so the next item of the same type goes through the first branch
						// and is added with it too.
						addMethod = collection.GetType().GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic);
						if (addMethod == null)
							throw new XmlMapperException(Res.String["XmlDeserializer.Error.CollectionWithNoAddMethod", GetNodeInformation(objectContext.RelatedXmlElement), dataMember.Name , collectionItemType.ToString()]);
						try
						{
							addMethod.Invoke(collection, new object[] { itemInstance });
						}
						catch (Exception ex)
						{
							throw new XmlMapperException(Res.String["XmlDeserializer.Error.CollectionAdd", collection.GetType(), dataMember.Name, dataMember.OwnerType , GetNodeInformation(objectContext.RelatedXmlElement), ex.Message]);
						}
						break;

					case ParseMethod.Reparse:
						index--;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Single-element variant: creates one item and adds it to the collection held by the
		/// member.
		/// </summary>
		protected void ParseElementIntoCollection(IParsingContext objectContext , IDataMember dataMember, XmlElement item)
		{
			if (objectContext == null) throw new ArgumentNullException("objectContext");
			if (dataMember == null) throw new ArgumentNullException("dataMember");
			if (item == null) throw new ArgumentNullException("item");

			_log.Debug("Parsing node '{0}' as object to be placed in collection property '{1}'.", item.Name, dataMember.Name);
			
			IParsingContext itemParsingContext;
			object itemInstance = CreateObject(item, objectContext, null, out itemParsingContext);
			if (itemInstance == null) return;
			AddObjectToCollection(objectContext, dataMember, itemInstance);
		}

		/// <summary>
		/// Unlike the multi-item path, Add is resolved from the instance's type on every call, and
		/// only a public Add is used; no Add throws CollectionWithNoAddMethod.
		/// </summary>
		protected void AddObjectToCollection(IParsingContext objectContext, IDataMember collectionMember, object instance)
		{   
			if (collectionMember == null) throw new ArgumentNullException("collectionMember");
			if (instance == null) throw new ArgumentNullException("instance");
			if (objectContext == null) throw new ArgumentNullException("objectContext");

			_log.Debug("Adding instance of type '{0}' into collection property '{1}'.", instance.GetType() , collectionMember.Name);
			
			object collection = collectionMember.GetValue(objectContext.RelatedObject);
			if (collection == null)
			{
				collection = OnCollectionPropertyNull(objectContext, collectionMember);
				if (collection == null) return;
			}

			MethodInfo addMethod = null;
			addMethod = collection.GetType().GetMethod("Add", new Type[] {instance.GetType()});
			if (addMethod == null)
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.CollectionWithNoAddMethod", GetNodeInformation(objectContext.RelatedXmlElement), collectionMember.Name , instance.GetType().ToString()]);
			try
			{
				addMethod.Invoke(collection, new object[] { instance });
			}
			catch (Exception ex)
			{
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.CollectionAdd", collection.GetType(), collectionMember.Name, collectionMember.OwnerType, GetNodeInformation(objectContext.RelatedXmlElement), ex.Message]);
			}
		}


		/// <summary>
		/// Variant for a collection object held directly rather than through a member, so the error
		/// messages carry an empty member name and owner.
		/// </summary>
		protected void ParseElementIntoCollection(IParsingContext objectContext , object collection, XmlElement item)
		{
			if (objectContext == null) throw new ArgumentNullException("objectContext");
			if (collection == null) throw new ArgumentNullException("collection");
			if (item == null) throw new ArgumentNullException("item");

			_log.Debug("Parsing node '{0}' as object to be placed in collection of type '{1}'.", item.Name, collection.GetType().Name);

			IParsingContext itemParsingContext;
			object itemInstance = CreateObject(item, objectContext, null, out itemParsingContext);
			if (itemInstance == null) return;

			MethodInfo addMethod = null;
			addMethod = collection.GetType().GetMethod("Add", new Type[] {itemInstance.GetType()});
			if (addMethod == null)
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.CollectionWithNoAddMethod", GetNodeInformation(objectContext.RelatedXmlElement), string.Empty , itemInstance.GetType().ToString()]);
			try
			{
				addMethod.Invoke(collection, new object[] { itemInstance });
			}
			catch (Exception ex)
			{
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.CollectionAdd", collection.GetType(), string.Empty, string.Empty, GetNodeInformation(objectContext.RelatedXmlElement), ex.Message]);
			}
		}


		/// <summary>
		/// Converts the string with the member's converter and assigns it, even when the converted
		/// value is null. An unwritable member goes to OnPropertyNotWritable, and a substitute
		/// member returned there is handled by a recursive call.
		/// </summary>
		protected void SetObjectDataMember(IParsingContext objectContext, IDataMember dataMember, string propertyValue)
		{

			if (objectContext == null) throw new ArgumentNullException("objectContext");
			if (dataMember == null) throw new ArgumentNullException("dataMember");
			if (propertyValue == null) throw new ArgumentNullException("propertyValue");

			if (!dataMember.CanWrite)
			{
				IDataMember newDataMember = OnPropertyNotWritable(objectContext, dataMember);
				if (newDataMember == null) return;
				SetObjectDataMember(objectContext, newDataMember, propertyValue);
				return;
			}

			Type objectType = dataMember.DataMemberType;
			object typedValue = ConvertFromInvariantString(objectType, dataMember, propertyValue, objectContext);
			
			if (typedValue != null)
			{
				if(_log.IsDebugEnabled)
					_log.Debug("Assigning instance of type '{0}' to property '{1}'.", typedValue.GetType(), dataMember.Name);
			}

			dataMember.SetValue(objectContext.RelatedObject ,typedValue);
		}
		#region private TypeConverter ConvertFromString(Type objectType, IDataMember dataMember, string propertyValue)
		/// <summary>
		/// Converts the string representation into the appropriate type.
		/// </summary>
		/// <param name="objectType"></param>
		/// <param name="dataMember">If dataMember is null then a type-based converter is searched for. If the typeConverter returned by dataMember is not null but can not convert then a tpye-based converter is searched for. If no converter was found at all then dataMember will be iterated for a provider of its own.</param>
		/// <param name="value"></param>
		/// <returns></returns>
		protected virtual object ConvertFromInvariantString(Type objectType, IDataMember dataMember, string value, IParsingContext context)
		{
			// For a declared type of object, the raw string is the value and no converter is used.
			if (objectType == typeof(object)) return value;

			// The context exposes the object being filled; for a text-content node it is the
			// caller's target, which can be null.
			DeserializerTypeDescriptorContext typeContext = new DeserializerTypeDescriptorContext(context.RelatedObject, context);

			TypeConverter typeConverter;
			if (dataMember == null)
			{
				typeConverter = _typeConverterProvider.GetTypeConverter(objectType);
			}
			else 
			{
				typeConverter = _typeConverterProvider.GetTypeConverter(dataMember);
				if (typeConverter == null || !typeConverter.CanConvertFrom(typeContext, typeof(string)))
				{
					foreach (TypeConverter converter in TypeConverterProvider.GetTypeConverterCollection(dataMember))
					{
						if (converter != null && converter.CanConvertFrom(typeContext, typeof(string)))
						{
							typeConverter = converter;
							break;
						}
					}
				}
			}

			if (typeConverter == null)
			{
				throw new TypeConversionException(Res.String["TypeConversion.Error.NoTypeConverter", GetNodeInformation(context.RelatedXmlElement), objectType]);
            }

			// This can still fail when the member's own converter rejects strings and none of its
			// alternatives accept them either.
			if (!typeConverter.CanConvertFrom(typeContext, typeof(string)))
			{
				throw new TypeConversionException(Res.String["TypeConversion.Error.CanNotConvertFromString", GetNodeInformation(context.RelatedXmlElement), objectType]);
			}

			try
			{
				if (dataMember == null)
				{
					_log.Debug("Converting the string '{0}' into an object of type '{1}'.", value, objectType);
				}
				else
				{
					_log.Debug("Converting the string '{0}' into an object of type '{1}'.", value, dataMember.DataMemberType);
				}
                return typeConverter.ConvertFromInvariantString(typeContext, value);
			}
			catch (Exception ex)
			{
				// Converter failures are wrapped with the node path and type, and keep the
				// original as the inner exception.
				throw new TypeConversionException(Res.String["TypeConversion.Error.ErrorDuringConversion", GetNodeInformation(context.RelatedXmlElement), objectType , ex.Message] , ex);
			}

		}
		#endregion


		#region Events
		#region protected void SetObjectEvent(IDeserializationContext objectContext, EventInfo eventInfo , string handlerName)
		/// <summary>
		/// Binds an event to a named handler on the component connector. That connector is captured
		/// in OnObjectCreating before attributes are parsed, so a root object that implements
		/// IComponentConnector can handle its own events.
		/// </summary>
		protected virtual void SetObjectEvent(IParsingContext objectContext, EventInfo eventInfo , string handlerName)
		{
			if (!_attachEvents) return;
			if (_componentConnector == null)
			{
				throw new EventHandlingException(Res.String["XmlDeserializer.Error.EventAssigningWithNoConnector" , GetNodeInformation(objectContext.RelatedXmlElement), objectContext.RelatedObject.GetType() , eventInfo.Name]);
			}

			BindingFlags flags = CreateEventHandlerMethodBindingFlags();

			// The handler may be public or not, static or instance, and also a static inherited
			// from a base class; the lookup ignores case when IgnoreCase is set.
			MethodInfo handlerMethodInfo = _componentConnector.GetType().GetMethod(handlerName, flags);
			if (handlerMethodInfo == null)
			{
				OnNoEventHandlingMethodFound(objectContext, eventInfo, handlerName);
				return;
			}

			MethodInfo eventAddMethodInfo = eventInfo.GetAddMethod();
			Delegate eventHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, _componentConnector, handlerMethodInfo.Name);
			// The delegate is added through the event's public add accessor on the object being
			// built.
			eventAddMethodInfo.Invoke(objectContext.RelatedObject, new object[] { eventHandler });

			_log.Debug("Attached the event '{0}' to event handler '{1}'.", eventInfo.Name, handlerName);
		}
		#endregion
		#endregion

		#region OnError Methods
		/// <summary>
		/// Accepts only an element or an attribute; for an attribute, its owner element gives the
		/// path in the message. The default always throws, and an override that returns null makes
		/// the caller ignore the node.
		/// </summary>
		protected virtual IDataMember OnNoMatchingPropertyFound(
			IParsingContext objectContext, string propertyName, XmlNode propertyNode)
		{
			XmlElement element = propertyNode as XmlElement;
			XmlAttribute attribute = propertyNode as XmlAttribute;

			if (element == null && attribute == null)
				throw new ArgumentException(Valvavel.Core.v4.Properties.Resources.OnlyNodesOfTypeXmlElementAndXmlAttributeAreAllowedDescription);

			if (element == null)
				element = attribute.OwnerElement;

			throw new NoDataMemberException(Res.String[ "XmlDeserializer.Error.NoSuchProperty" ,
				GetNodeInformation(element, attribute), objectContext.RelatedObject.GetType(), propertyName]);
		}

		/// <summary>
		/// Default throws; see the callers for what an override's return value does.
		/// </summary>
		protected virtual object OnCollectionPropertyNull(IParsingContext objectContext, IDataMember dataMember)
		{
			throw new XmlMapperException(Res.String[ "XmlDeserializer.Error.CollectionPropertyNull", GetNodeInformation(objectContext.RelatedXmlElement), dataMember.Name]);
		}
		protected virtual void OnInvalidPropertyNode(IParsingContext objectContext, XmlElement childNode)
		{
			throw new XmlMapperException(Res.String[ "XmlDeserializer.Error.InvalidPropertyNode", GetNodeInformation(childNode), childNode.Name]);
		}
		/// <summary>
		/// Reached only when AttachEvents is set and a connector exists but has no method of the
		/// given name.
		/// </summary>
		protected virtual void OnNoEventHandlingMethodFound(IParsingContext objectContext, EventInfo eventInfo, string handlerName)
		{
			throw new EventHandlingException(Res.String[ "XmlDeserializer.Error.ConnectorHasNoHandlingMethod", 
				GetNodeInformation(objectContext.RelatedXmlElement), _componentConnector.GetType(), handlerName]);
		}

		/// <summary>
		/// Default throws; an override may return a writable substitute member, which the callers
		/// then use in its place.
		/// </summary>
		protected virtual IDataMember OnPropertyNotWritable(IParsingContext objectContext, IDataMember dataMember)
		{
			throw new XmlMapperException(Res.String[ "XmlDeserializer.Error.PropertyNotWritable", GetNodeInformation(objectContext.RelatedXmlElement), dataMember.Name]);
		}

		/// <summary>
		/// Without a subscriber, attributes in a non-empty namespace are simply ignored.
		/// </summary>
		protected virtual void OnProcessAttributeWithNonDefaultNamespace(IParsingContext objectContext, XmlAttribute attribute)
		{
			if (AttributeWithNonDefaultNamespaceFound != null)
			{
				AttributeWithNonDefaultNamespaceFound(this, new AttributeWithNonDefaultNamespaceEventArgs(objectContext, attribute));
			}
		}
		#endregion OnError Methods?

		/// <summary>
		/// A writable member gets a newly created object. A read-only member's current value is
		/// filled in place instead, as the target of CreateObject, and only a null current value
		/// goes to OnPropertyNotWritable. A non-null targetType bypasses type resolution from the
		/// element.
		/// </summary>
		protected void CreateAndAssignSubObject(IParsingContext objectContext, IDataMember dataMember, XmlElement node, Type targetType)
		{
			if (dataMember == null) throw new ArgumentNullException("dataMember");
			if (node == null) throw new ArgumentNullException("node");
			if (objectContext == null) throw new ArgumentNullException("objectContext");

			_log.Debug("Parsing node '{0}' as object to be assigned to property '{1}'.", node.Name, dataMember.Name);

			if (dataMember.CanWrite)
			{
				IParsingContext itemParsingContext;
				// A null result (filtered, cancelled or void) leaves the member untouched.
				object objectInstance = CreateObject((XmlElement)node, objectContext, null, out itemParsingContext, targetType);
				if(objectInstance != null)
				{
					if (_log.IsDebugEnabled)
						_log.Debug("Assigning instance of type '{0}' to property '{1}'.", objectInstance.GetType() , dataMember.Name);

					dataMember.SetValue(objectContext.RelatedObject , objectInstance);
				}
				else
				{
					Log<XmlMapperBase>.Warn("Unable to create an instance of type '{0}'. Skipping.");
				}
			}
			else
			{
				// Search for a getter - if so, continue parsing with existing instance.
				object objectInstance = dataMember.GetValue(objectContext.RelatedObject);
				if (objectInstance == null)
				{
					IDataMember newDataMember = OnPropertyNotWritable(objectContext, dataMember);
					if (newDataMember != null)
						CreateAndAssignSubObject(objectContext, newDataMember, node, targetType);
				}
				else
				{
					if (_log.IsDebugEnabled)
						_log.Debug("Using existing instance of type '{0}' in property '{1}'.", objectInstance.GetType() , dataMember.Name);

					IParsingContext itemParsingContext;
					// Without targetType, the element's resolved type must still be the existing
					// value's type or a base of it, or CreateObject throws InvalidTarget.
					CreateObject((XmlElement)node, objectContext, objectInstance, out itemParsingContext, targetType);
				}
			}
		}

		/// <summary>
		/// Looks for a property first and a field second, among public instance and static members.
		/// An ambiguous match, such as a derived class hiding an inherited property or two names
		/// that differ only in case under IgnoreCase, is retried on the most derived type's own
		/// declarations only.
		/// </summary>
		protected virtual IDataMember GetDataMember(IParsingContext objectContext, string propertyName)
		{
			Type type = objectContext.RelatedObject.GetType();

			PropertyInfo pi = null;
			FieldInfo fi = null;

			BindingFlags flags = CreateDataMemberBindingFlags();

			try
			{
				pi = type.GetProperty(propertyName, flags);
				if (pi == null)  fi = type.GetField(propertyName, flags); 
			}
			catch(AmbiguousMatchException)
			{
				_log.Debug("There is more then one property '{0}' in type '{1}'.", propertyName, type);
				pi = type.GetProperty(propertyName, flags | BindingFlags.DeclaredOnly);
				if (pi == null) fi = type.GetField(propertyName, flags | BindingFlags.DeclaredOnly);
			}

			if (pi != null)  return new PropertyDataMember(pi); 
			if (fi != null)  return new FieldDataMember(fi); 
 
			return null;
		}

		/// <summary>
		/// Handler methods may have any visibility, unlike data members, which must be public.
		/// </summary>
		protected virtual BindingFlags CreateEventHandlerMethodBindingFlags()
		{
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Static |
                                 BindingFlags.Public | BindingFlags.NonPublic |
                                 BindingFlags.FlattenHierarchy;
			if (_ignoreCase) flags |= BindingFlags.IgnoreCase;
			return flags;
		}

		protected virtual BindingFlags CreateDataMemberBindingFlags()
		{
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
			if (_ignoreCase) flags |= BindingFlags.IgnoreCase;
			return flags;
		}
		/// <summary>
		/// An empty name is rejected with ArgumentNullException, the same as null.
		/// </summary>
		protected static EventInfo GetEventInfo(IParsingContext objectContext, string eventName)
		{
			if (objectContext == null) throw new ArgumentNullException("objectContext");
			if (eventName == null || eventName.Length == 0) throw new ArgumentNullException("eventName");

			return objectContext.RelatedObject.GetType().GetEvent(eventName); 
		}

		/// <summary>
		/// An empty xmlNamespace is allowed and stands for elements in no namespace; only the name
		/// of the assembly is stored.
		/// </summary>
		public void AddNamespace(string xmlNamespace, string namespaceClr, string assemblyName)
		{
			if (xmlNamespace == null) throw new ArgumentNullException("xmlNamespace");
			if (namespaceClr == null || namespaceClr.Length == 0) throw new ArgumentNullException("namespaceClr");
			if (assemblyName == null || assemblyName.Length == 0) throw new ArgumentNullException("assemblyName");

			Dictionary<string, NamespaceInfo> namespaces;
			if (_namespaceInfo.ContainsKey(xmlNamespace))
			{
				namespaces = _namespaceInfo[xmlNamespace];
			}
			else
			{
				namespaces = new Dictionary<string, NamespaceInfo>();
				_namespaceInfo[xmlNamespace] = namespaces;
			}

			_log.Debug("Associated Xml namespace '{0}' with the CLR namespace '{1}'.", xmlNamespace, namespaceClr);

			namespaces[namespaceClr] = new NamespaceInfo(namespaceClr , assemblyName);
		}


		/// <summary>
		/// Uses the example type's CLR namespace and assembly; a type in the global namespace has a
		/// null Namespace, so the next overload throws ArgumentNullException.
		/// </summary>
		public void AddNamespace(string xmlNamespace, Type exampleType)
		{
 			if (xmlNamespace == null) throw new ArgumentNullException("xmlNamespace" , Valvavel.Core.v4.Properties.Resources.XmlNamespaceMustBeSetToStringEmptyDescription);
			if (exampleType == null) throw new ArgumentNullException("exampleType");

			AddNamespace(xmlNamespace, exampleType.Namespace, exampleType.Assembly);
		}

		public void AddNamespace(string xmlNamespace, string namespaceClr, Assembly assembly)
		{
			if (xmlNamespace == null) throw new ArgumentNullException("xmlNamespace");
			if (namespaceClr == null || namespaceClr.Length == 0) throw new ArgumentNullException("namespaceClr");
			if (assembly == null) throw new ArgumentNullException("assembly");

			Dictionary<string, NamespaceInfo> namespaces;
			if (_namespaceInfo.ContainsKey(xmlNamespace))
			{
				namespaces = _namespaceInfo[xmlNamespace];
			}
			else
			{
				namespaces = new Dictionary<string, NamespaceInfo>();
				_namespaceInfo[xmlNamespace] = namespaces;
			}

			_log.Debug("Associated Xml namespace '{0}' with the CLR namespace '{1}'.", xmlNamespace, namespaceClr);

			namespaces[namespaceClr] = new NamespaceInfo(namespaceClr, assembly);
		}

		/// <summary>
		/// These two mappings are what make the mapper's own types and no-namespace system types
		/// resolvable; an override that skips the base call loses them.
		/// </summary>
		protected virtual void SetDefaultNamespaces()
		{
			_log.Debug("Setting default namespaces.");
			AddNamespace(DeserializerNamespace, typeof(XmlMapperBase).Namespace, typeof(XmlMapperBase).Assembly);
			AddNamespace(String.Empty, typeof(string).Namespace, typeof(string).Assembly);
		}



		/// <summary>
		/// The constructor path is taken only when ProcessConstructors is set and the first element
		/// child is the mapper's constructor element; otherwise the default construction is used,
		/// and DetermineParseMethod still skips that constructor element.
		/// </summary>
		protected virtual object InitializeObject(Type objectType, XmlElement objectNode, IParsingContext parsingContext)
		{
			if (ProcessConstructors && objectNode.ChildNodes.Count > 0 && HasConstructorNode(objectNode))
			{
				Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();
				XmlElement constructorNode = GetConstructorNode(objectNode);
				foreach(XmlNode item in constructorNode.ChildNodes)
				{
					if (IsElementNode(item))
					{
						IParsingContext itemContext;
						// Every element under the constructor element must deserialize to a
						// Parameter; a repeated parameter name makes Dictionary.Add throw.
						Parameter parameter = CreateObject((XmlElement)item , parsingContext, null, out itemContext) as Parameter;
						if (parameter == null)
							throw new XmlMapperException(Res.String["Constructor.Error.NotParameter", GetNodeInformation(objectNode)]);

						parameters.Add(parameter.Name, parameter);
					}
				}

				// The first constructor, public or not, whose parameter count equals the number of
				// Parameters and whose every parameter is matched by name with an assignable
				// declared Parameter.Type, is invoked. Values are placed in the constructor's own
				// order, so for (int width, int height) the XML may list height first.
				foreach (ConstructorInfo ctor in objectType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					bool ctorFit = true;
					ParameterInfo[] ctorParams = ctor.GetParameters();
					if (ctorParams.Length == parameters.Count)
					{
						object[] paramInstances = new object[ctorParams.Length];
						int index = 0;
						foreach (ParameterInfo paramInfo in ctorParams)
						{
							Parameter param;
							if (!parameters.TryGetValue(paramInfo.Name, out param))
							{
								ctorFit = false;
								break;
							}
							if (!paramInfo.ParameterType.IsAssignableFrom(param.Type))
							{
								ctorFit = false;
								break;
							}
							paramInstances[index] = param.Value;
							index++;
						}
						if (ctorFit == true)
						{
							_log.Debug("Creating new object of type '{0}' using a non-default constructor.", objectType);
							return ctor.Invoke(paramInstances);
						}
						index = 0;
					}
				}

				throw new XmlMapperException(Res.String["Constructor.Error.NoAppropriateConstructor", GetNodeInformation(objectNode)]);
			}
			else
			{
				_log.Debug("Creating new object of type '{0}'.", objectType);

				// String has no parameterless constructor, so it is given the empty string
				// instead.
				if (objectType == typeof(string))
				{
					return string.Empty;
				}

				// Needs a public parameterless constructor for reference types; value types always
				// succeed.
				return Activator.CreateInstance(objectType);
			}
		}

		/// <summary>
		/// Runs before attributes and children: the ObjectCreating event first, whose Cancel stops
		/// processing before INotifiable is called; then INotifiable.OnObjectCreating; then capture
		/// of the first IComponentConnector.
		/// </summary>
		protected virtual bool OnObjectCreating(IParsingContext objectContext)
		{
			object objectInstance = objectContext.RelatedObject;
			Type type = objectInstance.GetType();
			XmlElement objectNode = objectContext.RelatedXmlElement;

			if (ObjectCreating != null)
			{
				ObjectCreatingEventArgs e = new ObjectCreatingEventArgs(objectContext);
				ObjectCreating(this, e);
				if (e.Cancel) return false;
			}

			INotifiable notifiable = objectInstance as INotifiable;
			if (notifiable != null)
			{
				_log.Debug("Object implements INotifiable interface. OnObjectCreating will be called.");
				try
				{
					notifiable.OnObjectCreating(objectContext);
				}
				catch (XmlMapperException)
				{
					// Mapper exceptions pass through unchanged; any other exception is wrapped
					// with the node path and type.
					throw;
				}
				catch (Exception ex)
				{
					throw new XmlMapperException(Res.String["XmlDeserializer.Error.INotifiableOnObjectCreating", GetNodeInformation(objectNode), type, ex.Message] , ex);
				}
			}

			IComponentConnector connector = objectInstance as IComponentConnector;
			if (connector != null && _componentConnector == null)
			{
				_log.Debug("Object implements IComponentConnector interface. Object will be used as source of event handlers.");
				_componentConnector = connector;
            }
			return true;
		}

		/// <summary>
		/// Runs after attributes and children are done: the ObjectCreated event, then
		/// INotifiable.OnObjectCreated, then handing named objects to the connector.
		/// </summary>
		protected virtual void OnObjectCreated(IParsingContext objectContext)
		{
			object objectInstance = objectContext.RelatedObject;
			Type type = objectInstance.GetType();
			XmlElement objectNode = objectContext.RelatedXmlElement;

			if (ObjectCreated != null)
			{
				ObjectCreated(this, new ObjectCreatedEventArgs(objectContext));
			}

			INotifiable notifiable = objectInstance as INotifiable;
			if (notifiable != null)
			{
				_log.Debug("Object implements INotifiable interface. OnObjectCreated will be called.");
				try
				{
					notifiable.OnObjectCreated(objectContext);
				}
				catch (XmlMapperException)
				{
					throw;
				}
				catch (Exception ex)
				{
					throw new XmlMapperException(Res.String["XmlDeserializer.Error.INotifiableOnObjectCreated", GetNodeInformation(objectNode), type ,ex.Message], ex);
				}
			}

			// Objects marked GenerateMember are given to the connector under their ObjectId, which
			// must then be non-empty; without a connector, no object is handed over.
			if (objectContext.GenerateMember && _componentConnector != null)
			{
				if(String.IsNullOrEmpty(objectContext.ObjectId))
				{
					throw new XmlMapperException(Res.String["XmlDeserializer.Error.ObjectIDMandatory" , GetNodeInformation(objectNode)]); 
				}
				_componentConnector.Connect(objectContext.ObjectId, objectContext.RelatedObject);
			}
		}

		/// <summary>
		/// Without schemas this returns plain default settings and nothing is validated; inline
		/// schemas in the document are processed as well once validation is on.
		/// </summary>
		protected virtual XmlReaderSettings CreateXmlReaderSettings()
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			if (_xmlSchemas.Count > 0)
			{
				foreach (XmlSchema schema in _xmlSchemas)
				{
					settings.Schemas.Add(schema);
				}
				settings.ValidationType = ValidationType.Schema;
				settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
				settings.ValidationEventHandler += new ValidationEventHandler(DocumentLoadValidationErrorHandler);
			}
			return settings;
		}

		/// <summary>
		/// Combines every filter's answer with bitwise OR, and DontProcessNode outranks
		/// DontProcessChildren. With no filters the answer is ProcessAll; if one filter says
		/// DontProcessChildren and another ProcessAll, children are skipped.
		/// </summary>
		protected virtual NodeFilterResult ResolveFilters(XmlNode node)
		{
			NodeFilterResult nodeFilter = NodeFilterResult.ProcessAll;
			foreach (INodeFilter filter in _nodeFilters)
			{
				nodeFilter |= filter.FilterNode(node);
			}

			if ((nodeFilter & NodeFilterResult.DontProcessNode) == NodeFilterResult.DontProcessNode)   
				return NodeFilterResult.DontProcessNode; 
			if ((nodeFilter & NodeFilterResult.DontProcessChildren) == NodeFilterResult.DontProcessChildren)  
				return NodeFilterResult.DontProcessChildren; 

			return NodeFilterResult.ProcessAll;
		}

		#region Static Helper Methods

		/// <summary>
		/// Parses the instruction's data as the attribute list of a temporary element, so &lt;?x
		/// a="1" b="2"?&gt; gives a="1" and b="2", keyed by local name. Malformed data, including a
		/// repeated name, throws XmlMapperException.
		/// </summary>
		protected static Dictionary<string, string> ConvertProcessingInstructionToAttributes(XmlProcessingInstruction node)
		{
			if (node == null) throw new ArgumentNullException("node");

			XmlDocument tmpDoc = new XmlDocument();
			try
			{
				tmpDoc.LoadXml("<Instruction " + node.InnerText + "/>");
			}
			catch (XmlException)
			{
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.InvalidProcessingInstruction", node.OuterXml]);
			}

			Dictionary<string, string> attributes = new Dictionary<string, string>();
			foreach(XmlAttribute attr in tmpDoc.FirstChild.Attributes)
			{
				attributes[attr.LocalName] = attr.Value;
			}

			return attributes;
		}

		/// <summary>
		/// Returns the only element child, ignoring comments. Any other node kind, such as text or
		/// whitespace, gives null, as do two or more elements or none at all.
		/// </summary>
		protected static XmlElement GetSingleElement(XmlNode node)
		{
			if (node == null) throw new ArgumentNullException("node");
			XmlElement singleNode = null;
			foreach(XmlNode item in node.ChildNodes)
			{
				if (item.NodeType != XmlNodeType.Comment && item.NodeType != XmlNodeType.Element) return null;
				if (item.NodeType != XmlNodeType.Comment && item.NodeType == XmlNodeType.Element)
				{    
					if (singleNode != null)  return null; 
					singleNode = (XmlElement)item;
				}
			}
			return singleNode;
		}

		/// <summary>
		/// Counts attributes other than namespace declarations, so &lt;Text xmlns:p="..."&gt; still
		/// counts as having none.
		/// </summary>
		protected static int GetAttributeCount(XmlElement node)
		{
			if (node == null) throw new ArgumentNullException("node");
			int count = 0;
			foreach(XmlAttribute attr in node.Attributes)
			{
				if (attr.LocalName != "xmlns" && attr.Prefix != "xmlns") count++;
			}
			return count;
		}

		protected static bool HasConstructorNode(XmlElement objectNode)
		{
			return GetConstructorNode(objectNode) != null;
		}

		/// <summary>
		/// Only the first element child is examined, after skipping comments, whitespace and
		/// processing instructions; a constructor element in a later position is not found.
		/// </summary>
		protected static XmlElement GetConstructorNode(XmlElement objectNode)
		{
			if (objectNode == null) throw new ArgumentNullException("objectNode");

			foreach(XmlNode item in objectNode.ChildNodes)
			{
				if (IsElementNode(item))
				{
					XmlElement constructor = (XmlElement)item;
					if (IsConstructorNode(constructor)) 
						return constructor;
					else 
						return null;
				}
			}
			return null;
		}

		/// <summary>
		/// The local name is compared without regard to case, so "Constructor" also matches, but
		/// the namespace must equal DeserializerNamespace exactly.
		/// </summary>
		protected static bool IsConstructorNode(XmlElement objectNode)
		{
			if (objectNode == null) throw new ArgumentNullException("objectNode");
			if (String.Compare(objectNode.LocalName, "constructor", true, System.Globalization.CultureInfo.InvariantCulture) != 0) return false;
			if (objectNode.NamespaceURI != DeserializerNamespace) return false;
			return true;
		}

		/// <summary>
		/// True only when there is exactly one element child, with comments allowed around it.
		/// </summary>
		protected static bool IsObjectContent(XmlElement childNode)
		{
			if (childNode == null) throw new ArgumentNullException("childNode");
			if (childNode.ChildNodes.Count == 0) return false;
			return GetSingleElement(childNode) != null;
		}

		/// <summary>
		/// Exactly one child and it is a Text node; CDATA, or text next to a comment, does not
		/// qualify.
		/// </summary>
		protected static bool IsTextContent(XmlElement node)
		{
			if (node == null) throw new ArgumentNullException("node");
			if (node.ChildNodes.Count != 1) return false;
			if (node.ChildNodes[0].NodeType == XmlNodeType.Text) return true;
			return false;
		}

		/// <summary>
		/// Namespace declarations count here, so &lt;String xmlns="..."/&gt; is not empty and goes
		/// to InitializeObject, which also yields string.Empty.
		/// </summary>
		protected static bool IsNodeEmpty(XmlElement node)
		{
			if (node == null) throw new ArgumentNullException("node");
			return (node.Attributes.Count == 0) && (node.ChildNodes.Count == 0);    
		}

		/// <summary>
		/// IConvertible types are ruled out first; after that, anything that implements ICollection
		/// or ICollection&lt;T&gt; counts, arrays included.
		/// </summary>
		protected static bool IsCollection(Type type)
		{
			if (type == null) throw new ArgumentNullException("type");
			if (typeof(IConvertible).IsAssignableFrom(type)) return false;
			if (type == typeof(string)) return false;
			if (typeof(ICollection).IsAssignableFrom(type)) return true;	// Legacy Collection Interface.
			if (type.GetInterface("ICollection`1") != null) return true;	// Generic Collection Interface.
			return false;
		}

		/// <summary>
		/// A plain GetMethod on an interface type does not return members of the interfaces it
		/// inherits, so for an interface each of its inherited interfaces is searched for a
		/// matching Add as well.
		/// </summary>
		protected static bool IsCollection(Type type, Type itemType)
		{
			if (type == null) throw new ArgumentNullException("type");
			if (itemType == null) throw new ArgumentNullException("itemType");
			if (!IsCollection(type))  return false; 
			if (type.GetMethod("Add", new Type[] {itemType}) != null)  return true; 

			if (type.IsInterface)
			{
				foreach (Type interfaceType in type.GetInterfaces())
				{
					if (interfaceType.GetMethod("Add", new Type[] {itemType}) != null) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Comments, whitespace and processing instructions are skippable; any other non-element
		/// node is an error.
		/// </summary>
		protected static bool IsElementNode(XmlNode node)
		{
			if (node == null) throw new ArgumentNullException("node");
			if (node.NodeType == XmlNodeType.Comment) return false;
			if (node.NodeType == XmlNodeType.Whitespace) return false;
			if (node.NodeType == XmlNodeType.ProcessingInstruction) return false;
			if (node.NodeType != XmlNodeType.Element) 
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.ExpectedXmlElement", node.Name]);
			return true;
		}

		public static string GetNodeInformation(XmlElement node)
		{
			return GetNodeInformation(node, null);
		}

		public static string GetNodeInformation(XmlElement node, XmlAttribute attribute)
		{
			if (node == null) throw new ArgumentNullException("node");
			StringBuilder text = new StringBuilder();
			XmlNode item = node;

			while (item != null && item.NodeType != XmlNodeType.Document)
			{
				string nodeName = item.Name;
				if (item.NodeType == XmlNodeType.Element)
				{
					XmlAttribute idAttribute = item.Attributes[ "Name" ];
					if (idAttribute == null)
						idAttribute = item.Attributes[ "ID" ];
					if (idAttribute != null)
						nodeName = nodeName + "[@" + idAttribute.Name + "=" + idAttribute.Value + "]";
				}
				text.Insert(0, "/" + nodeName);
				item = item.ParentNode;
			}
			text.Insert(0, "document");
			
			if (attribute != null)
			{
				text.Append("[@");
				text.Append(attribute.Name);
				text.Append("=");
				text.Append(attribute.Value);
				text.Append("]");
			}

			return Res.String["XmlDeserializer.NodePath" , text.ToString()];
		}

		/// <summary>
		/// The static provider is asked first and the default type is used only when that yields
		/// nothing; the default must be creatable without arguments, and the result can still be
		/// null.
		/// </summary>
		protected static T CreateService<T>(Type defaultProvider) where T : class
		{
			T service;
			service = null;
			if (_currentServiceProvider != null)
			{
				service = _currentServiceProvider.GetDeserializerService(typeof(T)) as T;
			}
			if (service == null && defaultProvider != null)
			{
				service = Activator.CreateInstance(defaultProvider) as T;
			}
			return service;
		}

		#endregion Static Helper Methods?

		/// <summary>
		/// Reparse makes the parsing loops visit the same index again; none of the shown
		/// DetermineParseMethod overloads return it.
		/// </summary>
		protected enum ParseMethod
		{
			Parse,
			Skip,
			Reparse
		}

		#endregion

		#endregion
	}
}

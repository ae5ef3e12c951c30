using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using Valvavel.Core.Common.Properties;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using System.Linq;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// The base class of <see cref="IDeserializer"/> implementation.
	/// </summary>
	public class XmlMapperBase : IDeserializer
	{
		#region Public properties
		//------------------------------------------------------------	
		//
		//	Public properties
		//
		//------------------------------------------------------------
		/// <summary>
		/// The namespace for elements defined in the DeserializerNamespace(s) XSD schema.
		/// </summary>
		public static string DeserializerNamespace
		{
			get
			{
				return _deserializerNamespace;
			}
		}

		/// <summary>
		/// The service provider for <see cref="XmlMapperBase"/> or derived classes.
		/// </summary>
		/// <remarks>
		///		<para>
		///			Each instance of <see cref="XmlMapperBase"/> has a service provider associated with it. By default XML deserializer
		///			uses <see cref="DeserializerServiceProvider"/> which implements <see cref="IDeserializerServiceProvider"/>.
		///			The service provider can be used to set default <see cref="ITypeResolverService"/> and 
		///			<see cref="ITypeConverterService"/>.
		///		</para>
		/// </remarks>
		public static IDeserializerServiceProvider ServiceProvider
		{
			get
			{
				return _currentServiceProvider;
			}
			set
			{
				// A null provider is rejected, so CreateService can always query a provider.
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				if (_currentServiceProvider != value)
				{
					_log.Debug("New service provider '{0}' has been set.", value);
					_currentServiceProvider = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="ITypeConverterService"/>.
		/// </summary>
		public ITypeConverterService TypeConverterProvider
		{
			get
			{
				return _typeConverterProvider;
			}
		}

		/// <summary>
		/// Gets a <see cref="ITypeResolverService"/>.
		/// </summary>
		public ITypeResolverService DefaultTypeResolver
		{
			get
			{
				return _defaultTypeResolver;
			}
		}

		/// <summary>
		/// Gets a list of <see cref="INodeFilter"/>s
		/// </summary>
		public IList<INodeFilter> NodeFilters
		{
			get
			{
				return _nodeFilters;
			}
		}

		/// <summary>
		/// Gets or sets the value determining whether the deserializer class will attach events during the parser process.
		/// </summary>
		/// <remarks>
		///		<para>
		///			Attaching events depends on two properties. The first is <see cref="AttachEvents"/> and the second
		///			one is an existance of an object that should handle attaching events. This object is obtained automatically during the 
		///			deserialization process if the root object implements <see cref="IComponentConnector"/> interface.
		///		</para>
		/// </remarks>
		public bool AttachEvents
		{
			get
			{
				return _attachEvents;
			}
			set
			{
				if (_attachEvents != value)
				{
					_log.Debug("AttachEvents has been set to {0}.", value);
					_attachEvents = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the value determining whether to process constructors during the parse process.
		/// </summary>
		/// <remarks>
		///		<para>
		///			The constructor deserialization allows to instantiate objects with parameters in their constructors.
		///			<see cref="XmlMapperBase"/> uses reflection to find the right constructor. If there are multiple constructors
		///			the first one matching the parameter names and types will be used.
		///		</para>
		/// </remarks>
		public bool ProcessConstructors
		{
			get
			{
				return _processConstructors;
			}
			set
			{
				if (_processConstructors != value)
				{
					_log.Debug("ProcessConstructors has been set to {0}.", value);
					_processConstructors = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value determining whether the member names should be case insensitive.
		/// </summary>
		/// <remarks>
		///		<para>
		///			Setting this property to true tels the deserializer, that xml nodes should be matches with the
		///			correct object members case insensitivily.
		///		</para>
		/// </remarks>
		public bool IgnoreCase
		{
			get
			{
				return _ignoreCase;
			}
			set
			{
				if (_ignoreCase != value)
				{
					_log.Debug("IgnoreCase has been set to {0}.", value);
					_ignoreCase = value;
				}
			}
		}

		/// <summary>
		/// Gets the current document. An instance of <see cref="XmlMapperBase"/> can only work
		/// with a single document at a time. To switch documents call <see cref="PreProcessDocument"/> method.
		/// </summary>
		/// <remarks>
		///		<para>An instance of <see cref="XmlMapperBase"/> can only work with a single document at a time.</para>
		///		<para>Document is set in one of the <c>CreateObject</c> methods. Also can be set explicitly by calling
		///		<see cref="PreProcessDocument"/>.</para>
		/// </remarks>
		public XmlDocument CurrentDocument
		{
			get
			{
				return _currentDocument;
			}
		}
		/// <summary>
		/// Gets or sets the custom context. The custom Context is passed to the <see cref="IParsingContext"/>
		/// during parsing
		/// </summary>
		public object CustomContext
		{
			get
			{
				return _customContext;
			}
			set
			{
				_customContext = value;
			}
		}
		#endregion
	
		#region Public events
		/// <summary>
		/// This event is raised before a new object is created.
		/// </summary>
		public event EventHandler<ObjectCreatingEventArgs> ObjectCreating;

		/// <summary>
		/// This event is raised when the new object is created.
		/// </summary>
		public event EventHandler<ObjectCreatedEventArgs> ObjectCreated;

		/// <summary>
		/// This event is raised whenever a attribute with a non default namespace is found.
		/// </summary>
		public event EventHandler<AttributeWithNonDefaultNamespaceEventArgs> AttributeWithNonDefaultNamespaceFound;


		#endregion

		#region Public methods
		/// <summary>
		/// Initializes a new instance of <see cref="XmlMapperBase"/>, sets all services and associates
		/// it with a default namespace.
		/// </summary>
		public XmlMapperBase()
		{
			_typeConverterProvider = CreateService<ITypeConverterService>(typeof(TypeConverterService));
			_defaultTypeResolver = CreateService<ITypeResolverService>(typeof(TypeResolverService));
		}

		/// <summary>
		/// Performs a pre-processing of an already loaded document. This might inlude
		/// creating types and other things necessary to allow an async. load.
		/// </summary>
		/// <param name="document">A document to preprocess.</param>
		/// <remarks>
		///		<para>
		///			Calling this method assigns the <paramref name="document"/> to the <see cref="CurrentDocument"/> property.
		///		</para>
		///		<para>
		///			If there is already a current document and it is not the <paramref name="document"/> 
		///			i.e. a call to this method is used to preprocess another document an exception is thrown.
		///		</para>
		/// </remarks>
		/// <exception cref="XmlMapperException">This exception is thrown when the <paramref name="document"/> preprocessed is a different instance
		///		from the preprocessed one.</exception>
		/// <seealso cref="CurrentDocument"/>
		public void PreProcessDocument(XmlDocument document)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			// Each instance is bound to the first document it preprocesses. Any other document
			// throws, even after parsing of the first one has finished.
			if (_currentDocument != null && _currentDocument != document)
			{
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.WrongDocument"]);
			}

			// Preprocessing runs only once per instance, so default namespaces and the
			// derived-class hook are not applied twice.
			if (_documentPreProcessed)
			{
				return;
			}

			_currentDocument = document;
			_currentDocument.PreserveWhitespace = false;

			// Default namespaces are registered here, on first use, rather than in the
			// constructor. Mappings added by callers beforehand are kept, but an entry with the
			// same CLR namespace key is replaced.
			SetDefaultNamespaces();
			OnPreProcessDocument(document);

			_documentPreProcessed = true;
		}

		/// <summary>
		/// This method allows derived classes to perform a pre-processing of an already loaded document.
		/// This might inlude creating types and other things necessary to allow an async. load.
		/// </summary>
		/// <param name="document">A document to preprocess.</param>
		/// <remarks>
		/// <para>
		///		This method is called by the <see cref="PreProcessDocument"/> method.
		/// </para>
		/// <para>
		///		The default implementation doesn't do anything and can be oveloaded
		///		by derived classes to provide custom behavior.
		/// </para>
		/// </remarks>
		/// <seealso cref="PreProcessDocument"/>
		protected virtual void OnPreProcessDocument(XmlDocument document)
		{
			// Not needed by default. Currently only used by derived classes.
		}
		
		/// <summary>
		/// Creates an instance of an object from the stream specified.
		/// </summary>
		/// <param name="documentStream">A stream that points to the whole document to be parsed.</param>
		/// <param name="target">An instance of an object to parse properties into. If an instance is not 
		///		defined the type will be created accordingly to the xsi:type to class mapping.</param>
		/// <param name="parsingContext">An instance of an <see cref="IParsingContext"/> that can be used by objects
		///		implementing <see cref="INotifiable"/> to identify the place in the config file.</param>
		/// <returns>An object representing <paramref name="documentStream"/>.</returns>
		/// <remarks>
		///		<para>Uses the <see cref="CreateObject(XmlDocument,object,out IParsingContext)"/> method to create an instance.
		///		This method only loads a document stream and creates a document.</para>
		///		<para>By calling an <see cref="XmlMapperBase"/>.<c>CreateObject()</c> methods the object 
		///		(or type) targetted by the first node in this document is created as well as all its children and so on.
		///		</para>
		/// </remarks>
		/// <seealso cref="CreateObject(XmlDocument,object,out IParsingContext)"/>
		public virtual object CreateObject(Stream documentStream, object target, out IParsingContext parsingContext)
		{
			if (documentStream == null)
			{
				throw new ArgumentNullException("documentStream");
			}

			XmlReaderSettings settings = CreateXmlReaderSettings();
			Log<XmlMapperBase>.Trace("Loading XmlDocument from a document stream.");
			using (XmlReader xmlReader = XmlReader.Create(documentStream, settings))
			{
				// A new XmlDocument does not preserve whitespace by default, so indentation is not
				// loaded as Whitespace nodes that the text and single-element checks would
				// otherwise see.
				XmlDocument document = new XmlDocument();
				document.Load(xmlReader);
				return CreateObject(document, target, out parsingContext);
			}
		}

		/// <summary>
		/// Creates an instance of an object from the document specified.
		/// </summary>
		/// <param name="document">An instance of <see cref="XmlDocument"/> that holds the XML mapped to .Net
		///		objects.</param>
		/// <param name="target">An instance of an object to parse properties into. If an instance is not 
		///		defined the type will be created accordingly to the xsi:type to class mapping.</param>
		/// <param name="parsingContext">An instance of an <see cref="IParsingContext"/> that can be used by objects
		///		implementing <see cref="INotifiable"/> to identify the place in XML mapped to .Net objects.</param>
		/// <returns>An object representing <paramref name="document"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="document"/> is null.</exception>
		/// <exception cref="XmlMapperException">This exception is throw whenever error occurs
		///		during the deserialization of the document. Following reasons are the main sources
		///		of exceptions:
		///		<list type="Bullet">
		///			<item>Constructors can't be matched</item> 
		///			<item>Mapping of xsi:type attribute isn't unique</item>
		///			<item>xsi:type mapping isn't available or incorrect</item>
		///			<item>No TypeConverter for a mandatory type conversion</item>
		///			<item>No TypeConverter can convert from string for a mandatory type conversion</item>
		///		</list>
		/// <para>In most cases exceptions are catched and logged and
		///		are rethrown to let the caller handle them.</para>
		/// </exception>
		/// <remarks>
		///		<para>An instance of <see cref="XmlMapperBase"/> can only work with a single document at a time. Several documents can
		///		be created, but the method must be called to close previous document. If the current document is different
		///		from the document passed in a <see cref="XmlMapperException"/> is thrown. If working with multiple 
		///		documents is necessary calls to create each document should be serialized. New service provider should
		///		be created for each document if different mapping or conversion services are required.</para>
		///		<para>By calling an <see cref="XmlMapperBase"/>.<c>CreateObject()</c> methods the object 
		///		(or type) targetted by the first node in this document is created as well as all its children and so on.
		///		</para>
		/// </remarks>
		public virtual object CreateObject(XmlDocument document, object target, out IParsingContext parsingContext)
		{
			if (document == null)
			{
				throw new ArgumentNullException("document");
			}

			_log.Debug("Parsing Xml document '{0}'.", document.BaseURI);

			try
			{
				return CreateObject(document.DocumentElement, null, target, out parsingContext);
			}
			catch (Exception e)
			{
				_log.Error("An exception was thrown during parsing. Exception '{0}'", e);
				throw;
			}
			finally
			{
				_log.Debug("Finished parsing Xml document '{0}'.", document.BaseURI);
			}
		}

		/// <summary>
		/// Creates an instance of an Object accordingly to the XmlNode node passed. A value in targetType is used if provided.
		/// </summary>
		/// <param name="objectNode">An XmlNode that defines the object(or type) we want to create.</param>
		/// <param name="parentContext">A context of the owner object.</param>
		/// <param name="target">An instance of an object to parse properties into. If an instance is not 
		///		defined the type will be created accordingly to the xsi:type to class mapping.</param>
		/// <param name="parsingContext">An instance of an <see cref="IParsingContext"/> that can be used by objects
		///		implementing <see cref="INotifiable"/> to identify the place in XML mapped to .Net objects.</param>
		/// <returns>An object representing the <paramref name="objectNode"/>.</returns>
		/// <remarks>
		///		<para>
		///			This method calls the <see cref="CreateObject(XmlElement,IParsingContext,object,out IParsingContext,Type)"/> method
		///			with the null <paramref name="targetType"/>.
		///		</para>
		/// </remarks>
		/// <seealso cref="CreateObject(XmlElement,IParsingContext,object,out IParsingContext,Type)"/>
		public virtual object CreateObject(XmlElement objectNode, IParsingContext parentContext, object target, out IParsingContext parsingContext)
		{
			return CreateObject(objectNode, parentContext, target, out parsingContext, null);
		}

		/// <summary>
		/// Creates an instance of an Object accordingly to the XmlNode node passed. A value in targetType is used if provided.
		/// </summary>
		/// <param name="objectNode">An XmlNode that defines the object(or type) we want to create.</param>
		/// <param name="parentContext">A context of the owner object.</param>
		/// <param name="target">An instance of an object to parse properties into. If an instance is not 
		///		defined the type will be created accordingly to the xsi:type to class mapping.</param>
		/// <param name="parsingContext">An instance of an <see cref="IParsingContext"/> that can be used by objects
		///		implementing <see cref="INotifiable"/> to identify the place in XML mapped to .Net objects.</param>
		/// <param name="targetType">The type of an object to be created. Can be set to null. Setting this parameter
		///		to null forces the <see cref="XmlMapperBase"/> to resolve the type based on the xsi:type attribute.</param>
		/// <returns>An object representing the <paramref name="objectNode"/>. This method can return null if
		///	an instance of an object can not be created.</returns>
		/// <exception cref="XmlMapperException">This exception is throw whenever error occurs
		///		during the deserialization of the document. Following reasons are the main sources
		///		of exceptions:
		///		<list type="Bullet">
		///			<item>Constructors can't be matched</item> 
		///			<item>Mapping of xsi:type attribute isn't unique</item>
		///			<item>xsi:type mapping isn't available or incorrect</item>
		///			<item>No TypeConverter for a mandatory type conversion</item>
		///			<item>No TypeConverter can convert from string for a mandatory type conversion</item>
		///		</list>
		/// </exception>
		/// <remarks>
		///		<para>The created object is returned to the called, and all methods are also called through
		///		the hierarchy of XML document, so all children of <paramref name="objectNode"/> are created too.</para>
		///		<para>By calling an <see cref="XmlMapperBase"/>.<c>CreateObject()</c> methods the object 
		///		(or type) targetted by the first node in this document is created as well as all its children and so on.
		///		</para>
		/// </remarks>
		/// <seealso cref="CreateObject(XmlElement,IParsingContext,object,out IParsingContext)"/>
		/// <seealso cref="IParsingContext.GenerateMember"/>
		/// <seealso cref="IParsingContext.ObjectId"/>
		public virtual object CreateObject(XmlElement objectNode, IParsingContext parentContext, object target, out IParsingContext parsingContext, Type targetType)
		{
			if (objectNode == null)
			{
				throw new ArgumentNullException("objectNode");
			}

			// The first CreateObject call preprocesses the owner document implicitly. Every later
			// node must belong to that same document.
			if (!_documentPreProcessed)
			{
				PreProcessDocument(objectNode.OwnerDocument);
			}

			if (objectNode.OwnerDocument != _currentDocument)
			{
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.WrongDocument"]);
			}

			// Once any object parsing has started, schemas can no longer be added or removed.
			// Validation settings are built from this list when a stream is loaded.
			_xmlSchemasCanBeModified = false;

			// The filter result is kept because Filter (unlike Skip) still creates the object and
			// parses its attributes, and only stops child parsing further down.
			NodeFilterResult nodeFilterResult = ResolveFilters(objectNode);
			if (nodeFilterResult == NodeFilterResult.Skip)
			{
				if (_log.IsDebugEnabled)
				{
					_log.Debug("Skipping node '{0} (prevented by NodeFilters).", GetNodeInformation(objectNode));
				}
				parsingContext = null;
				return null;
			}

			if (_log.IsDebugEnabled)
			{
				_log.Debug("Parsing node '{0}'.", GetNodeInformation(objectNode));
			}

			object parsingTarget = target;

			parsingContext = new ParsingContext(this, parentContext, parsingTarget, objectNode);
			parsingContext.CustomContext = this.CustomContext;

			// The child context is registered with its parent before the type is resolved. A node
			// that later yields null still leaves its context in the parent's list.
			if (parentContext != null)
			{
				parentContext.ChildContexts.Add(parsingContext);
			}

			Type instanceType = targetType;

			if (instanceType == null)
			{
				instanceType = GetType(parsingContext, objectNode);
				// A type of void is a sentinel meaning "create nothing". The node yields null
				// without an exception, unlike an unresolved (null) type, which throws below.
				if (instanceType == typeof(void))
				{
					return null;
				}
			}

			if (instanceType == null)
			{
				throw new TypeResolverException(Res.String["TypeResolver.Error.NoTypeFound", objectNode.LocalName, objectNode.NamespaceURI]);
			}

			if (parsingTarget != null)
			{
				// A caller-supplied target must be an instance of the resolved type or a subtype
				// of it. Otherwise attributes and children would be mapped onto the wrong members.
				if (!instanceType.IsAssignableFrom(parsingTarget.GetType()))
				{
					throw new XmlMapperException(Res.String["XmlDeserializer.Error.InvalidTarget", GetNodeInformation(objectNode), instanceType, parsingTarget.GetType()]);
				}
			}

			bool isTextContent = IsTextContent(objectNode);
			bool isNodeEmpty = IsNodeEmpty(objectNode);
			if (parsingTarget == null)
			{
				try
				{
					// An element holding only text, or an empty element of type string, is
					// converted with a TypeConverter instead of being constructed. For example,
					// <Int32>5</Int32> becomes 5 and <String/> becomes the converted empty text.
					if (isTextContent || (isNodeEmpty && instanceType == typeof(string)))
					{
						parsingTarget = ConvertFromInvariantString(instanceType, null, objectNode.InnerText, parsingContext);
					}
					else
					{
						parsingTarget = InitializeObject(instanceType, objectNode, parsingContext);
					}
				}
				catch (Exception e)
				{
					throw new XmlMapperException(Res.String["XmlDeserializer.Error.InitializationError", GetNodeInformation(objectNode), instanceType, e.Message], e);
				}
			}

			// RelatedObject must be set before OnObjectCreating, which reads its runtime type and
			// hands the instance to listeners.
			parsingContext.RelatedObject = parsingTarget;
			// A cancelled creation returns null before any attributes or children are applied. The
			// instance has already been constructed by then.
			if (!OnObjectCreating(parsingContext))
			{
				return null;
			}

			ParseObjectAttributes(parsingContext);
			// Children are not parsed for text-content nodes, whose single text child has already
			// been consumed by the conversion, or for nodes marked Filter.
			if (!isTextContent && nodeFilterResult != NodeFilterResult.Filter)
			{
				ParseObjectChildren(parsingContext);
			}

			OnObjectCreated(parsingContext);

			if (_log.IsDebugEnabled)
			{
				if (parsingTarget != null)
				{
					_log.Debug("Finished parsing node '{0}'. Instance of type '{1}' created.", GetNodeInformation(objectNode), parsingTarget.GetType());
				}
				else
				{
					_log.Debug("Finished parsing node '{0}'. No object was created.", GetNodeInformation(objectNode));
				}
			}

			return parsingTarget;
		}

		/// <summary>
		/// Gets a service for <paramref name="serviceType"/> if it exists.
		/// </summary>
		/// <param name="serviceType">The type of service to retrieve.</param>
		/// <returns>The service defined by <paramref name="serviceType"/> or null if such service does not exist.</returns>
		public virtual object GetService(Type serviceType)
		{
			if (serviceType == null)
			{
				throw new ArgumentNullException("serviceType");
			}

			if (serviceType == typeof(ITypeResolverService))
			{
				return _defaultTypeResolver;
			}
			if (serviceType == typeof(ITypeConverterService))
			{
				return _typeConverterProvider;
			}
			return null;
		}

		/// <summary>
		/// Gets the type of an object defined in the Xml node, found at the top of the hierarchy.
		/// </summary>
		/// <param name="context">An instance of <see cref="IParsingContext"/> that is the root context of the objectNode.
		///		This context is used to identify a region for xsi:type mapping.</param>
		/// <param name="instanceNode">An instance of <see cref="XmlNode"/> that is used to identify and object type.</param>
		/// <returns>An instance of <see cref="Type"/> that represents an object type. This method can 
		///		return null if the type can not be resolved.</returns>
		public virtual Type GetType(IParsingContext context, XmlNode instanceNode)
		{
			if (instanceNode == null)
			{
				throw new ArgumentNullException("instanceNode");
			}

			return GetType(context, instanceNode.LocalName, instanceNode.NamespaceURI);
		}

		/// <summary>
		/// Gets the type of an object defined in the Xml node, found at the top of the hierarchy.
		/// </summary>
		/// <param name="context">An instance of <see cref="IParsingContext"/> that is the root context of the objectNode.
		///		This context is used to identify a region for xsi:type mapping.</param>
		/// <param name="typeName">A string to be mapped to a Type.</param>
		/// <param name="xmlNamespace">The Xml namespace the <paramref name="typeName"/> belongs to.
		///		Must not be null.</param>
		/// <returns>An instance of <see cref="Type"/> that represents an object type. This method can 
		///		return null if the type can not be resolved.</returns>
		public virtual Type GetType(IParsingContext context, string typeName, string xmlNamespace)
		{
			Dictionary<string, NamespaceInfo> namespaceClrToAssemblyMap;
			IList<NamespaceInfo> namespaceInfo = null;
			// An XML namespace that was never registered resolves to null, and the callers turn
			// that into a TypeResolverException.
			if (_namespaceInfo.TryGetValue(xmlNamespace, out namespaceClrToAssemblyMap))
			{
				// Every CLR namespace mapped to this XML namespace is passed to the resolver.
				// Whether duplicate matches are rejected is decided there.
				namespaceInfo = new List<NamespaceInfo>(namespaceClrToAssemblyMap.Values);
			}

			if (namespaceInfo == null)
			{
				return null;
			}
			Type type = _defaultTypeResolver.ResolveType(context, typeName, null, namespaceInfo, _ignoreCase);
			if (type != null)
			{
				_log.Debug("Resolved name '{0}' from Xml namespace '{1}' to type '{2}'.", typeName, xmlNamespace, type);
			}
			else
			{
				_log.Debug("Unable to resolve name '{0}' from Xml namespace '{1}' to type.", typeName, xmlNamespace);
			}
			return type;
		}

		/// <summary>
		/// Adds a schema.
		/// </summary>
		/// <param name="xmlNamespace">The namespace to associate with the schema.</param>
		/// <param name="schemaStream">A schema definition.</param>
		/// <remarks>
		/// <para>You'll probably want to make sure that the schema's target namespace is the same
		///	as xmlNamespace.</para>
		/// <para>To load a stream from a file all you need to do is:
		///			<example>AddValidationSchema(null, new FileStream(fileName, FileMode.Open));</example>
		/// </para>
		/// </remarks>
		public virtual void AddValidationSchema(string xmlNamespace, Stream schemaStream)
		{
			if (schemaStream == null)
			{
				throw new ArgumentNullException("schemaStream");
			}

			if (!_xmlSchemasCanBeModified)
			{
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.CanNotModifySchemas"]);
			}

			// Errors found while reading the schema go to OnSchemaLoadValidationError, which
			// throws by default.
			XmlSchema schema = XmlSchema.Read(schemaStream, new ValidationEventHandler(SchemaLoadValidationErrorHandler));
			// A non-empty namespace argument overrides the schema's own target namespace. Null or
			// empty keeps the namespace declared in the schema.
			if (!string.IsNullOrEmpty(xmlNamespace))
			{
				schema.TargetNamespace = xmlNamespace;
			}
			_xmlSchemas.Add(schema);
			_log.Debug("Added new Xml schema for namespace '{0}'.", xmlNamespace);
		}

		/// <summary>
		/// Removes all validation schemas.
		/// </summary>
		public virtual void RemoveAllValidationSchemas()
		{
			if (!_xmlSchemasCanBeModified)
			{
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.CanNotModifySchemas"]);
			}

			_xmlSchemas.Clear();
			_log.Debug("Removed all Xml schemas.");
		}
		#endregion Public methods

		#region Protected methods
		/// <summary>
		/// This event handler is called during Xml Schema loading if an error occurs.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">Information about the event.</param>
		private void SchemaLoadValidationErrorHandler(object sender, ValidationEventArgs e)
		{
			OnSchemaLoadValidationError(e);
		}

		/// <summary>
		/// This event handler is called during Xml document loading if an error occurs.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">Information about the event.</param>
		private void DocumentLoadValidationErrorHandler(object sender, ValidationEventArgs e)
		{
			OnDocumentLoadValidationError(e);
		}

		/// <summary>
		/// This method is called when an Xml Schema passed to loader has an error. By default an exception is
		/// thrown.
		/// </summary>
		/// <param name="e">Information about validation error.</param>
		/// <exception cref="SchemaValidationException">This exception is thrown by default whenever a schema error
		///		occurs.</exception>
		/// <remarks>
		/// <para>
		///		Calls from <see cref="SchemaLoadValidationErrorHandler"/>.
		/// </para>
		/// <para>
		///		By default an exception is thrown. Overload this method to provide a custom behavior.
		/// </para>
		/// </remarks>
		/// <seealso cref="SchemaLoadValidationErrorHandler"/>
		protected virtual void OnSchemaLoadValidationError(ValidationEventArgs e)
		{
			throw new SchemaValidationException(Res.String["XmlDeserializer.Error.XmlSchemaValidation", e.Message], e.Exception);
		}

		/// <summary>
		/// This method is called when an Xml document loaded has an error. By default an exception is
		/// thrown.
		/// </summary>
		/// <param name="e">Information about validation error.</param>
		/// <exception cref="SchemaValidationException">This exception is thrown by default whenever a schema error
		///		occurs.</exception>
		/// <remarks>
		/// <para>
		///		Calls from <see cref="DocumentLoadValidationErrorHandler"/>.
		/// </para>
		/// <para>
		///		By default an exception is thrown. Overload this method to provide a custom behavior.
		/// </para>
		/// </remarks>
		/// <seealso cref="DocumentLoadValidationErrorHandler"/>
		protected virtual void OnDocumentLoadValidationError(ValidationEventArgs e)
		{
			throw new SchemaValidationException(Res.String["XmlDeserializer.Error.XmlDocumentValidation", e.Message], e.Exception);
		}

		/// <summary>
		/// Returns a result of parsing for a XML node.
		/// </summary>
		/// <remarks>
		/// <para>Overload this method to adjust how the XML deserializer process
		///		XML Nodes during the parsing process.</para>
		/// </remarks>
		/// <param name="context">A context of the owner object.</param>
		/// <param name="node">A node to parse.</param>
		/// <param name="collectionDataMember">If the node is an item of a collection, then this parameter references to
		///		the collection information. The <paramref name="collectionDataMember"/>.<see cref="IDataMember.DataMemberType"/>
		///		property must be a collection.</param>
		/// <returns>A value from <see cref="ParseMethod"/>.</returns>
		/// <seealso cref="ParseMethod"/>
		protected virtual ParseMethod DetermineParseMethod(IParsingContext context, XmlNode node, IDataMember collectionDataMember)
		{
			// Filters are applied again per child node here, so a Skip result drops the child
			// before any element-type check.
			if (ResolveFilters(node) == NodeFilterResult.Skip)
			{
				_log.Debug("Node '{0}' should be skipped (prevented by NodeFilters).", node.Name);
				return ParseMethod.Skip;
			}

			XmlElement element = node as XmlElement;
			// A constructor node is recognised only as the first element child. Anywhere else it
			// falls through to normal element parsing.
			if (element != null && IsConstructorNode(element) && GetConstructorNode((XmlElement)element.ParentNode) == element)
			{
				// Actually the constructor nodes should never be parsed by the ParseObjectChildren method.
				_log.Debug("Node '{0}' should be skipped because it is constructor node.", node.Name);
				return ParseMethod.Skip;
			}

			// Comments, whitespace and processing instructions are skipped. Any other non-element
			// node, such as significant text mixed with elements, makes IsElementNode throw.
			if (IsElementNode(node))
			{
				return ParseMethod.Parse;
			}

			_log.Debug("Node '{0}' should be skipped because it is not an XmlElement.", node.Name);
			return ParseMethod.Skip;
		}

		/// <summary>
		/// Returns a result of parsing for a XML attribute.
		/// </summary>
		/// <remarks>
		/// <para>Overload this method to adjust how the XML deserializer process
		///		XML Attributes during the parsing process.</para>
		/// </remarks>
		/// <param name="context">A context of the owner object.</param>
		/// <param name="attribute">A node to parse.</param>
		/// <returns>A value from <see cref="ParseMethod"/>.</returns>
		/// <seealso cref="ParseMethod"/>
		protected virtual ParseMethod DetermineParseMethod(IParsingContext context, XmlAttribute attribute)
		{
			// Namespace declarations are markup and never map to members.
			if (attribute.LocalName == "xmlns" || attribute.Prefix == "xmlns")
			{
				_log.Debug("Attribute '{0}' should be skipped because it represents Xml namespace.", attribute.Name);
				return ParseMethod.Skip;
			}

			return ParseMethod.Parse;
		}

		/// <summary>
		/// Performs a deserialization of all properties and sub-objects of an object related to a <paramref name="objectContext"/>.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies a context of the object to deserializer.</param>
		/// <seealso cref="ParseMethod"/>
		protected virtual void ParseObjectChildren(IParsingContext objectContext)
		{
			_log.Debug("Parsing child nodes.");
			for (int i = 0; i < objectContext.RelatedXmlElement.ChildNodes.Count; i++)
			{
				XmlNode node = objectContext.RelatedXmlElement.ChildNodes[i];
				// Reparse decrements the index so the same position is processed again, which lets
				// an override replace the node at that position before it is re-read.
				switch (DetermineParseMethod(objectContext, node, null))
				{
					case ParseMethod.Parse:
						ParseObjectChild(objectContext, (XmlElement)node);
						break;
					case ParseMethod.Reparse:
						i--;
						break;
				}
			}
			_log.Debug("Finished parsing child nodes.");
		}

		/// <summary>
		/// Performs a deserialization of a single object property or sub-object of an object related to a <paramref name="objectContext"/>.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context of an object to deserializer.</param>
		/// <param name="childNode">An XML node defining a property or sub-object of the object represented by the <paramref name="objectContext"/>.</param>
		/// <remarks>
		/// <para>
		///		Depending on a fact whether the <paramref name="childNode"/> is:
		///		<list type="Bullet">
		///			<item> a collection (or array)</item>
		///			<item> a text content (e.g. a property string in a form of a XML element)</item>
		///			<item> a sub-object content</item>
		///		</list>
		///	appropriate method is called to process an internalType. 
		/// </para>
		/// <para>
		///		When a node represents a property or a sub-object content first attempts are made to locate
		///		a data member (either <see cref="PropertyDataMember"/> or <see cref="FieldDataMember"/>). If none
		///		if found <c>OnNoMatchingPropertyFound()</c> is called.
		/// </para>
		/// </remarks>
		/// <seealso cref="OnNoMatchingPropertyFound"/>
		protected virtual void ParseObjectChild(IParsingContext objectContext, XmlElement childNode)
		{
			if (_log.IsDebugEnabled)
			{
				_log.Debug("Parsing child node '{0}'.", GetNodeInformation(childNode));
			}

			// A property element must share its owner's namespace or have none. Otherwise it is
			// treated as invalid, because it cannot be told apart from an object element in
			// another namespace.
			if (childNode.NamespaceURI != objectContext.RelatedXmlElement.NamespaceURI && !string.IsNullOrEmpty(childNode.NamespaceURI))
			{
				OnInvalidPropertyNode(objectContext, childNode);
				return;
			}

			// Property elements may carry only xmlns declarations. Any other attribute makes the
			// node invalid.
			if (GetAttributeCount(childNode) != 0)
			{
				OnInvalidPropertyNode(objectContext, childNode);
				return;
			}

			string nodeName = childNode.LocalName;
			// Qualified property syntax is "Owner.Property". For example, <Button.Text> under
			// <Button> maps to Text. "Label.Text" under <Button>, or "A.B.C", is rejected.
			if (nodeName.Contains("."))
			{
				string[] strArr = nodeName.Split('.');
				if (strArr.Length != 2 || strArr[0] != objectContext.RelatedXmlElement.LocalName)
				{
					OnInvalidPropertyNode(objectContext, childNode);
					return;
				}
				nodeName = strArr[1];
			}

			IDataMember dataMember = GetDataMember(objectContext, nodeName);

			if (dataMember == null)
			{
				dataMember = OnNoMatchingPropertyFound(objectContext, nodeName, childNode);
				if (dataMember == null)
				{
					return;
				}
			}

			_log.Debug("Child node '{0}' represents property '{1}'.", childNode.Name, dataMember.Name);

			if (ShouldSkipDataMember(objectContext, dataMember))
			{
				return;
			}

			// The order of these checks matters. A single-text child always wins, even for a
			// collection-typed member, and the collection test comes before the single-object
			// test.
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
				// GetSingleElement returns null when the element has several element children or
				// any text. IsObjectContent has already ruled out that case here.
				CreateAndAssignSubObject(objectContext, dataMember, GetSingleElement(childNode), null);
			}
			else
			{
				OnInvalidPropertyNode(objectContext, childNode);
			}
		}

		/// <summary>
		/// This method validates the <paramref name="dataMember"/> that it can be processed. By default all data members are processed.
		///</summary>
		/// <param name="context">A context of the object that contains the <paramref name="dataMember"/>.</param>
		/// <param name="dataMember">The data member to process.</param>
		/// <returns>true if the data member should not be processed, otherwise false</returns>
		protected virtual bool ShouldSkipDataMember(IParsingContext context, IDataMember dataMember)
		{
			return false;
		}


		/// <summary>
		/// Performs a deserialization of all XML attributes of a node represented by the 
		/// <paramref name="objectContext"/>.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context of an object to deserializer.</param>
		/// <seealso cref="ParseMethod"/>
		protected virtual void ParseObjectAttributes(IParsingContext objectContext)
		{
			_log.Debug("Parsing node attributes.");
			for (int i = 0; i < objectContext.RelatedXmlElement.Attributes.Count; i++)
			{
				XmlAttribute attribute = objectContext.RelatedXmlElement.Attributes[i];
				switch (DetermineParseMethod(objectContext, attribute))
				{
					case ParseMethod.Parse:
						ParseObjectAttribute(objectContext, attribute);
						break;
					case ParseMethod.Reparse:
						i--;
						break;
				}
			}
			_log.Debug("Finished parsing node attributes.");
		}

		/// <summary>
		/// Performs a deserialization of a single node attribute.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies a context of an object that contains the XML attribute.</param>
		/// <param name="attribute">An XML attribute to deserialize.</param>
		protected virtual void ParseObjectAttribute(IParsingContext objectContext, XmlAttribute attribute)
		{
			_log.Debug("Parsing attribute '{0}'.", attribute.LocalName);

			// Namespace-qualified attributes such as xsi:type are never mapped to members. They
			// are only reported through the AttributeWithNonDefaultNamespaceFound event.
			if (!string.IsNullOrEmpty(attribute.NamespaceURI))
			{
				OnProcessAttributeWithNonDefaultNamespace(objectContext, attribute);
				return;
			}

			// A property or field with the attribute's name takes precedence over an event of the
			// same name.
			IDataMember dataMember = GetDataMember(objectContext, attribute.LocalName);
			if (dataMember == null)
			{
				// The event lookup is always case-sensitive and public-only, regardless of
				// IgnoreCase.
				EventInfo eventInfo = GetEventInfo(objectContext, attribute.LocalName);
				if (eventInfo == null)
				{
					dataMember = OnNoMatchingPropertyFound(objectContext, attribute.LocalName, attribute);
					if (dataMember == null)
					{
						return;
					}

					_log.Debug("Attribute '{0}' represents property '{1}'.", attribute.Name, dataMember.Name);
					if (ShouldSkipDataMember(objectContext, dataMember))
					{
						return;
					}

					// A member returned by the fallback hook is still subject to
					// ShouldSkipDataMember before it is set.
					SetObjectDataMember(objectContext, dataMember, attribute.Value);
				}
				else
				{
					_log.Debug("Attribute '{0}' represents event '{1}'.", attribute.Name, eventInfo.Name);
					SetObjectEvent(objectContext, eventInfo, attribute.Value);
				}
			}
			else
			{
				_log.Debug("Attribute '{0}' represents property '{1}'.", attribute.Name, dataMember.Name);
				if (ShouldSkipDataMember(objectContext, dataMember))
				{
					return;
				}

				SetObjectDataMember(objectContext, dataMember, attribute.Value);
			}
		}

		/// <summary>
		/// Performs an deserialization of all Xml nodes inside a master node, that is defined by <paramref name="parentObject"/>. Each child
		/// node is translated into an object, which is then placed in a collection represented by a property identified by <paramref name="dataMember"/>.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies a context of an object that contains the collection.</param>
		/// <param name="parentObject">A master Xml node. This node contains the childern items to be deserialized.</param>
		/// <param name="dataMember">A collection member.</param>
		/// <exception cref="ArgumentNullException">When any of the parameters are null</exception>
		/// <seealso cref="CreateAndAssignSubObject"/>
		/// <seealso cref="AddObjectToCollection"/>
		protected void ParseChildElementsIntoCollection(IParsingContext objectContext, IDataMember dataMember, XmlElement parentObject)
		{
			if (objectContext == null)
			{
				throw new ArgumentNullException("objectContext");
			}
			if (dataMember == null)
			{
				throw new ArgumentNullException("dataMember");
			}
			if (parentObject == null)
			{
				throw new ArgumentNullException("parentObject");
			}

			_log.Debug("Parsing child nodes of node '{0}' as objects to be placed in collection property '{1}'.", parentObject.Name, dataMember.Name);

			// The collection instance is taken from the member and filled in place. The member
			// itself is never assigned, which is why read-only collection properties work here.
			object collection = dataMember.GetValue(objectContext.RelatedObject);
			if (collection == null)
			{
				collection = OnCollectionPropertyNull(objectContext, dataMember);
				if (collection == null)
				{
					return;
				}
			}
			
			Type itemType = null;
			MethodInfo addMethod = null;
			for (int i = 0; i < parentObject.ChildNodes.Count; i++)
			{
				XmlNode currentNode = parentObject.ChildNodes[i];
				switch (DetermineParseMethod(objectContext, currentNode, dataMember))
				{
					case ParseMethod.Parse:
						IParsingContext itemContext;
						object item = CreateObject((XmlElement)currentNode, objectContext, null, out itemContext);
						// A null item is left out of the collection. This happens when a node
						// filter skipped the node, the type resolved to void, or creation was
						// cancelled.
						if (item == null)
						{
							continue;
						}
						_log.Debug("Adding instance of type '{0}' into collection property '{1}'.", item.GetType(), dataMember.Name);
						// The Add method is cached per item type and looked up again only when the
						// runtime type changes. For example, items of types A, A, B, A cost three
						// lookups.
						if (item.GetType() != itemType)
						{
							itemType = item.GetType();
							addMethod = collection.GetType().GetMethod("Add", new Type[] { itemType });
						}
						if (addMethod != null)
						{
							try
							{
								addMethod.Invoke(collection, new object[] { item });
							}
							catch (Exception e)
							{
								throw new XmlMapperException(Res.String["XmlDeserializer.Error.CollectionAdd", 
																	   collection.GetType(), dataMember.Name, 
																	   dataMember.OwnerType, GetNodeInformation(objectContext.RelatedXmlElement), 
																	   e.Message]);
							}
						}
						else
						{
							// Used when no public Add takes the exact item type. The lookup is by
							// name only, so a non-public Add with any signature is accepted and
							// its argument is checked only at Invoke.
							addMethod = collection.GetType().GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic);
							if (addMethod == null)
							{
								throw new XmlMapperException(
									Res.String["XmlDeserializer.Error.CollectionWithNoAddMethod", 
												   GetNodeInformation(objectContext.RelatedXmlElement), 
												   dataMember.Name, itemType.ToString()]);
							}

							try
							{
								addMethod.Invoke(collection, new object[] { item });
							}
							catch (Exception e)
							{
								throw new XmlMapperException(
									Res.String["XmlDeserializer.Error.CollectionAdd", 
												   collection.GetType(), 
												   dataMember.Name, 
												   dataMember.OwnerType, 
												   GetNodeInformation(objectContext.RelatedXmlElement), 
												   e.Message]);
							}
						}
						break;
					case ParseMethod.Reparse:
						i--;
						break;
				}

			}
		}
		
		/// <summary>
		/// Performs an deserialization of a single Xml node defined by the <paramref name="item"/> parameter and
		/// places the <paramref name="item"/> in the collection defined by the <paramref name="dataMember"/>.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context
		///		of the object the <paramref name="dataMember"/> refers to.</param>
		/// <param name="dataMember">A data member of type <see cref="IDataMember.DataMemberType"/> used as a collection to place item in.
		///		This data member can be associated with a collection (that can be resolved with the use of <see cref="IParsingContext"/>)
		///		or be part of collection.
		///	</param>
		/// <param name="item">A XML element to deserialize into an object and then place in a collection</param>
		/// <remarks>
		///		<note type="caution">This method assumes that the <paramref name="dataMember"/>.<see cref="IDataMember.DataMemberType"/>
		///		is a collection.</note>
		/// </remarks>
		/// <exception cref="ArgumentException"><paramref name="objectContext"/>, <paramref name="dataMember"/>, <paramref name="item"/>
		///		are null.</exception>
		protected void ParseElementIntoCollection(IParsingContext objectContext, IDataMember dataMember, XmlElement item)
		{
			if (objectContext == null)
			{
				throw new ArgumentNullException("objectContext");
			}
			if (dataMember == null)
			{
				throw new ArgumentNullException("dataMember");
			}
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			_log.Debug("Parsing node '{0}' as object to be placed in collection property '{1}'.", item.Name, dataMember.Name);
			IParsingContext childContext;
			object instance = CreateObject(item, objectContext, null, out childContext);
			if (instance == null)
			{
				return;
			}
			AddObjectToCollection(objectContext, dataMember, instance);
		}

		/// <summary>
		///  Adds an object to a collection represented by the dataMember
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context
		///		of the object the <paramref name="collectionMember"/> refers to.</param>
		/// <param name="collectionMember">A data member of type <see cref="IDataMember.DataMemberType"/> used as a collection to place item in.
		///		This data member can be associated with a collection (that can be resolved with the use of <see cref="IParsingContext"/>)
		///		or be part of collection.
		///	</param>
		/// <param name="instance">An object to place in the collection.</param>
		/// <exception cref="ArgumentException"><paramref name="instance"/>, <paramref name="collectionMember"/>, <paramref name="objectContext"/>
		///		are null.</exception>
		protected void AddObjectToCollection(IParsingContext objectContext, IDataMember collectionMember, object instance)
		{
			if (collectionMember == null)
			{
				throw new ArgumentNullException("collectionMember");
			}
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}
			if (objectContext == null)
			{
				throw new ArgumentNullException("objectContext");
			}
			_log.Debug("Adding instance of type '{0}' into collection property '{1}'.", instance.GetType(), collectionMember.Name);

			object collection = collectionMember.GetValue(objectContext.RelatedObject);
			if (collection == null)
			{
				collection = OnCollectionPropertyNull(objectContext, collectionMember);
				if (collection == null)
				{
					return;
				}
			}

			MethodInfo addMethod = null;
			addMethod = collection.GetType().GetMethod("Add", new Type[] { instance.GetType() });
			if (addMethod == null)
			{
				throw new XmlMapperException(
					Res.String["XmlDeserializer.Error.CollectionWithNoAddMethod", 
								  GetNodeInformation(objectContext.RelatedXmlElement), 
								  collectionMember.Name, 
								  instance.GetType().ToString()]);
			}

			try
			{
				addMethod.Invoke(collection, new object[] { instance });
			}
			catch (Exception e)
			{
				throw new XmlMapperException(
					Res.String["XmlDeserializer.Error.CollectionAdd", 
								  collection.GetType(), 
								  collectionMember.Name, 
								  collectionMember.OwnerType, 
								  GetNodeInformation(objectContext.RelatedXmlElement), 
								  e.Message]);
			}
		}

		/// <summary>
		/// Performs an deserialization of a single Xml node and places the object in the collection specified.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context
		///		of the object the collection refers to.</param>
		/// <param name="collection">The collection, as an object, we want to add this object to.</param>
		/// <param name="item">A XML element to deserialize into an object.</param>
		/// <exception cref="ArgumentException"><paramref name="objectContext"/>, <paramref name="collection"/>, <paramref name="item"/>
		///		are null.</exception>
		protected void ParseElementIntoCollection(IParsingContext objectContext, object collection, XmlElement item)
		{
			if (objectContext == null)
			{
				throw new ArgumentNullException("objectContext");
			}
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			_log.Debug("Parsing node '{0}' as object to be placed in collection of type '{1}'.", item.Name, collection.GetType().Name);
			IParsingContext childContext;
			object instance = CreateObject(item, objectContext, null, out childContext);
			if (instance == null)
			{
				return;
			}

			MethodInfo addMethod = null;
			addMethod = collection.GetType().GetMethod("Add", new Type[] { instance.GetType() });
			if (addMethod == null)
			{
				throw new XmlMapperException(
					Res.String["XmlDeserializer.Error.CollectionWithNoAddMethod", 
								  GetNodeInformation(objectContext.RelatedXmlElement), 
								  string.Empty, 
								  instance.GetType().ToString()]);
			}

			try
			{
				addMethod.Invoke(collection, new object[] { instance });
			}
			catch (Exception e)
			{
				throw new XmlMapperException(
					Res.String["XmlDeserializer.Error.CollectionAdd", 
								  collection.GetType(), 
								  string.Empty, 
								  string.Empty, 
								  GetNodeInformation(objectContext.RelatedXmlElement), 
								  e.Message]);
			}
		}

		/// <summary>
		/// Sets a value of an object property. This method handles the scenario when a property is read-only (<see cref="IDataMember.CanWrite"/> is false).
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context of an object that has a property
		///		represented by the <paramref name="dataMember"/>.</param>
		/// <param name="dataMember">An instance of <see cref="IDataMember"/> that represents a property of an object related to a <paramref name="objectContext"/>.</param>
		/// <param name="propertyValue">A string that should be converted into a value to be assigned to a property represented by the <paramref name="dataMember"/>.</param>
		/// <exception cref="ArgumentException"><paramref name="objectContext"/>, <paramref name="dataMember"/>, <paramref name="propertyValue"/>
		///		are null.</exception>
		protected void SetObjectDataMember(IParsingContext objectContext, IDataMember dataMember, string propertyValue)
		{
			if (objectContext == null)
			{
				throw new ArgumentNullException("objectContext");
			}
			if (dataMember == null)
			{
				throw new ArgumentNullException("dataMember");
			}
			if (propertyValue == null)
			{
				throw new ArgumentNullException("propertyValue");
			}

			// Read-only members are delegated to OnPropertyNotWritable. That hook throws by
			// default, may return a replacement member (which is handled recursively), or may
			// return null to drop the value.
			if (!dataMember.CanWrite)
			{
				IDataMember overloadedDataMember = OnPropertyNotWritable(objectContext, dataMember);
				if (overloadedDataMember == null)
				{
					return;
				}
				SetObjectDataMember(objectContext, overloadedDataMember, propertyValue);
				return;
			}
	
			Type itemType = dataMember.DataMemberType;
			object item = ConvertFromInvariantString(itemType, dataMember, propertyValue, objectContext);
			if (item != null && _log.IsDebugEnabled)
			{
				_log.Debug("Assigning instance of type '{0}' to property '{1}'.", item.GetType(), dataMember.Name);
			}
			dataMember.SetValue(objectContext.RelatedObject, item);
		}

		/// <summary>
		/// This method converts a string to an object of the corresponding <paramref name="objectType"/>.
		/// </summary>
		/// <param name="value">A value to convert into an object.</param>
		/// <param name="objectType">A type to convert the <paramref name="value"/> into.</param>
		/// <param name="dataMember">The <see cref="IDataMember"/> the value refers to.</param>
		/// <param name="context">A context that can be used by <see cref="TypeConverter"/>. This context
		///		can be used to inform the <see cref="TypeConverter"/> where in Xml Document we are and so on.</param>
		/// <returns>A value of a type corresponding to <paramref name="objectType"/>.</returns>
		/// <exception cref="TypeConversionException"><paramref name="objectType"/> can not be associated with
		///		a <see cref="TypeConverter"/>.</exception>
		/// <exception cref="TypeConversionException"><paramref name="objectType"/>'s associated <see cref="TypeConverter"/> can not convert
		///		the <paramref name="value"/> into <paramref name="objectType"/>.</exception>
		/// <exception cref="TypeConversionException">An excetion occured during the conversion of
		///		the <paramref name="value"/> into an instance of <paramref name="objectType"/>.</exception>
		protected virtual object ConvertFromInvariantString(Type objectType, IDataMember dataMember, string value, IParsingContext context)
		{
			// A member typed as object receives the raw string without any conversion.
			if (objectType == typeof(object))
			{
				return value;
			}

			// The descriptor context exposes the current instance and parsing context so that
			// converters can tell where in the document they are.
			DeserializerTypeDescriptorContext tdc = new DeserializerTypeDescriptorContext(context.RelatedObject, context);

			TypeConverter converter;
			if (dataMember == null)
			{
				converter = _typeConverterProvider.GetTypeConverter(objectType);
			}
			else
			{
				// The member's own converter is tried first. If it cannot convert from string, the
				// first converter in the member's converter collection that can is used instead.
				converter = _typeConverterProvider.GetTypeConverter(dataMember);
				if (converter == null || !converter.CanConvertFrom(tdc, typeof(string)))
				{
					foreach (TypeConverter tc in TypeConverterProvider.GetTypeConverterCollection(dataMember))
					{
						if (tc != null && tc.CanConvertFrom(tdc, typeof(string)))
						{
							converter = tc;
							break;
						}
					}
				}
			}

			if (converter == null)
			{
				throw new TypeConversionException(Res.String["TypeConversion.Error.NoTypeConverter", 
														 GetNodeInformation(context.RelatedXmlElement), 
														 objectType]);
			}

			// The capability is checked again because both the fallback search and the type-based
			// lookup may leave a converter that cannot read strings.
			if (!converter.CanConvertFrom(tdc, typeof(string)))
			{
				throw new TypeConversionException(Res.String["TypeConversion.Error.CanNotConvertFromString", 
														 GetNodeInformation(context.RelatedXmlElement), 
														 objectType]);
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
				// Conversion uses the invariant culture, so document values such as "1.5" parse
				// the same on every machine locale.
				return converter.ConvertFromInvariantString(tdc, value);
			}
			catch (Exception e)
			{
				throw new TypeConversionException(
					Res.String["TypeConversion.Error.ErrorDuringConversion", 
								  GetNodeInformation(context.RelatedXmlElement), 
								  objectType, 
								  e.Message], 
					e);
			}
		}

		/// <summary>
		/// Sets an object event to a method that has the name described by <paramref name="handlerName"/>.
		/// </summary>
		/// <param name="objectContext">The context of the object, an event should be attached to.</param>
		/// <param name="eventInfo">An object that describes an event defined in a class related to the <paramref name="objectContext"/>.</param>
		/// <param name="handlerName">The name of a method in the component connector (InitializeComponent) to associate an event with.</param>
		/// <exception cref="EventHandlingException">No instance of a component connector exists.</exception>
		/// <remarks>
		///		<para>
		///			In order to assign an event the component connector must exist. It is possible for the component connector to exist only if
		///			the target object (the root object) implements <see cref="IComponentConnector"/> interface. If the target object can not
		///			be created (e.g there is no type mapping in the Xml document) and no type name is specified during initialization an exception
		///			will be thrown.
		///		</para>
		///		<para>
		///			To control whether the deserializer class attaches events or not use <see cref="AttachEvents"/>.
		///		</para>
		/// </remarks>
		/// <seealso cref="AttachEvents"/>
		protected virtual void SetObjectEvent(IParsingContext objectContext, EventInfo eventInfo, string handlerName)
		{
			// When event attaching is off, handler attributes are ignored silently rather than
			// reported as unknown members.
			if (!_attachEvents)
			{
				return;
			}
			// For event handling a componentConnector must have been created.
			// Take class that derived from IComponentConnector root.
			if (_componentConnector == null)
			{
				throw new EventHandlingException(Res.String["XmlDeserializer.Error.EventAssigningWithNoConnector", 
															   GetNodeInformation(objectContext.RelatedXmlElement), 
															   objectContext.RelatedObject.GetType(), 
															   eventInfo.Name]);
			}

			BindingFlags flags = CreateEventHandlerMethodBindingFlags();
			// The handler is looked up by name on the connector. The lookup includes non-public,
			// static and inherited methods, and honours IgnoreCase.
			MethodInfo methodInfo = _componentConnector.GetType().GetMethod(handlerName, flags);
			if (methodInfo == null)
			{
				OnNoEventHandlingMethodFound(objectContext, eventInfo, handlerName);
				return;
			}

			MethodInfo addMethod = eventInfo.GetAddMethod();
			// The delegate is bound to the connector instance by method name. The handler's
			// signature must match the event's delegate type.
			Delegate d = Delegate.CreateDelegate(eventInfo.EventHandlerType, _componentConnector, methodInfo.Name);
			addMethod.Invoke(objectContext.RelatedObject, new object[] { d });
			_log.Debug("Attached the event '{0}' to event handler '{1}'.", eventInfo.Name, handlerName);
		}

		/// <summary>
		/// This method is called if no property with a name corresponding to the <paramref name="propertyName"/>
		/// was found. In such case the <see cref="XmlMapperBase"/> can try to intelligetly find a match or
		/// just throw an exception.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context of an object that does not have a property
		///		with a name <paramref name="propertyName"/></param>
		/// <param name="propertyName">A name of a property to search for.</param>
		/// <param name="propertyNode">A node that represents a either a property, an event or something different 
		///		(see <see cref="XmlAttribute"/> or <see cref="XmlElement"/>).</param>
		/// <returns>An instance of <see cref="IDataMember"/>. If none was resolved a null is returned.</returns>
		/// <remarks>
		/// <para>
		///		This method is called from <see cref="ParseObjectChild(IParsingContext,XmlElement)"/> method if there was no
		///		data member corresponding to a property with a name <paramref name="propertyName"/>.</para>
		///	<para>By default a <see cref="NoDataMemberException"/> is thrown, but overloads of this method can spcifiy 
		///		a different behavior.</para>
		/// </remarks>
		/// <exception cref="NoDataMemberException">This exception is thrown by default if a data member with a name represented
		///		by the <paramref name="propertyName"/> as not found.</exception>
		/// <exception cref="ArgumentException"><paramref name="propertyNode"/> must be either <see cref="XmlElement"/> or <see cref="XmlAttribute"/></exception>
		protected virtual IDataMember OnNoMatchingPropertyFound(IParsingContext objectContext, string propertyName, XmlNode propertyNode)
		{
			XmlElement objectNode = propertyNode as XmlElement;
			XmlAttribute objectAttribute = propertyNode as XmlAttribute;
			// Only elements and attributes are accepted. For an attribute, the owning element is
			// used to build the node path in the message.
			if (objectNode == null && objectAttribute == null)
			{
				throw new ArgumentException(Resources.OnlyNodesOfTypeXmlElementAndXmlAttributeAreAllowedDescription);
			}
			if (objectNode == null)
			{
				objectNode = objectAttribute.OwnerElement;
			}
			throw new NoDataMemberException(
				Res.String["XmlDeserializer.Error.NoSuchProperty", 
							  GetNodeInformation(objectNode, objectAttribute), 
							  objectContext.RelatedObject.GetType(), 
							  propertyName]);
		}

		/// <summary>
		///  This method is called when a <paramref name="dataMember"/> represents an
		///  uninitialized collection.
		/// </summary>
		/// <param name="objectContext">An object context.</param>
		/// <param name="dataMember">A data member that points to a null collection
		///		to initialize.</param>
		/// <returns>Always null.</returns>
		/// <exception cref="XmlMapperException">Thrown by default always. Overloads of this
		///		method can disable default behavior.</exception>
		protected virtual object OnCollectionPropertyNull(IParsingContext objectContext, IDataMember dataMember)
		{
			throw new XmlMapperException(Res.String["XmlDeserializer.Error.CollectionPropertyNull", 
													   GetNodeInformation(objectContext.RelatedXmlElement), 
													   dataMember.Name]);
		}

		/// <summary>
		/// This method is called whenever an invalid XML node with a property is encountered.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context of the object in which the invalid property
		///		node was encountered.</param>
		/// <param name="childNode">An instance of <see cref="XmlElement"/> that represents an invalid node.</param>
		/// <exception cref="XmlMapperException">Thrown by default always. Override this method to provide a new behavior.</exception>
		/// <remarks>
		///		<para>
		///			This method is called from <see cref="ParseObjectChild(IParsingContext,XmlElement)"/> method whenever an invalid node is found. By default
		///			an exception is thrown, but overloads of this method can spcify a different behavior.
		///		</para>
		/// </remarks>
		protected virtual void OnInvalidPropertyNode(IParsingContext objectContext, XmlElement childNode)
		{
			throw new XmlMapperException(Res.String["XmlDeserializer.Error.InvalidPropertyNode", 
													   GetNodeInformation(childNode), 
													   childNode.Name]);
		}

		/// <summary>
		/// This method is caled whenever component connector can not find a method to attach an event to.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context
		///		of an object that defines an event that should be attached.</param>
		/// <param name="eventInfo">An instance of <see cref="EventInfo"/> that describes the event.</param>
		/// <param name="handlerName">The name of the event handling method.</param>
		/// <exception cref="EventHandlingException">By default this method throws an exception. Overloads of this method
		///		can alter the default behavior by specifying different action.</exception>
		/// <seealso cref="AttachEvents"/>
		protected virtual void OnNoEventHandlingMethodFound(IParsingContext objectContext, EventInfo eventInfo, string handlerName)
		{
			throw new EventHandlingException(Res.String["XmlDeserializer.Error.ConnectorHasNoHandlingMethod", 
														   GetNodeInformation(objectContext.RelatedXmlElement), 
														   _componentConnector.GetType(), 
														   handlerName]);
		}

		/// <summary>
		/// This method is called when a <paramref name="dataMember"/> is marked as read-only an overload
		/// can return another overload to allow the process to continue.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context 
		///		of an object that defines a non writable property.</param>
		/// <param name="dataMember">A data member that points to a member that is read-only.</param>
		/// <returns>A different overload to use instead of a <paramref name="dataMember"/> or null.</returns>
		/// <exception cref="XmlMapperException">By default thrown. Overloads of this method may act differently.</exception>
		/// <remarks>
		///		<para>
		///			This method is called from a <see cref="SetObjectDataMember"/> method, if a data member is
		///			<see cref="IDataMember.CanWrite"/> false.
		///		</para>
		/// </remarks>
		protected virtual IDataMember OnPropertyNotWritable(IParsingContext objectContext, IDataMember dataMember)
		{
			throw new XmlMapperException(Res.String["XmlDeserializer.Error.PropertyNotWritable", 
													   GetNodeInformation(objectContext.RelatedXmlElement), 
													   dataMember.Name]);
		}

		/// <summary>
		/// This method handles the case, when a namespace-qualified attribute is found. By default an event
		/// is raised by this method, allowing objects or derived class to handle the attribute in a correct manner.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context of
		///		an object that contains a namespace-qualified attribute.</param>
		/// <param name="attribute">An instance of <see cref="XmlAttribute"/> that defines a namepsace-qualified attribute to the object
		///		represented by the <paramref name="objectContext"/>.</param>
		protected virtual void OnProcessAttributeWithNonDefaultNamespace(IParsingContext objectContext, XmlAttribute attribute)
		{
			if (AttributeWithNonDefaultNamespaceFound != null)
			{
				AttributeWithNonDefaultNamespaceFound(this, new AttributeWithNonDefaultNamespaceEventArgs(objectContext, attribute));
			}
		}


		/// <summary>
		/// Performs a deserialization of a single XML node accordingling to a member definition obtained from the <paramref name="dataMember"/> parameter.
		/// </summary>
		/// <param name="objectContext">An object context. The context of the object, the <paramref name="dataMember"/> defines a member of.</param>
		/// <param name="dataMember">A data member to assign a property with. The method assumes that the <see cref="IDataMember.DataMemberType"/>
		///		is the type of a single object e.g. it is not a collection.</param>
		/// <param name="node">An Xml node to be converted into the object and then into the data member value.</param>
		/// <param name="targetType">An optional instance of type <see cref="Type"/> to be used as an
		///		object instance type. Setting this parameter to null force the <see cref="XmlMapperBase"/> to resolve a type
		///		upon the <paramref name="node"/>s inner-Xml.</param>
		/// <remarks>
		///		<note type="caution">This method assumes that the <paramref name="dataMember"/> represents a single object (<see cref="IsCollection(Type)"/> is
		///			false) and that the data member is assignable from the type of an object created from
		///			the <paramref name="node"/> parameter</note>
		/// </remarks>
		/// <exception cref="ArgumentException">One of the parameters is null</exception>
		protected void CreateAndAssignSubObject(IParsingContext objectContext, IDataMember dataMember, XmlElement node, Type targetType)
		{
			if (dataMember == null)
			{
				throw new ArgumentNullException("dataMember");
			}
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (objectContext == null)
			{
				throw new ArgumentNullException("objectContext");
			}

			_log.Debug("Parsing node '{0}' as object to be assigned to property '{1}'.", node.Name, dataMember.Name);
			IParsingContext parsingContext;
			// A writable member gets a newly created object. A read-only member that already holds
			// an instance has that instance populated in place.
			if (dataMember.CanWrite)
			{
				object value = CreateObject(node, objectContext, null, out parsingContext, targetType);
				if (value != null)
				{
					if (_log.IsDebugEnabled)
					{
						_log.Debug("Assigning instance of type '{0}' to property '{1}'.", value.GetType(), dataMember.Name);
					}
					dataMember.SetValue(objectContext.RelatedObject, value);
				}
				else
				{
					Log<XmlMapperBase>.Warn("Unable to create an instance of type '{0}'. Skipping.");
				}
			}
			else
			{
				object property = dataMember.GetValue(objectContext.RelatedObject);
				// A read-only member holding null cannot be populated. The decision is handed to
				// OnPropertyNotWritable, which throws by default.
				if (property == null)
				{
					IDataMember overloadedPropertyInfo = OnPropertyNotWritable(objectContext, dataMember);
					if (overloadedPropertyInfo != null)
					{
						CreateAndAssignSubObject(objectContext, overloadedPropertyInfo, node, targetType);
					}

				}
				else
				{
					if (_log.IsDebugEnabled)
					{
						_log.Debug("Using existing instance of type '{0}' in property '{1}'.", property.GetType(), dataMember.Name);
					}
					CreateObject(node, objectContext, property, out parsingContext, targetType);
				}
			}
		}

		/// <summary>
		/// Returns an <see cref="IDataMember"/> interface that points to an object named <paramref name="propertyName"/>.
		/// </summary>
		/// <param name="objectContext">An instance of <see cref="IParsingContext"/> that identifies the context of the object
		///		that has a member with a name defined by the <paramref name="propertyName"/>.</param>
		/// <param name="propertyName">A name of a member in the object.</param>
		/// <returns>An instance of <see cref="IDataMember"/> that points to a data member. The return might also be 
		///		a null in case none is found.</returns>
		protected virtual IDataMember GetDataMember(IParsingContext objectContext, string propertyName)
		{
			Type type = objectContext.RelatedObject.GetType();
			// Property and field names must not be identical otherwise exception occurs!
			PropertyInfo propertyInfo = null;
			FieldInfo fieldInfo = null;
			BindingFlags flags = CreateDataMemberBindingFlags();
			try
			{
				// Properties are looked up before fields, so a field is used only when no property
				// has that name.
				propertyInfo = type.GetProperty(propertyName, flags);
				if (propertyInfo == null)
				{
					fieldInfo = type.GetField(propertyName, flags);
				}
			}
			catch (AmbiguousMatchException)
			{
				_log.Debug("There is more then one property '{0}' in type '{1}'.", propertyName, type);
				propertyInfo = type.GetProperty(propertyName, flags | BindingFlags.DeclaredOnly);
				if (propertyInfo == null)
				{
					fieldInfo = type.GetField(propertyName, flags | BindingFlags.DeclaredOnly);
				}
			}

			if (propertyInfo != null)
			{
				return new PropertyDataMember(propertyInfo);
			}
			if (fieldInfo != null)
			{
				return new FieldDataMember(fieldInfo);
			}

			return null;
		}

		/// <summary>
		/// Creates a combination of <see cref="BindingFlags"/> that is used to dinamically query for an event in an object.
		/// </summary>
		/// <returns>A value of <see cref="BindingFlags"/> that is used to dinamically query for an event in an object.</returns>
		protected virtual BindingFlags CreateEventHandlerMethodBindingFlags()
		{
			BindingFlags flags = 
				BindingFlags.Instance | 
				BindingFlags.Static | 
				BindingFlags.Public | 
				BindingFlags.NonPublic | 
				BindingFlags.FlattenHierarchy;
			// With IgnoreCase, a handler name such as "onclick" matches a method named OnClick.
			if (_ignoreCase)
			{
				flags |= BindingFlags.IgnoreCase;
			}
			return flags;
		}

		/// <summary>
		/// Creates a combination of <see cref="BindingFlags"/> that is used to dinamically query for a data member in an object.
		/// </summary>
		/// <returns>A value of <see cref="BindingFlags"/> that is used to dinamically query for a data member in an object.</returns>
		protected virtual BindingFlags CreateDataMemberBindingFlags()
		{
			// Only public members, instance or static, are ever bound from XML. Non-public members
			// are never set.
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
			if (_ignoreCase)
			{
				flags |= BindingFlags.IgnoreCase;
			}
			return flags;
		}

		/// <summary>
		/// This method gets an instance of <see cref="EventInfo"/> that describes an event defined in an object related to a <paramref name="objectContext"/>.
		/// </summary>
		/// <param name="objectContext">The context of an object the events describes. This is an object where the <paramref name="eventName"/> event was defined.</param>
		/// <param name="eventName">The name of the event in the object.</param>
		/// <returns>An instance of <see cref="EventInfo"/> that describes the <paramref name="eventName"/> event. This event is defined in a class, the <paramref name="objectContext"/> refers to.</returns>
		protected static EventInfo GetEventInfo(IParsingContext objectContext, string eventName)
		{
			if (objectContext == null)
			{
				throw new ArgumentNullException("objectContext");
			}
			if (string.IsNullOrEmpty(eventName))
			{
				throw new ArgumentNullException("eventName");
			}
			return objectContext.RelatedObject.GetType().GetEvent(eventName);
		}

		/// <summary>
		/// Adds a namespace to current mapping.
		/// </summary>
		/// <param name="xmlNamespace">The Xml namepsace(URI) to be mapped to CLR namepsace, e.g. a string "MyNamespace". 
		///		Must not be null.</param>
		/// <param name="namespaceClr">The CLR namespace to be mapped. E.g. "MyNamespace".</param>
		/// <param name="assemblyName">The name of the assembly the CLR namepsace is defined in and which should be searched
		///		for types. This argumet can allso specify an assembly file name e.g. HelloWorld.exe. In such case the name will be stripped
		///		of all extensions so HelloWorld.exe becomes HelloWorld.</param>
		/// <remarks>
		///		<para>Associating a namespaces is necessary to resolve types defined with an <c>xsi:type</c> attribute.</para>
		///		<para>If there are multiple occurences of a type (e.g. the same type definied in multiple assemblies and mapped
		///		to the same namepsace) the <see cref="XmlMapperBase"/> doesn't know to chose the right one, so an exception is thrown.</para>
		/// <para>This method uses <see cref="System.Reflection.Assembly.Load(string)"/> method to load the <paramref name="assemblyName"/>.
		///		It can load an assembly from a disk or a file. See <see cref="System.Reflection.Assembly.Load(string)"/> method for more information.</para>
		/// <para>This method is much more flexible than <see cref="AddNamespace(string,string,Assembly)"/>, as it does not require an instance of the <see cref="System.Reflection.Assembly"/>
		///		class, but makes sure that an assembly will be loaded. <see cref="AddNamespace(string,string,Assembly)"/> is much more precise in specifying which CLR namespace into which
		///		module should be mapped.</para>
		/// </remarks>
		/// <seealso cref="AddNamespace(string,string,Assembly)"/>
		public void AddNamespace(string xmlNamespace, string namespaceClr, string assemblyName)
		{
			if (xmlNamespace == null)
			{
				throw new ArgumentNullException("xmlNamespace");
			}

			if (string.IsNullOrEmpty(namespaceClr))
			{
				throw new ArgumentNullException("namespaceClr");
			}

			if (string.IsNullOrEmpty(assemblyName))
			{
				throw new ArgumentNullException("assemblyName");
			}

			Dictionary<string, NamespaceInfo> namespaceClrToNamespaceInfoMap;
			// Several CLR namespaces can share one XML namespace. Re-adding the same CLR namespace
			// replaces its entry instead of duplicating it.
			if (_namespaceInfo.ContainsKey(xmlNamespace))
			{
				namespaceClrToNamespaceInfoMap = _namespaceInfo[xmlNamespace];
			}
			else
			{
				namespaceClrToNamespaceInfoMap = new Dictionary<string, NamespaceInfo>();
				_namespaceInfo[xmlNamespace] = namespaceClrToNamespaceInfoMap;
			}

			_log.Debug("Associated Xml namespace '{0}' with the CLR namespace '{1}'.", xmlNamespace, namespaceClr);

			namespaceClrToNamespaceInfoMap[namespaceClr] = new NamespaceInfo(namespaceClr, assemblyName);
		}

		/// <summary>
		/// Adds a namespace to current mapping.
		/// </summary>
		/// <param name="xmlNamespace">The Xml namepsace(URI) to be mapped to CLR namepsace, e.g. a string "MyNamespace". 
		///		Must not be null.</param>
		/// <param name="exampleType">A type from which the <see cref="Type.Assembly"/> and the <see cref="Type.Namespace"/> parameters
		///		should be extracted.</param>
		/// <remarks>
		/// This method is a shortcut for <c><![CDATA[AddNamespace(xmlNamespace, exampleType.Namespace, exmapleType.Assembly);]]></c>.
		/// </remarks>
		public void AddNamespace(string xmlNamespace, Type exampleType)
		{
			if (xmlNamespace == null)
			{
				throw new ArgumentNullException("xmlNamespace", Resources.XmlNamespaceMustBeSetToStringEmptyDescription);
			}

			if (exampleType == null)
			{
				throw new ArgumentNullException("exampleType");
			}

			AddNamespace(xmlNamespace, exampleType.Namespace, exampleType.Assembly);
		}

		/// <summary>
		/// Adds a namespace to current mapping.
		/// </summary>
		/// <param name="xmlNamespace">The Xml namepsace(URI) to be mapped to CLR namepsace, e.g. a string "MyNamespace"</param>
		/// <param name="namespaceClr">The CLR namespace to be mapped. E.g. "MyNamespace".</param>
		/// <param name="assembly">The assembly the CLR namepsace is defined in and which should be searched
		///		for types.</param>
		/// <exception cref="ArgumentNullException"><paramref name="xmlNamespace"/> was set to null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="namespaceClr"/> was set to null or empty string.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="assembly"/> was set to null.</exception>
		/// <remarks>
		///		<para>Associating a namespaces is necessary to resolve types defined with an <c>xsi:type</c> attribute.</para>
		///		<para>If there are multiple occurences of a type (e.g. the same type definied in multiple assemblies and mapped
		///		to the same namepsace) the <see cref="XmlMapperBase"/> doesn't know to chose the right one, so an exception is thrown.</para>
		/// </remarks>
		public void AddNamespace(string xmlNamespace, string namespaceClr, Assembly assembly)
		{
			if (xmlNamespace == null)
			{
				throw new ArgumentNullException("xmlNamespace");
			}

			if (string.IsNullOrEmpty(namespaceClr))
			{
				throw new ArgumentNullException("namespaceClr");
			}

			if (assembly == null)
			{
				throw new ArgumentNullException("assembly");
			}

			Dictionary<string, NamespaceInfo> namespaceClrToNamespaceInfoMap;
			if (_namespaceInfo.ContainsKey(xmlNamespace))
			{
				namespaceClrToNamespaceInfoMap = _namespaceInfo[xmlNamespace];
			}
			else
			{
				namespaceClrToNamespaceInfoMap = new Dictionary<string, NamespaceInfo>();
				_namespaceInfo[xmlNamespace] = namespaceClrToNamespaceInfoMap;
			}

			_log.Debug("Associated Xml namespace '{0}' with the CLR namespace '{1}'.", xmlNamespace, namespaceClr);
			namespaceClrToNamespaceInfoMap[namespaceClr] = new NamespaceInfo(namespaceClr, assembly);
		}

		/// <summary>
		/// Creates and reassociates default namespaces.
		/// </summary>
		/// <seealso cref="AddNamespace(string,string,Assembly)"/>
		/// <seealso cref="AddNamespace(string,string,string)"/>
		protected virtual void SetDefaultNamespaces()
		{
			_log.Debug("Setting default namespaces.");
			// The mapper's own namespace exposes this assembly's types, such as the constructor
			// and parameter elements.
			AddNamespace(DeserializerNamespace, typeof(XmlMapperBase).Namespace, typeof(XmlMapperBase).Assembly);
			// Unqualified elements resolve against the namespace and assembly of System.String.
			// For example, <Int32> resolves to System.Int32.
			AddNamespace(string.Empty, typeof(string).Namespace, typeof(string).Assembly);
		}

		/// <summary>
		/// Initializes an object, the context refers to. By default if no parameters are used only a default
		/// constructor is invoked. This method calls a constructor with parameters if <see cref="ProcessConstructors"/> property
		/// was set to true and if the objectNode has constructor nodes.
		/// </summary>
		/// <param name="objectType">A type of an object the <paramref name="objectNode"/> refers to.</param>
		/// <param name="objectNode">A node to initialize the object with.</param>
		/// <param name="parsingContext">A context of an <see cref="IParsingContext"/> the <paramref name="objectNode"/> refers to.</param>
		/// <returns>An instance of type <paramref name="objectType"/>.</returns>
		/// <exception cref="XmlMapperException">No appropriate constructor was found.
		///		To avoid exceptions set the <see cref="ProcessConstructors"/> propety to false or
		///		use constructors that are public and the number of parameters and there type matches the
		///		constructurs in the xml document e.g. if your object has a constructor that takes one string
		///		XmlDeserializer should have a node <c><![CDATA[<con:constructor><Test>sample string</Test></con:constructor>]]></c> defined.
		/// </exception>
		/// <remarks>
		/// <para>
		///		<see cref="XmlMapperBase"/> deserializer uses a .Net framework method of creating objects. The
		///		default generic package behavior is to look for a default, parameterless constructor. In XmlDeserializer
		///		it is possible to search for constructors with parameters, since Xml was designed to describe objects
		///		there is not field in Xml that would correspond to Xml attribute. XML Deserializer allows child nodes
		///		in the constructor node to specify parameters e.g. 
		///		<code><![CDATA[<con:constructor><Test>sample string</Test></con:constructor>]]></code>
		///		instead of 
		///		<code><![CDATA[<con:constructor Test="sample string"/>]]></code>
		///	</para>
		/// </remarks>
		protected virtual object InitializeObject(Type objectType, XmlElement objectNode, IParsingContext parsingContext)
		{
			// Constructor processing happens only when it is enabled and the first element child
			// is a constructor node. In every other case the default constructor is used.
			if (ProcessConstructors && objectNode.ChildNodes.Count != 0 && HasConstructorNode(objectNode))
			{
				Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();

				// Each element inside the constructor node must produce a Parameter. Anything else
				// aborts creation.
				foreach (XmlNode childNode in GetConstructorNode(objectNode).ChildNodes)
				{
					if (IsElementNode(childNode))
					{
						IParsingContext childContext;
						Parameter parameter = CreateObject((XmlElement)childNode, parsingContext, null, out childContext) as Parameter;
						if (parameter == null)
						{
							throw new XmlMapperException(
								Res.String["Constructor.Error.NotParameter", 
											  GetNodeInformation(objectNode)]);
						}
						// Parameter names must be unique within one constructor node, because a
						// repeated name makes Dictionary.Add throw.
						parameters.Add(parameter.Name, parameter);
					}
				}

				// Public and non-public constructors are both considered. The first one, in
				// reflection order, whose parameter count, exact names and assignable types all
				// match is invoked.
				foreach (ConstructorInfo constructorInfo in objectType.GetConstructors(
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					bool match = true;
					ParameterInfo[] paramInfoCollection = constructorInfo.GetParameters();
					if (paramInfoCollection.Length == parameters.Count)
					{
						object[] args = new object[paramInfoCollection.Length];
						int i = 0;
						foreach (ParameterInfo curentParamInfo in paramInfoCollection)
						{
							Parameter currentParameter;
							if (!parameters.TryGetValue(curentParamInfo.Name, out currentParameter))
							{
								match = false;
								break;
							}

							// A parameter matches when its declared type accepts the supplied
							// type. For example, a parameter typed object accepts a supplied
							// Int32.
							if (!curentParamInfo.ParameterType.IsAssignableFrom(currentParameter.Type))
							{
								match = false;
								break;
							}
							args[i] = currentParameter.Value;
							i++;
						}

						if (match)
						{
							_log.Debug("Creating new object of type '{0}' using a non-default constructor.", objectType);
							return constructorInfo.Invoke(args);
						}
						i = 0;
					}
				}
				throw new XmlMapperException(
					Res.String["Constructor.Error.NoAppropriateConstructor", 
								  GetNodeInformation(objectNode)]);
			}
			else
			{
				_log.Debug("Creating new object of type '{0}'.", objectType);
				// String has no parameterless constructor, so an element of type string that is
				// not handled as text yields an empty string.
				if (objectType == typeof(string))
				{
					return string.Empty;
				}
				else
				{
					return Activator.CreateInstance(objectType);
				}
			}
		}

		/// <summary>
		/// The method called before a new object of type is created.
		/// </summary>
		/// <param name="objectContext">A context of an object being created.</param>
		/// <returns>true if the object can be created, otherwise false.</returns>
		/// <remarks>
		///	<para> The internal object being generated is passed as the target in the args.</para>
		/// <para> If the target object implements IComponentConnector the event handlers will be resolved upon this target.
		/// If this occurs then OnObjectCreating will be called on all IComponentConnector objects being created.
		/// </para>
		/// <para>This method is called before an object is created, and after after its constructor is called. This
		/// allows for some semblance of post-constructor initialization.</para>
		/// </remarks>
		/// <exception cref="XmlMapperException">This exception is thrown if <see cref="INotifiable"/>
		///		interface's <see cref="INotifiable.OnObjectCreating(IParsingContext)"/> method throws an exception.</exception>
		protected virtual bool OnObjectCreating(IParsingContext objectContext)
		{
			object objectInstance = objectContext.RelatedObject;
			Type parsingType = objectInstance.GetType();
			XmlElement node = objectContext.RelatedXmlElement;

			if (ObjectCreating != null)
			{
				ObjectCreatingEventArgs ocea = new ObjectCreatingEventArgs(objectContext);
				ObjectCreating(this, ocea);
				// Any ObjectCreating handler can veto creation. INotifiable and connector handling
				// are then skipped for this object.
				if (ocea.Cancel)
				{
					return false;
				}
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
					// Mapper exceptions pass through unchanged. Other exceptions are wrapped with
					// the node path and the object's type.
					throw;
				}
				catch (Exception e)
				{
					throw new XmlMapperException(
						Res.String["XmlDeserializer.Error.INotifiableOnObjectCreating", 
									  GetNodeInformation(node), 
									  parsingType, 
									  e.Message], 
						e);
				}
			}

			IComponentConnector componentConnector = objectInstance as IComponentConnector;
			// The first connector seen is kept for the lifetime of this instance. Connectors
			// created later never replace it.
			if (componentConnector != null && _componentConnector == null)
			{
				_log.Debug("Object implements IComponentConnector interface. Object will be used as source of event handlers.");
				_componentConnector = componentConnector;
			}

			return true;
		}

		/// <summary>
		/// The method called after an object was deserialized from Xml and was created.
		/// </summary>
		/// <param name="objectContext">A context of an object that was created.</param>
		/// <remarks>
		/// <para>This method might fail if an attempt is made to add an object that already
		/// has a parent, for example a control.</para>
		/// <para>This method is the last method called in CreateObject chain.</para>
		/// </remarks>
		/// <exception cref="XmlMapperException">This exception is thrown if an object implementing <see cref="INotifiable"/>
		///		interface throws an exception in its <see cref="INotifiable.OnObjectCreated(IParsingContext)"/> method.</exception>
		protected virtual void OnObjectCreated(IParsingContext objectContext)
		{
			object instance = objectContext.RelatedObject;
			Type parsedType = instance.GetType();
			XmlElement node = objectContext.RelatedXmlElement;

			if (ObjectCreated != null)
			{
				ObjectCreated(this, new ObjectCreatedEventArgs(objectContext));
			}

			INotifiable notifiable = instance as INotifiable;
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
				catch (Exception e)
				{
					throw new XmlMapperException(Res.String["XmlDeserializer.Error.INotifiableOnObjectCreated", 
																GetNodeInformation(node), 
																parsedType, 
																e.Message], 
						                                       e);
				}
			}

			// Generating a member requires a connector and a non-empty ObjectId, which is used as
			// the member's key in Connect.
			if (objectContext.GenerateMember && _componentConnector != null)
			{
				if (string.IsNullOrEmpty(objectContext.ObjectId))
				{
					throw new XmlMapperException(Res.String["XmlDeserializer.Error.ObjectIDMandatory", 
																GetNodeInformation(node)]);
				}

				_componentConnector.Connect(objectContext.ObjectId, objectContext.RelatedObject);
			}
		}

		/// <summary>
		///     Creates a <see cref="XmlReaderSettings"/>.
		/// </summary>
		/// <returns>The settings used to read a document, with schema validation when schemas were added.</returns>
		protected virtual XmlReaderSettings CreateXmlReaderSettings()
		{
			XmlReaderSettings settings = new XmlReaderSettings();

			// Validation is switched on only when schemas were added. With no schemas, documents
			// are loaded unvalidated.
			if (_xmlSchemas.Count > 0)
			{
				foreach (XmlSchema schema in _xmlSchemas)
				{
					settings.Schemas.Add(schema);
				}
				settings.ValidationType = ValidationType.Schema;
				// Schemas declared inline in the document are also used for validation.
				settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
				settings.ValidationEventHandler += DocumentLoadValidationErrorHandler;
			}

			return settings;
		}

		/// <summary>
		/// Gets the combination of filter results from all <see cref="INodeFilter"/>s in <see cref="NodeFilters"/>.
		/// </summary>
		/// <remarks>
		///		<para>
		///			It is possible to mark a node as: ignorable,
		///			skipping or filtering. 
		///		</para>
		///		<para>
		///			A skipped node is completly skipped by the deserializer.
		///		</para>
		///		<para>
		///			When a node is marked as filtering the deserializer preserves
		///			all the parsing related logic (calling <see cref="INotifiable"/> methods, handling attributes),
		///			but does not parse the node's child nodes.
		///		</para>
		/// </remarks>
		/// <param name="node">The node to filter.</param>
		/// <returns>A <see cref="NodeFilterResult"/></returns>
		protected virtual NodeFilterResult ResolveFilters(XmlNode node)
		{
			NodeFilterResult nodeFilter = NodeFilterResult.Ignorable;
			// Filter results are OR-ed together, so any single filter can escalate the result.
			// Skip beats Filter, and Filter beats Ignorable.
			foreach (INodeFilter filter in _nodeFilters)
			{
				nodeFilter |= filter.FilterNode(node);
			}
			if ((nodeFilter & NodeFilterResult.Skip) == NodeFilterResult.Skip)
			{
				return NodeFilterResult.Skip;
			}
			if ((nodeFilter & NodeFilterResult.Filter) == NodeFilterResult.Filter)
			{
				return NodeFilterResult.Filter;
			}
			return NodeFilterResult.Ignorable;
		}

		/// <summary>
		/// Translates a processing instruction into Xml attributes.
		/// </summary>
		/// <remarks>
		/// <para>When a <c>xsi:include</c> node is encountered, its inner text needs to be converted
		///		into a node list, so it can be inserted into the document. A processing instruction
		///		can specify a file or resource that needs to be included and a type that the node
		///		represents. The type is useful when a processing instruction is located in a node,
		///		that has a simple text content.</para>
		/// </remarks>
		/// <example>
		///    <code><![CDATA[
		///	<SomeNode>
		///		<xsi:include srcType="file" src="some path"/>
		///	</SomeNode>
		///    
		///	<Text>
		///	  <xsi:include srcType="file" src="some path"/>
		///	</Text>
		///    ]]></code>
		///    <para>Two examples are shown above. When the processing instruction is the only
		///		node in the <c>SomeNode</c> Element the deserializer could use the default value
		///		of <c>String</c>. Usually this works just fine, but sometimes we might want to
		///		override that. In second example the <c>string</c> Element contains simple text.
		///		The same processing instruction could be used, so we need to specify the <c>srcType</c>
		///		to be any of the CLR classes that can be represented by simple text e.g. Single, 
		///		Int32, Boolean, etc.</para>
		/// </example>
		/// <param name="node">A processing instruction node to translate.</param>
		/// <returns>A <see cref="IDictionary"/> containing all information stored in the processing
		///		instruction represented as Attribute name/value paris.</returns>
		protected static Dictionary<string, string> ConvertProcessingInstructionToAttributes(XmlProcessingInstruction node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			XmlDocument document = new XmlDocument();
			try
			{
				// The instruction text is parsed as attributes of a dummy element. For example,
				// 'srcType="file" src="a"' yields {srcType: file, src: a}. A duplicate name or
				// malformed text raises an XmlException, which is rethrown as a mapper exception.
				document.LoadXml("<Instruction " + node.InnerText + "/>");
			}
			catch (XmlException)
			{
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.InvalidProcessingInstruction", node.OuterXml]);
			}

			Dictionary<string, string> attributes = new Dictionary<string, string>();

			foreach (XmlAttribute attr in document.FirstChild.Attributes)
			{
				attributes[attr.LocalName] = attr.Value;
			}

			return attributes;
		}

		/// <summary>
		/// Gets a <see cref="XmlElement"/> from a node if a node has only a single non-empty inner <see cref="XmlNode"/> which must be a <see cref="XmlElement"/>.
		/// </summary>
		/// <param name="node">A suspected parent node to some XmlElement</param>
		/// <returns>A <see cref="XmlElement"/> if <paramref name="node"/> has
		///		exactly one child. If empty or more then one child a null is returned.</returns>
		protected static XmlElement GetSingleElement(XmlNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			XmlElement singleElement = null;
			foreach (XmlNode child in node.ChildNodes)
			{
				// Any child other than an element or a comment, such as text, CDATA or whitespace,
				// disqualifies the node.
				if (child.NodeType != XmlNodeType.Comment && child.NodeType != XmlNodeType.Element)
				{
					return null;
				}

				if (child.NodeType != XmlNodeType.Comment && child.NodeType == XmlNodeType.Element)
				{
					// More than one element child also disqualifies the node, so only a lone
					// element is returned.
					if (singleElement != null)
					{
						return null;
					}
					singleElement = (XmlElement)child;
				}
			}
			return singleElement;
		}

		/// <summary>
		/// Gets a number of non-xmlns attributes.
		/// </summary>
		/// <param name="node">A node to process</param>
		/// <returns>A number of non-xmlns attributes.</returns>
		protected static int GetAttributeCount(XmlElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			int count = 0;
			foreach (XmlAttribute attribute in node.Attributes)
			{
				// Namespace declarations are not counted. For example, <P xmlns:a="x" b="1"/>
				// counts 1.
				if (attribute.LocalName != "xmlns" && attribute.Prefix != "xmlns")
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Determines whether an Element node has a constructor node and contains Xml instructions
		/// on how to initialize the object the node refers to.
		/// </summary>
		/// <param name="objectNode">A node suspected to be an Element node with a constructor node.</param>
		/// <returns>true if <paramref name="objectNode"/> contains a constructor node otherwise false.</returns>
		protected static bool HasConstructorNode(XmlElement objectNode)
		{
			return GetConstructorNode(objectNode) != null;
		}

		/// <summary>
		/// Gets a constructor node from a node to parse with. A constructor node is a very special form
		/// of XML node that is part of every object node's childen.
		/// </summary>
		/// <param name="objectNode">A parent node, a constructor node might be part of.</param>
		/// <returns>A <see cref="XmlElement"/>.</returns>
		protected static XmlElement GetConstructorNode(XmlElement objectNode)
		{
			if (objectNode == null)
			{
				throw new ArgumentNullException("objectNode");
			}
			foreach (XmlNode node in objectNode.ChildNodes)
			{
				// Only the first element child is inspected. A constructor node placed after
				// another element is not found.
				if (IsElementNode(node))
				{
					XmlElement element = (XmlElement)node;
					if (IsConstructorNode(element))
					{
						return element;
					}
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Determines whethers the <see cref="XmlElement"/> is a constructor node.
		/// </summary>
		/// <param name="objectNode">The node to check the condition upon</param>
		/// <returns>true if the node is a constructor  name otherwise false.</returns>
		protected static bool IsConstructorNode(XmlElement objectNode)
		{
			if (objectNode == null)
			{
				throw new ArgumentNullException("objectNode");
			}
			// The local name is compared case-insensitively, but the namespace must equal the
			// mapper namespace exactly.
			if (string.Compare(objectNode.LocalName, "constructor", true, System.Globalization.CultureInfo.InvariantCulture) != 0)
			{
				return false;
			}
			if (objectNode.NamespaceURI != DeserializerNamespace)
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// A child node is said to be an object Content if it has inner nodes with at least 
		/// one Element node and one non-whitewhite character content
		/// </summary>
		/// <param name="childNode">A suspected node to test to have an object content.</param>
		/// <returns>true if <paramref name="childNode"/> has a nested Element node.</returns>
		protected static bool IsObjectContent(XmlElement childNode)
		{
			if (childNode == null)
			{
				throw new ArgumentNullException("childNode");
			}

			// Without children, the node can never hold a nested object.
			if (childNode.ChildNodes.Count == 0)
			{
				return false;
			}

			return GetSingleElement(childNode) != null;
		}

		/// <summary>
		/// Associate a text content with a merely text property
		/// </summary>
		/// <param name="node">The suspected text content node</param>
		/// <returns>true if only one child that non-emtpy text is present otherwise false.</returns>
		protected static bool IsTextContent(XmlElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			// Text content means exactly one child, and that child is a Text node. CDATA, or text
			// mixed with comments, does not qualify.
			if (node.ChildNodes.Count != 1)
			{
				return false;
			}

			if (node.ChildNodes[0].NodeType == XmlNodeType.Text)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Determines whether a node is empty.
		/// </summary>
		/// <param name="node">A node to check.</param>
		/// <returns>true if the node has no attributes and no sub-nodes, otherwise false</returns>
		protected static bool IsNodeEmpty(XmlElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			// Any attribute, including an xmlns declaration, makes the node count as non-empty.
			return (node.Attributes.Count == 0 && node.ChildNodes.Count == 0);
		}

		/// <summary>
		/// Checks if the type objectType is a collection.
		/// </summary>
		/// <param name="type">A type tom check whether it is a collection.</param>
		/// <returns>true if the object is a collection, false otherwise.</returns>
		protected static bool IsCollection(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			// IConvertible types are never treated as collections, so primitive values map as
			// scalars.
			if (typeof(IConvertible).IsAssignableFrom(type))
			{
				return false;
			}
			if (type == typeof(string))
			{
				return false;
			}
			if (typeof(ICollection).IsAssignableFrom(type))
			{
				return true;
			}
			// The generic collection interface is matched by name, so any ICollection<T> counts
			// regardless of T.
			if (type.GetInterface("ICollection`1") != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks if the objectType is a collection and that the Add method accepts itemType.
		/// </summary>
		/// <param name="type">A type to check whether it is a collection in a establish method</param>
		/// <param name="itemType">The type to find the corresponding index setter for.</param>
		/// <returns>true if object is a collection, false otherwise.</returns>
		protected static bool IsCollection(Type type, Type itemType)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			if (itemType == null)
			{
				throw new ArgumentNullException("itemType");
			}
			if (!IsCollection(type))
			{
				return false;
			}
			if (type.GetMethod("Add", new Type[] { itemType }) != null)
			{
				return true;
			}

			// For interface types, the Add method may be declared on an inherited interface, so
			// the base interfaces are searched as well.
			if (type.IsInterface)
			{
				foreach (Type t in type.GetInterfaces())
				{
					if (t.GetMethod("Add", new Type[] { itemType }) != null)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Checks if a XmlNode is a Element node.
		/// </summary>
		/// <param name="node">Node to test.</param>
		/// <returns>true if type is correct</returns>
		/// <exception cref="XmlMapperException">Exception is thrown if node type is not a XmlElement. The exception does contain the name of the node.</exception>
		protected static bool IsElementNode(XmlNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (node.NodeType == XmlNodeType.Comment)
			{
				return false;
			}
			if (node.NodeType == XmlNodeType.Whitespace)
			{
				return false;
			}
			if (node.NodeType == XmlNodeType.ProcessingInstruction)
			{
				return false;
			}
			if (node.NodeType != XmlNodeType.Element)
			{
				throw new XmlMapperException(Res.String["XmlDeserializer.Error.ExpectedXmlElement", node.Name]);
			}
			return true;
		}

		/// <summary>
		/// Returns information about a related XML node.
		/// </summary>
		/// <param name="node">A node to extract information from.</param>
		/// <returns>A string containing the path to the Xml element(node) in the form of /Document/GrandParent/Parent/Current
		/// where <c>Document</c> is the XML document, <c>GrandParent</c> is a node that is located two nodes above 
		/// the <paramref name="node"/>, <c>Parent</c> is the parent of <paramref name="node"/> and <c>Current</c> is the
		/// node in point, e.g. the <paramref name="node"/>.<see cref="XmlNode.Name"/></returns>
		public static string GetNodeInformation(XmlElement node)
		{
			return GetNodeInformation(node, null);
		}

		/// <summary>
		/// Returns information about a related XML node.
		/// </summary>
		/// <param name="node">A node to extract information from.</param>
		/// <param name="attribute">An attribute to extract its descriptive data from.</param>
		/// <returns>A string containing the path to the Xml element(node) and path to its attribute in the form of 
		///		/Document/GrandParent/Parent/Current[\@attributeName=attributeValue]
		/// where <c>Document</c> is the XML document, <c>GrandParent</c> is a node that is located two nodes above 
		/// the <paramref name="node"/>, <c>Parent</c> is the parent of <paramref name="node"/> and <c>Current</c> is the
		/// node in point, e.g. the <paramref name="node"/>.<see cref="XmlNode.Name"/>.
		///		</returns>
		public static string GetNodeInformation(XmlElement node, XmlAttribute attribute)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			StringBuilder builder = new StringBuilder();
			// The path is built upward from the node and prefixed with "document". For example,
			// <Root><Item Name="a"/></Root> gives "document/Root/Item[@Name=a]". Name is preferred
			// over ID.
			for (XmlNode currentNode = node; currentNode != null && currentNode.NodeType != XmlNodeType.Document; currentNode = currentNode.ParentNode)
			{
				string name = currentNode.Name;
				if (currentNode.NodeType == XmlNodeType.Element)
				{
					XmlAttribute attr = currentNode.Attributes["Name"];
					if (attr == null)
					{
						attr = currentNode.Attributes["ID"];
					}
					if (attr != null)
					{
						name = name + "[@" + attr.Name + "=" + attr.Value + "]";
					}
				}
				builder.Insert(0, "/" + name);
			}
			builder.Insert(0, "document");
			if (attribute != null)
			{
				builder.Append("[@");
				builder.Append(attribute.Name);
				builder.Append("=");
				builder.Append(attribute.Value);
				builder.Append("]");
			}

			return Res.String["XmlDeserializer.NodePath", builder.ToString()];
		}


		/// <summary>
		/// Creates a service either from the default <see cref="IDeserializerServiceProvider"/> or from the one
		/// set by the user.
		/// </summary>
		/// <param name="defaultProvider">An instance of a service provider for the default service.</param>
		/// <returns>An instance of class implementing <typeparamref name="T"/> interface.</returns>
		protected static T CreateService<T>(Type defaultProvider) where T : class 
		{
			T service = default(T);
			if (_currentServiceProvider != null)
			{
				// The static provider is read when each instance is constructed. Setting
				// ServiceProvider later does not change instances that already exist.
				service = _currentServiceProvider.GetDeserializerService(typeof(T)) as T;
			}
			if (service == null && defaultProvider != null)
			{
				// The default type is used when the provider returns nothing or returns an object
				// that does not implement T.
				service = Activator.CreateInstance(defaultProvider) as T;
			}
			return service;
		}
		#endregion Protected methods

		#region Private fields
		//------------------------------------------------------------
		//
		//	Private fields
		//
		//------------------------------------------------------------

		private const string _deserializerNamespace = "http://www.mapper.example/Einstein/XmlMapper";
		private ITypeConverterService _typeConverterProvider;
		private ITypeResolverService _defaultTypeResolver;
		private bool _attachEvents;
		private bool _processConstructors;
		private bool _ignoreCase;
		private XmlDocument _currentDocument;
		private object _customContext;
		private IComponentConnector _componentConnector;
		private bool _documentPreProcessed;

		private List<INodeFilter> _nodeFilters = new List<INodeFilter>();

		private List<XmlSchema> _xmlSchemas = new List<XmlSchema>();
		// flag that makes sure the _xmlSchemas List is not modified once Xml deserialization has started.
		private bool _xmlSchemasCanBeModified = true;

		private Dictionary<string, Dictionary<string, NamespaceInfo>> _namespaceInfo = new Dictionary<string, Dictionary<string, NamespaceInfo>>();
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		private static IDeserializerServiceProvider _currentServiceProvider = new DeserializerServiceProvider();

		/// <summary>
		/// A result of determining what method should handle Xml node.
		/// </summary>
		protected enum ParseMethod
		{
			/// <summary>
			/// Parse(create) the node.
			/// </summary>
			Parse,

			/// <summary>
			/// Skip the node altogether.
			/// </summary>
			Skip,

			/// <summary>
			/// Try parsing the node again.
			/// </summary>
			Reparse,

			/// <summary>
			/// The node was replaced in place (e.g. by included nodes): parse that position again.
			/// </summary>
			Dynamic = Reparse,

			/// <summary>
			/// The node was already handled; nothing is created for it.
			/// </summary>
			Null = Skip,
		}
		#endregion Private fields
	}
}

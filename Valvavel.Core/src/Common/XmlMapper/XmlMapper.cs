using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Common.Properties;

namespace Valvavel.Core.Common.XmlMapper
{
	public class XmlMapper : XmlMapperBase, IXmlMapper
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		public XmlMapper()
		{
			this.AttachEvents = false;
			this.IgnoreCase = true;
			this.ProcessConstructors = true;
		}

		protected override void ParseObjectChild( IParsingContext objectContext, XmlElement childNode )
		{
			if ( _log.IsDebugEnabled )
			{
				_log.Debug( "Parsing child node '{0}'.", GetNodeInformation( childNode ) );
			}

			// Do we have a matching property?
			IDataMember dataMember = this.GetDataMember( objectContext, childNode.LocalName );

			if ( dataMember == null )
			{
				// No
				HandleUnknownChildNode( objectContext, childNode );
				return;
			}

			_log.Debug( "Child node '{0}' represents property '{1}'.", childNode.Name, dataMember.Name );

			if ( ShouldSkipDataMember( objectContext, dataMember ) )
			{
				return;
			}

			// Get value
			object propertyValue = dataMember.GetValue( objectContext.RelatedObject );

			if ( propertyValue != null )
			{
				// Fill value
				FillDataMemberValue( objectContext, dataMember, propertyValue, childNode );
				return;
			}

			// Create a new object to set as value
			CreateNewDataMemberValue( objectContext, dataMember, childNode );
		}

		protected override BindingFlags CreateDataMemberBindingFlags()
		{
			return base.CreateDataMemberBindingFlags() | BindingFlags.NonPublic;
		}

		protected override BindingFlags CreateEventHandlerMethodBindingFlags()
		{
			return base.CreateEventHandlerMethodBindingFlags() | BindingFlags.NonPublic;
		}

		protected override IDataMember OnNoMatchingPropertyFound( IParsingContext objectContext, string propertyName, XmlNode propertyNode )
		{
			XmlAttribute attr = propertyNode as XmlAttribute;
			if ( attr != null )
			{
				IAttributeHandler attrHandlerCurrentNode = objectContext.RelatedObject as IAttributeHandler;
				if ( attrHandlerCurrentNode != null )
				{
					_log.Debug( "Current object implements IAttributeHandler interface and the unknown attribute '{0}' will be placed in its Attribute collection.", attr.Name );
					attrHandlerCurrentNode.Attributes.Add( attr.Name, attr.Value );
				}
				else
				{
					// Only objects without IAttributeHandler reach this check; the base handling
					// then applies to attributes that cannot be stored or skipped.
					if ( this._mustMapAllAttributes )
					{
						return base.OnNoMatchingPropertyFound( objectContext, propertyName, propertyNode );
					}
					_log.Debug( "Unknown attribute '{0}' will be skipped.", attr.Name );
				}
			}

			// Null tells the caller no member exists, so the attribute is either stored in the
			// handler or skipped.
			return null;
		}

		protected virtual void HandleUnknownChildNode( IParsingContext objectContext, XmlElement childNode )
		{
			_log.Debug( "Child node '{0}' does not represent a property.", childNode.Name );
			Type currentObjectType = objectContext.RelatedObject.GetType();

			// Try to find a matching type first
			Type childNodeType = GetType( objectContext, childNode );

			// A resolver asked to ignore this node, so nothing is created or added.
			if ( childNodeType == typeof( void ) )
			{
				// Skippit
				return;
			}

			if ( childNodeType != null )
			{
				// A resolved type that the current object is not itself a collection of must
				// belong in one of the object's collection members instead.
				if ( !IsCollection( currentObjectType, childNodeType ) )
				{
					// Now find a matching collection in the class of the current object
					TryToFindCollectionAndPlaceItemIntoCollection( objectContext, childNode );
					return;
				}
			}
			else
			{
				// No type breadcrumb found...try using something on the collection for a type
				childNodeType = GetCollectionItemType( currentObjectType );
			}

			if ( childNodeType != null )
			{
				CreateCollectionItemAndPlaceIntoCollection( objectContext, childNode, currentObjectType, childNodeType );
				return;
			}

			// As a last resort let's be brave and find a collection in the current current object
			TryToFindCollectionAndPlaceItemIntoCollection( objectContext, childNode );
		}

		/// <summary>
		/// Gets the data member.
		/// </summary>
		/// <param name="objectContext">The context.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns></returns>
		protected override IDataMember GetDataMember( IParsingContext objectContext, string propertyName )
		{
			IDataMember member = base.GetDataMember( objectContext, propertyName );
			if ( member != null )
			{
				// Resolvers declared on the member are registered on the current context so they
				// apply while its child element is resolved.
				AddClassResolvers( member, objectContext );
			}
			return member;
		}

		protected override object InitializeObject( Type objectType, XmlElement objectNode, IParsingContext parsingContext )
		{
			object obj = base.InitializeObject( objectType, objectNode, parsingContext );

			if ( obj != null )
			{
				// Resolvers supplied by the new object, or declared on its type, are registered on
				// its context and so reach its descendants.
				AddClassResolvers( obj, parsingContext );
			}

			return obj;
		}

		protected override void OnProcessAttributeWithNonDefaultNamespace( IParsingContext objectContext, XmlAttribute attribute )
		{
			// this is ok if our node is an IAttributeHandler
			// if not, then let the superclass handle the default case
			IAttributeHandler attrHandlerCurrentNode = objectContext.RelatedObject as IAttributeHandler;
			// Attribute handlers take attributes from other namespaces as plain name and value
			// pairs instead of passing them to the base handling.
			if ( attrHandlerCurrentNode != null )
			{
				_log.Debug( "Current object implements IAttributeHandler interface and the attribute '{0}' will be placed in its Attribute collection.", attribute.Name );
				attrHandlerCurrentNode.Attributes.Add( attribute.Name, attribute.Value );
			}
			else
			{
				base.OnProcessAttributeWithNonDefaultNamespace( objectContext, attribute );
			}
		}

		protected override object OnCollectionPropertyNull( IParsingContext objectContext, IDataMember dataMember )
		{
			_log.Debug( "Collection property '{0}' is null. Trying to create an instance to place in collection property.", dataMember.Name );

			// Without a setter a new collection could not be stored, so the base behaviour
			// decides.
			if ( !dataMember.CanWrite )
			{
				return base.OnCollectionPropertyNull( objectContext, dataMember );
			}

			// Try to create the collection to be used as property value

			// Get collection object type
			Type collectionProperyType = dataMember.DataMemberType;

			// Get Add method of this collection
			MethodInfo addMethod = GetCollectionAddMethod( collectionProperyType );
			if ( addMethod == null )
			{
				return base.OnCollectionPropertyNull( objectContext, dataMember );
			}

			// Get parameters of Add method
			ParameterInfo[] parameters = addMethod.GetParameters();

			// Check if add method takes only one parameter
			if ( parameters.Length != 1 )
			{
				return base.OnCollectionPropertyNull( objectContext, dataMember );
			}

			// Get parameter type of Add method of collection class
			Type addMethodParameterType = parameters[0].ParameterType;

			// Create collection object
			object collection = CreateCollectionObject( collectionProperyType, addMethodParameterType );
			if ( collection == null )
			{
				return base.OnCollectionPropertyNull( objectContext, dataMember );
			}

			if ( _log.IsDebugEnabled )
			{
				_log.Debug( "Created new instance of collection '{0}' to place into property '{1}'.", collection.GetType().ToString(), dataMember.Name );
			}

			// Set created collection as property value
			dataMember.SetValue( objectContext.RelatedObject, collection );

			return collection;
		}

		protected override void SetDefaultNamespaces()
		{
			AddNamespace( DeserializerNamespace, typeof( XmlMapperBase ).Namespace, typeof( XmlMapperBase ).Assembly );
		}

		public override Type GetType( IParsingContext context, XmlNode instanceNode )
		{
			Type type = null;

			// Process current and parents
			// Then continue with the global class resolvers.
			for ( IParsingContext ctxt = context; ctxt != null; ctxt = ctxt.ParentContext )
			{
				Stack<IClassResolver> resolverStack = GetResolverStack( ctxt );
				if ( resolverStack != null )
				{
					// Try to resolve type with resolverstack
					foreach ( IClassResolver clsr in resolverStack )
					{
						// IgnoreNode is reset before every resolver so a flag left by an earlier
						// resolver or node cannot make this one look like it asked to skip the
						// node.
						context.IgnoreNode = false;
						type = clsr.ResolveType( context, instanceNode );
						if ( context.IgnoreNode )
						{
							_log.Debug( "Class resolver instructs to ignore node '{0}' from Xml namespace '{1}'.", instanceNode.LocalName, instanceNode.NamespaceURI );
							// typeof(void) is the sentinel for "skip this node"; callers compare
							// against it before treating the result as a real type or as null.
							return typeof( void );
						}

						if ( type != null )
						{
							_log.Debug( "Resolved name '{0}' from Xml namespace '{1}' to type '{2}'.", instanceNode.LocalName, instanceNode.NamespaceURI, type );
							return type;
						}
					}
				}
			}

			// Try to resolve type with classresolvers
			foreach ( IClassResolver clsr in this._classResolvers )
			{
				context.IgnoreNode = false;
				type = clsr.ResolveType( context, instanceNode );

				if ( context.IgnoreNode )
				{
					_log.Debug( "Class resolver instructs to ignore node '{0}' from Xml namespace '{1}'.", instanceNode.LocalName, instanceNode.NamespaceURI );
					return typeof( void );
				}

				if ( type != null )
				{
					_log.Debug( "Resolved name '{0}' from Xml namespace '{1}' to type '{2}'.", instanceNode.LocalName, instanceNode.NamespaceURI, type );
					return type;
				}
			}

			// Falls back to the base lookup only when no resolver returned a type or asked to
			// ignore the node.
			return base.GetType( context, instanceNode );
		}

		/// <summary>
		/// Registers resolvers from four sources in order: the object itself, its provider
		/// interface, then resolver and provider attributes on its type including inherited ones;
		/// later ones are pushed on top and are consulted first.
		/// </summary>
		private void AddClassResolvers( object instance, IParsingContext context )
		{
			// If object implements IClassResolver itself, then add it.
			IClassResolver res = instance as IClassResolver;
			if ( res != null )
			{
				AddClassResolver( context, res );
			}

			// If object implements IClassResolverProvider, then ask for resolver and add it.
			IClassResolverProvider csprov = instance as IClassResolverProvider;
			if ( csprov != null )
			{
				res = csprov.ProvideClassResolver( context );
				if ( res != null )
				{
					AddClassResolver( context, res );
				}
			}

			// If there are ClassResolver custom attributes on object, then instantiate resolver and add it.
			object[] resAttrs = instance.GetType().GetCustomAttributes( typeof( ClassResolverAttribute ), true );
			foreach ( ClassResolverAttribute resAttr in resAttrs )
			{
				// Attribute-declared resolver types are created through their parameterless
				// constructor and must implement IClassResolver, or the cast throws.
				res = (IClassResolver)Activator.CreateInstance( resAttr.ResolverType );
				AddClassResolver( context, res );
			}

			// If there are ClassResolverProvider custom attributes on object, then instantiate provider, ask for resolver and add it.
			object[] resProvAttrs = instance.GetType().GetCustomAttributes( typeof( ClassResolverProviderAttribute ), true );
			foreach ( ClassResolverProviderAttribute resProvAttr in resProvAttrs )
			{
				// A provider may return null, in which case nothing is added.
				IClassResolverProvider resProv = (IClassResolverProvider)Activator.CreateInstance( resProvAttr.ProviderType );
				res = resProv.ProvideClassResolver( context );
				if ( res != null )
				{
					AddClassResolver( context, res );
				}
			}

		}

		private void AddClassResolvers( IDataMember member, IParsingContext context )
		{

			// If there are ClassResolver custom attributes on data member, then instantiate resolver and add it.
			object[] resAttrs = member.GetAttributes( typeof( ClassResolverAttribute ), true );
			foreach ( ClassResolverAttribute resAttr in resAttrs )
			{
				IClassResolver res = (IClassResolver)Activator.CreateInstance( resAttr.ResolverType );
				AddClassResolver( context, res );
			}

			// If there are ClassResolverProvider custom attributes on data member, then instantiate provider, ask for resolver and add it.
			object[] resProvAttrs = member.GetAttributes( typeof( ClassResolverProviderAttribute ), true );
			foreach ( ClassResolverProviderAttribute resProvAttr in resProvAttrs )
			{
				IClassResolverProvider resProv = (IClassResolverProvider)Activator.CreateInstance( resProvAttr.ProviderType );
				IClassResolver res = resProv.ProvideClassResolver( context );
				if ( res != null )
				{
					AddClassResolver( context, res );
				}
			}
		}

		private static IDataMember FindMatchingCollectionMember( Type typeToSearchThrough, Type itemType )
		{
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

			// Try to find 1 matching collection property with behavior of a collection of its item type.
			PropertyInfo matchingProperty = null;
			foreach ( PropertyInfo propInfo in typeToSearchThrough.GetProperties( flags ) )
			{
				if ( IsCollection( propInfo.PropertyType, itemType ) )
				{
					if ( matchingProperty != null )
					{
						return null;
					}
					matchingProperty = propInfo;
				}
			}

			// Properties take precedence: fields are searched only when no property matched.
			if ( matchingProperty != null )
			{
				return new PropertyDataMember( matchingProperty );
			}

			// Try to find 1 matching collection field with behavior of a collection of its item type.
			FieldInfo matchingField = null;
			foreach ( FieldInfo fieldInfo in typeToSearchThrough.GetFields( flags ) )
			{
				if ( IsCollection( fieldInfo.FieldType, itemType ) )
				{
					if ( matchingField != null )
					{
						return null;
					}
					matchingField = fieldInfo;
				}
			}

			if ( matchingField != null )
			{
				return new FieldDataMember( matchingField );
			}

			return null;
		}

		private static object CreateCollectionObject( Type baseType, Type parameterType )
		{
			// Construct a generic list of the parameter type
			Type objectType = typeof( List<> ).MakeGenericType( parameterType );

			// Check
			if ( !baseType.IsAssignableFrom( objectType ) )
			{
				return null;
			}

			return Activator.CreateInstance( objectType );
		}

		private static Type GetCollectionItemType( Type typeToSearchThrough )
		{
			if ( !IsCollection( typeToSearchThrough ) )
			{
				return null;
			}

			// Get Add method of this collection
			MethodInfo addMethod = GetCollectionAddMethod( typeToSearchThrough );
			if ( addMethod == null )
			{
				return null;
			}

			// Get parameters of Add method
			ParameterInfo[] parameters = addMethod.GetParameters();

			// Check if add method takes only one parameter
			if ( parameters.Length != 1 )
			{
				return null;
			}

			// Check if the parameter type is instantiable
			if ( IsInstantiable( parameters[0].ParameterType ) )
			{
				return parameters[0].ParameterType;
			}

			// Arg. Parameter is not instantiable.
			return null;
		}

		/// <summary>
		/// Get collection 'Add' method which should contain a single parameter.
		/// collection will never be null
		/// </summary>
		/// <returns>MethodInfo to add an item, or null if item can not be found.</returns>
		private static MethodInfo GetCollectionAddMethod( Type collectionType )
		{
			// Try the class itself
			MethodInfo addMethod = collectionType.GetMethod( "Add" );

			// If class itself not contains Add method, try to find one in available interfaces (eg. IList).
			if ( addMethod == null && collectionType.IsInterface )
			{
				foreach ( Type infc in collectionType.GetInterfaces() )
				{
					addMethod = infc.GetMethod( "Add" );
					if ( addMethod != null )
					{
						break;
					}
				}
			}

			return addMethod;
		}

		private static Stack<IClassResolver> GetResolverStack( IParsingContext context )
		{
			object val;
			if ( context.CustomInfo.TryGetValue( typeof( IClassResolver ), out val ) )
			{
				return val as Stack<IClassResolver>;
			}

			return null;
		}

		private static bool IsInstantiable( Type type )
		{
			if ( type.IsAbstract )
			{
				return false;
			}
			if ( type.IsInterface )
			{
				return false;
			}
			return true;
		}

		private void FillDataMemberValue( IParsingContext objectContext, IDataMember dataMember, object value, XmlElement childNode )
		{
			Type dataMemberType = value.GetType();
			// value types and plain text content get overwritten
			if ( ( dataMemberType.IsValueType ) || ( ( IsTextContent( childNode ) ) && ( childNode.Attributes.Count == 0 ) ) )
			{
				// If child node has a value...disregard whatever is in the field and overwrite it regardless

				if ( !dataMember.CanWrite )
				{
					// Value will be read-only, so try to replace data member based on class version
					dataMember = OnPropertyNotWritable( objectContext, dataMember );
				}

				// OnPropertyNotWritable may return null, meaning there is nowhere to store the
				// value and the node is dropped.
				if ( dataMember == null )
				{
					return;
				}

				// get new value and store it
				IParsingContext newContext;
				value = CreateObject( childNode, objectContext, null, out newContext, dataMemberType );
				dataMember.SetValue( objectContext.RelatedObject, value );
				return;
			}

			// pass existing object so as to reuse the reference value.

			value = CreateObject( childNode, objectContext, value, out objectContext, dataMemberType );
		}

		private void CreateNewDataMemberValue( IParsingContext objectContext, IDataMember dataMember, XmlElement childNode )
		{
			if ( !dataMember.CanWrite )
			{
				// Value will be read-only, so try to replace data member based on class version
				dataMember = OnPropertyNotWritable( objectContext, dataMember );
			}

			if ( dataMember == null )
			{
				return;
			}

			// get type of object to create
			IParsingContext newContext;
			Type propertyType = GetType( objectContext, childNode );

			// Marking the parent context as ignored lets the caller know this node was skipped on
			// a resolver's request.
			if ( propertyType == typeof( void ) )
			{
				objectContext.IgnoreNode = true;
				return;
			}

			// No resolver claimed the node, so the declared member type is used.
			if ( propertyType == null )
			{
				propertyType = dataMember.DataMemberType;
			}

			object propertyValue;

			if ( IsInstantiable( propertyType ) )
			{
				// Create value 
				propertyValue = CreateObject( childNode, objectContext, null, out newContext, propertyType );
			}
			else if ( IsCollection( propertyType ) )
			{
				// Try to find a valid Collection object and let the 'user' create a new instance
				propertyValue = OnCollectionPropertyNull( objectContext, dataMember );
				// The new collection gets the child node's items, as an existing one does.
				if ( propertyValue != null )
				{
					FillDataMemberValue( objectContext, dataMember, propertyValue, childNode );
				}
			}
			else
			{
				// The member type is abstract or an interface and not a collection, so no object
				// can be created for it.
				throw new XmlMapperException( Res.String["TypeResolver.Error.NoTypeFound", childNode.LocalName, childNode.NamespaceURI] );
			}

			// Set value
			if ( propertyValue != null )
			{
				dataMember.SetValue( objectContext.RelatedObject, propertyValue );
			}
		}

		private void CreateCollectionItemAndPlaceIntoCollection(
			IParsingContext objectContext,
			XmlElement childNode,
			Type parentType,
			Type collectionItemType )
		{
			// create the new collection item object
			_log.Debug( "Parent object type '{0}' is a collection of '{1}' and the child node '{2}' will be deserialized as the object of type '{1}' and placed into the collection.", parentType.Name, collectionItemType.Name, childNode.Name );
			// Reached only when GetCollectionItemType found an item type, which required this same
			// Add method to exist, so it is not null here.
			MethodInfo addMethod = GetCollectionAddMethod( parentType );

			IParsingContext newContext;
			object newItem = CreateObject( childNode, objectContext, null, out newContext, collectionItemType );

			// A null item is not added to the collection.
			if ( newItem != null )
			{
				// add the new item to collection
				addMethod.Invoke( objectContext.RelatedObject, new object[] { newItem } );
			}
		}

		private void TryToFindCollectionAndPlaceItemIntoCollection( IParsingContext objectContext, XmlElement childNode )
		{
			IDataMember collectionMember;

			// Lookup type in childnode instance attribute
			Type itemType = GetType( objectContext, childNode );

			if ( itemType != null )
			{
				_log.Debug( "Child node '{0}' can be resolved to type '{1}'.", childNode.Name, itemType );

				// Now try to find a property of the parent about to be created.
				collectionMember = FindMatchingCollectionMember( objectContext.RelatedObject.GetType(), itemType );
			}
			else if ( IsTextContent( childNode ) )
			{
				// Text content. Xml element does not resolve to type, but is a simple node. Maybe a string collection?
				_log.Debug( "Child node '{0}' can not be resolved to type but it is a simple node so we will try find a text collection.", childNode.Name );
				collectionMember = FindMatchingCollectionMember( objectContext.RelatedObject.GetType(), typeof( string ) );
			}
			else
			{
				throw new NoDataMemberException( Res.String["XmlMapper.Error.NoPropertyFound", GetNodeInformation( childNode ), objectContext.RelatedObject.GetType(), itemType] );
			}

			if ( collectionMember != null )
			{
				// Found a collection member that matches the child node name (with, or without resolved name), so include any resolvers defined for it
				AddClassResolvers( collectionMember, objectContext );

				if ( itemType != null )
				{
					_log.Debug( "Instance of type '{0}' will be parsed and placed in parents collection property '{1}'.", itemType, collectionMember.Name );
					// Parse object and include it into collection
					ParseElementIntoCollection( objectContext, collectionMember, childNode );
				}
				else
				{
					_log.Debug( "Inner text of child node '{0}' will be placed in parents collection property '{1}' as String.", childNode.Name, collectionMember.Name );
					// Add inner text as String to collection
					AddObjectToCollection( objectContext, collectionMember, childNode.InnerText );
				}

				// Done
				return;
			}

			// No single member matched, but the current object itself accepts items of this type,
			// so the element goes straight into it.
			if ( ( itemType != null ) && ( IsCollection( objectContext.RelatedObject.GetType(), itemType ) ) )
			{
				// The parent object is already the collection, so just add myself...fine
				ParseElementIntoCollection( objectContext, objectContext.RelatedObject, childNode );
				// Done
				return;
			}

			// Ok..not name resolved and no suitable collection...so generate an exception
			throw new NoDataMemberException( Res.String["XmlMapper.Error.NoPropertyFound", GetNodeInformation( childNode ), objectContext.RelatedObject.GetType(), itemType] );
		}

		public void AddClassResolver( IParsingContext context, IClassResolver clsr )
		{
			if ( context == null )
			{
				throw new ArgumentNullException( "context" );
			}
			if ( clsr == null )
			{
				throw new ArgumentNullException( "clsr" );
			}

			object val;
			Stack<IClassResolver> resolverStack;
			// Each context keeps its own resolver stack under the IClassResolver type key, created
			// on first use.
			if ( !context.CustomInfo.TryGetValue( typeof( IClassResolver ), out val ) )
			{
				resolverStack = new Stack<IClassResolver>();
				context.CustomInfo[typeof( IClassResolver )] = resolverStack;
			}
			else
			{
				resolverStack = val as Stack<IClassResolver>;
			}

			// Pushing makes this resolver the first one consulted for this context.
			resolverStack.Push( clsr );

			if ( _log.IsDebugEnabled )
			{
				_log.Debug( "Added resolver '{0}' during parsing of node '{1}' .", clsr.GetType().ToString(), GetNodeInformation( context.RelatedXmlElement ) );
			}
		}

		public void AddClassResolver( IClassResolver clsr )
		{
			if ( clsr == null )
			{
				throw new ArgumentNullException( "clsr" );
			}

			// Global resolvers are also pushed, so the most recently added one is asked first.
			this._classResolvers.Push( clsr );
			if ( _log.IsDebugEnabled )
			{
				_log.Debug( "Added resolver '{0}'.", clsr.GetType().ToString() );
			}
		}

		private bool _mustMapAllAttributes = false;

		/// <summary>
		/// When true, an unknown attribute on an object without IAttributeHandler goes to the base
		/// handling instead of being skipped.
		/// </summary>
		public bool MustMapAllAttrs
		{
			get
			{
				return this._mustMapAllAttributes;
			}
			set
			{
				if ( this._mustMapAllAttributes != value )
				{
					_log.Debug( "MustMapAllAttrs has been set to {0}.", value );
					this._mustMapAllAttributes = value;
				}
			}
		}

		private Stack<IClassResolver> _classResolvers = new Stack<IClassResolver>();

		public object ProcessXmlDoc( XmlDocument doc, INodeFilter nodeFilter, object existingObj )
		{
			if ( nodeFilter != null )
			{
				// The filter is added to NodeFilters and stays there for later calls on this
				// mapper.
				this.NodeFilters.Add( nodeFilter );
			}

			IParsingContext newContext = null;
			return CreateObject( doc, existingObj, out newContext );
		}

		public object ProcessXmlDoc( XmlDocument doc )
		{
			return ProcessXmlDoc( doc, null, null );
		}

		public object ReadNode( XmlNode node )
		{
			XmlElement elem = node as XmlElement;

			// Only elements can be mapped to objects; other node kinds are rejected.
			if ( elem == null )
			{
				throw new ArgumentException( Resources.NodeMustBeOfTypeXmlElementDescription );
			}

			IParsingContext newcontext = null;
			return CreateObject( elem, null, null, out newcontext );
		}
	}
}

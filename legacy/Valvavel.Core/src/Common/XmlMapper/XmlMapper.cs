using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Common.Properties;
using Valvavel.Core.v4.Properties;

namespace Valvavel.Core.Common.XmlMapper
{
    /// <summary>
    /// XmlMapperBase implementing the ValvavelXml.
    /// </summary>
    public class XmlMapper : XmlMapperBase, IXmlMapper
    {
        /// <summary>
        /// Logger instance.
        /// </summary>
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// <see langword="true"/> if all xml attributes must be matched to a declared property.
        /// </summary>
        private bool _mustMapAllAttributes;

        /// <summary>
        /// A lot of class resolvers in use.
        /// </summary>
        private Stack<IClassResolver> _classResolvers = new Stack<IClassResolver>();

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlMapper"/> class.
        /// </summary>
        public XmlMapper()
        {
            // Attributes are not wired to event handlers by default, and property names match
            // regardless of case.
            AttachEvents = false;
            IgnoreCase = true;
            // Constructors are processed by default.
            ProcessConstructors = true;
        }

        /// <summary>
        /// Parses the if the object child.
        /// </summary>
        /// <param name="objectContext">The context.</param>
        /// <param name="childNode">The child Xml node.</param>
        protected override void ParseObjectChild(IParsingContext objectContext, XmlElement childNode)
        {
            // The check spares building the node description when debug logging is off.
            if (_log.IsDebugEnabled)
            {
                _log.Debug("Parsing child node '{0}'.", GetNodeInformation(childNode));
            }

            // Looking up the member also pushes any class resolvers declared on it onto this
            // context, so later type resolution for the child sees them.
            IDataMember dataMember = GetDataMember(objectContext, childNode.LocalName);
            if (dataMember == null)
            {
                // A child that names no member may still be a collection item, either of the
                // object itself or of one of its collection members.
                HandleUnknownChildNode(objectContext, childNode);
                return;
            }

            _log.Debug("Child node '{0}' represents property '{1}'.", childNode.Name, dataMember.Name);

            if (ShouldSkipDataMember(objectContext, dataMember))
            {
                return;
            }

            // An existing value is filled in place, and only a missing one is created and
            // assigned.
            object dataMemberValue = dataMember.GetValue(objectContext.RelatedObject);
            if (dataMemberValue != null)
            {
                FillDataMemberValue(objectContext, dataMember, dataMemberValue, childNode);
            }
            else
            {
                CreateNewDataMemberValue(objectContext, dataMember, childNode);
            }
        }

        /// <summary>
        /// Creates the binding flags used to lookup property or field.
        /// </summary>
        /// <returns>The created binding flags.</returns>
        protected override BindingFlags CreateDataMemberBindingFlags()
        {
            // Non-public properties and fields are also mapped, in addition to the base lookup.
            return base.CreateDataMemberBindingFlags() | BindingFlags.NonPublic;
        }

        /// <summary>
        /// Creates the binding flags used to lookup eventhandler.
        /// </summary>
        /// <returns>The created binding flags.</returns>
        protected override BindingFlags CreateEventHandlerMethodBindingFlags()
        {
            // Event handler methods may be non-public as well.
            return base.CreateEventHandlerMethodBindingFlags() | BindingFlags.NonPublic;
        }

        /// <summary>
        /// Called when <see cref="XmlMapperBase.ProcessNodeWithEmptyNamespace"/> or <see cref="XmlMapperBase.ProcessAttributeWithEmptyNamespace"/>
        /// did not find any DataMember matching the propertyName while an some name based resolvers are in use.
        /// </summary>
        /// <param name="objectContext">The object parsing context.</param>
        /// <param name="propertyName">The name of the property to process.</param>
        /// <param name="propertyNode">The node or attribute that (possibly) should be processed together with the property.</param>
        /// <returns>The DataMember to process together with <see paramref="propertyName"/> and <see paramref="propertyNode"/>.</returns>
        protected override IDataMember OnNoMatchingPropertyFound(IParsingContext objectContext, string propertyName, XmlNode propertyNode)
        {
            // Only unmatched attributes get special handling here, and an unmatched element always
            // yields no member.
            XmlAttribute attribute = propertyNode as XmlAttribute;
            if (attribute != null)
            {
                IAttributeHandler ah = objectContext.RelatedObject as IAttributeHandler;
                if (ah != null)
                {
                    _log.Debug("Current object implements IAttributeHandler interface and the unknown attribute '{0}' will be placed in its Attribute collection.", attribute.Name);

                    // The attribute is kept by the object and no member is returned, so nothing
                    // else processes it.
                    ah.Attributes.Add(attribute.Name, attribute.Value);
                }
                else
                {
                    // Only in strict mode does the base handling run for an unmatched attribute.
                    if (_mustMapAllAttributes)
                    {
                        return base.OnNoMatchingPropertyFound(objectContext, propertyName, propertyNode);
                    }

                    _log.Debug("Unknown attribute '{0}' will be skipped.", attribute.Name);
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Handles the case where childNode could not be mapped to any datamember.
        /// </summary>
        /// <param name="objectContext">The context with the object and its xml counterpart.</param>
        /// <param name="childNode">The sub-node that is unknown.</param>
        protected virtual void HandleUnknownChildNode(IParsingContext objectContext, XmlElement childNode)
        {
            _log.Debug("Child node '{0}' does not represent a property.", childNode.Name);

            // The parent's own type decides whether the child is taken as an item of the parent
            // itself.
            Type objectType = objectContext.RelatedObject.GetType();

            Type childNodeType = GetType(objectContext, childNode);

            // a class resolver instructed to ignore this node
            if (childNodeType == typeof(void))
            {
                return;
            }

            if (childNodeType != null)
            {
                // childNode type can be resolved and 
                // the object is a collection but not on the basis of childNodeType return
                // So if childNode can be a pure ListOfT
                if (!IsCollection(objectType, childNodeType))
                {
                    // try to look for a collection that contains the childNodeType
                    TryToFindCollectionAndPlaceItemIntoCollection(objectContext, childNode);
                    return;
                }
            }
            else
            {
                // An unresolved node is taken to be an item of the parent when the parent is a
                // collection with an instantiable Add parameter type.
                childNodeType = GetCollectionItemType(objectType);
            }

            // When this is still null, the parent is not a usable collection and a member
            // collection is searched, which may throw.
            if (childNodeType != null)
            {
                CreateCollectionItemAndPlaceIntoCollection(objectContext, childNode, objectType, childNodeType);
                return;
            }

            // try to look for a collection that contains the childNodeType
            TryToFindCollectionAndPlaceItemIntoCollection(objectContext, childNode);
        }

        /// <summary>
        /// Gets the datamember with the specified property name.
        /// </summary>
        /// <param name="objectContext">The parsing context for the relevant object.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The data member with the property name.</returns>
        protected override IDataMember GetDataMember(IParsingContext objectContext, string propertyName)
        {
            // Resolvers are pushed only when a member is found, so unknown names leave the
            // context's resolver stack as it was.
            IDataMember dataMember = base.GetDataMember(objectContext, propertyName);
            if (dataMember != null)
            {
                AddClassResolvers(dataMember, objectContext);
            }

            return dataMember;
        }

        /// <summary>
        /// Attempts to create a new icstance of a particular type.
        /// </summary>
        /// <param name="objectType">The type of object.</param>
        /// <param name="objectNode">The xml element.</param>
        /// <param name="parsingContext">The parenting parsing context.</param>
        /// <returns>A new instance of the type.</returns>
        protected override object InitializeObject(Type objectType, XmlElement objectNode, IParsingContext parsingContext)
        {
            // Resolvers tied to the new instance go onto the parent context, so they apply to the
            // rest of the parent's children as well as to deeper levels.
            object instance = base.InitializeObject(objectType, objectNode, parsingContext);
            if (instance != null)
            {
                AddClassResolvers(instance, parsingContext);
            }

            return instance;
        }

        /// <summary>
        /// Called when an xml attribute with a non-default namespace is encountered.
        /// </summary>
        /// <param name="objectContext">The object parsing context.</param>
        /// <param name="attribute">The unknown attribute.</param>
        protected override void OnProcessAttributeWithNonDefaultNamespace(IParsingContext objectContext, XmlAttribute attribute)
        {
            // Attributes from a foreign namespace are kept by objects that collect attributes and
            // handled by the base otherwise.
            IAttributeHandler ah = objectContext.RelatedObject as IAttributeHandler;
            if (ah != null)
            {
                _log.Debug("Current object implements IAttributeHandler interface and the attribute '{0}' will be placed in its Attribute collection.", attribute.Name);

                ah.Attributes.Add(attribute.Name, attribute.Value);
            }
            else
            {
                base.OnProcessAttributeWithNonDefaultNamespace(objectContext, attribute);
            }
        }

        /// <summary>
        /// Tries to create and assign a List&lt;T&gt; for a null collection member, and falls back
        /// to the base handling when the member is read-only, has no one-argument Add, or cannot
        /// hold a List&lt;T&gt;.
        /// </summary>
        protected override object OnCollectionPropertyNull(IParsingContext objectContext, IDataMember dataMember)
        {
            _log.Debug("Collection property '{0}' is null. Trying to create an instance to place in collection property.", dataMember.Name);

            // If the data member is not writable at all we dont create the collection
            if (!dataMember.CanWrite)
            {
                return base.OnCollectionPropertyNull(objectContext, dataMember);
            }

            Type datamemberType = dataMember.DataMemberType;

            MethodInfo addMethod = GetCollectionAddMethod(datamemberType);
            if (addMethod == null)
            {
                return base.OnCollectionPropertyNull(objectContext, dataMember);
            }

            // if /add method does not have parameter
            ParameterInfo[] parameters = addMethod.GetParameters();
            // An Add with any other number of parameters gives no item type to build a List<T>
            // from.
            if (parameters.Length != 1)
            {
                return base.OnCollectionPropertyNull(objectContext, dataMember);
            }

            Type addMethodParameterType = parameters[0].ParameterType;

            object newCollectionObject = CreateCollectionObject(datamemberType, addMethodParameterType);
            if (newCollectionObject == null)
            {
                return base.OnCollectionPropertyNull(objectContext, dataMember);
            }

            if (_log.IsDebugEnabled)
            {
                _log.Debug("Created new instance of collection '{0}' to place into property '{1}'.", newCollectionObject.GetType().ToString(), dataMember.Name);
            }

            // The new list is stored on the object so that later items are added to the same
            // instance.
            dataMember.SetValue(objectContext.RelatedObject, newCollectionObject);
            return newCollectionObject;
        }

        /// <summary>
        /// Adds the default namespace.
        /// </summary>
        protected override void SetDefaultNamespaces()
        {
            // The mapper's own xml namespace is tied to the CLR namespace and assembly of
            // XmlMapperBase.
            AddNamespace(XmlMapperBase.DeserializerNamespace, typeof(XmlMapperBase).Namespace, typeof(XmlMapperBase).Assembly);
        }

        /// <summary>
        /// Returns the type of objects to be created as sub objects of the supplied parent
        /// </summary>
        /// <param name="context">The parsing context to get the type from.</param>
        /// <param name="instanceNode">The Xml node that represents the property.</param>
        /// <returns>The type from looking at the namespace, the node type qualifier, xsi:type attribute or some other way.</returns>
        public override Type GetType(IParsingContext context, XmlNode instanceNode)
        {
            // Resolution order is: the resolver stacks of the current context and then each parent
            // context, then the mapper-wide resolvers, then the base lookup. The first non-null
            // answer or skip request wins.
            Type clsType = null;

            // walk the context stack in ascending order
            IParsingContext ctx = context;
            while (ctx != null)
            {
                // get the resolver stack (lifo) from the context
                Stack<IClassResolver> resolvers = GetResolverStack(ctx);
                if (resolvers != null)
                {
                    // ask all the class resolvers to resolve the type
                    foreach (IClassResolver resolver in resolvers)
                    {
                        // reset input parameters
                        context.IgnoreNode = false;

                        // ask this resolver                        
                        clsType = resolver.ResolveType(context, instanceNode);

                        // check if the resolver wants the parser to ignore this node
                        if (context.IgnoreNode)
                        {
                            _log.Debug("Class resolver instructs to ignore node '{0}' from Xml namespace '{1}'.", instanceNode.LocalName, instanceNode.NamespaceURI);

                            // typeof(void) tells the callers to skip this node.
                            return typeof(void);
                        }

                        // see if a type was found
                        if (clsType != null)
                        {
                            _log.Debug("Resolved name '{0}' from Xml namespace '{1}' to type '{2}'.", instanceNode.LocalName, instanceNode.NamespaceURI, clsType);

                            return clsType;
                        }
                    }
                }

                ctx = ctx.ParentContext;
            }

            // ask all the class resolvers to resolve the type
            foreach (IClassResolver resolver in _classResolvers)
            {
                // reset input parameters
                context.IgnoreNode = false;

                // ask this resolver
                clsType = resolver.ResolveType(context, instanceNode);

                // check if the resolver wants the parser to ignore this node
                if (context.IgnoreNode)
                {
                    _log.Debug("Class resolver instructs to ignore node '{0}' from Xml namespace '{1}'.", instanceNode.LocalName, instanceNode.NamespaceURI);

                    return typeof(void);
                }

                // see if a type was found
                if (clsType != null)
                {
                    _log.Debug("Resolved name '{0}' from Xml namespace '{1}' to type '{2}'.", instanceNode.LocalName, instanceNode.NamespaceURI, clsType);

                    return clsType;
                }
            }

            // The base lookup covers the namespace mapping, the type qualifier and xsi:type.
            return base.GetType(context, instanceNode);
        }

        /// <summary>
        /// Adds the class resolvers.
        /// </summary>
        /// <param name="instance">The object.</param>
        /// <param name="context">The parent parsing context.</param>
        private void AddClassResolvers(object instance, IParsingContext context)
        {
            IClassResolver clsResolver;

            // see if the instance implements IClassResolver
            clsResolver = instance as IClassResolver;
            if (clsResolver != null)
            {
                AddClassResolver(context, clsResolver);
            }

            // see if the instance implements IClassResolverProvider
            IClassResolverProvider clsResolverProvider = instance as IClassResolverProvider;
            if (clsResolverProvider != null)
            {
                clsResolver = clsResolverProvider.ProvideClassResolver(context);
                if (clsResolver != null)
                {
                    AddClassResolver(context, clsResolver);
                }
            }

            // find attributes on the type of this instance
            object[] attributes = instance.GetType().GetCustomAttributes(typeof(ClassResolverAttribute), true);
            foreach (object attribute in attributes)
            {
                ClassResolverAttribute clsa = (ClassResolverAttribute)attribute;

                // Each attribute creates a new resolver, so its type needs a public parameterless
                // constructor. A type that does not implement IClassResolver causes an
                // InvalidCastException.
                clsResolver = (IClassResolver)Activator.CreateInstance(clsa.ResolverType);
                AddClassResolver(context, clsResolver);
            }

            // find attributes on the type of this instance
            attributes = instance.GetType().GetCustomAttributes(typeof(ClassResolverProviderAttribute), true);
            foreach (object attribute in attributes)
            {
                ClassResolverProviderAttribute clspa = (ClassResolverProviderAttribute)attribute;

                clsResolverProvider = (IClassResolverProvider)Activator.CreateInstance(clspa.ProviderType);

                // A provider may return null to contribute nothing.
                clsResolver = clsResolverProvider.ProvideClassResolver(context);
                if (clsResolver != null)
                {
                    AddClassResolver(context, clsResolver);
                }
            }
        }

        /// <summary>
        /// Adds the class resolvers.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <param name="context">The parent parsing context.</param>
        private void AddClassResolvers(IDataMember member, IParsingContext context)
        {
            IClassResolver clsResolver;

            // find attributes on the type of this instance
            object[] attributes = member.GetAttributes(typeof(ClassResolverAttribute), true);
            foreach (object attribute in attributes)
            {
                ClassResolverAttribute clsa = (ClassResolverAttribute)attribute;

                clsResolver = (IClassResolver)Activator.CreateInstance(clsa.ResolverType);
                AddClassResolver(context, clsResolver);
            }

            // find attributes on the type of this instance
            attributes = member.GetAttributes(typeof(ClassResolverProviderAttribute), true);
            foreach (object attribute in attributes)
            {
                ClassResolverProviderAttribute clspa = (ClassResolverProviderAttribute)attribute;

                IClassResolverProvider clsResolverProvider = (IClassResolverProvider)Activator.CreateInstance(clspa.ProviderType);
                clsResolver = clsResolverProvider.ProvideClassResolver(context);
                if (clsResolver != null)
                {
                    AddClassResolver(context, clsResolver);
                }
            }
        }

        /// <summary>
        /// Finds the matching collection myDataMember.
        /// </summary>
        /// <param name="typeToSearchThrough">Type containing the collection data members.</param>
        /// <param name="itemType">The item type.</param>
        /// <returns>The myDataMember or <see langword="null"/>.</returns>
        private static IDataMember FindMatchingCollectionMember(Type typeToSearchThrough, Type itemType)
        {
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;
            PropertyInfo foundProperty = null;
            foreach (PropertyInfo property in typeToSearchThrough.GetProperties(bindingFlags))
            {
                if (IsCollection(property.PropertyType, itemType))
                {
                    if (foundProperty != null)
                    {
                        // With two matching properties, the fields are never consulted.
                        return null;
                    }

                    foundProperty = property;
                }
            }

            if (foundProperty != null)
            {
                return new PropertyDataMember(foundProperty);
            }

            FieldInfo foundField = null;
            foreach (FieldInfo field in typeToSearchThrough.GetFields(bindingFlags))
            {
                if (IsCollection(field.FieldType, itemType))
                {
                    if (foundField != null)
                    {
                        return null;
                    }

                    foundField = field;
                }
            }

            if (foundField != null)
            {
                return new FieldDataMember(foundField);
            }

            return null;
        }

        /// <summary>
        /// Creates the collection object that should be added to the object.
        /// </summary>
        /// <param name="baseType">The type to base the new collection object on.</param>
        /// <param name="parameterType">The type of the elements that can be added to the collection.</param>
        /// <returns>The new collection or <see langword="null"/> if none could be created.</returns>
        private static object CreateCollectionObject(Type baseType, Type parameterType)
        {
            // Only create List<T>
            Type collectionType = typeof(List<>).MakeGenericType(new Type[] { parameterType });

            if (!baseType.IsAssignableFrom(collectionType))
            {
                return null;
            }

            return Activator.CreateInstance(collectionType);
        }

        /// <summary>
        /// Gets the type of the objects a collecion type can receive. Or in other words: the itemtype.
        /// </summary>
        /// <param name="typeToSearchThrough">the collection item type.</param>
        /// <returns>The type if the collection is "wellknown" or <see langword="null"/>.</returns>
        private static Type GetCollectionItemType(Type typeToSearchThrough)
        {
            if (!IsCollection(typeToSearchThrough))
            {
                return null;
            }

            MethodInfo addMethod = GetCollectionAddMethod(typeToSearchThrough);
            if (addMethod == null)
            {
                return null;
            }

            ParameterInfo[] addParameters = addMethod.GetParameters();
            if (addParameters.Length != 1)
            {
                return null;
            }

            if (IsInstantiable(addParameters[0].ParameterType))
            {
                return addParameters[0].ParameterType;
            }

            return null;
        }

        /// <summary>
        /// Finds the add method on a collection.
        /// </summary>
        /// <param name="collectionType">The type of the collection.</param>
        /// <returns>The add method of the collection or <see langword="null"/>.</returns>
        private static MethodInfo GetCollectionAddMethod(Type collectionType)
        {
            // GetMethod throws AmbiguousMatchException when the type has several public overloads
            // of Add.
            MethodInfo addMethod = collectionType.GetMethod("Add");

            // Interface types do not report inherited members, so for an interface the base
            // interfaces are searched, and the first one that has an Add is used.
            if (addMethod == null && collectionType.IsInterface)
            {
                Type[] interfaces = collectionType.GetInterfaces();
                foreach (Type iface in interfaces)
                {
                    addMethod = iface.GetMethod("Add");
                    if (addMethod != null)
                    {
                        break;
                    }
                }
            }

            return addMethod;
        }

        /// <summary>
        /// Gets the resolverstack of this context.
        /// </summary>
        /// <param name="context">The context to retrieve the stack from.</param>
        /// <returns>The resolver stack or <see langword="null"/>.</returns>
        private static Stack<IClassResolver> GetResolverStack(IParsingContext context)
        {
            object customObject;
            // The stack is stored in the context's CustomInfo with typeof(IClassResolver) as the
            // key, which is the same key AddClassResolver uses.
            if (context.CustomInfo.TryGetValue(typeof(IClassResolver), out customObject))
            {
                return customObject as Stack<IClassResolver>;
            }

            return null;
        }

        /// <summary>
        /// Determines whether the specified type is instantiable.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// 	<see langword="true"/> if the specified type is instantiable; otherwise, <see langword="false"/>.
        /// </returns>
        private static bool IsInstantiable(Type type)
        {
            if (type.IsAbstract)
            {
                return false;
            }

            if (type.IsInterface)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fill the datamemberValue with the attributes and text contained in the supplied node.
        /// </summary>
        /// <param name="objectContext">The Parent parsing context.</param>
        /// <param name="dataMember">The data member.</param>
        /// <param name="value">The data member value.</param>
        /// <param name="childNode">The Xml node that represents the property.</param>
        private void FillDataMemberValue(IParsingContext objectContext, IDataMember dataMember, object value, XmlElement childNode)
        {
            IParsingContext newCtx;

            Type valueType = value.GetType();
            // The && binds tighter than the ||, so this branch is taken for value types, or for
            // elements that hold only text and have no attributes. In either case a new value is
            // created and assigned, because value types are copied and text replaces the whole
            // value.
            if (valueType.IsValueType || IsTextContent(childNode) && childNode.Attributes.Count == 0)
            {
                if (!dataMember.CanWrite)
                {
                    // A read-only member may be replaced by the override, and when that yields
                    // null the node is dropped.
                    dataMember = OnPropertyNotWritable(objectContext, dataMember);
                }

                if (dataMember == null)
                {
                    return;
                }

                value = CreateObject(childNode, objectContext, null, out newCtx, valueType);
                dataMember.SetValue(objectContext.RelatedObject, value);
                return;
            }

            // for now, dont worry about return values on reference types
            value = CreateObject(childNode, objectContext, value, out newCtx, valueType);
        }

        /// <summary>
        /// Create new datamemberValue on the basis of the supplied node.
        /// </summary>
        /// <param name="objectContext">The Parent parsing context.</param>
        /// <param name="dataMember">The data member.</param>
        /// <param name="childNode">The Xml node that represents the property.</param>
        private void CreateNewDataMemberValue(IParsingContext objectContext, IDataMember dataMember, XmlElement childNode)
        {
            if (!dataMember.CanWrite)
            {
                dataMember = OnPropertyNotWritable(objectContext, dataMember);
            }

            if (dataMember == null)
            {
                return;
            }

            IParsingContext newCtx;

            Type dataMemberValueType = GetType(objectContext, childNode);

            // a class resolver instructed to ignore this node
            if (dataMemberValueType == typeof(void))
            {
                // The skip request is passed up to the parent context.
                objectContext.IgnoreNode = true;
                return;
            }

            if (dataMemberValueType == null)
            {
                dataMemberValueType = dataMember.DataMemberType;
            }

            object dataMemberValue;
            if (IsInstantiable(dataMemberValueType))
            {
                dataMemberValue = CreateObject(childNode, objectContext, null, out newCtx, dataMemberValueType);
            }
            else if (IsCollection(dataMemberValueType))
            {
                // An abstract or interface collection type gets a List<T> when possible, and that
                // path also assigns the value.
                dataMemberValue = OnCollectionPropertyNull(objectContext, dataMember);
            }
            else
            {
                // bail out with information about the node and the xml namespace it resides in
                throw new XmlMapperException(Res.String["TypeResolver.Error.NoTypeFound", childNode.LocalName, childNode.NamespaceURI]);
            }

            // A null result leaves the member untouched.
            if (dataMemberValue != null)
            {
                dataMember.SetValue(objectContext.RelatedObject, dataMemberValue);
            }
        }

        /// <summary>
        /// Creates the collection datamemberValue and place into collection.
        /// </summary>
        /// <param name="objectContext">The Parent parsing context.</param>
        /// <param name="childNode">The Xml node that represents the property.</param>
        /// <param name="parentType">The type of the parent to <paramref name="childNode"/>.</param>
        /// <param name="collectionItemType">The collection item myDataMember type.</param>
        private void CreateCollectionItemAndPlaceIntoCollection(IParsingContext objectContext, XmlElement childNode, Type parentType, Type collectionItemType)
        {
            _log.Debug("Parent object type '{0}' is a collection of '{1}' and the child node '{2}' will be deserialized as the object of type '{1}' and placed into the collection.", parentType.Name, collectionItemType.Name, childNode.Name);

            MethodInfo collectionAddMethod = GetCollectionAddMethod(parentType);

            IParsingContext newCtx;
            object dataMemberValue = CreateObject(childNode, objectContext, null, out newCtx, collectionItemType);
            if (dataMemberValue != null)
            {
                collectionAddMethod.Invoke(objectContext.RelatedObject, new object[] { dataMemberValue });
            }
        }

        /// <summary>
        /// Tries to find matching collection and if succeeds
        /// places child node into collection.
        /// </summary>
        /// <param name="objectContext">The Parent parsing context.</param>
        /// <param name="childNode">The child node.</param>
        private void TryToFindCollectionAndPlaceItemIntoCollection(IParsingContext objectContext, XmlElement childNode)
        {
            // Throws NoDataMemberException when no target can be found for the node.
            IDataMember memberCollection;

            Type subNodeType = GetType(objectContext, childNode);

            if (subNodeType != null)
            {
                _log.Debug("Child node '{0}' can be resolved to type '{1}'.", childNode.Name, subNodeType);

                memberCollection = FindMatchingCollectionMember(objectContext.RelatedObject.GetType(), subNodeType);
            }
            else if (IsTextContent(childNode))
            {
                _log.Debug("Child node '{0}' can not be resolved to type but it is a simple node so we will try find a text collection.", childNode.Name);

                memberCollection = FindMatchingCollectionMember(objectContext.RelatedObject.GetType(), typeof(string));
            }
            else
            {
                throw new NoDataMemberException(Res.String["XmlMapper.Error.NoPropertyFound", GetNodeInformation(childNode, null), objectContext.RelatedObject.GetType(), subNodeType]);
            }

            if (memberCollection != null)
            {
                // Resolvers declared on the chosen collection member apply to items that come
                // after it.
                AddClassResolvers(memberCollection, objectContext);

                if (subNodeType != null)
                {
                    _log.Debug("Instance of type '{0}' will be parsed and placed in parents collection property '{1}'.", subNodeType, memberCollection.Name);

                    ParseElementIntoCollection(objectContext, memberCollection, childNode);
                }
                else
                {
                    _log.Debug("Inner text of child node '{0}' will be placed in parents collection property '{1}' as String.", childNode.Name, memberCollection.Name);

                    AddObjectToCollection(objectContext, memberCollection, childNode.InnerText);
                }
            }
            else
            {
                // When no member matches, the object itself is used as the collection if it can
                // hold the resolved type.
                if (subNodeType != null && IsCollection(objectContext.RelatedObject.GetType(), subNodeType))
                {
                    ParseElementIntoCollection(objectContext, objectContext.RelatedObject, childNode);
                }
                else
                {
                    throw new NoDataMemberException(Res.String["XmlMapper.Error.NoPropertyFound", GetNodeInformation(childNode, null), objectContext.RelatedObject.GetType(), subNodeType]);
                }
            }
        }

        /// <summary>
        /// Add the supplied class resolver to the class resolver stack.
        /// </summary>
        /// <param name="context">The context to get the resolver stack from.</param>
        /// <param name="clsr">The class resolver.</param>
        public void AddClassResolver(IParsingContext context, IClassResolver clsr)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (clsr == null)
            {
                throw new ArgumentNullException("clsr");
            }

            object customObject;
            Stack<IClassResolver> resolvers;

            // there exists no stack, create one
            if (!context.CustomInfo.TryGetValue(typeof(IClassResolver), out customObject))
            {
                resolvers = new Stack<IClassResolver>();
                context.CustomInfo[typeof(IClassResolver)] = resolvers;
            }
            else
            {
                // If the CustomInfo entry under this key holds something other than a resolver
                // stack, resolvers is null and the Push throws.
                resolvers = customObject as Stack<IClassResolver>;
            }

            // add the resolver to the stack
            resolvers.Push(clsr);

            if (_log.IsDebugEnabled)
            {
                _log.Debug("Added resolver '{0}' during parsing of node '{1}' .", clsr.GetType().ToString(), GetNodeInformation(context.RelatedXmlElement));
            }
        }

        /// <summary>
        /// Add the supplied class resolver to the class resolver stack.
        /// </summary>
        /// <param name="clsr">The class resolver.</param>
        public void AddClassResolver(IClassResolver clsr)
        {
            if (clsr == null)
            {
                throw new ArgumentNullException("clsr");
            }

            // add the resolver to the stack
            _classResolvers.Push(clsr);

            if (_log.IsDebugEnabled)
            {
                _log.Debug("Added resolver '{0}'.", clsr.GetType().ToString());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all xml attributes must be mapped to a declared property.
        /// </summary>
        public bool MustMapAllAttrs
        {
            get
            {
                return _mustMapAllAttributes;
            }

            set
            {
                if (_mustMapAllAttributes != value)
                {
                    _log.Debug("MustMapAllAttrs has been set to {0}.", value);

                    _mustMapAllAttributes = value;
                }
            }
        }

        /// <summary>
        /// Processes the supplied xml document into the supplied existing object.
        /// </summary>
        /// <param name="doc">The xml document.</param>
        /// <param name="nodeFilter">The xmlnode filter.</param>
        /// <param name="existingObj">An optional existing object instance.</param>
        /// <returns>The object.</returns>
        public object ProcessXmlDoc(XmlDocument doc, INodeFilter nodeFilter, object existingObj)
        {
            // The filter is added to NodeFilters and stays there for later calls on this mapper.
            if (nodeFilter != null)
            {
                NodeFilters.Add(nodeFilter);
            }

            IParsingContext ctx = null;

            return CreateObject(doc, existingObj, out ctx);
        }

        /// <summary>
        /// Creates an instance from the supplied xml document.
        /// </summary>
        /// <param name="doc">The xml document.</param>
        /// <returns>The object.</returns>
        public object ProcessXmlDoc(XmlDocument doc)
        {
            IParsingContext ctx = null;
            return CreateObject(doc, null, out ctx);
        }

        /// <summary>
        /// Creates an instance from the supplied xml node.
        /// </summary>
        /// <param name="node">The xml node.</param>
        /// <returns>The object.</returns>
        public object ReadNode(XmlNode node)
        {
            XmlElement el = node as XmlElement;
            // Only elements can be mapped. Documents and other node kinds are rejected.
            if (el == null)
            {
                throw new ArgumentException(Valvavel.Core.v4.Properties.Resources.NodeMustBeOfTypeXmlElementDescription);
            }

            IParsingContext ctx = null;
            return CreateObject(el, null, null, out ctx);
        }
    }
}

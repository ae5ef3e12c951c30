/*
 * Collects components and extender-provider property assignments from Lux markup, then applies
 * those assignments once a top-level object has been deserialized. OnRegistered stores the
 * deserializer and subscribes to its ObjectCreated event, so it must run before ProcessNode.
 * ProcessNode creates the children of Components elements, keeping each IComponent, and turns
 * ProvideProperty elements into ProvideProperty objects tied to the enclosing provider. When
 * ObjectCreated fires for a context without a parent, the context tree is walked, each component's
 * ID is matched against stored targets, values are set by reflection, and every stored property
 * must end up applied.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Common.XmlMapper;
using System.Xml;
using System.ComponentModel;

namespace Valvavel.Core.Presentation.Lux
{
    public class ComponentNodeHandler : ICustomNodeHandler
    {
        /// <summary>
        /// Filled by ProcessComponentsNode in document order and exposed as-is through Components
        /// and DeserializedComponents.
        /// </summary>
        private List<IComponent> _components = new List<IComponent>();
        /// <summary>
        /// Pending assignments from ProvideProperty nodes; entries stay in the list after being
        /// applied, and CheckIfAllPropertiesAreApplied scans the whole list each time.
        /// </summary>
        private List<ProvideProperty> _extendedProperties = new List<ProvideProperty>();
        /// <summary>
        /// Set by OnRegistered and cleared by OnUnregistered; ProcessNode's helpers and SetProperty
        /// dereference it, so registration must come first.
        /// </summary>
        private IDeserializer _deserializer;

        public IList<IComponent> Components
        {
            get
            {
                return _components;
            }
        }

        /// <summary>
        /// Returns the same live list as Components, not a copy.
        /// </summary>
        public IList<IComponent> DeserializedComponents()
        {
            return this.Components;
        }

        public void ProcessNode(IParsingContext parsingContext, XmlElement node)
        {
            if (parsingContext == null)
            {
                throw new ArgumentNullException("parsingContext");
            }

            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Dispatch compares LocalName only, so the element's namespace does not choose the
            // branch; any other name throws.
            if (node.LocalName == "ProvideProperty")
            {
                ProcessPropertyNode(parsingContext, node);
            }
            else if (node.LocalName == "Components")
            {
                ProcessComponentsNode(parsingContext, node);
            }
            else
            {
                throw new ComponentHandlerException(Res.String["ComponentHandler.Error.InvalidNodeName", XmlMapperBase.GetNodeInformation(node)]);
            }
        }

        public void OnRegistered(IDeserializer deserializer)
        {
            if (deserializer == null)
            {
                throw new ArgumentNullException("deserializer");
            }

            _deserializer = deserializer;
            _deserializer.ObjectCreated += new EventHandler<ObjectCreatedEventArgs>(deserializer_ObjectCreated);
        }

        public void OnUnregistered(IDeserializer deserializer)
        {
            if (deserializer == null)
            {
                throw new ArgumentNullException("deserializer");
            }
            _deserializer = null;
            // Removing through a new delegate detaches the handler added in OnRegistered, because
            // delegates compare equal by target and method.
            deserializer.ObjectCreated -= new EventHandler<ObjectCreatedEventArgs>(deserializer_ObjectCreated);
        }

        private void ProcessComponentsNode(IParsingContext parsingContext, XmlElement node)
        {
            IParsingContext result;

            foreach (XmlNode xn in node.ChildNodes)
            {
                // Comment and whitespace children are skipped; every remaining child is cast to
                // XmlElement and created with this node's context, and results that are not
                // IComponent are dropped.
                if (xn.NodeType != XmlNodeType.Comment && xn.NodeType != XmlNodeType.Whitespace)
                {
                    IComponent c = _deserializer.CreateObject((XmlElement)xn, parsingContext, null, out result) as IComponent;
                    if (c != null)
                    {
                        _components.Add(c);
                    }
                }
            }
        }

        private void ProcessPropertyNode(IParsingContext parsingContext, XmlElement node)
        {
            // first, we need to verify if we are within a "provider" object.
            IExtenderProvider provider = parsingContext.RelatedObject as IExtenderProvider;
            // The enclosing object must be an IExtenderProvider, since it becomes pp.Provider and
            // later decides through CanExtend which components accept the value.
            if (provider == null)
            {
                throw new ComponentHandlerException(Res.String["ComponentHandler.Error.ExtendedPropertyOutOfProvider", XmlMapperBase.GetNodeInformation(node)]);
            }

            // we need to mimic the current "node" so the packing library can find the correct
            // handler for it.
            XmlElement mimicNode = node.OwnerDocument.CreateElement(node.LocalName, LuxDeserializer.DefaultNamespace);

            // cloning attributes and subnodes to the mimics.
            foreach (XmlAttribute xa in node.Attributes)
            {
                mimicNode.Attributes.Append(xa.CloneNode(true) as XmlAttribute);
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                mimicNode.AppendChild(child.CloneNode(true));
            }

            // after cloning the node we add it temporarily as a child of the provider "property" we are handling right now.
            // this way the packing library will use the correct namespace resolver for it.
            node.AppendChild(mimicNode);

            // Finally, we create the clone.
            IParsingContext parsingContext2;
            // The copy lives under LuxDeserializer.DefaultNamespace so the deserializer builds a
            // ProvideProperty from it; parsingContext2 is not used afterwards.
            ProvideProperty pp = _deserializer.CreateObject(mimicNode, parsingContext, null, out parsingContext2) as ProvideProperty;
            if (pp == null)
            {
                throw new ComponentHandlerException(Res.String["ComponentHandler.Error.CreateExtendedProperty", XmlMapperBase.GetNodeInformation(node)]);
            }

            // we need to cleanup our clone node (let the code make a good cleanup)
            node.RemoveChild(mimicNode);

            // Keeping the provider on the property lets ApplyProviders call CanExtend and
            // SetProperty on it later.
            pp.Provider = provider;

            _extendedProperties.Add(pp);
        }

        private void deserializer_ObjectCreated(object sender, ObjectCreatedEventArgs e)
        {
            IParsingContext pc = e.ParsingContext;
            // Only the outermost object's creation triggers application, so the whole context
            // tree, nested components included, exists before any ID is matched.
            if (pc.ParentContext != null)
            {
                return;
            }

            ApplyProviders(e.ParsingContext);
            // Runs after each top-level object; any stored property not applied by then throws.
            CheckIfAllPropertiesAreApplied();
        }

        private void ApplyProviders(IParsingContext topContext)
        {
            IComponent component = topContext.RelatedObject as IComponent;
            if (component != null)
            {
                // checking if we have extended properties that points 
                // to our component.
                string id = string.Empty;
                // Targets are matched by the ID attribute in LuxDeserializer.SpecialNamespace;
                // without that attribute id stays empty.
                XmlAttribute xa = topContext.RelatedXmlElement.Attributes["ID", LuxDeserializer.SpecialNamespace];
                if (xa != null)
                {
                    id = xa.Value;
                }

                // now we proceed with our verifications.
                foreach (ProvideProperty pp in _extendedProperties)
                {
                    // Several stored properties may target the same ID; each match is applied in
                    // list order, and a provider whose CanExtend refuses the component stops
                    // processing with an exception.
                    if (pp.TargetControl == id)
                    {
                        // we found our target control. Check it we can set the property.
                        if (pp.Provider.CanExtend(component))
                        {
                            SetProperty(pp.Provider, component, pp.Name, pp.Value);
                            pp.Applied = true;
                        }
                        else
                        {
                            throw new ComponentHandlerException(Res.String["ComponentHandler.Error.CanNotExtend", XmlMapperBase.GetNodeInformation(topContext.RelatedXmlElement), pp.Provider.GetType(), topContext.RelatedObject.GetType()]);
                        }
                    }
                }
            }

            // Recursing into every child context lets components nested at any depth be matched.
            foreach (ParsingContext pc in topContext.ChildContexts)
            {
                ApplyProviders(pc);
            }
        }

        private void CheckIfAllPropertiesAreApplied()
        {
            foreach (ProvideProperty pp in _extendedProperties)
            {
                if (pp.Applied == false)
                {
                    throw new ComponentHandlerException(Res.String["ComponentHandler.Error.UnappliedProperties", pp.Provider.GetType(), pp.TargetControl]);
                }
            }
        }

        private void SetProperty(IExtenderProvider provider, IComponent extendedComponent, string propertyName, string propertyValue)
        {
            // The provider type, inherited attributes included, must carry a
            // ProvidePropertyAttribute whose PropertyName equals propertyName; with none at all,
            // or none matching, an exception is thrown.
            object[] cas = provider.GetType().GetCustomAttributes(typeof(ProvidePropertyAttribute), true);
            if (cas.Length == 0)
            {
                throw new ComponentHandlerException(Res.String["ComponentHandler.Error.IsNotExtenderProvider", provider.GetType().ToString(), propertyName]);
            }

            foreach (object ca in cas)
            {
                if (((ProvidePropertyAttribute)ca).PropertyName == propertyName)
                {
                    // Example: propertyName ToolTip looks up a public method named SetToolTip; its
                    // second parameter type selects the converter, the string is converted
                    // invariantly, and the component is passed as the first argument.
                    System.Reflection.MethodInfo setter = provider.GetType().GetMethod("Set" + propertyName);
                    if (setter == null)
                    {
                        throw new LuxDeserializerException(Res.String["ComponentHandler.Error.ExtenderProviderNoSetter", provider.GetType().ToString(), propertyName]);
                    }

                    // The setter must take at least two parameters, the component first and the
                    // value second.
                    System.Type setterType = setter.GetParameters()[1].ParameterType;
                    object value = _deserializer.TypeConverterProvider.GetTypeConverter(setterType).ConvertFromInvariantString(propertyValue);

                    setter.Invoke(provider, new object[] { extendedComponent, value });
                    return;
                }
            }

            // Reached only when the provider has such attributes but none names propertyName.
            throw new ComponentHandlerException(Res.String["ComponentHandler.Error.IsNotExtenderProvider", provider.GetType().ToString(), propertyName]);
        }
    }
}

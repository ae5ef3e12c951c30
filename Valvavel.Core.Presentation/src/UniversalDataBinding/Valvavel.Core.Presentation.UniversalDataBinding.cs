/*
 * Turns a per-component descriptor string such as "Text=Order.Customer.Name;Click=Save" into
 * Windows Forms data bindings and event-to-action wiring. ComponentBindingEntry splits the
 * descriptor into property bindings, event actions and dotted sub-property bindings. On rebind it
 * resolves each binding path against an IBindingDictionary through BindingDictionaryWrapper. That
 * wrapper finds the longest registered key prefix and walks the remaining names by reflection. The
 * entry then creates NodeBinding objects, extender bindings, or proxy controls added to the parent
 * form. Call PerformReBinding before PerformUpdateBinding, since custom bindings exist only after
 * a rebind, and call Dispose last, because every public member then throws
 * ObjectDisposedException.
 */
namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using System;

    /// <summary>
    /// Adapts an IBindingDictionary for lookups whose key may run past a registered entry into
    /// property names of that entry's source. It holds no state besides the dictionary, and
    /// ComponentBindingEntry creates a fresh wrapper for each lookup it makes.
    /// </summary>
    internal class BindingDictionaryWrapper
    {
        private IBindingDictionary _bindingDictionary;

        protected BindingDictionaryWrapper(IBindingDictionary bindingDictionary)
        {
            _bindingDictionary = bindingDictionary;
        }

        /// <summary>
        /// The factory is the only way to get an instance outside a subclass. It does no checks, so
        /// a null dictionary only fails at the first lookup.
        /// </summary>
        public static BindingDictionaryWrapper CreateWrapper(IBindingDictionary bindingDictionary)
        {
            return new BindingDictionaryWrapper(bindingDictionary);
        }

        /// <summary>
        /// Exact-key lookup only: a missing key gives null, and a found binding returns its Source,
        /// which may itself be null.
        /// </summary>
        public object GetBindingObject(string bindingKey)
        {
            IBinding binding = null;
            if (!_bindingDictionary.TryGetValue(bindingKey, out binding))
            {
                return null;
            }
            return binding.Source;
        }

        /// <summary>
        /// Resolves a dotted key, returning the value reached or null when the key has no
        /// registered prefix or any property on the way is missing. For example, with only "Order"
        /// registered, "Order.Customer.Name" resolves to Source.Customer.Name.
        /// </summary>
        public object FindBindingObject(string bindingKey)
        {
            IBinding binding = null;
            string foundKey = FindIBinding(bindingKey, out binding);
            // When no prefix matched, foundKey is null as well, so returning here keeps the
            // Substring below from running on a null key.
            if (binding == null)
            {
                return null;
            }
            if (foundKey == bindingKey)
            {
                return binding.Source;
            }
            // Cuts off the matched key and its delimiter. With bindingKey "Order.Customer.Name"
            // (19 chars) and foundKey "Order" (5), this is Substring(6, 13), giving
            // "Customer.Name".
            string propertyPath = bindingKey.Substring(foundKey.Length + 1, bindingKey.Length - foundKey.Length - 1);
            return FindRealObject(binding.Source, propertyPath);
        }

        /// <summary>
        /// Walks the path one property name at a time using Type.GetProperty on the runtime type of
        /// each intermediate value. A null source or an unknown name at any step ends the walk with
        /// null.
        /// </summary>
        private object FindRealObject(object source, string propertyPath)
        {
            if (source == null)
            {
                return null;
            }
            // Only the first delimiter matters here: the head is read on this object and the rest
            // is handed to the recursive call on the head's value.
            int delimiterIndex = propertyPath.IndexOf(ComponentBindingEntry.PropertyDelimenter);
            if (delimiterIndex == -1)
            {
                PropertyInfo property = source.GetType().GetProperty(propertyPath);
                if (property == null)
                {
                    return null;
                }
                return property.GetValue(source, null);
            }
            string firstName = propertyPath.Substring(0, delimiterIndex);
            string restPath = propertyPath.Substring(delimiterIndex + 1, propertyPath.Length - delimiterIndex - 1);
            PropertyInfo firstProperty = source.GetType().GetProperty(firstName);
            if (firstProperty != null)
            {
                return FindRealObject(firstProperty.GetValue(source, null), restPath);
            }
            return null;
        }

        /// <summary>
        /// Tries the full key, then drops the last segment and retries. For "A.B.C" it tries
        /// "A.B.C", then "A.B", then "A", so the longest registered prefix wins. It returns the
        /// matching key with its binding, or null with a null binding when even the first segment
        /// is not registered.
        /// </summary>
        private string FindIBinding(string bindingKey, out IBinding binding)
        {
            if (_bindingDictionary.TryGetValue(bindingKey, out binding))
            {
                return bindingKey;
            }
            int delimiterIndex = bindingKey.LastIndexOf(ComponentBindingEntry.PropertyDelimenter);
            if (delimiterIndex == -1)
            {
                binding = null;
                return null;
            }
            string parentKey = bindingKey.Substring(0, delimiterIndex);
            return FindIBinding(parentKey, out binding);
        }
    }

    /// <summary>
    /// Owns every binding and action created for one component from its descriptor string. Parsed
    /// lists are rebuilt only when the descriptor is set, while the binding dictionaries are
    /// rebuilt by PerformReBinding and emptied by Dispose.
    /// </summary>
    public class ComponentBindingEntry : IDisposable
    {
        private System.ComponentModel.Component _component;
        private string _luxDataBindingValue;
        /// <summary>
        /// Parsed descriptor pairs, each stored as (key, value) exactly as written: property or
        /// extender key to binding path, event name to action name, and dotted key to binding path.
        /// </summary>
        private IList<KeyValuePair<string, string>> _bindingKeyValueList, _eventsKeyValueList, _bindingSubPropertiesKeyValueList;
        private ComponentActionState _stateDescriptor;
        private static char _keyValueDelimenter = '=';
        private static char _bindingEntryDelimenter = ';';
        /// <summary>
        /// Extender bindings keyed by component property name; PerformUpdateBinding refreshes
        /// through these instead of copying by reflection.
        /// </summary>
        private IDictionary<string, PropertyExtenderBinding> _customBindings;
        /// <summary>
        /// Proxy controls for non-Control components, keyed by property name and reused across
        /// rebinds.
        /// </summary>
        private IDictionary<string, ComponentBindingWrapper> _componentBindings;
        /// <summary>
        /// Proxy controls for dotted sub-properties of a Control; they are reused across rebinds
        /// and disposed in Dispose.
        /// </summary>
        private IDictionary<string, ControlBindingSubPropertyWrapper> _controlSubPropertyBindings;
        private IDictionary<string, ComponentBindingSubPropertyWrapper> _componentSubPropertyBindings;
        private IPropertyExtendersContainer _propertyExtendersContainer;
        private static char _propertyDelimenter = '.';
        /// <summary>
        /// Every NodeBinding this entry creates, whether for controls, components or
        /// sub-properties, so that a full rebind or Dispose can dispose them all together.
        /// </summary>
        private IList<NodeBinding> _componentNodeBinding;
        /// <summary>
        /// Index of the control NodeBindings by property name, which lets a single-binding rebind
        /// replace just one of them.
        /// </summary>
        private IDictionary<string, NodeBinding> _controlNodeBindings;
        private bool _disposed;
        private BindingActionTool _bindingActionTool;

        /// <summary>
        /// Pairs of target property (or extender key) and binding path, for example ("Text",
        /// "Order.Customer.Name").
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> BindingProperties { get { return _bindingKeyValueList; } }

        /// <summary>
        /// Pairs of event name and action name, for example ("Click", "Save").
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> ActionProperties { get { return _eventsKeyValueList; } }

        public IList<KeyValuePair<string, string>> BindingSubPropertiesList { get { return _bindingSubPropertiesKeyValueList; } }

        /// <summary>
        /// The three delimiters of the descriptor grammar: '=' between key and value, ';' between
        /// entries, and '.' between names in a path.
        /// </summary>
        public static char KeyValueDelimenter { get { return _keyValueDelimenter; } }

        public static char BindingEntryDelimenter { get { return _bindingEntryDelimenter; } }

        public static char PropertyDelimenter { get { return _propertyDelimenter; } }

        /// <summary>
        /// Parses the descriptor before the binding dictionaries exist, which works because parsing
        /// touches only the lists, the component and the extender container. A non-empty descriptor
        /// with a key unknown to the container calls GetType on the component, so the component
        /// must be non-null in that case.
        /// </summary>
        public ComponentBindingEntry(System.ComponentModel.Component component, string bindingDescriptor, IPropertyExtendersContainer propertyExtendersContainer)
        {
            _component = component;
            _luxDataBindingValue = bindingDescriptor;
            _stateDescriptor = new ComponentActionState();
            _propertyExtendersContainer = propertyExtendersContainer;
            _bindingKeyValueList = new List<KeyValuePair<string, string>>();
            _eventsKeyValueList = new List<KeyValuePair<string, string>>();
            _bindingSubPropertiesKeyValueList = new List<KeyValuePair<string, string>>();
            ParseLuxBindingProperty();
            _customBindings = new Dictionary<string, PropertyExtenderBinding>();
            _componentBindings = new Dictionary<string, ComponentBindingWrapper>();
            _controlSubPropertyBindings = new Dictionary<string, ControlBindingSubPropertyWrapper>();
            _componentSubPropertyBindings = new Dictionary<string, ComponentBindingSubPropertyWrapper>();
            _componentNodeBinding = new List<NodeBinding>();
            _controlNodeBindings = new Dictionary<string, NodeBinding>();
            _bindingActionTool = new BindingActionTool();
        }

        /// <summary>
        /// Splits on ';' and then on '='. Keys known to the extender container go straight to the
        /// binding list; other keys are sorted by reflection into properties or events, and any
        /// dotted key is also recorded as a sub-property.
        /// </summary>
        private void ParseLuxBindingProperty()
        {
            // A null or empty descriptor leaves the three lists as they were; on a fresh entry
            // they stay empty.
            if (_luxDataBindingValue == null || _luxDataBindingValue.Length == 0)
            {
                return;
            }
            string[] entries = _luxDataBindingValue.Split(new char[] { BindingEntryDelimenter });
            // Fresh lists replace the old ones, so a reparse drops every earlier entry instead of
            // appending to it.
            _bindingKeyValueList = new List<KeyValuePair<string, string>>(entries.Length);
            _eventsKeyValueList = new List<KeyValuePair<string, string>>(entries.Length);
            _bindingSubPropertiesKeyValueList = new List<KeyValuePair<string, string>>(entries.Length);
            for (int i = 0; i < entries.Length; i++)
            {
                string entry = entries[i].Trim();
                // Skips blank pieces, such as the one left after a trailing ';' or between ";;".
                if (entry.Length == 0)
                {
                    continue;
                }
                string[] keyValue = entry.Split(new char[] { KeyValueDelimenter });
                // An entry without exactly one '=' ends parsing here: entries read before it stay
                // in the lists and all later entries are dropped.
                if (keyValue.Length != 2)
                {
                    return;
                }
                string key = keyValue[0];
                string value = keyValue[1];
                KeyValuePair<string, string> pair = new KeyValuePair<string, string>(key, value);
                // Extender keys are checked first, so they count as bindings even when the
                // component has an event or property of the same name.
                if (_propertyExtendersContainer != null && _propertyExtendersContainer.Contains(key))
                {
                    _bindingKeyValueList.Add(pair);
                    continue;
                }
                PropertyInfo property = _component.GetType().GetProperty(key);
                EventInfo eventInfo = _component.GetType().GetEvent(key);
                // A property match is tested before an event match, so a name that is both is
                // treated as a binding only.
                if (property != null)
                {
                    _bindingKeyValueList.Add(pair);
                }
                else if (eventInfo != null)
                {
                    _eventsKeyValueList.Add(pair);
                }
                // This test is independent of the branch above. A dotted key matches no plain
                // property or event name through GetProperty or GetEvent, so it usually ends up
                // only in the sub-property list.
                if (key.Contains("."))
                {
                    _bindingSubPropertiesKeyValueList.Add(pair);
                }
            }
        }

        /// <summary>
        /// Rebuilds the action state from scratch and groups events under their action name.
        /// "Click=Save;DoubleClick=Save" yields one ActionEvents "Save" holding two events, with
        /// one AddBindingAction call for each event.
        /// </summary>
        public void PerformActionAssign(IBindingRuntime bindingRuntime)
        {
            CheckIfObjectIsDisposed();
            StateDescriptor.ClearActionEvents();
            foreach (KeyValuePair<string, string> action in ActionProperties)
            {
                string actionName = action.Value;
                string eventName = action.Key;
                ActionEvents actionEvents = StateDescriptor.GetActionEvents(actionName);
                if (actionEvents == null)
                {
                    actionEvents = new ActionEvents(actionName);
                    StateDescriptor.SetActionEvents(actionEvents);
                }
                // A repeated event for the same action is skipped, so the tool is not asked to
                // wire it twice.
                if (!actionEvents.ContainsEvent(eventName))
                {
                    _bindingActionTool.AddBindingAction(bindingRuntime, _component, eventName, actionName);
                    actionEvents.BindingActionTool = _bindingActionTool;
                    actionEvents.AddEvent(eventName);
                }
            }
        }

        public void RemoveActionAssign()
        {
            CheckIfObjectIsDisposed();
            StateDescriptor.ClearActionEvents();
        }

        /// <summary>
        /// Drops the last segment: "Order.Customer.Name" gives "Order.Customer", while a single
        /// segment such as "Order" comes back unchanged.
        /// </summary>
        private static string GetDictionaryKey(string bindingSpec)
        {
            string[] parts = bindingSpec.Split(new char[] { PropertyDelimenter });
            if (parts.Length == 1)
            {
                return parts[0];
            }
            return bindingSpec.Substring(0, bindingSpec.Length - parts[parts.Length - 1].Length - 1);
        }

        /// <summary>
        /// Returns the last segment, for example "Name" from "Order.Customer.Name".
        /// </summary>
        private static string GetPropertyName(string bindingSpec)
        {
            string[] parts = bindingSpec.Split(new char[] { PropertyDelimenter });
            return parts[parts.Length - 1];
        }

        /// <summary>
        /// Drops the first segment: "Order.Customer.Name" gives "Customer.Name". A single segment
        /// such as "Order" is returned as is, and null or empty gives an empty string.
        /// </summary>
        private static string GetBindingPropertyPath(string bindingSpec)
        {
            if (string.IsNullOrEmpty(bindingSpec))
            {
                return string.Empty;
            }
            string[] parts = bindingSpec.Split(new char[] { PropertyDelimenter });
            string path = "";
            if (parts.Length == 1)
            {
                return parts[0];
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 1; i < parts.Length; i++)
            {
                builder.Append(parts[i]);
                builder.Append(".");
            }
            path = builder.ToString();
            return path.Substring(0, path.Length - 1);
        }

        /// <summary>
        /// Returns the first segment, for example "Order"; this is the key whose object becomes the
        /// root of a NodeBinding path.
        /// </summary>
        private static string GetParentBindingObjectName(string bindingSpec)
        {
            return bindingSpec.Split(new char[] { PropertyDelimenter })[0];
        }

        private static string GetBindingParentObjectName(string bindingSpec)
        {
            if (string.IsNullOrEmpty(bindingSpec))
            {
                return string.Empty;
            }
            return bindingSpec.Split(new char[] { PropertyDelimenter })[0];
        }

        /// <summary>
        /// Sets a property by reflection on the runtime type of the component. It throws
        /// ArgumentNullException for a null component, and the named property must exist on that
        /// type.
        /// </summary>
        private static void BindingPropertyByValue(System.ComponentModel.Component c, string propertyName, object value)
        {
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }
            c.GetType().GetProperty(propertyName).SetValue(c, value, null);
        }

        /// <summary>
        /// Rebinds only the descriptor entry whose value equals bindingName exactly. For a
        /// component that is not a Control, this overload does nothing after the lookup.
        /// </summary>
        public void PerformReBinding(IBindingDictionary bindingDictionary, Dictionary<string, System.ComponentModel.Component> serviceComponents, string bindingName)
        {
            CheckIfObjectIsDisposed();
            string propertyName = FindPropertyNameByBindingName(bindingName);
            if (propertyName == null)
            {
                return;
            }
            string dictionaryKey = GetDictionaryKey(bindingName);
            Control control = _component as Control;
            string bindingPropertyName = GetPropertyName(bindingName);
            string bindingPropertyPath = GetBindingPropertyPath(bindingName);
            BindingDictionaryWrapper wrapper = BindingDictionaryWrapper.CreateWrapper(bindingDictionary);
            // For "Order.Customer.Name" this resolves "Order", the object that the path
            // "Customer.Name" is bound under.
            object bindingParentObject = wrapper.FindBindingObject(GetParentBindingObjectName(bindingName));
            // serviceComponents is keyed by component property name; a match means the property is
            // provided by an extender, and that extender gets the object for the key without its
            // last segment.
            if (control != null && serviceComponents.ContainsKey(propertyName))
            {
                PerformReBindingViaIPropertyExtender(control, serviceComponents[propertyName] as IExtenderProvider, wrapper.FindBindingObject(dictionaryKey), propertyName, bindingPropertyName);
                return;
            }
            if (control != null)
            {
                PerformReBindingForControl(control, propertyName, bindingPropertyPath, bindingParentObject);
            }
        }

        /// <summary>
        /// Full rebind: tears down every custom binding and every NodeBinding, then rebuilds them
        /// from BindingProperties and finally from the sub-property list. Proxy wrappers in the
        /// dictionaries are kept and reused.
        /// </summary>
        public void PerformReBinding(IBindingDictionary bindingDictionary, Dictionary<string, System.ComponentModel.Component> serviceComponents)
        {
            CheckIfObjectIsDisposed();
            _customBindings.Clear();
            // Sub-property NodeBindings live in this list too, so they are disposed here as well
            // and recreated by PerformBindingSubProperties at the end.
            foreach (NodeBinding oldBinding in _componentNodeBinding)
            {
                oldBinding.Dispose();
            }
            _componentNodeBinding.Clear();
            _controlNodeBindings.Clear();
            foreach (KeyValuePair<string, string> bindingProperty in BindingProperties)
            {
                // For the value "Order.Customer.Name", bindingObject is the object at
                // "Order.Customer", bindingPropertyName is "Name", the path is "Customer.Name" and
                // the parent object is "Order".
                string dictionaryKey = GetDictionaryKey(bindingProperty.Value);
                BindingDictionaryWrapper wrapper = BindingDictionaryWrapper.CreateWrapper(bindingDictionary);
                object bindingObject = wrapper.FindBindingObject(dictionaryKey);
                Control control = _component as Control;
                string bindingPropertyName = GetPropertyName(bindingProperty.Value);
                string propertyName = bindingProperty.Key;
                string bindingPropertyPath = GetBindingPropertyPath(bindingProperty.Value);
                string parentObjectName = GetParentBindingObjectName(bindingProperty.Value);
                object bindingParentObject = wrapper.FindBindingObject(parentObjectName);
                if (control != null && serviceComponents.ContainsKey(propertyName))
                {
                    PerformReBindingViaIPropertyExtender(control, serviceComponents[propertyName] as IExtenderProvider, bindingObject, propertyName, bindingPropertyName);
                    continue;
                }
                if (control != null)
                {
                    PerformReBindingForControl(control, propertyName, bindingPropertyPath, bindingParentObject);
                }
                else if (bindingObject != null)
                {
                    PerformReBindingForComponent(propertyName, bindingPropertyPath, bindingParentObject);
                }
            }
            // Runs after the main loop, so sub-property bindings are rebuilt even when no main
            // binding matched.
            PerformBindingSubProperties(bindingDictionary);
        }

        /// <summary>
        /// Builds one NodeBinding on a proxy's BindingSubProperty property for each dotted key. A
        /// Control gets a ControlBindingSubPropertyWrapper and any other component a
        /// ComponentBindingSubPropertyWrapper, and each proxy is placed in the parent form and
        /// hooked to its Paint event.
        /// </summary>
        private void PerformBindingSubProperties(IBindingDictionary bindingDictionary)
        {
            foreach (KeyValuePair<string, string> subProperty in BindingSubPropertiesList)
            {
                BindingDictionaryWrapper wrapper = BindingDictionaryWrapper.CreateWrapper(bindingDictionary);
                Control control = _component as Control;
                string propertyName = subProperty.Key;
                string bindingPropertyPath = GetBindingPropertyPath(subProperty.Value);
                string parentObjectName = GetParentBindingObjectName(subProperty.Value);
                object bindingParentObject = wrapper.FindBindingObject(parentObjectName);
                // Any exception is swallowed per entry, so one failing sub-property does not stop
                // the rest from binding.
                try
                {
                    if (control != null)
                    {
                        ControlBindingSubPropertyWrapper controlWrapper = null;
                        // An existing wrapper is taken out of the form and reused rather than
                        // replaced; the Add below puts it back.
                        if (_propertyExtendersContainer.ParentForm != null && _controlSubPropertyBindings.TryGetValue(propertyName, out controlWrapper))
                        {
                            _propertyExtendersContainer.ParentForm.Controls.Remove(controlWrapper);
                        }
                        if (controlWrapper == null)
                        {
                            controlWrapper = new ControlBindingSubPropertyWrapper(control, propertyName);
                        }
                        // The NodeBinding targets the wrapper's "BindingSubProperty" property
                        // instead of the dotted key, because the key cannot be read as a single
                        // property name.
                        NodeBinding nodeBinding = new NodeBinding(controlWrapper, "BindingSubProperty", bindingPropertyPath, bindingParentObject);
                        _componentNodeBinding.Add(nodeBinding);
                        _controlSubPropertyBindings[propertyName] = controlWrapper;
                        if (_propertyExtendersContainer.ParentForm != null)
                        {
                            _propertyExtendersContainer.ParentForm.Controls.Add(controlWrapper);
                            controlWrapper.AddEventToParentForm(_propertyExtendersContainer.ParentForm);
                        }
                    }
                    else
                    {
                        ComponentBindingSubPropertyWrapper componentWrapper = null;
                        if (_propertyExtendersContainer.ParentForm != null && _componentSubPropertyBindings.TryGetValue(propertyName, out componentWrapper))
                        {
                            _propertyExtendersContainer.ParentForm.Controls.Remove(componentWrapper);
                        }
                        if (componentWrapper == null)
                        {
                            componentWrapper = new ComponentBindingSubPropertyWrapper(_component, propertyName);
                        }
                        NodeBinding nodeBinding = new NodeBinding(componentWrapper, "BindingSubProperty", bindingPropertyPath, bindingParentObject);
                        _componentNodeBinding.Add(nodeBinding);
                        _componentSubPropertyBindings[propertyName] = componentWrapper;
                        if (_propertyExtendersContainer.ParentForm != null)
                        {
                            _propertyExtendersContainer.ParentForm.Controls.Add(componentWrapper);
                            componentWrapper.AddEventToParentForm(_propertyExtendersContainer.ParentForm);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Binds a non-Control component through a ComponentBindingWrapper proxy, keyed by property
        /// name and reused on later rebinds. The proxy joins the parent form's Controls only when a
        /// form is set; otherwise AddComponentToParentForm can add it later. Exceptions are
        /// swallowed.
        /// </summary>
        private void PerformReBindingForComponent(string propertyName, string bindingPropertyPath, object bindingParentObject)
        {
            try
            {
                ComponentBindingWrapper wrapper = null;
                if (_propertyExtendersContainer.ParentForm != null && _componentBindings.TryGetValue(propertyName, out wrapper))
                {
                    _propertyExtendersContainer.ParentForm.Controls.Remove(wrapper);
                }
                if (wrapper == null)
                {
                    wrapper = new ComponentBindingWrapper(_component, propertyName);
                }
                NodeBinding nodeBinding = new NodeBinding(wrapper, "BindingProperty", bindingPropertyPath, bindingParentObject);
                _componentNodeBinding.Add(nodeBinding);
                _componentBindings[propertyName] = wrapper;
                if (_propertyExtendersContainer.ParentForm != null)
                {
                    _propertyExtendersContainer.ParentForm.Controls.Add(wrapper);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Adds every stored proxy to the parent form and hooks the sub-property proxies to its
        /// Paint event. It expects ParentForm to be set: otherwise the first Add throws, the catch
        /// swallows it, and nothing more is added.
        /// </summary>
        public void AddComponentToParentForm()
        {
            CheckIfObjectIsDisposed();
            try
            {
                if (_componentBindings != null)
                {
                    foreach (KeyValuePair<string, ComponentBindingWrapper> binding in _componentBindings)
                    {
                        _propertyExtendersContainer.ParentForm.Controls.Add(binding.Value);
                    }
                }
                if (_controlSubPropertyBindings != null)
                {
                    foreach (KeyValuePair<string, ControlBindingSubPropertyWrapper> binding in _controlSubPropertyBindings)
                    {
                        _propertyExtendersContainer.ParentForm.Controls.Add(binding.Value);
                        binding.Value.AddEventToParentForm(_propertyExtendersContainer.ParentForm);
                    }
                }
                if (_componentSubPropertyBindings != null)
                {
                    foreach (KeyValuePair<string, ComponentBindingSubPropertyWrapper> binding in _componentSubPropertyBindings)
                    {
                        _propertyExtendersContainer.ParentForm.Controls.Add(binding.Value);
                        binding.Value.AddEventToParentForm(_propertyExtendersContainer.ParentForm);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates and immediately runs an extender binding, then stores it so PerformUpdateBinding
        /// can call DataBind again. If construction or DataBind throws, nothing is stored.
        /// </summary>
        private void PerformReBindingViaIPropertyExtender(System.Windows.Forms.Control control, System.ComponentModel.IExtenderProvider extenderProvider, object bindingSource, string propertyName, string bindingPropertyName)
        {
            try
            {
                PropertyExtenderBinding extenderBinding = new PropertyExtenderBinding(bindingSource, bindingPropertyName, extenderProvider, control);
                extenderBinding.DataBind();
                _customBindings[propertyName] = extenderBinding;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the first Binding whose PropertyName equals propertyName (ordinal and
        /// case-sensitive), or null when there is none.
        /// </summary>
        private static System.Windows.Forms.Binding FindBinding(System.Windows.Forms.ControlBindingsCollection dbCollection, string propertyName)
        {
            foreach (System.Windows.Forms.Binding binding in dbCollection)
            {
                if (binding.PropertyName == propertyName)
                {
                    return binding;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps at most one NodeBinding per control property. A previous one is removed from both
        /// collections and disposed before its replacement is created, so a rebind leaves no stale
        /// binding behind.
        /// </summary>
        private void PerformReBindingForControl(System.Windows.Forms.Control control, string propertyName, string bindingPropertyPath, object bindingParentObject)
        {
            try
            {
                NodeBinding previous;
                if (_controlNodeBindings.TryGetValue(propertyName, out previous))
                {
                    _componentNodeBinding.Remove(previous);
                    _controlNodeBindings.Remove(propertyName);
                    previous.Dispose();
                }
                NodeBinding nodeBinding = new NodeBinding(control, propertyName, bindingPropertyPath, bindingParentObject);
                _componentNodeBinding.Add(nodeBinding);
                _controlNodeBindings[propertyName] = nodeBinding;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Refreshes one binding without rebuilding it. For bindingName "Order.Customer.Name"
        /// mapped to "Text", it reads Name from the object at "Order.Customer" and writes it to the
        /// component's Text.
        /// </summary>
        public void PerformUpdateBinding(IBindingDictionary bindingDictionary, string bindingName)
        {
            CheckIfObjectIsDisposed();
            try
            {
                string propertyName = FindPropertyNameByBindingName(bindingName);
                if (propertyName == null)
                {
                    return;
                }
                string dictionaryKey = GetDictionaryKey(bindingName);
                object bindingObject = BindingDictionaryWrapper.CreateWrapper(bindingDictionary).FindBindingObject(dictionaryKey);
                Control control = _component as Control;
                string bindingPropertyName = GetPropertyName(bindingName);
                // Extender-backed properties are refreshed through their stored binding; all
                // others get a one-time copy by reflection.
                if (control != null && _customBindings.ContainsKey(propertyName))
                {
                    _customBindings[propertyName].DataBind();
                }
                else
                {
                    PropertyInfo targetProperty = _component.GetType().GetProperty(propertyName);
                    if (targetProperty != null)
                    {
                        // A null source object makes this call throw, and the catch below swallows
                        // it, so the update is skipped silently.
                        PropertyInfo sourceProperty = bindingObject.GetType().GetProperty(bindingPropertyName);
                        if (sourceProperty == null)
                        {
                            return;
                        }
                        object value = sourceProperty.GetValue(bindingObject, null);
                        targetProperty.SetValue(_component, value, null);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public System.ComponentModel.Component BindingComponent
        {
            get
            {
                CheckIfObjectIsDisposed();
                return _component;
            }
        }

        /// <summary>
        /// The setter only reparses the descriptor; existing bindings and actions stay until
        /// PerformReBinding or PerformActionAssign runs again. Setting null or empty keeps the
        /// earlier lists.
        /// </summary>
        public string LuxDataBindingValue
        {
            get
            {
                CheckIfObjectIsDisposed();
                return _luxDataBindingValue;
            }
            set
            {
                CheckIfObjectIsDisposed();
                _luxDataBindingValue = value;
                ParseLuxBindingProperty();
            }
        }

        /// <summary>
        /// Searches only BindingProperties for the first value equal to bindingName, using an
        /// exact, case-sensitive match. Event actions, and sub-property keys kept only in the
        /// sub-property list, are never found, so the callers then return early.
        /// </summary>
        public string FindPropertyNameByBindingName(string bindingName)
        {
            CheckIfObjectIsDisposed();
            foreach (KeyValuePair<string, string> bindingProperty in BindingProperties)
            {
                if (bindingProperty.Value.Equals(bindingName))
                {
                    return bindingProperty.Key;
                }
            }
            return null;
        }

        internal ComponentActionState StateDescriptor { get { return _stateDescriptor; } }

        /// <summary>
        /// Finalization only marks the entry disposed; no managed objects are touched on that path.
        /// </summary>
        ~ComponentBindingEntry()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, it removes component proxies from the form, empties the
        /// dictionaries, disposes the action tool, every NodeBinding and every sub-property proxy,
        /// and drops the component reference. The _disposed check makes a second call do nothing
        /// more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_propertyExtendersContainer != null && _propertyExtendersContainer.ParentForm != null && _componentBindings != null)
                    {
                        foreach (ComponentBindingWrapper wrapper in _componentBindings.Values)
                        {
                            _propertyExtendersContainer.ParentForm.Controls.Remove(wrapper);
                        }
                    }
                    if (_componentBindings != null)
                    {
                        _componentBindings.Clear();
                    }
                    _componentBindings = null;
                    if (_customBindings != null)
                    {
                        _customBindings.Clear();
                    }
                    _customBindings = null;
                    if (_eventsKeyValueList != null)
                    {
                        _eventsKeyValueList.Clear();
                    }
                    if (_stateDescriptor != null)
                    {
                        _stateDescriptor.Clear();
                    }
                    if (_bindingActionTool != null)
                    {
                        _bindingActionTool.Dispose();
                    }
                    foreach (NodeBinding nodeBinding in _componentNodeBinding)
                    {
                        nodeBinding.Dispose();
                    }
                    foreach (KeyValuePair<string, ControlBindingSubPropertyWrapper> binding in _controlSubPropertyBindings)
                    {
                        binding.Value.Dispose();
                    }
                    _controlSubPropertyBindings.Clear();
                    foreach (KeyValuePair<string, ComponentBindingSubPropertyWrapper> binding in _componentSubPropertyBindings)
                    {
                        binding.Value.Dispose();
                    }
                    _componentSubPropertyBindings.Clear();
                    _component = null;
                }
            }
            // Set on both paths, so after finalization or Dispose every guarded member throws.
            _disposed = true;
        }

        /// <summary>
        /// Guard used by all public members and the BindingComponent and LuxDataBindingValue
        /// accessors; it throws ObjectDisposedException naming the runtime type.
        /// </summary>
        protected void CheckIfObjectIsDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }
    }

    /// <summary>
    /// Control used as a bindable proxy for a dotted property path on a component. Reads walk the
    /// path through TypeDescriptor on every access, and writes go to the last name in the path.
    /// Changes coming from the component side are detected by comparing against the last known
    /// value whenever the parent form paints.
    /// </summary>
    public class ComponentBindingSubPropertyWrapper : System.Windows.Forms.Control
    {
        private System.ComponentModel.Component _bindingComponent;
        /// <summary>
        /// Last value seen or written. The setter and the paint handler compare against it to
        /// decide whether to raise BindingSubPropertyChanged.
        /// </summary>
        private object _latestBindingSubPropertyValue;
        private string _propertyName;
        /// <summary>
        /// While true, the setter ignores incoming values; the paint handler sets it around its own
        /// change notification.
        /// </summary>
        private bool _eventFire;
        private System.Windows.Forms.Control _parentForm;
        private static char _propertyDelimenter = '.';
        /// <summary>
        /// Key into the Control's Events list for the change handler.
        /// </summary>
        private static readonly object _eventBindingSubPropertyChanged = new object();

        public bool EventFire { get { return _eventFire; } set { _eventFire = value; } }

        /// <summary>
        /// Bindable so a data binding can target it by the name "BindingSubProperty". The getter
        /// returns null when any step of the path is missing.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public object BindingSubProperty
        {
            get
            {
                return GetSubPropertyValue(_bindingComponent, _propertyName);
            }
            set
            {
                // Drops values that arrive while a paint-driven notification is running.
                if (EventFire)
                {
                    return;
                }
                SetSubPropertyBinding(_bindingComponent, _propertyName, value);
                // The value is always written, but the event fires only on a change. With "A" as
                // the latest value, setting "A" again raises nothing and setting "B" raises the
                // event. A null latest value always raises it.
                if (_latestBindingSubPropertyValue != null)
                {
                    if (!_latestBindingSubPropertyValue.Equals(value))
                    {
                        _latestBindingSubPropertyValue = value;
                        OnBindingSubPropertyChanged(EventArgs.Empty);
                    }
                }
                else
                {
                    _latestBindingSubPropertyValue = value;
                    OnBindingSubPropertyChanged(EventArgs.Empty);
                }
            }
        }

        public static char PropertyDelimenter { get { return _propertyDelimenter; } }

        /// <summary>
        /// Uses the parent form's Paint as a polling point: when the component's current value
        /// differs from the last known one, the stored value is updated and the change event is
        /// raised.
        /// </summary>
        private void OnPaintParentForm(object sender, EventArgs e)
        {
            if (!object.Equals(_latestBindingSubPropertyValue, BindingSubProperty))
            {
                _latestBindingSubPropertyValue = BindingSubProperty;
                // While this flag is set, the setter ignores incoming values, so the change
                // event does not write the value back into the component.
                EventFire = true;
                OnBindingSubPropertyChanged(EventArgs.Empty);
                EventFire = false;
            }
        }

        public event EventHandler BindingSubPropertyChanged
        {
            add { Events.AddHandler(_eventBindingSubPropertyChanged, value); }
            remove { Events.RemoveHandler(_eventBindingSubPropertyChanged, value); }
        }

        /// <summary>
        /// Calls the handlers stored in Events under the static key; with no handler attached this
        /// does nothing.
        /// </summary>
        public virtual void OnBindingSubPropertyChanged(EventArgs e)
        {
            EventHandler handler = Events[_eventBindingSubPropertyChanged] as EventHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public ComponentBindingSubPropertyWrapper(System.ComponentModel.Component component, string propertyName)
        {
            _bindingComponent = component;
            _propertyName = propertyName;
        }

        /// <summary>
        /// Keeps one Paint handler, on the latest form given; Dispose removes it.
        /// </summary>
        public void AddEventToParentForm(System.Windows.Forms.Control parentForm)
        {
            // A null form is ignored and leaves any existing hook in place.
            if (parentForm != null)
            {
                if (_parentForm != null)
                {
                    _parentForm.Paint -= new PaintEventHandler(OnPaintParentForm);
                }
                _parentForm = parentForm;
                parentForm.Paint += new PaintEventHandler(OnPaintParentForm);
            }
        }

        /// <summary>
        /// Recursively resolves a dotted path through TypeDescriptor properties. "Font.Size" finds
        /// the "Font" descriptor, reads its value, and recurses with "Size". Any null object or
        /// unknown name along the way returns null.
        /// </summary>
        private object GetSubPropertyValue(object bindingComponent, string propertyName)
        {
            if (propertyName.Contains("."))
            {
                if (bindingComponent == null)
                {
                    return null;
                }
                string[] parts = propertyName.Split(new char[] { PropertyDelimenter });
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(bindingComponent)[parts[0]];
                if (descriptor == null)
                {
                    return null;
                }
                StringBuilder builder = new StringBuilder();
                // Rejoins the remaining names with the delimiter, so "A.B.C" recurses with "B.C".
                for (int i = 1; i < parts.Length; i++)
                {
                    if (i > 1)
                    {
                        builder.Append(PropertyDelimenter);
                    }
                    builder.Append(parts[i]);
                }
                return GetSubPropertyValue(descriptor.GetValue(bindingComponent), builder.ToString());
            }
            PropertyDescriptor property = bindingComponent == null ? null : TypeDescriptor.GetProperties(bindingComponent)[propertyName];
            if (property == null)
            {
                return null;
            }
            return property.GetValue(bindingComponent);
        }

        /// <summary>
        /// Walks all but the last name the same way as GetSubPropertyValue, then sets the last
        /// property on the object reached. A null object or unknown name on the way ends the call
        /// without a write.
        /// </summary>
        private void SetSubPropertyBinding(object bindingComponent, string propertyName, object value)
        {
            if (propertyName.Contains("."))
            {
                if (bindingComponent == null)
                {
                    return;
                }
                string[] parts = propertyName.Split(new char[] { PropertyDelimenter });
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(bindingComponent)[parts[0]];
                if (descriptor != null)
                {
                    StringBuilder builder = new StringBuilder();
                    for (int i = 1; i < parts.Length; i++)
                    {
                        if (i > 1)
                        {
                            builder.Append(PropertyDelimenter);
                        }
                        builder.Append(parts[i]);
                    }
                    SetSubPropertyBinding(descriptor.GetValue(bindingComponent), builder.ToString(), value);
                }
            }
            else
            {
                PropertyDescriptor property = bindingComponent == null ? null : TypeDescriptor.GetProperties(bindingComponent)[propertyName];
                if (property != null)
                {
                    try
                    {
                        // A failing write, for example from a type mismatch or a read-only setter
                        // that throws, is swallowed, so callers get no signal that the value was
                        // not stored.
                        property.SetValue(bindingComponent, value);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Unhooks the Paint handler so the parent form no longer calls into this proxy after
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _parentForm != null)
            {
                _parentForm.Paint -= new PaintEventHandler(OnPaintParentForm);
                _parentForm = null;
            }
            base.Dispose(disposing);
        }
    }
}

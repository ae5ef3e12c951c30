namespace Valvavel.Core.Presentation.UniversalDataBinding
{
    /// <summary>
    /// Represents a single default implementation of model
    /// </summary>
    public class DefaultModelBase : IModel
    {
        /// <summary>
        /// Both dictionaries are created in the constructor and never replaced, so the properties
        /// never return null.
        /// </summary>
        private DefaultActionDictionary _actionDictionary;
        private DefaultBindingDictionary _bindingDictionary;
        #region IModel Members

        /// <summary>
        /// Provides access to action dictionary
        /// </summary>
        public IActionDictionary ActionDictionary
        {
            get { return _actionDictionary; }
        }

        /// <summary>
        /// Provides access to binding dictionary
        /// </summary>
        public IBindingDictionary BindingDictionary
        {
            get { return _bindingDictionary; }
        }

        #endregion


        /// <summary>
        /// Called when an action executes
        /// </summary>
        /// <param name="name"></param>
        public void OnActionRequest(string name)
        {
            IUIAction action;
            // Unlike RunAction in the runtime, this does not check IsAvailable. Unknown names are
            // ignored.
            if(_actionDictionary.TryGetValue(name, out action))
                action.Execute();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public DefaultModelBase()
        {
            _actionDictionary = new DefaultActionDictionary();
            _bindingDictionary = new DefaultBindingDictionary();
        }
    }
}

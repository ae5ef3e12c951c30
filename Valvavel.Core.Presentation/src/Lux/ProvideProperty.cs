namespace Valvavel.Core.Presentation.Lux
{
    using System.ComponentModel;

    /// <summary>
    /// Keeps state information of a lux node that reflects a component extender.
    /// </summary>
    public class ProvideProperty
    {
        /// <summary>
        /// Gets or sets the provider object.
        /// </summary>
        public IExtenderProvider Provider
        {
            // There is no validation or change notification here. The strings start as null and
            // both flags start as false.
            get { return this._provider; }
            set { this._provider = value; }
        }

        /// <summary>
        /// Gets or sets the flag if the component extended by the extender provider was constructed.
        /// </summary>
        public bool ProviderConstructed
        {
            get { return this._providerConstructed; }
            set { this._providerConstructed = value; }
        }

        /// <summary>
        /// Gets or sets the target control name.
        /// </summary>
        public string TargetControl
        {
            get { return this._targetControl; }
            set { this._targetControl = value; }
        }

        /// <summary>
        /// Gets or sets the extender provider properties name.
        /// </summary>
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// Gets or sets the extender provider properties value that will be applied to the target control.
        /// </summary>
        public string Value
        {
            // The value is kept as raw text. Any conversion to the extended property's type
            // happens outside this class.
            get { return this._value; }
            set { this._value = value; }
        }

        /// <summary>
        /// Gets or sets the flag if the extended property has been applied to the target control.
        /// </summary>
        public bool Applied
        {
            // This flag only changes through this setter. Whoever applies Value to TargetControl
            // is responsible for setting it.
            get { return this._applied; }
            set { this._applied = value; }
        }

        private IExtenderProvider _provider;
        private string _targetControl;
        private string _name;
        private string _value;
        private bool _applied;
        private bool _providerConstructed;
    }
}

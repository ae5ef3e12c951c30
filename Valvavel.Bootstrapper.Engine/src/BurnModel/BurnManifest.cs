/*
 * Models a Burn bundle manifest for XmlSerializer in the Burn namespace, with one property per
 * element. Repeated elements such as Variable or Payload map to get-only collections that the
 * constructor creates, so deserialization adds to them rather than replacing them. Chain and
 * Registration also start as empty objects, while UX and RollbackBoundary stay null until the XML
 * supplies them.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    [XmlRoot("BurnManifest", Namespace = "http://schemas.microsoft.com/wix/2008/Burn")]
    public class BurnManifest
    {
        private Collection<RelatedBundle> _relatedBundles;
        private Collection<Variable> _variables;
        private Collection<MsiProductSearch> _msiProductSearches;
        private Collection<RegistrySearch> _registrySearches;
        private UX _ux;
        private Collection<Payload> _payloads;
        private RollbackBoundary _rollbackBoundary;
        private Chain _chain;
        private Registration _registration;

        /// <summary>
        /// XmlElement on a collection property maps each repeated RelatedBundle element directly,
        /// with no wrapping container element.
        /// </summary>
        [XmlElement("RelatedBundle")]
        public Collection<RelatedBundle> RelatedBundles
        {
            get { return this._relatedBundles; }
        }
        [XmlElement("Variable")]
        public Collection<Variable> Variables
        {
            get { return this._variables; }
        }
        [XmlElement("MsiProductSearch")]
        public Collection<MsiProductSearch> MsiProductSearches
        {
            get { return this._msiProductSearches; }
        }
        [XmlElement("RegistrySearch")]
        public Collection<RegistrySearch> RegistrySearches
        {
            get { return this._registrySearches; }
        }
        /// <summary>
        /// Settable and not created by the constructor, so it stays null when the manifest has no
        /// UX element.
        /// </summary>
        [XmlElement("UX")]
        public UX UX
        {
            get { return this._ux; }
            set { this._ux = value; }
        }
        [XmlElement("Payload")]
        public Collection<Payload> Payloads
        {
            get { return this._payloads; }
        }
        [XmlElement("RollbackBoundary")]
        public RollbackBoundary RollbackBoundary
        {
            get { return this._rollbackBoundary; }
            set { this._rollbackBoundary = value; }
        }
        [XmlElement("Chain")]
        public Chain Chain
        {
            get { return this._chain; }
            set { this._chain = value; }
        }
        [XmlElement("Registration")]
        public Registration Registration
        {
            get { return this._registration; }
            set { this._registration = value; }
        }
        /// <summary>
        /// Has no XmlElement attribute, so XmlSerializer maps it under its property name by
        /// default.
        /// </summary>
        public BundleSource BundleSource { get; set; }

        /// <summary>
        /// The collections must exist before deserialization because their properties have no
        /// setter.
        /// </summary>
        public BurnManifest()
        {
            this._relatedBundles = new Collection<RelatedBundle>();
            this._variables = new Collection<Variable>();
            this._msiProductSearches = new Collection<MsiProductSearch>();
            this._registrySearches = new Collection<RegistrySearch>();
            this._relatedBundles = new Collection<RelatedBundle>();
            this._payloads = new Collection<Payload>();
            this._chain = new Chain();
            this._registration = new Registration();
        }
    }
}

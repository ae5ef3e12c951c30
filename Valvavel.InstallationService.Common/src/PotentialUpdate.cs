using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using NLog;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Datenklasse für verfügbare Uebernahmen (neu ab Version 1.1.1.*)
    /// </summary>
    /// <remarks>
    /// Die Daten werden in der Datei {fest}\exchange\updates_potential.xml gespeichert
    /// </remarks>
    [Serializable]
    [DataContract]
    public class PotentialUpdate : IPotentialUpdate
    {
        /// <summary>
        /// Zur Serialisierung des DataContracts wird für jede Eigenschaft ein privates Feld benötigt
        /// </summary>
        [DataMember]
        private Guid _updateId;
        /// <summary>
        /// Both the DataMember fields and the XmlAttribute properties carry the same data, so a new
        /// property needs a field with both attributes kept in step.
        /// </summary>
        [DataMember]
        private Guid _setupCode;
        [DataMember]
        private string _updateName;
        [DataMember]
        private string _productId;

        /// <summary>
        /// Update-Schlüssel
        /// </summary>
        [XmlAttribute("updateid")]
        public Guid UpdateId
        {
            get { return _updateId; }
            set { _updateId = value; }
        }

        /// <summary>
        /// Setup-Code wie in update.xml definiert
        /// </summary>
        [XmlAttribute("setupcode")]
        public Guid SetupCode
        {
            get { return _setupCode; }
            set { _setupCode = value; }
        }

        /// <summary>
        /// Name der Potential-Updates wie in update.xml definiert
        /// </summary>
        [XmlAttribute("updatename")]
        public string UpdateName
        {
            get { return _updateName; }
            set { _updateName = value; }
        }

        /// <summary>
        ///  The Tallatix product id derived from the upgrade code
        /// </summary>
        [XmlAttribute("productid")]
        public string ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        /// <summary>
        /// von ProductId abgeleiteter Herstellername
        /// </summary>
        [XmlIgnore]
        public string CompanyName
        {
            // Read on every access, so each call reloads the embedded mapping XML; an unmapped id
            // yields the default company name.
            get { return ProductCodeMapper.GetCompanyName(_productId); }
        }

        /// <summary>
        /// der von ProductId abgeleitete ClientServerProduct status
        /// </summary>
        [XmlIgnore]
        public bool IsClientServerProduct
        {
            get { return ProductCodeMapper.IsClientServerProduct(_productId); }
        }

        /// <summary>
        /// Konstruktor für Serialisierung
        /// </summary>
        public PotentialUpdate()
        {
            // Setup-Code (eindeutig)
            _setupCode = Guid.NewGuid();

            // Versionsbeschreibung
            _updateName = string.Empty;

            // Updateschlüssel
            _updateId = Guid.NewGuid();

            // Empty product id means CompanyName falls back to the default company and
            // IsClientServerProduct is false.
            _productId = string.Empty;
        }

        /// <summary>
        /// Konstruktor zur Erzeugung
        /// </summary>
        /// <param name="setupCode">Setup-Code wie in update.xml definiert</param>
        /// <param name="updateName">Name der Updates wie in update.xml be-/gefunden</param>
        public PotentialUpdate(Guid setupCode, string updateName)
        {
            // Der Upgrade-Code (eindeutig)
            _setupCode = setupCode;

            // Versionsbeschreibung
            _updateName = updateName;

            // Updateschlüssel
            _updateId = Guid.NewGuid();

            // Runs after _setupCode is assigned because GetProductId reads SetupCode.
            _productId = GetProductId();
        }

        /// <summary>
        /// Resolution order: a complete bundle fair-use record wins, then a mapping lookup by the
        /// setup code itself, then a lookup by the MSI upgrade code derived from the setup code.
        /// </summary>
        private string GetProductId()
        {
            Tuple<string, string, string> fairUseInfo = MsiHelper.GetFairUseInformationForWixBundleCode(SetupCode);
            string serial = fairUseInfo.Item1;
            string productCode = fairUseInfo.Item2;
            string productName = fairUseInfo.Item3;
            // All three fair-use values must be non-empty; a partial record falls through to the
            // mapping lookups.
            if (!string.IsNullOrEmpty(serial) && !string.IsNullOrEmpty(productCode) && !string.IsNullOrEmpty(productName))
            {
                return productCode;
            }

            // ProductCodeMapper.GetProductId returns an empty string, not null, when nothing maps,
            // so the fallback below runs in that case.
            var productId = ProductCodeMapper.GetProductId(SetupCode);
            if (!string.IsNullOrEmpty(productId))
                return productId;

            productId = ProductCodeMapper.GetProductId(MsiHelper.GetMsiUpgradeCode(SetupCode));
            
            return productId;
        }
    }
}

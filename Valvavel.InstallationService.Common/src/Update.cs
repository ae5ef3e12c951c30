using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LXFAIRUSELib;
using Microsoft.Win32;
using NLog;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Repräsentation des Update-Objektes im lokalen Cache und der {lokales Laufwerk}\exchange\updates.xml
    /// auf dem Client sowie der {Standardinstallationslaufwerk}\{Arbeitsgruppenordner}\Exchange auf dem Server
    /// </summary>
    /// <remarks>
    /// Objektnamen (auch XML-Element- und Attributnamen) dürfen keine Sonderzeichen wie z.B. einen Bindestrich
    /// '-' enthalten, da die Serialization bzw. Deserialisierung sonst nicht funktioniert. Kleinbuchstaben für
    /// die oben genannten Namen wurden gewählt, da XML-Abfragen fehlerfrei laufen ({0}-Format bei den XPath-Ausdrücken)
    /// </remarks>
    [Serializable]
    [XmlRoot("update")]
    [DebuggerDisplay("Name = {Name}, SetupCode = {SetupCode}, Version = {Version}")]
    [DataContract]
    public class Update : IUpdate
    {
        /// <summary>
        /// Private Felder für die DataContract-Serialisierung. Für die XML-Serialisierung werden
        /// Eigenschaften, deren Typen nicht direkt als Attribut serialisierbar sind, über die
        /// zugehörigen *Internal-Eigenschaften als String abgebildet.
        /// </summary>
        [DataMember]
        private Guid _updateId;
        [DataMember]
        private bool _runAtServer;
        [DataMember]
        private bool _isEmergency;
        [DataMember]
        private UpdateRight _updateRight;
        [DataMember]
        private UserInteraction _userInteraction;
        [DataMember]
        private string _productId;
        [DataMember]
        private string _file;
        [DataMember]
        private string _name;
        [DataMember]
        private string _installParameter;
        [DataMember]
        private string _messageBeforeLongRunningUpdate;
        [DataMember]
        private Version _longRunningUpdateVersion;
        [DataMember]
        private SetupType _setupType;
        [DataMember]
        private SetupCodeType _setupCodeType;
        [DataMember]
        private Version _version;
        [DataMember]
        private Guid _setupCode;
        [DataMember]
        private string _ldcSectionName;
        [DataMember]
        private bool _isInstallable;
        [DataMember]
        private string _waitForExit;

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribute: Update-Schlüssel (GUID-String)
        ///  updateid
        /// </summary>
        [XmlAttribute]
        public Guid UpdateId
        {
            get { return _updateId; }
            set { _updateId = value; }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut : Ist das Update für alle Clienten der NS-Installation gültig (AWGruppe-Id == Setup-Code)
        /// </summary>
        [XmlAttribute("emergency")]
        public bool IsEmergency
        {
            get { return _isEmergency; }
            set { _isEmergency = value; }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut runatserver.
        /// </summary>
        [XmlAttribute("runatserver")]
        public bool RunAtServer
        {
            get { return _runAtServer; }
            set { _runAtServer = value; }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut: updateright.
        /// </summary>
        [XmlAttribute]
        public UpdateRight UpdateRight
        {
            get { return _updateRight; }
            set { _updateRight = value; }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut: userinteraction.
        /// </summary>
        [XmlAttribute]
        public UserInteraction UserInteraction
        {
            get { return _userInteraction; }
            set { _userInteraction = value; }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut file
        /// </summary>
        [XmlAttribute("file")]
        public string File
        {
            get { return _file; }
            set { _file = value; }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut name
        /// </summary>
        [XmlAttribute("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut: installparameters.
        /// </summary>
        [XmlAttribute("installparameter")]
        public string InstallParameter
        {
            get { return _installParameter; }
            set { _installParameter = value; }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut: produktid des Tallatix-Setups.
        /// </summary>
        [XmlAttribute("productid")]
        public string ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        /// <summary>
        /// update-xml-Element
        /// update.longRunningUpdate (inheritsNS: system.object)
        /// » Attribut: message
        /// </summary>
        [XmlIgnore]
        public string MessageBeforeLongRunningUpdate
        {
            get { return _messageBeforeLongRunningUpdate; }
            set { _messageBeforeLongRunningUpdate = value; }
        }

        /// <summary>
        /// Da XMLAttribute nur öffentlich funktioniert. update-xml-Element
        /// update.longRunningUpdate (inheritsNS: system.object)
        /// » Attribut: message
        /// </summary>
        [XmlAttribute("messagebeforelongrunningupdate")]
        public string MessageBeforeLongRunningUpdateInternal { get; set; }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut: setuptype.
        /// </summary>
        [XmlIgnore]
        public SetupType SetupType
        {
            get { return _setupType; }
            set { _setupType = value; }
        }

        /// <summary>
        /// Für den Deserializer
        /// </summary>
        [XmlAttribute("setuptype")]
        public string SetupTypeInternal
        {
            get { return _setupType.ToString(); }
            set
            {
                // Parsing ignores case; an unknown name throws, which aborts deserialization of
                // the whole update.
                _setupType = (SetupType)Enum.Parse(typeof(SetupType), value.ToString(CultureInfo.InvariantCulture), true);
            }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut: setupcodetype.
        /// </summary>
        [XmlIgnore]
        public SetupCodeType SetupCodeType
        {
            get { return _setupCodeType; }
            set { _setupCodeType = value; }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut "ldcsectionname".
        /// </summary>
        [XmlAttribute("ldcsectionname")]
        public string LdcSectionName
        {
            get { return _ldcSectionName; }
            set { _ldcSectionName = value; }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut "isinstallable".
        /// </summary>
        [XmlAttribute("isinstallable")]
        public bool IsInstallable
        {
            get { return _isInstallable; }
            set { _isInstallable = value; }
        }

        /// <summary>
        /// Für den Deserializer
        /// </summary>
        [XmlAttribute("setupcodetype")]
        public string SetupCodeTypeInternal
        {
            get { return _setupCodeType.ToString(); }
            set
            {
                _setupCodeType = (SetupCodeType)Enum.Parse(typeof(SetupCodeType), value.ToString(CultureInfo.InvariantCulture), true);
            }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut: version
        /// </summary>
        [XmlIgnore]
        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Für den Deserializer. update.xml-Element
        /// update (inheritsNS: system.object)
        /// » Attribut: version
        /// </summary>
        [XmlAttribute("version")]
        public string VersionInternal
        {
            get { return _version.ToString(); }
            // Throws on a malformed version string; a missing attribute leaves the default 0.0
            // from the parameterless constructor.
            set { _version = new Version(value); }
        }

        /// <summary>
        /// update.xml-Element
        /// update.longRunningUpdate (inheritsNS: system.object)
        /// » Attribut: version
        /// </summary>
        [XmlIgnore]
        public Version LongRunningUpdateVersion
        {
            get { return _longRunningUpdateVersion; }
            set { _longRunningUpdateVersion = value; }
        }

        /// <summary>
        /// Für den Deserializer. update.xml-Element
        /// update.longRunningUpdate (inheritsNS: system.object)
        /// » Attribut: version
        /// </summary>
        [XmlAttribute("longrunningupdateversion")]
        public string LongRunningUpdateVersionInternal
        {
            // Throws if the field was set to null, for example through the IUpdate copy
            // constructor.
            get { return _longRunningUpdateVersion.ToString(); }
            set { _longRunningUpdateVersion = new Version(value); }
        }

        /// <summary>
        /// update.xml-Element
        ///  update (inheritsNS: system.object)
        ///  » Attribut: setupcode
        /// </summary>
        [XmlAttribute("setupcode")]
        public Guid SetupCode
        {
            get { return _setupCode; }
            set { _setupCode = value; }
        }

        /// <summary>
        /// update.xml-Attribut WaitForExit
        /// </summary>
        [XmlAttribute("WaitForExit")]
        public string WaitForExit
        {
            get { return _waitForExit; }
            set { _waitForExit = value; }
        }

        /// <summary>
        /// von ProductId abgeleiteter Herstellername
        /// </summary>
        [XmlIgnore]
        public string CompanyName
        {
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
        /// Konstruktor zur Serialisierung
        /// </summary>
        public Update()
        {
            // Defaults make a fresh instance serializable; the random ids are overwritten when XML
            // attributes are read.
            _updateId = Guid.NewGuid();
            _runAtServer = false;
            // A non-null version keeps VersionInternal's getter from throwing before a value is
            // set.
            _version = new Version();
            _file = string.Empty;
            _name = string.Empty;
            _setupType = SetupType.Msi;
            _installParameter = string.Empty;
            _setupCode = Guid.NewGuid();
            _setupCodeType = SetupCodeType.MsiUpgradeCode;
            _isEmergency = false;
            _messageBeforeLongRunningUpdate = string.Empty;
            _longRunningUpdateVersion = new Version();
            _updateRight = UpdateRight.NoUpdateGuarantee;
            _userInteraction = UserInteraction.RequiresUserInteraction;
            _productId = string.Empty;
            _ldcSectionName = string.Empty;
            _isInstallable = false;
            _waitForExit = string.Empty;
        }

        /// <summary>
        /// Konstruktor zur Erzeugung eines Objektes
        /// </summary>
        /// <param name="updateId">GUID für den Schlüssel</param>
        /// <param name="runAtServer">Schalter ob im Hintergrund ausgeführt werden soll</param>
        /// <param name="version">Versionsnummer</param>
        /// <param name="file">Pfad inkl. Dateiname</param>
        /// <param name="name">Name</param>
        /// <param name="setupType">SetupType</param>
        /// <param name="installParameter">Parameter für den Installer</param>
        /// <param name="setupCode">GUID für die Schnittstelle zur NS Installation</param>
        /// <param name="setupCodeType">SetupCodeType</param>
        /// <param name="isEmergency">Ist das Update für jeden NS-Anwender gültig (NS-Updateservice Sharedlaufwerk).</param>
        /// <param name="messageBeforeLongRunningUpdate">Mitteilung vor zeitintensiven Updates</param>
        /// <param name="updateRight">Updaterecht der Applikation LDC</param>
        /// <param name="userInteraction">Interaktion Ja/Nein der Applikation LDC</param>
        /// <param name="ldcSectionName">SectionName wird zum finden der DIF benötigt</param>
        public Update(Guid updateId,
                      bool runAtServer,
                      Version version,
                      string file,
                      string name,
                      SetupType setupType,
                      string installParameter,
                      Guid setupCode,
                      SetupCodeType setupCodeType,
                      bool isEmergency,
                      string messageBeforeLongRunningUpdate,
                      UpdateRight updateRight,
                      UserInteraction userInteraction,
                      string ldcSectionName)
        {
            _updateId = updateId;
            _runAtServer = runAtServer;
            _version = version;
            _file = file;
            _name = name;
            _setupType = setupType;
            _installParameter = installParameter;
            _setupCode = setupCode;
            _setupCodeType = setupCodeType;
            _isEmergency = isEmergency;
            _messageBeforeLongRunningUpdate = messageBeforeLongRunningUpdate;
            _updateRight = updateRight;
            _userInteraction = userInteraction;
            _ldcSectionName = ldcSectionName;
            // Computed last because GetProductId reads _setupCode and _setupCodeType, which must
            // be assigned first.
            _productId = GetProductId();
            // The long-running version is reset to 0.0 and _waitForExit stays null in this
            // constructor.
            _longRunningUpdateVersion = new Version();
        }

        /// <summary>
        /// Weitere Konstruktor zur Erzeugung eines Objektes von der Basisklasse
        /// </summary>
        /// <param name="update">Veränderliches Update-Objekt</param>
        /// <param name="updateId">Primärschlüssel (GUID)</param>
        /// <param name="updateRight">Berechtigung für Update</param>
        /// <param name="userInteraction">Interaktion mit Benutzer bei Update</param>
        /// <exception cref="ArgumentNullException">Wenn update null ist</exception>
        public Update(IUpdate update, Guid updateId, UpdateRight updateRight, UserInteraction userInteraction)
        {
            if (update == null)
            {
                throw new ArgumentNullException("update");
            }

            // The cast throws InvalidCastException for any IUpdate that is not an Update.
            Update newUpdate = (Update)update;

            _updateId = updateId;
            _runAtServer = update.RunAtServer;
            _version = update.Version;
            _file = update.File;
            _name = update.Name;
            _setupType = update.SetupType;
            _installParameter = update.InstallParameter;
            _setupCode = update.SetupCode;
            _setupCodeType = update.SetupCodeType;
            _isEmergency = update.IsEmergency;
            _messageBeforeLongRunningUpdate = update.MessageBeforeLongRunningUpdate;

            // Copies the XML-facing message too, which is separate storage from
            // _messageBeforeLongRunningUpdate.
            MessageBeforeLongRunningUpdateInternal = newUpdate.MessageBeforeLongRunningUpdateInternal;

            //Hintergrundinstallation
            _longRunningUpdateVersion = newUpdate.LongRunningUpdateVersion;

            // Update right and user interaction come from the parameters, not from the source
            // update.
            _updateRight = updateRight;
            _userInteraction = userInteraction;
            _ldcSectionName = update.LdcSectionName;
            // The product id is recomputed from the setup code rather than copied from the source.
            _productId = GetProductId();
            _waitForExit = update.WaitForExit;
        }

        /// <summary>
        /// der Msi-Productcode der eigenen SetupCode property, wenn SetupCodeType.MsiProductCode, 
        /// oder errechnet aus dem SetupCode (sofern es MsiUpgradeCode ist).
        /// </summary>
        /// <returns>Empty wenn es keine primer Msi-Code in der eigenen SetupCode gibt</returns>
        public Guid GetMsiProductCode()
        {
            // A bundle code has no MSI product code, so Guid.Empty is returned; the upgrade-code
            // case depends on MsiHelper's lookup.
            switch (SetupCodeType)
            {
                case SetupCodeType.MsiProductCode:
                    return this.SetupCode;
                case SetupCodeType.MsiUpgradeCode:
                    return MsiHelper.GetMsiProductCode(this.SetupCode);
                case SetupCodeType.WixBundleCode:
                default:
                    return Guid.Empty;
            }
        }
        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            Update other = obj as Update;
            if (other == null)
                return false;

            // Equality uses only UpdateId and Version; the hash code is built from the same values.
            return this.UpdateId == other.UpdateId && this.Version == other.Version;
        }

        public override int GetHashCode()
        {
            return UpdateId.GetHashCode() ^ (Version == null ? 0 : Version.GetHashCode());
        }

        private string GetProductId()
        {
            Tuple<string, string, string> fairUseInfo = MsiHelper.GetFairUseInformationForWixBundleCode(_setupCode);
            string serial = fairUseInfo.Item1;
            string productCode = fairUseInfo.Item2;
            string productName = fairUseInfo.Item3;
            if (!string.IsNullOrEmpty(serial) && !string.IsNullOrEmpty(productCode) && !string.IsNullOrEmpty(productName))
            {
                return productCode;
            }

            Guid code = _setupCode;
            // The mapping is keyed by upgrade code, so a product code is converted first; other
            // code types are passed through unchanged.
            if (_setupCodeType == SetupCodeType.MsiProductCode)
            {
                code = MsiHelper.GetMsiUpgradeCode(this._setupCode);
            }

            return ProductCodeMapper.GetProductId(code);
        }
    }
}

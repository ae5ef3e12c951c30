using System;
using System.Xml.Serialization;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Read-only view; UpdateController casts entries to Update to change IsInstallable or
    /// UpdateId.
    /// </summary>
    public interface IUpdate
    {
        /// <summary>
        /// Gets the unique update id.
        /// </summary>
        Guid UpdateId { get; }

        /// <summary>
        /// Attribute: emergency
        /// </summary>
        [XmlAttribute("emergency")]
        bool IsEmergency { get; }

        /// <summary>
        /// Attribute: runatserver
        /// </summary>
        [XmlAttribute("runatserver")]
        bool RunAtServer { get; }

        /// <summary>
        /// Gets the update right.
        /// </summary>
        UpdateRight UpdateRight
        {
            get;
        }

        UserInteraction UserInteraction
    {
            get;
        }

        /// <summary>
        /// The file name.
        /// </summary>
        [XmlAttribute("file")]
        string File { get; }

        /// <summary>
        /// The update name.
        /// </summary>
        string Name
    {
        get;
        }

        /// <summary>
        /// The msiexec parameters
        /// </summary>
        string InstallParameter
        {
            get;
        }

        /// <summary>
        /// The productId
        /// </summary>
        string ProductId
    {
        get;
        }

        /// <summary>
        /// The message to the user which will be displayed before a long running update will be installed.
        /// </summary>
        string MessageBeforeLongRunningUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// The message as read from the xml file (attribute messagebeforelongrunningupdate).
        /// </summary>
        string MessageBeforeLongRunningUpdateInternal { get; }

        /// <summary>
        /// Once this version is installed the message before the long running update is not shown.
        /// </summary>
        Version LongRunningUpdateVersion { get; }

        /// <summary>
        /// Gets the setup type.
        /// </summary>
        SetupType SetupType
        {
            get;
        }


        /// <summary>
        /// Gets the setup code type.
        /// </summary>
        SetupCodeType SetupCodeType
        {
            // Tells whether SetupCode is an MSI product code, an MSI upgrade code or a WiX bundle
            // code.
            get;
        }

        /// <summary>
        /// The version.
        /// </summary>
        Version Version
        {
            // Compared when adding: a package older than the listed entry with the same setup code
            // is rejected, and an equal one replaces its files.
            get;
        }

        /// <summary>
        /// Gets the setup code.
        /// </summary>
        Guid SetupCode
        {
            // The key that ties versions of one product together in updates.xml; at most one entry
            // per code is expected.
            get;
        }

        string LdcSectionName { get; }

        /// <summary>
        /// Gets the product code of the msi archive.
        /// </summary>
        /// <returns>msi product code, if no product code is specified in the xml file or if it is wrong, the method looks in the file and returns the product code</returns>
        Guid GetMsiProductCode();

        /// <summary>
        /// Signals that the update is installable.
        /// </summary>
        bool IsInstallable { get; }

        /// <summary>
        /// if the parameter is specified the installation wait the specified time until the setup process has been finished.
        /// </summary>
        string WaitForExit { get; }
    }
}

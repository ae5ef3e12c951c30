using System.Collections;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Speicherort für UpdateCollection
    /// </summary>
    /// <remarks>
    /// Die Daten werden im lokalen Cache gespeichert und im lokalen Cache gesucht
    /// </remarks>
    [XmlRoot("updates")]
    public class UpdateCollection : CollectionBase, IXmlSerializable
    {
        /// <summary>
        /// Die Daten
        /// </summary>
        public Collection<IUpdate> Updates { get; private set; }

        /// <summary>
        /// Konstruktor zur Serialisierung
        /// </summary>
        public UpdateCollection()
        {
            // Liste initialisieren
            Updates = new Collection<IUpdate>();
        }

        /// <summary>
        /// Hinzufügen eines neuen Objektes in die Collection
        /// </summary>
        /// <param name="update">Update</param>
        public void Add(IUpdate update)
        {
            // Null and duplicate entries are accepted as is.
            Updates.Add(update);
        }

        /// <summary>
        /// Gibt null zurück
        /// </summary>
        /// <returns>null</returns>
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// ReadXml-Methode aus IXmlSerializable
        /// </summary>
        /// <param name="reader">XmlReader</param>
        public void ReadXml(XmlReader reader)
        {
            // A null reader leaves the collection empty and returns without throwing.
            if (reader == null)
            {
                return;
            }

            // Interne XML-Serialisierung erfolgt über die "normale" XML-Serialisierung
            XmlSerializer updatesSerializer = new XmlSerializer(typeof(Update));

            // Erste Element (<updates> überspringen) - z.B Gesamtelement <updates>
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement)
            {
                return;
            }

            // Each child start element is deserialized as an Update until the end of the wrapper;
            // the closing element is consumed afterwards.
            while (reader.IsStartElement())
            {
                // Deserialisierung der Updateliste anhand des existierenden Updates
                IUpdate update = updatesSerializer.Deserialize(reader) as IUpdate;

                // Update der Liste hinzufügen
                Updates.Add(update);
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// WriteXML von IXmlSerializable
        /// </summary>
        /// <param name="writer">Writer</param>
        public void WriteXml(XmlWriter writer)
        {
            // Vereinfachung des XML-Outputs, also kein Namespace im XML enthalten
            XmlSerializerNamespaces xmlNs = new XmlSerializerNamespaces();
            // An empty prefix on an empty namespace suppresses xmlns attributes on each update
            // element.
            xmlNs.Add(string.Empty, string.Empty);

            // Interne XML-Serialisierung erfolgt über die "normale" XML-Serialisierung
            XmlSerializer updatesSerializer = new XmlSerializer(typeof(Update));

            // Iterieren über die bestehenden Updates
            foreach (Update update in Updates)
            {
                // Update serialisieren
                updatesSerializer.Serialize(writer, update, xmlNs);
            }
        }
    }
}

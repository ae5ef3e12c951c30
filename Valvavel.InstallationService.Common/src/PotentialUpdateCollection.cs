using System.Collections;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Speicherort für PotentialUpdateCollection (neu ab Version 1.1.1.*)
    /// </summary>
    /// <remarks>
    /// Die Daten werden in der Datei {fest}\exchange\updates_potential.xml gespeichert
    /// </remarks>
    public class PotentialUpdateCollection : CollectionBase, IXmlSerializable
    {
        /// <summary>
        /// Die Daten
        /// </summary>
        public Collection<IPotentialUpdate> PotentialUpdates { get; private set; }

        /// <summary>
        /// Ctr
        /// </summary>
        public PotentialUpdateCollection()
        {
            // Liste initialisieren
            PotentialUpdates = new Collection<IPotentialUpdate>();
        }

        /// <summary>
        /// Hinzufügen eines neuen Update-Objekts
        /// </summary>
        /// <param name="potentialUpdate">Objekt zum Hinzufügen</param>
        public void Add(IPotentialUpdate potentialUpdate)
        {
            // Duplicates are not checked here; callers such as AddPotentialUpdate remove matching
            // setup codes first.
            PotentialUpdates.Add(potentialUpdate);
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
        /// ReadXML von IXmlSerializable
        /// </summary>
        /// <param name="reader">Datenquelle zum Lesen</param>
        public void ReadXml(XmlReader reader)
        {
            // A null reader leaves the collection unchanged and empty rather than throwing.
            if (reader == null)
            {
                return;
            }

            // Interne XML-Serialisierung erfolgt über die "normale" XML-Serialisierung
            XmlSerializer updatesSerializer = new XmlSerializer(typeof(PotentialUpdate));

            // Erste Element (<PotentialUpdates> überspringen) - z.B Gesamtelement <PotentialUpdates>
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement)
            {
                return;
            }

            // Reads sibling PotentialUpdate elements until the closing wrapper element, which is
            // consumed afterwards.
            while (reader.IsStartElement())
            {
                // Deserialisierung der Updateliste anhand des existierenden Updates
                IPotentialUpdate update = updatesSerializer.Deserialize(reader) as IPotentialUpdate;

                // Update der Liste hinzufügen
                PotentialUpdates.Add(update);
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
            // Mapping the empty prefix to the empty namespace keeps xmlns attributes out of each
            // serialized element.
            xmlNs.Add(string.Empty, string.Empty);

            // Interne XML-Serialisierung erfolgt über die "normale" XML-Serialisierung
            XmlSerializer updatesSerializer = new XmlSerializer(typeof(PotentialUpdate));

            // Iterieren über die bestehenden Updates
            foreach (PotentialUpdate update in PotentialUpdates)
            {
                // Update serialisieren
                updatesSerializer.Serialize(writer, update, xmlNs);
            }
        }
    }
}

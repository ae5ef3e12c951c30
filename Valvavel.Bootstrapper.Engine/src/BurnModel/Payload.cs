using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    public class Payload
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlAttribute("FilePath")]
        public string FilePath { get; set; }

        /// <summary>
        /// A long, so payloads larger than int.MaxValue bytes (about 2 GiB) still read.
        /// </summary>
        [XmlAttribute("FileSize")]
        public long FileSize { get; set; }
    }
}

using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    /// <summary>
    /// Only the Id attribute of a RollbackBoundary element is read.
    /// </summary>
    public class RollbackBoundary
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }
    }
}

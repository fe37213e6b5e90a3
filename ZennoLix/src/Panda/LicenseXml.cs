/*
 * XML-serializable license record: a coa element and a machineIdType element under a license root
 * element, in the namespace held by the Namespace constant.
 */
using System.Xml.Serialization;

namespace ZennoLix.Panda
{
    [XmlRoot(ElementName = "license", Namespace = LicenseXml.Namespace)]
    public class LicenseXml
    {
        public const string Namespace = @"http://schemas.adfotain.org/manager-express-1.0";

        [XmlElement("coa")]
        public string Coa { get; set; }

        [XmlElement("machineIdType")]
        public MachineId MachineIdType { get; set; }
    }
}

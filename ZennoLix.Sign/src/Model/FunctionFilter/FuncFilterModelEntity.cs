/*
 * Holds one supported model, read from a Model element's Name and Description attributes.
 */
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model.FunctionFilter
{
  public class FuncFilterModelEntity
  {
    [XmlAttribute("Name")]
    public string ModelName { get; set; }
    [XmlAttribute("Description")]
    public string ModelDescription { get; set; }
  }
}

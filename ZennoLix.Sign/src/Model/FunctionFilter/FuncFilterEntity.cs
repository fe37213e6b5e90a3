/*
 * Defines the XML shape read by FunFilterManager: a funcFilter root holding repeated Func
 * elements, each mapped to a FuncFilterEntity with its Type attribute, title, feature flags,
 * lightbar and layout settings, and a Models list of supported models.
 */
using System.Xml.Serialization;
using System;
using System.Collections.Generic;

namespace ZennoLix.Sign.Model.FunctionFilter
{
  public class FuncFilterEntity
  {
    [XmlAttribute("Type")]
    public string FuncType { get; set; }

    [XmlElement("Title")]
    public string Title { get; set; }

    [XmlElement("AVIn")]
    public bool Support_AVIn { get; set; }

    [XmlElement("IPTV")]
    public bool Support_IPTV { get; set; }

    [XmlElement("RS232")]
    public bool Support_RS232 { get; set; }

    [XmlElement("Lightbar")]
    public LightbarFunc Support_Lightbar { get; set; }

    [XmlElement("Video4K")]
    public bool Support_4kVideo { get; set; }

    [XmlElement("SyncPlayback")]
    public bool Support_SyncPlayback { get; set; }

    [XmlElement("Layout")]
    public Layout Support_Layout { get; set; }

    [XmlArray("Models"), XmlArrayItem("Model", typeof(FuncFilterModelEntity))]
    public FuncFilterModelEntity[] Support_Models { get; set; }

    [XmlElement("Description")]
    public string Description { get; set; }
  }

  [Serializable, XmlRoot("funcFilter")]
  public class FuncFilterPool
  {
    private List<FuncFilterEntity> _protocols = new List<FuncFilterEntity>();
    /// <summary>
    /// Func elements sit directly under the root with no wrapper; the getter hands out a new array
    /// each time, so edits to it do not reach the stored list.
    /// </summary>
    [XmlElement("Func")]
    public FuncFilterEntity[] FuncFilters
    {
      get { return _protocols.ToArray(); }
      set { _protocols = new List<FuncFilterEntity>(value); }
    }
  }
}

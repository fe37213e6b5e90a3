using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Player
{
    /// <summary>
    /// The userPref part of a player config file: one prop element (name and value attributes)
    /// per setting, in the order added.
    /// </summary>
    public class UserPref
    {
        private List<ConfigPlayerProperty> _properties = new List<ConfigPlayerProperty>();

        [XmlElement("prop", typeof(ConfigPlayerProperty))]
        public ConfigPlayerProperty[] Properties
        {
            get { return _properties.ToArray(); }
            set
            {
                if (value != null)
                {
                    _properties = new List<ConfigPlayerProperty>(value);
                }
            }
        }

        public void AddProperty(ConfigPlayerProperty property)
        {
            _properties.Add(property);
        }
    }
}

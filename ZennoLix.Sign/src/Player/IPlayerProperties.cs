using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZennoLix.Sign.Player
{
    /// <summary>
    /// A player's settings by PropertyType, with the mapping to the key names its device API uses.
    /// </summary>
    public interface IPlayerProperties
    {
        ReadOnlyCollection<KeyValuePair<PropertyType, string>> Settings { get; }

        Guid PlayerID { get; }

        void AddOrUpdate(PropertyType proptype, string propvalue);

        bool IsEmpty();

        string PropertyName(PropertyType proptype);

        PropertyType ConvertToPropertyType(string propname);

        void Remove(PropertyType proptype);

        bool TryGetPropertyValue(PropertyType proptype, out string propvalue);
    }
}

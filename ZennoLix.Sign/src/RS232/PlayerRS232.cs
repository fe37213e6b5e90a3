/*
 * Keeps a set of bind items, each pairing a Guid with an RS232BindType, in a form the
 * XmlSerializer can read and write. RS232BindTarget stores the items in a dictionary keyed by Id,
 * so each Guid appears at most once. The BindItems array property is the serialized view of that
 * dictionary. AddTarget inserts or replaces an item, and RemoveTarget deletes one. Clone on either
 * class builds new item objects rather than sharing the existing ones.
 */
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace ZennoLix.Sign.RS232
{
    public class RS232BindItem : ICloneable
    {
        [XmlAttribute("guid")]
        public Guid Id { get; set; }

        [XmlAttribute("type")]
        public RS232BindType Type { get; set; }

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer, which fills Id and Type from the guid
        /// and type attributes afterwards.
        /// </summary>
        public RS232BindItem() { }

        public RS232BindItem(Guid guid, RS232BindType type)
        {
            this.Id = guid;
            this.Type = type;
        }

        public object Clone()
        {
            return new RS232BindItem(this.Id, this.Type);
        }
    }

    /// <summary>
    /// The dictionary key is always the item's own Id, so looking up a Guid gives the item bound to
    /// it.
    /// </summary>
    public class RS232BindTarget : ICloneable
    {
        //key: guid,value : type
        private Dictionary<Guid, RS232BindItem> _bindTargets  = new Dictionary<Guid, RS232BindItem>();

        public RS232BindTarget() { }

        [XmlElement("target", typeof(RS232BindItem))]
        public RS232BindItem[] BindItems
        {
            get { return _bindTargets.Values.ToArray(); }
            // The setter appends to the existing entries rather than replacing them;
            // Dictionary.Add throws ArgumentException if an Id in the array is already present,
            // including a duplicate within the same array.
            set {
                if (value != null)
                {
                    if (this._bindTargets == null)
                    {
                        this._bindTargets = new Dictionary<Guid, RS232BindItem>();
                    }
                    foreach (var item in value)
                    {   
                        this._bindTargets.Add(item.Id, item);
                    }
                }
            }
        }

        /// <summary>
        /// Last write wins: adding an item whose Id already exists replaces the stored item instead
        /// of throwing.
        /// </summary>
        public void AddTarget(RS232BindItem rs232BindItem)
        {
            if (rs232BindItem == null)
                throw new ArgumentNullException("rs232BindItem");
            if (!_bindTargets.ContainsKey(rs232BindItem.Id))
            {
                _bindTargets.Add(rs232BindItem.Id, rs232BindItem);
            }
            else
            {
                _bindTargets[rs232BindItem.Id] = rs232BindItem;
            }
        }

        /// <summary>
        /// Same insert-or-replace rule as the other overload, but a new RS232BindItem is always
        /// built from the two arguments.
        /// </summary>
        public void AddTarget(Guid bindID, RS232BindType bindType)
        {            
            if (!_bindTargets.ContainsKey(bindID))
            {
                _bindTargets.Add(bindID, new RS232BindItem(bindID, bindType));
            }
            else
            {
                _bindTargets[bindID] = new RS232BindItem(bindID, bindType);
            }
        }
        
        /// <summary>
        /// Returns true only when the Guid was present and was removed; an unknown Guid returns
        /// false and changes nothing.
        /// </summary>
        public bool RemoveTarget(Guid bindID)
        {
            bool bRemoved = false;
            if (_bindTargets.ContainsKey(bindID))
            {
                if (_bindTargets.Remove(bindID))
                {
                    bRemoved = true;
                }
            }
            return bRemoved;
        }

        /// <summary>
        /// Each item is cloned, so changing an item in the copy leaves this target's items
        /// unchanged.
        /// </summary>
        public object Clone()
        {
            RS232BindTarget target = new RS232BindTarget();
            foreach (RS232BindItem item in _bindTargets.Values)
            {
                target._bindTargets.Add(item.Id, (RS232BindItem)item.Clone());
            }
            return target;
        }
    }
}

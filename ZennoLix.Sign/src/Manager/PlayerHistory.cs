/*
 * Keeps player history entries in order and maps them to repeated player elements under an XML
 * playerHistory root.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Manager
{
    [Serializable]
    [XmlRoot("playerHistory")]
    public class PlayerHistory
    {
        [XmlElement("player", typeof(PlayerHistoryItem))]
        public PlayerHistoryItem[] Items
        {
            // Returns a copy, so edits to the array never reach the stored list; append through
            // Add.
            get { return _items.ToArray(); }
            set
            {
                // Assigning null is ignored and keeps the current entries.
                if (value != null)
                {
                    _items = new List<PlayerHistoryItem>(value);
                }
            }
        }

        public void Add(PlayerHistoryItem item)
        {
            _items.Add(item);
        }

        private List<PlayerHistoryItem> _items = new List<PlayerHistoryItem>();
    }
}

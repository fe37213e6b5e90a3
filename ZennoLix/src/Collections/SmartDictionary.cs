/*
 * A dictionary whose hiding indexer adds a value under a new key and overwrites it under an
 * existing one; reads go straight to the base lookup.
 */
using System.Collections.Generic;

namespace ZennoLix.Collections
{
    public class SmartDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>
    {
        /// <summary>
        /// Being `new` rather than an override, this indexer is bypassed when the object is used
        /// through a base Dictionary reference.
        /// </summary>
        public new TValue this[TKey k]
        {
            get
            {
                // A missing key throws KeyNotFoundException, as in the base dictionary.
                return base[k];
            }
            set
            {
                if (false == base.ContainsKey(k))
                {
                    base.Add(k, value);
                }
                else
                {
                    base[k] = value;
                }
                return;
            }
        }
    }
}

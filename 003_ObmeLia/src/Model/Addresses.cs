/*
 * Holds a fixed lookup from enum keys to address strings. Create fills it from pairs, the indexer
 * reads it, and WithOffset passes every value through Tools.SumHex into a new instance, leaving
 * this one unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObmeLia.Model
{
    public sealed class Addresses
    {

        private readonly Dictionary<Enum, string> map;

        private Addresses(Dictionary<Enum, string> map)
        {
            this.map = new Dictionary<Enum, string>(map);
        }

        public string this[Enum key] => map[key];

        public static Addresses Create(params KeyValuePair<Enum, string>[] pairs)
        {
            var map = new Dictionary<Enum, string>();
            foreach (var pair in pairs)
            {
                // A later pair with the same key overwrites an earlier one, and a null value is
                // stored as an empty string.
                map[pair.Key] = pair.Value ?? "";
            }
            return new Addresses(map);
        }

        public Addresses WithOffset(string offset)
        {
            return new Addresses(map.ToDictionary(kv => kv.Key, kv => Tools.SumHex(kv.Value, offset)));
        }

        public bool ContainsKey(Enum key)
        {
            return map.ContainsKey(key);
        }
    }
}

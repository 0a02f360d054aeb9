/*
 * String-keyed map that holds every JSON object, with a lookup that tolerates missing keys and a
 * merge that overwrites.
 */
using System.Collections.Generic;

namespace Infragistics
{
    public class CPDictionary : Dictionary<string, object>
    {
        public object Get(string key)
        {
            object value;
            TryGetValue(key, out value);
            return value;
        }

        public void AddAll(CPDictionary other)
        {
            foreach (KeyValuePair<string, object> entry in other)
            {
                // Assignment overwrites a duplicate key, where Add would throw.
                this[entry.Key] = entry.Value;
            }
        }
    }
}

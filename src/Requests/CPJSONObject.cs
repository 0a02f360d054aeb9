/*
 * Wraps a JSON object held as a CPDictionary and gives typed reads and writes by key.
 * CreateFromString parses text with NativeJSONUtility and accepts only an object at the root.
 * Nested objects stay as CPDictionary values, and ResolveJSONForKey wraps them when asked.
 * Wrappers built from another object or from a nested value share its dictionary instead of
 * copying it.
 */
using System;
using Newtonsoft.Json;

namespace Infragistics
{
    public class CPJSONObject
    {
        public CPJSONObject()
            : this(new CPDictionary())
        {
        }

        public CPJSONObject(CPJSONObject other)
            : this(other.Dictionary)
        {
        }

        protected CPJSONObject(CPDictionary dictionary)
        {
            Dictionary = dictionary;
        }

        public CPDictionary Dictionary { get; }

        public static CPJSONObject CreateFromString(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                return CreateFromJSONObject(NativeJSONUtility.Parse(json));
            }
            catch (JsonReaderException)
            {
                // Malformed text gives null, and a valid root that is not an object, such as an
                // array, also gives null through CreateFromJSONObject.
                return null;
            }
        }

        public static CPJSONObject CreateFromJSONObject(object json)
        {
            CPDictionary dictionary = json as CPDictionary;
            return dictionary == null ? null : new CPJSONObject(dictionary);
        }

        public CPJSONObject CloneJSON()
        {
            return CreateFromString(ConvertToString());
        }

        public bool ContainsKey(string key)
        {
            return Dictionary.ContainsKey(key);
        }

        public string ResolveStringForKey(string key)
        {
            object value = Dictionary.Get(key);
            return value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public long ResolveLongForKey(string key)
        {
            object value = Dictionary.Get(key);
            // A missing key gives 0, a string such as "42" converts to 42, and a double such as
            // 3.7 is rounded to 4.
            return value == null ? 0 : Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public CPList ResolveListForKey(string key)
        {
            return Dictionary.Get(key) as CPList;
        }

        public CPJSONObject ResolveJSONForKey(string key)
        {
            return CreateFromJSONObject(Dictionary.Get(key));
        }

        public void SetValueForKey(string key, object value)
        {
            CPJSONObject json = value as CPJSONObject;
            // A wrapper is stored as its bare dictionary, so ResolveJSONForKey, which expects a
            // CPDictionary, finds it, and serialization writes a plain JSON object.
            Dictionary[key] = json != null ? json.Dictionary : value;
        }

        public string ConvertToString()
        {
            return NativeJSONUtility.Serialize(Dictionary);
        }
    }
}

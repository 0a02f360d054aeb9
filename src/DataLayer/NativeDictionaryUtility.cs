/*
 * Copies a CPDictionary's keys, its values or its whole contents into a newly created CPList or
 * CPDictionary. Adding to or removing from the result does not change which entries the source
 * holds.
 */
namespace Infragistics
{
    public static class NativeDictionaryUtility
    {
        public static CPList GetKeys(CPDictionary dictionary)
        {
            CPList keys = new CPList();
            keys.AddRange(dictionary.Keys);
            return keys;
        }

        public static CPList GetValues(CPDictionary dictionary)
        {
            CPList values = new CPList();
            values.AddRange(dictionary.Values);
            return values;
        }

        public static CPDictionary CopyDictionary(CPDictionary dictionary)
        {
            CPDictionary copy = new CPDictionary();
            copy.AddAll(dictionary);
            return copy;
        }
    }
}

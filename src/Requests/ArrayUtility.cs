/*
 * Helpers that copy an array into a CPList and test two lists for any overlap or full containment.
 */
namespace Infragistics
{
    public static class ArrayUtility
    {
        public static CPList ToList(string[] array)
        {
            CPList list = new CPList();
            list.AddRange(array);
            return list;
        }

        public static bool ContainsAny(CPList list, CPList other)
        {
            // True when some element of list is also in other, so an empty list gives false.
            return list.Exists(other.Contains);
        }

        // True when every element of wanted is in have.
        public static bool ContainsAll(CPList wanted, CPList have)
        {
            // An empty wanted list gives true.
            return wanted.TrueForAll(have.Contains);
        }
    }
}

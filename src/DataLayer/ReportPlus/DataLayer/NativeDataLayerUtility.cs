/*
 * Helpers to test whether a boxed value is a number and to copy a CPList into a new list.
 */
namespace Infragistics.ReportPlus.DataLayer
{
    public static class NativeDataLayerUtility
    {
        public static bool IsNumber(object value)
        {
            // Only these boxed types count; uint, ulong, ushort and sbyte return false.
            return value is int || value is long || value is double || value is float || value is decimal || value is short || value is byte;
        }

        public static CPList CopyList(CPList list)
        {
            CPList copy = new CPList();
            copy.AddRange(list);
            return copy;
        }
    }
}

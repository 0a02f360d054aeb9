/*
 * Converts a CPList to a List<string> by casting each item; a non-null item that is not a string
 * throws InvalidCastException.
 */
using System.Collections.Generic;

namespace Infragistics.ReportPlus.DataLayer
{
    public static class DataLayerUtility
    {
        public static List<string> ConvertNativeStringListFromCPList(CPList list)
        {
            return list.ConvertAll(item => (string)item);
        }
    }
}

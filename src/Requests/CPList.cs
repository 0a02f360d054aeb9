/*
 * List for JSON arrays that can remove every element also found in another list.
 */
using System.Collections.Generic;

namespace Infragistics
{
    public class CPList : List<object>
    {
        public void RemoveAllInList(CPList other)
        {
            RemoveAll(other.Contains);
        }
    }
}

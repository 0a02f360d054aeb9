/*
 * Forwards the null-or-empty check to string.IsNullOrEmpty.
 */
namespace Infragistics
{
    public static class CPStringUtility
    {
        public static bool IsNullOrEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }
    }
}

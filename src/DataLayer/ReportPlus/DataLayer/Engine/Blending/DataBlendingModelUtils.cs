/*
 * Strips every square bracket from a field name, so "[Order.Id]" becomes "Order.Id".
 */
namespace Infragistics.ReportPlus.DataLayer.Engine.Blending
{
    public static class DataBlendingModelUtils
    {
        public static string RemoveBrackets(string name)
        {
            return name.Replace("[", "").Replace("]", "");
        }
    }
}

/*
 * Reads an item's CustomQuery property; it yields null when the stored value is null or not a
 * string.
 */
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.ReportPlus.DataLayer.Providers.Sql
{
    public static class SqlBasedDataSourceHelper
    {
        public const string CustomQueryPropertyName = "CustomQuery";

        public static string GetCustomQuery(BaseDataSourceItem item)
        {
            return item.Properties.GetObjectValue(CustomQueryPropertyName) as string;
        }
    }
}

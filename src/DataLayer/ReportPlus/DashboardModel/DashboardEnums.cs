/*
 * Enumerations of field data types, date aggregation levels, filter kinds, string rules and sort
 * orders used by the dashboard model.
 */
namespace Infragistics.ReportPlus.DashboardModel
{
    public enum DashboardDataType
    {
        String,
        Number,
        DateTime,
        Boolean
    }

    public enum DashboardDateAggregationType
    {
        Year,
        Quarter,
        Month,
        Day,
        Hour,
        Minute
    }

    public enum DashboardFilterEnumType
    {
        FilterByRule
    }

    public enum DashboardStringRuleType
    {
        Contains
    }

    public enum DashboardSortingType
    {
        None,
        Asc,
        Desc
    }

    public static class DashboardEnumSerialization
    {
        /// <summary>
        /// Writes the enum member name, so Quarter becomes the text "Quarter".
        /// </summary>
        public static string WriteDateAggregationType(DashboardDateAggregationType type)
        {
            return type.ToString();
        }
    }
}

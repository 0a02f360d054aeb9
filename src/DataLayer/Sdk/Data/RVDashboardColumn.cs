/*
 * Declares two enums: the data types a dashboard column can hold, and the aggregations that can be
 * applied to its values.
 */
namespace Reveal.Sdk.Data
{
    public enum RVDashboardDataType
    {
        String,
        Number,
        Date,
        DateTime,
        Time,
    }

    public enum RVDashboardAggregationType
    {
        Auto,
        CountRows,
        CountNonEmpty,
        CountDistinct,
        Min,
        Max,
        Sum,
        Avg,
        StDev,
        Variance,
    }
}

/*
 * Names the scalar, logical and aggregate functions used in query trees. It maps them to result
 * types and to Reveal SDK aggregation types, and records feature keys as disability flags in a
 * dictionary. Every aggregate name shares the AGG_ prefix, which is what IsAggregateFunction
 * tests.
 */
using Infragistics.ReportPlus.DashboardModel;
using Reveal.Sdk.Data;

namespace Infragistics.Reveal.Core
{
    public static class Functions
    {
        public const string AGG_AVERAGE = "AGG_AVERAGE";
        public const string AGG_COUNT = "AGG_COUNT";
        public const string AGG_COUNT_DISTINCT = "AGG_COUNT_DISTINCT";
        public const string AGG_COUNT_NON_EMPTY = "AGG_COUNT_NON_EMPTY";
        public const string AGG_MAX = "AGG_MAX";
        public const string AGG_MIN = "AGG_MIN";
        public const string AGG_SUM = "AGG_SUM";
        public const string AGG_STD_DEV = "AGG_STD_DEV";
        public const string AGG_VARIANCE = "AGG_VARIANCE";
        public const string AND = "AND";
        public const string OR = "OR";
        public const string CONCATENATE = "CONCATENATE";
        public const string DATETRUNC = "DATETRUNC";
        public const string CONTAINS = "CONTAINS";

        /// <summary>
        /// Lists only the three scalar functions; AND, OR and the aggregates are not in it.
        /// </summary>
        public static readonly CPList allFunctions = new CPList { CONCATENATE, DATETRUNC, CONTAINS };

        public static bool IsAggregateFunction(string functionName)
        {
            // This is a prefix check, so any name starting with AGG_ counts even if it is not
            // listed above. A null name throws NullReferenceException.
            return functionName.StartsWith("AGG_");
        }

        /// <summary>
        /// Returns a boxed DashboardDataType for the three scalar functions and null for any other
        /// name, aggregates included.
        /// </summary>
        public static object GetFunctionReturnTypeMapping(string functionName)
        {
            switch (functionName)
            {
                case CONCATENATE: return DashboardDataType.String;
                case DATETRUNC: return DashboardDataType.DateTime;
                case CONTAINS: return DashboardDataType.Boolean;
            }
            return null;
        }

        /// <summary>
        /// AGG_COUNT maps to CountRows, a row count that needs no field. Any name not listed here
        /// throws.
        /// </summary>
        public static RVDashboardAggregationType GetDashboardAggregationType(string functionName)
        {
            switch (functionName)
            {
                case AGG_AVERAGE: return RVDashboardAggregationType.Avg;
                case AGG_COUNT: return RVDashboardAggregationType.CountRows;
                case AGG_COUNT_DISTINCT: return RVDashboardAggregationType.CountDistinct;
                case AGG_COUNT_NON_EMPTY: return RVDashboardAggregationType.CountNonEmpty;
                case AGG_MAX: return RVDashboardAggregationType.Max;
                case AGG_MIN: return RVDashboardAggregationType.Min;
                case AGG_SUM: return RVDashboardAggregationType.Sum;
                case AGG_STD_DEV: return RVDashboardAggregationType.StDev;
                case AGG_VARIANCE: return RVDashboardAggregationType.Variance;
            }
            throw new System.Exception("Unknown aggregation function " + functionName);
        }
    }

    public static class Disabilities
    {
        public const string PostSummarizationFilters = "PostSummarizationFilters";
        public const string NoCaseCollation = "NoCaseCollation";
        public const string Sorting = "Sorting";
        public const string ScalarSubQueryForFilters = "ScalarSubQueryForFilters";
        public const string TableSubQueryForFilters = "TableSubQueryForFilters";

        public static void AddDisability(CPDictionary disabilities, string key)
        {
            // Stores true under the key, which is one of the constants above or an aggregation
            // key.
            disabilities[key] = true;
        }

        public static void AddAggregationTypeDisability(CPDictionary disabilities, RVDashboardAggregationType aggregationType)
        {
            // The key is "Aggregation" followed by the enum member name, so Sum gives
            // "AggregationSum".
            AddDisability(disabilities, "Aggregation" + aggregationType);
        }
    }
}

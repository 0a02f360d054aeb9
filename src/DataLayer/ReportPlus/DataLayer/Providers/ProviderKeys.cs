/*
 * Holds the "ServerAggregationMode" provider key constant.
 */
namespace Infragistics.ReportPlus.DataLayer.Providers
{
    public static class ProviderKeys
    {
        public const string ServerAggregationMode = "ServerAggregationMode";
    }
}

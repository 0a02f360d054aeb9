/*
 * Fetches the describe metadata of one Salesforce report by appending
 * "/analytics/reports/{id}/describe" to the supplied instance URL and the shared API version path.
 */
namespace Infragistics
{
    public class SalesForceDescribeReportRequest : SalesForceRequestBase
    {
        private string _reportId;
        public SalesForceDescribeReportRequest(string key, TokenState token, string baseUrl, string reportId, RequestSuccessBlock success, RequestErrorBlock error)
        : base(key, token, success, error)
        {
            _baseURL = baseUrl;
            _reportId = reportId;
        }

        public override string ResolveAction()
        {
            return "/analytics/reports/" + _reportId + "/describe";
        }
    }
}

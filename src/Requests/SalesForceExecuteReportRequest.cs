/*
 * Runs a Salesforce report by posting caller-supplied content to "/analytics/reports/{id}" under
 * the supplied base URL and the version path. The JSON reply is passed on unchanged by the base
 * class.
 */
namespace Infragistics
{
    public class SalesForceExecuteReportRequest : SalesForceRequestBase
    {
        private string _reportId;
        private string _postContent;
        public SalesForceExecuteReportRequest(string key, TokenState token, string baseUrl, string reportId, string postContent, RequestSuccessBlock success, RequestErrorBlock error)
        : base(key, token, success, error)
        {
            _baseURL = baseUrl;
            _reportId = reportId;
            _postContent = postContent;
        }

        public override string ResolveAction()
        {
            return "/analytics/reports/" + _reportId;
        }

        public override SessionHTTPMethod ResolveHTTPMethod()
        {
            return SessionHTTPMethod.POST;
        }

        public override string ResolvePostContent()
        {
            // The body is sent exactly as given, so it must already be serialized to fit the JSON
            // content type the base declares.
            return _postContent;
        }
    }
}

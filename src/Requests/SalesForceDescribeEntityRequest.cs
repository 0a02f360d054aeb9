/*
 * Requests Salesforce metadata for one object type: entity "Account" gives
 * "/sobjects/Account/describe", which is appended to the caller's base URL plus the API version
 * path.
 */
namespace Infragistics
{
    public class SalesForceDescribeEntityRequest : SalesForceRequestBase
    {
        protected string _entity;

        public SalesForceDescribeEntityRequest(string key, TokenState token, string baseUrl, string entity, RequestSuccessBlock success, RequestErrorBlock error)
        : base(key, token, success, error)
        {
            _baseURL = baseUrl;
            _entity = entity;
        }

        public override string ResolveAction()
        {
            return "/sobjects/" + _entity + "/describe";
        }
    }
}

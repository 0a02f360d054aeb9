/*
 * Asks a Salesforce instance which API versions it offers by calling the unversioned data path on
 * the bare base URL.
 */
namespace Infragistics
{
    public class SalesForceVersionRequest : SalesForceRequestBase
    {
        public SalesForceVersionRequest(string key, TokenState token, string baseUrl, RequestSuccessBlock success, RequestErrorBlock error)
        : base(key, token, success, error)
        {
            _baseURL = baseUrl;
        }

        public override string ResolveAction()
        {
            return "/services/data/";
        }


        public override string ResolveBaseURL()
        {
            return _baseURL;
        }

        public override SessionResponseType ResolveResponseType()
        {
            return SessionResponseType.STRING;
        }

        public override object ProcessStringResponse(string response)
        {
            // The reply is read as text and wrapped, so a top-level array such as [{...}] becomes
            // {"result": [{...}]}, which the object parser accepts. The array is then returned as
            // a list.
            CPJSONObject json = CPJSONObject.CreateFromString("{ \"result\" : " + response + "}");

            if (json.ContainsKey("result"))
            {
                return json.ResolveListForKey("result");
            }
            return null;
        }
    }
}

/*
 * Lists the object types available on the given Salesforce instance.
 */
namespace Infragistics
{
    public class SalesForceListObjectsRequest : SalesForceRequestBase
    {
        public SalesForceListObjectsRequest(string key, TokenState token, string baseUrl, RequestSuccessBlock success, RequestErrorBlock error)
        : base(key, token, success, error)
        {
            // Replaces the instance URL the base constructor read from the token.
            _baseURL = baseUrl;
        }

        public override string ResolveAction()
        {
            return "/sobjects/";
        }
        
        public override object ProcessJSONResponse(CPJSONObject response)
        {
            // Returns the "sobjects" array, or null when the reply lacks that key.
            if (response.ContainsKey("sobjects"))
            {
                return response.ResolveListForKey("sobjects");
            }
            return null;
        }
    }
}

/*
 * Asks the server for a generic OAuth login URL by posting the provider type and the redirect URL
 * as JSON. The reply object is returned as-is for the caller to read.
 */
namespace Infragistics
{
    public class ServerOAuthLoginUrlRequest(string contextId,
        int providerType,
        string redirectUrl,
        RequestSuccessBlock success,
        RequestErrorBlock error) : InfragisticsAPIRequestBase(contextId, "ServerOAuthLoginUrl", success, error)
    {
        public override string ResolveAction()
        {
            return "dashboard/editor/generic_oauth/loginurl";
        }

        public override SessionHTTPMethod ResolveHTTPMethod()
        {
            return SessionHTTPMethod.POST;
        }

        public override SessionResponseType ResolveResponseType()
        {
            return SessionResponseType.JSON;
        }

        public override string ResolvePostContent()
        {
            CPJSONObject json = new CPJSONObject();
            // The provider type is written as an integer and the redirect URL as a string, for
            // example {"providerType": 3, "redirectUrl": "..."}.
            json.SetValueForKey("providerType", _providerType);
            json.SetValueForKey("redirectUrl", _redirectUrl);
            return json.ConvertToString();
        }

        public override object ProcessJSONResponse(CPJSONObject response)
        {
            return response;
        }

        private int _providerType = providerType;
        private string _redirectUrl = redirectUrl;
    }
}

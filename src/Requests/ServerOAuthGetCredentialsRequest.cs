/*
 * Posts a provider id and a session id as JSON to the server's generic OAuth credentials action
 * and returns the JSON reply unchanged. The primary-constructor values are captured into readonly
 * fields, which are read when the body is built.
 */
namespace Infragistics
{
    public class ServerOAuthGetCredentialsRequest(string contextId,
        string providerId,
        string sessionId,
        RequestSuccessBlock success,
        RequestErrorBlock error) : InfragisticsAPIRequestBase(contextId, "ServerOAuthGetCredentials", success, error)
    {
        public override string ResolveAction()
        {
            return "dashboard/editor/generic_oauth/credentials";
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
            // Produces a two-key object of the form {"providerId": ..., "sessionId": ...},
            // serialized to a string for the post.
            json.SetValueForKey("providerId", _providerId);
            json.SetValueForKey("sessionId", _sessionId);
            return json.ConvertToString();
        }

        public override object ProcessJSONResponse(CPJSONObject response)
        {
            return response;
        }

        private readonly string _providerId = providerId;
        private readonly string _sessionId = sessionId;
    }
}

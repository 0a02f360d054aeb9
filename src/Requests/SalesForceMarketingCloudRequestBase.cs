/*
 * Defines base types for Marketing Cloud requests, which use a caller-supplied
 * GenericOAuthProvider instead of building one from the token. The plain base leaves the URL in
 * _baseURL for subclasses to fill. The SOAP subclass fills it from the token's
 * "soap_instance_url", points every call at Service.asmx under it, and declares XML in both
 * directions, returning the parsed XML proxy untouched.
 */
namespace Infragistics
{
    public abstract class SalesForceMarketingCloudRequestBase : OAuthRequestBase
    {
        private GenericOAuthProvider _genericOAuthProvider;
        protected string _baseURL;

        public SalesForceMarketingCloudRequestBase(string key, GenericOAuthProvider oauthProvider, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
        : base(key, token, success, error)
        {
            _genericOAuthProvider = oauthProvider;
        }

        public override string ResolveBaseURL()
        {
            return _baseURL;
        }

        protected override OAuthProvider ResolveProvider(string contextId, TokenState token)
        {
            return _genericOAuthProvider;
        }
    }

    public abstract class SalesForceMarketingCloudSoapRequestBase : SalesForceMarketingCloudRequestBase
    {
        public SalesForceMarketingCloudSoapRequestBase(string key, GenericOAuthProvider oauthProvider, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
        : base(key, oauthProvider, token, success, error)
        {
            if (token != null)
            {
                // No separator is inserted before "Service.asmx", so this stored value needs its
                // trailing slash for the path to form correctly. With a null token the URL stays
                // null.
                _baseURL = token.Token.ResolveStringForKey("soap_instance_url");
            }
        }

        public override string ResolveBaseURL()
        {
            return base.ResolveBaseURL() + "Service.asmx";
        }

        public override SessionResponseType ResolveResponseType()
        {
            return SessionResponseType.XML;
        }

        public override SessionContentType ResolveContentType()
        {
            return SessionContentType.XML;
        }

        public override object ProcessXMLResponse(NativeXmlProxy response)
        {
            return response;
        }
    }
}

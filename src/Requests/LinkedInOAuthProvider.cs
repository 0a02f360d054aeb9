using System;

namespace Infragistics
{
	/// <summary>
	/// A provider for generating the LinkedIn Marketing API OAuth urls.
	/// 
	/// https://docs.microsoft.com/en-us/linkedin/marketing/getting-started?view=linkedin-rest-all
	/// </summary>
	public class LinkedInOAuthProvider : OAuthProvider
	{
        private static readonly String ApiBase = "https://api.linkedin.com/rest";
        /// <summary>
        /// Sent with VersionHeaderValue on every /me request built below.
        /// </summary>
        private static readonly String VersionHeaderKey = "LinkedIn-Version";
        /// <summary>
        /// Version header value (format: YYYYMM). Must be updated periodically.
        /// Versions are supported for approximately 1 year from release date.
        /// </summary>
        private static readonly String VersionHeaderValue = "202601";

        /// <summary>
        /// Constructor that takes in the keys needed for generating.
        /// </summary>
        /// <param name="keys"></param>
        public LinkedInOAuthProvider(string contextId, OAuthKeys keys)
            : base(contextId, keys)
		{
		}

        public LinkedInOAuthProvider(OAuthKeys keys)
            : base(keys)
		{
		}

        public override CloudProviderType CloudProvider
        {
            get
            {
                return CloudProviderType.LinkedIn;
            }
        }

        /// <summary>
        /// The base authorization url for LinkedIn.
        /// </summary>
        /// <returns></returns>
        public override string GetAuthURL()
		{
			return "https://www.linkedin.com/oauth/v2/authorization";
		}

        /// <summary>
        /// The base get token url for LinkedIn.
        /// </summary>
        /// <returns></returns>
        public override string GetTokenURL()
		{
			return "https://www.linkedin.com/oauth/v2/accessToken";
		}

        /// <summary>
        /// The id of the account used.
        /// </summary>
        /// <param name="tokenState"></param>
        /// <returns></returns>
        public static string AccountId(TokenState tokenState)
		{
            // The account id is read from the stored token's AdditionalIdentifier, not fetched
            // from LinkedIn.
            return tokenState.AdditionalIdentifier;
		}

        public override string GetAuthAction()
		{
			// Empty because GetAuthURL and GetTokenURL already return the full endpoint paths.
			return "";
		}

        public override string GetTokenAction()
		{
			return "";
		}

        public override void AddAdditionalAccessCodeParams(CPDictionary json)
        {
            // One comma-separated scope string. LinkedInOrganicOAuthProvider overrides this with
            // its own list, so changes here do not reach it.
            json["scope"] = "r_basicprofile,r_ads,r_ads_reporting,r_organization_social";
        }

        public static IRequest RetrieveUserDataRequest(string contextId, TokenState tokenState, RequestSuccessBlock accountSuccess, RequestErrorBlock error)
        {
            // Keys are null here; only the context and the token are needed to build the /me
            // request.
            return RetrieveUserDataRequest(contextId, new LinkedInOAuthProvider(contextId, null), tokenState, accountSuccess, error);
		}

        /// <summary>
        /// Subclasses pass their own provider instance so the request carries that provider's type
        /// while sharing the same URL and handler.
        /// </summary>
        protected static IRequest RetrieveUserDataRequest(string contextId, LinkedInOAuthProvider oauthProvider, TokenState tokenState, RequestSuccessBlock accountSuccess, RequestErrorBlock error)
        {
            return new HttpRequestBuilder(oauthProvider, tokenState)
                .SetURL(ApiBase)
                .AppendStringToURL("/me")
                .AddHeader(VersionHeaderKey, VersionHeaderValue)
                .SetJSONSuccessHandler(new CPJSONObjectBlock(json =>
                {
                    // The first argument is always null; only the parsed user info is passed on.
                    accountSuccess(null, new LinkedInAccountUserInfo(json));
                }))
                .SetRequestErrorBlock(error)
                .Build();
		}
        public static string AccountId(string providerJsonStr)
        {
            // An unparsable string gives a null account id rather than an exception.
            CPJSONObject json = CPJSONObject.CreateFromString(providerJsonStr);
            if (json == null)
            {
                return null;
            }
            return LinkedInOAuthProvider.AccountId(TokenState.LoadFromJSON(json));
        }
    }
}

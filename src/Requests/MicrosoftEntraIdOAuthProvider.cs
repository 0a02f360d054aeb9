/*
 * Configures OAuth for Microsoft Entra ID. It supplies the v2.0 authorization base, forces the
 * account chooser and asks for the code in the query string. It also turns on scope and
 * URL-encoding for token requests and reports the MicrosoftEntraId provider type. User info is not
 * fetched over HTTP: RetrieveUserDataRequest returns a request that decodes claims from the
 * existing access token. Account ids come from a stored token-state JSON string through its
 * AdditionalIdentifier.
 */
using System;

namespace Infragistics
{
    /// <summary>
    /// A provider for generating the Microsoft Entra ID (formerly Azure AD) OAuth2 <see cref="OAuthProvider"/>.
    /// Credentials can be retrieved via the <a href="https://entra.microsoft.com/">Microsoft Entra
    /// Admin Center</a>.
    /// </summary>
    public class MicrosoftEntraIdOAuthProvider : OAuthProvider
    {
        public MicrosoftEntraIdOAuthProvider(string contextId, OAuthKeys keys) : base(contextId, keys)
        {
        }

        public MicrosoftEntraIdOAuthProvider(OAuthKeys keys) : base(keys)
        {
        }

        public static IRequest RetrieveUserDataRequest(string contextId, TokenState tokenState, RequestSuccessBlock accountSuccess, RequestErrorBlock error)
        {
            // No network call is made: this request reads the user claims from the access token
            // already held in tokenState, and reports an error if that token is empty.
            return new MicrosoftEntraIdGetAccountInfoRequest(contextId, tokenState, accountSuccess, error);
        }

        /// <summary>
        /// The base auth url.
        /// </summary>
        /// <returns></returns>
        public override string GetAuthURL()
        {
            return "https://login.microsoftonline.com/common/oauth2/v2.0/";
        }
        public override void AddAdditionalAccessCodeParams(CPDictionary json)
        {
            // select_account makes the sign-in page show the account chooser even when a session
            // is already active.
            json["prompt"] = "select_account";
        }

        public override string GetResponseMode()
        {
            return "query";
        }

        public override bool ShouldIncludeScopeInGetTokenRequest()
        {
            return true;
        }

        public override bool ShouldURLEncodeParams()
        {
            return true;
        }

        public override CloudProviderType CloudProvider
        {
            get
            {
                return CloudProviderType.MicrosoftEntraId;
            }
        }

        public override string GetLogoutUrl()
        {
            return "https://login.microsoftonline.com/common/oauth2/v2.0/logout";
        }

        public static string AccountId(string providerJsonString)
        {
            CPJSONObject json = CPJSONObject.CreateFromString(providerJsonString);
            // Input that cannot be parsed yields null rather than loading a TokenState.
            if (json == null)
            {
                return null;
            }
            return AccountId(TokenState.LoadFromJSON(json));
        }

        private static String AccountId(TokenState tokenState)
        {
            return tokenState.AdditionalIdentifier;
        }
    }
}

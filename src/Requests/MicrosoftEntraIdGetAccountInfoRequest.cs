using System;

/// <summary>
/// A request that is used to obtain a Microsoft Entra ID (formerly Azure AD) account user info.
/// </summary>
namespace Infragistics
{
    /// <summary>
    /// A request that is used to obtain a Microsoft Entra ID (formerly Azure AD) account user info.
    /// This implementation handles the different response structure from Microsoft Entra ID
    /// where the account info is directly returned as a JSON object rather than wrapped in an "account" property.
    /// </summary>
    public class MicrosoftEntraIdGetAccountInfoRequest : OAuthRequestBase
    {
        /// <summary>
        /// Builds user info from the access token's own claims; no HTTP call is made.
        /// </summary>
        public MicrosoftEntraIdGetAccountInfoRequest(TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
            : base("MicrosoftEntraIdGetAccountInfo", token, success, error)
        {
        }

        public MicrosoftEntraIdGetAccountInfoRequest(string contextId, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
            : base(contextId, "MicrosoftEntraIdGetAccountInfo", token, success, error)
        {
        }


        override public String ResolveBaseURL()
        {
            // Microsoft Entra ID doesn't require a base URL for OIDC, so we return null
            // The request will be handled differently in Execute()
            return null;
        }

        override public String ResolveAction()
        {
            // No action needed for OIDC as we don't use HTTP
            return null;
        }

        override protected OAuthProvider ResolveProvider(string contextId, TokenState token)
        {
            // The provider is rebuilt from the keys stored on the token.
            return new MicrosoftEntraIdOAuthProvider(contextId, token.ProviderKeys);
        }

        /// <summary>
        /// Success or Error is called synchronously from inside Execute.
        /// </summary>
        override public void Execute()
        {
            // For Microsoft Entra ID, we don't need to make any HTTP requests
            // We simply obtain account info from the existing token.
            String accessToken = TokenState.Token.GetAccessToken();
            // A null or empty access token goes to Error, and Success is never called in that
            // case.
            if (!CPStringUtility.IsNullOrEmpty(accessToken))
            {
                // The decoded payload JSON is passed as is; MicrosoftEntraIdAccountUserInfo reads
                // oid, unique_name and name from it.
                JWTDecoder jwtDecoder = JWTDecoder.Decode(accessToken);
                Success(new MicrosoftEntraIdAccountUserInfo(jwtDecoder.Json));
            }
            else
            {
                // No valid token available
                Error(new CloudError("No valid token available for user information extraction", null));
            }
        }
    }
}

/*
 * Holds one signed-in account's state and restores it from saved JSON. Token wraps the provider's
 * token response and reads its fields by key. TokenState groups the token with the provider type,
 * keys and user info, and LoadFromJSON rebuilds it, choosing a user-info class by provider.
 * RefreshToken starts a refresh request for this state with a callback tied to the original
 * request.
 */
using System;
using System.Collections.Generic;

namespace Infragistics
{
    public class Token : CPJSONObject
    {
        public Token(CPJSONObject json)
            : base(json)
        {
        }

        public string GetAccessToken()
        {
            return ResolveStringForKey("access_token");
        }

        public string GetRefreshToken()
        {
            return ResolveStringForKey("refresh_token");
        }

        public string GetIDToken()
        {
            return ResolveStringForKey("id_token");
        }

        // The SharePoint site URL.
        public string GetEndPoint()
        {
            return ResolveStringForKey("endpoint");
        }
    }

    // The app's keys for each provider.
    public class CloudKeysFactory : Dictionary<CloudProviderType, NativeCloudKeys>
    {
        public NativeCloudKeys ResolveKeys(CloudProviderType provider)
        {
            NativeCloudKeys keys;
            // A provider with no registered keys gives null.
            TryGetValue(provider, out keys);
            return keys;
        }
    }

    public class TokenState
    {
        public Token Token { get; set; }

        public string AdditionalIdentifier { get; set; }

        public CloudAccountUserInfo UserInfo { get; set; }

        public OAuthKeys ProviderKeys { get; set; }

        public CloudProviderType Provider { get; set; }

        public string ContextId { get; set; }

        public CloudKeysFactory RequestFactory { get; set; }

        // Reads {"token":{...},"provider":"SalesForce","additionalIdentifier":"...","userInfo":{...}}.
        public static TokenState LoadFromJSON(CPJSONObject json)
        {
            TokenState state = new TokenState();
            CloudProviderType provider;
            // A missing or unknown name leaves Generic, the enum's default value, and the name
            // match is case-sensitive.
            Enum.TryParse(json.ResolveStringForKey("provider"), out provider);
            state.Provider = provider;
            state.AdditionalIdentifier = json.ResolveStringForKey("additionalIdentifier");
            CPJSONObject token = json.ResolveJSONForKey("token");
            if (token != null)
            {
                // Token shares the nested dictionary with json, so it reads the loaded values
                // directly.
                state.Token = new Token(token);
            }
            CPJSONObject userInfo = json.ResolveJSONForKey("userInfo");
            if (userInfo != null)
            {
                state.UserInfo = CreateUserInfo(provider, userInfo);
            }
            return state;
        }

        private static CloudAccountUserInfo CreateUserInfo(CloudProviderType provider, CPJSONObject json)
        {
            // Providers without a dedicated class, such as Microsoft or Generic, get the base
            // class, whose getters all return null.
            switch (provider)
            {
                case CloudProviderType.QuickBooks:
                    return new QuickBooksUserInfo(json);
                case CloudProviderType.SalesForce:
                    return new SalesForceAccountUserInfo(json);
                case CloudProviderType.LinkedIn:
                case CloudProviderType.LinkedInOrganic:
                    return new LinkedInAccountUserInfo(json);
                case CloudProviderType.MicrosoftEntraId:
                    return new MicrosoftEntraIdAccountUserInfo(json);
                default:
                    return new CloudAccountUserInfo(json);
            }
        }

        public static CPJSONObject ConvertPayloadToJSON(string jwt)
        {
            // Null when the token is malformed, because Decode always returns a decoder and only
            // its Json can be null.
            return JWTDecoder.Decode(jwt).Json;
        }

        // Gets a new token with the refresh token, then runs the request again.
        public void RefreshToken(OAuthRequestBase request, bool force)
        {
            // The callback's first handler runs request again with Execute, and its second handler
            // passes the error to request.Error.
            new OAuthRefreshTokenRequest("RefreshToken", this, request.Provider,
                new RQTokenStateRefreshCallback(state => request.Execute(), error => request.Error(error))).Execute();
        }
    }
}

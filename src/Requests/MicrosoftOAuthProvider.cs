using System;

namespace Infragistics
{
    /// <summary>
    /// A provider for generating the Microsoft OAuth urls.
    /// </summary>
    public class MicrosoftOAuthProvider : OAuthProvider
    {
        /// <summary>
        /// True selects the unversioned oauth2 endpoint with a Graph resource. False selects the
        /// v2.0 endpoint without one.
        /// </summary>
        private bool _useAzure;
        private CloudProviderType _subProviderType;

        /// <summary>
        /// Constructor that takes in the keys needed for generating.
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="useAzure"></param>
        public MicrosoftOAuthProvider(string contextId, OAuthKeys keys, bool useAzure)
            : base(contextId, keys)
        {
            _useAzure = useAzure;
            _subProviderType = CloudProviderType.Microsoft;
        }

        public MicrosoftOAuthProvider(string contextId, OAuthKeys keys, bool useAzure, CloudProviderType subProviderType)
            : base(contextId, keys)
        {
            _useAzure = useAzure;
            _subProviderType = subProviderType;
        }

        public MicrosoftOAuthProvider(OAuthKeys keys, bool useAzure)
            : base(keys)
        {
            _useAzure = useAzure;
            _subProviderType = CloudProviderType.Microsoft;
        }

        public MicrosoftOAuthProvider(OAuthKeys keys, bool useAzure, CloudProviderType subProviderType)
            : base(keys)
        {
            _useAzure = useAzure;
            _subProviderType = subProviderType;
        }

        /// <summary>
        /// The base authorization URL for Microsoft.
        /// </summary>
        /// <returns></returns>
        public override String GetAuthURL()
        {
            // Both target the common tenant, which accepts any account type.
            return _useAzure ? "https://login.microsoftonline.com/common/oauth2/" : "https://login.microsoftonline.com/common/oauth2/v2.0/";
        }

        /// <summary>
        /// Gets the resource that is needed when obtaining the auth code.
        /// </summary>
        /// <returns></returns>
        public override string GetResource()
        {
            // Only the unversioned endpoint takes a resource; v2.0 gets null.
            if (_useAzure)
            {
                return "https://graph.microsoft.com/";
            }
            return null;
        }



        /// <summary>
        /// Microsoft specific query params for obtaining the auth url.
        /// </summary>
        /// <param name="json"></param>
        public override void AddAdditionalAccessCodeParams(CPDictionary json)
        {
            // Forces the account chooser so the user can pick another signed-in account.
            json["prompt"] = "select_account";
        }

        public override String GetResponseMode()
        {
            // The auth code comes back in the redirect URL's query string.
            return "query";
        }

        public override bool ShouldIncludeScopeInGetTokenRequest()
        {
            return true;
        }

        public override string GetLogoutUrl()
        {
            // The same fixed URL is also exposed statically as ProviderLogoutUrl for callers
            // without an instance.
            return ProviderLogoutUrl;
        }

        public String GetAdminLoginUrl()
        {
            return "https://login.microsoftonline.com/common/";
        }

        public override bool ShouldURLEncodeParams()
        {
            return true;
        }

        public static String ProviderLogoutUrl
        {
            get
            {
                return "https://login.microsoftonline.com/logout.srf";
            }
        }
        public override CloudProviderType CloudProvider
        {
            get
            {
                // Microsoft unless a constructor was given a sub-provider type, so one class can
                // report several provider types.
                return _subProviderType;
            }
        }
    }
}

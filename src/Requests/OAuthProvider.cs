/*
 * Describes one OAuth service to the request classes. A provider holds the app's keys and answers
 * questions about URLs, actions and options through virtual methods. By default the token URL
 * equals the auth URL, the actions are authorize and token, and scope, URL-encoding and two-legged
 * mode are off. GenericOAuthProvider takes both URLs and the two-legged flag from its constructor.
 */
namespace Infragistics
{
    public abstract class OAuthProvider
    {
        public OAuthProvider(string contextId, OAuthKeys keys)
        {
            Keys = keys;
        }

        public OAuthProvider(OAuthKeys keys)
            : this(null, keys)
        {
        }

        public OAuthKeys Keys { get; }

        public abstract CloudProviderType CloudProvider { get; }

        public abstract string GetAuthURL();

        public virtual string GetTokenURL()
        {
            // OAuthGetTokenRequest joins this URL and GetTokenAction by plain concatenation, so
            // the URL must end with its own separator before the action.
            return GetAuthURL();
        }

        public virtual string GetAuthAction()
        {
            return "authorize";
        }

        public virtual string GetTokenAction()
        {
            return "token";
        }

        public virtual void AddAdditionalAccessCodeParams(CPDictionary json)
        {
        }

        public virtual string GetResource()
        {
            return null;
        }

        public virtual string GetResponseMode()
        {
            return null;
        }

        public virtual string GetLogoutUrl()
        {
            return null;
        }

        public virtual bool ShouldIncludeScopeInGetTokenRequest()
        {
            // When true, OAuthGetTokenRequest adds the keys' scope to the token parameters.
            return false;
        }

        public virtual bool ShouldURLEncodeParams()
        {
            return false;
        }

        public virtual bool IsTwoLegged()
        {
            return false;
        }

        public virtual bool SupportsRedirectForRefreshToken
        {
            get
            {
                return true;
            }
        }
    }

    public class GenericOAuthProvider : OAuthProvider
    {
        private string _authURL;
        private string _tokenURL;
        private bool _twoLegged;

        public GenericOAuthProvider(string contextId, OAuthKeys keys, string authURL, string tokenURL, bool twoLegged)
            : base(contextId, keys)
        {
            _authURL = authURL;
            _tokenURL = tokenURL;
            _twoLegged = twoLegged;
        }

        public override CloudProviderType CloudProvider
        {
            get
            {
                return CloudProviderType.Generic;
            }
        }

        public override string GetAuthURL()
        {
            return _authURL;
        }

        public override string GetTokenURL()
        {
            return _tokenURL;
        }

        public override string GetTokenAction()
        {
            // An empty action means the token request goes to the token URL exactly as passed to
            // the constructor.
            return "";
        }

        public override bool IsTwoLegged()
        {
            return _twoLegged;
        }
    }

    public class OAuthKeys
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string RedirectURI { get; set; }

        public string Scope { get; set; }
    }

    /// <summary>
    /// Adds no members and is the key type stored per provider in CloudKeysFactory.
    /// </summary>
    public class NativeCloudKeys : OAuthKeys
    {
    }

    public static class SharePointProviderUtility
    {
        public static readonly string DiscoveryResource = "https://api.office.com/discovery/";
    }
}

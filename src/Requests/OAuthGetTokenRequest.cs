/*
 * Exchanges an authorization code for a token at the provider's token endpoint. The URL is the
 * provider's token URL followed by its token action. The parameters from ResolveParams go in a
 * form-encoded POST body, or into the query string if a subclass switches to GET. Subclasses can
 * rename the grant type and the code key, or change how scope and redirect are handled.
 */
using System;
using System.Collections.Generic;

namespace Infragistics
{
    public class OAuthGetTokenRequest : RequestBase
    {
        public OAuthGetTokenRequest(string key, OAuthProvider provider, string code, RequestSuccessBlock success, RequestErrorBlock error)
            : base(null, key, success, error)
        {
            Provider = provider;
            Code = code;
        }

        public OAuthProvider Provider { get; }

        public string Code { get; set; }

        public virtual string ResolveGrantType()
        {
            return "authorization_code";
        }

        public virtual string ResolveCodeKey()
        {
            return "code";
        }

        public virtual bool ShouldIncludeScope()
        {
            return Provider.ShouldIncludeScopeInGetTokenRequest();
        }

        protected virtual bool SupportsRedirect
        {
            get
            {
                return Provider.Keys != null && Provider.Keys.RedirectURI != null;
            }
        }

        public override string ResolveBaseURL()
        {
            return Provider.GetTokenURL();
        }

        public override string ResolveAction()
        {
            // GET puts the parameters in the query string, while POST, the default, leaves the URL
            // bare and sends them through ResolvePostContent.
            if (ResolveHTTPMethod() == SessionHTTPMethod.GET)
            {
                return Provider.GetTokenAction() + "?" + ResolveParams();
            }
            return Provider.GetTokenAction();
        }

        public override SessionHTTPMethod ResolveHTTPMethod()
        {
            return SessionHTTPMethod.POST;
        }

        public override SessionContentType ResolveContentType()
        {
            return SessionContentType.FormURLEncoded;
        }

        public override string ResolvePostContent()
        {
            return ResolveHTTPMethod() == SessionHTTPMethod.POST ? ResolveParams() : null;
        }

        private string ResolveParams()
        {
            // Missing keys fall back to an empty set, so the client fields are left out instead of
            // throwing.
            OAuthKeys keys = Provider.Keys ?? new OAuthKeys();
            List<string> pairs = new List<string>();
            AddParam(pairs, "grant_type", ResolveGrantType());
            AddParam(pairs, ResolveCodeKey(), Code);
            AddParam(pairs, "client_id", keys.ClientId);
            AddParam(pairs, "client_secret", keys.ClientSecret);
            if (SupportsRedirect)
            {
                AddParam(pairs, "redirect_uri", keys.RedirectURI);
            }
            if (ShouldIncludeScope())
            {
                AddParam(pairs, "scope", keys.Scope);
            }
            return string.Join("&", pairs);
        }

        private static void AddParam(List<string> pairs, string key, string value)
        {
            // Null values are dropped, and both key and value are percent-encoded, so a code "a b"
            // is sent as code=a%20b.
            if (value != null)
            {
                pairs.Add(Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value));
            }
        }
    }
}

/*
 * Serves as the base for SharePoint REST requests. Each call goes to the "_api" path under
 * SitePath, and the provider is rebuilt per request from the token's keys and its stored
 * "resource" value.
 */
using System;

namespace Infragistics
{
	public abstract  class SharePointRequestBase : OAuthRequestBase
	{
		public SharePointRequestBase(string contextId, string key, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
		: base(contextId, key, token, success, error)
		{
		}

		public SharePointRequestBase(string contextId, string key, TokenState token, RequestSuccessBlock success, RequestErrorBlock error, SessionRequestProgressUpdateBlock progress, SessionRequestFileDownloadedBlock downloaded)
		: base(contextId, key, token, success, error, progress, downloaded)
		{
		}

		public string SitePath { get; set; }
		public override string ResolveBaseURL()
		{
			// Avoids a doubled slash: "site/" and "site" both give "site/_api".
			if (NativeStringUtility.EndsWith(SitePath, "/"))
				return SitePath + "_api";

			return SitePath + "/_api";
		}

		protected override OAuthProvider ResolveProvider(string contextId, TokenState token)
		{
			return CreateProvider(contextId, token);
		}

		protected string AdditionalIdentifier
		{
			get
			{
				if (TokenState == null)
					return null;

				return TokenState.AdditionalIdentifier;
			}
		}

		public static SharePointOAuthProvider CreateProvider(string contextId, TokenState token)
		{
			// A null token yields a provider with no keys and no Endpoint, so GetResource falls
			// back to the discovery resource.
			SharePointOAuthProvider provider = new SharePointOAuthProvider(contextId, token != null ? token.ProviderKeys : null);

			if (token != null)
			{
				provider.Endpoint = token.Token.ResolveStringForKey("resource");
			}

			return provider;
		}
	}
}

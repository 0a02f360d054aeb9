/*
 * Configures a Microsoft OAuth provider for SharePoint. It URL-encodes parameters and carries an
 * optional Endpoint that names the resource the token is requested for. Without an Endpoint, the
 * resource falls back to the discovery resource from SharePointProviderUtility.
 */
namespace Infragistics
{
	public class SharePointOAuthProvider : MicrosoftOAuthProvider
	{
		public SharePointOAuthProvider(string contextId, OAuthKeys keys)
		: base(contextId, keys, true) { }
		public SharePointOAuthProvider(OAuthKeys keys)
		: base(keys, true) { }

		/// <summary>
		/// Settable only within the assembly, which lets SharePointRequestBase.CreateProvider fill
		/// it from the token.
		/// </summary>
		public string Endpoint { get; internal set; }

		public override bool ShouldURLEncodeParams()
		{
			return true;
		}

		public override CloudProviderType CloudProvider { get { return CloudProviderType.SharePoint; } }

		public SharePointOAuthProvider(string contextId, OAuthKeys keys, string resource) : base(contextId, keys, true, CloudProviderType.SharePoint)
		{
			this.Endpoint = resource;
		}

		public SharePointOAuthProvider(OAuthKeys keys, string resource) : base(keys, true, CloudProviderType.SharePoint)
		{
			this.Endpoint = resource;
		}

		public override string GetResource()
		{
			if (Endpoint == null)
				return SharePointProviderUtility.DiscoveryResource;
			return Endpoint;
		}

		/**
		 * Adds prompt = select_account to force user to choose the credentials
		 */
		public override void AddAdditionalAccessCodeParams(CPDictionary json)
		{
			json["prompt"] = "select_account";

			// The client SKU and version parameters are added only when a specific resource
			// endpoint is known.
			if (Endpoint != null)
			{
				json["x-client-SKU"] = "ID_NET";
				json["x-client-ver"] = "1.0.40306.1554";
			}
		}
	}
}

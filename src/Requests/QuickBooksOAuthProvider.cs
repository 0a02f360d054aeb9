/*
 * Supplies the QuickBooks OAuth settings and REST endpoints that the QuickBooks request classes
 * build on. It covers the authorization and token endpoints with their action segments, a helper
 * that pulls the account id out of stored provider JSON, and static URL builders. The static
 * UseSandbox flag drives each sandbox-or-production choice in the parameterless helpers, so the
 * user-info URL, the API base URL and the reported environment name agree with each other.
 */
namespace Infragistics
{
	public class QuickBooksOAuthProvider : OAuthProvider
	{

		public QuickBooksOAuthProvider(string contextId, OAuthKeys keys)
		: base(contextId, keys) { }

		public QuickBooksOAuthProvider(OAuthKeys keys)
		: base(keys) { }

		public override CloudProviderType CloudProvider { get { return CloudProviderType.QuickBooks; } }

		public override string GetAuthURL()
		{
			return "https://appcenter.intuit.com/connect/";
		}

		public override string GetAuthAction()
		{
			return "oauth2";
		}

		/// <summary>
		/// Returns null when the JSON does not parse or the loaded token state has no user info;
		/// otherwise it returns the id held by that user info.
		/// </summary>
		public static string AccountId(string providerJson)
		{
			var prov = CPJSONObject.CreateFromString(providerJson);

			if (prov == null)
				return null;

			var state = TokenState.LoadFromJSON(prov);

			if (state.UserInfo == null)
				return null;

			return state.UserInfo.GetUserId();
		}
        #region * Token

        public override string GetTokenURL()
		{
			return "https://oauth.platform.intuit.com/oauth2/v1/tokens/";
		}
        
		public override string GetTokenAction()
		{
			return "bearer";
		}

        public override void AddAdditionalAccessCodeParams(CPDictionary json)
        {
            base.AddAdditionalAccessCodeParams(json);
        }
        #endregion

        public override bool ShouldURLEncodeParams()
		{
			return true;
		}

		public static readonly string EnvironmentProperty = "environment";

		public static readonly string EnvironmentSandbox = "sandbox";
		public static readonly string EnvironmentProduction = "production";

		#region * REST BASE URL 
		/// <summary>
		/// Being false, the parameterless helpers below pick the production hosts and
		/// GetEnvironment reports the production name.
		/// </summary>
		private static readonly bool UseSandbox = false;

		public static string GetUserInfoUrl()
		{
			return UseSandbox ? "https://sandbox-accounts.platform.intuit.com/v1/openid_connect/userinfo" : "https://accounts.platform.intuit.com/v1/openid_connect/userinfo";
		}

		public static string GetBaseUrl()
		{
			return GetBaseUrl(UseSandbox);
		}


		/// <summary>
		/// Appends the company path to the base URL; realm "123" gives the base followed by
		/// "v3/company/123/". The trailing slash lets actions be appended directly.
		/// </summary>
		public static string GetRealmBaseUrl(string realmId)
		{
			return GetBaseUrl() + "v3/company/" + realmId + "/";
		}

		public static string GetBaseUrl(bool sandbox)
		{
			return sandbox ? "https://sandbox-quickbooks.api.intuit.com/" : "https://quickbooks.api.intuit.com/";
		}

		public static string GetEnvironment()
		{
			return UseSandbox ? EnvironmentSandbox : EnvironmentProduction;
		}
		#endregion

		public override string GetLogoutUrl()
		{
			return null;
		}
	}
}

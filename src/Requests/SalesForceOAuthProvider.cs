/*
 * Holds the Salesforce OAuth settings. Authorization and token requests share one login base, and
 * logout uses the revoke endpoint, which is also exposed statically for use without an instance.
 */
namespace Infragistics
{
	/// <summary>
	/// * https://force.com
	/// </summary>
	public class SalesForceOAuthProvider : OAuthProvider
	{
		public SalesForceOAuthProvider(string contextId, OAuthKeys keys)
		: base(contextId, keys) { }
		public SalesForceOAuthProvider(OAuthKeys keys)
		: base(keys) { }

		public override string GetAuthURL()
		{
			return "https://login.salesforce.com/services/oauth2/";
		}

		public override string GetTokenURL()
		{
			return "https://login.salesforce.com/services/oauth2/";
		}

		public static string ProviderLogoutUrl
		{
			get { return "https://login.salesforce.com/services/oauth2/revoke"; }
		}

		public override string GetLogoutUrl()
		{
			return ProviderLogoutUrl;
		}

		public override void AddAdditionalAccessCodeParams(CPDictionary json)
		{
			// The base is not called, so prompt=login is the only extra parameter added here; it
			// makes the login page ask for credentials every time.
			json["prompt"] = "login";
		}

		public override CloudProviderType CloudProvider { get { return CloudProviderType.SalesForce; } }
	}
}

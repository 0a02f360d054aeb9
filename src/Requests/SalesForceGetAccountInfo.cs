/*
 * Posts to the Salesforce login host's userinfo endpoint with no content type and wraps the JSON
 * reply in a SalesForceAccountUserInfo. Overriding ResolveBaseURL bypasses both the instance URL
 * and the version path, while errors still pass through the base class's invalid-session refresh.
 */
namespace Infragistics
{
	/**
	 * * Sales Force account info request
	 */
	public class SalesForceGetAccountInfo : SalesForceRequestBase
	{
		public SalesForceGetAccountInfo(TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
			: base("SalesForce_GetAccountInfo", token, success, error)
		{
		}

		public override string ResolveAction()
		{
			return "/userinfo";
		}
		public override string ResolveBaseURL()
		{
			return "https://login.salesforce.com/services/oauth2";
		}

		public override SessionHTTPMethod ResolveHTTPMethod()
		{
			return SessionHTTPMethod.POST;
		}

		public override SessionContentType ResolveContentType()
		{
			return SessionContentType.None;
		}

		public override object ProcessJSONResponse(CPJSONObject response)
		{
			return new SalesForceAccountUserInfo(response);
		}

		public override void Error(CloudError message)
		{
			base.Error(message);
		}
	}
}

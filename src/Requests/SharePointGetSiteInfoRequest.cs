/*
 * Reads the title of the SharePoint site at the token's endpoint with a GET that selects only
 * Title. The JSON reply is returned unchanged for the caller to read.
 */
namespace Infragistics
{
	public class SharePointGetSiteInfoRequest : SharePointRequestBase
	{
		public SharePointGetSiteInfoRequest(string contextId, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
		: base(contextId, "SharePointGetSiteInfo", token, success, error)
		{
			this.SitePath = token.Token.GetEndPoint();
		}

		public override SessionHTTPMethod ResolveHTTPMethod()
		{
			return SessionHTTPMethod.GET;
		}

		public override CPDictionary ResolveAdditionalHeaderFields()
		{
			CPDictionary headers = new CPDictionary();
			headers["Accept"] = "application/json";
			return headers;
		}

		public override string ResolveAction()
		{
			return "/web?$select=Title";
		}

		public override object ProcessJSONResponse(CPJSONObject response)
		{
			return response;
		}
	}
}

/*
 * Lists up to 500 users of a SharePoint site, selecting login name, email and title and sorting by
 * title.
 */
namespace Infragistics
{
	public class SharePointGetPeopleRequest : SharePointRequestBase
	{
		public SharePointGetPeopleRequest(string contextId, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
		: base(contextId, "SharePointGetPeople", token, success, error)
		{
			// The site path comes from the token's endpoint, so the query targets the site the
			// token was issued for.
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
			return "/web/siteusers?$select=LoginName,Email,Title&$orderby=Title&$top=500";
		}

		public override object ProcessJSONResponse(CPJSONObject response)
		{
			CPList people = new CPList();

			// Each element of the reply's "value" array is wrapped in a SharePointUser, in order;
			// an empty array gives an empty list.
			CPList value = response.ResolveListForKey("value");
			int count = value.Count;
			for (int i = 0; i < count; i++)
			{
				people.Add(new SharePointUser(CPJSONObject.CreateFromJSONObject(value[i])));
			}

			return people;
		}

		public override void Error(CloudError message)
		{
			base.Error(message);
		}
	}
}

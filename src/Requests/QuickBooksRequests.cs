/*
 * Builds QuickBooks HTTP requests through HttpRequestBuilder, using a keyless
 * QuickBooksOAuthProvider and the caller's token state. Realm-scoped builders take the company id
 * from the argument or from the stored QuickBooks user info. The user-data request decodes the ID
 * token before sending, then merges its realm and subject into the user-info reply before handing
 * a QuickBooksUserInfo to the caller.
 */
namespace Infragistics
{
	public class QuickBooksRequests
	{
		public static readonly string RealmIdProperty = "realmid";
		public static readonly string QUERY = "query";

		/**
		 * Builders
		 */
		public static HttpRequestBuilder BuilderForRealm(string contextId, TokenState tokenState, string realmId)
		{
			return Builder(contextId, tokenState).SetURL(QuickBooksOAuthProvider.GetRealmBaseUrl(RealmId(tokenState, realmId)));
		}

		static HttpRequestBuilder Builder(string contextId, TokenState tokenState)
		{
			return HttpRequestBuilder.Create(new QuickBooksOAuthProvider(contextId, null), tokenState);
		}

		public static IRequest RetrieveUserDataRequest(string contextId, TokenState tokenState, RequestSuccessBlock accountSuccess, RequestErrorBlock error)
		{
			// The ID token is decoded when the request is built, not when the reply arrives, and
			// the lambda below captures the result.
			string idToken = tokenState.Token.GetIDToken();
			CPJSONObject idJson = TokenState.ConvertPayloadToJSON(idToken);


			return Builder(contextId, tokenState)
					.SetURL(QuickBooksOAuthProvider.GetUserInfoUrl())
					.SetHttpMethod(SessionHTTPMethod.GET)
					.SetRequestSuccessBlock((r, o) => { ProcessUserDataResponse(accountSuccess, r, o, idJson); })
					.SetRequestErrorBlock(error).Build();
		}

		static void ProcessUserDataResponse(RequestSuccessBlock accountSuccess, RequestBase r, object o, CPJSONObject idJson)
		{
			CPJSONObject userInfo = (CPJSONObject)o;
			string realmId = idJson.ResolveStringForKey(RealmIdProperty);
			userInfo.SetValueForKey(RealmIdProperty, realmId);
			// Combines subject and realm so the id differs per company; sub "abc" with realm "42"
			// gives "abc|42".
			userInfo.SetValueForKey(QuickBooksUserInfo.UserIdProperty, idJson.ResolveStringForKey("sub") + "|" + realmId);

			//set the environment
			userInfo.SetValueForKey(QuickBooksOAuthProvider.EnvironmentProperty, QuickBooksOAuthProvider.GetEnvironment());

			QuickBooksUserInfo qbUser = new QuickBooksUserInfo(userInfo);

			accountSuccess(r, qbUser);
		}

		//resolve realmId
		static string RealmId(TokenState ts, string realmId)
		{
			// An explicit realm wins; otherwise only a QuickBooksUserInfo can supply one, and any
			// other user info yields null.
			if (realmId != null)
				return realmId;

			if (!(ts.UserInfo is QuickBooksUserInfo))
				return null;

			return ((QuickBooksUserInfo)ts.UserInfo).GetRealmId();
		}
	}
}

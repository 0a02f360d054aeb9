/*
 * Forms the common base for Salesforce REST requests. The base URL is the token's instance URL, or
 * a caller-given one, followed by a fixed API version path, and JSON is used in both directions.
 * The provider is rebuilt from the keys the token's request factory holds for Salesforce. An error
 * mentioning INVALID_SESSION_ID triggers one token refresh, and _invalidSessionCount limits that
 * to a single attempt until Retry resets it.
 */
using System;
using System.Linq;

namespace Infragistics
{
	public abstract class SalesForceRequestBase : OAuthRequestBase
	{
		protected string _baseURL;

		private int _invalidSessionCount = 0;
		

		/**
		 * * Constructor
		 */
		public SalesForceRequestBase(string key, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
		: base(key, token, success, error)
		{
			if (token != null)
			{
				_baseURL = token.Token.ResolveStringForKey("instance_url");
			}
		}

		public SalesForceRequestBase(string key, TokenState token, string baseUrl, RequestSuccessBlock success, RequestErrorBlock error)
		: base(key, token, success, error)
		{
			_baseURL = baseUrl;
		}

		public string ResolveAPIVersionPath()
		{
			return "/services/data/v48.0";
		}

		public override string ResolveBaseURL()
		{
			return _baseURL + ResolveAPIVersionPath();
		}

		#region * Overrides
		public override object ProcessJSONResponse(CPJSONObject response)
		{
			return response;
		}

		public override SessionResponseType ResolveResponseType()
		{
			return SessionResponseType.JSON;
		}

		public override SessionContentType ResolveContentType()
		{
			return SessionContentType.JSON;
		}
		
		protected override OAuthProvider ResolveProvider(string contextId, TokenState token)
		{
			NativeCloudKeys allKeys = token.RequestFactory.ResolveKeys(CloudProviderType.SalesForce);
			return new SalesForceOAuthProvider(contextId, allKeys);
		}

		public override void Error(CloudError error)
		{
			//if response contains "INVALID_SESSION_ID" 
			if (_invalidSessionCount < 1 && NativeStringUtility.Contains(error.ErrorMessage, "INVALID_SESSION_ID"))
			{
				_invalidSessionCount++;

				//and needs an refreshToken
				TokenState.RefreshToken(this, false);
				// Returns without reporting, so the error block sees nothing for this first
				// failure.
				return;
			}
			//need to return needsOAuthorize
			if (_invalidSessionCount == 1)
			{
				error.ErrorType = CloudErrorType.NeedsOAuthorize;
				base.Error(error);
				return;
			}
			else
			{
				base.Error(error);
			}

		}

		public override void Retry()
		{
			_invalidSessionCount = 0;
			base.Retry();
		}

	}
	#endregion

}

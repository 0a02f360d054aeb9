namespace Infragistics
{
	/// <summary>
	/// * General request for refreshing states
	/// </summary>
	public class OAuthRefreshTokenRequest : OAuthGetTokenRequest
	{
		/// <summary>
		/// Uses the delegate registered for the state's context at construction time.
		/// </summary>
		public OAuthRefreshTokenRequest(string key, TokenState state, OAuthProvider provider, OAuthTokenStateCallback callback)
		: this(key, state, provider, RequestDelegateManager.Utility(state.ContextId).OAuthDelegate, callback)
		{
		}

		public OAuthRefreshTokenRequest(string key, TokenState state, OAuthProvider provider, OAuthDelegate oauthDelegate, OAuthTokenStateCallback callback)
		: base(key, provider, null, null, null)
		{
			_state = state;
			// Two-legged providers have no refresh token; a null Code makes AddParam leave out the
			// refresh_token pair.
			Code = provider.IsTwoLegged() ? null : _state.Token.GetRefreshToken();
			_oauthDelegate = oauthDelegate;
			_tokenStateCallback = callback;
		}

		//current tokenState
		private TokenState _state;

		//delegate to post successful custom session updates to
		private OAuthDelegate _oauthDelegate;

		//callback that gives back a token state
		private OAuthTokenStateCallback _tokenStateCallback;

		#region * Orverrides
		public override string ResolveGrantType() 
		{
			return Provider.IsTwoLegged() ? "client_credentials" : "refresh_token";
		}

		protected override bool SupportsRedirect
		{
			get
			{
				//some providers do not work with redirects
				if (!Provider.SupportsRedirectForRefreshToken)
					return false;

				return base.SupportsRedirect;
			}
		}

		public override string ResolveCodeKey() 
		{
			return "refresh_token";
		}

		public override bool ShouldIncludeScope()
		{
			return false;
		}

		public override SessionHTTPMethod ResolveHTTPMethod() 
		{
			// Two-legged refresh uses GET, so its parameters travel in the query string.
			return Provider.IsTwoLegged() ? SessionHTTPMethod.GET : base.ResolveHTTPMethod();
		}

		/// <summary>
		/// The state is updated before the delegate, base and callback run, so each sees the new
		/// token. The base success block is null here, so it calls nothing.
		/// </summary>
		public override void Success(object obj)
		{
			//we got the token
			Token token = new Token((CPJSONObject)obj);

			//if the token request did not contain a new refresh token
			//us the old one.
			//this is the behavior we would get in Oauth1
			if (token.GetRefreshToken() == null)
				token.SetValueForKey("refresh_token", Code);

			//update the accessor with the new token
			_state.Token = token;

			//call back to the app
			if (_oauthDelegate != null)
				_oauthDelegate.TokenStateUpdated(_state);

            base.Success(obj);

			//giving back the updated token state
			if (_tokenStateCallback != null)
				_tokenStateCallback.FoundTokenState(_state);
		}

		public override void Error(CloudError message)
		{
			// Base marks the request failed before the callback is told.
			base.Error(message);

			if (_tokenStateCallback != null)
				_tokenStateCallback.TokenStateError(message);
		}
		#endregion
	}

	/// <summary>
	/// * Callback for a request that would like a successful token state refresh
	/// </summary>
	public class RQTokenStateRefreshCallback : OAuthTokenStateCallback
	{
		/// <summary>
		/// Both blocks are invoked without null checks, so both must be given.
		/// </summary>
		public RQTokenStateRefreshCallback(TokenRecievedBlock success, CloudErrorBlock error)
		{
			_success = success;
			_error = error;
		}

		private TokenRecievedBlock _success;
		private CloudErrorBlock _error;

		public void FoundTokenState(TokenState tokenState)
		{
			_success(tokenState);
		}

		public void TokenStateError(CloudError error)
		{
			_error(error);
		}
	}

}

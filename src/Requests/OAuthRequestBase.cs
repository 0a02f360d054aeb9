/*
 * Base for requests made on behalf of a signed-in account. It carries the account's TokenState and
 * takes the context id from it when none is given. It also adds an Authorization Bearer header
 * with the access token to the message that RequestBase builds. Subclasses choose the provider
 * through ResolveProvider.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace Infragistics
{
    public abstract class OAuthRequestBase : RequestBase
    {
        /// <summary>
        /// A null token gives a null context id.
        /// </summary>
        public OAuthRequestBase(string key, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
            : this(token != null ? token.ContextId : null, key, token, success, error)
        {
        }

        public OAuthRequestBase(string contextId, string key, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
            : base(contextId, key, success, error)
        {
            TokenState = token;
        }

        public OAuthRequestBase(string contextId, string key, TokenState token, RequestSuccessBlock success, RequestErrorBlock error, SessionRequestProgressUpdateBlock progress, SessionRequestFileDownloadedBlock downloaded)
            : this(contextId, key, token, success, error)
        {
        }

        public TokenState TokenState { get; }

        // Resolved on use: subclasses may set what ResolveProvider returns after the base constructor.
        public OAuthProvider Provider
        {
            get
            {
                return ResolveProvider(ContextId, TokenState);
            }
        }

        protected abstract OAuthProvider ResolveProvider(string contextId, TokenState token);

        protected override HttpRequestMessage CreateMessage()
        {
            HttpRequestMessage message = base.CreateMessage();
            // Without a token state or a token, the message is sent with no Authorization header.
            if (TokenState != null && TokenState.Token != null)
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", TokenState.Token.GetAccessToken());
            }
            return message;
        }
    }
}

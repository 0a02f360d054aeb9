/*
 * Fluent builder for one-off authorized requests: each setter stores a value and returns the
 * builder, and Build wraps it in a private OAuthRequestBase subclass. The token state and both
 * callbacks are captured when Build runs. The URL, method, headers, provider and JSON handler are
 * read from the builder each time a Resolve method runs, so later builder changes still apply. On
 * success the JSON handler runs before the generic success block.
 */
namespace Infragistics
{
    public class HttpRequestBuilder
    {
        private OAuthProvider _provider;
        private TokenState _tokenState;
        private string _url;
        private CPDictionary _headers = new CPDictionary();
        private SessionHTTPMethod _method = SessionHTTPMethod.GET;
        private CPJSONObjectBlock _jsonSuccess;
        private RequestSuccessBlock _success;
        private RequestErrorBlock _error;

        public HttpRequestBuilder(OAuthProvider provider, TokenState tokenState)
        {
            _provider = provider;
            _tokenState = tokenState;
        }

        public static HttpRequestBuilder Create(OAuthProvider provider, TokenState tokenState)
        {
            return new HttpRequestBuilder(provider, tokenState);
        }

        public HttpRequestBuilder SetURL(string url)
        {
            _url = url;
            return this;
        }

        public HttpRequestBuilder AppendStringToURL(string part)
        {
            // A null URL plus a part gives just the part, since string concatenation treats null
            // as empty.
            _url += part;
            return this;
        }

        public HttpRequestBuilder AddHeader(string key, string value)
        {
            // A repeated key replaces the earlier value, and the built request uses this same
            // dictionary.
            _headers[key] = value;
            return this;
        }

        public HttpRequestBuilder SetHttpMethod(SessionHTTPMethod method)
        {
            _method = method;
            return this;
        }

        public HttpRequestBuilder SetJSONSuccessHandler(CPJSONObjectBlock handler)
        {
            _jsonSuccess = handler;
            return this;
        }

        public HttpRequestBuilder SetRequestSuccessBlock(RequestSuccessBlock success)
        {
            _success = success;
            return this;
        }

        public HttpRequestBuilder SetRequestErrorBlock(RequestErrorBlock error)
        {
            _error = error;
            return this;
        }

        public IRequest Build()
        {
            return new BuiltRequest(this);
        }

        private class BuiltRequest : OAuthRequestBase
        {
            private HttpRequestBuilder _builder;

            public BuiltRequest(HttpRequestBuilder builder)
                : base("HttpRequestBuilder", builder._tokenState, builder._success, builder._error)
            {
                _builder = builder;
            }

            public override string ResolveBaseURL()
            {
                return _builder._url;
            }

            public override string ResolveAction()
            {
                // RequestBase joins the base URL and the action, and null adds nothing, so the
                // message goes to the builder's URL exactly as set.
                return null;
            }

            public override SessionHTTPMethod ResolveHTTPMethod()
            {
                return _builder._method;
            }

            public override CPDictionary ResolveAdditionalHeaderFields()
            {
                return _builder._headers;
            }

            protected override OAuthProvider ResolveProvider(string contextId, TokenState token)
            {
                // Both arguments are ignored, and the provider given to the builder is returned.
                return _builder._provider;
            }

            public override void Success(object result)
            {
                if (_builder._jsonSuccess != null)
                {
                    // The cast holds because the response type stays JSON, and default JSON
                    // processing returns the parsed CPJSONObject.
                    _builder._jsonSuccess((CPJSONObject)result);
                }
                base.Success(result);
            }
        }
    }
}

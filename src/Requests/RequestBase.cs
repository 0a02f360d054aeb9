/*
 * Runs one HTTP exchange synchronously and passes the outcome to callbacks. CreateMessage builds
 * the request from what the subclass supplies, and it is sent on a static HttpClient shared by all
 * requests. A non-2xx status, a thrown exception or a body that is not a JSON object counts as an
 * error. Otherwise the body is parsed according to ResolveResponseType, passed through the
 * matching Process method, and handed to Success unless Error was called in the meantime.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Infragistics
{
    public abstract class RequestBase : IRequest
    {
        /// <summary>
        /// Indexed by the SessionContentType value, so the order must match that enum:
        /// FormURLEncoded (3) maps to application/x-www-form-urlencoded, and None (0) maps to no
        /// content type.
        /// </summary>
        private static readonly string[] MediaTypes = { null, "application/json", "text/xml", "application/x-www-form-urlencoded" };
        private static readonly object _clientLock = new object();
        private static HttpMessageHandler _messageHandler = new HttpClientHandler();
        private static HttpClient _client;

        private RequestSuccessBlock _success;
        private RequestErrorBlock _error;
        /// <summary>
        /// Set by Error and cleared at the start of each Execute, so a Process method that calls
        /// Error stops the later Success call.
        /// </summary>
        private bool _failed;

        public RequestBase(string contextId, string key, RequestSuccessBlock success, RequestErrorBlock error)
        {
            ContextId = contextId;
            _success = success;
            _error = error;
        }

        // The transport of every request; the real network unless a caller sets another handler.
        public static HttpMessageHandler MessageHandler
        {
            get
            {
                return _messageHandler;
            }
            set
            {
                // Dropping the cached client under the same lock makes the next Client access
                // build a client over the new handler.
                lock (_clientLock)
                {
                    _messageHandler = value;
                    _client = null;
                }
            }
        }

        private static HttpClient Client
        {
            get
            {
                lock (_clientLock)
                {
                    if (_client == null)
                    {
                        // Passing false leaves the handler's lifetime to whoever set it, so the
                        // handler can outlive this client.
                        _client = new HttpClient(_messageHandler, false);
                    }
                    return _client;
                }
            }
        }

        public string ContextId { get; }

        public string NextToken { get; set; }

        public abstract string ResolveBaseURL();

        public abstract string ResolveAction();

        public virtual SessionHTTPMethod ResolveHTTPMethod()
        {
            return SessionHTTPMethod.GET;
        }

        public virtual SessionContentType ResolveContentType()
        {
            return SessionContentType.JSON;
        }

        public virtual SessionResponseType ResolveResponseType()
        {
            return SessionResponseType.JSON;
        }

        public virtual CPDictionary ResolveAdditionalHeaderFields()
        {
            return null;
        }

        public virtual string ResolvePostContent()
        {
            return null;
        }

        public virtual object ProcessJSONResponse(CPJSONObject response)
        {
            return response;
        }

        public virtual object ProcessStringResponse(string response)
        {
            return response;
        }

        public virtual object ProcessXMLResponse(NativeXmlProxy response)
        {
            return response;
        }

        public virtual bool HasAdminConsent()
        {
            return false;
        }

        protected virtual HttpRequestMessage CreateMessage()
        {
            HttpMethod method = ResolveHTTPMethod() == SessionHTTPMethod.POST ? HttpMethod.Post : HttpMethod.Get;
            // String concatenation treats a null action as empty, so the base URL is then used as
            // it is.
            HttpRequestMessage message = new HttpRequestMessage(method, ResolveBaseURL() + ResolveAction());
            string content = ResolvePostContent();
            if (content != null)
            {
                string mediaType = MediaTypes[(int)ResolveContentType()];
                message.Content = new StringContent(content, Encoding.UTF8);
                // StringContent sets its own text/plain type, which is replaced here, or removed
                // for None.
                message.Content.Headers.ContentType = mediaType == null ? null : new MediaTypeHeaderValue(mediaType, "utf-8");
            }
            CPDictionary headers = ResolveAdditionalHeaderFields();
            if (headers != null)
            {
                foreach (KeyValuePair<string, object> header in headers)
                {
                    // Convert.ToString turns null into an empty string, and header names that the
                    // request collection rejects are skipped without error.
                    message.Headers.TryAddWithoutValidation(header.Key, Convert.ToString(header.Value));
                }
            }
            return message;
        }

        public virtual void Execute()
        {
            _failed = false;
            SessionResponseType responseType = ResolveResponseType();
            int status;
            string body;
            CPJSONObject json = null;
            NativeXmlProxy xml = null;
            try
            {
                using (HttpRequestMessage message = CreateMessage())
                using (HttpResponseMessage response = Client.Send(message))
                {
                    status = (int)response.StatusCode;
                    // The body is read for every status before disposal, so error bodies become
                    // the CloudError message.
                    body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
                if (status >= 200 && status < 300)
                {
                    if (responseType == SessionResponseType.JSON)
                    {
                        json = CPJSONObject.CreateFromString(body);
                    }
                    else if (responseType == SessionResponseType.XML)
                    {
                        xml = new NativeXmlProxy(body);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure to build, send, read or parse lands here, with ErrorCode left at 0.
                Error(new CloudError(e.Message, e));
                return;
            }

            // A 200 response whose body is not a JSON object, such as a JSON array, also fails
            // here and reports the body with status 200.
            if (status < 200 || status >= 300 || (responseType == SessionResponseType.JSON && json == null))
            {
                Error(new CloudError(body, null) { ErrorCode = status });
                return;
            }

            // Exceptions thrown by the Process methods or the callbacks are outside the try and
            // reach the caller of Execute.
            object result;
            if (responseType == SessionResponseType.JSON)
            {
                result = ProcessJSONResponse(json);
            }
            else if (responseType == SessionResponseType.XML)
            {
                result = ProcessXMLResponse(xml);
            }
            else
            {
                result = ProcessStringResponse(body);
            }

            if (!_failed)
            {
                Success(result);
            }
        }

        public virtual void Success(object result)
        {
            if (_success != null)
            {
                _success(this, result);
            }
        }

        public virtual void Error(CloudError error)
        {
            // The flag is set first, so Success is skipped even when no error callback is set.
            _failed = true;
            if (_error != null)
            {
                _error(this, error);
            }
        }

        public virtual void Retry()
        {
            // Repeats the whole exchange from CreateMessage on, with the flag cleared again by
            // Execute.
            Execute();
        }
    }
}

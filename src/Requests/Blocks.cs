/*
 * Declares the enums, callback delegates and small interfaces that the request classes share.
 * Requests report their outcome through RequestSuccessBlock and RequestErrorBlock. The Session
 * enums choose the HTTP method, the body encoding and how a response body is parsed.
 * IRequest.Execute is the single entry point, which RequestBase implements and
 * HttpRequestBuilder.Build returns.
 */
namespace Infragistics
{
    public enum CloudErrorType
    {
        Unknown,
        NeedsOAuthorize
    }

    public enum CloudProviderType
    {
        Generic,
        Microsoft,
        MicrosoftEntraId,
        SharePoint,
        SalesForce,
        QuickBooks,
        LinkedIn,
        LinkedInOrganic
    }

    public enum CloudFileSortBy
    {
        None,
        NameAsc,
        NameDesc
    }

    public enum SessionHTTPMethod
    {
        GET,
        POST
    }

    /// <summary>
    /// RequestBase uses the numeric value as an index into its media-type table, so the order of
    /// members must stay aligned with that table.
    /// </summary>
    public enum SessionContentType
    {
        None,
        JSON,
        XML,
        FormURLEncoded
    }

    public enum SessionResponseType
    {
        JSON,
        STRING,
        XML
    }

    public delegate void RequestSuccessBlock(RequestBase request, object result);

    public delegate void RequestErrorBlock(RequestBase request, CloudError error);

    public delegate void CloudErrorBlock(CloudError error);

    public delegate void TokenRecievedBlock(TokenState tokenState);

    public delegate void CPJSONObjectBlock(CPJSONObject json);

    public delegate void SessionRequestProgressUpdateBlock(RequestBase request, double progress);

    public delegate void SessionRequestFileDownloadedBlock(RequestBase request, string path);

    public interface IRequest
    {
        void Execute();
    }

    public interface OAuthDelegate
    {
        void TokenStateUpdated(TokenState tokenState);
    }

    public interface OAuthTokenStateCallback
    {
        void FoundTokenState(TokenState tokenState);

        void TokenStateError(CloudError error);
    }
}

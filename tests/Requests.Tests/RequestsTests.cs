/*
 * Tests cloud request classes end to end. The constructor replaces the static
 * RequestBase.MessageHandler with a Recorder, which logs each outgoing HTTP request as text and
 * passes it on to CloudServicesHandler for the reply. Each test builds a TokenState with the
 * helpers below, calls a request's Execute(), and lets the Success and Error callbacks store the
 * outcome in instance fields. The assertions read those fields and the recorded request text as
 * soon as Execute() returns, so they depend on the callbacks having already run. The OAuthDelegate
 * implementation records the token state that a refresh hands back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using CloudServices;
using Infragistics;
using Xunit;

namespace Requests.Tests
{
    // Each request runs through Execute() against the cloud stand-in; a recorder keeps what was sent.
    public class RequestsTests : OAuthDelegate
    {
        /// <summary>
        /// Instance URL put into every SalesForce token. The request URLs asserted on below begin
        /// with it.
        /// </summary>
        private const string Instance = "https://acme.my.salesforce.com";
        /// <summary>
        /// XML namespace of the Marketing Cloud SOAP reply. Element lookups such as Et + "Results"
        /// only match when they are qualified with it.
        /// </summary>
        private static readonly XNamespace Et = "http://exacttarget.com/wsdl/partnerAPI";

        /// <summary>
        /// Unlike the handler, these fields are per-instance, and xUnit creates a new instance for
        /// each test, so every test starts with an empty log and zeroed counters.
        /// </summary>
        private readonly Recorder _sent = new Recorder { InnerHandler = new CloudServicesHandler() };
        /// <summary>
        /// Last result given to Success. Each later success overwrites it, so assertions read it
        /// straight after the Execute() that produced it.
        /// </summary>
        private object _result;
        /// <summary>
        /// Last error given to Error. It stays null while every request succeeds.
        /// </summary>
        private CloudError _error;
        /// <summary>
        /// Number of Success calls. It checks that each Execute() reports success exactly once,
        /// including after a refresh and retry.
        /// </summary>
        private int _successes;
        /// <summary>
        /// TokenState last handed to TokenStateUpdated. The tests check that it is the same object
        /// they passed in, which shows the token is updated in place.
        /// </summary>
        private TokenState _updated;

        /// <summary>
        /// Runs again for every test because xUnit builds one instance per test. This resets the
        /// static handler and the "tests" context settings before any request is made.
        /// </summary>
        public RequestsTests()
        {
            // Static, so every request class sends through this test's Recorder without needing
            // the handler passed in.
            RequestBase.MessageHandler = _sent;
            // Registers this instance to receive token updates for context "tests", the ContextId
            // that the State helper puts on every token.
            RequestDelegateManager.Utility("tests").OAuthDelegate = this;
            // Only "tests" gets a base URL. ProductServerWithoutBaseUrlIsAnError uses "no-server",
            // which has none, so no request is sent.
            RequestDelegateManager.Utility("tests").InfragisticsAPIBaseURL = "http://reveal.localhost/api/";
        }

        void OAuthDelegate.TokenStateUpdated(TokenState tokenState)
        {
            _updated = tokenState;
        }

        /// <summary>
        /// Direct cast of the last result. It throws InvalidCastException if that result was a list
        /// or another type, so only use it after a request that returns a JSON object.
        /// </summary>
        private CPJSONObject Json => (CPJSONObject)_result;

        private void Success(RequestBase request, object result)
        {
            _result = result;
            _successes++;
        }

        private void Error(RequestBase request, CloudError error)
        {
            _error = error;
        }

        /// <summary>
        /// Builds an unsigned token in three dot-separated segments: a fixed first segment, the
        /// claims, and an empty signature. The claims are UTF-8 bytes in Base64 made URL-safe: '='
        /// padding trimmed, '+' changed to '-' and '/' to '_'. For example, the claims
        /// {"oid":"o-1",...} become the middle segment that the Entra test later reads back as the
        /// user id.
        /// </summary>
        private static string Jwt(string claims)
        {
            return "e30." + Convert.ToBase64String(Encoding.UTF8.GetBytes(claims)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".";
        }

        private static TokenState State(CloudProviderType provider, string token)
        {
            // Wraps a raw token JSON string in a TokenState for the given provider. The Token is
            // parsed from the string, so providers read fields such as access_token or
            // instance_url from it.
            return new TokenState { ContextId = "tests", Provider = provider, Token = new Token(CPJSONObject.CreateFromString(token)) };
        }

        private static TokenState SalesForceState(string accessToken, string refreshToken)
        {
            TokenState state = State(CloudProviderType.SalesForce, "{\"access_token\":\"" + accessToken + "\",\"refresh_token\":\"" + refreshToken + "\",\"instance_url\":\"" + Instance + "\"}");
            // Client credentials that a SalesForce refresh needs. They appear as
            // client_id=app&client_secret=secret in the refresh body asserted in
            // SalesForceExpiredSessionRefreshesAndRunsAgain.
            state.RequestFactory = new CloudKeysFactory { { CloudProviderType.SalesForce, new NativeCloudKeys { ClientId = "app", ClientSecret = "secret" } } };
            return state;
        }

        private static TokenState GraphState(string scopes)
        {
            // The access token is a JWT whose scp claim holds the space-separated scopes.
            // HasAdminConsent and the permission-error cases look at these scopes.
            TokenState state = State(CloudProviderType.Microsoft, "{\"access_token\":\"" + Jwt("{\"scp\":\"" + scopes + "\"}") + "\"}");
            // Gives the signed-in user the oid "me-1". SetUserIfNeeded compares file owners
            // against this id.
            state.UserInfo = new MicrosoftEntraIdAccountUserInfo(CPJSONObject.CreateFromString("{\"oid\":\"me-1\"}"));
            return state;
        }

        /// <summary>
        /// Runs seven SalesForce REST requests in a row on one token. None needs a refresh, so each
        /// sends one HTTP request, and the query is the sixth recorded entry, Sent[5].
        /// </summary>
        [Fact]
        public void SalesForceRestRequests()
        {
            TokenState state = SalesForceState("token-1", "r1");
            new SalesForceVersionRequest("v", state, Instance, Success, Error).Execute();
            Assert.Equal("48.0", ((CPDictionary)((CPList)_result)[0])["version"]);
            new SalesForceListObjectsRequest("l", state, Instance, Success, Error).Execute();
            Assert.Equal(2, ((CPList)_result).Count);
            new SalesForceDescribeEntityRequest("d", state, Instance, "Account", Success, Error).Execute();
            Assert.Equal("Account", Json.ResolveStringForKey("name"));
            new SalesForceDescribeReportRequest("r", state, Instance, "00O1", Success, Error).Execute();
            Assert.Equal("00O1", Json.ResolveJSONForKey("reportMetadata").ResolveStringForKey("id"));
            new SalesForceExecuteReportRequest("x", state, Instance, "00O1", "{\"reportMetadata\":{\"name\":\"Q1\"}}", Success, Error).Execute();
            Assert.Equal("Q1", Json.ResolveJSONForKey("reportMetadata").ResolveStringForKey("name"));
            Assert.Equal("00O1", Json.ResolveJSONForKey("attributes").ResolveStringForKey("reportId"));

            new SalesForceQueryRequest("q", state, Instance, "Id,Name", "Account", "", null, null, Success, Error).Execute();
            // The query is built from fields "Id,Name", object "Account" and an empty condition.
            // It becomes "SELECT Id,Name FROM Account " with a trailing space, so the URL-encoded
            // form ends in %20. The bearer header follows on the next line of the recorded text.
            Assert.StartsWith("GET " + Instance + "/services/data/v48.0/query/?q=SELECT%20Id%2CName%20FROM%20Account%20\nAuthorization: Bearer token-1", _sent.Sent[5]);
            Assert.Equal(2, Json.ResolveListForKey("records").Count);
            // A follow-up query that passes only the previous reply's nextRecordsUrl, with no
            // fields or object, fetches the next page of records.
            new SalesForceQueryRequest("q", state, Instance, null, null, null, null, Json.ResolveStringForKey("nextRecordsUrl"), Success, Error).Execute();
            Assert.Equal("Initech", ((CPDictionary)Json.ResolveListForKey("records")[0])["Name"]);
            Assert.Equal(7, _successes);
        }

        /// <summary>
        /// The account info request posts to the SalesForce userinfo endpoint, and the reply maps
        /// to the user id, display name and email.
        /// </summary>
        [Fact]
        public void SalesForceSignedInUser()
        {
            new SalesForceGetAccountInfo(SalesForceState("token-1", "r1"), Success, Error).Execute();
            SalesForceAccountUserInfo user = (SalesForceAccountUserInfo)_result;
            Assert.Equal(("005A", "Ada Lovelace", "ada@example.com"), (user.GetUserId(), user.GetDisplayName(), user.GetEmail()));
            Assert.StartsWith("POST https://login.salesforce.com/services/oauth2/userinfo", _sent.Sent[0]);
        }

        /// <summary>
        /// The access token "expired-1" fails first, which leads to three recorded requests.
        /// Sent[0] is the failed call, Sent[1] is a form-encoded refresh with the stored refresh
        /// token and client keys, and Sent[2] repeats the call with the new bearer. The refresh
        /// token stays "r1" and only the access token changes, to "access-r1". Success fires once,
        /// for the repeated call.
        /// </summary>
        [Fact]
        public void SalesForceExpiredSessionRefreshesAndRunsAgain()
        {
            TokenState state = SalesForceState("expired-1", "r1");
            new SalesForceListObjectsRequest("l", state, Instance, Success, Error).Execute();
            Assert.Equal(2, ((CPList)_result).Count);
            Assert.Equal(1, _successes);
            Assert.Same(state, _updated);
            Assert.Equal(("access-r1", "r1"), (state.Token.GetAccessToken(), state.Token.GetRefreshToken()));
            Assert.StartsWith("POST https://login.salesforce.com/services/oauth2/token\n", _sent.Sent[1]);
            Assert.EndsWith("\ngrant_type=refresh_token&refresh_token=r1&client_id=app&client_secret=secret", _sent.Sent[1]);
            Assert.Contains("Bearer access-r1", _sent.Sent[2]);
        }

        /// <summary>
        /// If the refresh is also rejected, only two requests are recorded (the call and the
        /// refresh). There is no retry and no success, and the error is NeedsOAuthorize so the user
        /// has to sign in again.
        /// </summary>
        [Fact]
        public void SalesForceFailedRefreshNeedsOAuthorize()
        {
            new SalesForceListObjectsRequest("l", SalesForceState("expired-1", "revoked"), Instance, Success, Error).Execute();
            Assert.Equal(CloudErrorType.NeedsOAuthorize, _error.ErrorType);
            Assert.Equal(0, _successes);
            Assert.Equal(2, _sent.Sent.Count);
        }

        /// <summary>
        /// The SOAP request goes to the token's soap_instance_url plus Service.asmx, with the
        /// access token in a fueloauth header element. The client id, the continuation RequestID
        /// and the raw filter XML each change what comes back.
        /// </summary>
        [Fact]
        public void MarketingCloudRetrievePostsSoapEnvelope()
        {
            TokenState state = State(CloudProviderType.Generic, "{\"access_token\":\"mc-1\",\"soap_instance_url\":\"https://mc1.soap.marketingcloudapis.com/\"}");
            GenericOAuthProvider provider = new GenericOAuthProvider("tests", null, null, "https://mc1.auth.marketingcloudapis.com/v2/token", false);
            CPList properties = new CPList { "Name", "CustomerKey" };
            // Reduces each Results element to "clientId:Name". A missing Client element yields
            // null through the ?. chain, and null concatenates as empty text, so results without a
            // client read like ":Extension 3".
            Func<string[]> results = () => ((NativeXmlProxy)_result).Document.Descendants(Et + "Results").Select(r => (string)r.Element(Et + "Client")?.Element(Et + "ID") + ":" + (string)r.Element(Et + "Name")).ToArray();

            new SalesForceMarketingCloudRetrieveRequest("mid-7", null, "DataExtension", properties, null, provider, state, Success, Error).Execute();
            Assert.Equal(new[] { "mid-7:Extension 1", "mid-7:Extension 2" }, results());
            Assert.StartsWith("POST https://mc1.soap.marketingcloudapis.com/Service.asmx\n", _sent.Sent[0]);
            Assert.Contains("SOAPAction: Retrieve", _sent.Sent[0]);
            Assert.Contains("Content-Type: text/xml; charset=utf-8", _sent.Sent[0]);
            Assert.Contains("<fueloauth xmlns=\"http://exacttarget.com\">mc-1</fueloauth>", _sent.Sent[0]);

            string requestId = ((NativeXmlProxy)_result).Document.Descendants(Et + "RequestID").Single().Value;
            // Passing only the RequestID from the previous reply, with no object type or
            // properties, continues that retrieve and returns the remaining row.
            new SalesForceMarketingCloudRetrieveRequest(null, requestId, null, null, null, provider, state, Success, Error).Execute();
            Assert.Equal(new[] { ":Extension 3" }, results());

            // The filter is inserted as literal XML and uses the xsi prefix. Here it narrows the
            // result to the one extension with a matching Name.
            string filter = "<Filter xsi:type=\"SimpleFilterPart\"><Property>Name</Property><SimpleOperator>equals</SimpleOperator><Value>Extension 2</Value></Filter>";
            new SalesForceMarketingCloudRetrieveRequest(null, null, "DataExtension", properties, filter, provider, state, Success, Error).Execute();
            Assert.Equal(new[] { ":Extension 2" }, results());
        }

        /// <summary>
        /// Each row gives the options, the expected file names in order, and the number of HTTP
        /// calls made. With paging and no sort, two calls return all four names. Choosing folders
        /// only, or a path such as "f1" (which lists that item's children), changes both the names
        /// and the call count.
        /// </summary>
        [Theory]
        [InlineData(true, CloudFileSortBy.None, false, null, "Documents,Empty,budget.xlsx,notes.txt", 2)]
        [InlineData(true, CloudFileSortBy.NameDesc, false, null, "notes.txt,Empty", 1)]
        [InlineData(false, CloudFileSortBy.None, true, null, "Documents,Empty", 1)]
        [InlineData(false, CloudFileSortBy.None, false, "f1", "report.docx,plan.pptx", 1)]
        public void GraphListsFiles(bool paging, CloudFileSortBy sortBy, bool foldersOnly, string path, string names, int calls)
        {
            new MicrosoftGetFilesRequest("tests", paging, GraphState("Files.Read"), Success, Error) { Path = path, SortBy = sortBy, FoldersOnly = foldersOnly }.Execute();
            Assert.Equal(names, string.Join(",", ((CPList)_result).Cast<MicrosoftFile>().Select(f => f.ResolveStringForKey("name"))));
            Assert.Equal(calls, _sent.Sent.Count);
            Assert.Equal(1, _successes);
        }

        /// <summary>
        /// SetUserIfNeeded ignores a file owned by the signed-in user ("me-1") and leaves User
        /// null. A file owned by "u-2" sets User, so the listing goes to that user's drive and the
        /// returned files keep "u-2" as their owner.
        /// </summary>
        [Fact]
        public void GraphListsAnotherUsersFiles()
        {
            MicrosoftGetFilesRequest request = new MicrosoftGetFilesRequest("tests", false, GraphState("Files.Read"), Success, Error) { Path = "f1" };
            request.SetUserIfNeeded(new MicrosoftFile(new CPJSONObject(), "me-1", null).ConvertToString());
            Assert.Null(request.User);
            request.SetUserIfNeeded(new MicrosoftFile(new CPJSONObject(), "u-2", null).ConvertToString());
            request.Execute();
            Assert.StartsWith("GET https://graph.microsoft.com/BETA/users/u-2/drive/items/f1/children", _sent.Sent[0]);
            Assert.Equal("u-2", MicrosoftFile.ExtractOwnerUserId(((MicrosoftFile)((CPList)_result)[0]).ConvertToString()));
        }

        /// <summary>
        /// The two scope sets differ only by Directory.Read.All, and only the set that includes it
        /// reports admin consent.
        /// </summary>
        [Theory]
        [InlineData("Files.Read Group.Read.All Directory.Read.All", true)]
        [InlineData("Files.Read Group.Read.All", false)]
        public void GraphAdminConsent(string scopes, bool expected)
        {
            Assert.Equal(expected, new MicrosoftGetFilesRequest("tests", false, GraphState(scopes), Success, Error).HasAdminConsent());
        }

        /// <summary>
        /// Each row pairs a path and scope set with the expected error type and HTTP code. The same
        /// missing path "gone" gives NeedsOAuthorize 403 with Sites.Read.All but Unknown 404 with
        /// Files.Read. Success never fires.
        /// </summary>
        [Theory]
        [InlineData("f2", "Sites.Read.All", CloudErrorType.NeedsOAuthorize, 403)]
        [InlineData("gone", "Sites.Read.All", CloudErrorType.NeedsOAuthorize, 403)]
        [InlineData("gone", "Files.Read", CloudErrorType.Unknown, 404)]
        [InlineData(null, "User.Read", CloudErrorType.NeedsOAuthorize, 403)]
        public void GraphPermissionErrors(string path, string scopes, CloudErrorType type, int code)
        {
            new MicrosoftGetFilesRequest("tests", false, GraphState(scopes), Success, Error) { Path = path }.Execute();
            Assert.Equal((type, code), (_error.ErrorType, _error.ErrorCode));
            Assert.Equal(0, _successes);
        }

        /// <summary>
        /// The Entra user info comes from the access token's claims (oid, unique_name, name) with
        /// no HTTP call, so nothing is recorded. AccountId reads additionalIdentifier from the
        /// stored account JSON.
        /// </summary>
        [Fact]
        public void EntraAccountInfoComesFromTheToken()
        {
            TokenState state = State(CloudProviderType.MicrosoftEntraId, "{\"access_token\":\"" + Jwt("{\"oid\":\"o-1\",\"unique_name\":\"ada@contoso.com\",\"name\":\"Ada\"}") + "\"}");
            MicrosoftEntraIdOAuthProvider.RetrieveUserDataRequest("tests", state, Success, Error).Execute();
            CloudAccountUserInfo user = (CloudAccountUserInfo)_result;
            Assert.Equal(("o-1", "ada@contoso.com", "Ada"), (user.GetUserId(), user.GetEmail(), user.GetDisplayName()));
            Assert.Empty(_sent.Sent);
            Assert.Equal("entra-7", MicrosoftEntraIdOAuthProvider.AccountId("{\"provider\":\"MicrosoftEntraId\",\"additionalIdentifier\":\"entra-7\"}"));
        }

        /// <summary>
        /// A token JSON without an access token fails with a "No valid token" message instead of
        /// succeeding.
        /// </summary>
        [Fact]
        public void EntraWithoutTokenIsAnError()
        {
            MicrosoftEntraIdOAuthProvider.RetrieveUserDataRequest("tests", State(CloudProviderType.MicrosoftEntraId, "{}"), Success, Error).Execute();
            Assert.Contains("No valid token", _error.ErrorMessage);
            Assert.Equal(0, _successes);
        }

        /// <summary>
        /// The two LinkedIn providers build different user-info requests. The second is the
        /// recorded Sent[1], which goes to the rest/me endpoint with a LinkedIn-Version header.
        /// </summary>
        [Fact]
        public void LinkedInUserInfo()
        {
            TokenState state = State(CloudProviderType.LinkedIn, "{\"access_token\":\"li-1\"}");
            LinkedInOAuthProvider.RetrieveUserDataRequest("tests", state, Success, Error).Execute();
            Assert.Equal("Ada Lovelace", ((LinkedInAccountUserInfo)_result).GetDisplayName());
            LinkedInOrganicOAuthProvider.RetrieveUserDataRequest("tests", state, Success, Error).Execute();
            Assert.Equal("li-ada", ((LinkedInAccountUserInfo)_result).GetUserId());
            Assert.StartsWith("GET https://api.linkedin.com/rest/me\n", _sent.Sent[1]);
            Assert.Contains("LinkedIn-Version: 202601", _sent.Sent[1]);
            Assert.Equal("urn:li:person:7", LinkedInOAuthProvider.AccountId("{\"provider\":\"LinkedIn\",\"additionalIdentifier\":\"urn:li:person:7\"}"));
        }

        /// <summary>
        /// User info is read from the id_token claims. The user id joins sub and realmid with '|',
        /// giving "u-9|4620". UserInfo must be put on the state before BuilderForRealm builds the
        /// realm-scoped companyinfo request.
        /// </summary>
        [Fact]
        public void QuickBooksUserInfoAndRealmApi()
        {
            TokenState state = State(CloudProviderType.QuickBooks, "{\"access_token\":\"qb-1\",\"id_token\":\"" + Jwt("{\"sub\":\"u-9\",\"realmid\":\"4620\"}") + "\"}");
            QuickBooksRequests.RetrieveUserDataRequest("tests", state, Success, Error).Execute();
            QuickBooksUserInfo user = (QuickBooksUserInfo)_result;
            Assert.Equal(("4620", "u-9|4620", "production", "Ada Lovelace"), (user.GetRealmId(), user.GetUserId(), user.ResolveStringForKey("environment"), user.GetDisplayName()));

            state.UserInfo = user;
            QuickBooksRequests.BuilderForRealm("tests", state, null).AppendStringToURL("companyinfo/4620").SetRequestSuccessBlock(Success).Build().Execute();
            Assert.Equal("4620", Json.ResolveJSONForKey("CompanyInfo").ResolveStringForKey("Id"));
            Assert.Equal("u-9|4620", QuickBooksOAuthProvider.AccountId("{\"provider\":\"QuickBooks\",\"userInfo\":" + user.ConvertToString() + "}"));
        }

        /// <summary>
        /// The display name is given and family name joined by a space, or whichever one is
        /// present. With neither, it falls back to the email.
        /// </summary>
        [Theory]
        [InlineData("Ada", "Lovelace", "Ada Lovelace")]
        [InlineData("Ada", null, "Ada")]
        [InlineData(null, "Lovelace", "Lovelace")]
        [InlineData(null, null, "ada@example.com")]
        public void QuickBooksDisplayName(string given, string family, string expected)
        {
            CPJSONObject json = new CPJSONObject();
            json.SetValueForKey("givenName", given);
            json.SetValueForKey("familyName", family);
            json.SetValueForKey("email", "ada@example.com");
            Assert.Equal(expected, new QuickBooksUserInfo(json).GetDisplayName());
        }

        /// <summary>
        /// Five requests on one site: site info, people, a copy, a move, and an overwriting copy.
        /// The copy and move replies leave _result null. The move is the fourth request recorded,
        /// Sent[3], and its file path appears in the URL with the space left as is.
        /// </summary>
        [Fact]
        public void SharePointSiteUsersAndFiles()
        {
            TokenState state = State(CloudProviderType.SharePoint, "{\"access_token\":\"sp-1\",\"endpoint\":\"https://contoso.sharepoint.com/sites/team\"}");
            new SharePointGetSiteInfoRequest("tests", state, Success, Error).Execute();
            Assert.Equal("team", Json.ResolveStringForKey("Title"));
            new SharePointGetPeopleRequest("tests", state, Success, Error).Execute();
            Assert.Equal("alan@contoso.com", ((SharePointUser)((CPList)_result)[1]).Email);
            string file = "/sites/team/Shared Documents/report.docx";
            new SharePointCopyFileRequest("tests", state, Success, Error) { FilePath = file, DestinationPath = "/sites/team/Archive/copy.docx" }.Execute();
            new SharePointMoveFileRequest("tests", state, Success, Error) { FilePath = file, DestinationPath = "/sites/team/Archive/report.docx" }.Execute();
            new SharePointCopyFileRequest("tests", state, Success, Error) { FilePath = file, DestinationPath = "/sites/team/Shared Documents/budget.xlsx", OverWriteFile = true }.Execute();
            Assert.Null(_error);
            Assert.Equal(5, _successes);
            Assert.Null(_result);
            Assert.StartsWith("POST https://contoso.sharepoint.com/sites/team/_api/web/getfilebyserverrelativeurl('" + file + "')/MoveTo('/sites/team/Archive/report.docx')", _sent.Sent[3]);
        }

        /// <summary>
        /// The login-URL request posts a JSON body with the provider type and redirect URL. The
        /// credentials request posts to the base URL set in the constructor followed by
        /// dashboard/editor/generic_oauth/credentials.
        /// </summary>
        [Fact]
        public void ProductServerGenericOAuth()
        {
            new ServerOAuthLoginUrlRequest("tests", 3, "https://app.example.test/done", Success, Error).Execute();
            Assert.Equal("session-3", Json.ResolveStringForKey("sessionId"));
            Assert.EndsWith("\n{\"providerType\":3,\"redirectUrl\":\"https://app.example.test/done\"}", _sent.Sent[0]);
            new ServerOAuthGetCredentialsRequest("tests", "p-1", "session-3", Success, Error).Execute();
            Assert.Equal("access-session-3", Json.ResolveJSONForKey("token").ResolveStringForKey("access_token"));
            Assert.StartsWith("POST http://reveal.localhost/api/dashboard/editor/generic_oauth/credentials\n", _sent.Sent[1]);
        }

        [Fact]
        public void ProductServerWithoutBaseUrlIsAnError()
        {
            new ServerOAuthLoginUrlRequest("no-server", 3, "https://app.example.test/done", Success, Error).Execute();
            Assert.NotNull(_error);
            Assert.Empty(_sent.Sent);
        }

        /// <summary>
        /// Each provider's code exchange posts a form body to its token URL, with the redirect URI
        /// percent-encoded. The scope field is added only for the Microsoft, Entra ID and
        /// SharePoint rows, matching the last column.
        /// </summary>
        [Theory]
        [InlineData(CloudProviderType.SalesForce, "https://login.salesforce.com/services/oauth2/token", false)]
        [InlineData(CloudProviderType.Microsoft, "https://login.microsoftonline.com/common/oauth2/v2.0/token", true)]
        [InlineData(CloudProviderType.MicrosoftEntraId, "https://login.microsoftonline.com/common/oauth2/v2.0/token", true)]
        [InlineData(CloudProviderType.SharePoint, "https://login.microsoftonline.com/common/oauth2/token", true)]
        [InlineData(CloudProviderType.LinkedIn, "https://www.linkedin.com/oauth/v2/accessToken", false)]
        [InlineData(CloudProviderType.QuickBooks, "https://oauth.platform.intuit.com/oauth2/v1/tokens/bearer", false)]
        [InlineData(CloudProviderType.Generic, "https://auth.example.test/oauth/token", false)]
        public void TokenExchange(CloudProviderType type, string url, bool scope)
        {
            OAuthKeys keys = new OAuthKeys { ClientId = "app", ClientSecret = "s", RedirectURI = "https://app.example.test/cb", Scope = "offline_access" };
            Dictionary<CloudProviderType, OAuthProvider> providers = new Dictionary<CloudProviderType, OAuthProvider>
            {
                { CloudProviderType.SalesForce, new SalesForceOAuthProvider(keys) },
                { CloudProviderType.Microsoft, new MicrosoftOAuthProvider(keys, false) },
                { CloudProviderType.MicrosoftEntraId, new MicrosoftEntraIdOAuthProvider(keys) },
                { CloudProviderType.SharePoint, new SharePointOAuthProvider(keys) },
                { CloudProviderType.LinkedIn, new LinkedInOAuthProvider(keys) },
                { CloudProviderType.QuickBooks, new QuickBooksOAuthProvider(keys) },
                { CloudProviderType.Generic, new GenericOAuthProvider("tests", keys, null, url, false) }
            };
            new OAuthGetTokenRequest("t", providers[type], "c1", Success, Error).Execute();
            Assert.Equal(("access-c1", "refresh-c1"), (Json.ResolveStringForKey("access_token"), Json.ResolveStringForKey("refresh_token")));
            Assert.StartsWith("POST " + url + "\n", _sent.Sent[0]);
            Assert.EndsWith("\ngrant_type=authorization_code&code=c1&client_id=app&client_secret=s&redirect_uri=https%3A%2F%2Fapp.example.test%2Fcb" + (scope ? "&scope=offline_access" : ""), _sent.Sent[0]);
        }

        /// <summary>
        /// When the provider's last constructor argument is true, a refresh is a GET carrying
        /// client_credentials in the query string. There is no body, so the first line of the
        /// recorded text ends at the URL. The new token replaces the old one on the same state, and
        /// the delegate is notified.
        /// </summary>
        [Fact]
        public void TwoLeggedRefreshAsksClientCredentialsOverGet()
        {
            TokenState state = State(CloudProviderType.Generic, "{\"access_token\":\"old\"}");
            GenericOAuthProvider provider = new GenericOAuthProvider("tests", new OAuthKeys { ClientId = "app", ClientSecret = "s" }, null, "https://auth.example.test/oauth/token", true);
            new OAuthRefreshTokenRequest("r", state, provider, new RQTokenStateRefreshCallback(s => _successes++, e => _error = e)).Execute();
            Assert.StartsWith("GET https://auth.example.test/oauth/token?grant_type=client_credentials&client_id=app&client_secret=s\n", _sent.Sent[0]);
            Assert.Equal("access-app", state.Token.GetAccessToken());
            Assert.Same(state, _updated);
            Assert.Equal(1, _successes);
        }

        /// <summary>
        /// A 400 reply becomes an Unknown error that keeps the status code and the reply body in
        /// its message. Only one request is recorded, so a bad query is not retried.
        /// </summary>
        [Fact]
        public void NonSuccessReplyIsAnErrorWithStatusAndBody()
        {
            new SalesForceQueryRequest("q", SalesForceState("token-1", "r1"), Instance, "Id,Nope", "Account", "", null, null, Success, Error).Execute();
            Assert.Equal((400, CloudErrorType.Unknown), (_error.ErrorCode, _error.ErrorType));
            Assert.Contains("MALFORMED_QUERY", _error.ErrorMessage);
            Assert.Single(_sent.Sent);
        }

        /// <summary>
        /// Logs each request as text: method and original URI, then the request headers, then for
        /// requests with a body the content headers, "\n" and the body. The request is then
        /// forwarded so InnerHandler supplies the reply.
        /// </summary>
        private class Recorder : DelegatingHandler
        {
            public readonly List<string> Sent = new List<string>();

            protected override HttpResponseMessage Send(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Only the request headers have "\r" removed, so content headers keep CRLF
                // endings. Body assertions therefore match on the "\n" that comes right before the
                // body.
                string content = request.Content == null ? "" : request.Content.Headers + "\n" + request.Content.ReadAsStringAsync().Result;
                // Each header line from Headers.ToString() ends with a line break, so the first
                // line is "METHOD URI". Headers follow on their own lines, for example "GET
                // <url>\nAuthorization: Bearer token-1\n".
                Sent.Add(request.Method + " " + request.RequestUri.OriginalString + "\n" + request.Headers.ToString().Replace("\r", "") + content);
                return base.Send(request, cancellationToken);
            }
        }
    }
}

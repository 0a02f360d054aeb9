// Stand-in for the services that can't be reached here: SalesForce (REST, userinfo, OAuth token),
// SalesForce Marketing Cloud (SOAP Retrieve), Microsoft Graph (drive listing), SharePoint REST,
// LinkedIn (/rest/me), Intuit/QuickBooks (userinfo, company API), any OAuth token endpoint, and the
// product server's generic_oauth endpoints. It is an HttpMessageHandler: it answers the routes the
// requests send with small replies computed from the request over a little fixed data.
// Rules: a bearer starting with "expired" gets 401 INVALID_SESSION_ID from SalesForce; refresh token
// "revoked" is refused; Graph answers 403 to a JWT whose scp has no Files/Sites scope.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace CloudServices
{
    public class CloudServicesHandler : HttpMessageHandler
    {
        private static readonly string[][] Accounts = { new[] { "001A", "Acme", "Retail" }, new[] { "001B", "Globex", "Energy" }, new[] { "001C", "Initech", "Software" } };
        private static readonly string[] AccountFields = { "Id", "Name", "Industry" };
        private static readonly string[] GraphScopes = { "Files.Read", "Files.ReadWrite", "Files.Read.All", "Files.ReadWrite.All", "Sites.Read.All", "Sites.ReadWrite.All" };
        private static readonly Dictionary<string, string[]> Folders = new Dictionary<string, string[]>
        {
            { "root", new[] { "f1|Documents|2", "f2|Empty|0", "i1|budget.xlsx|", "i2|notes.txt|" } },
            { "f1", new[] { "i3|report.docx|", "i4|plan.pptx|" } },
            { "f2", new string[0] }
        };
        private static readonly string[] SharePointFiles = { "/sites/team/Shared Documents/report.docx", "/sites/team/Shared Documents/budget.xlsx" };

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return Task.FromResult(Send(request, cancellationToken));
        }

        protected override HttpResponseMessage Send(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Uri uri = request.RequestUri;
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            string body = request.Content == null ? "" : request.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            Dictionary<string, string> query = ParseForm(uri.Query.TrimStart('?'));
            string bearer = request.Headers.Authorization == null ? null : request.Headers.Authorization.Parameter;

            if (Regex.IsMatch(path, "/(token|accessToken|tokens/bearer)$"))
            {
                return Token(ParseForm(request.Method == HttpMethod.Get ? uri.Query.TrimStart('?') : body));
            }
            if (path.Contains("/dashboard/editor/generic_oauth/"))
            {
                return ProductServer(path, JsonNode.Parse(body).AsObject());
            }
            if (bearer == null)
            {
                return Json(HttpStatusCode.Unauthorized, new JsonObject { ["error"] = "missing bearer token" });
            }
            if (path.StartsWith("/services/"))
            {
                return SalesForce(path, query, body, bearer);
            }
            if (path.EndsWith("/Service.asmx"))
            {
                return MarketingCloud(XDocument.Parse(body));
            }
            if (uri.Host == "graph.microsoft.com")
            {
                return Graph(uri, path, query, bearer);
            }
            if (path.Contains("/_api/web"))
            {
                return SharePoint(path);
            }
            if (uri.Host == "api.linkedin.com" && path == "/rest/me")
            {
                if (!request.Headers.Contains("LinkedIn-Version"))
                {
                    return Json(HttpStatusCode.BadRequest, new JsonObject { ["message"] = "A version must be present" });
                }
                return Json(HttpStatusCode.OK, new JsonObject { ["id"] = "li-ada", ["localizedFirstName"] = "Ada", ["localizedLastName"] = "Lovelace" });
            }
            if (path == "/v1/openid_connect/userinfo")
            {
                return Json(HttpStatusCode.OK, new JsonObject { ["givenName"] = "Ada", ["familyName"] = "Lovelace", ["email"] = "ada@example.com" });
            }
            Match company = Regex.Match(path, "^/v3/company/([^/]+)/companyinfo/([^/]+)$");
            if (uri.Host.EndsWith("quickbooks.api.intuit.com") && company.Success && company.Groups[1].Value == company.Groups[2].Value)
            {
                return Json(HttpStatusCode.OK, new JsonObject { ["CompanyInfo"] = new JsonObject { ["Id"] = company.Groups[1].Value, ["CompanyName"] = "Sample Company" } });
            }
            return Json(HttpStatusCode.NotFound, new JsonObject { ["error"] = "no route for " + request.Method + " " + uri });
        }

        private static HttpResponseMessage Token(Dictionary<string, string> form)
        {
            string grant = form.GetValueOrDefault("grant_type");
            string code = grant == "authorization_code" ? form.GetValueOrDefault("code") : grant == "refresh_token" ? form.GetValueOrDefault("refresh_token") : form.GetValueOrDefault("client_id");
            if (!form.ContainsKey("client_id"))
            {
                return Json(HttpStatusCode.Unauthorized, new JsonObject { ["error"] = "invalid_client" });
            }
            if (code == null || code == "revoked" || !(grant == "authorization_code" || grant == "refresh_token" || grant == "client_credentials"))
            {
                return Json(HttpStatusCode.BadRequest, new JsonObject { ["error"] = "invalid_grant" });
            }
            JsonObject token = new JsonObject { ["access_token"] = "access-" + code, ["token_type"] = "Bearer" };
            if (grant == "authorization_code")
            {
                token["refresh_token"] = "refresh-" + code;
            }
            if (form.ContainsKey("scope"))
            {
                token["scope"] = form["scope"];
            }
            return Json(HttpStatusCode.OK, token);
        }

        private static HttpResponseMessage ProductServer(string path, JsonObject posted)
        {
            if (path.EndsWith("/loginurl"))
            {
                string provider = posted["providerType"].ToString();
                return Json(HttpStatusCode.OK, new JsonObject
                {
                    ["sessionId"] = "session-" + provider,
                    ["url"] = "https://auth.example.test/authorize?provider=" + provider + "&redirect_uri=" + Uri.EscapeDataString((string)posted["redirectUrl"])
                });
            }
            string session = (string)posted["sessionId"];
            if (session == null || !session.StartsWith("session-"))
            {
                return Json(HttpStatusCode.BadRequest, new JsonObject { ["error"] = "unknown session" });
            }
            return Json(HttpStatusCode.OK, new JsonObject { ["providerId"] = (string)posted["providerId"], ["token"] = new JsonObject { ["access_token"] = "access-" + session } });
        }

        private static HttpResponseMessage SalesForce(string path, Dictionary<string, string> query, string body, string bearer)
        {
            if (bearer.StartsWith("expired"))
            {
                return Json(HttpStatusCode.Unauthorized, new JsonArray(new JsonObject { ["message"] = "Session expired or invalid", ["errorCode"] = "INVALID_SESSION_ID" }));
            }
            Match match;
            if (path == "/services/oauth2/userinfo")
            {
                return Json(HttpStatusCode.OK, new JsonObject { ["user_id"] = "005A", ["name"] = "Ada Lovelace", ["given_name"] = "Ada", ["email"] = "ada@example.com" });
            }
            if (path == "/services/data/")
            {
                return Json(HttpStatusCode.OK, new JsonArray(new JsonObject { ["label"] = "Spring '20", ["url"] = "/services/data/v48.0", ["version"] = "48.0" }));
            }
            if (path == "/services/data/v48.0/sobjects/")
            {
                return Json(HttpStatusCode.OK, new JsonObject { ["sobjects"] = new JsonArray(new JsonObject { ["name"] = "Account" }, new JsonObject { ["name"] = "Contact" }) });
            }
            // Any object name gets the same Id, Name and Industry fields, so Contact describes
            // like Account here, whereas SalesForce describes each object's own fields.
            if ((match = Regex.Match(path, "/sobjects/(\\w+)/describe$")).Success)
            {
                JsonArray fields = new JsonArray(AccountFields.Select(f => (JsonNode)new JsonObject { ["name"] = f }).ToArray());
                return Json(HttpStatusCode.OK, new JsonObject { ["name"] = match.Groups[1].Value, ["fields"] = fields });
            }
            if ((match = Regex.Match(path, "/analytics/reports/(\\w+)/describe$")).Success)
            {
                return Json(HttpStatusCode.OK, new JsonObject { ["reportMetadata"] = new JsonObject { ["id"] = match.Groups[1].Value, ["name"] = "Pipeline" } });
            }
            if ((match = Regex.Match(path, "/analytics/reports/(\\w+)$")).Success)
            {
                // Echoes the posted body with an attributes object added, whereas SalesForce
                // returns the report's run results rather than the request.
                JsonObject run = JsonNode.Parse(body).AsObject();
                run["attributes"] = new JsonObject { ["reportId"] = match.Groups[1].Value, ["status"] = "Success" };
                return Json(HttpStatusCode.OK, run);
            }
            string fieldList = null;
            int start = 0;
            if (path == "/services/data/v48.0/query/")
            {
                // Only SELECT lists FROM Account are accepted. Anything after the object name,
                // such as WHERE or LIMIT, is ignored here, unlike SalesForce, which applies those
                // clauses and queries other objects too.
                match = Regex.Match(query.GetValueOrDefault("q") ?? "", "^SELECT (.+) FROM Account\\b");
                fieldList = match.Success ? match.Groups[1].Value.Replace(" ", "") : null;
            }
            else if ((match = Regex.Match(path, "/query/01g([\\w,]+)-(\\d+)$")).Success)
            {
                fieldList = match.Groups[1].Value;
                start = int.Parse(match.Groups[2].Value);
            }
            if (fieldList == null || fieldList.Split(',').Except(AccountFields).Any())
            {
                return Json(HttpStatusCode.BadRequest, new JsonArray(new JsonObject { ["errorCode"] = "MALFORMED_QUERY" }));
            }
            JsonArray records = new JsonArray();
            // Pages hold two records, far fewer than a SalesForce query batch, and the records
            // lack the per-record attributes object that SalesForce adds.
            foreach (string[] row in Accounts.Skip(start).Take(2))
            {
                JsonObject record = new JsonObject();
                foreach (string field in fieldList.Split(','))
                {
                    record[field] = row[Array.IndexOf(AccountFields, field)];
                }
                records.Add(record);
            }
            JsonObject page = new JsonObject { ["totalSize"] = Accounts.Length, ["done"] = start + 2 >= Accounts.Length, ["records"] = records };
            if (start + 2 < Accounts.Length)
            {
                page["nextRecordsUrl"] = "/services/data/v48.0/query/01g" + fieldList + "-" + (start + 2);
            }
            return Json(HttpStatusCode.OK, page);
        }

        private static HttpResponseMessage MarketingCloud(XDocument envelope)
        {
            XNamespace et = "http://exacttarget.com/wsdl/partnerAPI";
            XElement retrieve = envelope.Descendants(et + "RetrieveRequest").Single();
            string clientId = (string)envelope.Descendants(et + "ClientIDs").Elements(et + "ID").FirstOrDefault();
            string continueId = (string)retrieve.Element(et + "ContinueRequest");
            string requestId = continueId ?? (string)retrieve.Element(et + "ObjectType") + "|" + string.Join(",", retrieve.Elements(et + "Properties").Select(p => p.Value));
            string[] spec = requestId.Split('|');
            XElement filter = retrieve.Element(et + "Filter");
            List<XElement> results = new List<XElement>();
            for (int i = 1; i <= 3; i++)
            {
                Dictionary<string, string> row = new Dictionary<string, string> { { "Name", "Extension " + i }, { "CustomerKey", "key-" + i } };
                // Filtering here checks only equality of Property and Value; any SimpleOperator in
                // the filter is ignored, unlike Marketing Cloud, which honors operators such as
                // notEquals or like.
                if (filter == null || row.GetValueOrDefault((string)filter.Element(et + "Property")) == (string)filter.Element(et + "Value"))
                {
                    XElement result = new XElement(et + "Results", spec[1].Split(',').Select(p => new XElement(et + p, row.GetValueOrDefault(p))));
                    if (clientId != null)
                    {
                        result.AddFirst(new XElement(et + "Client", new XElement(et + "ID", clientId)));
                    }
                    results.Add(result);
                }
            }
            // Pages are fixed: a first Retrieve returns at most two of the three rows, and any
            // ContinueRequest returns the rest whatever its ID. Marketing Cloud sends far larger
            // batches.
            bool more = continueId == null && results.Count > 2;
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            XElement reply = new XElement(soap + "Envelope", new XElement(soap + "Body", new XElement(et + "RetrieveResponseMsg",
                new XElement(et + "OverallStatus", more ? "MoreDataAvailable" : "OK"),
                new XElement(et + "RequestID", requestId),
                continueId == null ? results.Take(2) : results.Skip(2))));
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(reply.ToString(), Encoding.UTF8, "text/xml") };
        }

        private static HttpResponseMessage Graph(Uri uri, string path, Dictionary<string, string> query, string bearer)
        {
            JsonObject claims = JwtPayload(bearer);
            string[] scopes = claims == null ? GraphScopes : ((string)claims["scp"] ?? "").Split(' ');
            if (!scopes.Intersect(GraphScopes).Any())
            {
                return Json(HttpStatusCode.Forbidden, new JsonObject { ["error"] = new JsonObject { ["code"] = "accessDenied" } });
            }
            Match match = Regex.Match(path, "^/(BETA|v1\\.0)/(me|users/[^/]+)/drive/(root|items/([^/]+))/children$");
            string folder = match.Groups[4].Success ? match.Groups[4].Value : "root";
            if (!match.Success || !Folders.ContainsKey(folder))
            {
                return Json(HttpStatusCode.NotFound, new JsonObject { ["error"] = new JsonObject { ["code"] = "itemNotFound" } });
            }
            IEnumerable<string> items = Folders[folder];
            string order = query.GetValueOrDefault("$orderby");
            if (order != null)
            {
                items = order.EndsWith("desc") ? items.OrderByDescending(i => i.Split('|')[1], StringComparer.OrdinalIgnoreCase) : items.OrderBy(i => i.Split('|')[1], StringComparer.OrdinalIgnoreCase);
            }
            // Without $top, pages hold two items here, whereas Graph pages drive children by up to
            // 200.
            int top = int.Parse(query.GetValueOrDefault("$top") ?? "2");
            int skip = int.Parse(query.GetValueOrDefault("$skiptoken") ?? "0");
            JsonArray value = new JsonArray();
            foreach (string[] item in items.Skip(skip).Take(top).Select(i => i.Split('|')))
            {
                JsonObject json = new JsonObject { ["id"] = item[0], ["name"] = item[1] };
                if (item[2] != "")
                {
                    json["folder"] = new JsonObject { ["childCount"] = int.Parse(item[2]) };
                }
                value.Add(json);
            }
            JsonObject page = new JsonObject { ["value"] = value };
            if (skip + top < Folders[folder].Length)
            {
                query["$skiptoken"] = (skip + top).ToString();
                page["@odata.nextLink"] = uri.GetLeftPart(UriPartial.Path) + "?" + string.Join("&", query.Select(q => q.Key + "=" + Uri.EscapeDataString(q.Value)));
            }
            return Json(HttpStatusCode.OK, page);
        }

        private static HttpResponseMessage SharePoint(string path)
        {
            string site = path.Substring(0, path.IndexOf("/_api/web"));
            string rest = path.Substring(site.Length + "/_api/web".Length);
            Match file = Regex.Match(rest, "^/getfilebyserverrelativeurl\\('(.*)'\\)/(copyTo|MoveTo)\\((?:strnewurl=)?'(.*)'(?:,boverwrite=(true|false))?\\)$");
            if (rest == "")
            {
                return Json(HttpStatusCode.OK, new JsonObject { ["Title"] = site.Substring(site.LastIndexOf('/') + 1) });
            }
            if (rest == "/siteusers")
            {
                return Json(HttpStatusCode.OK, new JsonObject { ["value"] = new JsonArray(
                    new JsonObject { ["LoginName"] = "i:0#.f|membership|ada@contoso.com", ["Email"] = "ada@contoso.com", ["Title"] = "Ada Lovelace" },
                    new JsonObject { ["LoginName"] = "i:0#.f|membership|alan@contoso.com", ["Email"] = "alan@contoso.com", ["Title"] = "Alan Turing" }) });
            }
            if (!file.Success || !SharePointFiles.Contains(file.Groups[1].Value) || !file.Groups[3].Value.StartsWith(site + "/"))
            {
                return Json(HttpStatusCode.NotFound, new JsonObject { ["error"] = new JsonObject { ["message"] = new JsonObject { ["value"] = "File Not Found." } } });
            }
            if (SharePointFiles.Contains(file.Groups[3].Value) && file.Groups[4].Value != "true")
            {
                return Json(HttpStatusCode.BadRequest, new JsonObject { ["error"] = new JsonObject { ["message"] = new JsonObject { ["value"] = "A file with the name " + file.Groups[3].Value + " already exists." } } });
            }
            return Json(HttpStatusCode.OK, new JsonObject { ["d"] = new JsonObject { [file.Groups[2].Value] = null } });
        }

        private static JsonObject JwtPayload(string jwt)
        {
            string[] parts = jwt.Split('.');
            if (parts.Length != 3)
            {
                return null;
            }
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            return JsonNode.Parse(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))).AsObject();
        }

        private static Dictionary<string, string> ParseForm(string text)
        {
            return text.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
        }

        private static HttpResponseMessage Json(HttpStatusCode status, JsonNode json)
        {
            return new HttpResponseMessage(status) { Content = new StringContent(json.ToJsonString(), Encoding.UTF8, "application/json") };
        }
    }
}

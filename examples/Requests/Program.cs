/*
 * Points the request library's shared message handler and this context's base URL at a local
 * endpoint, then runs four requests: a SalesForce query, SalesForce account info, a Microsoft file
 * listing and a server OAuth login URL. Each prints its result or goes through the shared error
 * block. The handler and the "example" utility settings are static, so they must be set before the
 * first Execute. The SalesForce calls share one TokenState, whose factory supplies the client keys
 * for that provider.
 */
using System;
using CloudServices;
using Infragistics;

namespace Requests.Example
{
    // A caller of the request library: every request goes to the stand-in for the cloud services.
    public static class Program
    {
        public static void Main()
        {
            RequestBase.MessageHandler = new CloudServicesHandler();
            // "example" matches the ContextId of the token states below, which is how their
            // requests find this base URL.
            RequestDelegateManager.Utility("example").InfragisticsAPIBaseURL = "http://reveal.localhost/api/";
            RequestErrorBlock error = (r, e) => Console.WriteLine("error " + e.ErrorCode + " " + e.ErrorType + ": " + e.ErrorMessage);

            TokenState salesForce = new TokenState
            {
                ContextId = "example",
                Provider = CloudProviderType.SalesForce,
                Token = new Token(CPJSONObject.CreateFromString("{\"access_token\":\"expired-1\",\"refresh_token\":\"r1\",\"instance_url\":\"https://acme.my.salesforce.com\"}")),
                RequestFactory = new CloudKeysFactory { { CloudProviderType.SalesForce, new NativeCloudKeys { ClientId = "app", ClientSecret = "secret" } } }
            };
            // The success line reads the access token from the shared TokenState, so any token
            // replaced during the request is what gets printed.
            new SalesForceQueryRequest("query", salesForce, "https://acme.my.salesforce.com", "Id,Name", "Account", "", null, null,
                (r, o) => Console.WriteLine("SalesForce query (after refresh to " + salesForce.Token.GetAccessToken() + "): " + ((CPJSONObject)o).ConvertToString()),
                error).Execute();
            new SalesForceGetAccountInfo(salesForce,
                (r, o) => Console.WriteLine("SalesForce user: " + ((CloudAccountUserInfo)o).GetDisplayName() + " <" + ((CloudAccountUserInfo)o).GetEmail() + ">"),
                error).Execute();

            TokenState microsoft = new TokenState
            {
                ContextId = "example",
                Provider = CloudProviderType.Microsoft,
                Token = new Token(CPJSONObject.CreateFromString("{\"access_token\":\"opaque-token\"}")),
                UserInfo = new CloudAccountUserInfo(new CPJSONObject())
            };
            new MicrosoftGetFilesRequest("example", true, microsoft,
                (r, o) =>
                {
                    // The result is a CPList whose items are cast to MicrosoftFile.
                    foreach (MicrosoftFile file in (CPList)o)
                    {
                        Console.WriteLine("Graph file: " + file.ResolveStringForKey("name") + (file.IsFolder ? " (folder)" : ""));
                    }
                },
                error).Execute();

            // The provider is passed as its integer value, not as the enum.
            new ServerOAuthLoginUrlRequest("example", (int)CloudProviderType.Generic, "https://app.example.test/done",
                (r, o) => Console.WriteLine("Server login URL: " + ((CPJSONObject)o).ResolveStringForKey("url")),
                error).Execute();
        }
    }
}

using System.Collections.Concurrent;

namespace Infragistics
{
    public class RequestDelegateManager
    {
        private static readonly ConcurrentDictionary<string, RequestDelegateManager> _managers = new ConcurrentDictionary<string, RequestDelegateManager>();

        public static RequestDelegateManager Utility(string contextId)
        {
            // A null context id maps to the "" entry; managers are created on first use and never
            // removed.
            return _managers.GetOrAdd(contextId ?? "", id => new RequestDelegateManager());
        }

        public OAuthDelegate OAuthDelegate { get; set; }

        // Base URL of the product server, ending in "/"; there is no default host.
        public string InfragisticsAPIBaseURL { get; set; }
    }
}

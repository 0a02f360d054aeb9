/*
 * Base for requests to the product's own server: the base URL comes from the
 * RequestDelegateManager for the request's context, and subclasses supply the action that is
 * appended to it.
 */
namespace Infragistics
{
    public abstract class InfragisticsAPIRequestBase : RequestBase
    {
        public InfragisticsAPIRequestBase(string contextId, string key, RequestSuccessBlock success, RequestErrorBlock error)
            : base(contextId, key, success, error)
        {
        }

        public override string ResolveBaseURL()
        {
            return RequestDelegateManager.Utility(ContextId).InfragisticsAPIBaseURL;
        }
    }
}

/*
 * Passes the server-side processing conversion to a delegate supplied by the connector. Any
 * exception the delegate throws becomes a call to the error block plus a false result, so callers
 * only have to handle the boolean outcome or the error callback.
 */
using System;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.Reveal.Sdk;

namespace Infragistics.Reveal.E2Adapter
{
    public class ServerSideProcessingTransformer : IServerSideProcessingTransformer
    {
        private readonly IProvideServerSideProcessingDelegate serverSideProcessingDelegate;

        public ServerSideProcessingTransformer(IProvideServerSideProcessingDelegate serverSideProcessingDelegate)
        {
            this.serverSideProcessingDelegate = serverSideProcessingDelegate;
        }

        public bool TransformToServerSideProcessing(IDataLayerContext context, Widget newWidget, WidgetContext widgetContext, DataLayerErrorBlock errorHandler)
        {
            try
            {
                return serverSideProcessingDelegate.TransformToServerSideProcessing(context, newWidget, widgetContext);
            }
            catch (Exception e)
            {
                // Only the exception message is passed on; its type and stack trace are dropped.
                errorHandler(new ReportPlusError(e.Message));
                return false;
            }
        }
    }
}

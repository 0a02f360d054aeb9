/*
 * Declares connector hooks: an empty marker interface for SQL database checks and a delegate that
 * converts a widget to server-side processing.
 */
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;

namespace Infragistics.Reveal.Sdk
{
    public interface ISqlDataSourceDatabaseChecker
    {
    }

    public interface IProvideServerSideProcessingDelegate
    {
        bool TransformToServerSideProcessing(IDataLayerContext context, Widget widget, WidgetContext widgetContext);
    }
}

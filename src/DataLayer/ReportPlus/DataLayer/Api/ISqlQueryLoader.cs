/*
 * Contract for running a raw SQL query with parameters against a data source, feeding rows to a
 * loader and reporting through success or error callbacks.
 */
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.ReportPlus.DataLayer.Api
{
    public interface ISqlQueryLoader
    {
        TaskHandle RunDataQuery(IServiceLocator serviceLocator, BaseDataSource dataSource, BaseDataSourceItem dataSourceItem, string sql, CPDictionary parameters, List<Field> allFields, IDataLoader loader, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler);
    }
}

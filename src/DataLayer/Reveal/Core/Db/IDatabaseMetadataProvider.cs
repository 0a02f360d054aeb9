/*
 * Contract for listing a data source's tables and a table's columns asynchronously. Tables arrive
 * through the object success block, and columns arrive as a TableSchemaColumn list.
 */
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;

namespace Infragistics.Reveal.Core.Db
{
    public interface IDatabaseMetadataProvider
    {
        TaskHandle GetTables(BaseDataSource dataSource, DataLayerObjectSuccessBlock handler, DataLayerErrorBlock errorHandler);
        TaskHandle GetColumns(BaseDataSource dataSource, string table, DataLayerSchemaSuccessBlock handler, DataLayerErrorBlock errorHandler);
    }

    public interface ISqlDatabaseStore
    {
    }
}

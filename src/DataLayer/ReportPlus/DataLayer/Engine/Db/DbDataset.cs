/*
 * Runs a DataSpec in three steps. It asks the storage for a query generator, generates a query
 * from the spec and filters, then passes that query with the row limit and callbacks to the
 * storage's IQuery overload.
 */
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.ReportPlus.DataLayer.Engine.Db
{
    public class DbDataset
    {
        private readonly NoNonsenseAggregationDbDatasetStorage storage;

        public DbDataset(NoNonsenseAggregationDbDatasetStorage storage)
        {
            this.storage = storage;
        }

        public void Execute(IDataLayerRequestContext requestContext, DataSpec dataSpec, List<Field> filters, int maxRows, DataLayerObjectSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            IQuery query = storage.GetQueryGenerator().GenerateQuery(dataSpec, filters);
            storage.RunColumnsQuery(requestContext, query, maxRows, handler, errorHandler);
        }
    }
}

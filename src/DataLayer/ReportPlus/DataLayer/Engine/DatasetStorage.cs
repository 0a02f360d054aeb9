/*
 * Defines the pieces of a database-backed dataset. A generator turns a DataSpec and filter fields
 * into an IQuery, and a storage subclass runs either raw SQL or such a query, delivering results
 * through the object success block. DummyQuery just carries the spec and filters, and
 * InMemoryQueryResult wraps a row list.
 */
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.ReportPlus.DataLayer.Engine
{
    public class DatasetField
    {
    }

    public interface IQuery
    {
    }

    public interface IQueryGenerator
    {
        IQuery GenerateQuery(DataSpec dataSpec, List<Field> filters);
    }

    public class DummyQuery : IQuery
    {
        public DataSpec DataSpec { get; set; }
        public List<Field> Filters { get; set; }
    }

    public class InMemoryQueryResult
    {
        public List<object[]> Rows { get; private set; }

        public InMemoryQueryResult(List<object[]> table, object info)
        {
            Rows = table;
        }
    }

    public abstract class NoNonsenseAggregationDbDatasetStorage
    {
        /// <summary>
        /// Subclasses read the context, source and item that the constructor sets once; being
        /// readonly, these fields cannot be swapped afterwards.
        /// </summary>
        protected readonly IDataLayerContext _dataLayerContext;
        protected readonly BaseDataSource _dataSource;
        protected readonly BaseDataSourceItem _dataSourceItem;

        protected NoNonsenseAggregationDbDatasetStorage(IDataLayerContext dataLayerContext, BaseDataSource dataSource, BaseDataSourceItem dataSourceItem, object database)
        {
            _dataLayerContext = dataLayerContext;
            _dataSource = dataSource;
            _dataSourceItem = dataSourceItem;
        }

        public abstract IQueryGenerator GetQueryGenerator();

        /// <summary>
        /// The two overloads take either SQL text with its field list or a generated IQuery, with
        /// the same row limit and callbacks.
        /// </summary>
        public abstract void RunColumnsQuery(IDataLayerRequestContext requestContext, string sql, List<DatasetField> fields, int maxRowsToRead, DataLayerObjectSuccessBlock handler, DataLayerErrorBlock errorHandler);

        public abstract void RunColumnsQuery(IDataLayerRequestContext requestContext, IQuery query, int maxRowsToRead, DataLayerObjectSuccessBlock handler, DataLayerErrorBlock errorHandler);
    }
}

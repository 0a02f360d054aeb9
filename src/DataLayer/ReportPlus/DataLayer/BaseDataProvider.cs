/*
 * Declares what a data provider must implement: connection checks, schema and data loads, distinct
 * values, and per-feature capability questions. Optional interfaces add aggregated datasets,
 * server-side transformation and metadata browsing. Asynchronous operations return a TaskHandle
 * and report through a success block or the DataLayerErrorBlock. Data loads write their rows into
 * the supplied IDataLoader.
 */
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.ReportPlus.DataLayer
{
    public abstract class BaseDataProvider
    {
        public abstract IMetadataProvider GetMetadataProvider();
        public abstract string ProviderKey { get; }
        protected abstract bool SupportAnonymousAuthentication(IDataLayerContext context, BaseDataSource ds);
        public abstract TaskHandle VerifyConnection(IDataLayerContext context, ProviderVerifyConnectionRequest request, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler);
        public abstract TaskHandle GetSchema(IDataLayerContext context, ProviderSchemaRequest request, DataLayerSchemaSuccessBlock handler, DataLayerErrorBlock errorHandler);
        /// <summary>
        /// The loader passed here receives the result rows, following the IDataLoader order of
        /// Prepare, then AddRow for each row, then Finished.
        /// </summary>
        public abstract TaskHandle LoadData(IDataLayerContext context, ProviderDataRequest request, IDataLoader loader, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler);
        public abstract TaskHandle LoadDistinctValues(IDataLayerContext context, ProviderFieldDataRequest request, IDataLoader loader, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler);
        /// <summary>
        /// Each predicate answers, for one source and item, whether the provider accepts a feature,
        /// such as a particular filter on a field or a whole summarization spec.
        /// </summary>
        public abstract bool IsColumnSelectionSupported(BaseDataSource ds, BaseDataSourceItem dsItem);
        public abstract bool IsFilterSupported(BaseDataSource ds, BaseDataSourceItem dsItem, Field field, Filter filter);
        public abstract bool IsSortingSupported(BaseDataSource ds, BaseDataSourceItem dsItem);
        public abstract bool IsDistinctSupported(BaseDataSource ds, BaseDataSourceItem dsItem, Field field);
        public abstract bool IsDistinctWithAdditionalFieldsSupported(BaseDataSource ds, BaseDataSourceItem dsItem);
        public abstract bool IsAggregationSupported(BaseDataSource ds, BaseDataSourceItem dsItem, SummarizationSpec summarization);
    }

    public interface ITableAggregationDataProvider
    {
        TaskHandle GetAggregationDataset(IDataLayerContext context, ProviderDataRequest request, List<Field> sortedCalculatedFields, DataLayerObjectSuccessBlock handler, DataLayerErrorBlock errorHandler);
    }

    public interface IServerSideProcessingTransformer
    {
        bool TransformToServerSideProcessing(IDataLayerContext context, Widget newWidget, WidgetContext widgetContext, DataLayerErrorBlock errorHandler);
    }

    public interface IMetadataProvider
    {
        /// <summary>
        /// GetRoot answers synchronously, while GetChildren delivers the child items later through
        /// the object success block.
        /// </summary>
        BaseDataSourceItem GetRoot(IDataLayerContext context, MetadataProviderRootRequest request);
        TaskHandle GetChildren(IDataLayerContext context, MetadataProviderChildrenRequest request, DataLayerObjectSuccessBlock handler, DataLayerErrorBlock errorHandler);
    }

    public class ProviderMetadata
    {
    }
}

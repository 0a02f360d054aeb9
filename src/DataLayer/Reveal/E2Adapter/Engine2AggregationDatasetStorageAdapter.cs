/*
 * Serves column queries for an aggregation dataset by turning a DummyQuery's fields, filters and
 * summarization into a table node and running it through a shared Engine2AdapterQueryRunner. The
 * instance RunColumnsQuery creates a loader and a finishing callback that reads the loaded rows
 * back as an in-memory table. The static overload transforms the request, prepares the loader,
 * runs the step chain and records the row count. Engine2ConnectorAdapter also calls the static
 * overload directly, for distinct values.
 */
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.Reveal.Core;
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DataLayer.Engine;

namespace Infragistics.Reveal.E2Adapter {
    internal class Engine2AggregationDatasetStorageAdapter : NoNonsenseAggregationDbDatasetStorage {
        private readonly Engine2AdapterQueryRunner queryRunner;

        /// <summary>
        /// The last base argument is passed as null; all query execution here goes through
        /// queryRunner instead.
        /// </summary>
        public Engine2AggregationDatasetStorageAdapter(Engine2AdapterQueryRunner queryRunner, IDataLayerContext dataLayerContext, BaseDataSource dataSource, BaseDataSourceItem dataSourceItem) : base(dataLayerContext, dataSource, dataSourceItem, null) {
            this.queryRunner = queryRunner;
        }

        public override IQueryGenerator GetQueryGenerator() {
            return new Engine2AdapterQueryGenerator();
        }
        /// <summary>
        /// The SQL-text overload always reports an error and never calls handler, so callers must
        /// use the IQuery overload.
        /// </summary>
        public override void RunColumnsQuery(IDataLayerRequestContext requestContext, string sql, List<DatasetField> fields, int maxRowsToRead, DataLayerObjectSuccessBlock handler, DataLayerErrorBlock errorHandler) {
            errorHandler.Invoke(new ReportPlusError("This is not a sql-based provider"));
        }

        public override void RunColumnsQuery(IDataLayerRequestContext requestContext, IQuery query, int maxRowsToRead, DataLayerObjectSuccessBlock handler, DataLayerErrorBlock errorHandler) {
            var loader = this._dataLayerContext.Dataset.GetNewDataLoader(false, false, requestContext.UserContext);

            // Runs only after the step chain succeeds: it reads the loader's dataset as tabular
            // data capped at maxRowsToRead and wraps it in an InMemoryQueryResult for handler.
            DataLayerSuccessBlock subFinisher = () => {
                loader.GetDataset().GetTabularData(_dataLayerContext, requestContext, maxRowsToRead, imTable => handler.Invoke(new InMemoryQueryResult(imTable, null)), errorHandler);
            };

            // Only a DummyQuery carries the DataSpec this path reads; any other IQuery throws
            // synchronously instead of reaching errorHandler.
            if (query is DummyQuery dummyQuery) {
                var dataSpecFields = dummyQuery.DataSpec.Fields;
                var filters = dummyQuery.Filters;
                var summSpec = dummyQuery.DataSpec.SummarizationSpec;

                RunColumnsQuery(queryRunner, _dataLayerContext, requestContext, loader, this._dataSource, this._dataSourceItem, dataSpecFields, filters, summSpec, maxRowsToRead, dummyQuery.DataSpec.AdditionalTables, subFinisher, errorHandler);
            }
            else {
                throw new Exception("Unexpected IQuery implementation");
            }
        }

        /// <summary>
        /// Shared by the aggregation path and by distinct-value loading: handler runs once the step
        /// chain has filled loader, and errorHandler runs on failure after the loader is finished.
        /// </summary>
        internal static void RunColumnsQuery(Engine2AdapterQueryRunner queryRunner, IDataLayerContext dataLayerContext, IDataLayerRequestContext requestContext, IDataLoader loader, BaseDataSource dataSource, BaseDataSourceItem dataSourceItem, List<Field> dataSpecFields, 
            List<Field> filters, SummarizationSpec summSpec, int maxRowsToRead, List<AdditionalTable> additionalTables, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler) {
            var selectedTableSchemaColumns = new List<TableSchemaColumn>();
            var selectedFields = new List<Field>();
            // selectedFields is a new list, so join fields added next do not grow the caller's
            // dataSpecFields list.
            selectedFields.AddRange(dataSpecFields);

            // We always call GetDataset -> Execute with SummarizationSpec.GetRegularAggregations
            // makes us want to add data spec fields to select fields
            // in Post Summarization mode, data spec fields are set as grouping... (see ProviderQuerySpec.GetSummarizationRequest)
            // so, even summarization before query is expected to group by data spec fields
            Engine2ConnectorAdapter.EnsureJoinConditionsFields(selectedFields, additionalTables);

            var queryTransformer = new WidgetRequestToQueryTransformer(dataLayerContext, requestContext, true);
            // A maxRowsToRead of 0 means no limit and becomes null; 500 stays 500.
            // selectedTableSchemaColumns starts empty, is handed to Transform, and is then passed
            // to Prepare.
            var tableNode = queryTransformer.Transform(summSpec, selectedFields, filters, maxRowsToRead == 0 ? (int?)null : maxRowsToRead, selectedTableSchemaColumns, additionalTables);

            var prepResult = loader.Prepare(selectedTableSchemaColumns, dataLayerContext, errorHandler);
            // When Prepare returns null this method stops without calling handler or the run's
            // callbacks.
            if (prepResult == null) {
                return;
            }

            var runParameters = new RunQueryParameters(dataSource, dataSourceItem, tableNode, loader, selectedFields, Engine2ConnectorAdapter.CreateAliasToDataSourceItemDictionary(dataSourceItem, additionalTables));
            queryRunner.Run(dataLayerContext.ServiceLocatorFactory.Create(dataLayerContext, requestContext), runParameters, () => {
                // RowsLoaded is recorded only when the request context is a RequestContext; other
                // context types skip it and go straight to handler.
                var adapterRequestContext = requestContext as RequestContext;
                if (adapterRequestContext != null) {
                    adapterRequestContext.ExecutionInfo.RowsLoaded = loader.GetRowCount();
                }
                handler.Invoke();
            }, (ReportPlusError e) => {
                // On failure the loader is first finished as unsuccessful, ignoring any error from
                // that, and then the original error is forwarded.
                loader.Finished(false, fe => { });
                errorHandler.Invoke(e);
            });
        }
    }
}

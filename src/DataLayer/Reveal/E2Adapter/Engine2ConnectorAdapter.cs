/*
 * Exposes a connector as a data provider: data, distinct-value and aggregation requests are turned
 * into a table node by WidgetRequestToQueryTransformer and run through a step chain built once per
 * instance from the connector's disabilities. Rewrite and subquery steps come first and a step
 * that calls the query loader comes last. Distinct values and aggregation datasets reuse
 * Engine2AggregationDatasetStorageAdapter.RunColumnsQuery with the same runner; LoadData runs the
 * chain directly. Building the chain also sets the metadata provider's supported functions, so the
 * constructor assigns the provider and disabilities first.
 */
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer.Api;
using Infragistics.ReportPlus.DataLayer.Engine;
using Infragistics.ReportPlus.DataLayer.Engine.Blending;
using Infragistics.ReportPlus.DataLayer.Engine.Util;
using Infragistics.ReportPlus.DataLayer.Providers;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.Reveal.Core;
using Infragistics.Reveal.Core.Db;
using Infragistics.Reveal.Core.Query;
using Infragistics.Reveal.Core.Sql;
using Infragistics.Reveal.Engine;
using Infragistics.Reveal.Sdk;
using Infragistics.Reveal.E2Adapter.Sql;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DataLayer.Engine.Db;

namespace Infragistics.Reveal.E2Adapter
{
    public class Engine2ConnectorAdapter : BaseDataProvider, ITableAggregationDataProvider, IServerSideProcessingTransformer {
        private static readonly ILogger logger = LoggerFactory.Instance.GetLogger("Engine2ConnectorAdapter");

        private readonly SqlMetadataProviderAdapter metadataProvider;
        /// <summary>
        /// Disabilities are keyed by feature name; they decide sorting support, which steps the
        /// chain gets and which functions are reported as supported.
        /// </summary>
        private readonly CPDictionary disabilities;
        private readonly IQueryLoader queryLoader;
        private readonly SqlSchemaAdapter sqlSchemaAdapter;
        private readonly Engine2AdapterQueryRunner queryRunner;
        /// <summary>
        /// Set to true in the constructor and never changed, so filter and distinct support are
        /// always reported.
        /// </summary>
        private readonly bool hasQuerySupport;
        private readonly bool hasSortingSupport;
        private readonly ServerSideProcessingTransformer serverSideProcessingTransformer;

        private readonly string connectorId;
        private readonly bool supportsAnonymousAuth;

        public static Engine2ConnectorAdapter CreateWithSqlConnector (string connectorId, SqlDialect dialect, ISqlQueryLoader sqlQueryLoader, 
			IDatabaseMetadataProvider dbMetadataProvider, ISqlDataSourceDatabaseChecker dataSourceDatabaseChecker, Action<ProviderMetadata> setupMetadataAction, CPDictionary additionalDisabilities, IProvideServerSideProcessingDelegate sspd){
            // The dialect's derived disabilities are the base set and additionalDisabilities is
            // merged into it; a null additional set keeps the dialect's set unchanged.
            CPDictionary derivedDisabilities = dialect.DeriveDisabilities();
            if (additionalDisabilities != null) {
                derivedDisabilities.AddAll(additionalDisabilities);
            }
            // Both the metadata provider and the query loader are wrapped with the same dialect
            // and connectorId; supportsAnonymousAuth keeps its default of false.
            return new Engine2ConnectorAdapter(new SqlMetadataProviderAdapter(dbMetadataProvider, dialect, connectorId, dataSourceDatabaseChecker, null, setupMetadataAction), derivedDisabilities, new SqlQueryLoaderAdapter(sqlQueryLoader, dialect), connectorId, dbMetadataProvider, sspd);
        }

        /// <summary>
        /// disabilities must not be null, since it is read for sorting support and copied while the
        /// step chain is built.
        /// </summary>
        public Engine2ConnectorAdapter(SqlMetadataProviderAdapter metadataProvider, CPDictionary disabilities, IQueryLoader queryLoader, string connectorId, IDatabaseMetadataProvider dbMetadataProvider, IProvideServerSideProcessingDelegate psspd, bool supportsAnonymousAuth = false) {
            this.metadataProvider = metadataProvider;
            this.disabilities = disabilities;
            this.queryLoader = queryLoader;
            this.connectorId = connectorId;

            // Without a dbMetadataProvider no schema adapter exists, and GetSchema reports an
            // error instead.
            if (dbMetadataProvider != null)	 {
                this.sqlSchemaAdapter = new SqlSchemaAdapter(dbMetadataProvider);
            }

            hasQuerySupport = true;
            hasSortingSupport = !this.disabilities.ContainsKey(Disabilities.Sorting);

            // Must come after metadataProvider and disabilities are assigned: CreateQuerySteps
            // reads disabilities and writes SupportedFunctions on metadataProvider.
            queryRunner = new Engine2AdapterQueryRunner(CreateQuerySteps());

            // When psspd is null the transformer stays null and TransformToServerSideProcessing
            // returns true without changing the widget.
            if (psspd != null) {
                serverSideProcessingTransformer = new ServerSideProcessingTransformer(psspd);
            }

            this.supportsAnonymousAuth = supportsAnonymousAuth;
        }

        /// <summary>
        /// Builds the step list in a fixed order: rewrite steps, then a scalar subquery step, then
        /// a table subquery step, then the connector execution step, which is always last.
        /// </summary>
        private List<object> CreateQuerySteps() {
            List<object> list = new List<object>();

            // Works on a copy so removing handled keys does not alter the instance's disabilities,
            // which IsSortingSupported still relies on.
            CPDictionary remainingDisabilities = NativeDictionaryUtility.CopyDictionary(this.disabilities);
            // The chain has no step for post-summarization filters, so a connector must declare
            // that disability; otherwise construction throws.
            if (remainingDisabilities.ContainsKey(Disabilities.PostSummarizationFilters)) {
                remainingDisabilities.Remove(Disabilities.PostSummarizationFilters);
            }
            else {
                throw new Exception("PostSummarizationFilter transformation not yet implemented");
            }

            foreach (QueryRewriteStep queryRewriteStep in QueryRewriteStep.GetRewriteSteps(remainingDisabilities)) {
                // Rewrite steps with no rewriters are skipped, so only steps that can change the
                // query enter the chain.
                if (queryRewriteStep.Rewriters.Count > 0) {
                    list.Add(queryRewriteStep);
                }
            }

            // Connectors that cannot evaluate scalar subqueries in filters get a step that runs
            // them through queryLoader first.
            if (remainingDisabilities.ContainsKey(Disabilities.ScalarSubQueryForFilters)) {
                remainingDisabilities.Remove(Disabilities.ScalarSubQueryForFilters);
                list.Add(new ScalarSubQueryStep(this.queryLoader));
            }

            if (remainingDisabilities.ContainsKey(Disabilities.TableSubQueryForFilters)) {
                remainingDisabilities.Remove(Disabilities.TableSubQueryForFilters);
                list.Add(new TableSubQueryStep(this.queryLoader));
            }

            // Keys still left after this point are only logged here; they also reduce the
            // supported function list below.
            if (remainingDisabilities.Count > 0) {
                logger.Debug("Connector {} has the following disabilities: {}", this.connectorId, NativeDictionaryUtility.GetKeys(remainingDisabilities));
            }

            list.Add(new ConnectorInvokingExecutionStep(this.queryLoader));

            if (this.metadataProvider != null) {
                this.metadataProvider.SupportedFunctions = GetSupportedFunctions(remainingDisabilities);
            }

            return list;
        }

        /// <summary>
        /// Copies Functions.allFunctions and removes the remaining disability keys from the copy,
        /// so the shared list is not modified.
        /// </summary>
        private static List<string> GetSupportedFunctions(CPDictionary remainingDisabilities) {
            CPList clone = NativeDataLayerUtility.CopyList(Functions.allFunctions);
            clone.RemoveAllInList(NativeDictionaryUtility.GetKeys(remainingDisabilities));
            return DataLayerUtility.ConvertNativeStringListFromCPList(clone);
        }

        /// <summary>
        /// Key: table alias, value: base data source item
        /// </summary>
        /// <param name="from">Dataset's main data source item</param>
        /// <param name="additionalTables">Additional tables, might be null</param>
        internal static CPDictionary CreateAliasToDataSourceItemDictionary(BaseDataSourceItem from, List<AdditionalTable> additionalTables)
        {
            // The main data source item is always stored under FromNode.MAIN_TABLE_ALIAS, even
            // when additionalTables is null.
            CPDictionary map = new CPDictionary();
            map[FromNode.MAIN_TABLE_ALIAS] = from;

            if (additionalTables == null)
            {
                return map;
            }

            foreach (AdditionalTable tableSpec in additionalTables)
            {
                // A later table with the same alias overwrites an earlier one; an alias equal to
                // the main alias replaces the main item.
                map[tableSpec.Alias] = tableSpec.DataSpec.DataSourceItem;
            }

            return map;
        }

        /// <summary>
        /// For each join condition whose left field is already selected, adds the right field if
        /// missing, typed like the left field and tagged with the joined table's alias. Example:
        /// table alias t1 joining [CustomerId] to [Id] with CustomerId selected adds Field Id with
        /// TableAlias t1. If CustomerId is not selected, nothing is added.
        /// </summary>
        internal static void EnsureJoinConditionsFields(List<Field> selectedFields, List<AdditionalTable> additionalTables)
        {
            if (additionalTables == null)
            {
                return;
            }

            foreach (var additionalTable in additionalTables)
            {
                foreach (var joinCondition in additionalTable.JoinConditions)
                {
                    // Brackets are removed before the name lookup, so [CustomerId] matches a
                    // selected field named CustomerId.
                    var unbracketedLeftFieldName = DataBlendingModelUtils.RemoveBrackets(joinCondition.LeftFieldName);
                    var fieldUsedInJoinCondition = DashboardModelUtils.GetField(selectedFields, unbracketedLeftFieldName);
                    if (fieldUsedInJoinCondition != null)
                    {
                        var unbracketedRightFieldName = DataBlendingModelUtils.RemoveBrackets(joinCondition.RightFieldName);
                        if (DashboardModelUtils.GetField(selectedFields, unbracketedRightFieldName) == null)
                        {
                            var joinField = new Field(unbracketedRightFieldName, fieldUsedInJoinCondition.FieldType);
                            joinField.TableAlias = additionalTable.Alias;
                            selectedFields.Add(joinField);
                        }
                    }
                }
            }
        }



        public override IMetadataProvider GetMetadataProvider() {
            return this.metadataProvider;
        }

        public override String ProviderKey {
            get {
                return this.connectorId;
            }
        }

        protected override bool SupportAnonymousAuthentication(IDataLayerContext context, BaseDataSource ds) {
            return this.supportsAnonymousAuth;
        }

        /// <summary>
        /// The connection counts as verified when listing the root item's children succeeds; the
        /// returned children are dropped and handler is called with no result.
        /// </summary>
        public override TaskHandle VerifyConnection(IDataLayerContext context, ProviderVerifyConnectionRequest request, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            var rootRequest = new MetadataProviderRootRequest(request.DataSource);
            var rootItem = this.metadataProvider.GetRoot(context, rootRequest);
            var childrenRequest = new MetadataProviderChildrenRequest(request.DataSource, rootItem);
            return this.metadataProvider.GetChildren(context, childrenRequest, obj=>handler.Invoke(), errorHandler);
        }

        public override TaskHandle GetSchema(IDataLayerContext context, ProviderSchemaRequest request, DataLayerSchemaSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            if (this.sqlSchemaAdapter == null)
            {
                errorHandler(new ReportPlusError("The connector has no database metadata provider"));
                // The error is reported synchronously and an empty TaskHandle is still returned.
                return new TaskHandle();
            }
            return this.sqlSchemaAdapter.GetSchema(context, request, handler, errorHandler);
        }

        public override TaskHandle LoadData(IDataLayerContext context, ProviderDataRequest request, IDataLoader loader, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            var selectedFields = request.SelectedFields;
            var filters = request.Filters;
            var maxRows = request.MaxRows;
            var requestContext = request.RequestContext;
            var dataSource = request.DataSource;
            var dataSourceItem = request.DataSourceItem;
            int? pagingStartIndex = null;
            int? queryMaxRows;
            // Paging applies only when both page size and start index are set: size 50 and start
            // 100 give a row limit of 50 and an offset of 100. With either missing, MaxRows is the
            // limit and there is no offset.
            if (!NativeNullableUtility.IsNullInt(request.PagingPageSize) && !NativeNullableUtility.IsNullInt(request.PagingStartIndex)) {
                queryMaxRows = request.PagingPageSize;
                pagingStartIndex = request.PagingStartIndex;
            }
            else {
                queryMaxRows = maxRows;
            }
            
            return LoadData(this.queryRunner, context, requestContext, dataSource, dataSourceItem, selectedFields, filters, loader,
                request.DataSpecFields, request.AdditionalTables, queryMaxRows, pagingStartIndex, handler, errorHandler);
        }

        /// <summary>
        /// Unlike the aggregation path, join fields are added to dataSpecFields itself, which for
        /// LoadData is the request's own list.
        /// </summary>
        private static TaskHandle LoadData(Engine2AdapterQueryRunner queryRunner, IDataLayerContext context, IDataLayerRequestContext requestContext, 
            BaseDataSource dataSource, BaseDataSourceItem dataSourceItem,
            List<Field> selectedFields, List<Field> filters, IDataLoader loader, List<Field> dataSpecFields,
            List<AdditionalTable> additionalTables, int? maxRows, int? offset, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            // We always call GetDataset -> Execute with SummarizationSpec.GetRegularAggregations
            // makes us want to add data spec fields to select fields
            // in Post Summarization mode, data spec fields are set as grouping... (see ProviderQuerySpec.GetSummarizationRequest)
            // so, even summarization before query is expected to group by data spec fields
            EnsureJoinConditionsFields(dataSpecFields, additionalTables);

            var queryTransformer = new WidgetRequestToQueryTransformer(context, requestContext, true);
            var tableNode = queryTransformer.Transform(selectedFields, filters, dataSpecFields, additionalTables, maxRows, offset);

			// Loader columns come straight from selectedFields here, while RunColumnsQuery takes
			// them from the transformer.
			var tableSchemaColumns = EngineUtility.TableSchemaColumnList(selectedFields);
			var prepResult = loader.Prepare(tableSchemaColumns, context, errorHandler);
			if (prepResult == null)
			{
				return new TaskHandle();
			}

			var runParameters = new RunQueryParameters(dataSource, dataSourceItem, tableNode, loader, selectedFields, CreateAliasToDataSourceItemDictionary(dataSourceItem, additionalTables));
			// The run may complete later through handler or errorHandler.
			queryRunner.Run(context.ServiceLocatorFactory.Create(context, requestContext), runParameters,handler, errorHandler);

			// The returned TaskHandle is created fresh and is not linked to the run.
			return new TaskHandle();
        }

        /// <summary>
        /// Builds a single-field grouping query: the request's filters become selected fields, an
        /// optional search term and sort go on the target field, and RunColumnsQuery groups by that
        /// field.
        /// </summary>
        public override TaskHandle LoadDistinctValues(IDataLayerContext context, ProviderFieldDataRequest request, IDataLoader loader, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            var uniqueRuleField = new Field(request.FieldName, request.FieldType);
            var selectedFields = new List<Field>();

            // Add original filters to the selected fields; add any additional filters
            selectedFields.AddRange(request.Filters);

            // A search term adds a Contains rule on the target field; for example "ab" keeps only
            // values containing "ab".
            if (!String.IsNullOrEmpty(request.SearchTerm))
            {
                var filter = new StringFilter();
                filter.FilterType = DashboardFilterEnumType.FilterByRule;
                filter.RuleType = DashboardStringRuleType.Contains;
                filter.Value = request.SearchTerm;
                uniqueRuleField.Filter = filter;
                selectedFields.Add(uniqueRuleField);
            }

            if (request.Sort)
            {
                uniqueRuleField.Sorting = DashboardSortingType.Asc;

                // With a search term the same uniqueRuleField instance is already in the list, so
                // == finds it and it is not added twice.
                if (!FieldListContains(selectedFields, uniqueRuleField))
                {
                    selectedFields.Add(uniqueRuleField);
                }
            }

			// Grouping on request.FieldName alone is what makes each returned value distinct.
			var summarizationSpec = new SummarizationSpec();
		    summarizationSpec.AddRegularRow(request.FieldName);

            // A null MaxRows becomes 0, which RunColumnsQuery treats as no row limit.
            Engine2AggregationDatasetStorageAdapter.RunColumnsQuery(queryRunner, context, request.RequestContext, loader, request.DataSource, request.DataSourceItem, request.DataSpecFields, selectedFields, summarizationSpec, NativeNullableUtility.IsNullInt(request.MaxRows) ? 0 : NativeNullableUtility.UnwrapInt(request.MaxRows), request.AdditionalTables, handler, errorHandler);

            return new TaskHandle();
        }

        private static bool FieldListContains(List<Field> list, Field item)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == item)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool IsColumnSelectionSupported(BaseDataSource ds, BaseDataSourceItem dsItem) {
            return true;
        }

        public override bool IsFilterSupported(BaseDataSource ds, BaseDataSourceItem dsItem, Field field, Filter filter) {
            return hasQuerySupport;
        }

        public override bool IsSortingSupported(BaseDataSource ds, BaseDataSourceItem dsItem) {
            return hasSortingSupport;
        }

        public override bool IsDistinctSupported(BaseDataSource ds, BaseDataSourceItem dsItem, Field field) {
            return hasQuerySupport;
        }

        public override bool IsDistinctWithAdditionalFieldsSupported(BaseDataSource ds, BaseDataSourceItem dsItem) {
            return hasQuerySupport;
        }

        /// <summary>
        /// Aggregation runs on the server unless the data source item's ServerAggregationMode
        /// property is false; a missing property counts as true.
        /// </summary>
        public override bool IsAggregationSupported(BaseDataSource ds, BaseDataSourceItem dsItem, SummarizationSpec summarization) {
            return hasQuerySupport && dsItem.Properties.GetBoolValue(ProviderKeys.ServerAggregationMode, true);
        }

        /// <summary>
        /// Hands back a DbDataset backed by a storage adapter that shares this connector's query
        /// runner; no query runs until the dataset asks for columns.
        /// </summary>
        public TaskHandle GetAggregationDataset(IDataLayerContext context, ProviderDataRequest request, List<Field> sortedCalculatedFields, DataLayerObjectSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            var storage = new Engine2AggregationDatasetStorageAdapter(this.queryRunner, context, request.DataSource, request.DataSourceItem);
            var dataset = new DbDataset(storage);

            handler.Invoke(dataset);

			return new TaskHandle();
		}

        /// <summary>
        /// True when no transformer was configured; otherwise the configured transformer's result
        /// is returned.
        /// </summary>
        public bool TransformToServerSideProcessing(IDataLayerContext context, Widget newWidget, WidgetContext widgetContext,
            DataLayerErrorBlock errorHandler) {
            return this.serverSideProcessingTransformer == null ||
                   this.serverSideProcessingTransformer.TransformToServerSideProcessing(context, newWidget, widgetContext, errorHandler);
        }
	}
}

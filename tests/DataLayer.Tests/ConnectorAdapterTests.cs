/*
 * Tests Engine2ConnectorAdapter over SqliteConnector against a fresh SQLite file that
 * Program.CreateDatabase fills with Categories and Products tables. Each xUnit test gets its own
 * instance, so every test builds its own database file and Dispose deletes it. Adapters come from
 * Provider, which wraps the connector in Recorder so that every data query's SQL lands in the sql
 * list. The success and error callbacks append "ok" or the error message to errors, so the asserts
 * check both which callbacks fired and in what order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DataLayerExample;
using Infragistics;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.ReportPlus.DataLayer.Api;
using Infragistics.ReportPlus.DataLayer.Engine;
using Infragistics.ReportPlus.DataLayer.Engine.Db;
using Infragistics.ReportPlus.DataLayer.Engine.Util;
using Infragistics.ReportPlus.DataLayer.Providers;
using Infragistics.Reveal.Core;
using Infragistics.Reveal.Core.Query;
using Infragistics.Reveal.E2Adapter;
using Infragistics.Reveal.Sdk;
using Xunit;

namespace DataLayer.Tests
{
    public class ConnectorAdapterTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps parallel or repeated tests from sharing a database file.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly Engine engine = new Engine();
        private readonly BaseDataSource dataSource = new BaseDataSource();
        private readonly SqliteConnector connector;
        /// <summary>
        /// This holds both outcomes: the success callbacks add "ok" and Error adds messages. An
        /// assert such as { "ok" } therefore also proves that no error was raised and that success
        /// fired exactly once.
        /// </summary>
        private readonly List<string> errors = new List<string>();
        /// <summary>
        /// Recorder fills this with one entry per SQL statement sent to the connector;
        /// SubQueriesRunFirstWhenDisabled counts these entries.
        /// </summary>
        private readonly List<string> sql = new List<string>();

        public ConnectorAdapterTests()
        {
            // The database must exist before the connector is built on its path.
            Program.CreateDatabase(file);
            connector = new SqliteConnector(file);
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// collate and contains pick the SqliteConnector dialect. A non-null disability becomes a
        /// one-entry CPDictionary set to true, and null means no disabilities. The fourth argument
        /// serves VerifyConnection and GetSchema: the tests that replace it with a broken connector
        /// or with null get those calls' errors.
        /// </summary>
        private Engine2ConnectorAdapter Provider(bool collate = true, bool contains = true, string disability = null, IProvideServerSideProcessingDelegate sspd = null)
        {
            CPDictionary disabilities = disability == null ? null : new CPDictionary { { disability, true } };
            return Engine2ConnectorAdapter.CreateWithSqlConnector("sqlite", SqliteConnector.Dialect(collate, contains), new Recorder(connector, sql),
                connector, connector, null, disabilities, sspd);
        }

        private BaseDataSourceItem Table(string name)
        {
            BaseDataSourceItem item = new BaseDataSourceItem();
            item.Properties[EngineConstants.TablePropertyName] = name;
            return item;
        }

        /// <summary>
        /// Flattens rows to "a,b;c,d" so a whole result compares as one string; no rows give "".
        /// </summary>
        private static string Text(List<object[]> rows)
        {
            return string.Join(";", rows.Select(row => string.Join(",", row)));
        }

        private void Error(ReportPlusError error)
        {
            errors.Add(error.Message);
        }

        private string LoadData(Engine2ConnectorAdapter provider, ProviderDataRequest request)
        {
            CollectingDataLoader loader = new CollectingDataLoader();
            provider.LoadData(engine, request, loader, () => errors.Add("ok"), Error);
            return Text(loader.Rows);
        }

        /// <summary>
        /// Selects Name sorted ascending plus Label from Categories joined as T1 on CategoryId =
        /// Id. It keeps rows whose Name contains "a" and whose Color contains "n". The paging
        /// values pass through unchanged, so callers can leave any of them null.
        /// </summary>
        private ProviderDataRequest DataRequest(string table, int? pageSize, int? startIndex, int? maxRows)
        {
            return new ProviderDataRequest
            {
                DataSource = dataSource, DataSourceItem = Table(table), RequestContext = new RequestContext(), DataSpecFields = Program.ProductFields(),
                SelectedFields = new List<Field> { new Field("Name", DashboardDataType.String) { Sorting = DashboardSortingType.Asc }, new Field("Label", DashboardDataType.String) { TableAlias = "T1" } },
                Filters = new List<Field> { new Field("Name", DashboardDataType.String) { Filter = Program.Contains("a") }, new Field("Color", DashboardDataType.String) { Filter = Program.Contains("n") } },
                PagingPageSize = pageSize, PagingStartIndex = startIndex, MaxRows = maxRows,
                AdditionalTables = new List<AdditionalTable> { new AdditionalTable { Alias = "T1", DataSpec = new DataSpec { DataSourceItem = Table("Categories") },
                    JoinConditions = new List<JoinCondition> { new JoinCondition("[CategoryId]", "[Id]") } } }
            };
        }

        [Fact]
        public void VerifyConnectionListsTablesAndGetSchemaGivesColumns()
        {
            Provider().VerifyConnection(engine, new ProviderVerifyConnectionRequest { DataSource = dataSource }, () => errors.Add("ok"), Error);
            // The same wiring except that the fourth argument points at a database under a
            // directory that does not exist. VerifyConnection then reports SQLite error 14, which
            // shows that verification goes through that argument.
            Engine2ConnectorAdapter.CreateWithSqlConnector("sqlite", SqliteConnector.Dialect(true, true), connector, new SqliteConnector(file + ".d/none.db"), connector, null, null, null)
                .VerifyConnection(engine, new ProviderVerifyConnectionRequest { DataSource = dataSource }, () => errors.Add("ok"), Error);
            Assert.Equal(new[] { "ok", "SQLite Error 14: 'unable to open database file'." }, errors);

            IMetadataProvider metadata = Provider().GetMetadataProvider();
            object tables = null;
            metadata.GetChildren(engine, new MetadataProviderChildrenRequest(dataSource, metadata.GetRoot(engine, new MetadataProviderRootRequest(dataSource))), items => tables = items, Error);
            // Tables come back in the order Categories, Products, so index 1 below is Products.
            Assert.Equal(new[] { "Categories", "Products" }, ((List<BaseDataSourceItem>)tables).Select(item => item.Properties[EngineConstants.TablePropertyName]));

            List<TableSchemaColumn> schema = null;
            Provider().GetSchema(engine, new ProviderSchemaRequest { DataSource = dataSource, DataSourceItem = ((List<BaseDataSourceItem>)tables)[1] }, columns => schema = columns, Error);
            Assert.Equal("Id Number,Name String,Color String,CategoryId Number,Price Number", string.Join(",", schema.Select(column => column.Name + " " + column.Type)));

            // With no metadata argument, both VerifyConnection and GetSchema fail with the same
            // message. Skip(2) steps past the "ok" and the error 14 recorded above.
            Engine2ConnectorAdapter withoutMetadata = Engine2ConnectorAdapter.CreateWithSqlConnector("sqlite", SqliteConnector.Dialect(true, true), connector, null, connector, null, null, null);
            withoutMetadata.VerifyConnection(engine, new ProviderVerifyConnectionRequest { DataSource = dataSource }, () => errors.Add("ok"), Error);
            withoutMetadata.GetSchema(engine, new ProviderSchemaRequest { DataSource = dataSource, DataSourceItem = Table("Products") }, columns => errors.Add("schema"), Error);
            Assert.Equal(new[] { "The connector has no database metadata provider", "The connector has no database metadata provider" }, errors.Skip(2));
        }

        /// <summary>
        /// Worked cases. With collate, the sort is case-insensitive (Avocado, carrot, Kale, Pear),
        /// so page size 2 from index 1 gives carrot and Kale. Without a page size, start index 1
        /// has no effect and MaxRows 2 keeps the first two rows. Without collate, the binary order
        /// puts the uppercase names before "carrot".
        /// </summary>
        [Theory]
        [InlineData(2, 1, 9, true, "carrot,Vegetable;Kale,Vegetable")]
        [InlineData(null, 1, 2, true, "Avocado,Fruit;carrot,Vegetable")]
        [InlineData(null, null, null, false, "Avocado,Fruit;Kale,Vegetable;Pear,Fruit;carrot,Vegetable")]
        public void LoadDataFiltersSortsPagesAndJoins(int? pageSize, int? startIndex, int? maxRows, bool collate, string expected)
        {
            Assert.Equal(expected, LoadData(Provider(collate), DataRequest("Products", pageSize, startIndex, maxRows)));
            Assert.Equal(new[] { "ok" }, errors);
        }

        /// <summary>
        /// The first case drops CONTAINS from the dialect, so SQL generation fails before anything
        /// runs. The other two send a missing table through LoadData and through the aggregation
        /// dataset. A single expected entry proves that the success callback never fired.
        /// </summary>
        [Theory]
        [InlineData(false, true, "Products", "Failed to generate SQL query: unsupported function CONTAINS")]
        [InlineData(true, true, "Missing", "SQLite Error 1: 'no such table: Missing'.")]
        [InlineData(true, false, "Missing", "SQLite Error 1: 'no such table: Missing'.")]
        public void FailuresReachTheErrorBlock(bool contains, bool loadData, string table, string expected)
        {
            Engine2ConnectorAdapter provider = Provider(contains: contains);
            CollectingDataLoader loader = new CollectingDataLoader();
            if (loadData)
            {
                LoadData(provider, DataRequest(table, null, null, null));
            }
            else
            {
                // The dataset arrives through the callback and is cast to DbDataset to run the
                // grouped query. Any failure from the query goes to the same Error method as the
                // dataset request itself.
                provider.GetAggregationDataset(engine, new ProviderDataRequest { DataSource = dataSource, DataSourceItem = Table(table) }, null, dataset => ((DbDataset)dataset)
                    .Execute(new RequestContext(), new DataSpec { Fields = Program.ProductFields(), SummarizationSpec = Summarization() }, new List<Field>(), 0, result => errors.Add("ok"), Error), Error);
            }
            Assert.Equal(new[] { expected }, errors);
        }

        /// <summary>
        /// With "e" and sorting, the four colors containing "e" come back in order. "ee" matches
        /// only Green, so sorting has nothing to reorder.
        /// </summary>
        [Theory]
        [InlineData("e", true, "Green;Orange;Red;Yellow")]
        [InlineData("ee", false, "Green")]
        public void LoadDistinctValuesSearchesAndSorts(string searchTerm, bool sort, string expected)
        {
            CollectingDataLoader loader = new CollectingDataLoader();
            Provider(collate: false).LoadDistinctValues(engine, new ProviderFieldDataRequest
            {
                DataSource = dataSource, DataSourceItem = Table("Products"), RequestContext = new RequestContext(), FieldName = "Color", FieldType = DashboardDataType.String,
                SearchTerm = searchTerm, Sort = sort, Filters = new List<Field>(), DataSpecFields = Program.ProductFields()
            }, loader, () => errors.Add("ok"), Error);
            Assert.Equal(expected, Text(loader.Rows));
            // The loader gets exactly one column, named after FieldName and typed by FieldType.
            Assert.Equal("Color String", string.Join(",", loader.Columns.Select(column => column.Name + " " + column.Type)));
        }

        /// <summary>
        /// Groups by Color, sums Price and counts rows per group; the null field makes the count a
        /// row count rather than a count of one column.
        /// </summary>
        private static SummarizationSpec Summarization()
        {
            SummarizationSpec summarization = new SummarizationSpec();
            summarization.AddRegularRow("Color");
            summarization.AddValue("Price", Functions.AGG_SUM);
            summarization.AddValue(null, Functions.AGG_COUNT);
            return summarization;
        }

        [Fact]
        public void AggregationDatasetRunsAGroupedQuery()
        {
            RequestContext requestContext = new RequestContext();
            object result = null;
            Provider().GetAggregationDataset(engine, new ProviderDataRequest { DataSource = dataSource, DataSourceItem = Table("Products") }, null, dataset => ((DbDataset)dataset)
                .Execute(requestContext, new DataSpec { Fields = Program.ProductFields(), SummarizationSpec = Summarization() }, new List<Field>(), 3, r => result = r, Error), Error);
            // Each row is color, summed price and count, for example three Green rows totaling
            // 7.5. Only three groups return, although the distinct-values test finds four colors
            // containing "e", and RowsLoaded matches the 3 passed to Execute.
            Assert.Equal("Green,7.5,3;Orange,0.75,1;Red,2.75,2", Text(((InMemoryQueryResult)result).Rows));
            Assert.Equal(3, requestContext.ExecutionInfo.RowsLoaded);
            Assert.Empty(errors);
        }

        /// <summary>
        /// Builds Name FROM Products WHERE either Color IN (SELECT Color WHERE Price &gt; 2) or
        /// Price = (SELECT MAX(Price) WHERE Price &gt; 2). Without a disability, the subquery stays
        /// inline and one SQL statement runs. Disabling the matching subquery kind makes the runner
        /// execute the subquery first, so two statements are recorded.
        /// </summary>
        [Theory]
        [InlineData(false, null, 1)]
        [InlineData(false, Disabilities.ScalarSubQueryForFilters, 2)]
        [InlineData(true, null, 1)]
        [InlineData(true, Disabilities.TableSubQueryForFilters, 2)]
        public void SubQueriesRunFirstWhenDisabled(bool table, string disability, int queries)
        {
            Field price = new Field("Price", DashboardDataType.Number);
            ProjectionNode projection = new ProjectionNode(ExpressionNode.NodeList(table ? new FieldReferenceNode("Color") : new FunctionNode(Functions.AGG_MAX, new FieldReferenceNode("Price"))));
            ExpressionNode priceOver2 = new ComparisonNode(ComparisonOperator.GreaterThan, new FieldReferenceNode("Price"), new ConstantNode(2));
            BaseTableNode subQuery = table ? new TableNode(null, projection, new FromNode(), priceOver2, null, null, null)
                : new SummarizationNode(null, projection, new FromNode(), priceOver2, null, null, null, null);
            ExpressionNode condition = table ? new ValueInListNode(new FieldReferenceNode("Color"), new TableSubQueryNode(subQuery))
                : new ComparisonNode(ComparisonOperator.Equals, new FieldReferenceNode("Price"), new ScalarSubQueryNode(subQuery));
            TableNode query = new TableNode(null, new ProjectionNode(ExpressionNode.NodeList(new FieldReferenceNode("Name"))), new FromNode(), condition, null, null, null);
            // The runner is read from the private field queryRunner by reflection, so renaming
            // that field breaks this test at run time.
            object runner = typeof(Engine2ConnectorAdapter).GetField("queryRunner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Provider(disability: disability));
            CollectingDataLoader loader = new CollectingDataLoader();
            // Maps the main-table alias to the Products item so that the FromNode in each query
            // resolves to that table.
            CPDictionary aliases = new CPDictionary { { FromNode.MAIN_TABLE_ALIAS, Table("Products") } };
            ((Engine2AdapterQueryRunner)runner).Run(engine, new RunQueryParameters(dataSource, Table("Products"), query, loader, Program.ProductFields(), aliases), () => errors.Add("ok"), Error);
            // The IN case keeps the table's own row order because the query has no ORDER BY; the
            // scalar case returns only the product with the top price.
            Assert.Equal(table ? "Pear;Avocado;Kale" : "Avocado", Text(loader.Rows));
            Assert.Equal(queries, sql.Count);
            Assert.Equal(new[] { "ok" }, errors);
        }

        [Fact]
        public void CapabilitiesAndServerSideProcessing()
        {
            BaseDataSourceItem item = Table("Products");
            // This adapter disables sorting and has a delegate that throws, so each assert below
            // contrasts it with a default Provider().
            Engine2ConnectorAdapter provider = Provider(disability: Disabilities.Sorting, sspd: new ThrowingDelegate());
            Assert.Equal("sqlite", provider.ProviderKey);
            Assert.True(Provider().IsSortingSupported(dataSource, item));
            Assert.False(provider.IsSortingSupported(dataSource, item));
            Assert.True(provider.IsAggregationSupported(dataSource, item, new SummarizationSpec()));
            item.Properties[ProviderKeys.ServerAggregationMode] = false;
            // Setting ServerAggregationMode to false on the item turns aggregation support off
            // even with an empty summarization.
            Assert.False(provider.IsAggregationSupported(dataSource, item, new SummarizationSpec()));
            Assert.True(Provider().TransformToServerSideProcessing(engine, new Widget(), new WidgetContext(), Error));
            Assert.False(provider.TransformToServerSideProcessing(engine, new Widget(), new WidgetContext(), Error));
            // Without a delegate, the transform succeeds. The throwing delegate makes it return
            // false, and its exception message is the only error recorded.
            Assert.Equal(new[] { "refused" }, errors);
        }

        private class ThrowingDelegate : IProvideServerSideProcessingDelegate
        {
            public bool TransformToServerSideProcessing(IDataLayerContext context, Widget widget, WidgetContext widgetContext)
            {
                throw new Exception("refused");
            }
        }

        /// <summary>
        /// Logs each query's text and then forwards every argument unchanged, so results and
        /// callbacks behave as if the connector were used directly.
        /// </summary>
        private class Recorder : ISqlQueryLoader
        {
            private readonly ISqlQueryLoader inner;
            private readonly List<string> sql;

            public Recorder(ISqlQueryLoader inner, List<string> sql)
            {
                this.inner = inner;
                this.sql = sql;
            }

            public TaskHandle RunDataQuery(IServiceLocator serviceLocator, BaseDataSource dataSource, BaseDataSourceItem dataSourceItem, string query, CPDictionary parameters,
                List<Field> allFields, IDataLoader loader, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
            {
                sql.Add(query);
                return inner.RunDataQuery(serviceLocator, dataSource, dataSourceItem, query, parameters, allFields, loader, handler, errorHandler);
            }
        }
    }
}

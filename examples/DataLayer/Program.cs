/*
 * Builds a small SQLite file, wraps a SqliteConnector in the library's connector adapter, and runs
 * the adapter's data operations in numbered steps, printing each result to the console. The single
 * static engine is passed as the context to every call, and printError is the shared error
 * callback. Results come back through callbacks: rows gather in a CollectingDataLoader and are
 * printed when the success block runs. The steps depend on order: the database must exist before
 * any connector opens it, the tables list must be filled before it is indexed, and step 5 changes
 * the shared dataRequest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Infragistics;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.ReportPlus.DataLayer.Engine;
using Infragistics.ReportPlus.DataLayer.Engine.Db;
using Infragistics.ReportPlus.DataLayer.Engine.Util;
using Infragistics.ReportPlus.DataLayer.Providers;
using Infragistics.Reveal.Core;
using Infragistics.Reveal.Core.Sql;
using Infragistics.Reveal.E2Adapter;
using Infragistics.Reveal.Sdk;
using Microsoft.Data.Sqlite;

namespace DataLayerExample
{
    public static class Program
    {
        /// <summary>
        /// One engine instance serves as context, service locator factory and dataset for every
        /// provider call.
        /// </summary>
        private static readonly Engine engine = new Engine();
        private static readonly DataLayerErrorBlock printError = error => Console.WriteLine("  error: " + error.Message);

        public static void Main()
        {
            // A fixed name in the temp folder, so each run overwrites the previous run's file.
            string file = Path.Combine(Path.GetTempPath(), "datalayer-example.db");
            CreateDatabase(file);
            SqliteConnector connector = new SqliteConnector(file);
            // The accepting delegate given here is compared in step 6 with an adapter created
            // without one.
            Engine2ConnectorAdapter provider = Create(connector, SqliteConnector.Dialect(true, true), null, new AcceptingDelegate());
            BaseDataSource dataSource = new BaseDataSource();

            Console.WriteLine("1. VerifyConnection, tables, schema");
            provider.VerifyConnection(engine, new ProviderVerifyConnectionRequest { DataSource = dataSource }, () => Console.WriteLine("  connection ok"), printError);
            // The path nests under the database file itself, so no such file can exist, and the
            // connector's ReadWrite mode will not create it; opening fails and this check should
            // end in printError rather than "connection ok".
            Create(new SqliteConnector(Path.Combine(file, "missing.db")), SqliteConnector.Dialect(true, true), null, null)
                .VerifyConnection(engine, new ProviderVerifyConnectionRequest { DataSource = dataSource }, () => Console.WriteLine("  connection ok"), printError);
            IMetadataProvider metadata = provider.GetMetadataProvider();
            List<BaseDataSourceItem> tables = null;
            // The callback fills tables; the indexing below relies on it having run by the time
            // GetChildren returns.
            metadata.GetChildren(engine, new MetadataProviderChildrenRequest(dataSource, metadata.GetRoot(engine, new MetadataProviderRootRequest(dataSource))),
                items => tables = (List<BaseDataSourceItem>)items, printError);
            // The connector lists tables ordered by name, so Categories comes before Products;
            // these two indexes depend on that order.
            BaseDataSourceItem categories = tables[0];
            BaseDataSourceItem products = tables[1];
            tables.ForEach(item => Console.WriteLine("  table " + item.Properties[EngineConstants.TablePropertyName]));
            provider.GetSchema(engine, new ProviderSchemaRequest { DataSource = dataSource, DataSourceItem = products },
                columns => columns.ForEach(column => Console.WriteLine("  column " + column.Name + " " + column.Type)), printError);

            Console.WriteLine("2. LoadData: name contains 'a', sorted by name, page of 2 from index 1, joined with Categories");
            Field name = new Field("Name", DashboardDataType.String) { Sorting = DashboardSortingType.Asc };
            // With the INSTR-based contains every one of the seven product names has a lowercase
            // 'a', so this filter keeps all rows; the visible effect comes from sorting and
            // paging.
            Field nameFilter = new Field("Name", DashboardDataType.String) { Filter = Contains("a") };
            // TableAlias "T1" must match the alias of the additional table below, which joins
            // Products.CategoryId to Categories.Id to supply Label.
            Field label = new Field("Label", DashboardDataType.String) { TableAlias = "T1" };
            ProviderDataRequest dataRequest = new ProviderDataRequest
            {
                DataSource = dataSource, DataSourceItem = products, RequestContext = new RequestContext(),
                SelectedFields = new List<Field> { name, new Field("Price", DashboardDataType.Number), label },
                Filters = new List<Field> { nameFilter }, DataSpecFields = ProductFields(), PagingPageSize = 2, PagingStartIndex = 1,
                AdditionalTables = new List<AdditionalTable> { new AdditionalTable { Alias = "T1", DataSpec = new DataSpec { DataSourceItem = categories },
                    JoinConditions = new List<JoinCondition> { new JoinCondition("[CategoryId]", "[Id]") } } }
            };
            // dataRequest is reused in step 5, so any change made here carries over.
            LoadData(provider, dataRequest);

            Console.WriteLine("3. LoadDistinctValues of Color, search 'e', sorted");
            // All four distinct colours (Red, Yellow, Orange, Green) contain an 'e', so the search
            // term keeps every one of them.
            CollectingDataLoader loader = new CollectingDataLoader();
            provider.LoadDistinctValues(engine, new ProviderFieldDataRequest
            {
                DataSource = dataSource, DataSourceItem = products, RequestContext = new RequestContext(), FieldName = "Color", FieldType = DashboardDataType.String,
                SearchTerm = "e", Sort = true, Filters = new List<Field>(), DataSpecFields = ProductFields()
            }, loader, () => Print(loader.Rows), printError);

            Console.WriteLine("4. GetAggregationDataset: Color, SUM(Price), COUNT(*)");
            // Kept in a variable so its ExecutionInfo can be read after the query has run.
            RequestContext requestContext = new RequestContext();
            SummarizationSpec summarization = new SummarizationSpec();
            summarization.AddRegularRow("Color");
            summarization.AddValue("Price", Functions.AGG_SUM);
            // A null field with COUNT counts rows per group; grouping by Color, for example, gives
            // Green 3 rows with SUM(Price) 2 + 3 + 2.5 = 7.5 and Red 2 rows with 1.5 + 1.25 =
            // 2.75.
            summarization.AddValue(null, Functions.AGG_COUNT);
            // The adapter hands back a dataset that is cast to DbDataset and executed here with
            // the full product field list and the summarization spec.
            provider.GetAggregationDataset(engine, new ProviderDataRequest { DataSource = dataSource, DataSourceItem = products, RequestContext = requestContext }, null,
                dataset => ((DbDataset)dataset).Execute(requestContext, new DataSpec { Fields = ProductFields(), SummarizationSpec = summarization }, new List<Field>(), 0,
                    result => Print(((InMemoryQueryResult)result).Rows), printError), printError);
            Console.WriteLine("  rows loaded: " + requestContext.ExecutionInfo.RowsLoaded);

            Console.WriteLine("5. Step chain: no collate (sort rewritten), no contains (can't become SQL), missing table (failing connector)");
            // Same request through dialects without collate and then without the contains
            // generator, so each path of the step chain runs against identical input.
            LoadData(Create(connector, SqliteConnector.Dialect(false, true), null, null), dataRequest);
            LoadData(Create(connector, SqliteConnector.Dialect(true, false), null, null), dataRequest);
            BaseDataSourceItem missing = new BaseDataSourceItem();
            missing.Properties[EngineConstants.TablePropertyName] = "Missing";
            // This replaces the item on the shared dataRequest, so later uses of it query the
            // missing table.
            dataRequest.DataSourceItem = missing;
            LoadData(provider, dataRequest);

            Console.WriteLine("6. Capabilities");
            // Set on the item before the capability checks below so the aggregation answer
            // reflects it.
            products.Properties[ProviderKeys.ServerAggregationMode] = false;
            Console.WriteLine("  ProviderKey " + provider.ProviderKey + ", sorting " + provider.IsSortingSupported(dataSource, products)
                + ", filter " + provider.IsFilterSupported(dataSource, products, name, name.Filter) + ", aggregation with ServerAggregationMode=false "
                + provider.IsAggregationSupported(dataSource, products, summarization));
            // The first adapter carries AcceptingDelegate and the second has none, so the two
            // answers show the delegate's effect.
            Console.WriteLine("  server-side processing with delegate " + provider.TransformToServerSideProcessing(engine, new Widget(), new WidgetContext(), printError)
                + ", without " + Create(connector, SqliteConnector.Dialect(true, true), null, null).TransformToServerSideProcessing(engine, new Widget(), new WidgetContext(), printError));
        }

        /// <summary>
        /// The same connector is passed three times because it implements the query loader,
        /// metadata provider and database checker roles; disabilities and the delegate pass through
        /// unchanged.
        /// </summary>
        public static Engine2ConnectorAdapter Create(SqliteConnector connector, SqlDialect dialect, CPDictionary disabilities, IProvideServerSideProcessingDelegate serverSideProcessing)
        {
            return Engine2ConnectorAdapter.CreateWithSqlConnector("sqlite", dialect, connector, connector, connector, null, disabilities, serverSideProcessing);
        }

        public static void CreateDatabase(string file)
        {
            // File.Delete does nothing when the file is absent, so a first run works too.
            File.Delete(file);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // Seven products across two categories; the prices and colours feed the filter,
                // distinct-value and aggregation steps.
                command.CommandText = "CREATE TABLE Categories (Id INTEGER, Label TEXT);"
                    + "INSERT INTO Categories VALUES (1, 'Fruit'), (2, 'Vegetable');"
                    + "CREATE TABLE Products (Id INTEGER, Name TEXT, Color TEXT, CategoryId INTEGER, Price REAL);"
                    + "INSERT INTO Products VALUES (1, 'apple', 'Red', 1, 1.5), (2, 'Banana', 'Yellow', 1, 0.5), (3, 'carrot', 'Orange', 2, 0.75),"
                    + " (4, 'Pear', 'Green', 1, 2), (5, 'tomato', 'Red', 2, 1.25), (6, 'Avocado', 'Green', 1, 3), (7, 'Kale', 'Green', 2, 2.5);";
                command.ExecuteNonQuery();
            }
            // Pooled connections would keep the file open; clearing them lets the connectors' own
            // connections start from the written file.
            SqliteConnection.ClearAllPools();
        }

        /// <summary>
        /// A new list on each call, so a request that changes its fields cannot affect another
        /// request.
        /// </summary>
        public static List<Field> ProductFields()
        {
            return new List<Field>
            {
                new Field("Id", DashboardDataType.Number), new Field("Name", DashboardDataType.String), new Field("Color", DashboardDataType.String),
                new Field("CategoryId", DashboardDataType.Number), new Field("Price", DashboardDataType.Number)
            };
        }

        public static StringFilter Contains(string value)
        {
            return new StringFilter { FilterType = DashboardFilterEnumType.FilterByRule, RuleType = DashboardStringRuleType.Contains, Value = value };
        }

        /// <summary>
        /// A fresh loader for each call keeps rows from different requests apart.
        /// </summary>
        private static void LoadData(Engine2ConnectorAdapter provider, ProviderDataRequest request)
        {
            CollectingDataLoader loader = new CollectingDataLoader();
            provider.LoadData(engine, request, loader, () => Print(loader.Rows), printError);
        }

        private static void Print(List<object[]> rows)
        {
            rows.ForEach(row => Console.WriteLine("  " + string.Join(" | ", row)));
        }

        /// <summary>
        /// Returns true for every widget and context, so the adapter always gets a positive answer
        /// from it.
        /// </summary>
        private class AcceptingDelegate : IProvideServerSideProcessingDelegate
        {
            public bool TransformToServerSideProcessing(IDataLayerContext context, Widget widget, WidgetContext widgetContext)
            {
                return true;
            }
        }
    }
}

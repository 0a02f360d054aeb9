/*
 * Adapts a database metadata provider to the data layer's metadata and schema requests.
 * GetChildren lists the data source's tables as child items, each carrying its table name under
 * EngineConstants.TablePropertyName. SqlSchemaAdapter.GetSchema reads that same property back to
 * ask the provider for the table's columns, so items produced by the first class feed the second.
 * GetRoot returns a bare item with no properties.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.ReportPlus.DataLayer.Engine.Util;
using Infragistics.Reveal.Core.Db;
using Infragistics.Reveal.Core.Sql;
using Infragistics.Reveal.Sdk;

namespace Infragistics.Reveal.E2Adapter.Sql
{
    public class SqlMetadataProviderAdapter : IMetadataProvider
    {
        private readonly IDatabaseMetadataProvider dbMetadataProvider;
        private readonly SqlDialect dialect;
        private readonly string connectorId;
        private readonly ISqlDataSourceDatabaseChecker databaseChecker;
        private readonly ISqlDatabaseStore databaseStore;

        public SqlMetadataProviderAdapter(IDatabaseMetadataProvider dbMetadataProvider, SqlDialect dialect, string connectorId,
            ISqlDataSourceDatabaseChecker databaseChecker, ISqlDatabaseStore databaseStore, Action<ProviderMetadata> setupMetadataAction)
        {
            this.dbMetadataProvider = dbMetadataProvider;
            this.dialect = dialect;
            this.connectorId = connectorId;
            this.databaseChecker = databaseChecker;
            this.databaseStore = databaseStore;
            // Metadata is created before the optional setup action runs so the action can fill it
            // in; a null action leaves the defaults.
            this.Metadata = new ProviderMetadata();
            setupMetadataAction?.Invoke(this.Metadata);
        }

        public ProviderMetadata Metadata { get; private set; }

        public List<string> SupportedFunctions { get; set; }

        public BaseDataSourceItem GetRoot(IDataLayerContext context, MetadataProviderRootRequest request)
        {
            return new BaseDataSourceItem();
        }

        public TaskHandle GetChildren(IDataLayerContext context, MetadataProviderChildrenRequest request, DataLayerObjectSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            // Without a provider, the error is reported and an empty TaskHandle is still returned,
            // so the caller always gets a handle back.
            if (dbMetadataProvider == null)
            {
                errorHandler(new ReportPlusError("The connector has no database metadata provider"));
                return new TaskHandle();
            }
            return dbMetadataProvider.GetTables(request.DataSource, tables =>
            {
                List<BaseDataSourceItem> items = new List<BaseDataSourceItem>();
                // The success value is cast to List<string>, so any other result type throws
                // inside this callback. Each table name becomes one item, in the order the
                // provider returned it.
                foreach (string table in (List<string>)tables)
                {
                    BaseDataSourceItem item = new BaseDataSourceItem();
                    item.Properties[EngineConstants.TablePropertyName] = table;
                    items.Add(item);
                }
                handler(items);
            }, errorHandler);
        }
    }

    public class SqlSchemaAdapter
    {
        private readonly IDatabaseMetadataProvider dbMetadataProvider;

        public SqlSchemaAdapter(IDatabaseMetadataProvider dbMetadataProvider)
        {
            this.dbMetadataProvider = dbMetadataProvider;
        }

        public TaskHandle GetSchema(IDataLayerContext context, ProviderSchemaRequest request, DataLayerSchemaSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            // The table name is the one GetChildren stored on the item, so only items built there
            // are understood here.
            string table = (string)request.DataSourceItem.Properties.GetObjectValue(EngineConstants.TablePropertyName);
            return dbMetadataProvider.GetColumns(request.DataSource, table, handler, errorHandler);
        }
    }
}

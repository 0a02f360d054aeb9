/*
 * Bundles everything a query loader needs to run one query tree: source, item, the BaseTableNode,
 * the loader that receives rows, all fields, and the alias-to-item dictionary.
 * IQueryLoader.RunDataQuery takes this bundle with a service locator and reports through
 * callbacks.
 */
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.Reveal.Core.Query;

namespace Infragistics.Reveal.Core
{
    public class RunQueryParameters
    {
        /// <summary>
        /// Every value is set once here; all properties have private setters, so the bundle cannot
        /// change afterwards.
        /// </summary>
        public RunQueryParameters(BaseDataSource dataSource, BaseDataSourceItem dataSourceItem, BaseTableNode query, IDataLoader dataLoader, List<Field> allFields, CPDictionary aliasToDataSourceItem)
        {
            DataSource = dataSource;
            DataSourceItem = dataSourceItem;
            Query = query;
            DataLoader = dataLoader;
            AllFields = allFields;
            AliasToDataSourceItem = aliasToDataSourceItem;
        }

        public BaseDataSource DataSource { get; private set; }
        public BaseDataSourceItem DataSourceItem { get; private set; }
        public BaseTableNode Query { get; private set; }
        public IDataLoader DataLoader { get; private set; }
        public List<Field> AllFields { get; private set; }
        public CPDictionary AliasToDataSourceItem { get; private set; }
    }

    public interface IQueryLoader
    {
        TaskHandle RunDataQuery(IServiceLocator serviceLocator, RunQueryParameters runQueryParameters, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler);
    }
}

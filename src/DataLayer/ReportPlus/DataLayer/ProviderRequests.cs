/*
 * Request objects for provider operations, layered by inheritance. A connection check needs the
 * source, a schema request adds the item, and query requests add filters, fields, a row limit, the
 * request context and joined tables. Data requests add selected fields and paging, while
 * field-value requests add the field name, type, search term and a sort flag. Metadata requests
 * are immutable and carry the source and, for children, the parent item.
 */
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.ReportPlus.DataLayer
{
    public class ProviderVerifyConnectionRequest
    {
        public BaseDataSource DataSource { get; set; }
    }

    public class ProviderSchemaRequest : ProviderVerifyConnectionRequest
    {
        public BaseDataSourceItem DataSourceItem { get; set; }
    }

    public abstract class ProviderQueryRequest : ProviderSchemaRequest
    {
        public List<Field> Filters { get; set; }
        public List<Field> DataSpecFields { get; set; }
        /// <summary>
        /// Nullable, so an unset limit is distinct from a limit of zero.
        /// </summary>
        public int? MaxRows { get; set; }
        public IDataLayerRequestContext RequestContext { get; set; }
        public List<AdditionalTable> AdditionalTables { get; set; }
    }

    public class ProviderDataRequest : ProviderQueryRequest
    {
        public List<Field> SelectedFields { get; set; }
        public int? PagingPageSize { get; set; }
        public int? PagingStartIndex { get; set; }
    }

    public class ProviderFieldDataRequest : ProviderQueryRequest
    {
        public string FieldName { get; set; }
        public DashboardDataType FieldType { get; set; }
        public string SearchTerm { get; set; }
        public bool Sort { get; set; }
    }

    public class MetadataProviderRootRequest
    {
        public BaseDataSource DataSource { get; private set; }

        public MetadataProviderRootRequest(BaseDataSource dataSource)
        {
            DataSource = dataSource;
        }
    }

    public class MetadataProviderChildrenRequest : MetadataProviderRootRequest
    {
        public BaseDataSourceItem RootItem { get; private set; }

        public MetadataProviderChildrenRequest(BaseDataSource dataSource, BaseDataSourceItem rootItem) : base(dataSource)
        {
            RootItem = rootItem;
        }
    }
}

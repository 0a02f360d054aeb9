namespace Reveal.Sdk.Data
{
    using Infragistics.ReportPlus.DashboardModel;

    /// <summary>
    ///      DataSource Factory for Reveal dashboards
    ///      this interfave simplifies DataSource objects interactions with server side code,
    ///      instances of objects inheriting from RVBaseDataSource may be passed to client side
    ///      where it will be converted to JSON and view model content - to keep consistency
    ///      we may use the following interface to convert dashboards/dataSources to
    ///      RVDashboard/RVDataSource
    /// </summary>
    public interface IRVDataSourceFactory
    {
        /// <summary>
        ///  Converts the dataSource  object to RVDataSource object
        /// </summary>
        /// <param name="modelDataSource">underlaying raw server-side data source object</param>
        /// <returns>corresponding view model object</returns>
        RVDashboardDataSource DataSourceFromModel(BaseDataSource modelDataSource);

        /// <summary>
        ///  Converts the dataSourceItem  object to RVDataSourceItem object
        /// </summary>
        /// <param name="modelDataSourceItem">underlaying server-side object</param>
        /// <param name="dataSource">data source container</param>
        /// <param name="resourceItem">the resource model object</param>
        /// <returns>corresponding view model object</returns>
        RVDataSourceItem DataSourceItemFromModel(BaseDataSourceItem modelDataSourceItem, BaseDataSource dataSource, IRVResourceItem resourceItem);
    }
}

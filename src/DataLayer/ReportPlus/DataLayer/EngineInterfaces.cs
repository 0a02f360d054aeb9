/*
 * Interfaces that provider code uses to reach the hosting engine. The context exposes a service
 * locator factory and a dataset that hands out fresh data loaders. A loader is prepared with
 * column schemas, filled row by row and then finished, after which its dataset serves the
 * collected rows as tabular data.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DataLayer.Engine;
using Reveal.Sdk.Data;

namespace Infragistics.ReportPlus.DataLayer
{
    public interface IDataLayerContext
    {
        IServiceLocatorFactory ServiceLocatorFactory { get; }
        IDataLayerDataset Dataset { get; }
    }

    public interface IServiceLocatorFactory
    {
        IServiceLocator Create(IDataLayerContext context, IDataLayerRequestContext requestContext);
    }

    public interface IDataLayerDataset
    {
        IDataLoader GetNewDataLoader(bool arg1, bool arg2, IRequestContext userContext);
    }

    public interface IDataLayerRequestContext
    {
        IRequestContext UserContext { get; }
    }

    public interface IDataLoader
    {
        /// <summary>
        /// The call order is Prepare, then AddRow once per row, then Finished; GetRowCount reports
        /// how many rows have been added so far.
        /// </summary>
        object Prepare(List<TableSchemaColumn> columns, IDataLayerContext context, DataLayerErrorBlock errorHandler);
        void AddRow(object[] values);
        IDataLoaderDataset GetDataset();
        int GetRowCount();
        void Finished(bool success, DataLayerObjectSuccessBlock handler);
    }

    public interface IDataLoaderDataset
    {
        void GetTabularData(IDataLayerContext context, IDataLayerRequestContext requestContext, int maxRows, Action<List<object[]>> handler, DataLayerErrorBlock errorHandler);
    }

    public class RequestContext : IDataLayerRequestContext
    {
        public IRequestContext UserContext { get; set; }
        /// <summary>
        /// Created with the request and never replaced; RowsLoaded on it is a settable counter.
        /// </summary>
        public RequestExecutionInfo ExecutionInfo { get; } = new RequestExecutionInfo();
    }

    public class RequestExecutionInfo
    {
        public int RowsLoaded { get; set; }
    }
}

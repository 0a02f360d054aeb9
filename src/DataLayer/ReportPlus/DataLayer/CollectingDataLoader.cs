/*
 * Keeps every row in memory. Prepare records the column schema, AddRow appends rows in arrival
 * order, and Finished hands the loader itself to the handler. GetTabularData then returns the
 * stored rows, optionally capped.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DataLayer.Engine;

namespace Infragistics.ReportPlus.DataLayer
{
    public class CollectingDataLoader : IDataLoader, IDataLoaderDataset
    {
        public List<TableSchemaColumn> Columns { get; private set; }
        public List<object[]> Rows { get; } = new List<object[]>();

        public object Prepare(List<TableSchemaColumn> columns, IDataLayerContext context, DataLayerErrorBlock errorHandler)
        {
            Columns = columns;
            return this;
        }

        public void AddRow(object[] values)
        {
            Rows.Add(values);
        }

        public IDataLoaderDataset GetDataset()
        {
            return this;
        }

        public int GetRowCount()
        {
            return Rows.Count;
        }

        /// <summary>
        /// The success flag is not consulted; the handler always receives this loader.
        /// </summary>
        public void Finished(bool success, DataLayerObjectSuccessBlock handler)
        {
            handler(this);
        }

        public void GetTabularData(IDataLayerContext context, IDataLayerRequestContext requestContext, int maxRows, Action<List<object[]>> handler, DataLayerErrorBlock errorHandler)
        {
            // With 10 rows and maxRows 3, the handler gets a new list of the first 3 rows. With
            // maxRows 0, or 10 or more, it gets the Rows list itself.
            handler(maxRows > 0 && Rows.Count > maxRows ? Rows.GetRange(0, maxRows) : Rows);
        }
    }
}

/*
 * Wraps the given data spec and filter fields in a query object as they are, without building any
 * query from them.
 */
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer.Engine;

namespace Infragistics.Reveal.E2Adapter
{
    public class Engine2AdapterQueryGenerator : IQueryGenerator
    {
        public IQuery GenerateQuery(DataSpec dataSpec, List<Field> filters)
        {
            return new DummyQuery { DataSpec = dataSpec, Filters = filters };
        }
    }
}

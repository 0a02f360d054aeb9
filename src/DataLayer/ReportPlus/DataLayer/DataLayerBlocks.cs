/*
 * Callback delegate types for success, error, object and schema results, plus the task handle,
 * error and service locator types the data layer passes around. The assembly attribute lets the
 * DataLayer.Tests assembly reach internal members.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Infragistics.ReportPlus.DataLayer.Engine;

[assembly: InternalsVisibleTo("DataLayer.Tests")]

namespace Infragistics.ReportPlus.DataLayer
{
    public delegate void DataLayerSuccessBlock();

    public delegate void DataLayerErrorBlock(ReportPlusError error);

    public delegate void DataLayerObjectSuccessBlock(object result);

    public delegate void DataLayerSchemaSuccessBlock(List<TableSchemaColumn> schema);

    public class TaskHandle
    {
    }

    public class ReportPlusError
    {
        public ReportPlusError(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public interface IServiceLocator
    {
    }
}

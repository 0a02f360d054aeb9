/*
 * An immutable column description that pairs a name with a dashboard data type, used for loader
 * and query result schemas.
 */
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.ReportPlus.DataLayer.Engine
{
    public class TableSchemaColumn
    {
        public TableSchemaColumn(string name, DashboardDataType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public DashboardDataType Type { get; private set; }
    }
}

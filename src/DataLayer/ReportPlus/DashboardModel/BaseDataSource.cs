/*
 * Dashboard model types that carry no data, except the source item. Each item gets its own
 * property dictionary when it is created, and that dictionary is never replaced.
 */
namespace Infragistics.ReportPlus.DashboardModel
{
    public class BaseDataSource
    {
    }

    public class BaseDataSourceItem
    {
        public DataSourceItemProperties Properties { get; private set; } = new DataSourceItemProperties();
    }

    public class DataSourceItemProperties : CPDictionary
    {
        public object GetObjectValue(string key)
        {
            return Get(key);
        }

        public bool GetBoolValue(string key, bool defaultValue)
        {
            object value = Get(key);
            // The default is returned only when Get yields null. A stored value that is not a bool
            // makes the cast throw InvalidCastException.
            return value == null ? defaultValue : (bool)value;
        }
    }

    public class Widget
    {
    }

    public class WidgetContext
    {
    }
}

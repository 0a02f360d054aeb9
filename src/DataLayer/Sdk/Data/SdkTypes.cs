/*
 * Declares SDK data types as interfaces and classes that carry no members or behavior.
 */
namespace Reveal.Sdk.Data
{
    public interface IRequestContext
    {
    }

    public interface IRVResourceItem
    {
    }

    public class RVDataModelMeasure
    {
    }

    public class RVDataModelCalculatedField
    {
    }

    public class RVDataModelField
    {
    }

    public class RVDataSourceItem
    {
    }

    public class RVDashboardDataSource
    {
    }
}

using Infragistics.ReportPlus.DataLayer;
using Reveal.Sdk.Data;

namespace DataLayerExample
{
    // The hosting engine's part: the context the provider runs in; its loaders are the library's CollectingDataLoader, which keeps the rows.
    public class Engine : IDataLayerContext, IServiceLocatorFactory, IDataLayerDataset, IServiceLocator
    {
        public IServiceLocatorFactory ServiceLocatorFactory
        {
            get { return this; }
        }

        public IDataLayerDataset Dataset
        {
            get { return this; }
        }

        public IServiceLocator Create(IDataLayerContext context, IDataLayerRequestContext requestContext)
        {
            return this;
        }

        public IDataLoader GetNewDataLoader(bool arg1, bool arg2, IRequestContext userContext)
        {
            return new CollectingDataLoader();
        }
    }
}

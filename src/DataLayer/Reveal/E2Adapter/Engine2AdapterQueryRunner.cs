/*
 * Wraps a fixed list of query steps; each Run call hands that list, the caller's service locator,
 * parameters and both callbacks to a new StepsChainRunner, so every run starts a fresh chain.
 */
using Infragistics.ReportPlus.DataLayer;
using Infragistics.Reveal.Core;
using Infragistics.Reveal.Engine;
using System.Collections.Generic;

namespace Infragistics.Reveal.E2Adapter {
    internal class Engine2AdapterQueryRunner {
        private readonly List<object> stepList;

        public Engine2AdapterQueryRunner(List<object> stepList) {
            this.stepList = stepList;
        }

        public void Run(IServiceLocator serviceLocator, RunQueryParameters parameters, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler) {
            var runner = new StepsChainRunner(this.stepList);
            runner.Run(serviceLocator, parameters, handler, errorHandler);
        }
    }
}

/*
 * Lets a loader that runs SQL text serve as a generic query loader. The query tree from the run
 * parameters is turned into SQL text and a parameter dictionary by a SqlGeneratorVisitor. That
 * visitor is built from the alias map, field list and dialect. The SQL, its parameters, the data
 * source and the callbacks are then handed to the SQL loader.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.ReportPlus.DataLayer.Api;

namespace Infragistics.Reveal.Core.Sql
{
    internal class SqlQueryLoaderAdapter : IQueryLoader
    {
        private readonly ISqlQueryLoader sqlQueryLoader;
        private readonly SqlDialect sqlDialect;

        internal SqlQueryLoaderAdapter(ISqlQueryLoader sqlQueryLoader, SqlDialect sqlDialect)
        {
            this.sqlQueryLoader = sqlQueryLoader;
            this.sqlDialect = sqlDialect;
        }
        
        public TaskHandle RunDataQuery(
            IServiceLocator serviceLocator,
            RunQueryParameters runQueryParameters,
            DataLayerSuccessBlock handler,
            DataLayerErrorBlock errorHandler)
        {
            BaseDataSource dataSource = runQueryParameters.DataSource;
            BaseDataSourceItem dataSourceItem = runQueryParameters.DataSourceItem;
            List<Field> allFields = runQueryParameters.AllFields;

            SqlGeneratorVisitor sqlVisitor = new SqlGeneratorVisitor(runQueryParameters.AliasToDataSourceItem, allFields, sqlDialect);
            
            SqlQueryNodeResult queryNodeResult;
            try
            {
                queryNodeResult = sqlVisitor.GenerateSqlQueryNodeResult(runQueryParameters.Query);
            }
            catch (Exception e)
            {
                errorHandler(new ReportPlusError($"Failed to generate SQL query: {e.Message}"));
                return new TaskHandle();
            }
            
            return sqlQueryLoader.RunDataQuery(serviceLocator, dataSource, dataSourceItem, queryNodeResult.Expression, queryNodeResult.Parameters, allFields, runQueryParameters.DataLoader, handler, errorHandler);
        }
    }

    /// <summary>
    /// Pairs the generated SQL text with its parameter dictionary; both fields are fixed at
    /// construction.
    /// </summary>
    internal readonly struct SqlQueryNodeResult
    {
        internal readonly string Expression;
        internal readonly CPDictionary Parameters;

        internal SqlQueryNodeResult(string expression, CPDictionary parameters)
        {
            Expression = expression;
            Parameters = parameters;
        }
    }
}

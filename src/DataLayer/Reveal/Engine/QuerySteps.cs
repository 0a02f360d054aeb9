/*
 * Runs a query through a chain of steps, where each step may rewrite the query tree or resolve
 * part of it before handing new parameters on. StepsChainRunner starts at index 0 and gives every
 * step a continuation that runs the next index. A step ends the chain by calling the success
 * handler instead of that continuation, as the execution step does through the query loader.
 * Rewrite steps replace no-case sort collations with the default. Subquery steps run a nested
 * query first, then splice its rows back in as a constant or a value list. WithQuery builds the
 * parameters for the next step, keeping everything but the query and the loader.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DataLayer;
using Infragistics.Reveal.Core;
using Infragistics.Reveal.Core.Query;

namespace Infragistics.Reveal.Engine
{
    public interface IQueryStep
    {
        void Run(IServiceLocator serviceLocator, RunQueryParameters parameters, Action<RunQueryParameters> next, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler);
    }

    /// <summary>
    /// Entries are cast to IQueryStep only when run, so a non-step entry fails as a reported error.
    /// The last step must not call next: the index past the end throws, and that error is reported
    /// too.
    /// </summary>
    public class StepsChainRunner
    {
        private readonly List<object> steps;

        public StepsChainRunner(List<object> steps)
        {
            this.steps = steps;
        }

        public void Run(IServiceLocator serviceLocator, RunQueryParameters parameters, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            RunStep(0, serviceLocator, parameters, handler, errorHandler);
        }

        private void RunStep(int index, IServiceLocator serviceLocator, RunQueryParameters parameters, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            // This catches exceptions thrown synchronously by this step and by later steps it
            // starts through next on the same stack. The innermost RunStep catches them first, so
            // each is reported once; failures inside asynchronous loader callbacks are not caught
            // here.
            try
            {
                ((IQueryStep)steps[index]).Run(serviceLocator, parameters, next => RunStep(index + 1, serviceLocator, next, handler, errorHandler), handler, errorHandler);
            }
            catch (Exception e)
            {
                errorHandler(new ReportPlusError(e.Message));
            }
        }

        internal static RunQueryParameters WithQuery(RunQueryParameters parameters, BaseTableNode query, IDataLoader loader)
        {
            return new RunQueryParameters(parameters.DataSource, parameters.DataSourceItem, query, loader, parameters.AllFields, parameters.AliasToDataSourceItem);
        }

        internal static QueryNode FindFirst(BaseTableNode query, Func<QueryNode, bool> match, out List<object> path)
        {
            QueryNode found = null;
            List<object> foundPath = null;
            // The visitor keeps only the first match and copies the parent path at that moment, so
            // later changes to parentPath can't alter it. It returns found == null so the visit
            // goes on only while nothing has matched; with no match, both the node and the path
            // are null.
            DFSVisitor.Visit(query, (parentPath, node) =>
            {
                if (found == null && match(node))
                {
                    found = node;
                    foundPath = new List<object>(parentPath);
                }
                return found == null;
            }, true);
            path = foundPath;
            return found;
        }
    }

    public class QueryRewriteStep : IQueryStep
    {
        public List<Func<BaseTableNode, BaseTableNode>> Rewriters { get; } = new List<Func<BaseTableNode, BaseTableNode>>();

        /// <summary>
        /// Handled disabilities are removed from the dictionary so the caller can see which remain.
        /// One step is returned in every case; with no rewriters it passes the query through
        /// unchanged.
        /// </summary>
        public static List<QueryRewriteStep> GetRewriteSteps(CPDictionary remainingDisabilities)
        {
            QueryRewriteStep step = new QueryRewriteStep();
            if (remainingDisabilities.Remove(Disabilities.NoCaseCollation))
            {
                step.Rewriters.Add(DropNoCaseCollation);
            }
            return new List<QueryRewriteStep> { step };
        }

        private static BaseTableNode DropNoCaseCollation(BaseTableNode query)
        {
            List<object> path;
            // Each replacement yields a new tree, so the search restarts from the root. For
            // example, two no-case sorts take two passes; on the third pass FindFirst returns
            // null, the pattern fails and the loop ends.
            while (StepsChainRunner.FindFirst(query, node => node is SortSpecificationNode sort && sort.Collation == CollationType.NoCase, out path) is SortSpecificationNode found)
            {
                query = found.QueryByReplacing(new SortSpecificationNode(found.SortKey, found.IsDescending, CollationType.Default), path);
            }
            return query;
        }

        public void Run(IServiceLocator serviceLocator, RunQueryParameters parameters, Action<RunQueryParameters> next, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            BaseTableNode query = parameters.Query;
            // Rewriters run in list order, each one receiving the previous rewriter's output.
            foreach (Func<BaseTableNode, BaseTableNode> rewriter in Rewriters)
            {
                query = rewriter(query);
            }
            next(StepsChainRunner.WithQuery(parameters, query, parameters.DataLoader));
        }
    }

    public abstract class SubQueryStep : IQueryStep
    {
        private readonly IQueryLoader queryLoader;

        protected SubQueryStep(IQueryLoader queryLoader)
        {
            this.queryLoader = queryLoader;
        }

        protected abstract BaseTableNode FindSubQuery(QueryNode node);

        protected abstract QueryNode Replacement(QueryNode node, List<object[]> rows);

        public void Run(IServiceLocator serviceLocator, RunQueryParameters parameters, Action<RunQueryParameters> next, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            List<object> path;
            // Only the first node holding a subquery is handled per call. When none is left, the
            // parameters pass through untouched.
            QueryNode node = StepsChainRunner.FindFirst(parameters.Query, n => FindSubQuery(n) != null, out path);
            if (node == null)
            {
                next(parameters);
                return;
            }
            CollectingDataLoader collector = new CollectingDataLoader();
            // The subquery keeps the outer data source and fields but loads into a collector. The
            // outer loader is put back once the node has been replaced.
            queryLoader.RunDataQuery(serviceLocator, StepsChainRunner.WithQuery(parameters, FindSubQuery(node), collector), () =>
            {
                BaseTableNode query = node.QueryByReplacing(Replacement(node, collector.Rows), path);
                // Running again on the rewritten query resolves the remaining subqueries one at a
                // time. Only after none are left does the chain move on to next.
                Run(serviceLocator, StepsChainRunner.WithQuery(parameters, query, parameters.DataLoader), next, handler, errorHandler);
            }, errorHandler);
        }
    }

    public class ScalarSubQueryStep : SubQueryStep
    {
        public ScalarSubQueryStep(IQueryLoader queryLoader) : base(queryLoader)
        {
        }

        protected override BaseTableNode FindSubQuery(QueryNode node)
        {
            return (node as ScalarSubQueryNode)?.QueryTableExpression;
        }

        protected override QueryNode Replacement(QueryNode node, List<object[]> rows)
        {
            // Uses the first column of the first row, so rows [[42, "x"], [7, "y"]] give 42. An
            // empty result gives a null constant.
            return new ConstantNode(rows.Count > 0 ? rows[0][0] : null);
        }
    }

    public class TableSubQueryStep : SubQueryStep
    {
        public TableSubQueryStep(IQueryLoader queryLoader) : base(queryLoader)
        {
        }

        protected override BaseTableNode FindSubQuery(QueryNode node)
        {
            return (node as ValueInListNode)?.TableSubQuery?.QueryTableExpression;
        }

        protected override QueryNode Replacement(QueryNode node, List<object[]> rows)
        {
            // Keeps the original operand and builds the list from the first column of every row;
            // an empty result gives an empty list.
            return new ValueInListNode(((ValueInListNode)node).Operand, rows.ConvertAll(row => row[0]));
        }
    }

    public class ConnectorInvokingExecutionStep : IQueryStep
    {
        private readonly IQueryLoader queryLoader;

        public ConnectorInvokingExecutionStep(IQueryLoader queryLoader)
        {
            this.queryLoader = queryLoader;
        }

        public void Run(IServiceLocator serviceLocator, RunQueryParameters parameters, Action<RunQueryParameters> next, DataLayerSuccessBlock handler, DataLayerErrorBlock errorHandler)
        {
            // This is the terminal step: it hands the caller's success handler to the loader and
            // never calls next.
            queryLoader.RunDataQuery(serviceLocator, parameters, handler, errorHandler);
        }
    }
}

/*
 * Wraps a table expression as a subquery whose type is that of its first projected field.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.Reveal.Core.Query
{
    public class TableSubQueryNode : SubQueryNode
    {
        public TableSubQueryNode(BaseTableNode node)
            : base(node)
        {
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            // Only the wrapped table can be replaced, and the new node must be a BaseTableNode.
            if (oldNode != QueryTableExpression)
                throw new Exception("Invalid replacement element");

            return new TableSubQueryNode((BaseTableNode)newNode);
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            var newTable = (BaseTableNode)this.QueryTableExpression.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);

            // When the inner table changes, its define list is cleared; a wrapped
            // SummarizationNode always returns a new node from remapping, so such a subquery is
            // always rebuilt with an empty define list.
            if (newTable == this.QueryTableExpression)
                return this;
            else
                return new TableSubQueryNode(newTable.QueryNodeClearingDefineList());
        }

        internal override DashboardDataType? InferType(Func<ExpressionNode, DashboardDataType> resolveChildExpressionType, Func<string, DashboardDataType> columnTypeResolver)
        {
            // The projection must have at least one field.
            return QueryTableExpression.Projection.FieldList[0].InferType(resolveChildExpressionType, columnTypeResolver);
        }
    }
}

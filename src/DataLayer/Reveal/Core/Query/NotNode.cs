/*
 * Logical negation of one expression, always typed Boolean; replacing or remapping its operand
 * yields a new NotNode.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.Reveal.Core.Query
{
    public class NotNode : UnaryOperationNode
    {
        public NotNode(ExpressionNode operand)
            : base(operand)
        {
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            // The only replaceable child is the operand; any other oldNode throws.
            if (this.Operand != oldNode)
                throw new Exception("Invalid replacement element");

            return new NotNode((ExpressionNode)newNode);
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            var newOperand = (ExpressionNode)this.Operand.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);

            // A new node is built only when the operand actually changed; otherwise the same
            // instance is returned.
            if (newOperand != this.Operand)
                return new NotNode(newOperand);

            return this;
        }

        internal override DashboardDataType? InferType(Func<ExpressionNode, DashboardDataType> resolveChildExpressionType, Func<string, DashboardDataType> columnTypeResolver)
        {
            // Boolean regardless of the operand's type.
            return DashboardDataType.Boolean;
        }
    }
}

/*
 * Represents a comparison between two expressions under a ComparisonOperator, typed Boolean.
 * Replacing an operand or remapping defines returns a new node with the same operator, leaving
 * this one unchanged.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.Reveal.Core.Query
{
    public class ComparisonNode : BinaryOperationNode
    {
        public ComparisonOperator Operator { get; private set; }

        public ComparisonNode(ComparisonOperator op, ExpressionNode leftOperand, ExpressionNode rightOperand)
            : base(leftOperand, rightOperand)
        {
            this.Operator = op;
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            // The left side is checked first, so if both operands are the same node only the left
            // one is replaced.
            if (this.LeftOperand == oldNode)
                return new ComparisonNode(this.Operator, (ExpressionNode)newNode, this.RightOperand);
            if (this.RightOperand == oldNode)
                return new ComparisonNode(this.Operator, this.LeftOperand, (ExpressionNode)newNode);

            throw new Exception("Invalid replacement element");
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            var newLeft = this.LeftOperand.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            var newRight = this.RightOperand.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);

            // Both sides are always remapped; a new node is built only when either result differs,
            // otherwise this is returned as is.
            if (newLeft != this.LeftOperand || newRight != this.RightOperand)
                return new ComparisonNode(this.Operator, (ExpressionNode)newLeft, (ExpressionNode)newRight);

            return this;
        }

        /// <summary>
        /// Always Boolean, whatever the operand types.
        /// </summary>
        internal override DashboardDataType? InferType(Func<ExpressionNode, DashboardDataType> resolveChildExpressionType, Func<string, DashboardDataType> columnTypeResolver)
        {
            return DashboardDataType.Boolean;
        }
    }
}

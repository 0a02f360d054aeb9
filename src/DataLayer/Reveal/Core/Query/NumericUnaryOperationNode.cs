/*
 * Applies a NumericUnaryOperator to a single expression and is always typed Number; replacement
 * and define remapping produce new nodes keeping the operator.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.Reveal.Core.Query
{
    public class NumericUnaryOperationNode : UnaryOperationNode
    {
        public NumericUnaryOperator Operator { get; private set; }

        /// <summary>
        /// The operand comes before the operator, the reverse of NumericBinaryOperationNode's
        /// constructor.
        /// </summary>
        public NumericUnaryOperationNode(ExpressionNode operand, NumericUnaryOperator op)
            : base(operand)
        {
            this.Operator = op;
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            // Any oldNode other than the operand throws.
            if (this.Operand != oldNode)
                throw new Exception("Invalid replacement element");

            return new NumericUnaryOperationNode((ExpressionNode)newNode, this.Operator);
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            var newOperand = (ExpressionNode)this.Operand.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            // The same instance is returned when the operand is unchanged, so enclosing nodes that
            // compare results need not rebuild.
            if (newOperand != this.Operand)
                return new NumericUnaryOperationNode(newOperand, this.Operator);

            return this;
        }

        internal override DashboardDataType? InferType(Func<ExpressionNode, DashboardDataType> resolveChildExpressionType, Func<string, DashboardDataType> columnTypeResolver)
        {
            return DashboardDataType.Number;
        }
    }
}

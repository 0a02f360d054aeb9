/*
 * Concatenates two expressions and is always typed String; replacing or remapping an operand
 * returns a new node and leaves this one unchanged.
 */
using System;
using System.Collections.Generic;
using Infragistics.Reveal.Core.Query;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.Reveal.Core.Query
{
    public class StringConcatNode : BinaryOperationNode
    {
        public StringConcatNode(ExpressionNode leftOperand, ExpressionNode rightOperand)
            : base(leftOperand, rightOperand)
        {
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            // Left is checked before right, so a node shared by both sides is replaced on the left
            // only; a node on neither side throws.
            if (this.LeftOperand == oldNode)
                return new StringConcatNode((ExpressionNode)newNode, this.RightOperand);
            if (this.RightOperand == oldNode)
                return new StringConcatNode(this.LeftOperand, (ExpressionNode)newNode);

            throw new Exception("Invalid replacement element");
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            var newLeft = this.LeftOperand.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
            var newRight = this.RightOperand.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);

            // Both sides are remapped first, then a new node is made only if either changed;
            // otherwise this is returned.
            if (newLeft != this.LeftOperand || newRight != this.RightOperand)
                return new StringConcatNode((ExpressionNode)newLeft, (ExpressionNode)newRight);

            return this;
        }

        internal override DashboardDataType? InferType(Func<ExpressionNode, DashboardDataType> resolveChildExpressionType, Func<string, DashboardDataType> columnTypeResolver)
        {
            // String is reported even when the operands are numbers or dates.
            return DashboardDataType.String;
        }
    }
}

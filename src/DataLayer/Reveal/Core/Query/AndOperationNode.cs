/*
 * Models a logical AND over a list of expression operands. Operand replacement and define
 * remapping never edit the node; they return a new AndOperationNode over a fresh list, and type
 * inference always reports Boolean.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.Reveal.Core.Query
{
    public class AndOperationNode : ExpressionNode
    {
        public List<ExpressionNode> Operands { get; private set; }

        /// <summary>
        /// Stores the caller's list itself, not a copy.
        /// </summary>
        public AndOperationNode(List<ExpressionNode> operands)
        {
            this.Operands = operands;
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            // Only the first operand that is == oldNode is replaced: [a, b, c] with b swapped for
            // x gives [a, x, c]; no match, or an empty list, throws.
            for (var i = 0; i < this.Operands.Count; ++i)
            {
                if (this.Operands[i] == oldNode)
                {
                    var newNodes = new List<ExpressionNode>();
                    newNodes.AddRange(this.Operands);
                    newNodes.RemoveAt(i);
                    newNodes.Insert(i, (ExpressionNode)newNode);
                    return new AndOperationNode(newNodes);
                }
            }

            throw new Exception("Invalid replacement element");
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            bool changed = false;
            List<ExpressionNode> newOperands = new List<ExpressionNode>();

            for (var i = 0; i < this.Operands.Count; ++i)
            {
                var operand = this.Operands[i];
                var newOperand = (ExpressionNode)operand.QueryNodeByReplacingDefines(oldDefinesList, newDefinesList);
                newOperands.Add(newOperand);

                if (newOperand != operand)
                    changed = true;
            }

            // Returning this when nothing changed keeps identity, so parents can detect a change
            // by comparing the result with != against the original.
            if (!changed)
                return this;

            return new AndOperationNode(newOperands);
        }

        internal override DashboardDataType? InferType(Func<ExpressionNode, DashboardDataType> resolveChildExpressionType, Func<string, DashboardDataType> columnTypeResolver)
        {
            return DashboardDataType.Boolean;
        }
    }
}

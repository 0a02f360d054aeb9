/*
 * A leaf holding a literal value; it has no children, so replacement always throws and define
 * remapping returns the node itself.
 */
using System;
using System.Collections.Generic;
using Infragistics.ReportPlus.DashboardModel;

namespace Infragistics.Reveal.Core.Query
{
    public class ConstantNode : ExpressionNode
    {
        public object Value { get; private set; }

        public ConstantNode(object value)
        {
            this.Value = value;
        }

        protected override QueryNode QueryNodeByReplacing(QueryNode oldNode, QueryNode newNode)
        {
            throw new Exception("Invalid replacement element");
        }

        protected internal override QueryNode QueryNodeByReplacingDefines(List<DefineNode> oldDefinesList, List<DefineNode> newDefinesList)
        {
            return this;
        }

        internal override DashboardDataType? InferType(Func<ExpressionNode, DashboardDataType> resolveChildExpressionType, Func<string, DashboardDataType> columnTypeResolver)
        {
            // The number check runs first, then DateTime; every other value, such as a string, is
            // typed String.
            if (Infragistics.ReportPlus.DataLayer.NativeDataLayerUtility.IsNumber(this.Value))
                return DashboardDataType.Number;

            if (this.Value is DateTime)
                return DashboardDataType.DateTime;

            return DashboardDataType.String;
        }

        /// <summary>
        /// Returns the value only when node is a ConstantNode holding a string; a ConstantNode(5)
        /// or a non-constant node gives null.
        /// </summary>
        public static string StringValue(ExpressionNode node)
        {
            var constantNode = node as ConstantNode;
            if (constantNode == null)
                return null;

            return constantNode.Value as string;
        }
    }
}
